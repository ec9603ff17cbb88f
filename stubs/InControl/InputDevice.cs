// Stand-in for InControl's controls and devices (OneAxisInputControl, InputControl,
// TwoAxisInputControl, InputDevice). A device reports nothing unless the host sets a control's
// value (host API InputDevice.SetInput); values are committed once per frame by
// InputManager, which gives IsPressed/WasPressed/WasReleased/HasChanged their per-frame meaning.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	/// <summary>One analog value with a pressed state (|value| above StateThreshold).</summary>
	public class OneAxisInputControl
	{
		internal OneAxisInputControl() { }

		public float StateThreshold;

		private float _value;
		private float _lastValue;
		private bool _state;
		private bool _lastState;
		private bool _clearing;

		internal float Value => _value;

		public bool IsPressed => _state;

		public bool WasPressed => _state && !_lastState;

		public bool WasReleased => !_state && _lastState;

		internal bool HasChanged => !_value.Equals(_lastValue);

		/// <summary>Drops the current input; an input held now then reads as released until it is let go.</summary>
		public void ClearInputState()
		{
			_clearing = _state;
			_value = 0f;
			_lastValue = 0f;
			_state = false;
			_lastState = false;
		}

		internal void Commit(float value)
		{
			if (_clearing)
			{
				if (Math.Abs(value) > StateThreshold)
				{
					value = 0f;
				}
				else
				{
					_clearing = false;
				}
			}
			_lastValue = _value;
			_lastState = _state;
			_value = value;
			_state = Math.Abs(value) > StateThreshold;
		}
	}

	public class InputControl : OneAxisInputControl
	{
		internal InputControl() { }
	}

	/// <summary>A stick: X (right positive) and Y (up positive).</summary>
	public class TwoAxisInputControl
	{
		internal TwoAxisInputControl() { }

		private Vector2 _value;
		private Vector2 _lastValue;
		private bool _state;

		public float X => _value.x;

		public float Y => _value.y;

		public Vector2 Value => _value;

		public bool IsPressed => _state;

		public bool HasChanged => !_value.Equals(_lastValue);

		/// <summary>Degrees clockwise from up, 0..360 (0 when centred).</summary>
		public float Angle
		{
			get
			{
				if (_value.x == 0f && _value.y == 0f)
				{
					return 0f;
				}
				float angle = Mathf.Atan2(_value.x, _value.y) * Mathf.Rad2Deg;
				return angle < 0f ? angle + 360f : angle;
			}
		}

		internal void ClearInputState()
		{
			_value = Vector2.zero;
			_lastValue = Vector2.zero;
			_state = false;
		}

		internal void Commit(float x, float y)
		{
			_lastValue = _value;
			_value = new Vector2(x, y);
			_state = _value.magnitude > 0f;
		}
	}

	public class InputDevice
	{
		private static readonly int ControlCount = Enum.GetValues(typeof(InputControlType)).Length;

		/// <summary>The device reported when none is active: never attached, never any input.</summary>
		internal static readonly InputDevice Null = new InputDevice("None") { DeviceClass = InputDeviceClass.Unknown };

		private readonly float[] _input = new float[ControlCount];
		private readonly InputControl[] _controls = new InputControl[ControlCount];
		private readonly TwoAxisInputControl _leftStick = new TwoAxisInputControl();

		public InputDeviceClass DeviceClass { get; set; } = InputDeviceClass.Controller;

		public bool IsAttached { get; internal set; }

		public ulong LastInputTick { get; private set; }

		/// <summary>The last values given to Vibrate (0 after StopVibration); host API for checks.</summary>
		public float LeftMotorSpeed { get; private set; }

		public float RightMotorSpeed { get; private set; }

		private readonly string _name;

		public InputDevice(string name)
		{
			_name = name;
			for (int i = 0; i < ControlCount; i++)
			{
				_controls[i] = new InputControl();
			}
		}

		public override string ToString() => _name;

		internal InputControl GetControl(InputControlType controlType) => _controls[(int)controlType];

		public InputControl Action1 => GetControl(InputControlType.Action1);

		public InputControl Action2 => GetControl(InputControlType.Action2);

		public InputControl Action3 => GetControl(InputControlType.Action3);

		public InputControl Action4 => GetControl(InputControlType.Action4);

		public InputControl DPadUp => GetControl(InputControlType.DPadUp);

		public InputControl DPadDown => GetControl(InputControlType.DPadDown);

		public InputControl DPadLeft => GetControl(InputControlType.DPadLeft);

		public InputControl DPadRight => GetControl(InputControlType.DPadRight);

		/// <summary>The menu button: Start or Command.</summary>
		public InputControl Command => GetControl(InputControlType.Command);

		public TwoAxisInputControl LeftStick => _leftStick;

		/// <summary>Host API: the raw value of a control (0..1; a stick direction is one control), committed on the next update.</summary>
		public void SetInput(InputControlType controlType, float value)
		{
			if (this != Null)
			{
				_input[(int)controlType] = value;
			}
		}

		public void Vibrate(float leftMotor, float rightMotor)
		{
			LeftMotorSpeed = leftMotor;
			RightMotorSpeed = rightMotor;
		}

		public void StopVibration()
		{
			Vibrate(0f, 0f);
		}

		internal float RawValue(InputControlType controlType)
		{
			if (controlType == InputControlType.Command)
			{
				return Math.Max(_input[(int)InputControlType.Command], _input[(int)InputControlType.Start]);
			}
			return _input[(int)controlType];
		}

		internal void Update(ulong tick)
		{
			bool input = false;
			for (int i = 1; i < ControlCount; i++)
			{
				InputControl control = _controls[i];
				control.Commit(RawValue((InputControlType)i));
				input |= control.HasChanged && control.IsPressed;
			}
			_leftStick.Commit(RawValue(InputControlType.LeftStickRight) - RawValue(InputControlType.LeftStickLeft),
				RawValue(InputControlType.LeftStickUp) - RawValue(InputControlType.LeftStickDown));
			if (input)
			{
				LastInputTick = tick;
			}
		}

		internal void ClearInput()
		{
			Array.Clear(_input, 0, _input.Length);
		}
	}
}
