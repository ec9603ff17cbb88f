/*
 * Defines the InControl actions for menu navigation: four directions joined into the two-axis Move
 * action, plus Submit, Cancel and OpenMenu. CreateWithDefaultBindings builds a set with default
 * bindings: keyboard keys everywhere but PS4, PS5 and Switch, left stick and d-pad always, and
 * confirm and cancel face buttons chosen by the platform's swap setting. Initialize and
 * SetJoystickMoveBinding then add or remove stick and d-pad bindings to match a gameplay stick
 * mode, remembered in JoystickMoveBindingMode.
 */
using UnityEngine;
using InControl;
using Welbelor.Platform;

namespace Welbelor{
public class MenuInputActions : PlayerActionSet
{
    public readonly PlayerAction Up;
    public readonly PlayerAction Down;
    public readonly PlayerAction Left;
    public readonly PlayerAction Right;
    public readonly PlayerTwoAxisAction Move;
    public readonly PlayerAction Submit;
    public readonly PlayerAction Cancel;
    public readonly PlayerAction OpenMenu;

    public PlayerInputActions.MoveStickFlags JoystickMoveBindingMode { get; private set; }

    /// <summary>
    /// Kept as fields so each SetJoystickMoveBinding call adds or removes these same binding
    /// objects.
    /// </summary>
    private readonly DeviceBindingSource Binding_Left_LStick  = new DeviceBindingSource(InputControlType.LeftStickLeft );
    private readonly DeviceBindingSource Binding_Left_RStick  = new DeviceBindingSource(InputControlType.RightStickLeft );
    private readonly DeviceBindingSource Binding_Left_DPad    = new DeviceBindingSource(InputControlType.DPadLeft);
    private readonly DeviceBindingSource Binding_Right_LStick = new DeviceBindingSource(InputControlType.LeftStickRight);
    private readonly DeviceBindingSource Binding_Right_RStick = new DeviceBindingSource(InputControlType.RightStickRight);
    private readonly DeviceBindingSource Binding_Right_DPad   = new DeviceBindingSource(InputControlType.DPadRight);
    private readonly DeviceBindingSource Binding_Up_LStick    = new DeviceBindingSource(InputControlType.LeftStickUp   );
    private readonly DeviceBindingSource Binding_Up_RStick    = new DeviceBindingSource(InputControlType.RightStickUp   );
    private readonly DeviceBindingSource Binding_Up_DPad      = new DeviceBindingSource(InputControlType.DPadUp);
    private readonly DeviceBindingSource Binding_Down_LStick  = new DeviceBindingSource(InputControlType.LeftStickDown );
    private readonly DeviceBindingSource Binding_Down_RStick  = new DeviceBindingSource(InputControlType.RightStickDown );
    private readonly DeviceBindingSource Binding_Down_DPad    = new DeviceBindingSource(InputControlType.DPadDown);

    /// <summary>
    /// Actions are created through the PlayerActionSet factory methods so they belong to this set;
    /// Move's arguments run negative X, positive X, negative Y, positive Y.
    /// </summary>
    public MenuInputActions()
    {
        Up = CreatePlayerAction("Move Up");
        Down = CreatePlayerAction("Move Down");
        Left = CreatePlayerAction("Move Left");
        Right = CreatePlayerAction("Move Right");
        Move = CreateTwoAxisPlayerAction(Left, Right, Down, Up);
        Submit = CreatePlayerAction("Submit");
        Cancel = CreatePlayerAction("Cancel");
        OpenMenu = CreatePlayerAction("OpenMenu");
    }
    
    /// <summary>
    /// Copies the gameplay stick mode but always adds DPad, so menus keep d-pad input whatever the
    /// gameplay mode leaves out.
    /// </summary>
    public void Initialize(PlayerInputActions actions)
    {
        SetJoystickMoveBinding(actions.JoystickMoveBindingMode | PlayerInputActions.MoveStickFlags.DPad);
    }
    
    public static MenuInputActions CreateWithDefaultBindings()
    {
        MenuInputActions actions = new MenuInputActions();
        if (Application.platform != RuntimePlatform.PS4
         && Application.platform != RuntimePlatform.PS5
         && Application.platform != RuntimePlatform.Switch)
        {
            actions.Up.AddDefaultBinding(InControl.Key.UpArrow);
            actions.Down.AddDefaultBinding(InControl.Key.DownArrow);
            actions.Left.AddDefaultBinding(InControl.Key.LeftArrow);
            actions.Right.AddDefaultBinding(InControl.Key.RightArrow);
            actions.Submit.AddDefaultBinding(InControl.Key.Return);
            actions.Submit.AddDefaultBinding(InControl.Key.Space);
            actions.Cancel.AddDefaultBinding(InControl.Key.Escape);
        }
	
        actions.Left.AddDefaultBinding(InputControlType.LeftStickLeft);
        actions.Right.AddDefaultBinding(InputControlType.LeftStickRight);
        actions.Up.AddDefaultBinding(InputControlType.LeftStickUp);
        actions.Down.AddDefaultBinding(InputControlType.LeftStickDown);
	
        actions.Left.AddDefaultBinding(InputControlType.DPadLeft);
        actions.Right.AddDefaultBinding(InputControlType.DPadRight);
        actions.Up.AddDefaultBinding(InputControlType.DPadUp);
        actions.Down.AddDefaultBinding(InputControlType.DPadDown);
	
        // An analog direction counts as pressed only past half deflection, so slight stick
        // movement does not step the selection.
        actions.Left.StateThreshold = 0.5f;
        actions.Right.StateThreshold = 0.5f;
        actions.Up.StateThreshold = 0.5f;
        actions.Down.StateThreshold = 0.5f;
	
        // The two choices are mirrored: a true swap setting puts Submit on Action2 and Cancel on
        // Action1, so while the setting returns the same value the two never share a button.
        actions.Submit.AddDefaultBinding(PlatformManager.Instance.GetSwapConfirmButton() ? InputControlType.Action2 : InputControlType.Action1);
        actions.Cancel.AddDefaultBinding(PlatformManager.Instance.GetSwapConfirmButton() ? InputControlType.Action1 : InputControlType.Action2);
	
        actions.OpenMenu.AddDefaultBinding(InputControlType.Start);

        return actions;
    }
    
    /// <summary>
    /// Stick bindings for each direction go through PlayerInputActions.AssignStickBinding with this
    /// mode, while the d-pad bindings are added or removed on the DPad flag alone, so a later call
    /// with another mode undoes an earlier d-pad choice; the mode is stored last.
    /// </summary>
    public void SetJoystickMoveBinding(PlayerInputActions.MoveStickFlags mode)
    {
        PlayerInputActions.AssignStickBinding(Left, Binding_Left_LStick, Binding_Left_RStick, mode);
        PlayerInputActions.AssignStickBinding(Right, Binding_Right_LStick, Binding_Right_RStick, mode);
        PlayerInputActions.AssignStickBinding(Down, Binding_Down_LStick, Binding_Down_RStick, mode);
        PlayerInputActions.AssignStickBinding(Up, Binding_Up_LStick, Binding_Up_RStick, mode);

        if (PlayerInputActions.ModeSupports(mode, PlayerInputActions.MoveStickFlags.DPad))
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
}

}
