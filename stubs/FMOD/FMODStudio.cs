// Stand-in for the FMOD Studio API (namespace FMOD.Studio): System, EventDescription,
// EventInstance, Bus and their enums and structs. No sound: events, instances and buses are
// handles into StudioStore, which keeps their state. Any event path yields a description;
// parameters are created on first use (one id per parameter name); an instance keeps its playback
// state (start -> PLAYING, stop -> STOPPED), paused flag, 3D attributes and parameter values
// (get returns what set stored; a label sets the label's index); sample data loads at once. Other calls answer RESULT.OK with
// default out values; calls on an invalid handle answer ERR_INVALID_HANDLE.
using System;
using System.Collections.Generic;

namespace FMOD.Studio
{
	public enum PLAYBACK_STATE
	{
		PLAYING,
		SUSTAINING,
		STOPPED,
		STARTING,
		STOPPING,
	}

	public enum STOP_MODE
	{
		ALLOWFADEOUT,
		IMMEDIATE,
	}

	public enum LOADING_STATE
	{
		UNLOADING,
		UNLOADED,
		LOADING,
		LOADED,
		ERROR,
	}

	[Flags]
	public enum PARAMETER_FLAGS
	{
		READONLY = 0x01,
		AUTOMATIC = 0x02,
		GLOBAL = 0x04,
		DISCRETE = 0x08,
		LABELED = 0x10,
	}

	public struct PARAMETER_ID : IEquatable<PARAMETER_ID>
	{
		internal uint data1;
		internal uint data2;

		public bool Equals(PARAMETER_ID other) => data1 == other.data1 && data2 == other.data2;

		public override bool Equals(object obj) => obj is PARAMETER_ID other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(data1, data2);
	}

	public struct PARAMETER_DESCRIPTION
	{
		public string name;
		public PARAMETER_ID id;
		public PARAMETER_FLAGS flags;
	}

	public struct CPU_USAGE
	{
		public float update;
	}

	/// <summary>The state behind the Studio handles; cleared by EngineLoop.Reset.</summary>
	internal static class StudioStore
	{
		internal sealed class Parameter
		{
			public PARAMETER_ID id;
			public string name;
			public readonly List<string> labels = new List<string>();
		}

		internal sealed class EventData
		{
			public string path;
			public GUID guid;
			public bool samplesLoaded;
			public readonly List<Parameter> parameters = new List<Parameter>();
		}

		internal sealed class InstanceData
		{
			public IntPtr description;
			public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
			public bool paused;
			public bool released;
			public ATTRIBUTES_3D attributes;
			public readonly Dictionary<PARAMETER_ID, float> values = new Dictionary<PARAMETER_ID, float>();
		}

		internal sealed class BusData
		{
			public bool paused;
			public bool mute;
			public float volume = 1f;
		}

		private static readonly Dictionary<IntPtr, object> _handles = new Dictionary<IntPtr, object>();
		private static readonly Dictionary<string, IntPtr> _eventsByPath = new Dictionary<string, IntPtr>();
		private static readonly Dictionary<GUID, IntPtr> _eventsByGuid = new Dictionary<GUID, IntPtr>();
		private static readonly Dictionary<string, IntPtr> _busesByPath = new Dictionary<string, IntPtr>();
		private static readonly Dictionary<string, Parameter> _parametersByName = new Dictionary<string, Parameter>();
		private static readonly Dictionary<PARAMETER_ID, Parameter> _parametersById = new Dictionary<PARAMETER_ID, Parameter>();
		internal static readonly Dictionary<PARAMETER_ID, float> globalValues = new Dictionary<PARAMETER_ID, float>();
		internal static ATTRIBUTES_3D[] listeners = new ATTRIBUTES_3D[1];
		private static long _next = 16;

