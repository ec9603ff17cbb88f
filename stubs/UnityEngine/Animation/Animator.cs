// Stand-in for UnityEngine.Animator and its value types (AnimatorStateInfo, AnimatorClipInfo, AnimatorTransitionInfo,
// AnimatorControllerParameter, RuntimeAnimatorController, AnimatorCullingMode): a parameter store, and per layer
// the state last set by Play/CrossFade*, whose time advances by speed in the frame loop's update (while the Animator is
// enabled and active) and in Update(dt); every state's clip lasts one second; no cross-fades (they complete at once);
// a controller holds the states HasState knows (RuntimeAnimatorController.AddState) and exit-time transitions
// (AddExitTransition), both from the asset's graph, which move on to the next state once its time is reached;
// disabling resets states and parameters unless keepAnimatorStateOnDisable.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorCullingMode
	{
		AlwaysAnimate = 0,
		CullUpdateTransforms = 1,
		CullCompletely = 2,
	}

	public class AnimatorControllerParameter
	{
		internal AnimatorControllerParameter(int hash) { nameHash = hash; }

		public int nameHash { get; }
	}

	public class RuntimeAnimatorController : Object
	{
		// The controller asset's states by layer, as hashes of their short and full names (host API: the asset's graph).
		internal readonly HashSet<(int layer, int state)> m_States = new HashSet<(int, int)>();
		// The controller asset's transitions that leave a state on its exit time (host API: the asset's graph).
		internal readonly List<(int from, string to, float exitTime)> m_ExitTransitions = new List<(int, string, float)>();

		// A state of the layer, by its name or "Layer.Name" path.
		public void AddState(string stateName, int layer = 0)
		{
			m_States.Add((layer, Animator.StringToHash(stateName)));
			m_States.Add((layer, Animator.StringToHash(stateName.Substring(stateName.LastIndexOf('.') + 1))));
		}

		public void AddExitTransition(string fromState, string toState, float exitTime = 1f) =>
			m_ExitTransitions.Add((Animator.StringToHash(fromState), toState, exitTime));
	}

	public struct AnimatorStateInfo
	{
		internal int m_FullPath, m_ShortName;
		internal float m_NormalizedTime, m_Length;

		public int fullPathHash => m_FullPath;
		public int shortNameHash => m_ShortName;
		public float normalizedTime => m_NormalizedTime;
		public float length => m_Length;
		public bool IsName(string name)
		{
			int h = Animator.StringToHash(name);
			return h == m_FullPath || h == m_ShortName;
		}
	}

	public struct AnimatorClipInfo
	{
		internal AnimationClip m_Clip;

		public AnimationClip clip => m_Clip;
	}

	public struct AnimatorTransitionInfo
	{
		public float normalizedTime => 0f;
	}

	public class Animator : Behaviour
	{
		internal Animator() { } // reached by reflection (AddComponent)

		// Every state's clip length in seconds (the assets' clip lengths are not known).
		internal const float ClipLength = 1f;

		sealed class LayerState
		{
			public string name = "";
			public int fullPath, shortName;
			public float time;
			public float weight;
			public AnimationClip clip;
		}

		sealed class Param
		{
			public float f;
			public int i;
			public bool b;
		}

		readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
		readonly Dictionary<string, int> m_LayerNames = new Dictionary<string, int> { { "Base Layer", 0 } };
		readonly Dictionary<int, Param> m_Params = new Dictionary<int, Param>();
		readonly List<int> m_ParamOrder = new List<int>();

		public float speed { get; set; } = 1f;
		public bool keepAnimatorStateOnDisable { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		// ---- hashes ----
		static readonly uint[] s_Crc = BuildCrc();

		static uint[] BuildCrc()
		{
			var t = new uint[256];
			for (uint n = 0; n < 256; n++) {
				uint c = n;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				t[n] = c;
			}
			return t;
		}

		// CRC-32 of the UTF-8 name.
		public static int StringToHash(string name)
		{
			uint c = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
				c = s_Crc[(c ^ b) & 0xFF] ^ (c >> 8);
			return (int)(c ^ 0xFFFFFFFFu);
		}

		// ---- parameters ----
		Param GetParam(int id)
		{
			if (!m_Params.TryGetValue(id, out Param p)) {
				p = new Param();
				m_Params[id] = p;
				m_ParamOrder.Add(id);
			}
			return p;
		}

		public void SetFloat(string name, float value) => GetParam(StringToHash(name)).f = value;
		public void SetFloat(int id, float value) => GetParam(id).f = value;
		public float GetFloat(string name) => GetFloat(StringToHash(name));
		public float GetFloat(int id) => m_Params.TryGetValue(id, out Param p) ? p.f : 0f;

		public void SetBool(string name, bool value) => GetParam(StringToHash(name)).b = value;
		public void SetBool(int id, bool value) => GetParam(id).b = value;
		public bool GetBool(string name) => GetBool(StringToHash(name));
		public bool GetBool(int id) => m_Params.TryGetValue(id, out Param p) && p.b;

		public void SetInteger(string name, int value) => GetParam(StringToHash(name)).i = value;
		public void SetInteger(int id, int value) => GetParam(id).i = value;
		public int GetInteger(string name) => GetInteger(StringToHash(name));
		public int GetInteger(int id) => m_Params.TryGetValue(id, out Param p) ? p.i : 0;

		public void SetTrigger(string name) => GetParam(StringToHash(name)).b = true;
		public void SetTrigger(int id) => GetParam(id).b = true;
		public void ResetTrigger(string name) => GetParam(StringToHash(name)).b = false;
		public void ResetTrigger(int id) => GetParam(id).b = false;

		public int parameterCount => m_Params.Count;

		public AnimatorControllerParameter[] parameters
		{
			get
			{
				var result = new AnimatorControllerParameter[m_ParamOrder.Count];
				for (int k = 0; k < result.Length; k++) result[k] = new AnimatorControllerParameter(m_ParamOrder[k]);
				return result;
			}
		}

		// ---- layers ----
		LayerState Layer(int layer)
		{
			if (layer < 0) layer = 0;
			if (!m_Layers.TryGetValue(layer, out LayerState s)) {
				s = new LayerState { weight = layer == 0 ? 1f : 0f };
				m_Layers[layer] = s;
			}
			return s;
		}

		// Layer names are numbered in the order they are first asked for ("Base Layer" is 0).
		public int GetLayerIndex(string layerName)
		{
			if (!m_LayerNames.TryGetValue(layerName, out int index)) {
				index = m_LayerNames.Count;
				m_LayerNames[layerName] = index;
			}
			return index;
		}

		public void SetLayerWeight(int layerIndex, float weight) => Layer(layerIndex).weight = weight;

		// ---- states ----
		void SetState(int layer, string name, int fullPath, int shortName, float? time)
		{
			LayerState s = Layer(layer);
			bool same = s.fullPath == fullPath && (s.fullPath != 0 || s.shortName != 0);
			if (!same) {
				s.fullPath = fullPath;
				s.shortName = shortName;
				s.name = name ?? "";
				s.clip = null;
				s.time = 0f;
			}
			if (time.HasValue) s.time = time.Value;
		}

		void SetState(string stateName, int layer, float? time)
		{
			string shortName = stateName;
			int dot = stateName.LastIndexOf('.');
			if (dot >= 0) shortName = stateName.Substring(dot + 1);
			SetState(layer, shortName, StringToHash(stateName), StringToHash(shortName), time);
		}

		void SetState(int stateNameHash, int layer, float? time) => SetState(layer, null, stateNameHash, stateNameHash, time);

		static float? Normalized(float normalizedTime) => float.IsNegativeInfinity(normalizedTime) ? null : normalizedTime * ClipLength;

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => SetState(stateName, layer, Normalized(normalizedTime));
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => SetState(stateNameHash, layer, Normalized(normalizedTime));

		public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity) => SetState(stateName, layer, float.IsNegativeInfinity(fixedTime) ? null : fixedTime);
		public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity) => SetState(stateNameHash, layer, float.IsNegativeInfinity(fixedTime) ? null : fixedTime);

		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f) =>
			SetState(stateName, layer, Normalized(normalizedTimeOffset));
		public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f) =>
			SetState(stateHashName, layer, Normalized(normalizedTimeOffset));

		public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f) =>
			SetState(stateName, layer, fixedTimeOffset);
		public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f) =>
			SetState(stateHashName, layer, fixedTimeOffset);

		public bool HasState(int layerIndex, int stateID) => runtimeAnimatorController != null && runtimeAnimatorController.m_States.Contains((layerIndex, stateID));
		public bool IsInTransition(int layerIndex) => false;
		public void ForceStateNormalizedTime(float normalizedTime) => Layer(0).time = normalizedTime * ClipLength;
		public void StopPlayback() { }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			LayerState s = Layer(layerIndex);
			return new AnimatorStateInfo { m_FullPath = s.fullPath, m_ShortName = s.shortName, m_NormalizedTime = s.time / ClipLength, m_Length = ClipLength };
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;

		// One clip per state, named after the state (empty when it was played by hash).
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			LayerState s = Layer(layerIndex);
			if (s.clip == null) s.clip = new AnimationClip { name = s.name };
			return new[] { new AnimatorClipInfo { m_Clip = s.clip } };
		}

		// Advances every layer's state time by deltaTime times speed.
		public void Update(float deltaTime)
		{
			float dt = deltaTime * speed;
			foreach (LayerState s in m_Layers.Values) s.time += dt;
			if (runtimeAnimatorController == null) return;
			foreach (KeyValuePair<int, LayerState> layer in new List<KeyValuePair<int, LayerState>>(m_Layers))
				foreach ((int from, string to, float exitTime) t in runtimeAnimatorController.m_ExitTransitions)
					if ((t.from == layer.Value.fullPath || t.from == layer.Value.shortName) && layer.Value.time >= t.exitTime * ClipLength) {
						SetState(t.to, layer.Key, null);
						break;
					}
		}

		internal override void OnEngineEnable() => LiveComponents<Animator>.Add(this);

		// Disabling returns states and parameters to their defaults unless keepAnimatorStateOnDisable.
		internal override void OnEngineDisable()
		{
			LiveComponents<Animator>.Remove(this);
			if (keepAnimatorStateOnDisable) return;
			m_Layers.Clear();
			m_Params.Clear();
			m_ParamOrder.Clear();
		}

		[ModuleInitializer]
		internal static void Init() => EngineLoop.Update += Tick;

		static void Tick()
		{
			float dt = Time.deltaTime;
			foreach (Animator a in LiveComponents<Animator>.Snapshot())
				if (Object.IsAlive(a) && a.isActiveAndEnabled) a.Update(dt);
		}
	}
}
