using System;
using UnityEngine;
using Xunit;
using static Game.Tests.WorldHelpers;

namespace Game.Tests
{
	// Puzzle and ability scene parts for the ability and puzzle tests (AbilityTests, PuzzleTests), built as the scenes hold
	// them (the project's components with their references set), on top of WorldHelpers' world, orbs and
	// containers; and the player's moves they are driven by.
	public static class PuzzleHelpers
	{
		// An object carrying T at a world position.
		public static T At<T>(string name, Transform parent, Vector3 at) where T : Component
		{
			Transform t = Node(name, parent, Vector3.zero);
			t.position = at;
			return t.GetComponent<T>() ?? t.gameObject.AddComponent<T>();
		}

		// A box collider of the given size at a world position (a trigger or solid).
		public static BoxCollider Box(string name, Transform parent, Vector3 at, Vector3 size, bool trigger = false)
		{
			var box = At<BoxCollider>(name, parent, at);
			box.size = size;
			box.isTrigger = trigger;
			return box;
		}

		public static Material Mat(string name) => new Material(Shader.Find(name));
		static MeshRenderer R(string name, Transform parent) => Renderer<MeshRenderer>(name, parent);
		static ParticleSystem PS(string name, Transform parent) => Child<ParticleSystem>(name, parent);

		// ---- the player's moves ----

		// A plain orb lying in a socket just in front of the player's start.
		public static Orb OrbAtHand(World w)
		{
			NewContainer("Socket", w.Root, new Vector3(0f, 0f, 1.5f), "socket");
			return NewOrb("Orb", w.Root, new Vector3(0f, 1f, 1.5f), null, "socket");
		}

		// Walks the player with the arrow keys until it is within `within` of `target` (on the ground plane), then stops.
		public static void WalkTo(World w, Vector3 target, float within = 0.5f, int maxFrames = 600) => WalkTo(w, () => target, within, maxFrames);

		// The same towards a moving target.
		public static void WalkTo(World w, Func<Vector3> target, float within = 0.5f, int maxFrames = 600)
		{
			bool arrived = EngineLoop.RunUntil(() =>
			{
				Vector3 d = target() - w.Player.transform.position;
				d.y = 0f;
				if (d.magnitude < within)
					return true;
				Arrows(new Vector2(Mathf.Abs(d.x) > within * 0.5f ? Mathf.Sign(d.x) : 0f, Mathf.Abs(d.z) > within * 0.5f ? Mathf.Sign(d.z) : 0f));
				return false;
			}, maxFrames);
			Arrows(Vector2.zero);
			EngineLoop.Run(20);
			Assert.True(arrived, "the player did not reach " + target());
		}

		// The player picks up the orb lying in a container within reach (a tap), and carries it.
		public static void PickUp(World w, Orb orb)
		{
			TapAction();
			Assert.True(EngineLoop.RunUntil(() => w.Player.IsOrbFullyCarried() && w.Player.GetCarriedOrb() == orb, 120), "the orb was not picked up");
		}

		// The player walks to the container and puts the carried orb into it (a tap); runs until it is in place.
		public static void PutDown(World w, OrbContainer container)
		{
			Orb orb = w.Player.GetCarriedOrb();
			WalkTo(w, container.transform.position, 1.2f);
			TapAction();
			Assert.True(EngineLoop.RunUntil(() => container.GetOrb() == orb && container.OrbFullyInPlace(), 120), "the orb was not put into " + container.name);
		}

		// ---- lifts, plates, doors ----

		// A pressure plate: the plate trigger and its larger switch-off trigger, animator, bulb and glow.
		public static PressurePlate Plate(Transform parent, Vector3 at)
		{
			var plate = At<PressurePlate>("PressurePlate", parent, at);
			plate.plateObject = TriggerBox("Plate", plate.transform, new Vector3(0f, 0.5f, 0f), new Vector3(2f, 1f, 2f)).transform;
			plate.switchOffTrigger = TriggerBox("SwitchOff", plate.transform, new Vector3(0f, 0.5f, 0f), new Vector3(3f, 2f, 3f));
			plate.anim = plate.gameObject.AddComponent<Animator>();
			plate.lightOn = Mat("Plate/LightOn");
			plate.lightOff = Mat("Plate/LightOff");
			plate.lightBulb = R("Bulb", plate.transform).gameObject;
			plate.glowSprite = R("Glow", plate.transform).gameObject;
			plate.lockedGlowMaterial = Mat("Plate/LockedGlow");
			return plate;
		}

		// A lift station at a position, turned by `yaw`: lift point, door collider and dock animation.
		public static LiftStation Station(string name, Transform parent, Vector3 at, float yaw)
		{
			var st = At<LiftStation>(name, parent, at);
			st.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
			st.liftPoint = Node("LiftPoint", st.transform, Vector3.zero);
			st.liftDoor = Box("Door", st.transform, at, Vector3.one);
			var dock = Child<LiftDockAnimBehavior>("Dock", st.transform);
			dock.gameObject.AddComponent<Animator>();
			dock.lightMesh = R("DockLight", dock.transform);
			dock.lightOn = Mat("Dock/On");
			dock.lightOff = Mat("Dock/Off");
			st.anim = dock;
			return st;
		}

		// A straight lift from station a to station b (facing each other along x): the 2-unit block with a kinematic
		// Rigidbody and MovingGround, its boarding, extend and side colliders, and the path block.
		public static Lift Lift(Transform parent, Vector3 a, Vector3 b)
		{
			var lift = At<Lift>("Lift", parent, (a + b) * 0.5f);
			Transform t = lift.transform;
			lift.target1 = Station("Station1", t, a, 0f);
			lift.target2 = Station("Station2", t, b, 180f);
			lift.pathBlock = Box("PathBlock", t, t.position + Vector3.down, Vector3.one).transform; // the rail under the block
			lift.liftBlock = Box("LiftBlock", t, a, new Vector3(1f, 0.5f, 1f)).transform;
			lift.liftBlock.localScale = new Vector3(2f, 1f, 2f);
			lift.liftBlock.gameObject.layer = LayerMask.NameToLayer("Mover");
			lift.liftBlock.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			lift.movingGround = lift.liftBlock.gameObject.AddComponent<MovingGround>();
			// Boarding triggers at the block's two ends; the extend walls (stretched along their local y, turned to
			// lie along x) close the gap to the station being left.
			lift.onLiftColl1 = Box("OnLift1", lift.liftBlock, a + Vector3.left, Vector3.one, true);
			lift.onLiftColl2 = Box("OnLift2", lift.liftBlock, a + Vector3.right, Vector3.one, true);
			lift.extendColl1 = Box("Extend1", lift.liftBlock, a, Vector3.one, true);
			lift.extendColl2 = Box("Extend2", lift.liftBlock, a, Vector3.one, true);
			lift.extendColl1.transform.rotation = lift.extendColl2.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
			lift.sideWall1 = Box("Side1", lift.liftBlock, a, Vector3.one).gameObject;
			lift.sideWall2 = Box("Side2", lift.liftBlock, a, Vector3.one).gameObject;
			return lift;
		}