		internal static void Clear()
		{
			_handles.Clear();
			_eventsByPath.Clear();
			_eventsByGuid.Clear();
			_busesByPath.Clear();
			_parametersByName.Clear();
			_parametersById.Clear();
			globalValues.Clear();
			listeners = new ATTRIBUTES_3D[1];
		}

		internal static IntPtr Add(object data)
		{
			IntPtr handle = new IntPtr(++_next);
			_handles[handle] = data;
			return handle;
		}

		internal static T Get<T>(IntPtr handle) where T : class
		{
			return handle != IntPtr.Zero && _handles.TryGetValue(handle, out object data) ? data as T : null;
		}

		internal static void Remove(IntPtr handle) => _handles.Remove(handle);

		internal static GUID GuidOfPath(string path)
		{
			byte[] hash = global::System.Security.Cryptography.MD5.HashData(global::System.Text.Encoding.UTF8.GetBytes(path));
			return new GUID(new Guid(hash));
		}

		internal static IntPtr Event(string path)
		{
			if (!_eventsByPath.TryGetValue(path, out IntPtr handle))
			{
				EventData data = new EventData { path = path, guid = GuidOfPath(path) };
				handle = Add(data);
				_eventsByPath[path] = handle;
				_eventsByGuid[data.guid] = handle;
			}
			return handle;
		}

		internal static IntPtr Event(GUID guid)
		{
			return _eventsByGuid.TryGetValue(guid, out IntPtr handle) ? handle : Event(guid.ToString());
		}

		internal static IntPtr Bus(string path)
		{
			if (!_busesByPath.TryGetValue(path, out IntPtr handle))
			{
				handle = Add(new BusData());
				_busesByPath[path] = handle;
			}
			return handle;
		}

		internal static Parameter Param(string name)
		{
			if (!_parametersByName.TryGetValue(name, out Parameter p))
			{
				uint n = (uint)_parametersByName.Count + 1;
				p = new Parameter { name = name, id = new PARAMETER_ID { data1 = n, data2 = (uint)name.GetHashCode() } };
				_parametersByName[name] = p;
				_parametersById[p.id] = p;
			}
			return p;
		}

		internal static Parameter Param(PARAMETER_ID id)
		{
			return _parametersById.TryGetValue(id, out Parameter p) ? p : null;
		}

		internal static Parameter Param(List<Parameter> owner, string name)
		{
			Parameter p = Param(name);
			if (!owner.Contains(p))
			{
				owner.Add(p);
			}
			return p;
		}

		internal static PARAMETER_DESCRIPTION Describe(Parameter p, bool global)
		{
			PARAMETER_FLAGS flags = global ? PARAMETER_FLAGS.GLOBAL : 0;
			if (p.labels.Count > 0)
			{
				flags |= PARAMETER_FLAGS.LABELED | PARAMETER_FLAGS.DISCRETE;
			}
			return new PARAMETER_DESCRIPTION
			{
				name = p.name,
				id = p.id,
				flags = flags,
			};
		}

		internal static float LabelIndex(Parameter p, string label)
		{
			int index = p.labels.IndexOf(label);
			if (index < 0)
			{
				p.labels.Add(label);
				index = p.labels.Count - 1;
			}
			return index;
		}
	}

	/// <summary>The one Studio system, always running.</summary>
	public struct System
	{
		public bool isValid() => true;

		public RESULT getCoreSystem(out FMOD.System coresystem)
		{
			coresystem = default;
			return RESULT.OK;
		}

		/// <summary>
		/// Any non-empty path yields a description here, created on first request; FMOD Studio
		/// answers ERR_EVENT_NOTFOUND for a path that is not in a loaded bank.
		/// </summary>
		public RESULT getEvent(string path, out EventDescription _event)
		{
			_event = default;
			if (string.IsNullOrEmpty(path))
			{
				return RESULT.ERR_EVENT_NOTFOUND;
			}
			_event = new EventDescription(StudioStore.Event(path));
			return RESULT.OK;
		}

