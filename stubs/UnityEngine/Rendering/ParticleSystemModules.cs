// Stand-in for the ParticleSystem module structs: each is a view holding its system and reading and writing
// that system's stored values (so `var e = ps.emission; e.enabled = false;` changes the system).
using System;

namespace UnityEngine
{
	public sealed partial class ParticleSystem
	{
		static MinMaxCurve Mul(MinMaxCurve c, float v) => c.WithMultiplier(v);

		public struct MainModule
		{
			readonly ParticleSystem m_System;
			internal MainModule(ParticleSystem s) { m_System = s; }
			ref MainData D => ref m_System.m_Main;

			public float duration { get => D.duration; set => D.duration = value; }
			public bool loop { get => D.loop; set => D.loop = value; }
			public bool prewarm { get => D.prewarm; set => D.prewarm = value; }
			public MinMaxCurve startDelay { get => D.startDelay; set => D.startDelay = value; }
			public float startDelayMultiplier { get => D.startDelay.Multiplier; set => D.startDelay = Mul(D.startDelay, value); }
			public MinMaxCurve startLifetime { get => D.startLifetime; set => D.startLifetime = value; }
			public float startLifetimeMultiplier { get => D.startLifetime.Multiplier; set => D.startLifetime = Mul(D.startLifetime, value); }
			public MinMaxCurve startSpeed { get => D.startSpeed; set => D.startSpeed = value; }
			public float startSpeedMultiplier { get => D.startSpeed.Multiplier; set => D.startSpeed = Mul(D.startSpeed, value); }
			public bool startSize3D { get => D.startSize3D; set => D.startSize3D = value; }
			public MinMaxCurve startSize { get => D.startSize; set => D.startSize = value; }
			public float startSizeMultiplier { get => D.startSize.Multiplier; set => D.startSize = Mul(D.startSize, value); }
			public MinMaxCurve startSizeX { get => D.startSize; set => D.startSize = value; }
			public float startSizeXMultiplier { get => D.startSize.Multiplier; set => D.startSize = Mul(D.startSize, value); }
			public MinMaxCurve startSizeY { get => D.startSizeY; set => D.startSizeY = value; }
			public float startSizeYMultiplier { get => D.startSizeY.Multiplier; set => D.startSizeY = Mul(D.startSizeY, value); }
			public MinMaxCurve startSizeZ { get => D.startSizeZ; set => D.startSizeZ = value; }
			public float startSizeZMultiplier { get => D.startSizeZ.Multiplier; set => D.startSizeZ = Mul(D.startSizeZ, value); }
			public bool startRotation3D { get => D.startRotation3D; set => D.startRotation3D = value; }
			public MinMaxCurve startRotation { get => D.startRotationZ; set => D.startRotationZ = value; }
			public float startRotationMultiplier { get => D.startRotationZ.Multiplier; set => D.startRotationZ = Mul(D.startRotationZ, value); }
			public MinMaxCurve startRotationX { get => D.startRotationX; set => D.startRotationX = value; }
			public float startRotationXMultiplier { get => D.startRotationX.Multiplier; set => D.startRotationX = Mul(D.startRotationX, value); }
			public MinMaxCurve startRotationY { get => D.startRotationY; set => D.startRotationY = value; }
			public float startRotationYMultiplier { get => D.startRotationY.Multiplier; set => D.startRotationY = Mul(D.startRotationY, value); }
			public MinMaxCurve startRotationZ { get => D.startRotationZ; set => D.startRotationZ = value; }
			public float startRotationZMultiplier { get => D.startRotationZ.Multiplier; set => D.startRotationZ = Mul(D.startRotationZ, value); }
			public float flipRotation { get => D.flipRotation; set => D.flipRotation = value; }
			public MinMaxGradient startColor { get => D.startColor; set => D.startColor = value; }
			public MinMaxCurve gravityModifier { get => D.gravityModifier; set => D.gravityModifier = value; }
			public float gravityModifierMultiplier { get => D.gravityModifier.Multiplier; set => D.gravityModifier = Mul(D.gravityModifier, value); }
			public ParticleSystemSimulationSpace simulationSpace { get => D.simulationSpace; set => D.simulationSpace = value; }
			public Transform customSimulationSpace { get => D.customSimulationSpace; set => D.customSimulationSpace = value; }
			public float simulationSpeed { get => D.simulationSpeed; set => D.simulationSpeed = value; }
			public bool useUnscaledTime { get => D.useUnscaledTime; set => D.useUnscaledTime = value; }
			public ParticleSystemScalingMode scalingMode { get => D.scalingMode; set => D.scalingMode = value; }
			public bool playOnAwake { get => D.playOnAwake; set => D.playOnAwake = value; }
			public int maxParticles { get => D.maxParticles; set => D.maxParticles = value; }
			public ParticleSystemCullingMode cullingMode { get => D.cullingMode; set => D.cullingMode = value; }
			public ParticleSystemStopAction stopAction { get => D.stopAction; set => D.stopAction = value; }
			public ParticleSystemEmitterVelocityMode emitterVelocityMode { get => D.emitterVelocityMode; set => D.emitterVelocityMode = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_System;
			internal EmissionModule(ParticleSystem s) { m_System = s; }
			ref EmissionData D => ref m_System.m_Emission;

			public bool enabled { get => D.enabled; set => D.enabled = value; }
			public MinMaxCurve rateOverTime { get => D.rateOverTime; set => D.rateOverTime = value; }
			public float rateOverTimeMultiplier { get => D.rateOverTime.Multiplier; set => D.rateOverTime = Mul(D.rateOverTime, value); }
			public MinMaxCurve rateOverDistance { get => D.rateOverDistance; set => D.rateOverDistance = value; }
			public float rateOverDistanceMultiplier { get => D.rateOverDistance.Multiplier; set => D.rateOverDistance = Mul(D.rateOverDistance, value); }
			public int burstCount {
				get => D.bursts.Length;
				set { var b = new Burst[Math.Max(0, value)]; Array.Copy(D.bursts, b, Math.Min(b.Length, D.bursts.Length)); D.bursts = b; }
			}
			public void SetBursts(Burst[] bursts) => SetBursts(bursts, bursts.Length);
			public void SetBursts(Burst[] bursts, int size) { var b = new Burst[size]; Array.Copy(bursts, b, size); D.bursts = b; }
			public int GetBursts(Burst[] bursts) { int n = Math.Min(bursts.Length, D.bursts.Length); Array.Copy(D.bursts, bursts, n); return n; }
			public void SetBurst(int index, Burst burst) { var b = (Burst[])D.bursts.Clone(); b[index] = burst; D.bursts = b; }
			public Burst GetBurst(int index) => D.bursts[index];
		}

