using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using static LoadGameStateSystem;

namespace Game.Tests
{
	/// <summary>
	/// Boss and ending scene building for the job 40-47 tests: components wired as a scene holds them.
	/// </summary>
	public static class BossHelpers
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly Engine = typeof(GameObject).Assembly;

		/// <summary>
		/// Fills the empty references of the components (and of their serializable nested objects) as a
		/// scene holds them. A GameObject, Transform, engine component or ScriptableObject gets an object of
		/// its own under <paramref name="parent"/> at the owner's position (renderers with a material of
		/// their own; an empty array of them gets one; a material or mesh is a new one; a collider has no size; a mesh filter comes
		/// with its renderer; a filler orb container takes no orb). A project component points at the one of its type already in the scene (live or
		/// given, or made earlier by this call unless it is a small per-use part), else a new one is made and wired in turn, down to <paramref name="depth"/>
		/// levels (a field named ...Prefab gets a prefab of its own); types in <paramref name="skip"/> stay empty.
		/// Build under an inactive parent so that Awake runs once everything is set.
		/// </summary>
		public static void Wire(Transform parent, IEnumerable<Component> components, int depth = 3, params Type[] skip)
		{
			var w = new Wiring { parent = parent, skip = new HashSet<Type>(skip) };
			foreach (Component c in EngineLoop.AllComponents<Component>(true)) w.Register(c);
			foreach (Component c in components) w.Register(c);
			foreach (Component c in components) w.Fill(c, c.name, c.transform.position, depth);
		}

		public static T Wire<T>(T c, Transform parent, int depth = 3, params Type[] skip) where T : Component
		{
			Wire(parent, new Component[] { c }, depth, skip);
			return c;
		}

		/// <summary>Small parts a scene gives each user its own of; other project types are shared.</summary>
		static readonly HashSet<Type> PerUse = new HashSet<Type>
		{
			typeof(CollisionEvents), typeof(Gameplay.Bosses.BossTrigger), typeof(Gameplay.Bosses.BossWeakSpot), typeof(AudioSourceController),
			typeof(OrbContainer), typeof(Orb), typeof(SpringPosition), typeof(LookAt), typeof(BossOrb), typeof(UniverseEvent),
			typeof(Gameplay.Bosses.Cloak.CloakBossWall),
		};

		sealed class Wiring
		{
			public Transform parent;
			public HashSet<Type> skip;
			readonly Dictionary<Type, Component> _byType = new Dictionary<Type, Component>();

			public void Register(Component c)
			{
				if (c.GetType().Assembly == Engine || PerUse.Contains(c.GetType())) return;
				for (Type t = c.GetType(); t != null && t.Assembly != Engine; t = t.BaseType)
					_byType.TryAdd(t, c);
			}

			public void Fill(object o, string owner, Vector3 at, int depth)
			{
				for (Type t = o.GetType(); t != null && t.Assembly != Engine; t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(Fields))
					{
						if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
						object value = f.GetValue(o);
						Type ft = f.FieldType;
						if (typeof(Object).IsAssignableFrom(ft))
						{
							if (value is Object uo && uo) continue;
							Object made = Make(ft, owner + "." + f.Name, at, depth, f.Name.Contains("Prefab") || f.Name.Contains("prefab"));
							if (made) f.SetValue(o, made);
						}
						else if (ft.IsArray && value is Array a && a.Length == 0 && typeof(Object).IsAssignableFrom(ft.GetElementType())
							&& ft.GetElementType().Assembly == Engine)
						{
							Object one = Make(ft.GetElementType(), owner + "." + f.Name + "0", at, depth);
							if (!one) continue;
							Array filled = Array.CreateInstance(ft.GetElementType(), 1);
							filled.SetValue(one, 0);
							f.SetValue(o, filled);
						}
						else if (value is Array items && ft.GetElementType().IsClass && ft.GetElementType().Assembly != Engine
							&& ft.GetElementType().IsDefined(typeof(SerializableAttribute), false))
						{
							foreach (object item in items)
								if (item != null) Fill(item, owner + "." + f.Name, at, depth);
						}
						else if (value != null && ft.IsClass && !ft.IsArray && ft != typeof(string) && !ft.IsGenericType
							&& ft.Assembly != Engine && ft.IsDefined(typeof(SerializableAttribute), false))
						{
							Fill(value, owner + "." + f.Name, at, depth);
						}
					}
				}
			}

