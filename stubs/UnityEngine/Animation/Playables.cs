// Stand-in for UnityEngine.Playables (PlayableDirector, PlayState, DirectorUpdateMode, PlayableGraph) and
// UnityEngine.Animations (AnimationClipPlayable, AnimationPlayableOutput): a director's time runs on game time in the
// frame loop's update while it plays (and it is enabled and active), and it stops at its duration (one second),
// raising `stopped`; it starts when it awakes (play on awake). Graphs and playables keep their values.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine.Playables
{
	internal enum PlayState
	{
		Paused = 0,
		Playing = 1,
	}

	public enum DirectorUpdateMode
	{
		GameTime = 1,
	}

	public class PlayableDirector : Behaviour
	{
		const double Duration = 1.0;

		internal PlayableDirector() { } // reached by reflection (AddComponent)

		bool m_Active;
		PlayState m_State = PlayState.Paused;

		public double time { get; set; }

		public event Action<PlayableDirector> stopped;

		public void Play()
		{
			m_Active = true;
			m_State = PlayState.Playing;
		}

		internal void Stop()
		{
			bool wasActive = m_Active;
			m_Active = false;
			m_State = PlayState.Paused;
			time = 0.0;
			if (wasActive) stopped?.Invoke(this);
		}

		public void RebuildGraph() { }

		internal override void OnEngineAwake() => Play();

		internal override void OnEngineEnable() => LiveComponents<PlayableDirector>.Add(this);
		internal override void OnEngineDisable() => LiveComponents<PlayableDirector>.Remove(this);

		[ModuleInitializer]
		internal static void Init() => EngineLoop.Update += Tick;

		static void Tick()
		{
			double dt = Time.deltaTime;
			foreach (PlayableDirector d in LiveComponents<PlayableDirector>.Snapshot()) {
				if (!Object.IsAlive(d) || !d.isActiveAndEnabled) continue;
				if (d.m_State != PlayState.Playing) continue;
				d.time += dt;
				if (d.time >= Duration) d.Stop();
			}
		}
	}

	// A graph handle; copies share the graph.
	public struct PlayableGraph
	{
		internal sealed class Data
		{
			public bool destroyed, playing;
			public DirectorUpdateMode mode = DirectorUpdateMode.GameTime;
		}

		internal Data m_Data;

		public static PlayableGraph Create() => new PlayableGraph { m_Data = new Data() };

		public bool IsValid() => m_Data != null && !m_Data.destroyed;
		public void Play() { if (IsValid()) m_Data.playing = true; }
		public void Stop() { if (IsValid()) m_Data.playing = false; }
		public void Destroy() { if (m_Data != null) m_Data.destroyed = true; }
		public void SetTimeUpdateMode(DirectorUpdateMode value) { if (IsValid()) m_Data.mode = value; }
	}
}

namespace UnityEngine.Animations
{
	using UnityEngine.Playables;

	public struct AnimationClipPlayable
	{
		internal sealed class Data
		{
			public PlayableGraph graph;
			public AnimationClip clip;
			public double time, speed = 1.0;
		}

		internal Data m_Data;

		public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) =>
			new AnimationClipPlayable { m_Data = new Data { graph = graph, clip = clip } };

		public void SetTime(double value) { if (m_Data != null) m_Data.time = value; }
		public void SetSpeed(double value) { if (m_Data != null) m_Data.speed = value; }
	}

	public struct AnimationPlayableOutput
	{
		internal sealed class Data
		{
			public PlayableGraph graph;
			public string name;
			public Animator target;
			public AnimationClipPlayable source;
		}

		internal Data m_Data;

		public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) =>
			new AnimationPlayableOutput { m_Data = new Data { graph = graph, name = name, target = target } };

		public void SetSourcePlayable(AnimationClipPlayable value) { if (m_Data != null) m_Data.source = value; }
	}
}