		public struct ShapeModule
		{
			readonly ParticleSystem m_System;
			internal ShapeModule(ParticleSystem s) { m_System = s; }
			ref ShapeData D => ref m_System.m_Shape;

			public bool enabled { get => D.enabled; set => D.enabled = value; }
			public ParticleSystemShapeType shapeType { get => D.shapeType; set => D.shapeType = value; }
			public float radius { get => D.radius; set => D.radius = value; }
			public float radiusThickness { get => D.radiusThickness; set => D.radiusThickness = value; }
			public float angle { get => D.angle; set => D.angle = value; }
			public float arc { get => D.arc; set => D.arc = value; }
			public float length { get => D.length; set => D.length = value; }
			public float donutRadius { get => D.donutRadius; set => D.donutRadius = value; }
			public Vector3 boxThickness { get => D.boxThickness; set => D.boxThickness = value; }
			public Vector3 position { get => D.position; set => D.position = value; }
			public Vector3 rotation { get => D.rotation; set => D.rotation = value; }
			public Vector3 scale { get => D.scale; set => D.scale = value; }
			public Mesh mesh { get => D.mesh; set => D.mesh = value; }
			public MeshRenderer meshRenderer { get => D.meshRenderer; set => D.meshRenderer = value; }
			public SkinnedMeshRenderer skinnedMeshRenderer { get => D.skinnedMeshRenderer; set => D.skinnedMeshRenderer = value; }
			public Sprite sprite { get => D.sprite; set => D.sprite = value; }
			public Texture2D texture { get => D.texture; set => D.texture = value; }
			public bool alignToDirection { get => D.alignToDirection; set => D.alignToDirection = value; }
			public float randomDirectionAmount { get => D.randomDirectionAmount; set => D.randomDirectionAmount = value; }
			public float sphericalDirectionAmount { get => D.sphericalDirectionAmount; set => D.sphericalDirectionAmount = value; }
			public float randomPositionAmount { get => D.randomPositionAmount; set => D.randomPositionAmount = value; }
			public bool useMeshMaterialIndex { get => D.useMeshMaterialIndex; set => D.useMeshMaterialIndex = value; }
			public int meshMaterialIndex { get => D.meshMaterialIndex; set => D.meshMaterialIndex = value; }
		}

