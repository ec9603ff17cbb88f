/*
 * Defines an InControl action set with one Action button and four directions, which the
 * constructor combines into a two-axis Move. CreateWithDefaultBindings adds keyboard keys (except
 * on PS4, PS5 and Switch), the platform's confirm face button and the left-stick directions, then
 * sets up listening for player rebinding. Initialize works out the joystick modes from the
 * bindings already present. SetJoystickMoveBinding and SetJoystickActionBinding add or remove the
 * cached binding sources on each action and record the chosen mode.
 */
using System;
using Welbelor.Platform;
using InControl;
using UnityEngine;

public class PlayerInputActions : PlayerActionSet
{
	/// <summary>
	/// Only SingleButton trims bindings in SetJoystickActionBinding; None and AllButtons both take
	/// the add-all path.
	/// </summary>
	public enum JoystickActionMode
	{
		None,
		SingleButton,
		AllButtons
	}

	[Flags]
	public enum MoveStickFlags
	{
		None = 0,
		LeftStick = 1,
		RightStick = 2,
		DPad = 4
	}

	/// <summary>
	/// Combines every movement flag, with a value of 7.
	/// </summary>
	public const MoveStickFlags AllMovementSticks = MoveStickFlags.LeftStick | MoveStickFlags.RightStick | MoveStickFlags.DPad;

	public readonly PlayerAction Action;

	public readonly PlayerAction Left;

	public readonly PlayerAction Right;

	public readonly PlayerAction Up;

	public readonly PlayerAction Down;

	public readonly PlayerTwoAxisAction Move;

	public readonly PlayerAction Accelerate;

	/// <summary>
	/// OnBindingFound accepts a binding found while listening only if its source type equals this
	/// value.
	/// </summary>
	public BindingSourceType ExpectedBindingType;

	public MoveStickFlags JoystickMoveBindingMode { get; private set; }

	public JoystickActionMode JoystickActionBindingMode { get; private set; }

	/// <summary>
	/// Held as fields so every add, remove and has-check in this class uses the same binding source
	/// objects.
	/// </summary>
	private readonly DeviceBindingSource Binding_Left_LStick = new DeviceBindingSource(InputControlType.LeftStickLeft);

	private readonly DeviceBindingSource Binding_Left_RStick = new DeviceBindingSource(InputControlType.RightStickLeft);

	private readonly DeviceBindingSource Binding_Left_DPad = new DeviceBindingSource(InputControlType.DPadLeft);

	private readonly DeviceBindingSource Binding_Right_LStick = new DeviceBindingSource(InputControlType.LeftStickRight);

	private readonly DeviceBindingSource Binding_Right_RStick = new DeviceBindingSource(InputControlType.RightStickRight);

	private readonly DeviceBindingSource Binding_Right_DPad = new DeviceBindingSource(InputControlType.DPadRight);

	private readonly DeviceBindingSource Binding_Up_LStick = new DeviceBindingSource(InputControlType.LeftStickUp);

	private readonly DeviceBindingSource Binding_Up_RStick = new DeviceBindingSource(InputControlType.RightStickUp);

	private readonly DeviceBindingSource Binding_Up_DPad = new DeviceBindingSource(InputControlType.DPadUp);

	private readonly DeviceBindingSource Binding_Down_LStick = new DeviceBindingSource(InputControlType.LeftStickDown);

	private readonly DeviceBindingSource Binding_Down_RStick = new DeviceBindingSource(InputControlType.RightStickDown);

	private readonly DeviceBindingSource Binding_Down_DPad = new DeviceBindingSource(InputControlType.DPadDown);

	private readonly DeviceBindingSource Binding_Action1 = new DeviceBindingSource(InputControlType.Action1);

	private readonly DeviceBindingSource Binding_Action2 = new DeviceBindingSource(InputControlType.Action2);

	private readonly DeviceBindingSource Binding_Action3 = new DeviceBindingSource(InputControlType.Action3);

	private readonly DeviceBindingSource Binding_Action4 = new DeviceBindingSource(InputControlType.Action4);

	private readonly DeviceBindingSource Binding_RBumper = new DeviceBindingSource(InputControlType.RightBumper);

	private readonly DeviceBindingSource Binding_LBumper = new DeviceBindingSource(InputControlType.LeftBumper);

	private readonly DeviceBindingSource Binding_RTrigger = new DeviceBindingSource(InputControlType.RightTrigger);

	private readonly DeviceBindingSource Binding_LTrigger = new DeviceBindingSource(InputControlType.LeftTrigger);

