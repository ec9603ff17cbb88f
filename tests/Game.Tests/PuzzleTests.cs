/*
 * Tests for the game's puzzles, each run against a small world that a builder callback sets up.
 * Each test stores the components it needs in locals captured by that callback, then drives the
 * player with walk, pick-up, put-down and button helpers. Between actions it advances the engine
 * either by a fixed frame count (Run) or by polling a condition up to a frame cap (RunUntil). The
 * assertions cover positions, states, events and saved progress. Most tests finish with NoErrors,
 * which reads the exception list that the engine loop shares across the whole run.
 */
using UnityEngine;
using Xunit;
using static Game.Tests.PuzzleHelpers;
using static Game.Tests.WorldHelpers;

namespace Game.Tests
{
	/// <summary>Keys, lifts, doors, pipes, robots, orb thieves, hazards and password puzzles.</summary>
	public class PuzzleTests : EngineTest
	{
		/// <summary>
		/// Fails when the engine loop has logged any exception. The message joins every logged
		/// exception on its own line, so one failure shows all of them. Tests call it last so that
		/// errors from all earlier frames are counted.
		/// </summary>
		static void NoErrors()
		{
			Assert.True(EngineLoop.LoggedExceptions.Count == 0, string.Join("\n", EngineLoop.LoggedExceptions));
		}

		/// <summary>
		/// The plate sits at x=4 and the lift runs between stations at x=5 and x=15. The block
		/// starts at station 1 with only that station's door open. Standing on the plate sends the
		/// block to station 2, and leaving the plate brings it back.
		/// </summary>
		[Fact]
		public void Lift_PlateSendsTheBlockToTheOtherStationAndBack()
		{
			// Null until BuildWorld runs the callback that assigns it; it is read only after
			// BuildWorld returns.
			Lift lift = null;
			World w = BuildWorld(x =>
			{
				lift = Lift(x.Root, new Vector3(5f, 0f, 10f), new Vector3(15f, 0f, 10f));
				lift.pressurePlate = Plate(x.Root, new Vector3(4f, 0f, 0f));
			});
			// Both station positions are captured once after building, so later checks compare the
			// block against fixed points.
			Vector3 station1 = lift.target1.liftPoint.position, station2 = lift.target2.liftPoint.position;
			Assert.Equal(station1, lift.liftBlock.position);
			Assert.True(lift.target1.IsDoorOpen() && !lift.target2.IsDoorOpen());

			WalkTo(w, new Vector3(4f, 0f, 0f));
			// Checked right after the walk with no extra frames, so the lift must switch to move
			// as soon as the plate is pressed.
			Assert.Equal(Lift.LiftState.move, lift.CurrentState);
			Assert.False(lift.target1.IsDoorOpen());
			// RunUntil returns false if the condition still fails when the 300-frame cap is
			// reached, and Assert.True turns that timeout into a test failure.
			Assert.True(EngineLoop.RunUntil(() => lift.CurrentState == Lift.LiftState.idle, 300));
			Assert.Equal(station2, lift.liftBlock.position);
			Assert.True(lift.target2.IsDoorOpen() && !lift.target1.IsDoorOpen());

			// Stepping off the plate raises it and calls the lift back.
			WalkTo(w, Vector3.zero);
			// The condition also requires the position because the lift is already idle at station
			// 2 when the player steps off; idle alone would pass before the return trip starts.
			Assert.True(EngineLoop.RunUntil(() => lift.CurrentState == Lift.LiftState.idle && lift.liftBlock.position == station1, 300));
			Assert.True(lift.target1.IsDoorOpen());
			NoErrors();
		}

		/// <summary>
		/// Runs twice: once with the door starting closed and once starting open. The orb in the
		/// switch inverts whichever state the door began in.
		/// </summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void Door_OrbInTheSwitchOpensTheDoorAndTakingItOutClosesIt(bool startOpen)
		{
			OrbSwitch sw = null;
			Door door = null;
			Orb orb = null;
			World w = BuildWorld(x =>
			{
				orb = OrbAtHand(x);
				sw = Switch("Switch", x.Root, new Vector3(6f, 0f, 0f));
				door = Door(x.Root, new Vector3(6f, 0f, 8f));
				door.orbSwitch = sw;
				door.startOpen = startOpen; // an open door is closed by the orb
			});
			// Derives the left panel's closed pose. A door that starts open has its left panel
			// already moved left by moveDistance, so adding that distance to the right recovers
			// the closed pose. For example, with moveDistance 2 and a start-open panel at x=-2,
			// closed is x=0 and open is x=-2.
			Vector3 closed = door.doorL.localPosition + (startOpen ? Vector3.right * door.moveDistance : Vector3.zero);
			Vector3 open = closed + Vector3.left * door.moveDistance;
			// The right panel opens in the opposite direction, so its closed pose subtracts the
			// same distance.
			Vector3 closedR = door.doorR.localPosition + (startOpen ? Vector3.left * door.moveDistance : Vector3.zero);
			// Confirms that the start pose matches startOpen before any orb is placed.
			Assert.Equal(startOpen ? open : closed, door.doorL.localPosition);

			PickUp(w, orb);
			PutDown(w, sw.GetComponent<OrbContainer>());
			// A fixed 60 frames rather than RunUntil, so the panels must reach their end pose
			// within that time.
			EngineLoop.Run(60);
			Assert.Equal(startOpen ? closed : open, door.doorL.localPosition);
			// When the door started open, the right panel ends back at closedR. Otherwise it ends
			// moveDistance to the right of closedR.
			Assert.Equal(startOpen ? closedR : closedR + Vector3.right * door.moveDistance, door.doorR.localPosition);

			// Picking up the orb that sits in the switch takes it back out, which should undo the
			// door change.
			PickUp(w, orb);
			EngineLoop.Run(60);
			Assert.Equal(startOpen ? open : closed, door.doorL.localPosition);
			NoErrors();
		}