		public struct NoiseModule
		{
			readonly ParticleSystem m_System;
			internal NoiseModule(ParticleSystem s) { m_System = s; }
			ref NoiseData D => ref m_System.m_Noise;

			public bool enabled { get => D.enabled; set => D.enabled = value; }
			public bool separateAxes { get => D.separateAxes; set => D.separateAxes = value; }
			public MinMaxCurve strength { get => D.strength; set => D.strength = value; }
			public float strengthMultiplier { get => D.strength.Multiplier; set => D.strength = Mul(D.strength, value); }
			public MinMaxCurve strengthX { get => D.strength; set => D.strength = value; }
			public float strengthXMultiplier { get => D.strength.Multiplier; set => D.strength = Mul(D.strength, value); }
			public MinMaxCurve strengthY { get => D.strengthY; set => D.strengthY = value; }
			public float strengthYMultiplier { get => D.strengthY.Multiplier; set => D.strengthY = Mul(D.strengthY, value); }
			public MinMaxCurve strengthZ { get => D.strengthZ; set => D.strengthZ = value; }
			public float strengthZMultiplier { get => D.strengthZ.Multiplier; set => D.strengthZ = Mul(D.strengthZ, value); }
			public float frequency { get => D.frequency; set => D.frequency = value; }
			public bool damping { get => D.damping; set => D.damping = value; }
			public int octaveCount { get => D.octaveCount; set => D.octaveCount = value; }
			public float octaveMultiplier { get => D.octaveMultiplier; set => D.octaveMultiplier = value; }
			public float octaveScale { get => D.octaveScale; set => D.octaveScale = value; }
			public ParticleSystemNoiseQuality quality { get => D.quality; set => D.quality = value; }
			public MinMaxCurve scrollSpeed { get => D.scrollSpeed; set => D.scrollSpeed = value; }
			public float scrollSpeedMultiplier { get => D.scrollSpeed.Multiplier; set => D.scrollSpeed = Mul(D.scrollSpeed, value); }
			public bool remapEnabled { get => D.remapEnabled; set => D.remapEnabled = value; }
			public MinMaxCurve positionAmount { get => D.positionAmount; set => D.positionAmount = value; }
			public MinMaxCurve rotationAmount { get => D.rotationAmount; set => D.rotationAmount = value; }
			public MinMaxCurve sizeAmount { get => D.sizeAmount; set => D.sizeAmount = value; }
		}

		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem m_System;
			internal VelocityOverLifetimeModule(ParticleSystem s) { m_System = s; }
			ref VelocityData D => ref m_System.m_Velocity;

