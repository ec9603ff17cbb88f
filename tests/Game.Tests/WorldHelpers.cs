using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor.Achievements;
using Welbelor.Save;
using Welbelor.Settings;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The gameplay world the main scene holds: Globals with its managers, a hub Universe,
	/// ground carrying a UniverseReference to it, the Player standing on that ground, the camera and the WarpManager
	/// (the start's, example/Scenes.cs), plus the SaveSystem the boot scene leaves behind. Used by the player, orb, warp, ability and puzzle tests.
	/// </summary>
	public sealed class World
	{
		public Transform Root;          // scene root (with a UniverseReference to the hub) that the hub's objects hang under
		public Globals Globals;
		public SaveSystem Save;
		public Universe Universe;       // the hub universe the player starts in
		public Orb HubOrb;              // the hub's own orb, in a socket at WorldHelpers.HubOrbAt
		public BoxCollider Ground;      // top at y = 0, 60 x 60 around the origin
		public Player Player;
		public Rigidbody Body;
		public CameraScript Camera;
		public WarpManager Warp;
	}

	public static class WorldHelpers
	{
		public const string HubGuid = "universe_hub";
		public const string HubOrbGuid = "orb_hub";
		public static readonly Vector3 HubOrbAt = new Vector3(25f, 0f, 25f);
		public const string BootSceneName = "WorldBoot";
		public static readonly int GroundMask = LayerMask.GetMask("Default", "Mover");

		/// <summary>
		/// Boots as the game does (boot scene: SaveSystem, BuildInfo, StartupSequence, which initialises the platform,
		/// loads the saves and reloads into the main scene) into the world built as the main scene (objects get Awake
		/// after the builder, in order); `extra` adds scene objects before they wake. Runs until the SceneActivator has
		/// woken the sleepers and the player has started on its ground, then one more second. The player stands at
		/// `playerAt` (default the origin).
		/// </summary>
		public static World BuildWorld(Action<World> extra = null, Vector3? playerAt = null)
		{
			var w = new World();
			SceneManager.RegisterSceneBuilder(BootSceneName, s =>
			{
				var go = new GameObject("Boot");
				var info = go.AddComponent<BuildInfo>();
				info.version = UiHelpers.Version;
				w.Save = go.AddComponent<SaveSystem>();
				w.Save.buildInfoPrefab = info;
				go.AddComponent<StartupSequence>().saveSystem = w.Save;
			});
			SceneManager.RegisterSceneBuilder(SceneLoaderUtils.MainSceneName, s =>
			{
				w.Globals = NewGlobals();
				w.Root = new GameObject("WorldRoot").transform;
				w.Root.gameObject.AddComponent<UniverseReference>().universeRef = new GuidReference(HubGuid);
				w.Universe = NewUniverse("HubUniverse", HubGuid, w.Root, true, OrbAbility.OrbAbilityTypes.None);
				w.Ground = Ground("Ground", w.Root, Vector3.zero, new Vector3(60f, 1f, 60f), HubGuid);
				// The hub's own orb lies in the hub, in a socket in a far corner (every universe has its orb).
				NewContainer("HubOrbSocket", w.Root, HubOrbAt, "hub_orb_socket");
				w.HubOrb = NewOrb("HubOrb", w.Root, HubOrbAt + Vector3.up, HubGuid, "hub_orb_socket");
				Scenes.Guid(w.HubOrb.gameObject, HubOrbGuid);
				w.Universe.orbRef = new GuidReference(HubOrbGuid);
				w.Camera = Scenes.BuildCamera();
				w.Player = Scenes.BuildPlayer(playerAt ?? Vector3.zero);
				w.Body = w.Player.GetComponent<Rigidbody>();
				w.Warp = Scenes.BuildWarpManager();
				extra?.Invoke(w);
			});
			SceneManager.LoadScene(BootSceneName);
			Assert.True(EngineLoop.RunUntil(() => w.Player != null && SceneActivator.IsWakeUpDone && w.Player.enabled
				&& Globals.warpManager.GetCurrentUniverse() != null && w.Save.IsReady, 2000), "the world did not wake up");
			EngineLoop.Run(60); // one second of play, so start-up timers (the player's first stomp event at 0.5 s) are past
			return w;
		}

		/// <summary>A SaveSystem alone (as the boot scene leaves it), its data loaded; BuildWorld boots its own.</summary>
		public static SaveSystem BootSave()
		{
			var go = new GameObject("SaveSystem");
			var info = go.AddComponent<BuildInfo>();
			info.version = UiHelpers.Version;
			var save = go.AddComponent<SaveSystem>();
			save.buildInfoPrefab = info;
			save.LoadAllData();
			Assert.True(EngineLoop.RunUntil(() => save.IsReady, 2000), "save system never got ready");
			return save;
		}

		static Globals NewGlobals()
		{
			var go = new GameObject("Globals");
			go.SetActive(false);
			var g = go.AddComponent<Globals>();
			g.buildInfo = go.AddComponent<BuildInfo>();
			g.buildInfo.version = UiHelpers.Version;
			g.sceneActivator = go.AddComponent<SceneActivator>();
			g.dynamicLoadingSystem = go.AddComponent<DynamicLoadingSystem>();
			g.cheatSystem = go.AddComponent<CheatSystem>();
			g.cheatSystem.debugTextMaterial = new Material(Shader.Find("Debug/Text"));
			g.settingsManager = go.AddComponent<SettingsManager>();
			g.achievementsManager = go.AddComponent<AchievementsManager>();
			g.sunLight = Child<Light>("Sun", go.transform);
			g.lightRim = Child<Light>("Rim", go.transform);
			g.lightWarm = Child<Light>("Warm", go.transform);
			g.dummyUniverse = NewUniverse("DummyUniverse", "universe_dummy", go.transform, false, OrbAbility.OrbAbilityTypes.None);
			go.AddComponent<CullingManager>();
			go.AddComponent<KeyTargetManager>();
			go.AddComponent<RumbleManager>();
			go.SetActive(true);
			return g;
		}

		/// <summary>A universe with its three lights, registered under `guid` (the start's universe).</summary>
		public static Universe NewUniverse(string name, string guid, Transform parent, bool hub, OrbAbility.OrbAbilityTypes type) =>
			Scenes.BuildUniverse(name, guid, parent, type, hub);

		/// <summary>A solid ground box whose top face is centred at `top`, belonging to the universe with `universeGuid`.</summary>
		public static BoxCollider Ground(string name, Transform parent, Vector3 top, Vector3 size, string universeGuid)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.position = top + Vector3.down * (size.y * 0.5f);
			var box = go.AddComponent<BoxCollider>();
			box.size = size;
			go.AddComponent<UniverseReference>().universeRef = new GuidReference(universeGuid);
			return box;
		}

		/// <summary>An orb container (e.g. a plain socket) registered under `guid` (the start's).</summary>
		public static OrbContainer NewContainer(string name, Transform parent, Vector3 at, string guid = null, bool pickUpOnRelease = true) =>
			Scenes.BuildOrbContainer(name, parent, at, guid, pickUpOnRelease);

		/// <summary>An orb of the start's (its inner universe and the container it starts in).</summary>
		public static Orb NewOrb(string name, Transform parent, Vector3 at, string innerUniverseGuid, string containerGuid,
			OrbAbility.OrbAbilityTypes ability = OrbAbility.OrbAbilityTypes.None, Orb.GfxStyles style = Orb.GfxStyles.Transversium) =>
			Scenes.BuildOrb(name, parent, at, innerUniverseGuid, containerGuid, ability, style);

		/// <summary>
		/// A stompable pressure plate: the plate trigger (2 x 1 x 2) and the larger switch-off trigger with their
		/// CollisionEvents, animator, veins, back plate, bulb and particles.
		/// </summary>
		public static PressurePlateInteractive NewStompPlate(string name, Transform parent, Vector3 at)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			go.transform.position = at;
			var plate = go.AddComponent<PressurePlateInteractive>();
			plate.animator = go.AddComponent<Animator>();
			plate.plateObject = TriggerBox("Plate", go.transform, new Vector3(0f, 0.5f, 0f), new Vector3(2f, 1f, 2f)).transform;
			plate.switchOffTrigger = TriggerBox("SwitchOff", go.transform, new Vector3(0f, 0.5f, 0f), new Vector3(3f, 2f, 3f));
			plate.veins = Renderer<MeshRenderer>("Veins", go.transform).transform;
			plate.backPlate = Renderer<MeshRenderer>("BackPlate", go.transform);
			plate.lightBulps = new Renderer[] { Renderer<MeshRenderer>("Bulb", go.transform) };
			plate.turnOnParticles = Child<ParticleSystem>("TurnOnParticles", go.transform);
			go.SetActive(true);
			return plate;
		}

		/// <summary>A trigger box with CollisionEvents, at a local position.</summary>
		public static CollisionEvents TriggerBox(string name, Transform parent, Vector3 localPos, Vector3 size)
		{
			Transform t = Node(name, parent, localPos);
			var box = t.gameObject.AddComponent<BoxCollider>();
			box.size = size;
			box.isTrigger = true;
			return t.gameObject.AddComponent<CollisionEvents>();
		}

		/// <summary>A renderer with a material of its own.</summary>
		public static T Renderer<T>(string name, Transform parent) where T : Renderer
		{
			var r = Child<T>(name, parent);
			r.sharedMaterial = new Material(Shader.Find("Standard"));
			return r;
		}

		/// <summary>
		/// A universe held in an orb, as its own scene part: the Universe (guid `guid`), a root with a
		/// UniverseReference to it at `at` with 40 x 40 ground, and its start warp point (guid `guid`+"_warppoint")
		/// in the middle. Its orb is the one with guid `orbGuid`.
		/// </summary>
		public static Universe NewOrbUniverse(string name, string guid, string orbGuid, Vector3 at, OrbAbility.OrbAbilityTypes type,
			out Transform root, out WarpPoint warpPoint)
		{
			Universe u = NewUniverse(name, guid, null, false, type);
			u.orbRef = new GuidReference(orbGuid);
			u.startWarpPointRef = new GuidReference(guid + "_warppoint");
			root = new GameObject(name + "Root").transform;
			root.position = at;
			root.gameObject.AddComponent<UniverseReference>().universeRef = new GuidReference(guid);
			Ground(name + "Ground", root, at, new Vector3(40f, 1f, 40f), guid);
			warpPoint = NewWarpPoint(name + "WarpPoint", root, at, guid + "_warppoint");
			return u;
		}

		/// <summary>
		/// A warp point: its player trigger (CollisionEvents), animators, spot light and the five material groups.
		/// </summary>
		public static WarpPoint NewWarpPoint(string name, Transform parent, Vector3 at, string guid)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			go.transform.position = at;
			Scenes.Guid(go, guid);
			var wp = go.AddComponent<WarpPoint>();
			wp.trigger = TriggerBox("Trigger", go.transform, new Vector3(0f, 0.5f, 0f), new Vector3(2f, 1f, 2f));
			wp.warpPointAnimator = go.AddComponent<Animator>();
			wp.spikeAnimator = Child<Animator>("Spikes", go.transform);
			wp.spotLight = Child<Light>("SpotLight", go.transform);
			wp.membrane = MaterialGroup("Membrane");
			wp.insideFloor = MaterialGroup("InsideFloor");
			wp.spikes = MaterialGroup("Spikes");
			wp.glowPlate = MaterialGroup("GlowPlate");
			wp.bolts = MaterialGroup("Bolts");
			go.SetActive(true);
			return wp;
		}

		static WarpPoint.MaterialGroup MaterialGroup(string name)
		{
			return new WarpPoint.MaterialGroup
			{
				renderers = new Renderer[0],
				off = new Material(Shader.Find(name + "/Off")),
				on = new Material(Shader.Find(name + "/On")),
				onHigh = new Material(Shader.Find(name + "/OnHigh")),
				pulse = new Material(Shader.Find(name + "/Pulse")),
			};
		}

		/// <summary>
		/// A warp pedestal: OrbContainer + WarpPedestal (guid `guid`), its step-on trigger, animator, look-at,
		/// camera target and WarpOutSettings with the camera blend box active after a warp.
		/// </summary>
		public static WarpPedestal NewPedestal(string name, Transform parent, Vector3 at, string guid)
		{
			OrbContainer c = NewContainer(name, parent, at, guid);
			GameObject go = c.gameObject;
			go.SetActive(false);
			var trigger = go.AddComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.center = new Vector3(0f, 0.5f, 0f);
			trigger.size = new Vector3(5f, 2f, 5f);
			var p = go.AddComponent<WarpPedestal>();
			p.animator = go.AddComponent<Animator>();
			p.lookAt = go.AddComponent<LookAt>();
			p.lookAt._transformToLookAt = c.orbAttachPos;
			p.customCameraTarget = Node("CameraTarget", go.transform, Vector3.zero);
			p.warpOutSettings = AddWarpOutSettings(go);
			go.SetActive(true);
			return p;
		}

		/// <summary>The arrival settings of an orb holder that the player can warp out to, with its camera blend box.</summary>
		public static WarpOutSettings AddWarpOutSettings(GameObject holder)
		{
			var s = holder.AddComponent<WarpOutSettings>();
			s.customCameraBlendBoxActiveAfterWarp = Child<CameraBlendBox>("AfterWarpBlendBox", holder.transform);
			s.customCameraBlendBoxActiveAfterWarp.defaultBlend = true;
			return s;
		}

		/// <summary>
		/// A universe bridge gate with one orb switch (cover, centre part, lights, animator) per slot, its scalers,
		/// the bridge renderer object and the UniverseBridgeAnim with its six animators and frame colliders.
		/// Slot i's container is registered as `name`+"_slot"+i.
		/// </summary>
		public static UniverseBridgeGate NewBridgeGate(string name, Transform parent, Vector3 at, params Vector3[] slots)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			go.transform.position = at;
			var gate = go.AddComponent<UniverseBridgeGate>();
			gate.scaler1 = Node("Scaler1", go.transform, Vector3.left * 3f);
			gate.scaler2 = Node("Scaler2", go.transform, Vector3.right * 3f);
			gate.moveCurve = Ramp();
			gate.universeBridgeRendererGameobject = Node("BridgeRenderer", go.transform, Vector3.zero).gameObject;
			gate.orbSwitchesForLift = new OrbSwitchForLiftAnimation[slots.Length];
			for (int i = 0; i < slots.Length; i++)
			{
				Transform sw = Node("OrbSwitch" + i, go.transform, Vector3.zero);
				sw.position = slots[i];
				sw.gameObject.AddComponent<Animator>();
				var s = sw.gameObject.AddComponent<OrbSwitchForLiftAnimation>();
				s.centerPartToTranslate = Node("CenterPart", sw, Vector3.zero);
				s.capsuleCoverTransform = Node("Cover", sw, Vector3.up);
				s.orbContainer = NewContainer("Slot", s.centerPartToTranslate, slots[i], name + "_slot" + i);
				Set(s, "lightA", Renderer<MeshRenderer>("LightA", sw));
				Set(s, "lightB", Renderer<MeshRenderer>("LightB", sw));
				gate.orbSwitchesForLift[i] = s;
			}
			var anim = Child<UniverseBridgeAnim>("BridgeAnim", go.transform);
			foreach (string a in new[] { "_mainAnimator", "_shellLeftAnimator", "_shellRightAnimator", "_blackLineLeftAnimator", "_blackLineRightAnimator", "_explosionAnimator" })
				Set(anim, a, Child<Animator>(a, anim.transform));
			anim.frameColliderLeft = Child<BoxCollider>("FrameLeft", anim.transform).transform;
			anim.frameColliderRight = Child<BoxCollider>("FrameRight", anim.transform).transform;
			anim.bridgeRenderer = gate.universeBridgeRendererGameobject.AddComponent<BridgeRenderer>();
			gate.universeBridgeAnim = anim;
			go.SetActive(true);
			return gate;
		}

		/// <summary>
		/// The bridge crossing: plane A (a BridgeRenderer pointing at plane B, guid `planeBGuid`) at `planeA` under
		/// this universe's root, with the UniverseBridgeTrigger leading to the universe `targetUniverseGuid`.
		/// </summary>
		public static UniverseBridgeTrigger NewBridgeTrigger(string name, Transform parent, Vector3 planeA, string planeBGuid, string targetUniverseGuid)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			go.transform.position = planeA;
			var plane = go.AddComponent<BridgeRenderer>();
			plane.target = new GuidReference(planeBGuid);
			var t = go.AddComponent<UniverseBridgeTrigger>();
			t.thisPlane = plane;
			t.targetUniverseRef = new GuidReference(targetUniverseGuid);
			go.SetActive(true);
			return t;
		}

		/// <summary>
		/// The ability-unlock building around a pedestal: UnlockAbility_Generic with its claw and building animators,
		/// pedestal graphics, camera pivot (a CameraBlendBox with CameraBlendBoxTranslateFromPivot), ability light,
		/// particles and the claw's orb attach point; `orbGuid` is the orb to unlock.
		/// </summary>
		public static UnlockAbility_Generic NewUnlockBuilding(string name, WarpPedestal pedestal, string orbGuid, Welbelor.Achievements.AchievementType achievement)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			go.transform.SetParent(pedestal.transform.parent, false);
			go.transform.position = pedestal.transform.position;
			var u = go.AddComponent<UnlockAbility_Generic>();
			u.warpPedestal = pedestal;
			u.orbGlobalRef = new GuidReference(orbGuid);
			u.pedestalOrbContainer = pedestal.GetComponent<OrbContainer>();
			u.warpPointGfx = Child<WarpPedestalGfx>("PedestalGfx", go.transform);
			u.warpPointGfx.warpPedestal = pedestal;
			u.warpPointGfx.orbContainer = u.pedestalOrbContainer;
			for (int i = 0; i < 4; i++)
				u.warpPointGfx.plates.Add(Renderer<MeshRenderer>("Plate" + i, u.warpPointGfx.transform));
			for (int i = 0; i < 3; i++)
				u.warpPointGfx.rings.Add(Renderer<MeshRenderer>("Ring" + i, u.warpPointGfx.transform));
			u.warpPointGfx.orbFluidMaterial = new Material(Shader.Find("Orb/Fluid"));
			u.clawAnimator = Child<Animator>("Claw", go.transform);
			u.buildingAnimator = Child<Animator>("Building", go.transform);
			u.newOrbAttachTransformAtClaw = Node("ClawAttach", u.clawAnimator.transform, Vector3.up * 2f);
			u.cameraCustomTarget = Node("CameraTarget", go.transform, Vector3.zero);
			u.fadeOutAbilityLightTransformXAxis = Node("FadeOutAxis", go.transform, Vector3.zero);
			u.abilityPointLight = Child<Light>("AbilityLight", go.transform);
			u.vfx_chargeParticles = Child<ParticleSystem>("ChargeParticles", go.transform);
			u.vfx_shockwaveParticles = Child<ParticleSystem>("ShockwaveParticles", go.transform);
			u.ringsOffMaterial = new Material(Shader.Find("Pedestal/RingsOff"));
			u.platesOffMaterial = new Material(Shader.Find("Pedestal/PlatesOff"));
			var box = Child<CameraBlendBox>("CameraPivot", go.transform);
			box.defaultBlend = true;
			u.camTransPivot = box.gameObject.AddComponent<CameraBlendBoxTranslateFromPivot>();
			u.achievementType = achievement;
			go.SetActive(true);
			return u;
		}

		// ---- small builders ----

		public static Transform Node(string name, Transform parent, Vector3 localPos)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.localPosition = localPos;
			return go.transform;
		}

		public static T Child<T>(string name, Transform parent) where T : Component
		{
			return Node(name, parent, Vector3.zero).gameObject.AddComponent<T>();
		}

		/// <summary>Sets a serialized (possibly private) field, as the scene file would.</summary>
		public static void Set(object target, string field, object value) => Scenes.Set(target, field, value);

		public static AnimationCurve Ramp(float seconds = 1f) => Scenes.Ramp(seconds);
		public static AnimationCurve One() => Scenes.One();

		// ---- input ----

		/// <summary>Holds the arrow keys for a direction (x: left/right, y: down/up); zero releases them.</summary>
		public static void Arrows(Vector2 dir)
		{
			Input.SetKey(KeyCode.RightArrow, dir.x > 0f);
			Input.SetKey(KeyCode.LeftArrow, dir.x < 0f);
			Input.SetKey(KeyCode.UpArrow, dir.y > 0f);
			Input.SetKey(KeyCode.DownArrow, dir.y < 0f);
		}

		/// <summary>Presses (true) or releases the action button (Space).</summary>
		public static void Action(bool down) => Input.SetKey(KeyCode.Space, down);

		/// <summary>Taps the action button: down for `frames` frames, then up for one.</summary>
		public static void TapAction(int frames = 2)
		{
			Action(true);
			EngineLoop.Run(frames);
			Action(false);
			EngineLoop.Run(1);
		}
	}
}