			Object Make(Type t, string name, Vector3 at, int depth, bool prefab = false)
			{
				if (skip.Contains(t)) return null;
				if (t == typeof(Material)) return new Material(Shader.Find("Standard"));
				if (t == typeof(Mesh)) return new Mesh();
				if (typeof(ScriptableObject).IsAssignableFrom(t))
					return t.IsAbstract ? null : ScriptableObject.CreateInstance(t);
				if (t == typeof(Collider)) t = typeof(BoxCollider);
				else if (t == typeof(Renderer)) t = typeof(MeshRenderer);
				bool engine = t.Assembly == Engine;
				if (!engine && !prefab && _byType.TryGetValue(t, out Component existing)) return existing;
				if (t != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract)) return null;
				if (!engine && depth <= 0) return null;
				GameObject go;
				if (prefab) go = EngineLoop.NewPrefab(name);
				else
				{
					go = new GameObject(name);
					go.transform.SetParent(parent, false);
					go.transform.position = at;
				}
				if (t == typeof(GameObject)) return go;
				if (t == typeof(Transform)) return go.transform;
				Component made = go.GetComponent(t) ?? go.AddComponent(t);
				if (made is Renderer r) r.sharedMaterial = new Material(Shader.Find("Standard"));
				if (made is BoxCollider box) box.size = Vector3.zero; // shaped where a test needs it, else out of the way
				if (made is OrbContainer socket) socket.disablePutDown = true; // a filler socket takes no orb from the player
				if (made is MeshFilter filter)
				{
					filter.sharedMesh = new Mesh();
					go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
				}
				if (!engine)
				{
					if (!prefab) Register(made);
					Fill(made, name, at, depth - 1);
				}
				return made;
			}
		}

		/// <summary>n objects carrying T under parent (for arrays the code indexes).</summary>
		public static T[] Many<T>(int n, string name, Transform parent) where T : Component
		{
			var list = new T[n];
			for (int i = 0; i < n; i++)
			{
				var go = new GameObject(name + i);
				go.transform.SetParent(parent, false);
				list[i] = go.GetComponent<T>() ?? go.AddComponent<T>();
			}
			return list;
		}

		/// <summary>
		/// An inactive holder, in the scene's universe, for a scene part being built; activate it when done.
		/// </summary>
		public static Transform Holder(string name)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			foreach (Universe u in Object.FindObjectsOfType<Universe>())
				if (u.isHUBUniverse) go.AddComponent<UniverseReference>().universe = u;
			return go.transform;
		}

		/// <summary>A camera blend box moved from its pivot, as boss camera handlers and lifts steer.</summary>
		public static CameraBlendBoxTranslateFromPivot BlendBox(string name, Transform parent, Vector3 at)
		{
			var box = Add<CameraBlendBox>(name, parent, at);
			box.defaultBlend = true;
			return box.gameObject.AddComponent<CameraBlendBoxTranslateFromPivot>();
		}
	
		/// <summary>Sets a serialized field (a dotted path through nested state objects) as the scene holds it.</summary>
		public static void Set(object o, string path, object value)
		{
			string[] parts = path.Split('.');
			for (int i = 0; i < parts.Length; i++)
			{
				FieldInfo f = null;
				for (Type t = o.GetType(); t != null && f == null; t = t.BaseType) f = t.GetField(parts[i], Fields);
				if (f == null) throw new MissingFieldException(o.GetType().Name, parts[i]);
				if (i == parts.Length - 1) f.SetValue(o, value);
				else o = f.GetValue(o);
			}
		}

		public static T Get<T>(object o, string path)
		{
			foreach (string part in path.Split('.'))
			{
				FieldInfo f = null;
				for (Type t = o.GetType(); t != null && f == null; t = t.BaseType) f = t.GetField(part, Fields);
				o = f.GetValue(o);
			}
			return (T)o;
		}

		public static T Add<T>(string name, Transform parent, Vector3 at) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.position = at;
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		/// <summary>A trigger volume of the given size carrying T (CollisionEvents, BossTrigger, ...).</summary>
		public static T Trigger<T>(string name, Transform parent, Vector3 at, Vector3 size) where T : Component
		{
			var t = Add<T>(name, parent, at);
			var box = t.gameObject.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = size;
			return t;
		}

		/// <summary>A GameObject known to GuidReferences under the id.</summary>
		public static GameObject Guid(GameObject go, string id)
		{
			go.AddComponent<GuidComponent>().SetGuid(id);
			return go;
		}

		/// <summary>The boss bridge powered by orbs that a boss fight reaches through a GuidReference.</summary>
		public static BossBridgePoweredByOrbs Bridge(Transform parent, string id)
		{
			var bridge = Add<BossBridgePoweredByOrbs>("BossBridge", parent, Vector3.zero);
			Guid(bridge.gameObject, id);
			bridge.parts = new[] { new BossBridgePoweredByOrbs.BridgePart { name = "Part", totalLength = 1 } };
			Wire(bridge, parent, 1);
			return bridge;
		}

		static AnimationCurve Ramp() => AnimationCurve.Linear(0, 0, 1, 1);

		/// <summary>
		/// The teleport boss arena (job 42) around <paramref name="center"/>: the arena handler with its
		/// states, eight ring tiles, the boss with its three bodies, the bomb orb and the player's teleport orb.
		/// </summary>
		public static Gameplay.Bosses.Teleport.BossTeleportArenaHandler TeleportArena(Vector3 center,
			Gameplay.Bosses.Teleport.BossTeleportArenaHandler.DebugStartPhases phase)
		{
			Transform h = Holder("TeleportArena");
			var arena = Add<Gameplay.Bosses.Teleport.BossTeleportArenaHandler>("ArenaHandler", h, center);
			arena.debugSkipTutorial = phase != Gameplay.Bosses.Teleport.BossTeleportArenaHandler.DebugStartPhases.None;
			arena.debugStartPhase = phase;
			var boss = Add<MeshRenderer>("BossTeleport", h, center).gameObject.AddComponent<Gameplay.Bosses.Teleport.BossTeleport>();
			boss.arenaCenter = arena.transform;
			boss.arenaHandler = arena;
			arena.bossTeleport = boss;
			var anim = Add<TeleportBossAnim>("TeleportBossAnim", boss.transform, center);
			boss.teleportBossAnim = anim;
			Set(anim, "_thirds", Many<TeleportBossThirdAnim>(3, "Third", anim.transform));
			foreach (TeleportBossThirdAnim third in anim.GetComponentsInChildren<TeleportBossThirdAnim>(true))
				third.renderersCorpse = Many<MeshRenderer>(3, "Corpse", third.transform);
			Set(anim, "_impactRotateCurve", Ramp());
			var cloakify = Add<Cloakify>("DeathCloakify", anim.transform, center);
			cloakify.claokRenderers = new Cloakify.CloakRenderer[13];
			for (int i = 0; i < 13; i++) cloakify.claokRenderers[i].renderer = Add<MeshRenderer>("Cloak" + i, cloakify.transform, center);
			Set(anim, "_deathOrbTargets", Many<Transform>(3, "DeathOrbTarget", anim.transform));
			Set(anim, "_deathCloakify", cloakify);
			arena.arenaTiles = Many<Gameplay.Bosses.Teleport.BossTeleportArenaTile>(6, "Tile", h);
			for (int i = 0; i < 6; i++)
			{
				Gameplay.Bosses.Teleport.BossTeleportArenaTile tile = arena.arenaTiles[i];
				tile.fieldIndex = i;
				tile._bossTeleportArenaHandler = arena;
				tile.transform.position = center + Quaternion.Euler(0, i * 60f, 0) * Vector3.forward * 12f;
				tile.collisionEvents = Trigger<CollisionEvents>("TileTrigger", tile.transform, tile.transform.position, new Vector3(9, 4, 9));
			}
			var bomb = arena.bombOrbPrefab = Add<Gameplay.Bosses.Teleport.BossTeleportBombOrb>("BombOrb", h, center);
			bomb.arenaHandler = arena;
			bomb.plantAnimator = Add<Animator>("Plant", h, center);
			bomb.torpedoParentJoint = Add<Transform>("TorpedoJoint", bomb.plantAnimator.transform, center);
			var orb = arena.bossTeleportOrb = Add<Gameplay.Bosses.Teleport.BossTeleportOrb>("TeleportOrb", h, center);
			orb.arenaCenter = arena.transform;
			orb.arenaHandler = arena;
			orb.bossTeleport = boss;
			orb.visualTeleportTarget = Add<SpringPosition>("VisualTeleportTarget", h, center).gameObject;
			orb.orbSnap = Add<OrbContainer>("OrbSnap", h, center).gameObject.AddComponent<PullPhysicsOrb>().gameObject.AddComponent<Gameplay.Bosses.Cloak.PullPhysicsOrbSnap>();
			Set(arena, "idle.arenaTrigger", Trigger<CollisionEvents>("ArenaTrigger", h, center, new Vector3(30, 4, 30)));
			Set(arena, "idle.preArenaTrigger", Trigger<CollisionEvents>("PreArenaTrigger", h, center + Vector3.back * 30, new Vector3(30, 4, 4)));
			Set(arena, "restartBoss.duration", 0.5f);
			arena.bossBridge_ref = new GuidReference("teleport_bossBridge");
			Bridge(h, "teleport_bossBridge");
			arena.warpPoints_ref = new GuidReference("teleport_warpPoint");
			WorldHelpers.NewWarpPoint("WarpPoint", h, center + Vector3.forward * 20f, "teleport_warpPoint");
			arena.cameraHandler = Add<Gameplay.Bosses.Teleport.BossTeleportCameraHandler>("CameraHandler", h, center);
			arena.cameraHandler.warpPoint_ref = new GuidReference("teleport_warpPoint");
			arena.cameraHandler.blendBoxPivot = BlendBox("BossBlendBox", h, center);
			// The fight's timings as the scene sets them (seconds).
			foreach (var (path, value) in new (string, float)[] {
				("jumpToCircle.duration", 1), ("circleState.spinUpDuration", 1), ("circleState.changePositionDurationMax", 1.5f),
				("circleState.changePositionDurationMin", 0.8f), ("circleState.changeDirectionDuration", 0.5f),
				("superDash.createSlowTilesDuration", 0.5f), ("superDash.trackPlayerDuration", 2), ("superDash.dashChargeDuration", 1),
				("superDash.dashDuration", 1), ("superDash.dashEndDuration", 1.5f), ("endPhase.duration", 2), ("caughtPlayer.duration", 2),
				("bombOrbImpact.impactDuration", 1), ("bombOrbImpact.bodyDeathImpactDuration", 2) })
				Set(boss, path, value);
			Set(arena, "bossFightEndSequence.sequenceDuration", 3f);
			Set(arena, "bossFightEndSequence.cameraReturnTime", 5f);
			bomb.flyToBossDuration = 1.5f;
			bomb.flyToBossCurve = Ramp();
			bomb.flyBendCurve = Ramp();
			var parts = new List<Component> { arena, boss, anim, arena.bombOrbPrefab, orb, arena.cameraHandler,
				orb.visualTeleportTarget.GetComponent<SpringPosition>(), orb.orbSnap, orb.orbSnap.GetComponent<PullPhysicsOrb>(),
				orb.orbSnap.GetComponent<OrbContainer>(), arena.cameraHandler.blendBoxPivot, arena.cameraHandler.blendBoxPivot.GetComponent<CameraBlendBox>() };
			parts.AddRange(arena.arenaTiles);
			parts.AddRange(anim.GetComponentsInChildren<TeleportBossThirdAnim>(true));
			Wire(h, parts, 2);
			return arena;
		}
	
		/// <summary>
		/// Clears the game's own statics that a booted game (intro, menus, credits) may have left set in an
		/// earlier test; a new run of the program starts without them.
		/// </summary>
		public static void ResetGameStatics()
		{
			PlayerInput.inputFrozen = false;
			PlayerInput.inputFrozenByMenu = false;
		}

		/// <summary>The reveal of the warp point a boss leaves behind, wired to that warp point.</summary>
		static void WarpPointReveals(Transform h, WarpPoint warpPoint)
		{
			foreach (BossWarpPointReveal reveal in h.GetComponentsInChildren<BossWarpPointReveal>(true))
			{
				reveal.warpPoint = warpPoint;
				Wire(reveal, h, 1);
			}
		}

		/// <summary>The camera's shake manager that boss fights shake the view through.</summary>
		static void CameraShakes()
		{
			if (!Object.FindObjectOfType<CameraShake.CameraShakeManager>())
				Globals.cameraScript.gameObject.AddComponent<CameraShake.CameraShakeManager>();
		}

		/// <summary>Wakes a scene part built under a Holder.</summary>
		public static void Activate(Component part)
		{
			Transform t = part.transform;
			while (t.parent != null && t.gameObject.activeSelf) t = t.parent;
			t.gameObject.SetActive(true);
		}

		/// <summary>
		/// Plays the transversium fight as the bomb beetle does when the player carries it and stomps: a bomb
		/// goes off at the boss once it sleeps in the arena, and again each time it dashes or rolls its
		/// final-form patterns. Runs until done.
		/// </summary>
		public static bool BombTheBoss(BossTransversium boss, Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !done(); i++)
			{
				BossTransversium.MyState st = boss.GetBossState();
				if (boss.gameObject.activeSelf && i % 60 == 30 && (st == BossTransversium.MyState.sleeping
					|| st == BossTransversium.MyState.dash || st == BossTransversium.MyState.rotatePatterns))
					boss.BombExploded(boss.transform.position);
				EngineLoop.RunFrame();
			}
			return done();
		}

		/// <summary>
		/// Plays the cloak fight from the thruster's pull container as a player would: walks up to it, picks its
		/// orb up and pulls away until the string snaps and the thruster lifts off, then hovers over the boss
		/// and drops the bomb (the action button) whenever the beam is on it. Runs until done.
		/// </summary>
		public static bool FlyThrusterOntoBoss(Gameplay.Bosses.Cloak.BossCloak boss, Player player, Func<bool> done, int maxFrames)
		{
			Gameplay.Bosses.Cloak.WaterThruster thruster = boss.waterThruster;
			Vector3 socket = thruster.pullPhysicsOrb.transform.position;
			WorldHelpers.Arrows(Vector2.up);
			EngineLoop.RunUntil(() => player.transform.position.z > socket.z - 1.5f, 300);
			WorldHelpers.Arrows(Vector2.zero);
			EngineLoop.Run(20);
			WorldHelpers.TapAction();
			WorldHelpers.Arrows(Vector2.down);
			EngineLoop.RunUntil(() => thruster.ThrusterState == Gameplay.Bosses.Cloak.WaterThruster.ThrusterStates.Hover, 120);
			for (int i = 0; i < maxFrames && !done(); i++)
			{
				Vector3 d = boss.transform.position - player.transform.position;
				WorldHelpers.Arrows(new Vector2(Mathf.Abs(d.x) > 0.5f ? Mathf.Sign(d.x) : 0, Mathf.Abs(d.z) > 0.5f ? Mathf.Sign(d.z) : 0));
				WorldHelpers.Action(thruster.IsOverTarget && i % 20 == 0);
				EngineLoop.RunFrame();
			}
			WorldHelpers.Arrows(Vector2.zero);
			WorldHelpers.Action(false);
			return done();
		}

		/// <summary>
		/// Plays the teleport boss's final phase as a player would: keeps inside the ring on the far side from
		/// the boss, and teleports onto the bomb orb once the boss has dropped its shield. Runs until done.
		/// </summary>
		public static bool DodgeAndTakeBomb(Gameplay.Bosses.Teleport.BossTeleportArenaHandler arena, Player player, Func<bool> done, int maxFrames)
		{
			Vector3 c = arena.transform.position;
			for (int i = 0; i < maxFrames && !done(); i++)
			{
				Gameplay.Bosses.Teleport.BossTeleportBombOrb bomb = arena.bombOrbPrefab;
				Vector3 pos;
				if (!arena.bossTeleport.ShieldActive && bomb.CurrentState == Gameplay.Bosses.Teleport.BossTeleportBombOrb.States.Idle)
					pos = bomb.transform.position;
				else
				{
					Vector3 d = arena.bossTeleport.transform.position - c;
					d.y = 0;
					pos = c - (d.sqrMagnitude < 0.01f ? Vector3.forward : d.normalized) * 6f;
				}
				pos.y = c.y;
				player.transform.position = pos;
				EngineLoop.RunFrame();
			}
			return done();
		}
	
		/// <summary>
		/// The space ending scene (job 46) under its name: the SpaceEndingWrapper with the SpaceEnding timeline
		/// (its PlayableDirector, the six secret moons, the planet particles) and the sun of the super warp.
		/// </summary>
		public static void RegisterSpaceEnding(string sceneName, string superSecretScene)
		{
			UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder(sceneName, scene =>
			{
				var root = new GameObject("SpaceEndingRoot");
				var wrapper = root.AddComponent<Welbelor.SpaceEndingWrapper>();
				wrapper.superWarpSun = new GameObject("SuperWarpSun");
				wrapper.superWarpSun.transform.SetParent(root.transform, false);
				var ending = Add<SpaceEnding>("SpaceEnding", root.transform, Vector3.zero);
				ending.gameObject.SetActive(false);
				ending.gameObject.AddComponent<UnityEngine.Playables.PlayableDirector>();
				wrapper.spaceEnding = ending;
				Set(ending, "shouldTriggerEndGameLogic", true);
				Set(ending, "superSecretScene", superSecretScene);
				Set(ending, "dummyCameraTransform", Add<Transform>("DummyCamera", root.transform, Vector3.back * 10));
				var moons = new SpaceEndingMoon[6];
				var secrets = new[] { GameSecrets.Password_Transversium, GameSecrets.Password_Cloak, GameSecrets.Password_Teleport,
					GameSecrets.Password_Bullet, GameSecrets.Password_Bullet2, GameSecrets.Password_Sun };
				for (int i = 0; i < 6; i++)
				{
					Transform holder = Add<Transform>("MoonHolder" + i, ending.transform, Vector3.right * i);
					moons[i] = Add<SpaceEndingMoon>("Moon", holder, holder.position);
					moons[i].secret = secrets[i];
					moons[i].flareRenderer = Add<MeshRenderer>("Flare", moons[i].transform, holder.position);
					moons[i].trailRenderer = Add<TrailRenderer>("Trail", moons[i].transform, holder.position);
				}
				Set(ending, "secretMoons", moons);
				ending.planetShootOutParticles01 = Many<ParticleSystem>(2, "ShootOut1_", ending.transform);
				ending.planetShootOutParticles02 = Many<ParticleSystem>(2, "ShootOut2_", ending.transform);
				ending.planetShootOutParticles03 = Many<ParticleSystem>(2, "ShootOut3_", ending.transform);
				ending.planetSurfaceParticles01 = Add<ParticleSystem>("Surface1", ending.transform, Vector3.zero);
				ending.planetSurfaceParticles02 = Add<ParticleSystem>("Surface2", ending.transform, Vector3.zero);
				ending.planetSurfaceParticles03 = Add<ParticleSystem>("Surface3", ending.transform, Vector3.zero);
			});
			UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder(superSecretScene, scene => new GameObject("SuperSecretRoot"));
		}
	
		/// <summary>
		/// The transversium boss arena (job 40) around <paramref name="center"/>: the boss with its animator rig
		/// (wing bones and drone references), twenty drones, the trail blobs, the bomb beetle, the arena triggers
		/// and the arena floor and warp point revealed when it dies.
		/// </summary>
		public static BossTransversium TransversiumArena(Vector3 center)
		{
			Transform h = Holder("TransversiumArena");
			var boss = Add<BossTransversium>("BossTransversium", h, center);
			boss.arenaCenter = Add<Transform>("ArenaCenter", h, center);
			var anim = boss.bossAnimator = Add<BossTransversiumAnimator>("BossAnimator", boss.transform, center);
			anim.wingLeft_lower = Many<Transform>(3, "WingLL", anim.transform);
			anim.wingLeft_upper = Many<Transform>(3, "WingLU", anim.transform);
			anim.wingRight_lower = Many<Transform>(3, "WingRL", anim.transform);
			anim.wingRight_upper = Many<Transform>(3, "WingRU", anim.transform);
			anim.wingLeft_lower_droneRefs = Many<Transform>(5, "DroneRefLL", anim.transform);
			anim.wingLeft_upper_droneRefs = Many<Transform>(5, "DroneRefLU", anim.transform);
			anim.wingRight_lower_droneRefs = Many<Transform>(5, "DroneRefRL", anim.transform);
			anim.wingRight_Upper_droneRefs = Many<Transform>(5, "DroneRefRU", anim.transform);
			Transform drones = Add<Transform>("Drones", h, center);
			boss.drones = Many<BossTranversiumDrone>(20, "Drone", drones);
			var blobs = Add<TransversiumBlobManager>("TrailBlobs", h, center);
			boss.transTrailBlobsParent = blobs.transform;
			foreach (BossTransversiumTrailBlob blob in Many<BossTransversiumTrailBlob>(20, "TrailBlob", boss.transTrailBlobsParent))
			{
				blob.transversiumBlobField = blob.gameObject.AddComponent<TransversiumBlobField>();
				var crystal = Add<Transform>("Crystal", blob.transform, center);
				Set(blob.transversiumBlobField, "crystal", crystal);
				Add<Transform>("CrystalMesh", crystal, center);
			}
			boss.areaEnteredTrigger = Trigger<CollisionEvents>("AreaEntered", h, center, new Vector3(24, 4, 24));
			boss.grabTrigger = Trigger<CollisionEvents>("Grab", boss.transform, center, Vector3.one);
			boss.grabTriggerCapsule = boss.grabTrigger.gameObject.AddComponent<CapsuleCollider>();
			boss.grabTriggerCapsule.isTrigger = true;
			boss.finalFormCollider = boss.gameObject.AddComponent<CapsuleCollider>();
			boss.finalFormCollider.radius = 2;
			boss.bombBeetle = Add<BombBeetle>("BombBeetle", h, center + Vector3.right * 6);
			boss.bombBeetle.bossTransversium = boss;
			boss.bombBeetle.bombRenderer = Add<MeshRenderer>("Bomb", boss.bombBeetle.transform, center);
			boss.bombBeetle.bombRenderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "InsideBombCreature" };
			boss.bombBeetle.underSandMarker = Add<MeshRenderer>("UnderSandMarker", boss.bombBeetle.transform, center).transform;
			boss.bombBeetle.particleSystemsParent = Add<ParticleSystem>("MontyMoleParticles", boss.bombBeetle.transform, center).transform;
			boss.bossCamLogic = Add<BossTranversiumCameraLogic>("CameraLogic", h, center);
			boss.bossCamLogic.blendBoxPivot = BlendBox("BossBlendBox", h, center);
			boss.bossOrb = Add<BossOrb>("BossOrb", boss.transform, center);
			boss.warpPoint = WorldHelpers.NewWarpPoint("WarpPoint", h, center + Vector3.forward * 20f, "transversium_bossWarpPoint");
			boss.spinCurve = Ramp();
			boss.bossBridge = Bridge(h, "transversium_bossBridge");
			var parts = new List<Component> { boss, anim, boss.bombBeetle, boss.bossOrb, blobs, boss.bossCamLogic,
				boss.bossCamLogic.blendBoxPivot, boss.bossCamLogic.blendBoxPivot.GetComponent<CameraBlendBox>() };
			parts.AddRange(boss.drones);
			parts.AddRange(boss.transTrailBlobsParent.GetComponentsInChildren<BossTransversiumTrailBlob>(true));
			parts.AddRange(boss.transTrailBlobsParent.GetComponentsInChildren<TransversiumBlobField>(true));
			Wire(h, parts, 2);
			return boss;
		}
	
		/// <summary>
		/// The cloak boss arena (job 43) around <paramref name="center"/> on its water: the boss with its seven
		/// state components, the arena handler with a pillar container per phase, the player's water thruster
		/// (its orb in a pull container at <paramref name="thrusterAt"/>), the activation trigger across the way in
		/// 5 units before the centre, and the camera logic. The boss starts at
		/// <paramref name="debugPhase"/> (its debug field).
		/// </summary>
		public static Gameplay.Bosses.Cloak.BossCloak CloakArena(Vector3 center, int debugPhase, Vector3 thrusterAt)
		{
			Transform h = Holder("CloakArena");
			CameraShakes();
			var bossGo = new GameObject("BossCloak");
			bossGo.transform.SetParent(h, false);
			bossGo.transform.position = new Vector3(center.x, Gameplay.Bosses.Cloak.BossCloak.ArenaWaterLevel, center.z + 10);
			var boss = bossGo.AddComponent<Gameplay.Bosses.Cloak.BossCloak>();
			boss.bossPhase = debugPhase;
			boss.states = new List<Gameplay.Bosses.BossStateMachine.BossStateBase>
			{
				bossGo.AddComponent<Gameplay.Bosses.Cloak.States.BossStateCloakIdle>(),
				bossGo.AddComponent<Gameplay.Bosses.Cloak.States.BossStateCloakSurfaceChase>(),
				bossGo.AddComponent<Gameplay.Bosses.Cloak.States.BossStateCloakBombLaunching>(),
				bossGo.AddComponent<Gameplay.Bosses.Cloak.States.BossStateCloakTakeDamage>(),
				bossGo.AddComponent<Gameplay.Bosses.Cloak.States.BossStateCloakDie>(),
				bossGo.AddComponent<Gameplay.Bosses.Cloak.States.BossStateCloakGrabPlayer>(),
				bossGo.AddComponent<Gameplay.Bosses.Cloak.States.BossStateCloakWaiting>(),
			};
			boss.bossArea = new Gameplay.Bosses.Cloak.BossCloak.BossArea { anchor = Add<Transform>("BossAreaAnchor", h, new Vector3(center.x, -6, center.z)), size = 20 };
			boss.activateTrigger = Trigger<Gameplay.Bosses.BossTrigger>("ActivateTrigger", h, center + Vector3.back * 5, new Vector3(20, 6, 2));
			boss.deactivateTrigger = Trigger<Gameplay.Bosses.BossTrigger>("DeactivateTrigger", h, center + Vector3.back * 60, new Vector3(4, 4, 4));
			boss.bossBridgePoweredByOrbs_ref = new GuidReference("cloak_bossBridge");
			Bridge(h, "cloak_bossBridge");
			var arena = boss.cloakBossArenaHandler = Add<Gameplay.Bosses.Cloak.CloakBossArenaHandler>("ArenaHandler", h, center);
			arena.phaseObjects = Many<Gameplay.Bosses.Cloak.BossWallContainer>(4, "Pillars", arena.transform);
			for (int i = 0; i < 4; i++) arena.phaseObjects[i].connectedBossPhase = i - 1;
			arena.bossArenaTrigger = Trigger<Gameplay.Bosses.BossTrigger>("BossArenaTrigger", h, center, new Vector3(40, 10, 40));
			var thruster = arena.waterThruster = Add<Gameplay.Bosses.Cloak.WaterThruster>("WaterThruster", h, thrusterAt);
			boss.waterThruster = thruster;
			thruster.bossCloak = thruster.cloakBoss = boss;
			thruster.arena = arena.transform;
			OrbContainer thrusterSocket = WorldHelpers.NewContainer("ThrusterOrbContainer", h, thrusterAt, "cloak_thrusterSocket");
			thruster.pullPhysicsOrb = thrusterSocket.gameObject.AddComponent<PullPhysicsOrb>();
			thruster.thisOrb = thruster.pullPhysicsOrb.pullOrb = WorldHelpers.NewOrb("ThrusterOrb", h, thrusterAt + Vector3.up, null, "cloak_thrusterSocket");
			thruster.thisOrb.CustomGFX = Add<Transform>("JetPackGfx", thruster.thisOrb.transform, thrusterAt).gameObject;
			var snap = thrusterSocket.gameObject.AddComponent<Gameplay.Bosses.Cloak.PullPhysicsOrbSnap>();
			snap.pullForceToBreak = 0.3f;
			snap.pullDurationToSnap = 0.4f;
			thruster.thrustHeight = 5;
			thruster.maxMovementSpeed = 8;
			thruster.movementForce = 0.6f;
			thruster.movementDrag = 0.05f;
			thruster.attackChargeHeightForce = 1;
			thruster.attackDrag = 0.1f;
			thruster.stompDuration = 0.5f;
			thruster.groundLayer = LayerMask.GetMask("Default");
			thruster.beamAim = Add<SphereCollider>("BeamAim", h, thrusterAt).transform;
			thruster.beamTrigger = thruster.beamAim.GetComponent<SphereCollider>();
			thruster.beamTrigger.isTrigger = true;
			thruster.beamAim.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			var beamTrigger = Trigger<Gameplay.Bosses.BossTrigger>("WaterBeamTrigger", bossGo.transform, bossGo.transform.position, new Vector3(8, 12, 8));
			foreach (string state in new[] { "BossStateCloakIdle", "BossStateCloakBombLaunching" })
			{
				Component c = bossGo.GetComponent("Gameplay.Bosses.Cloak.States." + state);
				Set(c, "waterBeamEnd", thruster.beamAim.gameObject);
				Set(c, "waterBeamTrigger", beamTrigger);
				Set(c, "waterThruster", thruster);
			}
			// The fight's timings as the scene sets them (seconds, units per second).
			var chase = bossGo.GetComponent<Gameplay.Bosses.Cloak.States.BossStateCloakSurfaceChase>();
			foreach (var (path, value) in new (string, float)[] {
				("dashPrepareDuration", 1), ("dashSpeed", 12), ("dashMaxDistance", 15), ("dashMinDistance", 5), ("circleDashPrepareDuration", 1.5f),
				("circleDashRotateSpeed", 60), ("circleDashSpeed", 6), ("circleDashDuration", 3), ("getUpDuration", 1), ("dashBreak", 0.9f),
				("dashFeintLength", 2), ("dashFeintDuration", 0.5f), ("suckDuration", 2), ("underwaterDashDuration", 1.5f), ("underwaterDashLength", 30) })
				Set(chase, path, value);
			var bombing = bossGo.GetComponent<Gameplay.Bosses.Cloak.States.BossStateCloakBombLaunching>();
			bombing.grabTrigger = Add<SphereCollider>("GrabTrigger", bossGo.transform, bossGo.transform.position).gameObject.AddComponent<Gameplay.Bosses.BossTrigger>();
			bombing.grabTrigger.GetComponent<SphereCollider>().isTrigger = true;
			boss.bossBombs = Many<Gameplay.Bosses.Cloak.CloakBossBombStandard>(5, "Bomb", h);
			bombing.centerBombsNormal = Many<Gameplay.Bosses.Cloak.CloakBossBombCenter>(5, "CenterBomb", h);
			bombing.centerBombsAlt = bombing.centerBombsNormal.Reverse().ToArray(); // the same launchers, fired from the other side
			foreach (var centerBomb in bombing.centerBombsNormal)
			{
				centerBomb.bulletPattern = new[] { true };
				centerBomb.bulletCount = 4;
			}
			bombing.reloadDuration = 3;
			bombing.jumpOutOfWaterDuration = 1;
			bombing.centerBombShootInterval = 0.3f;
			bombing.launchPodsDurationPerPhase = new float[] { 4, 4, 6 };
			bombing.bombsPerPhase = new[] { 3, 3, 5 };
			boss.cameraLogic = Add<Gameplay.Bosses.Cloak.BossCloakCameraLogic>("CameraLogic", h, center);
			boss.cameraLogic.blendBoxPivot = BlendBox("BossBlendBox", h, center);
			boss.cameraLogic.warpPoint_ref = new GuidReference("cloak_warpPoint");
			WarpPoint warpPoint = WorldHelpers.NewWarpPoint("WarpPoint", h, center + Vector3.forward * 30f, "cloak_warpPoint");
			Set(boss.GetComponent<Gameplay.Bosses.Cloak.States.BossStateCloakGrabPlayer>(), "warpPoint_ref", new GuidReference("cloak_warpPoint"));
			boss.cloakBossAnimInterface = Add<CloakBossAnimInterface>("AnimInterface", bossGo.transform, bossGo.transform.position);
			boss.bulletPrefabNormal = EngineLoop.NewPrefab("BulletNormal").AddComponent<Gameplay.Bosses.Cloak.CloakBossBullet>();
			boss.bulletPrefabCenter = EngineLoop.NewPrefab("BulletCenter").AddComponent<Gameplay.Bosses.Cloak.CloakBossBullet>();
			Wire(boss.bulletPrefabNormal, boss.bulletPrefabNormal.transform, 1);
			Wire(boss.bulletPrefabCenter, boss.bulletPrefabCenter.transform, 1);
			var parts = new List<Component> { boss, arena, thruster, thruster.pullPhysicsOrb, thruster.pullPhysicsOrb.GetComponent<Gameplay.Bosses.Cloak.PullPhysicsOrbSnap>(),
				thruster.pullPhysicsOrb.GetComponent<OrbContainer>(), boss.cameraLogic, boss.cameraLogic.blendBoxPivot,
				boss.cameraLogic.blendBoxPivot.GetComponent<CameraBlendBox>(), boss.cloakBossAnimInterface, warpPoint };
			parts.AddRange(boss.states);
			parts.AddRange(arena.phaseObjects);
			parts.AddRange(boss.bossBombs);
			parts.AddRange(bombing.centerBombsNormal);
			parts.Add(Add<ParticleSystem>("RainController", h, center).gameObject.AddComponent<RainController>());
			Wire(h, parts, 2);
			WarpPointReveals(h, warpPoint);
			return boss;
		}
	
		/// <summary>
		/// The sun boss arena (job 44) around <paramref name="center"/>: the arena handler with the fight's player
		/// movement and camera, the boss with its poses and body and eye bullet targets, a fighting stage and the
		/// stage in which the boss is beaten, the arena's bridge and orb carrier, and the player's wing glow.
		/// </summary>
		public static Gameplay.Bosses.Sun.SunBossArenaHandler SunArena(Vector3 center, LoadGameStateSystem.GameStates saveState)
		{
			Transform h = Holder("SunArena");
			CameraShakes();
			if (!Globals.player.GetComponent<PlayerFx>())
				Globals.player.gameObject.AddComponent<PlayerFx>().wingGlow_systems = Many<ParticleSystem>(1, "WingGlow", Globals.player.transform);
			var arena = Add<Gameplay.Bosses.Sun.SunBossArenaHandler>("SunBossArena", h, center);
			arena.saveCompleteState = saveState;
			arena.arenaHolder = Add<Transform>("ArenaHolder", h, center).gameObject;
			arena.playerStart = Add<Transform>("PlayerStart", h, center + Vector3.back * 20);
			arena.playerLockOn = Add<Transform>("PlayerLockOn", h, center);
			arena.playerRetry = Add<Transform>("PlayerRetry", h, center + Vector3.back * 30).gameObject;
			arena.retryTrigger = Trigger<CollisionEvents>("RetryTrigger", arena.playerRetry.transform, arena.playerRetry.transform.position, Vector3.one * 2);
			arena.player = Add<Gameplay.Bosses.Sun.SunBossPlayerMovement>("PlayerMovement", h, center);
			arena.cameraHandler = Add<Gameplay.Bosses.Sun.SunBossCamera>("Camera", h, center);
			var boss = arena.boss = Add<Gameplay.Bosses.Sun.SunBoss>("SunBoss", h, center);
			boss.arenaHandler = arena;
			boss.player = arena.player;
			boss.bossTransform = boss.transform;
			boss.bossDownPos = Add<Transform>("BossDownPos", h, center + Vector3.down * 10);
			boss.vulnerableState.bodyCollider = Add<Gameplay.BulletAbilityBulletTarget>("Body", boss.transform, center);
			boss.vulnerableState.bodyCollider.shouldImpact = true;
			boss.vulnerableState.eyeCollider = Add<Gameplay.BulletAbilityBulletTarget>("Eye", boss.transform, center);
			boss.vulnerableState.eyeLargeCollider = Add<Gameplay.BulletAbilityBulletTarget>("EyeLarge", boss.transform, center);
			arena.stageHandler = Add<Gameplay.Bosses.Sun.SunBossStageHandler>("Stages", h, center);
			arena.stageHandler.stages = new[]
			{
				new Gameplay.Bosses.Sun.SunBossStage { obstacleHolder = Add<Transform>("FightObstacles", h, center).gameObject },
				new Gameplay.Bosses.Sun.SunBossStage { isBossDefeated = true, obstacleHolder = Add<Transform>("DefeatedObstacles", h, center).gameObject },
			};
			arena.bossBridge_ref = new GuidReference("sun_bossBridge");
			Bridge(h, "sun_bossBridge");
			var parts = new List<Component> { arena, arena.player, arena.cameraHandler, boss, arena.stageHandler,
				boss.vulnerableState.bodyCollider, boss.vulnerableState.eyeCollider, boss.vulnerableState.eyeLargeCollider };
			Wire(h, parts, 2);
			return arena;
		}
	}
}