			public bool enabled { get => D.enabled; set => D.enabled = value; }
			public MinMaxCurve x { get => D.x; set => D.x = value; }
			public MinMaxCurve y { get => D.y; set => D.y = value; }
			public MinMaxCurve z { get => D.z; set => D.z = value; }
			public float xMultiplier { get => D.x.Multiplier; set => D.x = Mul(D.x, value); }
			public float yMultiplier { get => D.y.Multiplier; set => D.y = Mul(D.y, value); }
			public float zMultiplier { get => D.z.Multiplier; set => D.z = Mul(D.z, value); }
			public MinMaxCurve orbitalX { get => D.orbitalX; set => D.orbitalX = value; }
			public MinMaxCurve orbitalY { get => D.orbitalY; set => D.orbitalY = value; }
			public MinMaxCurve orbitalZ { get => D.orbitalZ; set => D.orbitalZ = value; }
			public float orbitalXMultiplier { get => D.orbitalX.Multiplier; set => D.orbitalX = Mul(D.orbitalX, value); }
			public float orbitalYMultiplier { get => D.orbitalY.Multiplier; set => D.orbitalY = Mul(D.orbitalY, value); }
			public float orbitalZMultiplier { get => D.orbitalZ.Multiplier; set => D.orbitalZ = Mul(D.orbitalZ, value); }
			public MinMaxCurve orbitalOffsetX { get => D.orbitalOffsetX; set => D.orbitalOffsetX = value; }
			public MinMaxCurve orbitalOffsetY { get => D.orbitalOffsetY; set => D.orbitalOffsetY = value; }
			public MinMaxCurve orbitalOffsetZ { get => D.orbitalOffsetZ; set => D.orbitalOffsetZ = value; }
			public MinMaxCurve radial { get => D.radial; set => D.radial = value; }
			public float radialMultiplier { get => D.radial.Multiplier; set => D.radial = Mul(D.radial, value); }
			public MinMaxCurve speedModifier { get => D.speedModifier; set => D.speedModifier = value; }
			public float speedModifierMultiplier { get => D.speedModifier.Multiplier; set => D.speedModifier = Mul(D.speedModifier, value); }
			public ParticleSystemSimulationSpace space { get => D.space; set => D.space = value; }
		}

		public struct LimitVelocityOverLifetimeModule
		{
			readonly ParticleSystem m_System;
			internal LimitVelocityOverLifetimeModule(ParticleSystem s) { m_System = s; }
			ref LimitVelocityData D => ref m_System.m_LimitVelocity;

			public bool enabled { get => D.enabled; set => D.enabled = value; }
			public bool separateAxes { get => D.separateAxes; set => D.separateAxes = value; }
			public MinMaxCurve limit { get => D.limit; set => D.limit = value; }
			public float limitMultiplier { get => D.limit.Multiplier; set => D.limit = Mul(D.limit, value); }
			public MinMaxCurve limitX { get => D.limitX; set => D.limitX = value; }
			public MinMaxCurve limitY { get => D.limitY; set => D.limitY = value; }
			public MinMaxCurve limitZ { get => D.limitZ; set => D.limitZ = value; }
			public float dampen { get => D.dampen; set => D.dampen = value; }
			public MinMaxCurve drag { get => D.drag; set => D.drag = value; }
			public float dragMultiplier { get => D.drag.Multiplier; set => D.drag = Mul(D.drag, value); }
			public bool multiplyDragByParticleSize { get => D.multiplyDragByParticleSize; set => D.multiplyDragByParticleSize = value; }
			public bool multiplyDragByParticleVelocity { get => D.multiplyDragByParticleVelocity; set => D.multiplyDragByParticleVelocity = value; }
			public ParticleSystemSimulationSpace space { get => D.space; set => D.space = value; }
		}

		public struct CollisionModule
		{
			readonly ParticleSystem m_System;
			internal CollisionModule(ParticleSystem s) { m_System = s; }
			ref CollisionData D => ref m_System.m_Collision;

