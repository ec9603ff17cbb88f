// Stand-in for InControl's player actions: PlayerAction (bindings kept for real: add, remove,
// replace, defaults and reset, listening for a new binding), PlayerTwoAxisAction, PlayerActionSet
// (Save to a string and Load back, Reset, ClearInputState, last input type and device class) and
// BindingListenOptions. Every live action set is updated once per frame by InputManager: each
// action takes the strongest value among its bindings (keys through UnityEngine.Input, device
// controls of the set's active device). A binding being listened for is completed by a key or a
// device control that goes down during the loop.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using UnityEngine;

namespace InControl
{
	/// <summary>Keys and controller controls are listened for; a binding another action of the set holds is refused.</summary>
	public class BindingListenOptions
	{
		internal BindingListenOptions() { }

		/// <summary>
		/// Neither of these two options is read by the listening here. Each held key, modifiers
		/// included, is offered as a binding of its own and never joined with the held modifiers
		/// into one combo, which InControl does when IncludeModifiersAsFirstClassKeys is false.
		/// </summary>
		public bool IncludeModifiersAsFirstClassKeys;
		public bool IncludeUnknownControllers;
		public uint MaxAllowedBindings;

		/// <summary>Return false to refuse the binding found (listening goes on unless the handler stops it).</summary>
		public Func<PlayerAction, BindingSource, bool> OnBindingFound;
		public Action<PlayerAction, BindingSource> OnBindingAdded;
		public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
	}

	public class PlayerAction : OneAxisInputControl
	{
		private readonly List<BindingSource> _bindings = new List<BindingSource>();
		private readonly List<BindingSource> _defaultBindings = new List<BindingSource>();
		private readonly HashSet<BindingSource> _heldAtListen = new HashSet<BindingSource>();
		private BindingSource _replacing;

		internal string Name { get; }

		internal PlayerActionSet Owner { get; }

		public ReadOnlyCollection<BindingSource> Bindings { get; }

		public bool IsListeningForBinding { get; private set; }

		public BindingSourceType LastInputType { get; private set; }

		public event Action OnBindingsChanged;

		internal PlayerAction(string name, PlayerActionSet owner)
		{
			Name = name;
			Owner = owner;
			Bindings = _bindings.AsReadOnly();
			owner?.AddAction(this);
		}

		public void AddDefaultBinding(BindingSource binding)
		{
			if (binding == null)
			{
				return;
			}
			if (!_defaultBindings.Contains(binding))
			{
				_defaultBindings.Add(binding);
			}
			AddBinding(binding);
		}

		public void AddDefaultBinding(params Key[] keys) => AddDefaultBinding(new KeyBindingSource(keys));

		public void AddDefaultBinding(InputControlType control) => AddDefaultBinding(new DeviceBindingSource(control));

		public bool AddBinding(BindingSource binding)
		{
			if (binding == null || _bindings.Contains(binding))
			{
				return false;
			}
			_bindings.Add(binding);
			BindingsChanged();
			return true;
		}

		public bool RemoveBinding(BindingSource binding)
		{
			if (binding == null || !_bindings.Remove(binding))
			{
				return false;
			}
			BindingsChanged();
			return true;
		}

		public bool ReplaceBinding(BindingSource findBinding, BindingSource withBinding)
		{
			if (findBinding == null || withBinding == null)
			{
				return false;
			}
			int index = _bindings.IndexOf(findBinding);
			if (index < 0)
			{
				return false;
			}
			_bindings[index] = withBinding;
			BindingsChanged();
			return true;
		}

		public bool HasBinding(BindingSource binding) => binding != null && _bindings.Contains(binding);

		internal void ResetBindings()
		{
			_bindings.Clear();
			_bindings.AddRange(_defaultBindings);
			BindingsChanged();
		}

		/// <summary>Listens for a new binding that takes the place of the given one.</summary>
		public void ListenForBindingReplacing(BindingSource binding)
		{
			Owner?.StopListening();
			_replacing = binding;
			_heldAtListen.Clear();
			foreach (BindingSource held in Owner != null ? Owner.PressedSources() : new List<BindingSource>())
			{
				_heldAtListen.Add(held);
			}
			IsListeningForBinding = true;
		}

		public void StopListeningForBinding()
		{
			IsListeningForBinding = false;
			_replacing = null;
			_heldAtListen.Clear();
		}

