// Stand-in for InControl's binding sources: BindingSource (equality by what it reads),
// DeviceBindingSource (a control of the action set's active device), KeyBindingSource with KeyCombo
// (keys read through UnityEngine.Input.GetKey of the matching KeyCode). Each source also writes
// and reads itself as text for PlayerActionSet.Save/Load ("Key:A+B", "Device:Action1").
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	public abstract class BindingSource : IEquatable<BindingSource>
	{
		internal BindingSource(BindingSourceType type)
		{
			BindingSourceType = type;
		}

		public abstract string Name { get; }

		public BindingSourceType BindingSourceType { get; }

		public abstract float GetValue(InputDevice inputDevice);

		public abstract bool Equals(BindingSource other);

		public override bool Equals(object obj) => obj is BindingSource other && Equals(other);

		public abstract override int GetHashCode();

		public static bool operator ==(BindingSource a, BindingSource b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			if (a is null || b is null)
			{
				return false;
			}
			return a.Equals(b);
		}

		// The scripts only compare with ==; C# makes != come with it.
		public static bool operator !=(BindingSource a, BindingSource b) => !(a == b);

		public override string ToString() => Name;

		/// <summary>
		/// InControl itself saves binding sources in binary through a BinaryWriter rather than as
		/// this text, so source data written here and data written by InControl cannot be read by
		/// each other.
		/// </summary>
		internal abstract string Serialize();

		/// <summary>Reads a source written by Serialize; null if the text names nothing known.</summary>
		internal static BindingSource Deserialize(string text)
		{
			int colon = text.IndexOf(':');
			if (colon < 0)
			{
				return null;
			}
			string kind = text.Substring(0, colon);
			string body = text.Substring(colon + 1);
			if (kind == "Device" && Enum.TryParse(body, out InputControlType control) && control != InputControlType.None)
			{
				return new DeviceBindingSource(control);
			}
			if (kind == "Key")
			{
				List<Key> keys = new List<Key>();
				foreach (string name in body.Split('+'))
				{
					if (!Enum.TryParse(name, out Key key) || key == Key.None)
					{
						return null;
					}
					keys.Add(key);
				}
				return keys.Count > 0 ? new KeyBindingSource(keys.ToArray()) : null;
			}
			return null;
		}
	}

	public class DeviceBindingSource : BindingSource
	{
		internal InputControlType Control { get; }

		public DeviceBindingSource(InputControlType control) : base(BindingSourceType.DeviceBindingSource)
		{
			Control = control;
		}

		public override string Name => Control.ToString();

		public override float GetValue(InputDevice inputDevice)
		{
			return inputDevice == null ? 0f : inputDevice.GetControl(Control).Value;
		}

		public override bool Equals(BindingSource other) => other is DeviceBindingSource d && d.Control == Control;

		public override int GetHashCode() => Control.GetHashCode();

		internal override string Serialize() => "Device:" + Control;
	}

	/// <summary>A set of keys held together.</summary>
	internal struct KeyCombo : IEquatable<KeyCombo>
	{
		private readonly Key[] _keys;

		/// <summary>
		/// This combo takes any number of distinct keys, whereas InControl packs a combo's keys
		/// into one 64-bit value and so holds at most eight.
		/// </summary>
		public KeyCombo(params Key[] keys)
		{
			List<Key> list = new List<Key>();
			foreach (Key key in keys ?? Array.Empty<Key>())
			{
				if (key != Key.None && !list.Contains(key))
				{
					list.Add(key);
				}
			}
			_keys = list.ToArray();
		}

		public int IncludeCount => _keys?.Length ?? 0;

		public bool IsPressed
		{
			get
			{
				if (IncludeCount == 0)
				{
					return false;
				}
				foreach (Key key in _keys)
				{
					if (!KeyInput.IsDown(key))
					{
						return false;
					}
				}
				return true;
			}
		}

		public bool Equals(KeyCombo other)
		{
			if (IncludeCount != other.IncludeCount)
			{
				return false;
			}
			for (int i = 0; i < IncludeCount; i++)
			{
				if (Array.IndexOf(other._keys, _keys[i]) < 0)
				{
					return false;
				}
			}
			return true;
		}

		public override bool Equals(object obj) => obj is KeyCombo other && Equals(other);

		public override int GetHashCode()
		{
			int hash = 0;
			for (int i = 0; i < IncludeCount; i++)
			{
				hash ^= _keys[i].GetHashCode() * 397;
			}
			return hash;
		}

		public override string ToString() => IncludeCount == 0 ? string.Empty : string.Join(" + ", _keys);

		internal string Serialize() => IncludeCount == 0 ? string.Empty : string.Join("+", _keys);
	}

	public class KeyBindingSource : BindingSource
	{
		internal KeyCombo Control { get; }

		public KeyBindingSource(params Key[] keys) : base(BindingSourceType.KeyBindingSource)
		{
			Control = new KeyCombo(keys);
		}

		public override string Name => Control.ToString();

		public override float GetValue(InputDevice inputDevice) => Control.IsPressed ? 1f : 0f;

		public override bool Equals(BindingSource other) => other is KeyBindingSource k && k.Control.Equals(Control);

		public override int GetHashCode() => Control.GetHashCode();

		internal override string Serialize() => "Key:" + Control.Serialize();
	}

	/// <summary>Reads InControl keys through UnityEngine.Input (Key0..Key9 are the Alpha keys).</summary>
	internal static class KeyInput
	{
		internal static readonly Key[] AllKeys = (Key[])Enum.GetValues(typeof(Key));
		private static readonly Dictionary<Key, KeyCode?> _codes = new Dictionary<Key, KeyCode?>();

		internal static bool IsDown(Key key)
		{
			KeyCode? code;
			lock (_codes)
			{
				if (!_codes.TryGetValue(key, out code))
				{
					string name = key.ToString();
					if (name.Length == 4 && name.StartsWith("Key"))
					{
						name = "Alpha" + name[3];
					}
					code = Enum.TryParse(name, out KeyCode parsed) ? parsed : null;
					_codes[key] = code;
				}
			}
			return code.HasValue && Input.GetKey(code.Value);
		}
	}
}