			public bool enabled { get => D.enabled; set => D.enabled = value; }
			public ParticleSystemCollisionType type { get => D.type; set => D.type = value; }
			public ParticleSystemCollisionMode mode { get => D.mode; set => D.mode = value; }
			public MinMaxCurve dampen { get => D.dampen; set => D.dampen = value; }
			public float dampenMultiplier { get => D.dampen.Multiplier; set => D.dampen = Mul(D.dampen, value); }
			public MinMaxCurve bounce { get => D.bounce; set => D.bounce = value; }
			public float bounceMultiplier { get => D.bounce.Multiplier; set => D.bounce = Mul(D.bounce, value); }
			public MinMaxCurve lifetimeLoss { get => D.lifetimeLoss; set => D.lifetimeLoss = value; }
			public float lifetimeLossMultiplier { get => D.lifetimeLoss.Multiplier; set => D.lifetimeLoss = Mul(D.lifetimeLoss, value); }
			public float minKillSpeed { get => D.minKillSpeed; set => D.minKillSpeed = value; }
			public float maxKillSpeed { get => D.maxKillSpeed; set => D.maxKillSpeed = value; }
			public float radiusScale { get => D.radiusScale; set => D.radiusScale = value; }
			public float voxelSize { get => D.voxelSize; set => D.voxelSize = value; }
			public float colliderForce { get => D.colliderForce; set => D.colliderForce = value; }
			public LayerMask collidesWith { get => D.collidesWith; set => D.collidesWith = value; }
			public bool enableDynamicColliders { get => D.enableDynamicColliders; set => D.enableDynamicColliders = value; }
			public bool sendCollisionMessages { get => D.sendCollisionMessages; set => D.sendCollisionMessages = value; }
			public int maxCollisionShapes { get => D.maxCollisionShapes; set => D.maxCollisionShapes = value; }
			public ParticleSystemCollisionQuality quality { get => D.quality; set => D.quality = value; }
			public int planeCount => D.planes.Length;
			public Transform GetPlane(int index) => index >= 0 && index < D.planes.Length ? D.planes[index] : null;
			public void SetPlane(int index, Transform transform) {
				var p = new Transform[Math.Max(D.planes.Length, index + 1)];
				Array.Copy(D.planes, p, D.planes.Length); p[index] = transform; D.planes = p;
			}
			public void AddPlane(Transform transform) => SetPlane(D.planes.Length, transform);
			public void RemovePlane(int index) { var l = new System.Collections.Generic.List<Transform>(D.planes); l.RemoveAt(index); D.planes = l.ToArray(); }
			public void RemovePlane(Transform transform) { var l = new System.Collections.Generic.List<Transform>(D.planes); l.Remove(transform); D.planes = l.ToArray(); }
		}

		public struct ExternalForcesModule
		{
			readonly ParticleSystem m_System;
			internal ExternalForcesModule(ParticleSystem s) { m_System = s; }
			ref ExternalForcesData D => ref m_System.m_ExternalForces;

			public bool enabled { get => D.enabled; set => D.enabled = value; }
			public float multiplier { get => D.multiplier; set => D.multiplier = value; }
			public MinMaxCurve multiplierCurve { get => D.multiplierCurve; set => D.multiplierCurve = value; }
			public ParticleSystemGameObjectFilter influenceFilter { get => D.influenceFilter; set => D.influenceFilter = value; }
			public LayerMask influenceMask { get => D.influenceMask; set => D.influenceMask = value; }
			public int influenceCount => D.influences.Length;
			public void AddInfluence(ParticleSystemForceField field) { var l = new System.Collections.Generic.List<ParticleSystemForceField>(D.influences) { field }; D.influences = l.ToArray(); }
			public void RemoveInfluence(int index) { var l = new System.Collections.Generic.List<ParticleSystemForceField>(D.influences); l.RemoveAt(index); D.influences = l.ToArray(); }
			public void RemoveInfluence(ParticleSystemForceField field) { var l = new System.Collections.Generic.List<ParticleSystemForceField>(D.influences); l.Remove(field); D.influences = l.ToArray(); }
			public void RemoveAllInfluences() { D.influences = new ParticleSystemForceField[0]; }
			public ParticleSystemForceField GetInfluence(int index) => D.influences[index];
			public void SetInfluence(int index, ParticleSystemForceField field) { var a = (ParticleSystemForceField[])D.influences.Clone(); a[index] = field; D.influences = a; }
			public bool IsAffectedBy(ParticleSystemForceField field) => D.influenceFilter == ParticleSystemGameObjectFilter.LayerMask
				? (D.influenceMask.value & (1 << field.gameObject.layer)) != 0
				: Array.IndexOf(D.influences, field) >= 0 || (D.influenceFilter == ParticleSystemGameObjectFilter.LayerMaskAndList && (D.influenceMask.value & (1 << field.gameObject.layer)) != 0);
		}