		internal void SetBindings(List<BindingSource> bindings)
		{
			_bindings.Clear();
			foreach (BindingSource binding in bindings)
			{
				if (!_bindings.Contains(binding))
				{
					_bindings.Add(binding);
				}
			}
			BindingsChanged();
		}

		private void BindingsChanged() => OnBindingsChanged?.Invoke();

		internal void Update(InputDevice device)
		{
			if (IsListeningForBinding)
			{
				Listen(device);
				Commit(0f);
				return;
			}
			float value = 0f;
			BindingSource source = null;
			foreach (BindingSource binding in _bindings)
			{
				float v = binding.GetValue(device);
				if (Math.Abs(v) > Math.Abs(value))
				{
					value = v;
					source = binding;
				}
			}
			Commit(value);
			if (source != null && IsPressed)
			{
				LastInputType = source.BindingSourceType;
				Owner?.NoteInput(LastInputType, source.BindingSourceType == BindingSourceType.KeyBindingSource ? InputDeviceClass.Keyboard : device.DeviceClass);
			}
		}

		private void Listen(InputDevice device)
		{
			BindingListenOptions options = Owner?.ListenOptions ?? new BindingListenOptions();
			List<BindingSource> pressed = PlayerActionSet.PressedSources(device);
			_heldAtListen.IntersectWith(pressed);
			foreach (BindingSource binding in pressed)
			{
				if (!IsListeningForBinding)
				{
					return;
				}
				if (_heldAtListen.Contains(binding))
				{
					continue;
				}
				_heldAtListen.Add(binding);
				if (options.OnBindingFound != null && !options.OnBindingFound(this, binding))
				{
					continue;
				}
				if (HasBinding(binding))
				{
					if (binding == _replacing)
					{
						StopListeningForBinding();
						return;
					}
					options.OnBindingRejected?.Invoke(this, binding, BindingSourceRejectionType.DuplicateBindingOnAction);
					continue;
				}
				if (Owner != null && Owner.HasBinding(binding))
				{
					options.OnBindingRejected?.Invoke(this, binding, BindingSourceRejectionType.DuplicateBindingOnActionSet);
					continue;
				}
				BindingSource replacing = _replacing;
				StopListeningForBinding();
				if (replacing == null || !ReplaceBinding(replacing, binding))
				{
					AddBinding(binding);
					while (options.MaxAllowedBindings > 0 && _bindings.Count > options.MaxAllowedBindings)
					{
						RemoveBinding(_bindings[0]);
					}
				}
				options.OnBindingAdded?.Invoke(this, binding);
				return;
			}
		}
	}

	/// <summary>Two axes made of four actions: X = positiveX - negativeX, Y = positiveY - negativeY.</summary>
	public class PlayerTwoAxisAction : TwoAxisInputControl
	{
		private readonly PlayerAction _negativeX;
		private readonly PlayerAction _positiveX;
		private readonly PlayerAction _negativeY;
		private readonly PlayerAction _positiveY;

		public BindingSourceType LastInputType { get; private set; }

		internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
		{
			_negativeX = negativeX;
			_positiveX = positiveX;
			_negativeY = negativeY;
			_positiveY = positiveY;
		}

		internal void Update()
		{
			Commit(Mathf.Clamp(_positiveX.Value - _negativeX.Value, -1f, 1f), Mathf.Clamp(_positiveY.Value - _negativeY.Value, -1f, 1f));
			PlayerAction latest = null;
			foreach (PlayerAction action in new[] { _negativeX, _positiveX, _negativeY, _positiveY })
			{
				if (action.IsPressed && (latest == null || Math.Abs(action.Value) > Math.Abs(latest.Value)))
				{
					latest = action;
				}
			}
			if (latest != null)
			{
				LastInputType = latest.LastInputType;
			}
		}
	}

	public abstract class PlayerActionSet
	{
		private const string SaveHeader = "InControl.PlayerActionSet 1";

		private readonly List<PlayerAction> _actions = new List<PlayerAction>();
		private readonly List<PlayerTwoAxisAction> _twoAxisActions = new List<PlayerTwoAxisAction>();

		public BindingListenOptions ListenOptions = new BindingListenOptions();

		public BindingSourceType LastInputType { get; private set; }

		public InputDeviceClass LastDeviceClass { get; private set; }

		/// <summary>A set reads the active device.</summary>
		public InputDevice ActiveDevice => InputManager.ActiveDevice;

		protected PlayerActionSet()
		{
			InputManager.AttachPlayerActionSet(this);
		}