		/// <summary>
		/// Builds the switch by hand: an animator object with a center part, a cover, two lights
		/// and an orb slot. The slot is parented under the center part and carries the guid
		/// "bridge_slot".
		/// </summary>
		[Fact]
		public void MultiOrbBridge_TheOnlySwitchFilledFoldsTheBridgeOutAndOpensItsDoor()
		{
			MultiOrbBridge bridge = null;
			OrbSwitchForLiftAnimation sw = null;
			Orb orb = null;
			World w = BuildWorld(x =>
			{
				orb = OrbAtHand(x);
				sw = At<Animator>("OrbSwitch", x.Root, new Vector3(6f, 0f, 0f)).gameObject.AddComponent<OrbSwitchForLiftAnimation>();
				sw.centerPartToTranslate = Node("CenterPart", sw.transform, Vector3.zero);
				sw.capsuleCoverTransform = Node("Cover", sw.transform, Vector3.up);
				sw.orbContainer = NewContainer("Slot", sw.centerPartToTranslate, sw.transform.position, "bridge_slot");
				// Set fills lightA and lightB by field name instead of by assignment.
				Set(sw, "lightA", Renderer<MeshRenderer>("LightA", sw.transform));
				Set(sw, "lightB", Renderer<MeshRenderer>("LightB", sw.transform));
				bridge = At<MultiOrbBridge>("MultiOrbBridge", x.Root, new Vector3(6f, 0f, 8f));
				// The array holds just this one switch, so filling it completes the whole set.
				bridge.orbSwitchesForLift = new[] { sw };
				bridge.bridgeAnimator = bridge.gameObject.AddComponent<Animator>();
				bridge.door = Box("BridgeDoor", bridge.transform, new Vector3(6f, 0.5f, 8f), Vector3.one);
				bridge.pillarTransform = Node("Pillar", bridge.transform, Vector3.zero);
				bridge.earlyOpenSwitchesTrigger = TriggerBox("EarlyOpen", bridge.transform, new Vector3(0f, 0.5f, 4f), Vector3.one);
			});
			PickUp(w, orb);
			PutDown(w, sw.orbContainer);
			// The bridge's enabled flag serves as the sign that the fold-out has finished.
			Assert.True(EngineLoop.RunUntil(() => !bridge.enabled, 300), "the bridge never finished folding out");
			// Once open, the door collider is a trigger, so it no longer blocks.
			Assert.True(bridge.door.isTrigger);
			NoErrors();
		}