		public struct SubEmittersModule
		{
			readonly ParticleSystem m_System;
			internal SubEmittersModule(ParticleSystem s) { m_System = s; }
			ref SubEmittersData D => ref m_System.m_SubEmitters;

			public bool enabled { get => D.enabled; set => D.enabled = value; }
			public int subEmittersCount => D.entries.Length;
			public ParticleSystem GetSubEmitterSystem(int index) => D.entries[index].system;
			public ParticleSystemSubEmitterType GetSubEmitterType(int index) => D.entries[index].type;
			public ParticleSystemSubEmitterProperties GetSubEmitterProperties(int index) => D.entries[index].properties;
			public float GetSubEmitterEmitProbability(int index) => D.entries[index].emitProbability;
			public void AddSubEmitter(ParticleSystem subEmitter, ParticleSystemSubEmitterType type, ParticleSystemSubEmitterProperties properties) => AddSubEmitter(subEmitter, type, properties, 1f);
			public void AddSubEmitter(ParticleSystem subEmitter, ParticleSystemSubEmitterType type, ParticleSystemSubEmitterProperties properties, float emitProbability) {
				var l = new System.Collections.Generic.List<SubEmitterEntry>(D.entries) { new SubEmitterEntry { system = subEmitter, type = type, properties = properties, emitProbability = emitProbability } };
				D.entries = l.ToArray();
			}
			public void RemoveSubEmitter(int index) { var l = new System.Collections.Generic.List<SubEmitterEntry>(D.entries); l.RemoveAt(index); D.entries = l.ToArray(); }
			public void RemoveSubEmitter(ParticleSystem subEmitter) { var l = new System.Collections.Generic.List<SubEmitterEntry>(D.entries); l.RemoveAll(e => e.system == subEmitter); D.entries = l.ToArray(); }
			public void SetSubEmitterSystem(int index, ParticleSystem subEmitter) { var a = (SubEmitterEntry[])D.entries.Clone(); a[index].system = subEmitter; D.entries = a; }
			public void SetSubEmitterType(int index, ParticleSystemSubEmitterType type) { var a = (SubEmitterEntry[])D.entries.Clone(); a[index].type = type; D.entries = a; }
			public void SetSubEmitterProperties(int index, ParticleSystemSubEmitterProperties properties) { var a = (SubEmitterEntry[])D.entries.Clone(); a[index].properties = properties; D.entries = a; }
		}

		public struct TriggerModule
		{
			readonly ParticleSystem m_System;
			internal TriggerModule(ParticleSystem s) { m_System = s; }
			ref TriggerData D => ref m_System.m_Trigger;

			public bool enabled { get => D.enabled; set => D.enabled = value; }
			public ParticleSystemOverlapAction inside { get => D.inside; set => D.inside = value; }
			public ParticleSystemOverlapAction outside { get => D.outside; set => D.outside = value; }
			public ParticleSystemOverlapAction enter { get => D.enter; set => D.enter = value; }
			public ParticleSystemOverlapAction exit { get => D.exit; set => D.exit = value; }
			public float radiusScale { get => D.radiusScale; set => D.radiusScale = value; }
			public ParticleSystemColliderQueryMode colliderQueryMode { get => D.colliderQueryMode; set => D.colliderQueryMode = value; }
			public int colliderCount => D.colliders.Length;
			public Component GetCollider(int index) => index >= 0 && index < D.colliders.Length ? D.colliders[index] : null;
			public void SetCollider(int index, Component collider) {
				var c = new Component[Math.Max(D.colliders.Length, index + 1)];
				Array.Copy(D.colliders, c, D.colliders.Length); c[index] = collider; D.colliders = c;
			}
			public void AddCollider(Component collider) => SetCollider(D.colliders.Length, collider);
			public void RemoveCollider(int index) { var l = new System.Collections.Generic.List<Component>(D.colliders); l.RemoveAt(index); D.colliders = l.ToArray(); }
			public void RemoveCollider(Component collider) { var l = new System.Collections.Generic.List<Component>(D.colliders); l.Remove(collider); D.colliders = l.ToArray(); }
		}
	}
}
