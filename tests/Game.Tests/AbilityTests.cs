/*
 * Each test builds a small world through BuildWorld's setup lambda, keeps references to the
 * objects it placed, then drives the player and input (PickUp, WalkTo, TapAction, Arrows, Action)
 * and advances frames with EngineLoop before asserting gameplay state. Frame counts passed to Run
 * or RunUntil are budgets long enough for an animation or physics step to settle, and RunUntil's
 * bool result becomes the failure message. Every test ends with NoErrors, so an exception logged
 * during any frame fails it even when every gameplay assertion passed.
 */
using UnityEngine;
using Xunit;
using static Game.Tests.PuzzleHelpers;
using static Game.Tests.WorldHelpers;

namespace Game.Tests
{
	/// <summary>The orb abilities (reveal, cloak, teleport, bullet) and the pull mechanic.</summary>
	public class AbilityTests : EngineTest
	{
		/// <summary>
		/// Joins all logged exceptions into the failure message, so a failing test shows every
		/// exception its frames raised, not only the first.
		/// </summary>
		static void NoErrors()
		{
			Assert.True(EngineLoop.LoggedExceptions.Count == 0, string.Join("\n", EngineLoop.LoggedExceptions));
		}

		[Fact]
		public void Reveal_CarriedOrbRevealsTheHiddenBridgeAndWall()
		{
			// Locals are declared outside the builder lambda so the objects it creates can still
			// be reached and asserted on once BuildWorld returns.
			Orb orb = null;
			OrbRevealAbility reveal = null;
			InvisibleBridge bridge = null, wall = null;
			World w = BuildWorld(x =>
			{
				orb = AbilityOrb(x.Root, new Vector3(0f, 0f, 1.5f), "socket", OrbAbility.OrbAbilityTypes.Transversium, Orb.GfxStyles.Transversium);
				reveal = RevealAbility(x.Root, orb, 4f);
				// The reveal area box is centred at x = 10 and is 10 wide, so it spans x = 5 to
				// 15; walking to x = 10 puts the carried orb inside it.
				Box("RevealArea", x.Root, new Vector3(10f, 0f, 0f), new Vector3(10f, 2f, 10f), true).gameObject.AddComponent<RevealObjectTrigger>();
				bridge = Box("HiddenBridge", x.Root, new Vector3(12f, -0.4f, 3f), new Vector3(2f, 0.2f, 4f)).gameObject.AddComponent<InvisibleBridge>();
				bridge.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Mat("InvisibleBridge");
				wall = Box("HiddenWall", x.Root, new Vector3(12f, 1f, -3f), new Vector3(4f, 2f, 0.5f), true).gameObject.AddComponent<InvisibleBridge>();
				wall.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Mat("InvisibleWall");
				wall.invisibleWall = true;
			});
			var bridgeRenderer = bridge.GetComponent<Renderer>();
			var wallCollider = wall.GetComponent<Collider>();
			// Before the pickup, the reveal ability is registered globally, the hidden bridge
			// draws nothing and the hidden wall is a trigger that can be walked through.
			Assert.Same(reveal, Globals.orbRevealAbility);
			Assert.False(bridgeRenderer.enabled);
			Assert.True(wallCollider.isTrigger);

			PickUp(w, orb);
			EngineLoop.Run(2);
			Assert.False(wallCollider.isTrigger); // carried, the hidden wall is solid

			WalkTo(w, new Vector3(10f, 0f, 0f));
			// Thirty frames give the aura time to grow to full size before the shader value is
			// read.
			EngineLoop.Run(30);
			Assert.True(reveal.GetShowingAura());
			// The global vector packs the reveal sphere: xyz is its centre and w is the radius set
			// by RevealAbility (4).
			Vector4 ability = Shader.GetGlobalVector("_TransversiumAbility");
			Assert.Equal(4f, ability.w, 3);
			// Vector3.Distance takes the Vector4 through its implicit conversion, which drops w
			// and compares only the centre.
			Assert.True(Vector3.Distance(ability, orb.transform.position) < 0.1f, "the reveal sphere is not at the orb: " + ability);
			Assert.True(bridgeRenderer.enabled);
			NoErrors();
		}
	