	private readonly DeviceBindingSource Binding_LeftSL = new DeviceBindingSource(InputControlType.LeftSL);

	private readonly DeviceBindingSource Binding_LeftSR = new DeviceBindingSource(InputControlType.LeftSR);

	private readonly DeviceBindingSource Binding_RightSL = new DeviceBindingSource(InputControlType.RightSL);

	private readonly DeviceBindingSource Binding_RightSR = new DeviceBindingSource(InputControlType.RightSR);

	private readonly KeyBindingSource Binding_Q = new KeyBindingSource(InControl.Key.Q);

	public PlayerInputActions()
	{
		Action = CreatePlayerAction("Action");
		Left = CreatePlayerAction("Left");
		Right = CreatePlayerAction("Right");
		Up = CreatePlayerAction("Up");
		Down = CreatePlayerAction("Down");
		// The arguments are negative X, positive X, negative Y and positive Y, so Left and Down
		// give negative values.
		Move = CreateTwoAxisPlayerAction(Left, Right, Down, Up);
	}

	public void Initialize()
	{
		// The result depends on the bindings present when this is called: a right-stick binding on
		// Left selects every stick, the D-pad and all buttons, and otherwise only the left stick
		// is set.
		if (Left.HasBinding(Binding_Left_RStick))
		{
			SetJoystickMoveBinding(MoveStickFlags.LeftStick | MoveStickFlags.RightStick | MoveStickFlags.DPad);
			SetJoystickActionBinding(JoystickActionMode.AllButtons);
		}
		else
		{
			SetJoystickMoveBinding(MoveStickFlags.LeftStick);
		}
	}

	public static PlayerInputActions CreateWithDefaultBindings()
	{
		PlayerInputActions playerInputActions = new PlayerInputActions();
		// Keyboard defaults are skipped on these console platforms.
		if (Application.platform != RuntimePlatform.PS4 && Application.platform != RuntimePlatform.PS5 && Application.platform != RuntimePlatform.Switch)
		{
			playerInputActions.Action.AddDefaultBinding(InControl.Key.Space);
			playerInputActions.Up.AddDefaultBinding(InControl.Key.UpArrow);
			playerInputActions.Down.AddDefaultBinding(InControl.Key.DownArrow);
			playerInputActions.Left.AddDefaultBinding(InControl.Key.LeftArrow);
			playerInputActions.Right.AddDefaultBinding(InControl.Key.RightArrow);
		}
		// When the platform swaps the confirm button, Action2 is the default instead of Action1.
		playerInputActions.Action.AddDefaultBinding(PlatformManager.Instance.GetSwapConfirmButton() ? playerInputActions.Binding_Action2 : playerInputActions.Binding_Action1);
		playerInputActions.Left.AddDefaultBinding(InputControlType.LeftStickLeft);
		playerInputActions.Right.AddDefaultBinding(InputControlType.LeftStickRight);
		playerInputActions.Up.AddDefaultBinding(InputControlType.LeftStickUp);
		playerInputActions.Down.AddDefaultBinding(InputControlType.LeftStickDown);
		playerInputActions.ListenOptions.IncludeUnknownControllers = true;
		// Listening allows at most 4 bindings per action.
		playerInputActions.ListenOptions.MaxAllowedBindings = 4u;
		playerInputActions.ListenOptions.IncludeModifiersAsFirstClassKeys = true;
		// This handler is assigned, replacing any earlier one, while the other two are added to
		// their events.
		playerInputActions.ListenOptions.OnBindingFound = playerInputActions.OnBindingFound;
		playerInputActions.ListenOptions.OnBindingAdded += playerInputActions.OnBindingAdded;
		playerInputActions.ListenOptions.OnBindingRejected += delegate(PlayerAction action, BindingSource binding, BindingSourceRejectionType reason)
		{
			Debug.Log("Binding rejected... " + reason);
		};
		return playerInputActions;
	}

	private bool OnBindingFound(PlayerAction action, BindingSource binding)
	{
		bool isAccepted = false;
		// Escape and LeftCommand are always refused. A refused binding stops listening for that
		// action, so the player must start the rebind again.
		if (ExpectedBindingType == binding.BindingSourceType && !(binding == new KeyBindingSource(InControl.Key.Escape)) && !(binding == new KeyBindingSource(InControl.Key.LeftCommand)))
		{
			isAccepted = true;
		}
		if (!isAccepted)
		{
			action.StopListeningForBinding();
		}
		return isAccepted;
	}

	private void OnBindingAdded(PlayerAction action, BindingSource binding)
	{
	}

