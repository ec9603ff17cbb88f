// Stand-in for the InControl enums src uses: Key (the keyboard keys a binding can hold),
// InputControlType (the controller controls), BindingSourceType, InputDeviceClass and
// BindingSourceRejectionType.
namespace InControl
{
	public enum Key
	{
		None,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
		UpArrow, DownArrow, LeftArrow, RightArrow,
		Space, Return, Escape, Tab, Backspace, Delete,
		LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, LeftCommand, RightCommand,
	}

	public enum InputControlType
	{
		None,
		LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight,
		RightStickUp, RightStickDown, RightStickLeft, RightStickRight,
		DPadUp, DPadDown, DPadLeft, DPadRight,
		LeftTrigger, RightTrigger, LeftBumper, RightBumper,
		Action1, Action2, Action3, Action4,
		Start, Command,
		LeftSL, LeftSR, RightSL, RightSR,
	}

	public enum BindingSourceType
	{
		None,
		DeviceBindingSource,
		KeyBindingSource,
	}

	public enum InputDeviceClass
	{
		Unknown,
		Keyboard,
		Controller,
	}

	public enum BindingSourceRejectionType
	{
		None,
		DuplicateBindingOnAction,
		DuplicateBindingOnActionSet,
	}
}
