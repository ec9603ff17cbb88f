// Stand-in for UnityEngine.ParticleSystem: the modules are write-through views of their system's stored
// values; Play/Stop/Clear drive a play state that the frame loop advances (EngineLoop.Update):
// time runs by simulationSpeed over scaled time, a non-looping system stops emitting after its duration, and
// after emission stops the system stays alive for its start lifetime (the particles it would still show)
// before it stops. A play-on-awake system starts when it becomes enabled on a live object (and again each
// time its GameObject comes back active); deactivation stops and clears it. Particles exist only as a stored
// list: SetParticles fills it, and they die when their remaining lifetime runs out; GetParticles/trigger/collision
// queries read the stored lists (empty unless set). Nothing is drawn.
// As in Unity, a ParticleSystem comes with its ParticleSystemRenderer.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public sealed partial class ParticleSystem : Component
	{
		// ---- stored module values (structs, so a clone of the component copies them) ----
		internal struct MainData
		{
			public float duration; public bool loop; public MinMaxCurve startLifetime, startSize, startRotationY;
			public MinMaxGradient startColor; public float simulationSpeed; public bool playOnAwake; public int maxParticles;
			public ParticleSystemCullingMode cullingMode;
		}
		internal struct EmissionData { public bool enabled; public MinMaxCurve rateOverTime, rateOverDistance; public Burst[] bursts; }
		internal struct ShapeData { public float radius, arc; public Vector3 rotation; public MeshRenderer meshRenderer; }
		internal struct NoiseData { public bool enabled; public MinMaxCurve strength; }
		internal struct VelocityData { public MinMaxCurve x, y, z, orbitalY, orbitalZ, radial, speedModifier; }
		internal struct CollisionData
		{
			public ParticleSystemCollisionType type; public LayerMask collidesWith; public bool enableDynamicColliders;
			public int maxCollisionShapes; public float radiusScale; public Transform[] planes;
		}

		internal MainData m_Main = new MainData {
			duration = 5f, loop = true, startLifetime = 5f, startSize = 1f, startColor = Color.white, simulationSpeed = 1f,
			playOnAwake = true, maxParticles = 1000,
		};
		internal EmissionData m_Emission = new EmissionData { enabled = true, rateOverTime = 10f, bursts = new Burst[0] };
		internal ShapeData m_Shape = new ShapeData { radius = 1f, arc = 360f };
		internal NoiseData m_Noise = new NoiseData { strength = 1f };
		internal VelocityData m_Velocity = new VelocityData { speedModifier = 1f };
		internal float m_LimitVelocityDampen = 1f;
		internal CollisionData m_Collision = new CollisionData { collidesWith = -1, enableDynamicColliders = true, maxCollisionShapes = 256, radiusScale = 1f, planes = new Transform[0] };
		internal float m_ExternalForcesMultiplier = 1f;
		internal ParticleSystem[] m_SubEmitters = new ParticleSystem[0];
		internal Component[] m_TriggerColliders = new Component[0];

		internal ParticleSystem() { } // reached by reflection (AddComponent)

		// ---- play state ----
		bool m_Playing, m_Emitting;
		float m_Time, m_Linger;
		Particle[] m_Particles = new Particle[0];
		Particle[] m_Enter = new Particle[0], m_Exit = new Particle[0], m_Inside = new Particle[0], m_Outside = new Particle[0];
		static readonly List<ParticleSystem> s_Live = new List<ParticleSystem>();

		public bool isPlaying => m_Playing;
		public bool isEmitting => m_Playing && m_Emitting;
		public float time { get => m_Time; set => m_Time = Mathf.Max(0f, value); }

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);
		public NoiseModule noise => new NoiseModule(this);
		public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
		public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(this);
		public CollisionModule collision => new CollisionModule(this);
		public ExternalForcesModule externalForces => new ExternalForcesModule(this);
		public SubEmittersModule subEmitters => new SubEmittersModule(this);
		public TriggerModule trigger => new TriggerModule(this);

		// The system and (with children) every particle system below it.
		void ForEach(bool withChildren, Action<ParticleSystem> action) {
			action(this);
			if (!withChildren) return;
			foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
				if (!ReferenceEquals(ps, this)) action(ps);
		}

		public void Play(bool withChildren = true) => ForEach(withChildren, ps => ps.PlaySelf());
		void PlaySelf() {
			if (!m_Playing) m_Time = 0f;
			m_Playing = true; m_Emitting = true; m_Linger = 0f;
		}

		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) =>
			ForEach(withChildren, ps => ps.StopSelf(stopBehavior));
		void StopSelf(ParticleSystemStopBehavior stopBehavior) {
			bool wasEmitting = m_Playing && m_Emitting;
			m_Emitting = false;
			if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) { m_Particles = new Particle[0]; m_Linger = 0f; }
			else if (wasEmitting) m_Linger = MaxLifetime();
			if (m_Linger <= 0f && m_Particles.Length == 0) ResetState();
		}

		public void Clear(bool withChildren = true) => ForEach(withChildren, ps => { ps.m_Particles = new Particle[0]; ps.m_Linger = 0f; });

		public bool IsAlive(bool withChildren = true) {
			bool alive = false;
			ForEach(withChildren, ps => alive |= (ps.m_Playing && (ps.m_Emitting || ps.m_Linger > 0f)) || ps.m_Particles.Length > 0);
			return alive;
		}

		public int GetParticles(Particle[] particles) {
			int n = Math.Min(particles.Length, m_Particles.Length);
			Array.Copy(m_Particles, particles, n);
			return n;
		}
		public void SetParticles(Particle[] particles, int size) {
			var list = new List<Particle>();
			for (int i = 0; i < size && i < particles.Length; i++) if (particles[i].remainingLifetime > 0f) list.Add(particles[i]);
			m_Particles = list.ToArray();
		}

		ref Particle[] TriggerList(ParticleSystemTriggerEventType type) {
			switch (type) {
				case ParticleSystemTriggerEventType.Enter: return ref m_Enter;
				case ParticleSystemTriggerEventType.Exit: return ref m_Exit;
				case ParticleSystemTriggerEventType.Inside: return ref m_Inside;
				default: return ref m_Outside;
			}
		}
		public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles) {
			particles.Clear(); particles.AddRange(TriggerList(type)); return particles.Count;
		}
		public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles) => TriggerList(type) = particles.ToArray();

		// No physics for particles: no collision events.
		public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents) { collisionEvents.Clear(); return 0; }

		// ---- stepping ----
		float MaxLifetime() => m_Main.startLifetime.mode == ParticleSystemCurveMode.TwoConstants
			? Mathf.Max(m_Main.startLifetime.constantMin, m_Main.startLifetime.constantMax) : m_Main.startLifetime.constant;

		void ResetState() {
			m_Particles = new Particle[0]; m_Playing = false; m_Emitting = false; m_Linger = 0f; m_Time = 0f;
		}

		void Advance(float dt) {
			if (dt <= 0f) return;
			if (m_Particles.Length > 0) {
				var list = new List<Particle>(m_Particles.Length);
				foreach (var p0 in m_Particles) {
					var p = p0;
					// Only the remaining lifetime changes as time passes; Unity also moves each
					// particle by its velocity, which this stub never applies.
					p.remainingLifetime -= dt;
					if (p.remainingLifetime <= 0f) continue;
					list.Add(p);
				}
				m_Particles = list.ToArray();
			}
			if (!m_Playing) return;
			if (m_Emitting) {
				m_Time += dt;
				float duration = Mathf.Max(0.0001f, m_Main.duration);
				if (m_Time >= duration) {
					if (m_Main.loop) m_Time %= duration;
					else { m_Time = duration; m_Emitting = false; m_Linger = MaxLifetime(); }
				}
			} else {
				m_Linger -= dt;
			}
			if (!m_Emitting && m_Linger <= 0f && m_Particles.Length == 0) ResetState();
		}

		// Enabled on a live, active object (also after Instantiate or reactivation): play on awake from a clean state.
		internal override void OnEngineEnable() {
			if (!s_Live.Contains(this)) s_Live.Add(this);
			ResetState();
			if (m_Main.playOnAwake) PlaySelf();
		}
		internal override void OnEngineDisable() {
			s_Live.Remove(this);
			ResetState();
		}
		internal override void OnEngineDestroy() { s_Live.Remove(this); }

		[ModuleInitializer]
		internal static void RegisterWithLoop() {
			EngineLoop.Update += () => {
				foreach (var ps in s_Live.ToArray())
					if (ps != null) ps.Advance(Time.deltaTime * ps.m_Main.simulationSpeed);
			};
			EngineLoop.Resetting += () => s_Live.Clear();
		}

		// ---- values ----
		public struct MinMaxCurve
		{
			/// <summary>
			/// Unlike Unity, where mode is a public settable property and curves can be stored,
			/// this stub holds only constants, so the curve modes never arise.
			/// </summary>
			internal ParticleSystemCurveMode mode;
			float m_ConstantMin, m_ConstantMax;

			public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; m_ConstantMax = constant; }
			public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; }

			public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
			public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
			public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

			// A module's ...Multiplier: the constant (two constants scale together).
			internal MinMaxCurve WithMultiplier(float value) {
				var c = this;
				if (mode == ParticleSystemCurveMode.TwoConstants && m_ConstantMax != 0f) c.m_ConstantMin = m_ConstantMin * (value / m_ConstantMax);
				c.m_ConstantMax = value;
				return c;
			}
		}

		/// <summary>
		/// Holds only two colours; Unity's MinMaxGradient also carries gradients and a public mode,
		/// which this stub lacks.
		/// </summary>
		public struct MinMaxGradient
		{
			Color m_ColorMin, m_ColorMax;
			public MinMaxGradient(Color color) { m_ColorMin = m_ColorMax = color; }
			public MinMaxGradient(Color min, Color max) { m_ColorMin = min; m_ColorMax = max; }
			public Color color { get => m_ColorMax; set => m_ColorMax = value; }
			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}

		/// <summary>
		/// Only the count is kept; Unity's Burst also has a time, cycle count, repeat interval and
		/// probability.
		/// </summary>
		public struct Burst
		{
			public MinMaxCurve count { get; set; }
		}

		public struct Particle
		{
			public Vector3 velocity { get; set; }
			public float remainingLifetime { get; set; }
			/// <summary>
			/// Only three of the properties of Unity's Particle exist here; there is no position,
			/// size, colour or start lifetime.
			/// </summary>
			public uint randomSeed { get; set; }
		}
	}

	internal enum ParticleSystemCurveMode { Constant = 0, TwoConstants = 3 }

	/// <summary>
	/// Empty in this stub; Unity's event carries the hit point, normal, velocity and the collider
	/// that was hit.
	/// </summary>
	public struct ParticleCollisionEvent { }

	public class ParticleSystemForceField : Behaviour
	{
		internal ParticleSystemForceField() { } // reached by reflection (AddComponent)

		public ParticleSystem.MinMaxCurve gravity { get; set; }
		public ParticleSystem.MinMaxCurve rotationAttraction { get; set; }
	}
}
