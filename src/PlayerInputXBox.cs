/*
 * Reads Unity Input Manager axes and buttons by name ("Horizontal", "Vertical", "Fire1", "Start").
 * The gamepad flag is set once in the constructor and is never changed here.
 */
using UnityEngine;

public class PlayerInputXbox : PlayerPlatformInput
{
	public PlayerInputXbox()
	{
		WasLastInputFromGamePad = true;
	}

	public override float GetMoveInputX()
	{
		return Input.GetAxis("Horizontal");
	}

	public override float GetMoveInputY()
	{
		return Input.GetAxis("Vertical");
	}

	public override bool GetWarpButton()
	{
		return Input.GetButton("Fire1");
	}

	public override bool GetWarpButtonPressed()
	{
		return Input.GetButtonDown("Fire1");
	}

	public override bool GetWarpButtonReleased()
	{
		return Input.GetButtonUp("Fire1");
	}

	public override bool GetStartButtonPressed()
	{
		return Input.GetButtonDown("Start");
	}
}