		// An orb switch: a container (registered under `guid`) with the switch's ring renderers.
		public static OrbSwitch Switch(string name, Transform parent, Vector3 at, string guid = null)
		{
			OrbContainer c = NewContainer(name, parent, at, guid);
			var sw = c.gameObject.AddComponent<OrbSwitch>();
			sw.lightRingRendererBase = R("RingBase", c.transform);
			sw.lightRingRenderer = R("Ring", c.transform);
			return sw;
		}

		// A sliding door with two solid 1.5-unit leaves meeting at `at`.
		public static Door Door(Transform parent, Vector3 at)
		{
			var door = At<Door>("Door", parent, at);
			door.doorL = Box("DoorL", door.transform, at + Vector3.left * 0.75f, new Vector3(1.5f, 3f, 0.5f)).transform;
			door.doorR = Box("DoorR", door.transform, at + Vector3.right * 0.75f, new Vector3(1.5f, 3f, 0.5f)).transform;
			return door;
		}

		// ---- pipes ----

		// A pipe system from an entrance container at `a`: a straight entrance to the first spline point, a spline
		// (SmoothPath) through the points and a 2-unit ending into an exit container.
		public static PipeSystem Pipes(Transform parent, Vector3 a, params Vector3[] splinePoints)
		{
			var sys = At<PipeSystem>("PipeSystem", parent, a);
			Transform t = sys.transform;
			var entrance = At<PipeEntrance>("Entrance", t, a);
			entrance.attachPoint1 = Node("A1", entrance.transform, Vector3.zero);
			entrance.attachPoint2 = Node("A2", entrance.transform, splinePoints[0] - a);
			entrance.orbContainer = NewContainer("EntranceContainer", parent, a);
			entrance.closerAnimator = entrance.gameObject.AddComponent<Animator>();
			var path = At<SmoothPath>("Spline", t, splinePoints[0]);
			foreach (Vector3 p in splinePoints)
				path.transforms.Add(Node("P", path.transform, p - splinePoints[0]));
			var spline = path.gameObject.AddComponent<PipeSpline>();
			spline.attachPoint1 = path.transforms[0];
			spline.attachPoint2 = path.transforms[path.transforms.Count - 1];
			Vector3 last = splinePoints[splinePoints.Length - 1];
			var ending = At<PipeEnding>("Ending", t, last);
			ending.attachPoint1 = Node("E1", ending.transform, Vector3.zero);
			ending.attachPoint2 = Node("E2", ending.transform, Vector3.right * 2f);
			ending.orbContainer = NewContainer("ExitContainer", parent, last + Vector3.right * 2f);
			return sys;
		}
	
		// ---- bullet switches and the switch password ----

		// A bullet switch: its bullet target (a trigger sphere that takes hits), shells, animators, aura and cage
		// particles and destroy lines.
		public static Gameplay.BulletSwitch BulletSwitch(string name, Transform parent, Vector3 at)
		{
			var sw = At<Gameplay.BulletSwitch>(name, parent, at);
			GameObject go = sw.gameObject;
			go.AddComponent<SphereCollider>().radius = 0.75f;
			go.AddComponent<Gameplay.BulletAbilityBulletTarget>().shouldImpact = true;
			sw.auraParticles = PS("Aura", go.transform);
			sw.cageDestroyAuraParticles = PS("CageAura", go.transform);
			sw.shellActiveRenderer = R("ShellActive", go.transform);
			sw.shellInactiveRenderer = R("ShellInactive", go.transform);
			sw.mainAnimator = go.AddComponent<Animator>();
			sw.coreAnimator = Child<Animator>("Core", go.transform);
			sw.auraActiveMaterial = Mat("Aura/Active");
			sw.auraInactiveMaterial = Mat("Aura/Inactive");
			sw.shellDestroyLinesParent = Node("DestroyLines", go.transform, Vector3.zero).gameObject;
			return sw;
		}