		[Fact]
		public void Pipe_OrbPutIntoTheEntranceTravelsTheSplineAndExits()
		{
			PipeSystem pipes = null;
			Orb orb = null;
			World w = BuildWorld(x =>
			{
				orb = OrbAtHand(x);
				// Four spline points: a short straight run, a rise to height 2, then a drop to the
				// exit height.
				pipes = Pipes(x.Root, new Vector3(5f, 1f, 0f), new Vector3(5f, 1f, 3f), new Vector3(8f, 2f, 6f), new Vector3(11f, 1f, 6f));
			});
			// Each part is the first match found under the pipe system.
			var entrance = pipes.GetComponentInChildren<PipeEntrance>();
			var spline = pipes.GetComponentInChildren<SmoothPath>();
			var exit = pipes.GetComponentInChildren<PipeEnding>().orbContainer;

			PickUp(w, orb);
			PutDown(w, entrance.orbContainer);
			// Within 10 frames of being put down, the orb must report this pipe system, and the
			// entrance container must already be empty.
			Assert.True(EngineLoop.RunUntil(() => orb.GetCurrentPipeSystem() == pipes, 10));
			Assert.Null(entrance.orbContainer.GetOrb());
			// On its way the orb passes the middle of the spline.
			Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(orb.transform.position, spline.GetPosition(0.5f)) < 0.3f, 300));
			Assert.True(EngineLoop.RunUntil(() => exit.GetOrb() == orb, 300));
			// Once the orb is seated in the exit container, it no longer reports a pipe system.
			Assert.Null(orb.GetCurrentPipeSystem());
			// Two more frames let the orb settle onto the exit's attach point, so the next check
			// can use exact equality.
			EngineLoop.Run(2);
			Assert.Equal(exit.orbAttachPos.position, orb.transform.position);
			NoErrors();
		}
	
		[Fact]
		public void PeristalticPipe_WithoutALookAtCarriesTheOrbToItsEndContainer()
		{
			PeristalticPipe pipe = null;
			Orb orb = null;
			BuildWorld(x =>
			{
				OrbContainer start = NewContainer("PipeStart", x.Root, new Vector3(6f, 0f, 0f), "pipe_start");
				// The last argument equals the start container's guid. This is how the orb begins
				// already seated in that container; the orb-thief test uses the same argument to
				// occupy a container.
				orb = NewOrb("Orb", x.Root, new Vector3(6f, 1f, 0f), null, "pipe_start");
				pipe = At<PeristalticPipe>("PeristalticPipe", x.Root, new Vector3(6f, 0f, 0f));
				pipe.orbContainerStart = start;
				pipe.orbContainerEnd = NewContainer("PipeEnd", x.Root, new Vector3(12f, 0f, 0f));
				pipe.pipeAnimator = pipe.gameObject.AddComponent<Animator>();
				pipe.orbTargetTransform = Node("OrbTarget", pipe.transform, Vector3.up);
				pipe.ringParentTransform = Node("Rings", pipe.transform, Vector3.zero);
				Child<Animator>("Ring", pipe.ringParentTransform);
				// The start and end scale curves are the same curve object.
				pipe.orbScaleCurveStart = pipe.orbScaleCurveEnd = Scenes.One();
				pipe.travelAud = Child<AudioSourceController>("TravelAudio", pipe.transform);
			});
			// No player action is needed: the trip starts because the orb begins inside the start
			// container.
			Assert.True(EngineLoop.RunUntil(() => pipe.orbContainerStart.GetOrb() == null, 60), "the trip did not start");
			// The travel animation carries the target through the pipe and the orb rides on it, keeping its speed.
			pipe.orbTargetTransform.position = new Vector3(10f, 1f, 0f);
			EngineLoop.Run(1);
			Assert.Equal(pipe.orbTargetTransform.position, orb.transform.position);
			// The end-transition animation event is called directly, since no clip exists to raise
			// it.
			pipe.AnimEvent_OrbEndTransition();
			Assert.True(EngineLoop.RunUntil(() => pipe.orbContainerEnd.GetOrb() == orb, 300), "the orb did not reach the end");
			NoErrors();
		}

		/// <summary>A bullet hits the switch (its target takes the impact, as a flying bullet's ray hit does).</summary>
		static void Hit(Gameplay.BulletSwitch sw)
		{
			// Runs 45 frames after each hit, so hits in a loop arrive one after another and the
			// switch has time to react.
			sw.GetComponent<Gameplay.BulletAbilityBulletTarget>().OnImpact(null);
			EngineLoop.Run(45);
		}

		/// <summary>
		/// Builds an orb near the player and a password ring of count switches, four by default, at
		/// z=16. The builder lambda cannot assign the out parameters, because a lambda may not
		/// capture out parameters. It fills the locals o and pw instead, and they are copied out
		/// after building.
		/// </summary>
		static Gameplay.SwitchPassword PasswordWorld(out World w, out Orb orb, int count = 4)
		{
			Gameplay.SwitchPassword pw = null;
			Orb o = null;
			w = BuildWorld(x =>
			{
				o = OrbAtHand(x);
				pw = SwitchPassword(x, new Vector3(0f, 0f, 16f), count);
			});
			orb = o;
			return pw;
		}

		/// <summary>
		/// Switches hit in array order count as the right password. The gate opens, the bridge
		/// extends and the ring sinks back down.
		/// </summary>
		[Fact]
		public void SwitchPassword_SwitchesHitInOrderOpenTheBridgeGate()
		{
			Gameplay.SwitchPassword pw = PasswordWorld(out World w, out Orb orb);
			Vector3 down = pw.switchesDown.position;
			// The ring starts at its lowered position.
			Assert.Equal(down, pw.switchesHolder.position);

			PickUp(w, orb);
			// Carrying the orb up to z=11 is what raises the ring in this test.
			WalkTo(w, new Vector3(0f, 0f, 11f));
			Assert.True(EngineLoop.RunUntil(() => pw.switchesHolder.position == pw.switchesUp.position, 300), "the ring did not rise");
			// A short pause after the rise, before the first hit.
			EngineLoop.Run(10);
			foreach (Gameplay.BulletSwitch sw in pw.allSwitches)
				Hit(sw);
			Assert.True(EngineLoop.RunUntil(() => !pw.bridgeDoor.enabled, 900), "the gate did not open");
			Assert.True(pw.extendingBridge.isExtended);
			// After a solved password, the ring returns to its lowered position.
			Assert.Equal(down, pw.switchesHolder.position);
			NoErrors();
		}
	
		/// <summary>
		/// Same as the four-switch case, but the ring has five switches.
		/// </summary>
		[Fact]
		public void SwitchPassword_FiveSwitchRing_HitsOnTheSpinningRingStillCount()
		{
			Gameplay.SwitchPassword pw = PasswordWorld(out World w, out Orb orb, 5);
			PickUp(w, orb);
			WalkTo(w, new Vector3(0f, 0f, 11f));
			Assert.True(EngineLoop.RunUntil(() => pw.switchesHolder.position == pw.switchesUp.position, 300), "the ring did not rise");
			EngineLoop.Run(10);
			// After the fourth hit the ring spins freely; the fifth hit is taken on the spinning ring.
			foreach (Gameplay.BulletSwitch sw in pw.allSwitches)
				Hit(sw);
			Assert.True(EngineLoop.RunUntil(() => !pw.bridgeDoor.enabled, 900), "the gate did not open");
			NoErrors();
		}
	
		/// <summary>
		/// Hitting the switches out of order resets the ring; hitting them in array order
		/// afterwards still opens the gate.
		/// </summary>
		[Fact]
		public void SwitchPassword_WrongOrderResetsTheRingAndNeedsAnOrbToAppear()
		{
			Gameplay.SwitchPassword pw = PasswordWorld(out World w, out Orb orb);
			// Arriving without an orb leaves the ring under water.
			WalkTo(w, new Vector3(0f, 0f, 11f));
			EngineLoop.Run(200);
			// The fixed 200 frames give the ring time to rise if it were going to; it must still
			// be down.
			Assert.Equal(pw.switchesDown.position, pw.switchesHolder.position);

			// The player walks back to fetch the orb before returning to the ring.
			WalkTo(w, new Vector3(0f, 0f, 1.5f), 0.3f);
			PickUp(w, orb);
			WalkTo(w, new Vector3(0f, 0f, 11f));
			Assert.True(EngineLoop.RunUntil(() => pw.switchesHolder.position == pw.switchesUp.position, 300));
			EngineLoop.Run(10);
			// Hits switch 1 before switch 0, so the very first hit breaks the order used in the
			// passing tests.
			foreach (int i in new[] { 1, 0, 2, 3 })
				Hit(pw.allSwitches[i]);
			// The ring sinks, the switches are switched off again while it is hidden, and it comes back up.
			Assert.True(EngineLoop.RunUntil(() => pw.allSwitches[0].GetState() == Gameplay.BulletSwitch.State.SwitchedOff, 300));
			Assert.True(EngineLoop.RunUntil(() => pw.switchesHolder.position == pw.switchesUp.position, 300));
			// After the reset, the gate is still shut and the bridge is not extended.
			Assert.True(pw.bridgeDoor.enabled);
			Assert.False(pw.extendingBridge.isExtended);

			// The same ring, hit in array order after the reset, is accepted.
			foreach (Gameplay.BulletSwitch sw in pw.allSwitches)
				Hit(sw);
			Assert.True(EngineLoop.RunUntil(() => !pw.bridgeDoor.enabled, 900));
			NoErrors();
		}
	
		/// <summary>
		/// The key hive and the door share the switch guid "key_switch". The door is set to save
		/// the firstKeyHiveFinished game state when it opens.
		/// </summary>
		[Fact]
		public void Key_LeavesTheHiveFollowsThePlayerIntoTheSwitchAndTheDoorOpensAndSaves()
		{
			Key key = null;
			KeySwitch keySwitch = null;
			KeyDoorBehavior door = null;
			World w = BuildWorld(x =>
			{
				// The scene gets a Cheat object whose cheatKeysParent is an empty node; the test
				// does not touch it again.
				At<Cheat>("Cheat", x.Root, Vector3.zero).cheatKeysParent = Node("CheatKeys", x.Root, Vector3.zero);
				key = KeyHive(x.Root, new Vector3(0f, 0f, 8f), new Vector3(3f, 0f, 3f), "key_switch", out _);
				door = KeyDoor(x.Root, new Vector3(14f, 0f, 10f), "key_switch", new Vector3(14f, 0f, 20f), LoadGameStateSystem.GameStates.firstKeyHiveFinished, out keySwitch);
			});
			// Counts switchOn events, so the later check for exactly 1 also fails if the switch
			// turns on twice.
			int switchedOn = 0;
			keySwitch.switchOn += () => switchedOn++;
			// The key starts inactive inside the closed hive.
			Assert.False(key.gameObject.activeSelf);

			WalkTo(w, new Vector3(3f, 0f, 3f)); // touch the pole: the hive opens
			EngineLoop.Run(240);
			WalkTo(w, new Vector3(0f, 0f, 5.5f)); // come close: the key leaves the hive
			// RunUntil is given the key's IsFollowingPlayer method directly as its condition.
			Assert.True(EngineLoop.RunUntil(key.IsFollowingPlayer, 10));
			WalkTo(w, new Vector3(4f, 0f, 0f));
			EngineLoop.Run(60);
			// Only the horizontal offset is compared, so the key's height above the player does
			// not matter.
			Vector3 offset = key.transform.position - w.Player.transform.position;
			Assert.True(key.IsFollowingPlayer() && new Vector2(offset.x, offset.z).magnitude < 2f, "the key does not follow");
			WalkTo(w, new Vector3(8f, 0f, 8f));

			// Within reach of the switch the key flies into its hole and the switch turns on.
			Assert.True(EngineLoop.RunUntil(() => switchedOn == 1, 900), "the key was not inserted");
			// Once inserted, the key is deactivated and left resting exactly at the key hole.
			Assert.False(key.gameObject.activeSelf);
			Assert.Equal(keySwitch.keyHole.position, key.transform.position);

			// The lit path leads to the door: standing at it opens the door, which saves.
			WalkTo(w, new Vector3(14f, 0f, 18f));
			// The door counts as open when the first collider in its removal list is disabled.
			Assert.True(EngineLoop.RunUntil(() => !door.collidersToRemoveAtTime[0].enabled, 900), "the door did not open");
			// Waits for the save to finish before reading progress back, so the check sees the
			// state written by the door.
			UiHelpers.WaitSaved();
			Assert.Equal(LoadGameStateSystem.GameStates.firstKeyHiveFinished, UiHelpers.ReadProgress().savedData.gameState);
			NoErrors();
		}
	
		/// <summary>
		/// Four poles with a cyclic password. The accepted run 2,1,0,3 descends and wraps from 0 to
		/// 3. The run 2,1,3,0 breaks that order at its third pole, giving one reset and a closed
		/// hive.
		/// </summary>
		[Fact]
		public void AmberHive_CyclicPasswordOpensForARunInReverseFromAnyPole_AWrongRunResets()
		{
			KeyHiveWithAmber hive = null;
			BuildWorld(x => hive = AmberHive(x.Root, new Vector3(0f, 0f, 14f), new Vector3(6f, 0f, 6f), 4));
			// Set after building but before the two frames run, so the hive works in cyclic mode
			// from the start.
			hive.cyclicPassword = true;
			EngineLoop.Run(2);
			int resets = 0;
			// Counting starts here, so anything that happens during setup is not included.
			hive.onReset += () => resets++;
			// A pole lights once its ring turns white; the hive counts it then.
			void Light(params int[] poles)
			{
				foreach (int i in poles)
					hive.flagPoles[i].SendPoleActivatedEvent();
			}

			Light(2, 1, 3, 0);
			Assert.Equal(1, resets);
			Assert.False(hive.IsOpenOrOpening());
			Light(2, 1, 0, 3);
			// Still one reset: the second run added none.
			Assert.Equal(1, resets);
			Assert.True(hive.IsOpenOrOpening());
			EngineLoop.Run(10);
			NoErrors();
		}

		[Fact]
		public void AmberHive_TheAmberFliesToThePadWhereItsChargeLightsTheHiveRings()
		{
			KeyHiveWithAmber hive = null;
			World w = BuildWorld(x => hive = AmberHive(x.Root, new Vector3(0f, 0f, 14f), new Vector3(6f, 0f, 6f), 1));
			EngineLoop.Run(2);
			// The shared material is captured now, so later reads see the same object whose color
			// the charge changes.
			Material rings = hive.chargeRings[0].sharedMaterial;
			hive.flagPoles[0].SendPoleActivatedEvent();
			Assert.True(hive.IsOpenOrOpening());
			// The cap is 700 frames for the amber's flight fraction to reach 1.
			Assert.True(EngineLoop.RunUntil(() => hive.GetAmberFlyFrac() >= 1f, 700), "the amber did not fly out");
			Assert.True(Vector3.Distance(hive.GetTargetAmberPos(), hive.amber.transform.position) < 0.3f, "the amber does not hover above the pad");
			// Before any charge, the rings are black.
			Assert.Equal(Color.black, rings.color);

			// The player stands on the pad and holds the button: the amber charges and the hive's rings follow.
			WalkTo(w, new Vector3(6f, 0f, 6f));
			// Holds the action button for 60 frames and reads the charge before releasing. The
			// charge must be partial, between 0.3 and 0.7, and the rings' red channel must track
			// it within 0.05.
			Action(true);
			EngineLoop.Run(60);
			float charge = hive.amber.GetChargeFrac();
			Action(false);
			Assert.InRange(charge, 0.3f, 0.7f);
			Assert.InRange(rings.color.r, charge - 0.05f, charge + 0.05f);
			NoErrors();
		}

		static DeepWaterZone Water(Transform parent, Vector3 at, Vector3 size)
		{
			// Makes a trigger box named "Water", then finds it by name to add the zone. Find
			// returns the first child called "Water", so each zone needs its own parent; that is
			// why the second zone goes under a "Pond" node.
			Box("Water", parent, at, size, true);
			return parent.Find("Water").gameObject.AddComponent<DeepWaterZone>();
		}

		/// <summary>Distance the player covers walking right for half a second.</summary>
		static float Stride(World w)
		{
			// The right arrow stays held when this returns, so the player keeps walking after each
			// measurement.
			Vector3 start = w.Player.transform.position;
			Arrows(Vector2.right);
			EngineLoop.Run(30);
			// Only x is measured, because the walk runs straight along +x.
			return w.Player.transform.position.x - start.x;
		}

		/// <summary>
		/// The player starts at x=-25. Taking each box as centered, zone 1 covers x -11 to 1 and
		/// zone 2 covers -1 to 7, overlapping from -1 to 1. The thresholds used are x&gt;-9 (in
		/// zone 1), x&gt;3 (only in zone 2) and x&gt;8 (in neither).
		/// </summary>
		[Fact]
		public void DeepWater_SlowsThePlayerWhileInsideAndOverlappingZonesKeepIt()
		{
			World w = BuildWorld(x =>
			{
				Water(x.Root, new Vector3(-5f, 0f, 0f), new Vector3(12f, 2f, 6f));
				Water(Node("Pond", x.Root, Vector3.zero), new Vector3(3f, 0f, 0f), new Vector3(8f, 2f, 6f));
			}, new Vector3(-25f, 0f, 0f));
			Arrows(Vector2.right);
			EngineLoop.Run(30); // up to speed
			// The dry stride is measured after 30 frames of acceleration and becomes the baseline
			// for every later ratio.
			float dry = Stride(w);
			Assert.True(EngineLoop.RunUntil(() => w.Player.transform.position.x > -9f, 120));
			EngineLoop.Run(30);
			// Inside the water, a stride must be 40 to 60 percent of the dry one.
			Assert.InRange(Stride(w), dry * 0.4f, dry * 0.6f);
			// Out of the first zone while in the second: still slowed; out of both: back to full speed.
			Assert.True(EngineLoop.RunUntil(() => w.Player.transform.position.x > 3f, 300));
			Assert.InRange(Stride(w), dry * 0.4f, dry * 0.6f);
			Assert.True(EngineLoop.RunUntil(() => w.Player.transform.position.x > 8f, 300));
			// Ninety frames after leaving both zones, to regain full speed before measuring.
			EngineLoop.Run(90);
			// Back on dry ground, the stride must be within 5 percent of the dry baseline.
			Assert.InRange(Stride(w), dry * 0.95f, dry * 1.05f);
			NoErrors();
		}
	
		[Fact]
		public void Butterfly_LandedStaysUntilTheRunningPlayerComesNearThenFliesAroundItsSpot()
		{
			Butterfly fly = null;
			World w = BuildWorld(x =>
			{
				fly = At<Butterfly>("Butterfly", x.Root, new Vector3(12f, 3f, 0f));
				fly.startLanded = true;
				fly.firstScareDistance = 4f;
				fly.wing1 = Child<MeshFilter>("Wing1", fly.transform).transform;
				fly.wing2 = Child<MeshFilter>("Wing2", fly.transform).transform;
			});
			Vector3 landed = fly.transform.position;
			// A landed butterfly sits 2.825 below where it was placed; the last argument compares
			// the values to 3 decimals.
			Assert.Equal(3f - 2.825f, landed.y, 3);
			EngineLoop.Run(300); // nobody near: it stays on the ground (it has never flown)
			Assert.Equal(landed, fly.transform.position);

			// x=10 is 2 units from the butterfly along x, within its firstScareDistance of 4.
			WalkTo(w, new Vector3(10f, 0f, 0f));
			EngineLoop.Run(120);
			Assert.True(fly.transform.position.y > landed.y + 0.5f, "it did not take off");
			// Ten checks, 60 frames apart. Each keeps the butterfly horizontally within
			// targetPosRadius plus 2 of its placed spot, and between 3 below and 2 above it.
			for (int i = 0; i < 10; i++)
			{
				EngineLoop.Run(60);
				Vector3 d = fly.transform.position - new Vector3(12f, 3f, 0f);
				Assert.True(new Vector2(d.x, d.z).magnitude < fly.targetPosRadius + 2f && d.y > -3f && d.y < 2f, "it flew away from its spot: " + d);
			}
			NoErrors();
		}
	
		[Fact]
		public void BackgroundOrbBot_WalksItsTargetsAgainWhenThePlayerComesBack()
		{
			Bullet_BackgroundOrbBotMoveLogic walk = null;
			World w = BuildWorld(x =>
			{
				// The trigger box is placed at x=6, the point the player walks to, and it drives
				// the move logic for a separate Bot node at z=20.
				walk = Box("BotTrigger", x.Root, new Vector3(6f, 0.5f, 0f), new Vector3(2f, 1f, 2f), true)
					.gameObject.AddComponent<Bullet_BackgroundOrbBotMoveLogic>();
				walk.followTransform = Node("Bot", x.Root, new Vector3(0f, 0f, 20f));
				walk.targets = new[] { Node("Target0", x.Root, new Vector3(-5f, 0f, 20f)), Node("Target1", x.Root, new Vector3(5f, 0f, 20f)) };
				// Half a second toward each target, after an initial delay of half a second.
				walk.timeTowardTarget = new[] { 0.5f, 0.5f };
				walk.initialDelay = 0.5f;
			});
			// Two passes. Leaving and re-entering the trigger must restart the walk from target 0,
			// not leave the bot at target 1.
			for (int pass = 0; pass < 2; pass++)
			{
				WalkTo(w, new Vector3(6f, 0f, 0f));
				// Exact position equality, so the bot must finish exactly on each target.
				Assert.True(EngineLoop.RunUntil(() => walk.followTransform.position == walk.targets[0].position, 60), "the walk did not start");
				Assert.True(EngineLoop.RunUntil(() => walk.followTransform.position == walk.targets[1].position, 60), "the walk did not go on");
				WalkTo(w, Vector3.zero);
			}
			NoErrors();
		}

		[Fact]
		public void BombBeetle_StompedOutOfTheSandCarriedAndStompedItExplodesAtTheBoss()
		{
			World w = BuildWorld();
			Vector3 center = new Vector3(0f, 0f, 8f);
			BombBeetle beetle = Beetle(center); // the player stands in its arena: it comes up 5.5 s later
			BossTransversium boss = beetle.bossTransversium;
			BossHelpers.Activate(beetle);
			Assert.True(EngineLoop.RunUntil(() => beetle.state == BombBeetle.MyState.inSand, 400));
			// This overload takes a function, so the walk follows the marker as it moves under the
			// sand; 1f is passed as the last argument.
			WalkTo(w, () => beetle.underSandMarker.position, 1f);
			TapAction(); // a stomp by the crawling marker pops it out
			Assert.True(EngineLoop.RunUntil(() => beetle.state == BombBeetle.MyState.flying, 60));
			WalkTo(w, () => beetle.orb.transform.position, 1f);
			PickUp(w, beetle.orb);
			Assert.True(EngineLoop.RunUntil(() => beetle.state == BombBeetle.MyState.carried, 30));
			// Carries the bomb back to the arena center before the stomp that sets it off.
			WalkTo(w, center, 5f);
			TapAction();
			Assert.True(EngineLoop.RunUntil(() => beetle.state == BombBeetle.MyState.exploded, 60));

			Vector3 d = beetle.explosion.transform.position - w.Player.transform.position;
			// The blast is checked horizontally against the player's position, within 1.5.
			Assert.True(new Vector2(d.x, d.z).magnitude < 1.5f, "it went off away from the player: " + d);
			Assert.Null(w.Player.GetCarriedOrb());
			Assert.Equal(beetle.orb, beetle.orbContainer.GetOrb()); // the bomb's orb is back in its socket
			Assert.False(beetle.bombTransform.gameObject.activeSelf);
			Assert.True(beetle.explosion.activeSelf && beetle.explosion.GetComponent<ParticleSystem>().isPlaying);
			Assert.Equal(beetle.explosionLightIntensity, beetle.explosionLight.intensity);
			// The damage counter and the boss state are compared together as one tuple.
			Assert.Equal((1, BossTransversium.MyState.damaged), (boss.GetDamageCounter(), boss.GetBossState())); // it woke the boss
			EngineLoop.Run(60);
			Assert.Equal(0f, beetle.explosionLight.intensity); // the flash has faded
			Assert.True(EngineLoop.RunUntil(() => beetle.state == BombBeetle.MyState.hidden, 200)); // until the boss calls it up again
			NoErrors();
		}
	
		/// <summary>
		/// When leftTaken is true, another orb already fills the left container, so the thief must
		/// use the right one; otherwise the left one is free.
		/// </summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void OrbThief_TakesTheCarriedOrbAndDropsItIntoAFreeContainer(bool leftTaken)
		{
			OrbGrabber thief = null;
			OrbContainer left = null, right = null;
			Orb orb = null;
			World w = BuildWorld(x =>
			{
				orb = OrbAtHand(x);
				left = NewContainer("Left", x.Root, new Vector3(16f, 0f, -3f), "left");
				right = NewContainer("Right", x.Root, new Vector3(16f, 0f, 3f));
				if (leftTaken)
					NewOrb("OtherOrb", x.Root, new Vector3(16f, 1f, -3f), null, "left");
				thief = Thief(x.Root, new Vector3(8f, 0f, 0f), left, right);
			});
			OrbContainer free = leftTaken ? right : left;
			PickUp(w, orb);
			WalkTo(w, new Vector3(8f, 0f, 0f), 1f);
			// Checked right after the walk ends: the thief has already taken the orb from the
			// player.
			Assert.Null(w.Player.GetCarriedOrb());
			Assert.True(thief.IsOrbGrabbed());
			Assert.Equal(orb, thief.GetOrb());
			Assert.True(EngineLoop.RunUntil(() => free.GetOrb() == orb, 900), "the orb was not dropped into the free container");
			// Two frames let the orb settle onto the attach point before the exact comparison.
			EngineLoop.Run(2);
			Assert.Equal(free.orbAttachPos.position, orb.transform.position);
			// The other container must not have received the stolen orb.
			Assert.NotEqual(orb, (leftTaken ? left : right).GetOrb());
			NoErrors();
		}
	
		[Fact]
		public void OrbBot_WithAnOrbFollowsThePlayerAndDocksInTheSocketItPasses()
		{
			Gameplay.OrbBot bot = null;
			OrbRobotKeyHole socket = null;
			Orb orb = null;
			World w = BuildWorld(x =>
			{
				orb = OrbAtHand(x);
				bot = Bot(x.Root, new Vector3(5f, 0f, 0f));
				socket = BotSocket(x.Root, new Vector3(5f, 0f, 15f));
			});
			Gameplay.OrbBot docked = null;
			// Records which bot the socket reports as docked; null means none yet.
			socket.botAttachedEvent += b => docked = b;

			// Without an orb the bot stays where it is.
			WalkTo(w, new Vector3(-6f, 0f, 0f));
			EngineLoop.Run(60);
			// Exact equality: without an orb the bot has not moved at all.
			Assert.Equal(new Vector3(5f, 0f, 0f), bot.transform.position);

			WalkTo(w, new Vector3(0f, 0f, 1.5f), 0.3f);
			PickUp(w, orb);
			PutDown(w, bot.orbContainer);
			WalkTo(w, new Vector3(-8f, 0f, -5f));
			EngineLoop.Run(120);
			float gap = Vector3.Distance(bot.transform.position, w.Player.transform.position);
			// The gap must be at least 2 and no more than the bot's trackMinimumThreshold.
			Assert.InRange(gap, 2f, bot.trackMinimumThreshold);

			// Walking past the socket, the bot turns off to it and docks with its orb.
			WalkTo(w, new Vector3(5f, 0f, 20f));
			Assert.True(EngineLoop.RunUntil(() => docked == bot, 300), "the bot did not dock");
			// A docked bot sits exactly at the socket's attach position, and its orb now counts as
			// the socket's.
			Assert.Equal(socket.GetAttachPosition(), bot.transform.position);
			Assert.Equal(orb, socket.GetOrb());
			NoErrors();
		}
	
		[Fact]
		public void ContainerHatch_OrbLeftInItsContainerIsLoweredAndShutInWhenThePlayerWalksOff()
		{
			OrbContainerHatch hatch = null;
			Orb orb = null;
			World w = BuildWorld(x =>
			{
				orb = OrbAtHand(x);
				hatch = At<SkinnedMeshRenderer>("Hatch", x.Root, new Vector3(6f, 0f, 0f)).gameObject.AddComponent<OrbContainerHatch>();
				// The container sits at the hatch's own position, and the trigger is a 5 by 2 by 5
				// box one unit above it.
				hatch.orbContainer = NewContainer("HatchContainer", hatch.transform, hatch.transform.position);
				hatch.trigger = TriggerBox("HatchTrigger", hatch.transform, Vector3.up, new Vector3(5f, 2f, 5f));
				hatch.containerCurve = hatch.hatchCurve = Ramp();
			});
			// The container's starting local position, used as the reference for the lowering
			// check.
			Vector3 up = hatch.orbContainer.transform.localPosition;
			PickUp(w, orb);
			PutDown(w, hatch.orbContainer);
			// (0,0,-4) lies outside the trigger around the hatch at x=6, so the player has walked
			// off.
			WalkTo(w, new Vector3(0f, 0f, -4f));
			EngineLoop.Run(120);
			// Once shut in, the container no longer accepts put-downs, sits exactly
			// orbLowerDistance lower and still holds the orb.
			Assert.True(hatch.orbContainer.disablePutDown);
			Assert.Equal(up + Vector3.down * hatch.orbLowerDistance, hatch.orbContainer.transform.localPosition);
			Assert.Equal(orb, hatch.orbContainer.GetOrb());
			NoErrors();
		}
	
		[Fact]
		public void Transporter_BothBotsDockedWithOrbsAwakenItAndTheSecondDockingSaves()
		{
			// Writes a save at orbBotAndBridges before building, so the world loads at that stage.
			UiHelpers.WriteProgress(new Welbelor.Save.SaveSystem.GameProgressData
			{
				gameState = LoadGameStateSystem.GameStates.orbBotAndBridges, maxGameState = LoadGameStateSystem.GameStates.orbBotAndBridges,
			});
			Transporter tr = null;
			Gameplay.OrbBot right = null, left = null;
			Orb orb = null;
			World w = BuildWorld(x =>
			{
				orb = OrbAtHand(x);
				right = Bot(x.Root, new Vector3(6f, 0f, 4f));
				left = Bot(x.Root, new Vector3(-6f, 0f, 4f));
				// Tags the right bot's container with "right_bot", so the next line's orb begins
				// inside it.
				Scenes.Guid(right.GetComponentInChildren<OrbContainer>().gameObject, "right_bot");
				NewOrb("TransversiumOrb", x.Root, new Vector3(6f, 1f, 4f), null, "right_bot");
				tr = Transporter(x, new Vector3(0f, 0f, 15f));
			});
			Assert.Equal(global::Transporter.TransporterState.DORMANT, tr.GetState());

			// The bridges bot follows the player carrying an orb to its keyhole and docks: the save moves on to the cloak part.
			PickUp(w, orb);
			WalkTo(w, new Vector3(5f, 0f, 20f));
			Assert.True(EngineLoop.RunUntil(() => tr.orbRobotKeyHoleRight.GetOrbBot() == right, 400), "the right bot did not dock");
			UiHelpers.WaitSaved();
			Assert.Equal(LoadGameStateSystem.GameStates.orbBotAndCloak, UiHelpers.ReadProgress().savedData.gameState);
			// One docked bot is not enough: the transporter stays dormant.
			Assert.Equal(global::Transporter.TransporterState.DORMANT, tr.GetState());

			// The second bot gets the other orb and docks on the left: the transporter awakens and the game saves.
			PutDown(w, left.orbContainer);
			WalkTo(w, new Vector3(-5f, 0f, 20f));
			Assert.True(EngineLoop.RunUntil(() => tr.GetState() != global::Transporter.TransporterState.DORMANT, 400), "the transporter did not awaken");
			Assert.Equal(global::Transporter.TransporterState.AWAKEN, tr.GetState());
			Assert.Equal(left, tr.orbRobotKeyHoleLeft.GetOrbBot());
			// Both bots' lid states read true once both are docked.
			Assert.True(left.GetLidState() && right.GetLidState());
			UiHelpers.WaitSaved();
			var saved = UiHelpers.ReadProgress().savedData;
			Assert.Equal(LoadGameStateSystem.GameStates.transporterAwakens, saved.gameState);
			// Both the current and the maximum game state must have moved to transporterAwakens.
			Assert.Equal(LoadGameStateSystem.GameStates.transporterAwakens, saved.maxGameState);
			Assert.False(saved.IsSwitchOn(LoadGameStateSystem.GameStateSwitches.OrbBotBridgeLeftBehind));

			// Once the awaken clip has played, the transporter docks and waits for the player on its plate.
			Assert.True(EngineLoop.RunUntil(() => tr.GetState() == global::Transporter.TransporterState.WAITING_FOR_TAKEOFF, 300));
			NoErrors();
		}

		[Fact]
		public void Transporter_StartsDockedWithItsTendonWallFetchedLater()
		{
			Transporter tr = null;
			World w = BuildWorld(x =>
			{
				tr = Transporter(x, new Vector3(0f, 0f, 15f));
				// startDocked is set on the transporter. The two bots are made at its position,
				// deactivated and assigned to its private fields by name.
				tr.startDocked = true;
				foreach (string side in new[] { "_orbBotLeft", "_orbBotRight" })
				{
					Gameplay.OrbBot bot = Bot(x.Root, new Vector3(0f, 0f, 15f));
					bot.gameObject.SetActive(false); // the transporter wakes its docked bots
					Set(tr, side, bot);
				}
				tr.tendonsRenderer = null; // the wall lies in a part of the level that appears later
				// The tendon wall is given only as a guid reference, and no object with that guid
				// exists yet.
				tr.tendonsRendererRef = new GuidReference("tendon_wall");
			});
			// Starting docked, the transporter must be waiting for takeoff within 30 frames.
			Assert.True(EngineLoop.RunUntil(() => tr.GetState() == global::Transporter.TransporterState.WAITING_FOR_TAKEOFF, 30));
			MeshRenderer wall = Renderer<MeshRenderer>("TendonWall", w.Root);
			// The wall is created and tagged only now. Five frames later it must be disabled, so
			// the reference is resolved after the wall appears.
			Scenes.Guid(wall.gameObject, "tendon_wall");
			EngineLoop.Run(5);
			Assert.False(wall.enabled);
			NoErrors();
		}

		[Fact]
		public void Lift_OneWayOrbLiftStopsWhereItIsWhenTheOrbIsTaken()
		{
			Lift lift = null;
			OrbSwitch sw = null;
			Orb orb = null;
			World w = BuildWorld(x =>
			{
				orb = OrbAtHand(x);
				sw = Switch("Switch", x.Root, new Vector3(4f, 0f, 0f));
				lift = Lift(x.Root, new Vector3(5f, 0f, 10f), new Vector3(25f, 0f, 10f));
				lift.orbSwitch = sw;
				// With onlyMoveOneWay set, removing the orb pauses the lift instead of sending it
				// back.
				lift.onlyMoveOneWay = true;
			});
			PickUp(w, orb);
			PutDown(w, sw.GetComponent<OrbContainer>());
			// The lift must start moving within 5 frames of the orb going in.
			Assert.True(EngineLoop.RunUntil(() => lift.CurrentState == Lift.LiftState.move, 5));
			EngineLoop.Run(30);
			PickUp(w, orb);
			Assert.Equal(Lift.LiftState.paused, lift.CurrentState);
			Vector3 stopped = lift.liftBlock.position;
			// Stopped more than one unit from each station, so the pause really happened mid-way.
			Assert.True(stopped.x > lift.target1.liftPoint.position.x + 1f && stopped.x < lift.target2.liftPoint.position.x - 1f);
			EngineLoop.Run(60);
			// Sixty more frames without the orb: the block must not move.
			Assert.Equal(stopped, lift.liftBlock.position);

			PutDown(w, sw.GetComponent<OrbContainer>()); // goes on to the far station, never back
			Assert.True(EngineLoop.RunUntil(() => lift.CurrentState == Lift.LiftState.idle, 600));
			Assert.Equal(lift.target2.liftPoint.position, lift.liftBlock.position);
			NoErrors();
		}
	
		[Fact]
		public void Lift_PathLiftGoesOnFromWhereItStoppedWhenTheOrbIsPutBack()
		{
			Lift lift = null;
			OrbSwitch sw = null;
			Orb orb = null;
			World w = BuildWorld(x =>
			{
				orb = OrbAtHand(x);
				sw = Switch("Switch", x.Root, new Vector3(4f, 0f, 0f));
				Vector3 a = new Vector3(5f, 0f, 10f), b = new Vector3(25f, 0f, 10f);
				lift = Lift(x.Root, a, b);
				lift.orbSwitch = sw;
				lift.onlyMoveOneWay = true;
				// The path starts at station a. P0 adds no offset and P1 is offset by b-a from the
				// path's origin, so P1 lands at station b. With a pathCurve from Ramp, the trip
				// takes 4 time units.
				lift.smoothPath = At<SmoothPath>("Path", lift.transform, a);
				lift.smoothPath.transforms.Add(Node("P0", lift.smoothPath.transform, Vector3.zero));
				lift.smoothPath.transforms.Add(Node("P1", lift.smoothPath.transform, b - a));
				lift.pathTime = 4f;
				lift.pathCurve = Ramp();
			});
			PickUp(w, orb);
			PutDown(w, sw.GetComponent<OrbContainer>());
			Assert.True(EngineLoop.RunUntil(() => lift.CurrentState == Lift.LiftState.move, 5));
			EngineLoop.Run(60);
			PickUp(w, orb);
			Assert.Equal(Lift.LiftState.paused, lift.CurrentState);
			Vector3 stopped = lift.liftBlock.position;
			Assert.True(stopped.x > lift.target1.liftPoint.position.x + 1f && stopped.x < lift.target2.liftPoint.position.x - 1f);

			PutDown(w, sw.GetComponent<OrbContainer>());
			EngineLoop.Run(2);
			// Two frames after the orb is put back, the block must still be within 0.5 of where it
			// stopped, so the path resumes instead of restarting.
			Assert.True(Vector3.Distance(stopped, lift.liftBlock.position) < 0.5f, "the lift jumped from " + stopped + " to " + lift.liftBlock.position);
			Assert.True(EngineLoop.RunUntil(() => lift.CurrentState == Lift.LiftState.idle, 600));
			NoErrors();
		}
	
		[Fact]
		public void Lift_CarriesThePlayerStandingOnIt()
		{
			Lift lift = null;
			World w = BuildWorld(x =>
			{
				lift = Lift(x.Root, new Vector3(5f, 0f, 10f), new Vector3(15f, 0f, 10f));
				lift.useTimer = true; // shuttles on its own after two idle seconds
			}, new Vector3(6f, 0.25f, 10f));
			// The lift's moving ground must already be registered as the player's ground when play
			// begins.
			Assert.Same(lift.movingGround, w.Player.GetCurrentMovingGround());
			Assert.True(EngineLoop.RunUntil(() => lift.CurrentState == Lift.LiftState.move, 200));
			Assert.True(EngineLoop.RunUntil(() => lift.CurrentState == Lift.LiftState.idle, 300));
			Assert.Equal(lift.target2.liftPoint.position, lift.liftBlock.position);
			Vector3 offset = w.Player.transform.position - lift.liftBlock.position;
			// Only horizontal drift is checked; the player must stay within 0.5 of the block.
			Assert.True(new Vector2(offset.x, offset.z).magnitude < 0.5f, "the player was left behind at " + w.Player.transform.position);
			NoErrors();
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void Slope_SteppingOffMidRiseTurnsTheClipAroundWhereItWas(bool reverseClips)
		{
			SlopeScaler slope = null;
			PressurePlate plate = null;
			World w = BuildWorld(x =>
			{
				plate = Plate(x.Root, new Vector3(4f, 0f, 0f));
				// lockAfterUse is false, so the plate comes back up when the player steps off.
				plate.lockAfterUse = false;
				slope = At<SlopeScaler>("Slope", x.Root, new Vector3(4f, 0f, 8f));
				slope.pressurePlate = plate;
				slope.doorCollider = Box("SlopeDoor", slope.transform, new Vector3(4f, 0.5f, 6f), Vector3.one);
				slope.animator = slope.gameObject.AddComponent<Animator>();
				slope.animator.speed = 0.5f; // a two-second rise
				// The controller is given just the listed state names, no clips.
				slope.animator.runtimeAnimatorController = new RuntimeAnimatorController();
				foreach (string state in reverseClips ? new[] { "Activate", "Deactivate", "ActivateReverse", "DeactivateReverse" } : new[] { "Activate", "Deactivate" })
					slope.animator.runtimeAnimatorController.AddState(state);
			});
			Animator anim = slope.animator;
			WalkTo(w, plate.transform.position);
			Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Activate"));

			// Off the plate before the rise has played out.
			float riseAt = 0f;
			Arrows(Vector2.left);
			// Polls frame by frame and keeps the last normalized time seen while Activate was
			// still playing, so riseAt is the point where the rise was cut off.
			Assert.True(EngineLoop.RunUntil(() =>
			{
				AnimatorStateInfo rise = anim.GetCurrentAnimatorStateInfo(0);
				if (!rise.IsName("Activate"))
					return true;
				riseAt = rise.normalizedTime;
				return false;
			}, 120));
			Arrows(Vector2.zero);
			// Requires the cut to fall between 10 and 90 percent of the rise.
			Assert.InRange(riseAt, 0.1f, 0.9f);

			// The reverse clip takes up the pose where the rise left it, less its 0.2 s blend; without reverse
			// clips the lowering clip starts at the point that retraces the rise.
			AnimatorStateInfo back = anim.GetCurrentAnimatorStateInfo(0);
			Assert.True(back.IsName(reverseClips ? "ActivateReverse" : "Deactivate"));
			// Example: riseAt 0.4 gives ActivateReverse at 0.4 (1-0.4-0.2), or Deactivate at 0.6.
			// A tolerance of 0.03 either way is allowed.
			float from = 1f - riseAt - (reverseClips ? 0.2f : 0f);
			Assert.InRange(back.normalizedTime, from - 0.03f, from + 0.03f);
			// Waits for moveFrac to reach exactly 0, meaning the slope is fully lowered.
			Assert.True(EngineLoop.RunUntil(() => slope.moveFrac == 0f, 120));
			NoErrors();
		}

		[Fact]
		public void SlidingBlocksDoor_AStompOnItsPlateLowersAnEvenNumberOfBlocks()
		{
			SlidingBlocksSolidDoor door = null;
			World w = BuildWorld(x =>
			{
				door = At<SlidingBlocksSolidDoor>("SlidingBlocksDoor", x.Root, new Vector3(4f, 0f, 10f));
				door.pressurePlateInteractive = NewStompPlate("Plate", x.Root, new Vector3(3f, 0f, 0f));
				// Four blocks start at y=1. With moveDownDistance 2 and linear curves, each should
				// end at y=-1.
				door.blocks = new Transform[4];
				for (int i = 0; i < 4; i++)
					door.blocks[i] = Box("Block" + i, door.transform, new Vector3(2.5f + i, 1f, 10f), Vector3.one).transform;
				door.blocksCurve = door.closeBlocksCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
				door.moveDownDistance = 2f;
			});
			WalkTo(w, new Vector3(3f, 0f, 0f));
			TapAction();

			// Three waves (block 0, blocks 1 and 2, block 3), each half a second after the last, slide for 2.5 s.
			Assert.True(EngineLoop.RunUntil(() => door.blocks[3].position.y < 1f - 1.99f, 400), "the last block did not come down");
			for (int i = 0; i < 4; i++)
				Assert.Equal(-1f, door.blocks[i].position.y, 3);
			NoErrors();
		}

		[Fact]
		public void Slope_ALoadedCompletedSlopeWithoutAnAnimatorStandsUp()
		{
			SlopeScaler slope = null;
			BoxCollider walkway = null;
			BuildWorld(x =>
			{
				slope = At<SlopeScaler>("Slope", x.Root, new Vector3(4f, 0f, 8f));
				slope.pressurePlate = Plate(x.Root, new Vector3(4f, 0f, 0f));
				slope.doorCollider = Box("SlopeDoor", slope.transform, new Vector3(4f, 0.5f, 6f), Vector3.one);
				walkway = Box("Walkway", slope.transform, new Vector3(4f, 0.5f, 8f), Vector3.one);
				slope.collidersWhenUp = new Collider[] { walkway };
			});
			// Its walkway collider is in collidersWhenUp and starts disabled, because the slope
			// starts down.
			Assert.False(walkway.enabled); // it starts down

			// LoadCompleted puts the slope straight into its finished pose with no animator. The
			// checks that follow confirm moveFrac 1, unit scale, the walkway enabled and the door
			// collider disabled.
			slope.LoadCompleted();
			EngineLoop.Run(2);
			Assert.Equal(1f, slope.moveFrac);
			Assert.Equal(Vector3.one, slope.transform.localScale);
			Assert.True(walkway.enabled);
			Assert.False(slope.doorCollider.enabled);
			NoErrors();
		}
	}
}