		public PlayerAction CreatePlayerAction(string name)
		{
			return new PlayerAction(name, this);
		}

		public PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction,
			PlayerAction positiveYAction)
		{
			PlayerTwoAxisAction action = new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
			_twoAxisActions.Add(action);
			return action;
		}

		internal PlayerAction GetPlayerActionByName(string actionName) => _actions.Find(a => a.Name == actionName);

		internal void AddAction(PlayerAction action)
		{
			if (GetPlayerActionByName(action.Name) != null)
			{
				// A repeated action name throws a bare InvalidOperationException here, whereas
				// InControl throws its own exception type with a message naming the action.
				throw new InvalidOperationException();
			}
			_actions.Add(action);
		}

		/// <summary>Puts every action back on its default bindings.</summary>
		public void Reset()
		{
			foreach (PlayerAction action in _actions)
			{
				action.ResetBindings();
			}
		}

		public void ClearInputState()
		{
			foreach (PlayerAction action in _actions)
			{
				action.ClearInputState();
			}
			foreach (PlayerTwoAxisAction action in _twoAxisActions)
			{
				action.ClearInputState();
			}
		}

		internal bool HasBinding(BindingSource binding) => _actions.Exists(a => a.HasBinding(binding));

		/// <summary>The bindings of every action as text: one line per action, its name then its bindings, tab-separated.</summary>
		public string Save()
		{
			// InControl writes this data as binary turned into a Base64 string rather than as
			// these header and tab-separated lines, so saves made here and saves made by InControl
			// cannot be loaded by the other.
			StringBuilder sb = new StringBuilder(SaveHeader);
			foreach (PlayerAction action in _actions)
			{
				sb.Append('\n').Append(action.Name);
				foreach (BindingSource binding in action.Bindings)
				{
					sb.Append('\t').Append(binding.Serialize());
				}
			}
			return sb.ToString();
		}

		/// <summary>Gives each action named in the data the bindings saved for it; bad data resets the set to its defaults.</summary>
		public void Load(string data)
		{
			if (data == null)
			{
				return;
			}
			string[] lines = data.Replace("\r", string.Empty).Split('\n');
			if (lines[0] != SaveHeader)
			{
				Debug.LogError("PlayerActionSet.Load: unknown binding data.");
				Reset();
				return;
			}
			for (int i = 1; i < lines.Length; i++)
			{
				string[] parts = lines[i].Split('\t');
				PlayerAction action = GetPlayerActionByName(parts[0]);
				if (action == null)
				{
					continue;
				}
				List<BindingSource> bindings = new List<BindingSource>();
				for (int j = 1; j < parts.Length; j++)
				{
					BindingSource binding = BindingSource.Deserialize(parts[j]);
					if (binding != null)
					{
						bindings.Add(binding);
					}
				}
				action.SetBindings(bindings);
			}
		}

		internal void StopListening()
		{
			foreach (PlayerAction action in _actions)
			{
				action.StopListeningForBinding();
			}
		}

		internal void NoteInput(BindingSourceType type, InputDeviceClass deviceClass)
		{
			LastInputType = type;
			LastDeviceClass = deviceClass;
		}

		internal List<BindingSource> PressedSources() => PressedSources(ActiveDevice);

		/// <summary>The keys held and the controls pushed past half way, as binding sources.</summary>
		internal static List<BindingSource> PressedSources(InputDevice device)
		{
			List<BindingSource> pressed = new List<BindingSource>();
			foreach (Key key in KeyInput.AllKeys)
			{
				if (key != Key.None && KeyInput.IsDown(key))
				{
					pressed.Add(new KeyBindingSource(key));
				}
			}
			if (device != null)
			{
				foreach (InputControlType control in Enum.GetValues(typeof(InputControlType)))
				{
					if (control != InputControlType.None && device.GetControl(control).Value > 0.5f)
					{
						pressed.Add(new DeviceBindingSource(control));
					}
				}
			}
			return pressed;
		}

		internal void Update()
		{
			// The set always reads InputManager's active device here, whereas InControl lets a set
			// be given its own Device, which it reads in place of the active one.
			InputDevice device = ActiveDevice;
			foreach (PlayerAction action in _actions.ToArray())
			{
				action.Update(device);
			}
			foreach (PlayerTwoAxisAction action in _twoAxisActions)
			{
				action.Update();
			}
		}
	}
}