		[Fact]
		public void Cloak_StompInsideACloakedBlockTogglesEveryBlock()
		{
			Orb orb = null;
			CloakToggleObject room = null, wall = null;
			World w = BuildWorld(x =>
			{
				orb = AbilityOrb(x.Root, new Vector3(0f, 0f, 1.5f), "socket", OrbAbility.OrbAbilityTypes.Cloak, Orb.GfxStyles.Cloak);
				Scenes.Guid(orb.gameObject, "cloak_orb");
				CloakAbility(x.Root, orb);
				room = CloakBlock("CloakRoom", x.Root, new Vector3(6f, 1.5f, 0f), new Vector3(4f, 3f, 4f), true, "cloak_orb");
				wall = CloakBlock("CloakWall", x.Root, new Vector3(6f, 1f, 8f), new Vector3(4f, 2f, 1f), false, "cloak_orb");
			});
			// The colliders are cached before the toggle so the same components are checked
			// afterwards.
			Collider roomSolid = room.myCollider, wallSolid = wall.myCollider;
			// The room is built cloaked (true), so its collider starts off; the wall is built
			// uncloaked, so its collider starts on.
			Assert.True(room.IsCloaked() && !roomSolid.enabled);
			Assert.True(!wall.IsCloaked() && wallSolid.enabled);

			PickUp(w, orb);
			// The room is centred at x = 6 and is 4 wide (x = 4 to 8), so standing at x = 6 puts
			// the player inside the cloaked block when the tap lands.
			WalkTo(w, new Vector3(6f, 0f, 0f)); // into the cloaked room
			TapAction();
			// Ninety frames let the toggle finish before both blocks are checked: each block swaps
			// state, not just the one the player stands in.
			EngineLoop.Run(90);
			Assert.False(room.IsCloaked());
			Assert.True(roomSolid.enabled);
			Assert.True(wall.IsCloaked());
			Assert.False(wallSolid.enabled);
			// The voxel visuals follow: the wall is fully cloaked (-1), the room solid (0).
			Assert.Equal(-1f, wall.cloakifyNew[0].cloakify);
			Assert.Equal(0f, room.cloakifyNew[0].cloakify);
			NoErrors();
		}
	
		[Fact]
		public void Cloak_ABlockPlacedCloakedShowsCloakedFromItsFirstFrame()
		{
			CloakToggleObject block = null;
			BuildWorld(x =>
			{
				Orb orb = AbilityOrb(x.Root, new Vector3(0f, 0f, 1.5f), "socket", OrbAbility.OrbAbilityTypes.Cloak, Orb.GfxStyles.Cloak);
				Scenes.Guid(orb.gameObject, "cloak_orb");
				CloakAbility(x.Root, orb);
				block = CloakBlock("CloakRoom", x.Root, new Vector3(6f, 1.5f, 0f), new Vector3(4f, 3f, 4f), true, "cloak_orb");
				// Deactivated during the build, so the block wakes only when it is switched on
				// after BuildWorld returns.
				block.gameObject.SetActive(false);
			});
			// Placed later, as a streamed part is: once awake, its first frame already shows it fully cloaked.
			block.gameObject.SetActive(true);
			// The block is enabled once it has woken; the 10-frame budget bounds that wait.
			Assert.True(EngineLoop.RunUntil(() => block.enabled, 10), "the block did not wake");
			EngineLoop.Run(1);
			// A single frame after waking, the block already reports fully cloaked, with no fade
			// in from solid.
			Assert.Equal(1f, block.GetCloakedFrac());
			Assert.Equal(-1f, block.cloakifyNew[0].cloakify);
			NoErrors();
		}
	
		[Fact]
		public void Hologram_OrbFarAwayTeleportsIntoTheEggAndToThePlayer()
		{
			Orb orb = null;
			OrbEgg egg = null;
			World w = BuildWorld(x =>
			{
				orb = AbilityOrb(x.Root, new Vector3(20f, 0f, 20f), "far_socket", OrbAbility.OrbAbilityTypes.Hologram, Orb.GfxStyles.Hologram);
				HologramAbility(x.Root, orb);
				egg = Egg(x.Root, new Vector3(3f, 0f, 0f));
			});
			// The far socket is captured before the teleport, because the orb leaves it.
			OrbContainer farSocket = orb.GetCurrentOrbContainer();
			Assert.NotNull(farSocket);
			// The unlocked ability makes the egg grow in.
			Assert.True(EngineLoop.RunUntil(egg.IsActive, 400), "the egg did not appear");

			// The egg sits at x = 3; standing at x = 1.5 puts the player beside it for the tap.
			WalkTo(w, new Vector3(1.5f, 0f, 0f));
			TapAction();
			Assert.True(EngineLoop.RunUntil(() => w.Player.IsOrbFullyCarried() && w.Player.GetCarriedOrb() == orb, 120), "the orb did not come");
			// After the teleport the orb is in no container at all, and the far socket is empty.
			Assert.Null(farSocket.GetOrb());
			Assert.Null(orb.GetCurrentOrbContainer());
			Assert.True(egg.IsHidden());
			// The orb must sit at the player's carry point within 0.01.
			Assert.True(Vector3.Distance(orb.transform.position, w.Player.orbCarryTransform.position) < 0.01f);
			NoErrors();
		}
	
