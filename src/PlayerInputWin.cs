/*
 * Reads keyboard keys through Unity's Input class and gamepad controls through InControl's active
 * device. Each move getter checks arrow keys first, then the D-pad, then the left stick, returns
 * the first hit, and sets WasLastInputFromGamePad to match.
 */
using InControl;
using UnityEngine;

public class PlayerInputWin : PlayerPlatformInput
{
	public override float GetMoveInputX()
	{
		// The order sets priority: with both Left and Right arrows held, -1 is returned. Keys and
		// the D-pad give a full ±1, while the stick gives its analog value.
		if (Input.GetKey(KeyCode.LeftArrow))
		{
			WasLastInputFromGamePad = false;
			return -1f;
		}
		if (Input.GetKey(KeyCode.RightArrow))
		{
			WasLastInputFromGamePad = false;
			return 1f;
		}
		if (InputManager.ActiveDevice.DPadLeft.IsPressed)
		{
			WasLastInputFromGamePad = true;
			return -1f;
		}
		if (InputManager.ActiveDevice.DPadRight.IsPressed)
		{
			WasLastInputFromGamePad = true;
			return 1f;
		}
		// Any nonzero stick value wins. At rest, 0 is returned and the gamepad flag is left
		// unchanged.
		if (Mathf.Abs(InputManager.ActiveDevice.LeftStick.X) > 0f)
		{
			WasLastInputFromGamePad = true;
			return InputManager.ActiveDevice.LeftStick.X;
		}
		return 0f;
	}

	public override float GetMoveInputY()
	{
		if (Input.GetKey(KeyCode.DownArrow))
		{
			WasLastInputFromGamePad = false;
			return -1f;
		}
		if (Input.GetKey(KeyCode.UpArrow))
		{
			WasLastInputFromGamePad = false;
			return 1f;
		}
		if (InputManager.ActiveDevice.DPadDown.IsPressed)
		{
			WasLastInputFromGamePad = true;
			return -1f;
		}
		if (InputManager.ActiveDevice.DPadUp.IsPressed)
		{
			WasLastInputFromGamePad = true;
			return 1f;
		}
		if (Mathf.Abs(InputManager.ActiveDevice.LeftStick.Y) > 0f)
		{
			WasLastInputFromGamePad = true;
			return InputManager.ActiveDevice.LeftStick.Y;
		}
		return 0f;
	}

	public override bool GetWarpButton()
	{
		// Held state across Space, Z, Action1 and Action4; unlike the pressed check, it does not
		// update the gamepad flag.
		return Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Z) || InputManager.ActiveDevice.Action1.IsPressed || InputManager.ActiveDevice.Action4.IsPressed;
	}

	public override bool GetWarpButtonPressed()
	{
		if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Z))
		{
			WasLastInputFromGamePad = false;
			return true;
		}
		if (InputManager.ActiveDevice.Action1.WasPressed || InputManager.ActiveDevice.Action4.WasPressed)
		{
			WasLastInputFromGamePad = true;
			return true;
		}
		return false;
	}

	public override bool GetWarpButtonReleased()
	{
		return Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.Z) || InputManager.ActiveDevice.Action1.WasReleased || InputManager.ActiveDevice.Action4.WasReleased;
	}

	public override bool GetStartButtonPressed()
	{
		// Returns true on the frame Command was pressed and marks the input as coming from a
		// gamepad.
		if (InputManager.ActiveDevice.Command.WasPressed || InputManager.ActiveDevice.Command.WasPressed)
		{
			WasLastInputFromGamePad = true;
			return true;
		}
		return false;
	}
}
