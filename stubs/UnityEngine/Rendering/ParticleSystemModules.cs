// Stand-in for the ParticleSystem module structs: each is a view holding its system and reading and writing
// that system's stored values (so `var e = ps.emission; e.enabled = false;` changes the system).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class ParticleSystem
	{
		public struct MainModule
		{
			readonly ParticleSystem m_System;
			internal MainModule(ParticleSystem s) { m_System = s; }
			ref MainData D => ref m_System.m_Main;

			public float duration { get => D.duration; set => D.duration = value; }
			public bool loop { get => D.loop; set => D.loop = value; }
			public MinMaxCurve startLifetime { get => D.startLifetime; set => D.startLifetime = value; }
			public float startLifetimeMultiplier { get => D.startLifetime.constant; set => D.startLifetime = D.startLifetime.WithMultiplier(value); }
			public MinMaxCurve startSize { get => D.startSize; set => D.startSize = value; }
			public float startSizeMultiplier { get => D.startSize.constant; set => D.startSize = D.startSize.WithMultiplier(value); }
			public MinMaxCurve startRotationY { get => D.startRotationY; set => D.startRotationY = value; }
			public MinMaxGradient startColor { get => D.startColor; set => D.startColor = value; }
			public float simulationSpeed { get => D.simulationSpeed; set => D.simulationSpeed = value; }
			public bool playOnAwake { get => D.playOnAwake; set => D.playOnAwake = value; }
			public int maxParticles { get => D.maxParticles; set => D.maxParticles = value; }
			public ParticleSystemCullingMode cullingMode { get => D.cullingMode; set => D.cullingMode = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_System;
			internal EmissionModule(ParticleSystem s) { m_System = s; }
			ref EmissionData D => ref m_System.m_Emission;

			public bool enabled { get => D.enabled; set => D.enabled = value; }
			public MinMaxCurve rateOverTime { get => D.rateOverTime; set => D.rateOverTime = value; }
			public MinMaxCurve rateOverDistance { get => D.rateOverDistance; set => D.rateOverDistance = value; }
			public float rateOverDistanceMultiplier { get => D.rateOverDistance.constant; set => D.rateOverDistance = D.rateOverDistance.WithMultiplier(value); }
			public int burstCount => D.bursts.Length;
			public void SetBursts(Burst[] bursts) { D.bursts = (Burst[])bursts.Clone(); }
			public int GetBursts(Burst[] bursts) { int n = Math.Min(bursts.Length, D.bursts.Length); Array.Copy(D.bursts, bursts, n); return n; }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem m_System;
			internal ShapeModule(ParticleSystem s) { m_System = s; }
			ref ShapeData D => ref m_System.m_Shape;

			public float radius { get => D.radius; set => D.radius = value; }
			public float arc { get => D.arc; set => D.arc = value; }
			public Vector3 rotation { get => D.rotation; set => D.rotation = value; }
			public MeshRenderer meshRenderer { get => D.meshRenderer; set => D.meshRenderer = value; }
		}

		public struct NoiseModule
		{
			readonly ParticleSystem m_System;
			internal NoiseModule(ParticleSystem s) { m_System = s; }
			ref NoiseData D => ref m_System.m_Noise;

			public bool enabled { get => D.enabled; set => D.enabled = value; }
			public MinMaxCurve strength { get => D.strength; set => D.strength = value; }
		}

		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem m_System;
			internal VelocityOverLifetimeModule(ParticleSystem s) { m_System = s; }
			ref VelocityData D => ref m_System.m_Velocity;

			public MinMaxCurve x { get => D.x; set => D.x = value; }
			public MinMaxCurve y { get => D.y; set => D.y = value; }
			public MinMaxCurve z { get => D.z; set => D.z = value; }
			public MinMaxCurve orbitalY { get => D.orbitalY; set => D.orbitalY = value; }
			public MinMaxCurve orbitalZ { get => D.orbitalZ; set => D.orbitalZ = value; }
			public MinMaxCurve radial { get => D.radial; set => D.radial = value; }
			public float speedModifierMultiplier { get => D.speedModifier.constant; set => D.speedModifier = D.speedModifier.WithMultiplier(value); }
		}

		public struct LimitVelocityOverLifetimeModule
		{
			readonly ParticleSystem m_System;
			internal LimitVelocityOverLifetimeModule(ParticleSystem s) { m_System = s; }

			public float dampen { get => m_System.m_LimitVelocityDampen; set => m_System.m_LimitVelocityDampen = value; }
		}

		public struct CollisionModule
		{
			readonly ParticleSystem m_System;
			internal CollisionModule(ParticleSystem s) { m_System = s; }
			ref CollisionData D => ref m_System.m_Collision;

			public ParticleSystemCollisionType type { get => D.type; set => D.type = value; }
			public LayerMask collidesWith { get => D.collidesWith; set => D.collidesWith = value; }
			public bool enableDynamicColliders { get => D.enableDynamicColliders; set => D.enableDynamicColliders = value; }
			public int maxCollisionShapes { get => D.maxCollisionShapes; set => D.maxCollisionShapes = value; }
			public float radiusScale { get => D.radiusScale; set => D.radiusScale = value; }
			public Transform GetPlane(int index) => index >= 0 && index < D.planes.Length ? D.planes[index] : null;
		}

		public struct ExternalForcesModule
		{
			readonly ParticleSystem m_System;
			internal ExternalForcesModule(ParticleSystem s) { m_System = s; }

			public float multiplier { get => m_System.m_ExternalForcesMultiplier; set => m_System.m_ExternalForcesMultiplier = value; }
		}

		public struct SubEmittersModule
		{
			readonly ParticleSystem m_System;
			internal SubEmittersModule(ParticleSystem s) { m_System = s; }

			public int subEmittersCount => m_System.m_SubEmitters.Length;
			public ParticleSystem GetSubEmitterSystem(int index) => m_System.m_SubEmitters[index];
		}

		public struct TriggerModule
		{
			readonly ParticleSystem m_System;
			internal TriggerModule(ParticleSystem s) { m_System = s; }

			public void SetCollider(int index, Component collider) {
				var c = new Component[Math.Max(m_System.m_TriggerColliders.Length, index + 1)];
				Array.Copy(m_System.m_TriggerColliders, c, m_System.m_TriggerColliders.Length);
				c[index] = collider;
				m_System.m_TriggerColliders = c;
			}
		}
	}
}