		[Fact]
		public void RemoteEgg_WalkingWithTheJoystickOrbRollsTheEggThatWayAndUpTheWall()
		{
			PullPhysicsOrb stick = null;
			RemoteControlledOrbEggNew egg = null;
			World w = BuildWorld(x =>
			{
				HologramAbility(x.Root, AbilityOrb(x.Root, new Vector3(20f, 0f, 20f), "far_socket", OrbAbility.OrbAbilityTypes.Hologram, Orb.GfxStyles.Hologram));
				stick = PullBase(x.Root, new Vector3(-1.5f, 0f, 0f), "egg_stick");
				egg = RemoteEgg(x.Root, new Vector3(-10f, 0f, -10f), stick);
				Box("Wall", x.Root, new Vector3(-4f, 5f, -10f), new Vector3(2f, 10f, 6f)); // its face at x = -5
			});
			// Taken from the rigidbody so the movement check below uses the physics position.
			Vector3 start = egg.myRigidbody.position;

			PickUp(w, stick.pullOrb);
			Arrows(Vector2.right); // the tether pulls the player back left: the egg rolls right
			EngineLoop.Run(60);
			Vector3 moved = egg.myRigidbody.position - start;
			// A roll to the right must be more than 1.5 units along x with less than 0.01 of drift
			// on y or z, so the egg stayed on the floor and on its line.
			Assert.True(moved.x > 1.5f && Mathf.Abs(moved.y) < 0.01f && Mathf.Abs(moved.z) < 0.01f, "the egg did not roll right: " + moved);
			// On the floor, only the colliders of type Vertical are active.
			Assert.All(egg.orbEggColliders, c => Assert.Equal(c.type == RemoteControlledOrbEggCollider.ColliderType.Vertical, c.gameObject.activeSelf));

			// At the wall it turns onto the face and climbs on.
			Assert.True(EngineLoop.RunUntil(() => egg.myRigidbody.position.y > 3f, 120), "the egg did not climb the wall: " + egg.myRigidbody.position);
			// The wall is centred at x = -4 and is 2 wide, so its face is at x = -5; the range
			// -5.6 to -4.9 keeps the egg's centre against that face.
			Assert.InRange(egg.myRigidbody.position.x, -5.6f, -4.9f);
			// On the face, the egg's up points along -x, away from the wall, within 5 degrees.
			Assert.True(Vector3.Angle(egg.visuals.up, Vector3.left) < 5f, "the egg is not upright on the wall: " + egg.visuals.up);
			// On the wall the active set flips: only the Horizontal colliders are on.
			Assert.All(egg.orbEggColliders, c => Assert.Equal(c.type == RemoteControlledOrbEggCollider.ColliderType.Horizontal, c.gameObject.activeSelf));
			NoErrors();
		}
	
		[Fact]
		public void PistonOrbEgg_StompingThePlateLaunchesTheEggStandingOnThePiston()
		{
			PistonOrbEgg piston = null;
			RemoteControlledOrbEggNew egg = null;
			World w = BuildWorld(x =>
			{
				HologramAbility(x.Root, AbilityOrb(x.Root, new Vector3(20f, 0f, 20f), "far_socket", OrbAbility.OrbAbilityTypes.Hologram, Orb.GfxStyles.Hologram));
				egg = RemoteEgg(x.Root, new Vector3(-6f, 0f, 6f), PullBase(x.Root, new Vector3(-1.5f, 0f, 0f), "egg_stick"));
				// The piston is placed at the egg's own position (-6, 0, 6), so the egg starts
				// standing on it.
				piston = At<PistonOrbEgg>("Piston", x.Root, new Vector3(-6f, 0f, 6f));
				piston.pistonRigidBody = piston.gameObject.AddComponent<Rigidbody>();
				piston.pistonRigidBody.isKinematic = true;
				piston.trigger = TriggerBox("PistonTrigger", piston.transform, Vector3.up, new Vector3(2f, 2f, 2f));
				piston.wallColliders = Node("Walls", piston.transform, Vector3.zero).gameObject;
				piston.extendCurve = Ramp();
				piston.pressurePlateInteractive = NewStompPlate("Plate", x.Root, new Vector3(3f, 0f, 0f));
			});
			// The plate is at x = 3, so the tap there is the stomp that fires the piston.
			WalkTo(w, new Vector3(3f, 0f, 0f));
			TapAction();
			Assert.True(EngineLoop.RunUntil(() => egg.myRigidbody.position.y > 3f, 120), "the egg was not launched: " + egg.myRigidbody.position);
			NoErrors();
		}
	