		// The switch-ring password puzzle around `at`: `count` bullet switches on a ring that rises out of the water
		// when the player arrives with an orb, the moon device, the bridge and its door, the tower.
		public static Gameplay.SwitchPassword SwitchPassword(World w, Vector3 at, int count)
		{
			var pw = At<Gameplay.SwitchPassword>("SwitchPassword", w.Root, at);
			Transform t = pw.transform;
			pw.switchesHolder = Node("Switches", t, Vector3.zero);
			pw.switchesUp = Node("SwitchesUp", t, Vector3.zero);
			pw.switchesDown = Node("SwitchesDown", t, Vector3.down * 3f);
			pw.allSwitches = new Gameplay.BulletSwitch[count];
			pw.waterSplahes = new ParticleSystem[count];
			pw.audSwitchSounds = new AudioSourceController[count];
			for (int i = 0; i < count; i++)
			{
				Vector3 p = at + Quaternion.Euler(0f, i * 360f / count, 0f) * Vector3.forward * 4f + Vector3.up;
				pw.allSwitches[i] = BulletSwitch("Switch" + i, pw.switchesHolder, p);
				pw.waterSplahes[i] = PS("Splash" + i, t);
				pw.audSwitchSounds[i] = Child<AudioSourceController>("SwitchSound" + i, t);
			}
			pw.switchOverlays = new Renderer[] { R("Overlay", t) };
			pw.moonPylonTops = new Renderer[] { R("PylonTop", t) };
			pw.camPivot = BossHelpers.BlendBox("CamPivot", t, at);
			pw.secretMoonLift = Child<Animator>("MoonLift", t);
			pw.bridge = Child<Animator>("BridgeAnim", t);
			pw.extendingBridge = Child<ExtendingBridge>("Bridge", t);
			pw.extendingBridge.bridgeAnimator = pw.bridge;
			pw.extendingBridge.endWallCollider = Box("BridgeEndWall", pw.extendingBridge.transform, at, Vector3.one).transform;
			pw.extendingBridge.bridgeEndPiece = Node("BridgeEnd", pw.extendingBridge.transform, Vector3.zero);
			pw.extendingBridge.extendCurve = Ramp();
			pw.moonChargeDevice = UiHelpers.NewMoonDevice(w, at + Vector3.back * 8f, LoadGameStateSystem.GameSecrets.Moon_Bullet3, Welbelor.Achievements.AchievementType.None);
			pw.bridgeDoor = Box("BridgeDoor", t, at + Vector3.back * 6f, new Vector3(3f, 3f, 0.5f));
			pw.workerTowerPivot = Node("WorkerTower", t, Vector3.zero);
			pw.swithShellSolidMaterial = Mat("Shell/Solid");
			pw.swithShellTranslucentMaterial = Mat("Shell/Translucent");
			pw.triggerArrive = TriggerBox("Arrive", t, Vector3.zero, new Vector3(12f, 2f, 12f));
			pw.switchesUpCurve = pw.switchesDownCurve = Ramp();
			pw.resetCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)); // down and back up
			pw.firstRotateCurve = pw.secondRotateCurve = pw.thirdRotateCurve = pw.fourthRotateCurve = AnimationCurve.Linear(0f, 0f, 1f, 90f);
			pw.firstRotateDuration = pw.secondRotateDuration = pw.thirdRotateDuration = pw.fourthRotateDuration = 0.5f;
			pw.switchesDownDuration = pw.platformUpDuration = pw.resetDuration = 1f;
			pw.resetVisualsTime = 0.5f;
			return pw;
		}
	
		// ---- keys, hives, key switches and key doors ----

		// Renderer at a world position with a material of its own.
		public static MeshRenderer RendererAt(string name, Transform parent, Vector3 at)
		{
			MeshRenderer r = R(name, parent);
			r.transform.position = at;
			return r;
		}

		// A key hive at `at` holding its key, opened by one flag pole (a player trigger at `poleAt`) whose antenna
		// graphics are instantiated from a prefab; the key flies to the key switch with guid `switchGuid`. Needs a
		// Cheat in the scene (KeyWorld adds it).
		public static Key KeyHive(Transform parent, Vector3 at, Vector3 poleAt, string switchGuid, out KeyHiveFlagPole pole)
		{
			// The key comes first in the scene: it starts (and hides itself) before the hive hides it and later lets it out.
			var key = At<Key>("Key", parent, at + Vector3.up);
			Transform k = key.transform;
			var hive = At<KeyHive>("KeyHive", parent, at);
			Transform h = hive.transform;
			hive.atHivePoint = Node("AtHive", h, Vector3.up);
			hive.atHiveRotater = Node("AtHiveRotater", h, Vector3.up);
			hive.exitPoint = Node("Exit", h, Vector3.up * 2f);
			hive.topPart = Node("Top", h, Vector3.up * 2f);
			hive.bottomPart = Node("Bottom", h, Vector3.zero);
			hive.bottomPartRenderer = R("BottomGfx", hive.bottomPart);
			hive.rod = Node("Rod", h, Vector3.up);
			hive.keyHiveCollider = Box("HiveCollider", h, at + Vector3.up, new Vector3(2f, 2f, 2f));
			hive.topPartAnimationCurve = Ramp();

			pole = FlagPole(parent, poleAt);
			hive.flagPoles.Add(pole);

			key.keyHive = hive;
			key.targetKeySwitchRef = new GuidReference(switchGuid);
			key.animator = Child<Animator>("Model", k);
			key.legQuads = new[] { R("Leg", k).transform };
			key.legQuads_targetPos = new[] { Node("LegTarget", k, Vector3.down * 0.3f) };
			key.bodyRenderer = R("Body", key.animator.transform);
			key.armsRenderer.Add(R("Arms", key.animator.transform));
			key.antenaScaler1 = Node("Antenna1", k, Vector3.up * 0.3f);
			key.antenaScaler2 = Node("Antenna2", k, Vector3.up * 0.3f);
			key.flyIntoSlotCurve = Ramp();
			key.captureSound = Child<UniverseEvent>("CaptureSound", k);
			key.pointer = R("Pointer", k).transform;
			key.alertPointer1 = R("Alert1", k);
			key.alertPointer2 = R("Alert2", k);
			key.notAtSwitchMaterial = Mat("Key/NotAtSwitch");
			key.pointerScaleFar = new Vector3(0.1f, 0.1f, 3f);
			key.pointerScaleNear = new Vector3(0.1f, 0.1f, 1f);
			return key;
		}

		// A flag pole (a player trigger) at `at` whose antenna graphics are instantiated from a prefab.
		static KeyHiveFlagPole FlagPole(Transform parent, Vector3 at)
		{
			GameObject gfxPrefab = EngineLoop.NewPrefab("FlagPoleGfx");
			var gfx = gfxPrefab.AddComponent<KeyFlagPoleGfx>();
			gfx.anim = gfxPrefab.AddComponent<Animator>();
			gfx.circleRenderer = R("Circle", gfxPrefab.transform);
			gfx.circleDotRenderer = R("Dot", gfxPrefab.transform);
			gfx.circleDotRenderer_copy = R("DotCopy", gfxPrefab.transform).transform;
			var pole = At<KeyHiveFlagPole>("FlagPole", parent, at);
			pole.gameObject.AddComponent<MeshRenderer>();
			pole.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			pole.poleRenderer = R("PoleGfx", pole.transform);
			pole.prefabs.Add(gfxPrefab);
			return pole;
		}

		// A key hive with an amber at `at`, opened by `poleCount` flag poles in a row behind it, in list order
		// (requiredOrder 0, 1, ...); once open, the amber (its graphics, wobble, doodads, fake key, lights and
		// sounds) flies to the key spawn pad at `padAt`, where the player charges it. Its charge rings start
		// black. The key stays hidden inside, handed to the hive as its Awake does.
		public static KeyHiveWithAmber AmberHive(Transform parent, Vector3 at, Vector3 padAt, int poleCount)
		{
			Transform h = Node("AmberHive", parent, Vector3.zero);
			h.gameObject.SetActive(false);
			h.position = at;
			var hive = h.gameObject.AddComponent<KeyHiveWithAmber>();
			hive.anim = h.gameObject.AddComponent<Animator>();
			hive.flyCurve = Ramp();
			hive.chargeRingsChargeCurve = Ramp();
			hive.chargeRings.Add(R("ChargeRing", h));
			hive.chargeRings[0].sharedMaterial.color = Color.black;
			for (int i = 0; i < poleCount; i++)
			{
				hive.flagPoles.Add(FlagPole(parent, at + new Vector3(3f * i - 1.5f * (poleCount - 1), 0f, 4f)));
				hive.requiredOrder.Add(i);
			}

			Transform a = Node("Amber", parent, Vector3.zero);
			a.gameObject.SetActive(false);
			a.position = at + Vector3.up * 2f;
			var amber = a.gameObject.AddComponent<KeyAmber>();
			amber.pointLight = Child<Light>("PointLight", a);
			amber.volumeLightTransform = R("VolumeLight", a).transform;
			amber.amberRenderer = R("AmberGfx", a);
			amber.fakeKeyInAmber = R("FakeKey", a).gameObject;
			amber.gfx = Child<KeyAmberGfx>("Gfx", a);
			amber.gfx.myRenderer = amber.gfx.gameObject.AddComponent<MeshRenderer>();
			amber.gfx.myRenderer.sharedMaterial = Mat("Amber/Gfx");
			amber.gfx.chargeColorsCurve = Ramp();
			amber.amberWobble = Child<AmberWobble>("Wobble", a);
			amber.amberWobble.gameObject.AddComponent<SkinnedMeshRenderer>().sharedMaterial = Mat("Amber/Wobble");
			amber.amberWobble.spherifyCurve = amber.amberWobble.amplitudeCurve = amber.amberWobble.frequencyCurve = Ramp();
			amber.amberWobble.audAmberWobble = Child<AudioSourceController>("WobbleAudio", a);
			amber.doodadScript = Child<AmberDoodads>("Doodads", a);
			amber.doodadScript.ambers = new Renderer[0];
			amber.chargeScaleCurve = amber.lightexpandCurve = Ramp();
			amber.soundCharge = Child<AudioSourceController>("ChargeAudio", a);
			amber.soundShatter = Child<AudioSourceController>("ShatterAudio", a);
			hive.amber = amber;

			Transform p = Node("KeySpawnPoint", parent, Vector3.zero);
			p.gameObject.SetActive(false);
			p.position = padAt;
			var pad = p.gameObject.AddComponent<KeySpawnPoint>();
			pad.chargeRings.Add(R("PadRing", p));
			pad.cellsRenderer = R("Cells", p);
			pad.chargeRingsChargeCurve = pad.chargeAnimCurve = Ramp();
			pad.trigger = pad.triggerExit = TriggerBox("PadTrigger", p, Vector3.zero, new Vector3(3f, 2f, 3f));
			pad.audioCharge = Child<AudioSourceController>("PadAudio", p);
			hive.keySpawnPoint = pad;

			var key = Node("Key", parent, Vector3.zero).gameObject;
			key.SetActive(false);
			var k = key.AddComponent<Key>();
			k.keyHiveWithAmber = hive;
			a.gameObject.SetActive(true);
			p.gameObject.SetActive(true);
			h.gameObject.SetActive(true);
			hive.AddKeyToHive(k);
			return hive;
		}

		// A key switch at `at` (guid `guid`) whose receiver lights a tile path to a key door trigger at `doorAt`; the
		// key door behind it saves `saveState` when it opens.
		public static KeyDoorBehavior KeyDoor(Transform parent, Vector3 at, string guid, Vector3 doorAt, LoadGameStateSystem.GameStates saveState,
			out KeySwitch keySwitch)
		{
			keySwitch = At<KeySwitch>("KeySwitch", parent, at);
			Scenes.Guid(keySwitch.gameObject, guid);
			Transform s = keySwitch.transform;
			keySwitch.keyHole = Node("KeyHole", s, Vector3.up);
			keySwitch.keyHoleEntrance = Node("KeyHoleEntrance", s, new Vector3(0f, 1f, -1f));
			var gfx = Child<KeyReceiverBehaviorGFX>("ReceiverGfx", s);
			Child<Animator>("Model", gfx.transform);
			gfx.amberRodsRenderer = R("Rods", gfx.transform);
			gfx.eyeRenderers = new[] { R("Eye", gfx.transform) };
			gfx.volumeLightRenderer = R("VolumeLight", gfx.transform);
			keySwitch.keySwitchGfx = gfx;

			var trigger = Box("KeyDoorTrigger", parent, doorAt + Vector3.back * 2f, new Vector3(3f, 2f, 2f), true).gameObject.AddComponent<KeyDoorTrigger>();
			var path = At<KeyPathToDoor>("PathToDoor", parent, at);
			path.keyReceiverPos = keySwitch.keyHole;
			path.keyDoorTrigger = trigger;
			for (int i = 1; i <= 3; i++)
				RendererAt("Tile" + i, path.transform, Vector3.Lerp(at, doorAt, i / 4f));
			gfx.pathToDoor = path;
			trigger.pathToDoor = path;

			var door = At<KeyDoorBehavior>("KeyDoor", parent, doorAt);
			door.doorAnimator = door.gameObject.AddComponent<Animator>();
			door.specifiedDoorMaterial = Mat("KeyDoor");
			RendererAt("DoorGfx", door.transform, doorAt);
			door.collidersToRemoveAtTime = new Collider[] { Box("DoorCollider", door.transform, doorAt, new Vector3(4f, 3f, 0.5f)) };
			door.saveGame = true;
			door.saveGameState = saveState;
			trigger.keyDoor = door;
			return door;
		}
	
		// ---- orb thieves ----

		// An orb thief hovering at `at` (6 up): the grabber with its container, animated orb parent, light and a grab
		// trigger reaching down to the ground, on a drop AI that carries a stolen orb to the left container, or the
		// right one when the left is taken, and drops it in through an invisible container.
		public static OrbGrabber Thief(Transform parent, Vector3 at, OrbContainer left, OrbContainer right)
		{
			var ai = At<OrbGrabberDropAI>("OrbThief", parent, at + Vector3.up * 6f);
			var grabber = Child<OrbGrabber>("Grabber", ai.transform);
			Transform g = grabber.transform;
			grabber.animator = Child<Animator>("Model", g);
			grabber.animatedOrbParent = Node("OrbParent", grabber.animator.transform, Vector3.down);
			grabber.orbContainer = NewContainer("GrabberContainer", g, at + Vector3.up * 5f);
			grabber.trigger = TriggerBox("GrabTrigger", ai.transform, Vector3.down * 5f, new Vector3(3f, 4f, 3f));
			grabber.spotLight = Child<Light>("SpotLight", g);
			grabber.volumeLightRenderer = R("VolumeLight", g);
			grabber.grabCurve = grabber.rotateWeightCurve = Ramp();
			ai.orbGrabber = grabber;
			ai.orbContainerLeft = left;
			ai.orbContainerRight = right;
			ai.orbDropInvisibleContainer = NewContainer("DropContainer", parent, at);
			ai.moveCurve = ai.moveCurve_near = Ramp();
			return grabber;
		}
	
		// ---- companion robots ----

		// A companion robot at `at`: kinematic Rigidbody, NavMeshAgent, body collider, animator, lid and its orb
		// container (carried on its back), with walk speeds and a one-second ground docking move.
		public static Gameplay.OrbBot Bot(Transform parent, Vector3 at)
		{
			var bot = At<Gameplay.OrbBot>("OrbBot", parent, at);
			GameObject go = bot.gameObject;
			go.AddComponent<Rigidbody>();
			go.AddComponent<UnityEngine.AI.NavMeshAgent>().speed = 4f;
			bot.bodyCollider = Box("Body", bot.transform, at + Vector3.up * 0.5f, new Vector3(1f, 1f, 1f));
			bot.animator = Child<Animator>("Model", bot.transform);
			bot.placeHolderLid = Node("Lid", bot.transform, Vector3.up).gameObject;
			bot.changeThisObjectLayerToDefaultWhenSlottedIn = bot.bodyCollider.gameObject;
			bot.groundLayer = LayerMask.GetMask("Default");
			bot.moverLayer = LayerMask.GetMask("Mover");
			bot.footstepEvent = Child<UniverseEvent>("Footstep", bot.transform);
			NewContainer("BotContainer", bot.transform, at + Vector3.up * 0.5f, null, false);
			BossHelpers.Set(bot, "wakeUpInNest.wakeUpParticles", PS("WakeUpParticles", bot.transform));
			BossHelpers.Set(bot, "followState.followSpeedMin", 2f);
			BossHelpers.Set(bot, "followState.followSpeedMax", 6f);
			BossHelpers.Set(bot, "attachToReceiver.duration", 1f);
			BossHelpers.Set(bot, "attachToReceiver.xzMotionCurve", Ramp());
			BossHelpers.Set(bot, "attachToReceiver.yMotionCurve", Ramp());
			return bot;
		}

		// A ground robot socket at `at`: the trigger that calls passing bots, dock and attach points, socket animator and lights.
		public static OrbRobotKeyHole BotSocket(Transform parent, Vector3 at)
		{
			var hole = At<OrbRobotKeyHole>("RobotKeyHole", parent, at);
			hole.triggerForRobot = TriggerBox("BotTrigger", hole.transform, Vector3.zero, new Vector3(6f, 2f, 6f));
			hole.robotDockTarget = Node("Dock", hole.transform, Vector3.back * 1.5f);
			hole.robotAttachTarget = Node("Attach", hole.transform, Vector3.down * 0.5f);
			hole.socketAnimator = hole.gameObject.AddComponent<Animator>();
			hole.keyHoleType = OrbRobotKeyHole.KeyHoleType.Ground;
			hole.baseMeshRenderer = R("Base", hole.transform);
			hole.jeppesExtraLightSphere = R("LightSphere", hole.transform).transform;
			return hole;
		}
	
		// The transporter at `at`, dormant, as its scene holds it: its animators (body, station mouth, two engines,
		// tendons), station tongue, entrance and wall colliders, player and save triggers, stomp plate, dome, cave
		// light, fog and tendon wall (its body animator's controller leaving Awaken for DockedIdle), the two start-docked bots (parked far away) and a Transporter-type bot keyhole
		// 5 units out on either side, each with a 6 x 2 x 6 trigger that calls a passing bot.
		public static Transporter Transporter(World w, Vector3 at)
		{
			var tr = At<Transporter>("Transporter", w.Root, at);
			Transform t = tr.transform;
			tr.animator = Child<Animator>("Model", t);
			tr.animator.runtimeAnimatorController = new RuntimeAnimatorController();
			tr.animator.runtimeAnimatorController.AddExitTransition("Awaken", "DockedIdle"); // the awaken clip ends docked
			tr.stationMouthAnimator = Child<Animator>("StationMouth", t);
			tr.stationTongueStatic = Node("TongueStatic", t, Vector3.zero).gameObject;
			tr.stationTongueAnim = Node("TongueAnim", t, Vector3.zero).gameObject;
			foreach (string c in new[] { "entranceCollider_North", "entranceCollider_South", "entranceColliderOpen_North", "entranceColliderOpen_South", "wallsCollider", "flightWallsCollider", "dockingPlatformWallCollider" })
				WorldHelpers.Set(tr, c, Box(c, t, at, Vector3.one).gameObject);
			tr.playerEnterTrigger = TriggerBox("OnTransporter", t, Vector3.up, new Vector3(4f, 2f, 4f));
			tr.saveProgressTrigger = TriggerBox("SaveProgress", t, new Vector3(0f, 1f, 8f), new Vector3(4f, 2f, 2f));
			tr.platformJointTransform = Node("PlatformJoint", t, Vector3.up);
			tr.engineAnimators.Add(Child<Animator>("EngineL", t));
			tr.engineAnimators.Add(Child<Animator>("EngineR", t));
			tr.domeRenderer = Renderer<SkinnedMeshRenderer>("Dome", t);
			tr.pressurePlate = NewStompPlate("PressurePlate", t, at);
			tr.caveFlightLight = Child<Light>("CaveFlightLight", t);
			tr.fogBehindTendons = Child<FogVolume>("Fog", t);
			tr.tendonsBackWall = Child<Animator>("TendonsBackWall", t);
			tr.tendonsforTransporter = Child<Animator>("Tendons", t);
			tr.tendonsforTransporter_transporterRef = Child<Animator>("TendonsRef", t);
			tr.tendonsRenderer = R("TendonWall", t);
			tr.tendonWallAlphaCurve = AnimationCurve.Linear(0f, 1f, 10f, 0f);
			tr.evtBothBotsAttached = Child<UniverseEvent>("BothBotsAttached", t);
			tr.loadTarget = Node("LoadTarget", t, Vector3.zero);
			WorldHelpers.Set(tr, "_startDockedBotLeft", Bot(w.Root, new Vector3(-25f, 0f, -25f)));
			WorldHelpers.Set(tr, "_startDockedBotRight", Bot(w.Root, new Vector3(-22f, 0f, -25f)));
			tr.orbRobotKeyHoleLeft = BotSocket(t, at + Vector3.left * 5f);
			tr.orbRobotKeyHoleRight = BotSocket(t, at + Vector3.right * 5f);
			tr.orbRobotKeyHoleLeft.keyHoleType = tr.orbRobotKeyHoleRight.keyHoleType = OrbRobotKeyHole.KeyHoleType.Transporter;
			tr.orbRobotKeyHoleLeft.onlyTriggerOnce = tr.orbRobotKeyHoleRight.onlyTriggerOnce = true;
			tr.orbRobotKeyHoleLeft.transporterLeftSide = true;
			return tr;
		}

		// ---- abilities ----

		// An ability orb of `type` lying in a socket at `at` (guid `socketGuid`), unlocked as a loaded state has it
		// (autoUnlockAbility), with the orb's PortalClone.
		public static Orb AbilityOrb(Transform parent, Vector3 at, string socketGuid, OrbAbility.OrbAbilityTypes type, Orb.GfxStyles style)
		{
			NewContainer("Socket", parent, at, socketGuid);
			Orb orb = NewOrb(type + "Orb", parent, at + Vector3.up, null, socketGuid, type, style);
			orb.autoUnlockAbility = true;
			orb.gameObject.AddComponent<PortalClone>();
			return orb;
		}

		// The transversium (reveal) ability of the orb: the ring particles with their Orbit, the second ring and the ring quad.
		public static OrbRevealAbility RevealAbility(Transform parent, Orb orb, float radius)
		{
			var reveal = Child<OrbRevealAbility>("RevealAbility", parent);
			reveal.gameObject.SetActive(false); // Awake reads the orb
			reveal.transversiumOrb = orb;
			reveal.radius = radius;
			reveal.vfx = PS("Ring", reveal.transform);
			PS("RingInner", reveal.vfx.transform);
			reveal.vfx.gameObject.AddComponent<Orbit>();
			reveal.vfx2 = PS("Ring2", reveal.transform);
			reveal.vfx3 = R("RingQuad", reveal.transform);
			reveal.expandAnimCurve = Ramp();
			orb.orbAbilityComponent.tranversiumOrbAbility = reveal;
			reveal.gameObject.SetActive(true);
			return reveal;
		}
	
		// The cloak ability of the orb (enabled by its unlock).
		public static OrbCloakAbility CloakAbility(Transform parent, Orb orb)
		{
			var cloak = Child<OrbCloakAbility>("CloakAbility", parent);
			cloak.cloakOrb = orb;
			orb.orbAbilityComponent.cloakOrbAbility = cloak;
			return cloak;
		}

		// A cloak toggle block: its solid box (centre at `at`), a larger player area around it, its voxel visuals
		// (CloakifyNew over one mesh) and the curves; toggled by the cloak orb with guid `orbGuid`.
		public static CloakToggleObject CloakBlock(string name, Transform parent, Vector3 at, Vector3 size, bool startCloaked, string orbGuid)
		{
			var block = At<CloakToggleObject>(name, parent, at);
			block.myCollider = Box("Solid", block.transform, at, size);
			block.playerTrigger = TriggerBox("Area", block.transform, Vector3.zero, size + new Vector3(1f, 2f, 1f));
			block.startCloaked = startCloaked;
			block.cloakOrb_Ref = new GuidReference(orbGuid);
			block.cloakCurve = block.cloakCurve_down = block.liftPlayerCurve = block.liftPlayerCurve_down = Ramp();
			var gfx = Child<CloakifyNew>("Voxels", block.transform);
			var mesh = R("Mesh", gfx.transform).gameObject.AddComponent<MeshFilter>();
			mesh.sharedMesh = new Mesh();
			gfx.meshFilters = new[] { mesh };
			block.cloakifyNew = new[] { gfx };
			return block;
		}
	
		// The hologram (teleport) ability of the orb, with the ghost it leaves where it teleports from; gives the orb its cookie lights.
		public static OrbHologramAbility HologramAbility(Transform parent, Orb orb)
		{
			var visuals = orb.HologramWorldGFX.GetComponent<OrbVisuals>();
			visuals.cookieLightUp = Child<Light>("CookieUp", visuals.transform);
			visuals.cookieLightUp.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Mat("VolumeLight");
			visuals.cookieLightDown = Child<Light>("CookieDown", visuals.transform);
			var ability = Child<OrbHologramAbility>("HologramAbility", parent);
			ability.teleportOrb = orb;
			ability.teleportGhost = Child<TeleportOrbGhost>("Ghost", ability.transform);
			ability.teleportGhost.particleSystem = PS("GhostParticles", ability.teleportGhost.transform);
			ability.teleportGhost.pointLight = Child<Light>("GhostLight", ability.teleportGhost.transform);
			ability.teleportGhost.fadeOutDuration = 1f;
			ability.teleportGhost.scaleCurve = Ramp();
			orb.orbAbilityComponent.teleportOrbAbility = ability;
			return ability;
		}

		// An orb egg at `at`: its container (through which the hologram orb is summoned), shell animator, collider and particles.
		public static OrbEgg Egg(Transform parent, Vector3 at)
		{
			var egg = At<OrbEgg>("OrbEgg", parent, at);
			egg.orbContainer = NewContainer("EggContainer", egg.transform, at, null, false);
			egg.shellAnimator = egg.gameObject.AddComponent<Animator>();
			egg.shellParentObject = Node("Shell", egg.transform, Vector3.zero).gameObject;
			egg.shellMeshTransform = Node("ShellMesh", egg.shellParentObject.transform, Vector3.zero);
			egg.myCollider = Box("EggCollider", egg.transform, at + Vector3.up * 0.5f, Vector3.one);
			egg.interactiveParticles = PS("Interactive", egg.transform);
			egg.eggMistVfx = PS("Mist", egg.transform);
			egg.resetIdleDuration = 1f;
			return egg;
		}
	
		// The bullet ability of the orb with its aim marker and a pool of three bullets (on the Bullet layer, hitting
		// Default and BulletOnly), plus the bullet fx manager with its impact and warp prefabs. The orb's own player
		// trigger is kept out of the bullet's way (Ignore Raycast).
		public static Gameplay.OrbAndAbilities.BulletAbility BulletAbility(Transform parent, Orb orb)
		{
			orb.PullOrbGFX = Node("OrbitPoint", orb.transform, Vector3.zero).gameObject;
			orb.trigger.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
			var ability = Child<Gameplay.OrbAndAbilities.BulletAbility>("BulletAbility", parent);
			ability.bulletOrb = orb;
			ability.aimMarker = Child<BulletAbilityAimMarker>("AimMarker", ability.transform);
			ability.aimMarker.aimRenderer = R("AimGfx", ability.aimMarker.transform);
			ability.aimMarker.activeMaterial = Mat("Aim/Active");
			ability.aimMarker.inActiveMaterial = Mat("Aim/Inactive");
			ability._bullets = new[] { Bullet(ability.transform), Bullet(ability.transform), Bullet(ability.transform) };
			orb.orbAbilityComponent.bulletOrbAbility = ability;

			var fx = Child<BulletFxManager>("BulletFx", parent);
			GameObject impact = EngineLoop.NewPrefab("ImpactFx");
			var impactFx = impact.AddComponent<BulletImpactFx>();
			impactFx.particleSystem = impact.AddComponent<ParticleSystem>();
			impactFx.light = impact.AddComponent<Light>();
			fx.bulletImpactFxPrefab = impactFx;
			GameObject warp = EngineLoop.NewPrefab("WarpFx");
			var warpFx = warp.AddComponent<BulletWarpFx>();
			warpFx.inParticles = PS("In", warp.transform);
			warpFx.outParticles = PS("Out", warp.transform);
			fx.bulletWarpFxPrefab = warpFx;
			return ability;
		}

		static Gameplay.Bullet Bullet(Transform parent)
		{
			var bullet = Child<Gameplay.Bullet>("Bullet", parent);
			GameObject go = bullet.gameObject;
			go.layer = LayerMask.NameToLayer("Bullet");
			go.AddComponent<Rigidbody>().isKinematic = true;
			var sphere = go.AddComponent<SphereCollider>();
			sphere.isTrigger = true;
			sphere.radius = 0.125f;
			bullet.animator = go.AddComponent<Animator>();
			bullet.gfxObject = Node("Gfx", bullet.transform, Vector3.zero).gameObject;
			bullet.trailParticles = PS("Trail", bullet.transform);
			bullet.trailRenderers = new[] { Child<TrailRenderer>("TrailLine", bullet.gfxObject.transform) };
			bullet.flareRenderer = R("Flare", bullet.gfxObject.transform);
			bullet.coreRenderer = R("Core", bullet.gfxObject.transform);
			bullet.bulletRenderer = R("Body", bullet.gfxObject.transform);
			Transform audio = Node("Audio", bullet.transform, Vector3.zero);
			bullet.bulletChargeAud = Child<AudioSourceController>("Charge", audio);
			bullet.charging.chargeOrbParticles = PS("ChargeOrb", bullet.transform);
			bullet.charging.chargeBulletParticles = PS("ChargeBullet", bullet.transform);
			bullet.flying.layersToHit = LayerMask.GetMask("Default", "BulletOnly");
			bullet.flying.flyParticles = PS("Fly", bullet.transform);
			return bullet;
		}

		// A bullet ability pad: the player trigger that enables shooting while standing on it with the bullet orb.
		public static BulletAbilityActivator BulletPad(Transform parent, Vector3 at)
		{
			var box = Box("BulletPad", parent, at + Vector3.up * 0.5f, new Vector3(3f, 1f, 3f), true);
			var pad = box.gameObject.AddComponent<BulletAbilityActivator>();
			pad.abilityUnlockedMaterial = Mat("BulletPad/Unlocked");
			return pad;
		}

		// A bullet mirror (a thin solid slab) at `at` whose face points along `normal`.
		public static BulletMirror Mirror(Transform parent, Vector3 at, Vector3 normal)
		{
			var box = Box("Mirror", parent, at, new Vector3(2f, 2f, 0.2f));
			box.transform.rotation = Quaternion.LookRotation(normal);
			box.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Mat("Mirror");
			return box.gameObject.AddComponent<BulletMirror>();
		}
	
		// A pull base at `at` (guid `guid`): a container whose orb is tethered to it (PullPhysicsOrb with its spring
		// bodies); returns the base with its orb lying in it.
		public static PullPhysicsOrb PullBase(Transform parent, Vector3 at, string guid)
		{
			OrbContainer c = NewContainer("PullBase", parent, at, guid);
			var pull = c.gameObject.AddComponent<PullPhysicsOrb>();
			pull.pullOrb = NewOrb("PullOrb", parent, at + Vector3.up, null, guid, OrbAbility.OrbAbilityTypes.None, Orb.GfxStyles.Pull);
			pull.springTargetStatic = Child<Rigidbody>("SpringStatic", c.transform);
			pull.springTargetStatic.isKinematic = true;
			pull.springTargetDynamic = Child<Rigidbody>("SpringDynamic", c.transform);
			pull.springTargetDynamic.gameObject.AddComponent<SpringJoint>().connectedBody = pull.springTargetStatic;
			pull.baseGfx = Node("BaseGfx", c.transform, Vector3.zero);
			return pull;
		}

		// The remote-controlled egg resting on the ground at `at`, steered through the tethered orb of `stick` (its
		// joystick): the rolling body (Rigidbody, sphere collider, the egg's orb container), its visuals (feet with their
		// animator, spin part, the shell with its OrbEgg) and the colliders the player stands on (one for flat ground, one
		// for walls).
		public static RemoteControlledOrbEggNew RemoteEgg(Transform parent, Vector3 at, PullPhysicsOrb stick)
		{
			Transform root = Node("RemoteEgg", parent, Vector3.zero);
			root.gameObject.SetActive(false);
			var egg = At<RemoteControlledOrbEggNew>("Body", root, at + Vector3.up * RemoteControlledOrbEggNew.colliderRadius);
			egg.pullPhysicsOrb = stick;
			egg.myRigidbody = egg.gameObject.AddComponent<Rigidbody>();
			egg.myRigidbody.useGravity = false; // the stand-in has no contacts to hold a falling body up
			var sphere = egg.gameObject.AddComponent<SphereCollider>();
			sphere.radius = RemoteControlledOrbEggNew.colliderRadius;
			egg.primaryCollider = sphere;
			egg.groundLayer = egg.surfaceLayer = GroundMask;
			egg.visuals = Node("Visuals", root, Vector3.zero);
			egg.visuals.position = at;
			egg.feet = Node("Feet", egg.visuals, Vector3.zero);
			egg.feetAnimator = egg.feet.gameObject.AddComponent<Animator>();
			egg.spinVisuals = Node("Spin", egg.visuals, Vector3.zero);
			egg.eggAnimTransform = Node("EggAnim", egg.visuals, Vector3.up * 0.5f);
			egg.eggVisuals = Node("EggShell", egg.spinVisuals, Vector3.up * 0.5f);
			egg.orbEgg = Egg(egg.eggVisuals, at);
			egg.orbContainer = egg.orbEgg.orbContainer;
			egg.orbContainer.transform.SetParent(egg.transform, true);
			egg.orbEgg.optionalRemoteEggReference = egg;
			egg.playerColliders = Node("PlayerColliders", root, at + Vector3.up * 1.3f).gameObject;
			foreach (var type in new[] { RemoteControlledOrbEggCollider.ColliderType.Horizontal, RemoteControlledOrbEggCollider.ColliderType.Vertical })
			{
				var c = Box(type + "Collider", egg.playerColliders.transform, at + Vector3.up * 1.3f, new Vector3(1f, 0.2f, 1f)).gameObject.AddComponent<RemoteControlledOrbEggCollider>();
				c.gameObject.layer = LayerMask.NameToLayer("PlayerOnly"); // out of the egg's own ground casts
				c.orbEgg = egg;
				c.type = type;
			}
			root.gameObject.SetActive(true);
			return egg;
		}

		// A block moved by the pull along the track from a to b (starting at a).
		public static PullTranslater PullTrack(Transform parent, PullPhysicsOrb pull, Vector3 a, Vector3 b)
		{
			var track = At<PullTranslater>("PullTrack", parent, a);
			track.pullPhysics = pull;
			track.target1 = Node("Target1", track.transform, Vector3.zero);
			track.target2 = Node("Target2", track.transform, b - a);
			track.objectToTranslate = Box("PulledBlock", parent, a, new Vector3(2f, 2f, 2f)).transform;
			return track;
		}
	
		// The transversium arena's bomb beetle around the sleeping boss at `center` (BossHelpers' arena), laid out as the
		// scene holds it: its arena trigger, the trigger riding on the under-sand marker, the flying part carrying the
		// bomb body and the beetle's orb in its socket, the explosion's particles and the curves it runs on.
		public static BombBeetle Beetle(Vector3 center)
		{
			BossTransversium boss = BossHelpers.TransversiumArena(center);
			BombBeetle b = boss.bombBeetle;
			b.bossCenter = boss.arenaCenter;
			b.arenaEntered = TriggerBox("ArenaEntered", b.transform.parent, center, new Vector3(24f, 4f, 24f));
			b.underSandTrigger = TriggerBox("UnderSandTrigger", b.underSandMarker, Vector3.zero, new Vector3(3f, 2f, 3f));
			b.bombFlyTransform = Node("BombFly", b.transform, Vector3.zero);
			b.bombTransform = b.bombRenderer.transform;
			b.bombTransform.SetParent(b.bombFlyTransform, false);
			b.orbContainer = NewContainer("BombSocket", b.bombFlyTransform, b.transform.position, "bombBeetle_socket");
			b.orbContainer.disablePutDown = true; // the player never puts the bomb back
			b.orb = NewOrb("BombOrb", b.transform.parent, b.transform.position + Vector3.up, null, "bombBeetle_socket");
			b.explosion = PS("Explosion", b.transform).gameObject;
			b.explosion.SetActive(false);
			b.flashCurve = b.lunchForwardCurve = b.flyOffCurve = Ramp();
			return b;
		}

		// An orb turret at `at` (a container with cannon and fluid) that fires the bullet ability along its right axis.
		public static OrbTurret Turret(Transform parent, Vector3 at)
		{
			OrbContainer c = NewContainer("OrbTurret", parent, at);
			var turret = c.gameObject.AddComponent<OrbTurret>();
			turret.orbContainer = c;
			turret.canons = new[] { Node("Cannon", c.transform, Vector3.up) };
			turret.fluidRenderers = new Renderer[] { R("Fluid", c.transform) };
			turret.recoilDuration = 0.2f;
			turret.recoilCurve = turret.blinkCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 1f), new Keyframe(1f, 0f));
			return turret;
		}
	}
}