		/// <summary>
		/// An unknown non-null GUID gets an event here whose path is the GUID's braced string form,
		/// where FMOD Studio fails to find the event.
		/// </summary>
		public RESULT getEventByID(GUID id, out EventDescription _event)
		{
			_event = default;
			if (id.IsNull)
			{
				return RESULT.ERR_EVENT_NOTFOUND;
			}
			_event = new EventDescription(StudioStore.Event(id));
			return RESULT.OK;
		}

		/// <summary>
		/// Any non-empty path yields a bus here, created on first request; FMOD Studio fails for a
		/// bus that is not in a loaded bank.
		/// </summary>
		public RESULT getBus(string path, out Bus bus)
		{
			bus = default;
			if (string.IsNullOrEmpty(path))
			{
				return RESULT.ERR_INVALID_PARAM;
			}
			bus = new Bus(StudioStore.Bus(path));
			return RESULT.OK;
		}

		public RESULT flushCommands() => RESULT.OK;

		public RESULT getCPUUsage(out CPU_USAGE usage, out FMOD.CPU_USAGE usage_core)
		{
			usage = default;
			usage_core = default;
			return RESULT.OK;
		}

		/// <summary>
		/// This stub sets no upper bound, while FMOD allows at most 8 listeners.
		/// </summary>
		public RESULT setNumListeners(int numlisteners)
		{
			if (numlisteners < 1)
			{
				return RESULT.ERR_INVALID_PARAM;
			}
			Array.Resize(ref StudioStore.listeners, numlisteners);
			return RESULT.OK;
		}

		public RESULT setListenerAttributes(int listener, ATTRIBUTES_3D attributes)
		{
			if (listener < 0 || listener >= StudioStore.listeners.Length)
			{
				return RESULT.ERR_INVALID_PARAM;
			}
			StudioStore.listeners[listener] = attributes;
			return RESULT.OK;
		}

		/// <summary>
		/// The attenuation position is ignored in this stub.
		/// </summary>
		public RESULT setListenerAttributes(int listener, ATTRIBUTES_3D attributes, VECTOR attenuationposition)
		{
			return setListenerAttributes(listener, attributes);
		}

		/// <summary>
		/// An unknown name creates a new global parameter here, where FMOD Studio answers that the
		/// parameter is not found.
		/// </summary>
		public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
		{
			parameter = default;
			if (string.IsNullOrEmpty(name))
			{
				return RESULT.ERR_INVALID_PARAM;
			}
			parameter = StudioStore.Describe(StudioStore.Param(name), true);
			return RESULT.OK;
		}

		public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
		{
			StudioStore.globalValues[id] = value;
			return RESULT.OK;
		}

		/// <summary>
		/// An unknown label is appended as the parameter's next label, and its index is stored;
		/// FMOD Studio rejects a label the parameter does not define.
		/// </summary>
		public RESULT setParameterByIDWithLabel(PARAMETER_ID id, string label, bool ignoreseekspeed = false)
		{
			StudioStore.Parameter p = StudioStore.Param(id);
			if (p == null || label == null)
			{
				return RESULT.ERR_INVALID_PARAM;
			}
			StudioStore.globalValues[id] = StudioStore.LabelIndex(p, label);
			return RESULT.OK;
		}

		public RESULT getParameterByID(PARAMETER_ID id, out float value)
		{
			return getParameterByID(id, out value, out _);
		}

		public RESULT getParameterByID(PARAMETER_ID id, out float value, out float finalvalue)
		{
			StudioStore.globalValues.TryGetValue(id, out value);
			finalvalue = value;
			return RESULT.OK;
		}

	}

	public struct EventDescription
	{
		internal IntPtr handle;

		internal EventDescription(IntPtr ptr)
		{
			handle = ptr;
		}

		private StudioStore.EventData Data => StudioStore.Get<StudioStore.EventData>(handle);

		public bool isValid() => Data != null;