		[Fact]
		public void Bullet_ShotFromThePadReflectsOffTheMirrorAndHitsTheSwitch()
		{
			Orb orb = null;
			Gameplay.OrbAndAbilities.BulletAbility ability = null;
			Gameplay.BulletSwitch sw = null;
			Door door = null;
			World w = BuildWorld(x =>
			{
				orb = AbilityOrb(x.Root, new Vector3(0f, 0f, 1.5f), "socket", OrbAbility.OrbAbilityTypes.Bullet, Orb.GfxStyles.Bullet);
				ability = BulletAbility(x.Root, orb);
				BulletPad(x.Root, new Vector3(0f, 0f, 4f));
				Mirror(x.Root, new Vector3(0f, 1.77f, 14f), new Vector3(-1f, 0f, 1f));
				sw = BulletSwitch("BulletSwitch", x.Root, new Vector3(9f, 1.77f, 14f));
				door = Door(x.Root, new Vector3(9f, 0f, 20f));
				door.bulletSwitch = sw;
			});
			// The first pooled bullet is the one the shot is expected to use.
			Gameplay.Bullet bullet = ability._bullets[0];
			int fired = 0, hits = 0;
			ability.bulletFired += () => fired++;
			sw.switchActivated += () => hits++;
			// The door half's closed position is kept so the opened position can be checked
			// against it.
			Vector3 closedL = door.doorL.localPosition;

			PickUp(w, orb);
			WalkTo(w, new Vector3(0f, 0f, 4f), 0.3f);
			// Pushing up for five frames turns the player toward +z, where the mirror stands at z
			// = 14.
			Arrows(Vector2.up);
			EngineLoop.Run(5); // face the mirror
			Arrows(Vector2.zero);
			Action(true);
			// Thirty frames of held action charge the shot before the release.
			EngineLoop.Run(30); // charge (a quarter second is enough)
			Action(false);
			EngineLoop.Run(1);
			// Exactly one bullet is fired by the release.
			Assert.Equal(1, fired);
			// The mirror's normal is (-1, 0, 1); a bullet moving along +z reflects to +x: d -
			// 2(d·n)n = (0,0,1) - (-1,0,1) = (1,0,0), which heads at the switch at x = 9 on the
			// same z and height.
			Assert.True(EngineLoop.RunUntil(() => bullet.GetCurrentDirection().x > 0.99f, 60), "the bullet was not reflected");
			Assert.True(EngineLoop.RunUntil(() => hits == 1, 60), "the bullet did not hit the switch");
			Assert.True(sw.IsSwitchOn());
			EngineLoop.Run(60);
			// Once the switch is on, the left door half slides left by moveDistance from its
			// closed position.
			Assert.Equal(closedL + Vector3.left * door.moveDistance, door.doorL.localPosition);
			// After the hit, the bullet has returned to its idle state.
			Assert.True(bullet.IsInIdleState()); // back in the pool
			NoErrors();
		}
	