	public void OnKeyBindingStarted()
	{
	}

	public void SetJoystickActionBinding(JoystickActionMode mode)
	{
		// With SingleButton and swapped confirm, for example, Action2 is added and Action1 and the
		// six other buttons are removed.
		if (mode != JoystickActionMode.SingleButton)
		{
			Action.AddBinding(Binding_Action1);
			Action.AddBinding(Binding_Action2);
			Action.AddBinding(Binding_Action3);
			Action.AddBinding(Binding_Action4);
			Action.AddBinding(Binding_RBumper);
			Action.AddBinding(Binding_LBumper);
			Action.AddBinding(Binding_RTrigger);
			Action.AddBinding(Binding_LTrigger);
		}
		else
		{
			if (PlatformManager.Instance.GetSwapConfirmButton())
			{
				Action.RemoveBinding(Binding_Action1);
				Action.AddBinding(Binding_Action2);
			}
			else
			{
				Action.RemoveBinding(Binding_Action2);
				Action.AddBinding(Binding_Action1);
			}
			Action.RemoveBinding(Binding_Action3);
			Action.RemoveBinding(Binding_Action4);
			Action.RemoveBinding(Binding_RBumper);
			Action.RemoveBinding(Binding_LBumper);
			Action.RemoveBinding(Binding_RTrigger);
			Action.RemoveBinding(Binding_LTrigger);
		}
		JoystickActionBindingMode = mode;
	}

	public void SetJoystickMoveBinding(MoveStickFlags mode)
	{
		// Each direction swaps or adds its stick bindings according to the flags before the D-pad
		// is handled.
		AssignStickBinding(Left, Binding_Left_LStick, Binding_Left_RStick, mode);
		AssignStickBinding(Right, Binding_Right_LStick, Binding_Right_RStick, mode);
		AssignStickBinding(Down, Binding_Down_LStick, Binding_Down_RStick, mode);
		AssignStickBinding(Up, Binding_Up_LStick, Binding_Up_RStick, mode);
		if (ModeSupports(mode, MoveStickFlags.DPad))
		{
			Left.AddBinding(Binding_Left_DPad);
			Right.AddBinding(Binding_Right_DPad);
			Up.AddBinding(Binding_Up_DPad);
			Down.AddBinding(Binding_Down_DPad);
		}
		else
		{
			Left.RemoveBinding(Binding_Left_DPad);
			Right.RemoveBinding(Binding_Right_DPad);
			Up.RemoveBinding(Binding_Up_DPad);
			Down.RemoveBinding(Binding_Down_DPad);
		}
		JoystickMoveBindingMode = mode;
	}

	/// <summary>
	/// Example: the action holds the left-stick binding and mode is RightStick only. The left
	/// binding is swapped for the right one, or just removed if the right one is already there, and
	/// then the right one is added. A mode with neither stick flag removes and adds no stick
	/// bindings.
	/// </summary>
	public static void AssignStickBinding(PlayerAction action, DeviceBindingSource leftStick, DeviceBindingSource rightStick, MoveStickFlags mode)
	{
		if (action.HasBinding(leftStick) && !ModeSupports(mode, MoveStickFlags.LeftStick) && ModeSupports(mode, MoveStickFlags.RightStick))
		{
			ReplaceOrRemoveBinding(action, leftStick, rightStick);
		}
		if (action.HasBinding(rightStick) && !ModeSupports(mode, MoveStickFlags.RightStick) && ModeSupports(mode, MoveStickFlags.LeftStick))
		{
			ReplaceOrRemoveBinding(action, rightStick, leftStick);
		}
		if (ModeSupports(mode, MoveStickFlags.LeftStick))
		{
			action.AddBinding(leftStick);
		}
		if (ModeSupports(mode, MoveStickFlags.RightStick))
		{
			action.AddBinding(rightStick);
		}
	}

	public static bool ModeSupports(MoveStickFlags mode, MoveStickFlags button)
	{
		// Returns true only when every bit of button is set in mode.
		return (mode & button) == button;
	}

	/// <summary>
	/// ReplaceBinding swaps in place, but if the replacement is already bound the old one is only
	/// removed, which avoids a duplicate.
	/// </summary>
	public static void ReplaceOrRemoveBinding(PlayerAction action, DeviceBindingSource toBeReplaced, DeviceBindingSource toReplace)
	{
		if (action.HasBinding(toReplace))
		{
			action.RemoveBinding(toBeReplaced);
		}
		else
		{
			action.ReplaceBinding(toBeReplaced, toReplace);
		}
	}
}