		/// <summary>
		/// Sample data counts as loaded at once here; FMOD Studio loads it asynchronously and
		/// reports LOADING first.
		/// </summary>
		public RESULT createInstance(out EventInstance instance)
		{
			instance = default;
			StudioStore.EventData data = Data;
			if (data == null)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}
			data.samplesLoaded = true;
			instance = new EventInstance(StudioStore.Add(new StudioStore.InstanceData { description = handle }));
			return RESULT.OK;
		}

		public RESULT getPath(out string path)
		{
			path = Data?.path;
			return path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}

		/// <summary>
		/// This is always false in this stub, whatever the event.
		/// </summary>
		public RESULT isOneshot(out bool oneshot)
		{
			oneshot = false;
			return Result();
		}

		/// <summary>LOADED once loadSampleData was called or an instance was created, else UNLOADED.</summary>
		public RESULT getSampleLoadingState(out LOADING_STATE state)
		{
			state = Data != null && Data.samplesLoaded ? LOADING_STATE.LOADED : LOADING_STATE.UNLOADED;
			return Result();
		}

		public RESULT loadSampleData()
		{
			StudioStore.EventData data = Data;
			if (data != null)
			{
				data.samplesLoaded = true;
			}
			return Result();
		}

		public RESULT getParameterDescriptionCount(out int count)
		{
			count = Data?.parameters.Count ?? 0;
			return Result();
		}