		[Fact]
		public void Pull_WalkingAwayWithTheTetheredOrbDragsTheBlockAlongItsTrack()
		{
			PullPhysicsOrb pull = null;
			PullTranslater track = null;
			World w = BuildWorld(x =>
			{
				pull = PullBase(x.Root, new Vector3(0f, 0f, 1.5f), "pull_base");
				track = PullTrack(x.Root, pull, new Vector3(10f, 1f, 10f), new Vector3(16f, 1f, 10f));
			});
			// The block starts at the first end of its track.
			Assert.Equal(0f, track.GetFrac());

			PickUp(w, pull.pullOrb);
			Assert.True(EngineLoop.RunUntil(pull.IsPickedUp, 10));
			Arrows(Vector2.right); // walk away from the base: the tether pulls back, the block follows the pull
			EngineLoop.Run(60);
			float frac = track.GetFrac();
			// After 60 frames the block has moved partway, neither still at the start nor already
			// at the end.
			Assert.InRange(frac, 0.05f, 0.99f);
			// The block sits on the straight line between the targets: with targets (10,1,10) and
			// (16,1,10), a fraction of 0.5 places it at (13,1,10).
			Assert.Equal(Vector3.Lerp(track.target1.position, track.target2.position, frac), track.objectToTranslate.position);
			Assert.True(EngineLoop.RunUntil(() => track.GetFrac() >= 1f, 300), "the block did not reach the end of its track");
			// Input is released before the tap so the player stops pulling.
			Arrows(Vector2.zero);

			// Letting go: the orb springs back into its base and the block stays where it was pulled to.
			TapAction();
			Assert.True(EngineLoop.RunUntil(() => pull.orbContainer.GetOrb() == pull.pullOrb, 300), "the orb did not return to its base");
			Assert.Equal(track.target2.position, track.objectToTranslate.position);
			NoErrors();
		}
	
		[Fact]
		public void Reveal_HideAreaHidesTheAuraAndTheWallOpensWhenTheOrbIsPutDown()
		{
			Orb orb = null;
			OrbRevealAbility reveal = null;
			InvisibleBridge wall = null;
			OrbContainer socket = null;
			World w = BuildWorld(x =>
			{
				orb = AbilityOrb(x.Root, new Vector3(0f, 0f, 1.5f), "socket", OrbAbility.OrbAbilityTypes.Transversium, Orb.GfxStyles.Transversium);
				reveal = RevealAbility(x.Root, orb, 4f);
				Box("RevealArea", x.Root, new Vector3(10f, 0f, 0f), new Vector3(10f, 2f, 10f), true).gameObject.AddComponent<RevealObjectTrigger>();
				Box("HideArea", x.Root, new Vector3(13f, 0f, 0f), new Vector3(4f, 2f, 4f), true).gameObject.AddComponent<RevealObjectTrigger>().hideAura = true;
				wall = Box("HiddenWall", x.Root, new Vector3(12f, 1f, -3f), new Vector3(4f, 2f, 0.5f), true).gameObject.AddComponent<InvisibleBridge>();
				wall.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Mat("InvisibleWall");
				wall.invisibleWall = true;
				// A second empty socket at (8, 0, 3) is where the orb is put down later.
				socket = NewContainer("Socket2", x.Root, new Vector3(8f, 0f, 3f));
			});
			PickUp(w, orb);
			WalkTo(w, new Vector3(8f, 0f, 0f));
			// At x = 8 the player is inside the reveal area (x = 5 to 15) but outside the hide
			// area, which is centred at 13 and 4 wide (x = 11 to 15).
			Assert.True(reveal.GetShowingAura());
			WalkTo(w, new Vector3(13f, 0f, 0f));
			// At x = 13 the player is inside the hide area, so the aura is off even though the
			// reveal area still contains it.
			Assert.False(reveal.GetShowingAura());
			EngineLoop.Run(30);
			Assert.Equal(0.725f, Shader.GetGlobalVector("_TransversiumAbility").w, 3); // the ring has closed

			// While the orb is carried the hidden wall is solid; putting the orb down turns it
			// back into a trigger.
			Assert.False(wall.GetComponent<Collider>().isTrigger);
			PutDown(w, socket);
			EngineLoop.Run(2);
			Assert.True(wall.GetComponent<Collider>().isTrigger);
			NoErrors();
		}

