// Stand-in for InControl's InputManager: the attached devices, the active device (the attached
// device with the latest input, else InputDevice.Null) and the device events. Devices come only
// from the host (host API AttachDevice/DetachDevice). Once per frame, before the scripts' Update,
// it commits the devices' inputs and updates every live PlayerActionSet.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
	public static class InputManager
	{
		private static readonly List<InputDevice> _devices = new List<InputDevice>();
		private static readonly List<WeakReference<PlayerActionSet>> _actionSets = new List<WeakReference<PlayerActionSet>>();
		private static InputDevice _activeDevice = InputDevice.Null;

		public static readonly ReadOnlyCollection<InputDevice> Devices = _devices.AsReadOnly();

		public static event Action<InputDevice> OnDeviceAttached;

		public static event Action<InputDevice> OnDeviceDetached;

		public static event Action<InputDevice> OnActiveDeviceChanged;

		private static ulong _tick;

		public static InputDevice ActiveDevice => _activeDevice;

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Init()
		{
			EngineLoop.EarlyUpdate += Update;
			EngineLoop.Resetting += Reset;
		}

		/// <summary>Host API: a controller was plugged in.</summary>
		public static void AttachDevice(InputDevice device)
		{
			if (device == null || device == InputDevice.Null || _devices.Contains(device))
			{
				return;
			}
			_devices.Add(device);
			device.IsAttached = true;
			OnDeviceAttached?.Invoke(device);
		}

		/// <summary>Host API: a controller was unplugged.</summary>
		public static void DetachDevice(InputDevice device)
		{
			if (device == null || !_devices.Remove(device))
			{
				return;
			}
			device.IsAttached = false;
			device.ClearInput();
			OnDeviceDetached?.Invoke(device);
			if (_activeDevice == device)
			{
				SetActiveDevice(InputDevice.Null);
			}
		}

		internal static void AttachPlayerActionSet(PlayerActionSet set)
		{
			_actionSets.Add(new WeakReference<PlayerActionSet>(set));
		}

		private static void SetActiveDevice(InputDevice device)
		{
			if (_activeDevice != device)
			{
				_activeDevice = device;
				OnActiveDeviceChanged?.Invoke(device);
			}
		}

		private static void Update()
		{
			_tick++;
			foreach (InputDevice device in _devices)
			{
				device.Update(_tick);
			}
			InputDevice active = _activeDevice;
			foreach (InputDevice device in _devices)
			{
				if (device.LastInputTick > active.LastInputTick)
				{
					active = device;
				}
			}
			SetActiveDevice(active);
			foreach (WeakReference<PlayerActionSet> weak in _actionSets.ToArray())
			{
				if (weak.TryGetTarget(out PlayerActionSet set))
				{
					set.Update();
				}
				else
				{
					_actionSets.Remove(weak);
				}
			}
		}

		private static void Reset()
		{
			foreach (InputDevice device in _devices)
			{
				device.IsAttached = false;
			}
			_devices.Clear();
			_actionSets.Clear();
			_activeDevice = InputDevice.Null;
			_tick = 0;
		}
	}
}