		public RESULT getParameterDescriptionByIndex(int index, out PARAMETER_DESCRIPTION parameter)
		{
			parameter = default;
			StudioStore.EventData data = Data;
			if (data == null)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}
			if (index < 0 || index >= data.parameters.Count)
			{
				return RESULT.ERR_INVALID_PARAM;
			}
			parameter = StudioStore.Describe(data.parameters[index], false);
			return RESULT.OK;
		}

		/// <summary>
		/// Asking for an unknown name adds that parameter to the event here; FMOD Studio answers
		/// that the parameter is not found.
		/// </summary>
		public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
		{
			parameter = default;
			StudioStore.EventData data = Data;
			if (data == null)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}
			if (string.IsNullOrEmpty(name))
			{
				return RESULT.ERR_INVALID_PARAM;
			}
			parameter = StudioStore.Describe(StudioStore.Param(data.parameters, name), false);
			return RESULT.OK;
		}

		private RESULT Result() => Data != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
	}

	public struct EventInstance
	{
		internal IntPtr handle;

		internal EventInstance(IntPtr ptr)
		{
			handle = ptr;
		}

		private StudioStore.InstanceData Data => StudioStore.Get<StudioStore.InstanceData>(handle);

		public bool isValid() => Data != null;

		public void clearHandle() => handle = IntPtr.Zero;

		/// <summary>
		/// The state becomes PLAYING at once here; FMOD Studio reports STARTING until its next
		/// update.
		/// </summary>
		public RESULT start()
		{
			StudioStore.InstanceData data = Data;
			if (data != null)
			{
				data.state = PLAYBACK_STATE.PLAYING;
			}
			return Result(data);
		}

		/// <summary>
		/// The mode is ignored here: the instance is STOPPED at once, with none of the STOPPING
		/// fade-out that FMOD Studio gives under ALLOWFADEOUT.
		/// </summary>
		public RESULT stop(STOP_MODE mode)
		{
			StudioStore.InstanceData data = Data;
			if (data != null)
			{
				data.state = PLAYBACK_STATE.STOPPED;
				if (data.released)
				{
					StudioStore.Remove(handle);
				}
			}
			return Result(data);
		}

		/// <summary>The instance goes away once it is stopped (at once if it is not playing).</summary>
		public RESULT release()
		{
			StudioStore.InstanceData data = Data;
			if (data != null)
			{
				data.released = true;
				if (data.state == PLAYBACK_STATE.STOPPED)
				{
					StudioStore.Remove(handle);
				}
			}
			return Result(data);
		}

		public RESULT getPlaybackState(out PLAYBACK_STATE state)
		{
			StudioStore.InstanceData data = Data;
			state = data != null ? data.state : PLAYBACK_STATE.STOPPED;
			return Result(data);
		}

		public RESULT setPaused(bool paused)
		{
			StudioStore.InstanceData data = Data;
			if (data != null)
			{
				data.paused = paused;
			}
			return Result(data);
		}

		public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
		{
			StudioStore.InstanceData data = Data;
			if (data != null)
			{
				data.attributes = attributes;
			}
			return Result(data);
		}

		public RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
		{
			StudioStore.InstanceData data = Data;
			attributes = data != null ? data.attributes : default;
			return Result(data);
		}

		public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
		{
			StudioStore.InstanceData data = Data;
			if (data != null)
			{
				data.values[id] = value;
			}
			return Result(data);
		}

		/// <summary>
		/// As on the system, an unknown label is appended and its index is stored, where FMOD
		/// Studio rejects it.
		/// </summary>
		public RESULT setParameterByIDWithLabel(PARAMETER_ID id, string label, bool ignoreseekspeed = false)
		{
			StudioStore.InstanceData data = Data;
			if (data == null)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}
			StudioStore.Parameter p = StudioStore.Param(id);
			if (p == null || label == null)
			{
				return RESULT.ERR_INVALID_PARAM;
			}
			data.values[id] = StudioStore.LabelIndex(p, label);
			return RESULT.OK;
		}

		public RESULT getParameterByID(PARAMETER_ID id, out float value)
		{
			return getParameterByID(id, out value, out _);
		}

		public RESULT getParameterByID(PARAMETER_ID id, out float value, out float finalvalue)
		{
			StudioStore.InstanceData data = Data;
			value = 0f;
			data?.values.TryGetValue(id, out value);
			finalvalue = value;
			return Result(data);
		}

		/// <summary>
		/// This is always false in this stub.
		/// </summary>
		public RESULT isVirtual(out bool virtualstate)
		{
			StudioStore.InstanceData data = Data;
			virtualstate = false;
			return Result(data);
		}

		public RESULT getChannelGroup(out FMOD.ChannelGroup group)
		{
			StudioStore.InstanceData data = Data;
			group = data != null ? new FMOD.ChannelGroup(handle) : default;
			return Result(data);
		}

		public RESULT getCPUUsage(out uint exclusive, out uint inclusive)
		{
			exclusive = 0;
			inclusive = 0;
			return Result(Data);
		}

		private static RESULT Result(StudioStore.InstanceData data) => data != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
	}

	public struct Bus
	{
		internal IntPtr handle;

		internal Bus(IntPtr ptr)
		{
			handle = ptr;
		}

		private StudioStore.BusData Data => StudioStore.Get<StudioStore.BusData>(handle);

		public RESULT setPaused(bool paused)
		{
			StudioStore.BusData data = Data;
			if (data != null)
			{
				data.paused = paused;
			}
			return Result(data);
		}

		public RESULT getPaused(out bool paused)
		{
			StudioStore.BusData data = Data;
			paused = data != null && data.paused;
			return Result(data);
		}

		public RESULT setMute(bool mute)
		{
			StudioStore.BusData data = Data;
			if (data != null)
			{
				data.mute = mute;
			}
			return Result(data);
		}

		public RESULT setVolume(float volume)
		{
			StudioStore.BusData data = Data;
			if (data != null)
			{
				data.volume = volume;
			}
			return Result(data);
		}

		public RESULT getVolume(out float volume)
		{
			return getVolume(out volume, out _);
		}

		public RESULT getVolume(out float volume, out float finalvolume)
		{
			StudioStore.BusData data = Data;
			volume = data != null ? data.volume : 0f;
			finalvolume = data != null && !data.mute ? volume : 0f;
			return Result(data);
		}

		private static RESULT Result(StudioStore.BusData data) => data != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
	}
}
