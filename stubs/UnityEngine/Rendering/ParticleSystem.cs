// Stand-in for UnityEngine.ParticleSystem: the modules are write-through views of their system's stored
// values; Play/Stop/Pause/Clear/Simulate/Emit drive a play state that the frame loop advances (EngineLoop.Update):
// time runs by simulationSpeed over scaled or unscaled time, a non-looping system stops emitting after its
// duration, and after emission stops the system stays alive for its start lifetime (the particles it would
// still show) before it stops. A play-on-awake system starts when it becomes enabled on a live object (and
// again each time its GameObject comes back active); deactivation stops and clears it. Particles exist only as a stored list: Emit and
// SetParticles fill it, they move by their velocity and die when their remaining lifetime runs out;
// GetParticles/trigger/collision queries read the stored lists (empty unless set). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public sealed partial class ParticleSystem : Component
	{
		// ---- stored module values (structs, so a memberwise clone of the component copies them) ----
		internal struct MainData
		{
			public float duration; public bool loop; public bool prewarm;
			public MinMaxCurve startDelay, startLifetime, startSpeed, startSize, startSizeX, startSizeY, startSizeZ;
			public bool startSize3D, startRotation3D;
			public MinMaxCurve startRotation, startRotationX, startRotationY, startRotationZ, gravityModifier;
			public float flipRotation;
			public MinMaxGradient startColor;
			public ParticleSystemSimulationSpace simulationSpace; public Transform customSimulationSpace;
			public float simulationSpeed; public bool useUnscaledTime; public ParticleSystemScalingMode scalingMode;
			public bool playOnAwake; public int maxParticles; public ParticleSystemCullingMode cullingMode;
			public ParticleSystemStopAction stopAction; public ParticleSystemEmitterVelocityMode emitterVelocityMode;
		}
		internal struct EmissionData
		{
			public bool enabled; public MinMaxCurve rateOverTime, rateOverDistance; public Burst[] bursts;
		}
		internal struct ShapeData
		{
			public bool enabled; public ParticleSystemShapeType shapeType; public float radius, radiusThickness, angle, arc, length, donutRadius;
			public Vector3 position, rotation, scale, boxThickness; public Mesh mesh; public MeshRenderer meshRenderer;
			public SkinnedMeshRenderer skinnedMeshRenderer; public Sprite sprite; public bool alignToDirection;
			public float randomDirectionAmount, sphericalDirectionAmount, randomPositionAmount; public Texture2D texture;
			public bool useMeshMaterialIndex; public int meshMaterialIndex;
		}
		internal struct NoiseData
		{
			public bool enabled, separateAxes, remapEnabled; public MinMaxCurve strength, strengthX, strengthY, strengthZ, scrollSpeed;
			public float frequency; public bool damping; public int octaveCount; public float octaveMultiplier, octaveScale;
			public ParticleSystemNoiseQuality quality; public MinMaxCurve positionAmount, rotationAmount, sizeAmount;
		}
		internal struct VelocityData
		{
			public bool enabled; public MinMaxCurve x, y, z, orbitalX, orbitalY, orbitalZ, orbitalOffsetX, orbitalOffsetY, orbitalOffsetZ, radial, speedModifier;
			public ParticleSystemSimulationSpace space;
		}
		internal struct LimitVelocityData
		{
			public bool enabled, separateAxes, multiplyDragByParticleSize, multiplyDragByParticleVelocity;
			public MinMaxCurve limit, limitX, limitY, limitZ, drag; public float dampen; public ParticleSystemSimulationSpace space;
		}
		internal struct CollisionData
		{
			public bool enabled; public ParticleSystemCollisionType type; public ParticleSystemCollisionMode mode;
			public MinMaxCurve dampen, bounce, lifetimeLoss; public float minKillSpeed, maxKillSpeed, radiusScale, voxelSize, colliderForce;
			public LayerMask collidesWith; public bool enableDynamicColliders, sendCollisionMessages; public int maxCollisionShapes;
			public ParticleSystemCollisionQuality quality; public Transform[] planes;
		}
		internal struct ExternalForcesData
		{
			public bool enabled; public float multiplier; public MinMaxCurve multiplierCurve; public ParticleSystemGameObjectFilter influenceFilter;
			public LayerMask influenceMask; public ParticleSystemForceField[] influences;
		}
		internal struct SubEmitterEntry { public ParticleSystem system; public ParticleSystemSubEmitterType type; public ParticleSystemSubEmitterProperties properties; public float emitProbability; }
		internal struct SubEmittersData { public bool enabled; public SubEmitterEntry[] entries; }
		internal struct TriggerData
		{
			public bool enabled; public Component[] colliders; public ParticleSystemOverlapAction inside, outside, enter, exit;
			public float radiusScale; public ParticleSystemColliderQueryMode colliderQueryMode;
		}

		internal MainData m_Main = new MainData {
			duration = 5f, loop = true, startLifetime = 5f, startSpeed = 5f, startSize = 1f, startSizeX = 1f, startSizeY = 1f, startSizeZ = 1f,
			startColor = Color.white, simulationSpeed = 1f, playOnAwake = true, maxParticles = 1000,
		};
		internal EmissionData m_Emission = new EmissionData { enabled = true, rateOverTime = 10f, bursts = new Burst[0] };
		internal ShapeData m_Shape = new ShapeData { enabled = true, shapeType = ParticleSystemShapeType.Cone, radius = 1f, radiusThickness = 1f, angle = 25f, arc = 360f, length = 5f, scale = Vector3.one };
		internal NoiseData m_Noise = new NoiseData { strength = 1f, strengthX = 1f, strengthY = 1f, strengthZ = 1f, frequency = 0.5f, damping = true, octaveCount = 1, octaveMultiplier = 0.5f, octaveScale = 2f, quality = ParticleSystemNoiseQuality.High, positionAmount = 1f };
		internal VelocityData m_Velocity = new VelocityData { speedModifier = 1f };
		internal LimitVelocityData m_LimitVelocity = new LimitVelocityData { limit = 1f, limitX = 1f, limitY = 1f, limitZ = 1f, dampen = 1f };
		internal CollisionData m_Collision = new CollisionData { dampen = 0f, bounce = 1f, maxKillSpeed = 10000f, radiusScale = 1f, collidesWith = -1, enableDynamicColliders = true, maxCollisionShapes = 256, voxelSize = 0.5f, colliderForce = 0f, planes = new Transform[0] };
		internal ExternalForcesData m_ExternalForces = new ExternalForcesData { multiplier = 1f, multiplierCurve = 1f, influenceMask = -1, influences = new ParticleSystemForceField[0] };
		internal SubEmittersData m_SubEmitters = new SubEmittersData { entries = new SubEmitterEntry[0] };
		internal TriggerData m_Trigger = new TriggerData { colliders = new Component[0], outside = ParticleSystemOverlapAction.Ignore, inside = ParticleSystemOverlapAction.Kill, radiusScale = 1f };

		// ---- play state ----
		bool m_Playing, m_Emitting, m_Paused;
		float m_Time, m_Linger;
		static readonly List<ParticleSystem> s_Live = new List<ParticleSystem>();
		Particle[] m_Particles = new Particle[0];
		Particle[] m_Inside = new Particle[0], m_Outside = new Particle[0], m_Enter = new Particle[0], m_Exit = new Particle[0];

		public uint randomSeed { get; set; }
		public bool useAutoRandomSeed { get; set; } = true;
		public bool proceduralSimulationSupported => true;

		public bool isPlaying => m_Playing && !m_Paused;
		public bool isEmitting => m_Playing && !m_Paused && m_Emitting;
		public bool isStopped => !m_Playing && !m_Paused;
		public bool isPaused => m_Paused;
		public int particleCount => m_Particles.Length;
		public float totalTime => m_Time;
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

		public void Play() => Play(true);
		public void Play(bool withChildren) => ForEach(withChildren, ps => ps.PlaySelf());
		void PlaySelf() {
			if (m_Paused) { m_Paused = false; m_Playing = true; return; }
			if (!m_Playing) m_Time = 0f;
			m_Playing = true; m_Emitting = true; m_Linger = 0f;
		}

		public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
		public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => ForEach(withChildren, ps => ps.StopSelf(stopBehavior));
		void StopSelf(ParticleSystemStopBehavior stopBehavior) {
			bool wasEmitting = m_Playing && m_Emitting;
			m_Emitting = false;
			m_Paused = false;
			if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) {
				m_Particles = new Particle[0];
				FinishStop();
			} else if (wasEmitting) {
				m_Linger = MaxLifetime();
			}
			if (m_Playing && m_Linger <= 0f && m_Particles.Length == 0) FinishStop();
		}

		public void Pause() => Pause(true);
		public void Pause(bool withChildren) => ForEach(withChildren, ps => { if (ps.m_Playing) ps.m_Paused = true; });

		public void Clear() => Clear(true);
		public void Clear(bool withChildren) => ForEach(withChildren, ps => { ps.m_Particles = new Particle[0]; ps.m_Linger = 0f; });

		public bool IsAlive() => IsAlive(true);
		public bool IsAlive(bool withChildren) {
			bool alive = false;
			ForEach(withChildren, ps => alive |= (ps.m_Playing && (ps.m_Emitting || ps.m_Linger > 0f)) || ps.m_Particles.Length > 0);
			return alive;
		}

		// Advances the system by t seconds and leaves it paused there (as Unity's Simulate does).
		public void Simulate(float t) => Simulate(t, true, true, true);
		public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true, true);
		public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);
		public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep) => ForEach(withChildren, ps => {
			if (restart) { ps.m_Time = 0f; ps.m_Particles = new Particle[0]; ps.m_Playing = true; ps.m_Emitting = true; ps.m_Linger = 0f; }
			if (!ps.m_Playing) { ps.m_Playing = true; ps.m_Emitting = true; }
			ps.m_Paused = false;
			ps.Advance(t);
			if (ps.m_Playing) ps.m_Paused = true;
		});

		public void Emit(int count) {
			if (count <= 0) return;
			var list = new List<Particle>(m_Particles);
			var pos = m_Main.simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero;
			for (int i = 0; i < count && list.Count < m_Main.maxParticles; i++) {
				float life = m_Main.startLifetime.constantMax;
				list.Add(new Particle {
					position = pos, velocity = Vector3.zero, startLifetime = life, remainingLifetime = life,
					startSize = m_Main.startSize.constantMax, startColor = m_Main.startColor.color, randomSeed = (uint)list.Count,
				});
			}
			m_Particles = list.ToArray();
		}
		public void Emit(EmitParams emitParams, int count) {
			if (count <= 0) return;
			var list = new List<Particle>(m_Particles);
			for (int i = 0; i < count && list.Count < m_Main.maxParticles; i++) {
				float life = emitParams.startLifetimeSet ? emitParams.startLifetime : m_Main.startLifetime.constantMax;
				list.Add(new Particle {
					position = emitParams.positionSet ? emitParams.position : Vector3.zero,
					velocity = emitParams.velocitySet ? emitParams.velocity : Vector3.zero,
					startLifetime = life, remainingLifetime = life,
					startSize = emitParams.startSizeSet ? emitParams.startSize : m_Main.startSize.constantMax,
					startColor = emitParams.startColorSet ? emitParams.startColor : (Color32)m_Main.startColor.color,
					randomSeed = emitParams.randomSeedSet ? emitParams.randomSeed : (uint)list.Count,
				});
			}
			m_Particles = list.ToArray();
		}
		public void TriggerSubEmitter(int subEmitterIndex) { }

		// Stored particles.
		public int GetParticles(Particle[] particles) => GetParticles(particles, particles.Length, 0);
		public int GetParticles(Particle[] particles, int size) => GetParticles(particles, size, 0);
		public int GetParticles(Particle[] particles, int size, int offset) {
			int n = Math.Max(0, Math.Min(Math.Min(size, particles.Length), m_Particles.Length - offset));
			Array.Copy(m_Particles, offset, particles, 0, n);
			return n;
		}
		public void SetParticles(Particle[] particles) => SetParticles(particles, particles.Length, 0);
		public void SetParticles(Particle[] particles, int size) => SetParticles(particles, size, 0);
		public void SetParticles(Particle[] particles, int size, int offset) {
			var list = new List<Particle>();
			for (int i = 0; i < size && i < particles.Length; i++) if (particles[i].remainingLifetime > 0f) list.Add(particles[i]);
			m_Particles = list.ToArray();
		}

		ref Particle[] TriggerList(ParticleSystemTriggerEventType type) {
			switch (type) {
				case ParticleSystemTriggerEventType.Inside: return ref m_Inside;
				case ParticleSystemTriggerEventType.Outside: return ref m_Outside;
				case ParticleSystemTriggerEventType.Enter: return ref m_Enter;
				default: return ref m_Exit;
			}
		}
		public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles) {
			particles.Clear(); particles.AddRange(TriggerList(type)); return particles.Count;
		}
		public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles, out ColliderData colliderData) {
			colliderData = default; return GetTriggerParticles(type, particles);
		}
		public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles) => TriggerList(type) = particles.ToArray();
		public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles, int offset, int count) =>
			TriggerList(type) = particles.GetRange(offset, count).ToArray();

		public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents) { collisionEvents.Clear(); return 0; }
		public int GetCollisionEvents(GameObject go, ParticleCollisionEvent[] collisionEvents) => 0;
		public int GetSafeCollisionEventSize() => 0;

		public struct ColliderData
		{
			public int GetColliderCount(int particleIndex) => 0;
			public Component GetCollider(int particleIndex, int colliderIndex) => null;
		}

		// ---- stepping ----
		float MaxLifetime() {
			var c = m_Main.startLifetime;
			switch (c.mode) {
				case ParticleSystemCurveMode.Constant: return c.constant;
				case ParticleSystemCurveMode.TwoConstants: return Mathf.Max(c.constantMin, c.constantMax);
				default: return c.curveMultiplier;
			}
		}

		void FinishStop() {
			bool was = m_Playing;
			m_Playing = false; m_Emitting = false; m_Paused = false; m_Linger = 0f; m_Time = 0f;
			if (!was) return;
			switch (m_Main.stopAction) {
				case ParticleSystemStopAction.Disable: gameObject.SetActive(false); break;
				case ParticleSystemStopAction.Destroy: Object.Destroy(gameObject); break;
				case ParticleSystemStopAction.Callback: EngineLoop.SendMessage(gameObject, "OnParticleSystemStopped", null); break;
			}
		}

		void Advance(float dt) {
			if (dt <= 0f) return;
			if (m_Particles.Length > 0) {
				var list = new List<Particle>(m_Particles.Length);
				foreach (var p0 in m_Particles) {
					var p = p0;
					p.remainingLifetime -= dt;
					if (p.remainingLifetime <= 0f) continue;
					p.position += p.velocity * dt;
					list.Add(p);
				}
				m_Particles = list.ToArray();
			}
			if (!m_Playing || m_Paused) return;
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
			if (!m_Emitting && m_Linger <= 0f && m_Particles.Length == 0) FinishStop();
		}

		void ResetState() {
			m_Particles = new Particle[0]; m_Playing = false; m_Emitting = false; m_Paused = false; m_Linger = 0f; m_Time = 0f;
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

		void Tick() {
			float dt = m_Main.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
			Advance(dt * m_Main.simulationSpeed);
		}

		[ModuleInitializer]
		internal static void RegisterWithLoop() {
			EngineLoop.Update += () => {
				foreach (var ps in s_Live.ToArray())
					if (ps != null) ps.Tick();
			};
			EngineLoop.Resetting += () => s_Live.Clear();
		}

		// ---- curves and gradients ----
		[Serializable]
		public struct MinMaxCurve
		{
			ParticleSystemCurveMode m_Mode;
			float m_CurveMultiplier, m_ConstantMin, m_ConstantMax;
			AnimationCurve m_CurveMin, m_CurveMax;

			public MinMaxCurve(float constant) : this() { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMax = constant; m_CurveMultiplier = 1f; }
			public MinMaxCurve(float min, float max) : this() { m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; m_CurveMultiplier = 1f; }
			public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { m_Mode = ParticleSystemCurveMode.Curve; m_CurveMultiplier = multiplier; m_CurveMax = curve; }
			public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this() { m_Mode = ParticleSystemCurveMode.TwoCurves; m_CurveMultiplier = multiplier; m_CurveMin = min; m_CurveMax = max; }

			public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
			public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
			public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
			public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
			public float curveMultiplier { get => m_CurveMultiplier; set => m_CurveMultiplier = value; }
			public AnimationCurve curve { get => m_CurveMax; set => m_CurveMax = value; }
			public AnimationCurve curveMin { get => m_CurveMin; set => m_CurveMin = value; }
			public AnimationCurve curveMax { get => m_CurveMax; set => m_CurveMax = value; }

			public float Evaluate(float time) => Evaluate(time, 1f);
			public float Evaluate(float time, float lerpFactor) {
				switch (m_Mode) {
					case ParticleSystemCurveMode.Constant: return m_ConstantMax;
					case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
					case ParticleSystemCurveMode.Curve: return (m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f) * m_CurveMultiplier;
					default:
						float a = m_CurveMin != null ? m_CurveMin.Evaluate(time) : 0f, b = m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f;
						return Mathf.Lerp(a, b, lerpFactor) * m_CurveMultiplier;
				}
			}

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

			// The scalar a module's ...Multiplier property reads and writes.
			internal float Multiplier {
				get => m_Mode == ParticleSystemCurveMode.Constant || m_Mode == ParticleSystemCurveMode.TwoConstants ? m_ConstantMax : m_CurveMultiplier;
			}
			internal MinMaxCurve WithMultiplier(float value) {
				var c = this;
				switch (m_Mode) {
					case ParticleSystemCurveMode.Constant: c.m_ConstantMax = value; break;
					case ParticleSystemCurveMode.TwoConstants:
						c.m_ConstantMin = m_ConstantMax != 0f ? m_ConstantMin * (value / m_ConstantMax) : m_ConstantMin;
						c.m_ConstantMax = value; break;
					default: c.m_CurveMultiplier = value; break;
				}
				return c;
			}
		}

		[Serializable]
		public struct MinMaxGradient
		{
			ParticleSystemGradientMode m_Mode;
			Color m_ColorMin, m_ColorMax;
			Gradient m_GradientMin, m_GradientMax;

			public MinMaxGradient(Color color) : this() { m_Mode = ParticleSystemGradientMode.Color; m_ColorMax = color; }
			public MinMaxGradient(Color min, Color max) : this() { m_Mode = ParticleSystemGradientMode.TwoColors; m_ColorMin = min; m_ColorMax = max; }
			public MinMaxGradient(Gradient gradient) : this() { m_Mode = ParticleSystemGradientMode.Gradient; m_GradientMax = gradient; }
			public MinMaxGradient(Gradient min, Gradient max) : this() { m_Mode = ParticleSystemGradientMode.TwoGradients; m_GradientMin = min; m_GradientMax = max; }

			public ParticleSystemGradientMode mode { get => m_Mode; set => m_Mode = value; }
			public Color color { get => m_ColorMax; set => m_ColorMax = value; }
			public Color colorMin { get => m_ColorMin; set => m_ColorMin = value; }
			public Color colorMax { get => m_ColorMax; set => m_ColorMax = value; }
			public Gradient gradient { get => m_GradientMax; set => m_GradientMax = value; }
			public Gradient gradientMin { get => m_GradientMin; set => m_GradientMin = value; }
			public Gradient gradientMax { get => m_GradientMax; set => m_GradientMax = value; }

			public Color Evaluate(float time) => Evaluate(time, 1f);
			public Color Evaluate(float time, float lerpFactor) {
				switch (m_Mode) {
					case ParticleSystemGradientMode.Color: return m_ColorMax;
					case ParticleSystemGradientMode.TwoColors: return Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor);
					case ParticleSystemGradientMode.TwoGradients:
						return Color.Lerp(m_GradientMin != null ? m_GradientMin.Evaluate(time) : Color.white, m_GradientMax != null ? m_GradientMax.Evaluate(time) : Color.white, lerpFactor);
					default: return m_GradientMax != null ? m_GradientMax.Evaluate(time) : Color.white;
				}
			}

			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
			public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
		}

		[Serializable]
		public struct Burst
		{
			public float time { get; set; }
			public MinMaxCurve count { get; set; }
			public short minCount { get => (short)count.constantMin; set { var c = count; c.constantMin = value; count = c; } }
			public short maxCount { get => (short)count.constantMax; set { var c = count; c.constantMax = value; count = c; } }
			public int cycleCount { get; set; }
			public float repeatInterval { get; set; }
			public float probability { get; set; }

			public Burst(float _time, short _count) : this(_time, new MinMaxCurve(_count)) { }
			public Burst(float _time, short _minCount, short _maxCount) : this(_time, new MinMaxCurve(_minCount, _maxCount)) { }
			public Burst(float _time, short _minCount, short _maxCount, int _cycleCount, float _repeatInterval) : this(_time, new MinMaxCurve(_minCount, _maxCount), _cycleCount, _repeatInterval) { }
			public Burst(float _time, MinMaxCurve _count) : this(_time, _count, 1, 0.01f) { }
			public Burst(float _time, MinMaxCurve _count, int _cycleCount, float _repeatInterval) : this() {
				time = _time; count = _count; cycleCount = _cycleCount; repeatInterval = _repeatInterval; probability = 1f;
			}
		}

		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public Vector3 animatedVelocity => Vector3.zero;
			public Vector3 totalVelocity => velocity;
			public float remainingLifetime { get; set; }
			public float startLifetime { get; set; }
			public float startSize { get; set; }
			public Vector3 startSize3D { get => new Vector3(startSize, startSize, startSize); set => startSize = value.x; }
			public Vector3 axisOfRotation { get; set; }
			public float rotation { get; set; }
			public Vector3 rotation3D { get; set; }
			public float angularVelocity { get; set; }
			public Vector3 angularVelocity3D { get; set; }
			public Color32 startColor { get; set; }
			public uint randomSeed { get; set; }
			public Color32 GetCurrentColor(ParticleSystem system) => startColor;
			public float GetCurrentSize(ParticleSystem system) => startSize;
			public Vector3 GetCurrentSize3D(ParticleSystem system) => startSize3D;
		}

		public struct EmitParams
		{
			internal bool positionSet, velocitySet, startLifetimeSet, startSizeSet, startColorSet, randomSeedSet;
			Vector3 m_Position, m_Velocity; float m_StartLifetime, m_StartSize; Color32 m_StartColor; uint m_RandomSeed;
			public Vector3 position { get => m_Position; set { m_Position = value; positionSet = true; } }
			public Vector3 velocity { get => m_Velocity; set { m_Velocity = value; velocitySet = true; } }
			public float startLifetime { get => m_StartLifetime; set { m_StartLifetime = value; startLifetimeSet = true; } }
			public float startSize { get => m_StartSize; set { m_StartSize = value; startSizeSet = true; } }
			public Color32 startColor { get => m_StartColor; set { m_StartColor = value; startColorSet = true; } }
			public uint randomSeed { get => m_RandomSeed; set { m_RandomSeed = value; randomSeedSet = true; } }
			public bool applyShapeToPosition { get; set; }
			public void ResetPosition() { positionSet = false; }
			public void ResetVelocity() { velocitySet = false; }
			public void ResetStartLifetime() { startLifetimeSet = false; }
			public void ResetStartSize() { startSizeSet = false; }
			public void ResetStartColor() { startColorSet = false; }
			public void ResetRandomSeed() { randomSeedSet = false; }
		}
	}

	public enum ParticleSystemEmitterVelocityMode { Transform = 0, Rigidbody = 1, Custom = 2 }
	public enum ParticleSystemNoiseQuality { Low = 0, Medium = 1, High = 2 }
	public enum ParticleSystemCollisionQuality { High = 0, Medium = 1, Low = 2 }
	public enum ParticleSystemGameObjectFilter { LayerMask = 0, List = 1, LayerMaskAndList = 2 }
	public enum ParticleSystemColliderQueryMode { Disabled = 0, One = 1, All = 2 }

	public struct ParticleCollisionEvent
	{
		public Vector3 intersection { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Vector3 velocity { get; internal set; }
		public Component colliderComponent { get; internal set; }
	}

	public enum ParticleSystemForceFieldShape { Sphere = 0, Hemisphere = 1, Cylinder = 2, Box = 3 }

	public class ParticleSystemForceField : Behaviour
	{
		public ParticleSystemForceFieldShape shape { get; set; } = ParticleSystemForceFieldShape.Sphere;
		public float startRange { get; set; }
		public float endRange { get; set; } = 1f;
		public float length { get; set; }
		public ParticleSystem.MinMaxCurve directionX { get; set; }
		public ParticleSystem.MinMaxCurve directionY { get; set; }
		public ParticleSystem.MinMaxCurve directionZ { get; set; }
		public ParticleSystem.MinMaxCurve gravity { get; set; }
		public float gravityFocus { get; set; }
		public Vector2 rotationRandomness { get; set; }
		public ParticleSystem.MinMaxCurve rotationSpeed { get; set; }
		public ParticleSystem.MinMaxCurve rotationAttraction { get; set; }
		public ParticleSystem.MinMaxCurve drag { get; set; }
		public bool multiplyDragByParticleSize { get; set; } = true;
		public bool multiplyDragByParticleVelocity { get; set; } = true;
		public Texture3D vectorField { get; set; }
		public ParticleSystem.MinMaxCurve vectorFieldSpeed { get; set; }
		public ParticleSystem.MinMaxCurve vectorFieldAttraction { get; set; }
	}
}
