using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gameplay.Bosses;
using Gameplay.Bosses.BossStateMachine;
using Gameplay.Bosses.Bullet;
using Gameplay.Bosses.Cloak;
using Gameplay.Bosses.Cloak.States;
using Gameplay.Bosses.Sun;
using Gameplay.Bosses.Teleport;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static LoadGameStateSystem;

namespace Game.Tests
{
	/// <summary>
	/// Boss and ending scene building for the boss and ending tests: components wired as a scene holds them.
	/// </summary>
	public static class BossHelpers
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly Engine = typeof(GameObject).Assembly;

		/// <summary>
		/// Fills the components' empty references (and their serializable nested objects') as a scene holds them:
		/// engine parts, materials, meshes and settings assets get new ones under <paramref name="parent"/> at the
		/// owner's position (seen things with a renderer, colliders without size, an empty engine array gets one);
		/// a project component points at the scene's one of its type (live, given or made here; small per-use parts
		/// excepted), else a new one is made and wired <paramref name="depth"/> levels down (...Prefab fields get a
		/// prefab). Types in <paramref name="skip"/> stay empty. Build under an inactive parent, then activate.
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
			typeof(CollisionEvents), typeof(BossTrigger), typeof(BossWeakSpot), typeof(AudioSourceController),
			typeof(OrbContainer), typeof(Orb), typeof(SpringPosition), typeof(LookAt), typeof(BossOrb), typeof(UniverseEvent),
			typeof(CloakBossWall),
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
				if (t == typeof(Material)) return Mat();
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
					// Each part hangs under a node of its own, as code may reach a part's parent.
					var node = new GameObject(name + ".node").transform;
					node.SetParent(parent, false);
					go = new GameObject(name);
					go.transform.SetParent(node, false);
					go.transform.position = at;
				}
				if (t == typeof(GameObject))
				{
					go.AddComponent<MeshRenderer>().sharedMaterial = Mat(); // a scene object is mostly something seen
					return go;
				}
				if (t == typeof(Transform))
				{
					go.AddComponent<MeshRenderer>().sharedMaterial = Mat();
					return go.transform;
				}
				Component made = go.GetComponent(t) ?? go.AddComponent(t);
				if (made is Renderer r) r.sharedMaterial = Mat();
				if (made is BoxCollider box) box.size = Vector3.zero; // shaped where a test needs it, else out of the way
				if (made is ParticleSystem) (go.GetComponent<Renderer>() ?? go.AddComponent<ParticleSystemRenderer>()).sharedMaterial = Mat();
				if (made is OrbContainer socket) socket.disablePutDown = true; // a filler socket takes no orb from the player
				if (made is MeshFilter filter)
				{
					filter.sharedMesh = new Mesh();
					go.AddComponent<MeshRenderer>().sharedMaterial = Mat();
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

		/// <summary>A new object carrying T under parent, at a position (default: the parent's).</summary>
		public static T Add<T>(string name, Transform parent, Vector3? at = null) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.position = at ?? (parent ? parent.position : Vector3.zero);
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
			Scenes.Guid(go, id);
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
		static Material Mat() => new Material(Shader.Find("Standard"));

		/// <summary>
		/// The teleport boss arena around <paramref name="center"/>: the arena handler with its
		/// states, eight ring tiles, the boss with its three bodies, the bomb orb and the player's teleport orb.
		/// </summary>
		public static BossTeleportArenaHandler TeleportArena(Vector3 center,
			BossTeleportArenaHandler.DebugStartPhases phase)
		{
			Transform h = Holder("TeleportArena");
			var arena = Add<BossTeleportArenaHandler>("ArenaHandler", h, center);
			arena.debugSkipTutorial = phase != BossTeleportArenaHandler.DebugStartPhases.None;
			arena.debugStartPhase = phase;
			var boss = Add<MeshRenderer>("BossTeleport", h, center).gameObject.AddComponent<BossTeleport>();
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
			arena.arenaTiles = Many<BossTeleportArenaTile>(6, "Tile", h);
			for (int i = 0; i < 6; i++)
			{
				BossTeleportArenaTile tile = arena.arenaTiles[i];
				tile.fieldIndex = i;
				tile._bossTeleportArenaHandler = arena;
				tile.transform.position = center + Quaternion.Euler(0, i * 60f, 0) * Vector3.forward * 12f;
				tile.collisionEvents = Trigger<CollisionEvents>("TileTrigger", tile.transform, tile.transform.position, new Vector3(9, 4, 9));
			}
			var bomb = arena.bombOrbPrefab = Add<BossTeleportBombOrb>("BombOrb", h, center);
			bomb.arenaHandler = arena;
			bomb.plantAnimator = Add<Animator>("Plant", h, center);
			bomb.torpedoParentJoint = Add<Transform>("TorpedoJoint", bomb.plantAnimator.transform, center);
			var orb = arena.bossTeleportOrb = Add<BossTeleportOrb>("TeleportOrb", h, center);
			orb.arenaCenter = arena.transform;
			orb.arenaHandler = arena;
			orb.bossTeleport = boss;
			orb.visualTeleportTarget = Add<SpringPosition>("VisualTeleportTarget", h, center).gameObject;
			orb.orbSnap = Add<OrbContainer>("OrbSnap", h, center).gameObject.AddComponent<PullPhysicsOrb>().gameObject.AddComponent<PullPhysicsOrbSnap>();
			Set(arena, "idle.arenaTrigger", Trigger<CollisionEvents>("ArenaTrigger", h, center, new Vector3(30, 4, 30)));
			Set(arena, "idle.preArenaTrigger", Trigger<CollisionEvents>("PreArenaTrigger", h, center + Vector3.back * 30, new Vector3(30, 4, 4)));
			Set(arena, "restartBoss.duration", 0.5f);
			arena.bossBridge_ref = new GuidReference("teleport_bossBridge");
			Bridge(h, "teleport_bossBridge");
			arena.warpPoints_ref = new GuidReference("teleport_warpPoint");
			WorldHelpers.NewWarpPoint("WarpPoint", h, center + Vector3.forward * 20f, "teleport_warpPoint");
			arena.cameraHandler = Add<BossTeleportCameraHandler>("CameraHandler", h, center);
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
		/// Turns a pull rotater as a player would: walks to its tethered orb, picks it up and walks along the arc
		/// (and away from the tether's base, so it pulls) until the rotater is done.
		/// </summary>
		public static bool TurnPullRotater(World w, PullRotater rotater, Func<bool> done, int maxFrames)
		{
			Orb orb = rotater.pullPhysics.pullOrb;
			PuzzleHelpers.WalkTo(w, orb.transform.position, 1.2f);
			PuzzleHelpers.PickUp(w, orb);
			for (int i = 0; i < maxFrames && !done(); i++)
			{
				Vector3 radial = rotater.objectToTranslate.position - rotater.rotationCenter.position;
				Vector3 away = w.Player.transform.position - rotater.objectToTranslate.position;
				Vector3 dir = new Vector3(radial.z, 0, -radial.x).normalized * rotater.pullSign + new Vector3(away.x, 0, away.z).normalized * 0.4f;
				WorldHelpers.Arrows(new Vector2(Mathf.Abs(dir.x) > 0.38f ? Mathf.Sign(dir.x) : 0, Mathf.Abs(dir.z) > 0.38f ? Mathf.Sign(dir.z) : 0));
				EngineLoop.RunFrame();
			}
			WorldHelpers.Arrows(Vector2.zero);
			return done();
		}

		/// <summary>
		/// Plays the cloak fight from the thruster's pull container as a player would: walks up to it, picks its
		/// orb up and pulls away until the string snaps and the thruster lifts off, then hovers over the boss
		/// and drops the bomb (the action button) whenever the beam is on it. Runs until done.
		/// </summary>
		public static bool FlyThrusterOntoBoss(BossCloak boss, Player player, Func<bool> done, int maxFrames)
		{
			WaterThruster thruster = boss.waterThruster;
			Vector3 socket = thruster.pullPhysicsOrb.transform.position;
			WorldHelpers.Arrows(Vector2.up);
			EngineLoop.RunUntil(() => player.transform.position.z > socket.z - 1.5f, 300);
			WorldHelpers.Arrows(Vector2.zero);
			EngineLoop.Run(20);
			WorldHelpers.TapAction();
			WorldHelpers.Arrows(Vector2.down);
			EngineLoop.RunUntil(() => thruster.ThrusterState == WaterThruster.ThrusterStates.Hover, 120);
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
		public static bool DodgeAndTakeBomb(BossTeleportArenaHandler arena, Player player, Func<bool> done, int maxFrames)
		{
			Vector3 c = arena.transform.position;
			for (int i = 0; i < maxFrames && !done(); i++)
			{
				BossTeleportBombOrb bomb = arena.bombOrbPrefab;
				Vector3 pos;
				if (!arena.bossTeleport.ShieldActive && bomb.CurrentState == BossTeleportBombOrb.States.Idle)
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
		/// The space ending scene under its name: the SpaceEndingWrapper with the SpaceEnding timeline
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
		/// The transversium boss arena around <paramref name="center"/>: the boss with its animator rig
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
			boss.bombBeetle.bombRenderer.sharedMaterial = Mat();
			boss.bombBeetle.bombRenderer.sharedMaterial.name = "InsideBombCreature";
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
		/// The cloak boss arena around <paramref name="center"/> on its water: the boss with its seven
		/// state components, the arena handler with a pillar container per phase, the player's water thruster
		/// (its orb in a pull container at <paramref name="thrusterAt"/>), the activation trigger across the way in
		/// 5 units before the centre, and the camera logic. The boss starts at
		/// <paramref name="debugPhase"/> (its debug field).
		/// </summary>
		public static BossCloak CloakArena(Vector3 center, int debugPhase, Vector3 thrusterAt)
		{
			Transform h = Holder("CloakArena");
			CameraShakes();
			var bossGo = new GameObject("BossCloak");
			bossGo.transform.SetParent(h, false);
			bossGo.transform.position = new Vector3(center.x, BossCloak.ArenaWaterLevel, center.z + 10);
			var boss = bossGo.AddComponent<BossCloak>();
			boss.bossPhase = debugPhase;
			boss.states = new List<BossStateBase>
			{
				bossGo.AddComponent<BossStateCloakIdle>(),
				bossGo.AddComponent<BossStateCloakSurfaceChase>(),
				bossGo.AddComponent<BossStateCloakBombLaunching>(),
				bossGo.AddComponent<BossStateCloakTakeDamage>(),
				bossGo.AddComponent<BossStateCloakDie>(),
				bossGo.AddComponent<BossStateCloakGrabPlayer>(),
				bossGo.AddComponent<BossStateCloakWaiting>(),
			};
			boss.bossArea = new BossCloak.BossArea { anchor = Add<Transform>("BossAreaAnchor", h, new Vector3(center.x, -6, center.z)), size = 20 };
			boss.activateTrigger = Trigger<BossTrigger>("ActivateTrigger", h, center + Vector3.back * 5, new Vector3(20, 6, 2));
			boss.deactivateTrigger = Trigger<BossTrigger>("DeactivateTrigger", h, center + Vector3.back * 60, new Vector3(4, 4, 4));
			boss.bossBridgePoweredByOrbs_ref = new GuidReference("cloak_bossBridge");
			Bridge(h, "cloak_bossBridge");
			var arena = boss.cloakBossArenaHandler = Add<CloakBossArenaHandler>("ArenaHandler", h, center);
			arena.phaseObjects = Many<BossWallContainer>(4, "Pillars", arena.transform);
			for (int i = 0; i < 4; i++) arena.phaseObjects[i].connectedBossPhase = i - 1;
			arena.bossArenaTrigger = Trigger<BossTrigger>("BossArenaTrigger", h, center, new Vector3(40, 10, 40));
			var thruster = arena.waterThruster = Add<WaterThruster>("WaterThruster", h, thrusterAt);
			boss.waterThruster = thruster;
			thruster.bossCloak = thruster.cloakBoss = boss;
			thruster.arena = arena.transform;
			OrbContainer thrusterSocket = WorldHelpers.NewContainer("ThrusterOrbContainer", h, thrusterAt, "cloak_thrusterSocket");
			thruster.pullPhysicsOrb = thrusterSocket.gameObject.AddComponent<PullPhysicsOrb>();
			thruster.thisOrb = thruster.pullPhysicsOrb.pullOrb = WorldHelpers.NewOrb("ThrusterOrb", h, thrusterAt + Vector3.up, null, "cloak_thrusterSocket");
			thruster.thisOrb.CustomGFX = Add<Transform>("JetPackGfx", thruster.thisOrb.transform, thrusterAt).gameObject;
			var snap = thrusterSocket.gameObject.AddComponent<PullPhysicsOrbSnap>();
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
			var beamTrigger = Trigger<BossTrigger>("WaterBeamTrigger", bossGo.transform, bossGo.transform.position, new Vector3(8, 12, 8));
			foreach (string state in new[] { "BossStateCloakIdle", "BossStateCloakBombLaunching" })
			{
				Component c = bossGo.GetComponent("" + state);
				Set(c, "waterBeamEnd", thruster.beamAim.gameObject);
				Set(c, "waterBeamTrigger", beamTrigger);
				Set(c, "waterThruster", thruster);
			}
			// The fight's timings as the scene sets them (seconds, units per second).
			var chase = bossGo.GetComponent<BossStateCloakSurfaceChase>();
			foreach (var (path, value) in new (string, float)[] {
				("dashPrepareDuration", 1), ("dashSpeed", 12), ("dashMaxDistance", 15), ("dashMinDistance", 5), ("circleDashPrepareDuration", 1.5f),
				("circleDashRotateSpeed", 60), ("circleDashSpeed", 6), ("circleDashDuration", 3), ("getUpDuration", 1), ("dashBreak", 0.9f),
				("dashFeintLength", 2), ("dashFeintDuration", 0.5f), ("suckDuration", 2), ("underwaterDashDuration", 1.5f), ("underwaterDashLength", 30) })
				Set(chase, path, value);
			var bombing = bossGo.GetComponent<BossStateCloakBombLaunching>();
			bombing.grabTrigger = Add<SphereCollider>("GrabTrigger", bossGo.transform, bossGo.transform.position).gameObject.AddComponent<BossTrigger>();
			bombing.grabTrigger.GetComponent<SphereCollider>().isTrigger = true;
			boss.bossBombs = Many<CloakBossBombStandard>(6, "Bomb", h);
			var pattern = new BossStateCloakBombLaunching.BulletPattern { spread = 30, delay = 0.5f, bulletStates = new[] { true, true } };
			bombing.bulletPatternsPhase1 = new[] { pattern };
			bombing.bulletPatternsPhase2 = new[] { pattern };
			bombing.centerBombsNormal = Many<CloakBossBombCenter>(5, "CenterBomb", h);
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
			boss.cameraLogic = Add<BossCloakCameraLogic>("CameraLogic", h, center);
			boss.cameraLogic.blendBoxPivot = BlendBox("BossBlendBox", h, center);
			boss.cameraLogic.warpPoint_ref = new GuidReference("cloak_warpPoint");
			WarpPoint warpPoint = WorldHelpers.NewWarpPoint("WarpPoint", h, center + Vector3.forward * 30f, "cloak_warpPoint");
			Set(boss.GetComponent<BossStateCloakGrabPlayer>(), "warpPoint_ref", new GuidReference("cloak_warpPoint"));
			boss.cloakBossAnimInterface = Add<CloakBossAnimInterface>("AnimInterface", bossGo.transform, bossGo.transform.position);
			boss.bulletPrefabNormal = EngineLoop.NewPrefab("BulletNormal").AddComponent<CloakBossBullet>();
			boss.bulletPrefabCenter = EngineLoop.NewPrefab("BulletCenter").AddComponent<CloakBossBullet>();
			Wire(boss.bulletPrefabNormal, boss.bulletPrefabNormal.transform, 1);
			Wire(boss.bulletPrefabCenter, boss.bulletPrefabCenter.transform, 1);
			var parts = new List<Component> { boss, arena, thruster, thruster.pullPhysicsOrb, thruster.pullPhysicsOrb.GetComponent<PullPhysicsOrbSnap>(),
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
		/// The sun boss arena around <paramref name="center"/>: the arena handler with the fight's player
		/// movement and camera, the boss with its poses and body and eye bullet targets, a fighting stage (an unlocked
		/// bullet activator 12 in front of the boss) and the stage in which the boss is beaten, the arena's bridge and
		/// orb carrier, and the player's wing glow.
		/// </summary>
		static readonly SunBossAttackBase[] NoAttacks = new SunBossAttackBase[0];

		public static SunBossArenaHandler SunArena(Vector3 center, LoadGameStateSystem.GameStates saveState)
		{
			Transform h = Holder("SunArena");
			CameraShakes();
			if (!Globals.player.GetComponent<PlayerFx>())
				Globals.player.gameObject.AddComponent<PlayerFx>().wingGlow_systems = Many<ParticleSystem>(1, "WingGlow", Globals.player.transform);
			var stageHandler = Add<SunBossStageHandler>("Stages", h, center); // wakes (and finds its obstacles) before the arena hides them
			var arena = Add<SunBossArenaHandler>("SunBossArena", h, center);
			arena.saveCompleteState = saveState;
			arena.arenaHolder = Add<Transform>("ArenaHolder", h, center).gameObject;
			arena.playerStart = Add<Transform>("PlayerStart", h, center + Vector3.back * 20);
			arena.playerLockOn = Add<Transform>("PlayerLockOn", h, center);
			arena.playerRetry = Add<Transform>("PlayerRetry", h, center + Vector3.back * 30).gameObject;
			arena.retryTrigger = Trigger<CollisionEvents>("RetryTrigger", arena.playerRetry.transform, arena.playerRetry.transform.position, Vector3.one * 2);
			arena.player = Add<SunBossPlayerMovement>("PlayerMovement", h, center);
			arena.cameraHandler = Add<SunBossCamera>("Camera", h, center);
			var boss = arena.boss = Add<SunBoss>("SunBoss", h, center);
			boss.arenaHandler = arena;
			boss.player = arena.player;
			boss.bossTransform = boss.transform;
			boss.bossDownPos = Add<Transform>("BossDownPos", h, center); // where it fights, the shots' aim 3 above its centre
			boss.eye = Add<SunBossLook>("Eye", boss.transform, center).transform;
			arena.teleportButton = Add<SuperJumpButton>("TeleportButton", h, center + Vector3.back * 30);
			arena.teleportButton.camTransPivot = BlendBox("TeleportBlendBox", h, center + Vector3.back * 30);
			boss.vulnerableState.bodyCollider = Add<Gameplay.BulletAbilityBulletTarget>("Body", boss.transform, center);
			boss.vulnerableState.bodyCollider.shouldImpact = true;
			boss.vulnerableState.bodyCollider.gameObject.AddComponent<SphereCollider>().radius = 4;
			// the fight's curves, full stick input and no aim assist once settled, charge growth and hover pull
			arena.player.inputCurve = arena.player.dashState.aimAssistStickAdjust = Ramp();
			arena.player.shootState.chargeAlignCurve = arena.player.shootState.alignForceCurve = Ramp();
			boss.vulnerableState.eyeCollider = Add<Gameplay.BulletAbilityBulletTarget>("Eye", boss.transform, center);
			boss.vulnerableState.eyeLargeCollider = Add<Gameplay.BulletAbilityBulletTarget>("EyeLarge", boss.transform, center);
			arena.stageHandler = stageHandler;
			arena.stageHandler.stages = new[]
			{
				new SunBossStage { obstacleHolder = Add<Transform>("FightObstacles", h, center).gameObject, openingAttacks = NoAttacks, attacks = NoAttacks, attacksCustom = NoAttacks },
				new SunBossStage { isBossDefeated = true, obstacleHolder = Add<Transform>("DefeatedObstacles", h, center).gameObject, openingAttacks = NoAttacks, attacks = NoAttacks, attacksCustom = NoAttacks },
			};
			arena.bossBridge_ref = new GuidReference("sun_bossBridge");
			Bridge(h, "sun_bossBridge");
			var pad = Add<SunBossBulletActivator>("BulletActivator", arena.stageHandler.stages[0].obstacleHolder.transform, center + Vector3.back * 12);
			pad.startUnlocked = true;
			pad.trigger = Trigger<CollisionEvents>("PadTrigger", pad.transform, pad.transform.position, new Vector3(6, 4, 6));
			var parts = new List<Component> { arena, arena.player, arena.cameraHandler, boss, arena.stageHandler, pad,
				boss.vulnerableState.bodyCollider, boss.vulnerableState.eyeCollider, boss.vulnerableState.eyeLargeCollider,
				boss.eye.GetComponent<SunBossLook>(), arena.teleportButton, arena.teleportButton.camTransPivot,
				arena.teleportButton.camTransPivot.GetComponent<CameraBlendBox>() };
			Wire(h, parts, 2);
			return arena;
		}
	
		/// <summary>
		/// The three-orb mega lift around <paramref name="center"/>: the end-of-chapter machine on its
		/// platform with the stomp plate at the centre, three orb switches (north, east, west) with their
		/// end-chapter sockets and winged orb carriers, the lift animator whose controller runs Move, AtDoor,
		/// MoveThroughDoor, MoveUp and IdleAtTarget, the four shells, the pull rotater with its tethered orb,
		/// the dyson door and the camera blend box. Each switch has an orb in a socket beside it.
		/// </summary>
		public static EndOfChapterMachine MegaLift(Vector3 center, out Orb[] orbs, out OrbContainer[] orbSockets)
		{
			Transform h = Holder("MegaLift");
			CameraShakes();
			var machineGo = new GameObject("EndOfChapterMachine");
			machineGo.transform.SetParent(h, false);
			machineGo.transform.position = center;
			machineGo.AddComponent<Rigidbody>().isKinematic = true;
			var m = machineGo.AddComponent<EndOfChapterMachine>();
			m.pressurePlateInteractive = WorldHelpers.NewStompPlate("Plate", h, center);
			m.pressurePlateInteractive.startAsSealedOff = true;
			m.warpPoint = WorldHelpers.NewWarpPoint("WarpPoint", h, center + Vector3.up * 40, "megaLift_warpPoint");
			m.moveToTargetUp = Add<Transform>("TargetUp", h, center + Vector3.up * 40);
			m.movingGround = machineGo.AddComponent<MovingGround>();
			var animator = Add<Animator>("MegaLiftAnimator", h, center);
			animator.runtimeAnimatorController = new RuntimeAnimatorController();
			string[] steps = { "Move", "AtDoor", "MoveThroughDoor", "MoveUp", "IdleAtTarget" };
			for (int i = 0; i + 1 < steps.Length; i++)
				animator.runtimeAnimatorController.AddExitTransition("Base Layer.3OrbMegaLift@" + steps[i], "Base Layer.3OrbMegaLift@" + steps[i + 1]);
			Set(m, "megaLiftAnimator", animator);
			Transform platformParent = Add<Transform>("SwitchPlatformParent", h, center);
			Set(m, "switchPlatformParent", platformParent);
			Set(m, "switchPlatform", Add<Transform>("SwitchPlatform", platformParent, center));
			var shells = new Transform[4];
			for (int i = 0; i < 4; i++) shells[i] = Add<MeshRenderer>("Shell" + i, platformParent, center).transform;
			Set(m, "switchPlatformShells", shells);
			m.switchPlatformBlockingCollider = Add<CapsuleCollider>("BlockingCollider", h, center);
			m.switchPlatformBlockingCollider.radius = 1;
			m.insideShellWall = Add<BoxCollider>("InsideShellWall", h, center);
			m.pullRotaterParent = Add<Transform>("PullRotaterParent", h, center);
			m.pullRotater = Add<PullRotater>("PullRotater", m.pullRotaterParent, center + Vector3.right * 4);
			OrbContainer pullSocket = WorldHelpers.NewContainer("PullSocket", m.pullRotaterParent, center + Vector3.right * 4, "megaLift_pullSocket");
			m.pullRotater.pullPhysics = pullSocket.gameObject.AddComponent<PullPhysicsOrb>();
			m.pullRotater.pullPhysics.pullOrb = WorldHelpers.NewOrb("PullOrb", m.pullRotaterParent, center + Vector3.right * 4 + Vector3.up, null, "megaLift_pullSocket");
			m.pullRotater.rotationCenter = Add<Transform>("RotationCenter", m.pullRotaterParent, center);
			m.pullRotater.objectToTranslate = pullSocket.transform;
			m.bullet_3OrbMegaLiftDoor_ref = new GuidReference("megaLift_door");
			var door = Add<Bullet_3OrbMegaLiftDoor>("DysonDoor", h, center + Vector3.forward * 20);
			Guid(door.gameObject, "megaLift_door");
			Type lightGroup = typeof(Bullet_3OrbMegaLiftDoor).GetNestedType("LightGroup", BindingFlags.NonPublic);
			object lights = Activator.CreateInstance(lightGroup);
			lightGroup.GetField("renderers").SetValue(lights, new Renderer[] { Add<MeshRenderer>("DoorLight", door.transform, door.transform.position) });
			Array lightGroups = Array.CreateInstance(lightGroup, 1);
			lightGroups.SetValue(lights, 0);
			Set(door, "lightGroups", lightGroups);
			m.cameraBlendBox_ref = new GuidReference("megaLift_blendBox");
			Guid(BlendBox("MegaLiftBlendBox", h, center).gameObject, "megaLift_blendBox");
			orbs = new Orb[3];
			orbSockets = new OrbContainer[3];
			var wingedCam = Add<CustomCam_WingedCreatureAttachCameraLogic>("WingedCam", h, center);
			Guid(wingedCam.gameObject, "megaLift_wingedCam");
			var parts = new List<Component> { m, m.pullRotater, m.pullRotater.pullPhysics, door, wingedCam };
			string[] names = { "North", "East", "West" };
			Vector3[] dirs = { Vector3.forward, Vector3.right, Vector3.left };
			for (int i = 0; i < 3; i++)
			{
				Vector3 at = center + dirs[i] * 4;
				var orbSwitch = Add<Animator>("OrbSwitch" + names[i], platformParent, at).gameObject.AddComponent<OrbSwitchForLiftAnimation>();
				orbSwitch.orbContainer = WorldHelpers.NewContainer("SwitchContainer", orbSwitch.transform, at);
				var socket = Add<EndChapterSocket>("EndChapterSocket" + names[i], h, at + Vector3.up * 6);
				socket.orbContainerWithCover = Add<Animator>("CoveredSwitch", socket.transform, socket.transform.position).gameObject.AddComponent<OrbSwitchForLiftAnimation>();
				socket.orbContainerWithCover.orbContainer = WorldHelpers.NewContainer("CoveredContainer", socket.orbContainerWithCover.transform, socket.transform.position);
				socket.orbBotAttachPoint = Add<Transform>("AttachPoint", socket.transform, socket.transform.position);
				var carrier = Add<OrbBotWingedCreature>("WingedCarrier" + names[i], h, at + Vector3.up * 10);
				Guid(carrier.gameObject, "megaLift_carrier" + names[i]);
				carrier.invisibleOrbContainer = WorldHelpers.NewContainer("InvisibleContainer", carrier.transform, carrier.transform.position);
				carrier.customCam_Winged_ref = new GuidReference("megaLift_wingedCam");
				orbSockets[i] = WorldHelpers.NewContainer("OrbSocket" + names[i], h, at + dirs[i] * 4, "megaLift_orbSocket" + names[i]);
				orbs[i] = WorldHelpers.NewOrb("Orb" + names[i], h, at + dirs[i] * 4 + Vector3.up, null, "megaLift_orbSocket" + names[i]);
				Guid(orbs[i].gameObject, "megaLift_orb" + names[i]);
				var orbSocket = new EndOfChapterMachine.OrbSocket
				{
					orbRef = new GuidReference("megaLift_orb" + names[i]), orbRobotCarrierRef = new GuidReference("megaLift_carrier" + names[i]),
					orbSwitch = orbSwitch, endChapterSocket = socket,
				};
				if (i == 0) m.orbSocketNorth = orbSocket; else if (i == 1) m.orbSocketEast = orbSocket; else m.orbSocketWest = orbSocket;
				parts.AddRange(new Component[] { orbSwitch, socket, socket.orbContainerWithCover, carrier });
			}
			Wire(h, parts, 2);
			m.pullRotater.orbSwitchToUnlock = null; // the machine locks and unlocks this rotater itself
			m.pullRotater.angleRange = 90;
			m.pullRotater.pullSpeedScale = 3;
			m.pullRotater.pullSpeedScaleWhenPositiveDOT = 3;
			m.pullRotater.autocompleteFraction = 0.5f;
			m.pullRotater.autocompleteFractionUpper = 1f;
			return m;
		}
	
		/// <summary>
		/// The bullet boss level around <paramref name="center"/>: the level handler (its start state the
		/// tutorial arena, from which the boss is woken) with its arena trigger and four arena sections of dash fields,
		/// the chasing boss with its animation rig, four legs and its pools of waves, the dash orb in a socket at
		/// <paramref name="dashOrbAt"/> and the launcher; the boss starts with <paramref name="feet"/> legs (the
		/// level's debug field).
		/// </summary>
		public static BossBulletLevelHandler BulletArena(Vector3 center, int feet, Vector3 dashOrbAt)
		{
			Transform h = Holder("BulletArena");
			CameraShakes();
			// The boss comes first in the scene, so its Start (four legs) runs before the level's sets the debug count.
			var boss = Add<BossBulletStateChase>("ChaseBoss", h, center + Vector3.forward * 8);
			var level = Add<BossBulletLevelHandler>("LevelHandler", h, center);
			boss.levelHandler = level;
			level.chaseBoss = boss;
			level.debug_startWithFeet = feet;
			level.debug_startState = BossBulletLevelHandler.StartState.Tutorial;
			level.legPhaseDelayForSticky = new[] { 1, 1, 1, 1 }; // a field destroyed after the first brings the next sticky one
			level.middleZoneRadius = 30; // the worms outside it grab the player
			level.arenaCenterTransform = Add<Transform>("ArenaCenter", h, center);
			level.arenaSections = new List<BossBulletArenaSection>(Many<BossBulletArenaSection>(4, "ArenaSection", level.transform));
			var fields = new List<BossBulletDashOrbField>();
			foreach (BossBulletArenaSection section in level.arenaSections)
				for (int x = -1; x <= 1; x++)
					for (int z = -1; z <= 1; z++)
						section.fields.Add(DashField(section.transform, center + new Vector3(x * 7, 0, z * 7), x < 0 && z < 0));
			fields.AddRange(level.arenaSections.SelectMany(s => s.fields));
			Set(level, "arenaLaunch.arenaTrigger", Trigger<CollisionEvents>("ArenaTrigger", h, center + Vector3.back * 6, new Vector3(10, 4, 2)));
			// The rig follows the boss from the arena (LateUpdate), its body carrying the leg ring and the animated legs.
			var anim = boss.animInterface = Add<BulletBossAnim>("BossAnim", h, boss.transform.position);
			anim._bodyParent = Add<Transform>("Body", anim.transform);
			Set(anim, "_bodyAnimTransform", anim._bodyParent);
			Transform ring = Add<Transform>("Legs", anim.transform);
			Set(anim, "_legsParent", ring);
			var legs = Many<BulletBossLeg>(4, "Leg", ring);
			Set(anim, "_legs", new List<BulletBossLeg>(legs));
			anim.bodySetups = new BulletBossAnim.BodySetup[4];
			for (int i = 0; i < 4; i++) anim.bodySetups[i] = new BulletBossAnim.BodySetup { drillArmorsToLose = new int[0], stepLerpCurve = Ramp() };
			foreach (BulletBossLeg leg in legs) Leg(leg, anim.transform);
			anim.animatedLegJoints = LegChain("AnimatedLeg", Add<Transform>("AnimatedLegRoot", anim._bodyParent), true);
			anim.animatedLastLegJoints = LegChain("AnimatedLastLeg", Add<Transform>("AnimatedLastLegRoot", anim._bodyParent), true);
			// The sticky targets hang from the one put on the field: the heel above it, the knee above and back.
			anim._stickyIKTargets = new[] { Add<Transform>("StickyIKTarget0", anim.transform), null, null };
			anim._stickyIKTargets[1] = Add<Transform>("StickyIKTarget1", anim._stickyIKTargets[0], boss.transform.position + new Vector3(0, 2, -0.5f));
			anim._stickyIKTargets[2] = Add<Transform>("StickyIKTarget2", anim._stickyIKTargets[0], boss.transform.position + new Vector3(0, 5, -3.5f));
			boss.blastWaves = new List<BossBulletBlastWave>(Many<BossBulletBlastWave>(4, "BlastWave", h));
			boss.stickyWaves = new List<BossBulletStickyWave>(Many<BossBulletStickyWave>(4, "StickyWave", h));
			boss.wormMesh = Add<WormMesh>("WormMesh", h, center);
			boss.wormMesh.cheap = true;
			boss.wormMesh.arenaCenter = level.arenaCenterTransform;
			// The worms outside the arena sit in patches around it (none of them reaches into this fight).
			level.outOfArenaWorms = Add<BossBulletOutOfArenaWorms>("OutOfArenaWorms", h, center);
			level.outOfArenaWorms.wormPatches = Many<BossBulletWormPatch>(5, "WormPatch", level.outOfArenaWorms.transform);
			for (int i = 0; i < 5; i++)
				level.outOfArenaWorms.wormPatches[i].transform.position = center + Quaternion.Euler(0, i * 72, 0) * Vector3.forward * 35;
			Chase(boss);
			OrbContainer socket = WorldHelpers.NewContainer("DashOrbSocket", h, dashOrbAt, "bullet_dashOrbSocket");
			Orb dashOrbOrb = WorldHelpers.NewOrb("DashOrb", h, dashOrbAt + Vector3.up, null, "bullet_dashOrbSocket");
			level.dashOrb = boss.bossBulletDashOrb = dashOrbOrb.gameObject.AddComponent<BossBulletDashOrb>();
			level.dashOrb.levelHandler = level;
			level.dashOrb.initialOrbContainer = socket;
			BossBulletDashOrb.Dash dash = level.dashOrb.dash;
			dash.dashSpeed = 25;
			dash.dashDuration = 1;
			dash.dashEndDuration = 0.3f;
			dash.dashChargeDuration = 0.4f;
			dash.dashHeight = 2;
			dash.dashStartCurve = dash.dashSpeedCurve = WorldHelpers.One();
			dash.dashEndCurve = AnimationCurve.Linear(0, 1, 0.3f, 0);
			level.warpPoint = WorldHelpers.NewWarpPoint("WarpPoint", h, center + Vector3.forward * 30f, "bullet_warpPoint");
			level.bossBridge = Bridge(h, "bullet_bossBridge");
			level.cameraHandler = Add<BossBulletCameraHandler>("CameraHandler", h, center);
			level.cameraHandler.warpPoint_ref = new GuidReference("bullet_warpPoint");
			level.cameraHandler.blendBoxPivot = BlendBox("BossBlendBox", h, center);
			var parts = new List<Component> { level, boss, anim, level.dashOrb, level.warpPoint, level.cameraHandler, level.cameraHandler.blendBoxPivot,
				level.cameraHandler.blendBoxPivot.GetComponent<CameraBlendBox>(), boss.wormMesh, level.outOfArenaWorms };
			parts.AddRange(legs);
			parts.AddRange(level.arenaSections);
			parts.AddRange(fields);
			parts.AddRange(boss.blastWaves);
			parts.AddRange(boss.stickyWaves);
			level.arenaLauncher = Add<BossBulletArenaLauncher>("Launcher", h, center + Vector3.back * 10);
			level.arenaLauncher.arenaShooterTempGunReference = new GuidReference("bullet_launcherGun");
			// The dash orb waits in the launcher's socket; the launch lands the player south-west of the fields.
			level.arenaLauncher.orbContainer = socket;
			level.arenaLauncher.launchPath = Add<SmoothPath>("LaunchPath", h, dashOrbAt);
			level.arenaLauncher.playerPosDummy = Add<Transform>("LaunchLanding", h, center + new Vector3(-7, 0, -14));
			Guid(Add<Animator>("LauncherGun", h, center + Vector3.back * 12).gameObject, "bullet_launcherGun");
			Guid(level.arenaLauncher.gameObject, "bullet_launcher");
			var pod = Add<Bullet_AmberPod>("AmberPod", h, center + Vector3.back * 14);
			pod.bossBulletArenaLauncher_ref = new GuidReference("bullet_launcher");
			pod.gunTargetTransform_ref = new GuidReference("bullet_launcherGun");
			parts.Add(level.arenaLauncher);
			parts.Add(pod);
			Wire(h, parts, 2, typeof(BulletBossDynamicLegZoomCameraHelper));
			Set(anim, "_bodySquishJointPositions", new Vector3[Get<Transform[]>(anim, "_bodySquishJoints").Length]);
			// A wave's particles are a short burst, so the wave is free again once they are gone.
			foreach (ParticleSystem burst in boss.blastWaves.Select(b => b.particles).Concat(boss.stickyWaves.Select(b => b.particles)))
			{
				ParticleSystem.MainModule main = burst.main;
				main.loop = false;
				main.duration = 0.3f;
				main.startLifetime = 0.3f;
			}
			WarpPointReveals(h, level.warpPoint);
			return level;
		}

		/// <summary>The legs still on the bullet boss.</summary>
		public static List<BulletBossLeg> BulletLegs(BossBulletLevelHandler level) => Get<List<BulletBossLeg>>(level.chaseBoss.animInterface, "_legs");

		/// <summary>The name of the state the bullet boss is in.</summary>
		public static string BulletBossState(BossBulletLevelHandler level) => Get<object>(level.chaseBoss, "_currentMiniState").GetType().Name;

		/// <summary>
		/// The player's way into the arena: through the arena trigger, then picks the dash orb up from the launcher's
		/// socket, which charges the launcher and shoots the player in; runs until the launch is over.
		/// </summary>
		public static void LaunchIntoBulletArena(World w, BossBulletLevelHandler level)
		{
			PuzzleHelpers.WalkTo(w, level.arenaCenterTransform.position + Vector3.back * 6);
			PuzzleHelpers.WalkTo(w, level.dashOrb.initialOrbContainer.transform.position + Vector3.back * 1.5f);
			PuzzleHelpers.PickUp(w, level.dashOrb.GetComponent<Orb>());
			Assert.True(EngineLoop.RunUntil(() => level.arenaLauncher.GetState() == BossBulletArenaLauncher.State.Finished, 900), "the launcher did not land the player");
		}

		/// <summary>
		/// Lets the boss drive a leg into the sticky field: waits where the launch landed (off the fields) until the
		/// level's sticky field is sticky, steps into it and runs until the leg attacking it is stuck there and vulnerable.
		/// </summary>
		public static BulletBossLeg LureStickyAttack(World w, BossBulletLevelHandler level, out BossBulletDashOrbField sticky)
		{
			Assert.True(EngineLoop.RunUntil(() => level.CurrentStickyField != null && level.CurrentStickyField.isSticky, 1200), "no field became sticky");
			sticky = level.CurrentStickyField;
			PuzzleHelpers.WalkTo(w, sticky.transform.position + Vector3.back * 3);
			Assert.True(EngineLoop.RunUntil(() => BulletLegs(level).Any(l => l.isVulnerable), 600), "no leg got stuck in the sticky field");
			return BulletLegs(level).Single(l => l.isVulnerable);
		}

		/// <summary>
		/// Dashes the player at <paramref name="target"/> with the keyboard: walks to a point of a dash field in line
		/// with it along x or z, then holds the action key and that arrow until done or the dash is spent.
		/// </summary>
		public static bool DashAt(World w, BossBulletLevelHandler level, Vector3 target, Func<bool> done)
		{
			var starts = new List<Vector3>();
			foreach (BossBulletDashOrbField field in level.arenaSections[level.CurrentArenaIndex].fields.Where(f => !f.IsDestroyed))
			{
				Vector3 f = field.transform.position;
				if (Mathf.Abs(target.z - f.z) < 2.5f) starts.Add(new Vector3(f.x, 0, target.z));
				if (Mathf.Abs(target.x - f.x) < 2.5f) starts.Add(new Vector3(target.x, 0, f.z));
			}
			Vector3 start = starts.Where(p => Flat(target - p).magnitude > 4).OrderBy(p => Mathf.Round(Flat(target - p).magnitude)).First();
			PuzzleHelpers.WalkTo(w, start, 0.3f);
			Assert.True(EngineLoop.RunUntil(() => level.dashOrb.IsDashDashReady, 60), "the dash orb is not ready in the field");
			Vector3 way = Flat(target - start).normalized;
			bool dashed = false;
			for (int i = 0; i < 180 && !done(); i++)
			{
				WorldHelpers.Action(true);
				WorldHelpers.Arrows(new Vector2(Mathf.Round(way.x), Mathf.Round(way.z)));
				EngineLoop.RunFrame();
				dashed |= level.dashOrb.IsDashing;
				if (dashed && (!level.dashOrb.IsDashing || Vector3.Dot(Flat(target - w.Player.transform.position), way) < -3)) break;
			}
			WorldHelpers.Action(false);
			WorldHelpers.Arrows(Vector2.zero);
			EngineLoop.Run(1);
			return done();
		}

		/// <summary>
		/// Plays the one-legged boss until done: keeps in a dash field, dashes out of one the boss jumps at (where its
		/// slam is headed) into a field away from it (the one the level is about to make sticky when it has picked one)
		/// and steps into the sticky field once it is, for the boss to jump at.
		/// </summary>
		public static bool DodgeStiltSlams(World w, BossBulletLevelHandler level, Func<bool> done, int maxFrames)
		{
			BossBulletDashOrb orb = level.dashOrb;
			BossBulletDashOrbField dashTo = null;
			for (int i = 0; i < maxFrames && !done(); i++)
			{
				List<BossBulletDashOrbField> fields = level.arenaSections[level.CurrentArenaIndex].fields;
				BossBulletDashOrbField sticky = level.CurrentStickyField, jumpedAt = null;
				Vector3 p = Flat(w.Player.transform.position), to = p;
				bool jumping = BulletBossState(level) == "StiltSlam" && Get<object>(level.chaseBoss, "stiltSlam._currentSlamState").ToString() == "Jump";
				if (jumping) jumpedAt = Get<BossBulletDashOrbField>(level.chaseBoss, "stiltSlam._targetField");
				bool threatened = jumping && Flat(Get<Vector3>(level.chaseBoss, "stiltSlam._targetPosition") - p).magnitude < 6;
				if (dashTo == null && threatened && orb.IsDashDashReady && !(sticky != null && sticky.isSticky && jumpedAt == sticky))
				{
					// Out of the way: a field away from the boss, the one it is about to make sticky if it is.
					Vector3 boss = Flat(level.chaseBoss.transform.position - p).normalized;
					dashTo = fields.Where(f => !f.IsDestroyed && f != jumpedAt && Flat(f.transform.position - p).magnitude > 5)
						.OrderBy(f => Vector3.Dot(Flat(f.transform.position - p).normalized, boss) > 0.5f ? 1 : 0).ThenBy(f => f == sticky ? 0 : 1)
						.ThenBy(f => Flat(f.transform.position - p).magnitude).First();
				}
				if (dashTo != null)
				{
					to = dashTo.transform.position;
					bool over = orb.IsDashing ? Flat(to - p).magnitude < 3.5f : !orb.IsChargingDash && !orb.IsDashDashReady;
					WorldHelpers.Action(!over);
					if (over && !orb.IsDashing) dashTo = null;
				}
				else if (sticky != null && sticky.isSticky) to = sticky.transform.position;
				else if (!orb.IsInDashFieldTrigger)
					to = fields.Where(f => !f.IsDestroyed && f != sticky && f != jumpedAt).OrderBy(f => Flat(f.transform.position - p).magnitude).First().transform.position;
				Vector3 d = Flat(to - p);
				WorldHelpers.Arrows(d.magnitude < 1.5f ? Vector2.zero
					: new Vector2(Mathf.Abs(d.x) > d.magnitude * 0.38f ? Mathf.Sign(d.x) : 0, Mathf.Abs(d.z) > d.magnitude * 0.38f ? Mathf.Sign(d.z) : 0));
				EngineLoop.RunFrame();
			}
			WorldHelpers.Action(false);
			WorldHelpers.Arrows(Vector2.zero);
			return done();
		}

		static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

		/// <summary>
		/// The boss's timings and speeds as its scene sets them: chase speeds and distances, the leg attack's wind-up and
		/// how long a foot stays stuck in a sticky field, the stilt's jumps and slams and the lost foot's retreat.
		/// </summary>
		static void Chase(BossBulletStateChase boss)
		{
			Set(boss, "chaseState.chaseMaxSpeed", 8f);
			Set(boss, "chaseState.chaseMinSpeed", 3f);
			Set(boss, "chaseState.avoidFieldSpeed", 6f);
			Set(boss, "chaseState.minDistance", 10f);
			Set(boss, "chaseState.maxDistance", 30f);
			Set(boss, "destroyField.anticipationDuration", 0.5f);
			Set(boss, "destroyField.footCaughtDuration", 8f);
			Set(boss, "looseFoot.moveAwaySpeed", 4f);
			Set(boss, "looseFoot.moveAwaySpeedCurve", Ramp());
			Set(boss, "stiltChase._jumpMoveCurve", Ramp());
			Set(boss, "stiltChase._jumpBodyRotCurve", Ramp());
			Set(boss, "stiltChase._jumpLegRotCurve", Ramp());
			Set(boss, "stiltSlam.slamDuration", 1f);
			Set(boss, "stiltSlam.slamStunDuration", 1f);
			Set(boss, "stiltSlam.bodyMoveCurve", Ramp());
			Set(boss, "stiltSlam._jumpBodyRotCurve", Ramp());
			Set(boss, "stiltSlam._jumpLegRotCurve", Ramp());
		}

		/// <summary>
		/// A dash field in an arena section: its trigger sphere on a child of the field's kinematic body (the field
		/// moves and scales), its worm-hole cutter (the field's size), floor circuits and its stamps (each with the
		/// glow under it that the worm holes light too).
		/// </summary>
		static BossBulletDashOrbField DashField(Transform section, Vector3 at, bool canBecomeSticky)
		{
			var field = Add<BossBulletDashOrbField>("DashField", section, at);
			field.canBecomeSticky = canBecomeSticky;
			field.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			field.triggerEvents = Add<CollisionEvents>("Trigger", field.transform);
			field.sphereCollider = field.triggerEvents.gameObject.AddComponent<SphereCollider>();
			field.sphereCollider.isTrigger = true;
			field.wormHoleCutterTransform = Add<Transform>("WormHoleCutter", field.transform);
			field.floorCircuitsParent = Add<Transform>("FloorCircuits", field.transform);
			field.bigCircuit = Stamp("BigCircuit", field.transform);
			field.circuitRenderers = new[] { Stamp("Circuit", field.transform) };
			return field;
		}

		/// <summary>A field's circuit stamp with the glow under it.</summary>
		static MeshRenderer Stamp(string name, Transform field)
		{
			var stamp = Add<MeshRenderer>(name, field);
			stamp.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			Add<MeshRenderer>("Glow", stamp.transform).sharedMaterial = stamp.sharedMaterial = Mat();
			return stamp;
		}

		/// <summary>
		/// A leg as the rig holds it: a chain of four joints and the foot tip (each joint's -x along its bone, as
		/// the leg's hinge rotations take it) reaching from the hip out to the ground, the trigger capsule on the
		/// lowest bone, the IK targets and poles, the pivot it steps around and the ground point.
		/// </summary>
		static void Leg(BulletBossLeg leg, Transform rig)
		{
			leg.jointList = LegChain("Joint", leg.transform, false);
			Transform heel = leg.ikEndJoint = leg.jointList[3];
			leg.lastJointTransform = heel.GetChild(0);
			leg.legCollider = heel.gameObject.AddComponent<CapsuleCollider>();
			leg.legCollider.isTrigger = true;
			leg.legCollider.direction = 0;
			leg.legCollider.center = new Vector3(-1f, 0, 0);
			leg.legCollider.height = 3.5f;
			leg.collisionEvents = new[] { heel.gameObject.AddComponent<CollisionEvents>() };
			leg.defaultPosTransform = Add<Transform>("DefaultPos", leg.transform, leg.jointList[0].position);
			leg.defaultPosTransform.rotation = leg.jointList[0].rotation;
			leg.ikTarget = Add<Transform>("IKTarget", leg.transform);
			leg.ikPoleVector = Add<Transform>("IKPole", leg.transform);
			leg.ikStickyPoleVector = Add<Transform>("IKStickyPole", leg.transform, leg.transform.TransformPoint(new Vector3(0, 16, 5)));
			leg.pivotParent = Add<Transform>("PivotParent", rig);
			leg.ikPivotTransform = Add<Transform>("IKPivot", leg.transform, leg.lastJointTransform.position - leg.lastJointTransform.position.y * Vector3.up);
			leg.groundTransform = Add<Transform>("Ground", leg.transform, leg.ikPivotTransform.position);
			leg.stepYCurve = AnimationCurve.Constant(0, 1, 0);
		}

		/// <summary>
		/// Four joints and the foot tip under <paramref name="parent"/>: a leg sprawling out from the hip to the ground,
		/// or (<paramref name="stilt"/>, the animated leg's pose) the same bones folded under the raised body.
		/// </summary>
		static Transform[] LegChain(string name, Transform parent, bool stilt)
		{
			Vector3[] bones = { new Vector3(0, 2, 4), new Vector3(0, -1, 5), new Vector3(0, -3, 3), new Vector3(0, -2, 0.5f) };
			Vector3[] folded = { new Vector3(0, -0.6f, 0.8f), new Vector3(0, -0.9f, -0.44f), Vector3.down, new Vector3(0, -1, 0.2f) };
			if (stilt)
				for (int i = 0; i < bones.Length; i++) bones[i] = folded[i].normalized * bones[i].magnitude;
			Vector3 at = parent.TransformPoint(stilt ? new Vector3(0, -bones.Sum(b => b.y), 0) : new Vector3(0, 4, 1));
			var joints = new Transform[5];
			for (int i = 0; i < joints.Length; i++)
			{
				joints[i] = new GameObject(name + i).transform;
				joints[i].SetParent(i == 0 ? parent : joints[i - 1], false);
				joints[i].position = at;
				joints[i].rotation = Quaternion.FromToRotation(Vector3.left, parent.TransformDirection(bones[Math.Min(i, bones.Length - 1)]));
				if (i < bones.Length) at += parent.TransformDirection(bones[i]);
			}
			return joints.Take(4).ToArray();
		}
	}
}