		[Fact]
		public void Reveal_AHideAreaSwitchedOffTwiceWithThePlayerInsideOnceStillHidesTheAura()
		{
			Orb orb = null;
			OrbRevealAbility reveal = null;
			GameObject hideArea = null;
			World w = BuildWorld(x =>
			{
				orb = AbilityOrb(x.Root, new Vector3(0f, 0f, 1.5f), "socket", OrbAbility.OrbAbilityTypes.Transversium, Orb.GfxStyles.Transversium);
				reveal = RevealAbility(x.Root, orb, 4f);
				Box("RevealArea", x.Root, new Vector3(10f, 0f, 0f), new Vector3(10f, 2f, 10f), true).gameObject.AddComponent<RevealObjectTrigger>();
				hideArea = Box("HideArea", x.Root, new Vector3(13f, 0f, 0f), new Vector3(4f, 2f, 4f), true).gameObject;
				hideArea.AddComponent<RevealObjectTrigger>().hideAura = true;
			});
			PickUp(w, orb);
			WalkTo(w, new Vector3(13f, 0f, 0f));
			Assert.False(reveal.GetShowingAura());

			// The hide area is switched off with the player inside, the player walks out, and it is switched on
			// and off again.
			hideArea.SetActive(false);
			// Walking out to x = 8 leaves the switched-off hide area, and the aura shows again.
			WalkTo(w, new Vector3(8f, 0f, 0f));
			Assert.True(reveal.GetShowingAura());
			// The hide area is switched on and off with two frames between steps and left on, so
			// any enter or exit counting it keeps is exercised.
			hideArea.SetActive(true);
			EngineLoop.Run(2);
			hideArea.SetActive(false);
			EngineLoop.Run(2);
			hideArea.SetActive(true);

			WalkTo(w, new Vector3(13f, 0f, 0f));
			// Walking back in must still hide the aura after those toggles.
			Assert.False(reveal.GetShowingAura());
			NoErrors();
		}

		[Fact]
		public void Cloak_NoToggleWithoutTheOrbAndALoadedToggleAppliesAtOnce()
		{
			Orb orb = null;
			OrbCloakAbility cloak = null;
			CloakToggleObject room = null, wall = null;
			World w = BuildWorld(x =>
			{
				orb = AbilityOrb(x.Root, new Vector3(0f, 0f, 1.5f), "socket", OrbAbility.OrbAbilityTypes.Cloak, Orb.GfxStyles.Cloak);
				Scenes.Guid(orb.gameObject, "cloak_orb");
				cloak = CloakAbility(x.Root, orb);
				room = CloakBlock("CloakRoom", x.Root, new Vector3(6f, 1.5f, 0f), new Vector3(4f, 3f, 4f), true, "cloak_orb");
				wall = CloakBlock("CloakWall", x.Root, new Vector3(6f, 1f, 8f), new Vector3(4f, 2f, 1f), false, "cloak_orb");
			});
			// The player never picks the orb up, so the tap inside the room must change nothing.
			WalkTo(w, new Vector3(6f, 0f, 0f));
			TapAction();
			EngineLoop.Run(90);
			Assert.True(room.IsCloaked() && !wall.IsCloaked());
			Assert.False(cloak.GetToggleIsOn());

			cloak.LoadToggle(); // a loaded state with the blocks toggled
			// The loaded toggle applies at once, with no frames run: the blocks swap state and
			// colliders, and the wall is already fully cloaked.
			Assert.False(room.IsCloaked());
			Assert.True(room.myCollider.enabled);
			Assert.True(wall.IsCloaked());
			Assert.False(wall.myCollider.enabled);
			Assert.Equal(1f, wall.GetCloakedFrac());
			Assert.True(cloak.GetToggleIsOn());
			NoErrors();
		}
	
		[Fact]
		public void Turret_FiresTheBulletOrbAgainAndAgainUntilTheOrbIsTaken()
		{
			Orb orb = null;
			OrbTurret turret = null;
			Gameplay.BulletSwitch sw = null;
			World w = BuildWorld(x =>
			{
				orb = AbilityOrb(x.Root, new Vector3(0f, 0f, 1.5f), "socket", OrbAbility.OrbAbilityTypes.Bullet, Orb.GfxStyles.Bullet);
				BulletAbility(x.Root, orb);
				turret = Turret(x.Root, new Vector3(4f, 0f, 4f));
				sw = BulletSwitch("BulletSwitch", x.Root, new Vector3(14f, 1f, 4f)); // along the turret's right
				// With autoUnlock, the switch can be hit again, so the turret's later shots each
				// count.
				sw.autoUnlock = true; // switches itself off a second after each hit
			});
			int hits = 0;
			sw.switchActivated += () => hits++;
			// One shot every 1.5 seconds; the 400-frame budget below has to cover two hits.
			turret.shootInterval = 1.5f;

			PickUp(w, orb);
			PutDown(w, turret.orbContainer);
			// Placing the orb in the turret's container is what starts the firing.
			Assert.True(EngineLoop.RunUntil(() => hits == 2, 400), "the turret did not keep firing");

			// Once the orb is taken back, 300 more frames must add no hit beyond the two already
			// counted.
			PickUp(w, orb);
			EngineLoop.Run(300);
			Assert.Equal(2, hits);
			NoErrors();
		}
	}
}
