/// <summary>
/// Abstract per-platform input: move axes, warp button held, pressed and released, start pressed,
/// and a flag that subclasses set for gamepad use.
/// </summary>
public abstract class PlayerPlatformInput
{
	public bool WasLastInputFromGamePad { get; protected set; }

	public abstract bool GetWarpButtonPressed();

	public abstract bool GetStartButtonPressed();

	public abstract bool GetWarpButtonReleased();

	public abstract bool GetWarpButton();

	public abstract float GetMoveInputX();

	public abstract float GetMoveInputY();
}
