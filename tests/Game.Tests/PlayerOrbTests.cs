/*
 * Tests player movement and the things the player interacts with (stomp plates, jump pads, an
 * accelerator ring, a transporter key, and orbs with their containers) in a small world from
 * WorldHelpers. Input comes from simulated arrows, gamepad sticks and action presses, and the
 * engine is stepped frame by frame. Walk is the shared movement step: it holds a direction until a
 * condition holds, failing after 300 frames, then releases and waits 30 frames so that the player
 * comes to rest before the next check. JumpPad builds a charge-jump button inactive and activates
 * it only once all its fields are wired.
 */
using InControl;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Player movement, stomping plates, jump pads, carrying orbs - in the world of WorldHelpers.
	/// </summary>
	public class PlayerOrbTests : EngineTest
	{
		/// <summary>
		/// Hashed once so that the animator parameter is read by id rather than by its string.
		/// </summary>
		static readonly int SpeedParam = Animator.StringToHash("_speed");

		static Animator PlayerAnimator(World w) => w.Player.playerAnimation.GetComponent<Animator>();

		/// <summary>Walks the player with the arrows until `done`, then lets go and lets it settle.</summary>
		static void Walk(World w, Vector2 dir, System.Func<bool> done)
		{
			WorldHelpers.Arrows(dir);
			Assert.True(EngineLoop.RunUntil(done, 300), "the player never got there");
			WorldHelpers.Arrows(Vector2.zero);
			// Thirty frames with no input let the player come to rest, so the next step starts
			// from a standstill.
			EngineLoop.Run(30);
		}

		[Fact]
		public void PlayerMovement_ArrowsMoveThePlayerAndDriveTheRunAnimation()
		{
			World w = WorldHelpers.BuildWorld();
			WorldHelpers.Arrows(Vector2.right);
			EngineLoop.Run(60);

			// After 60 frames of holding right, x lies between 5 and 9, running speed is between 6
			// and 9, and there is no drift in z or y.
			Assert.InRange(w.Player.transform.position.x, 5f, 9f);
			Assert.InRange(w.Body.velocity.x, 6f, 9f);
			Assert.Equal(0f, w.Body.velocity.z, 3);
			Assert.Equal(0f, w.Player.transform.position.y, 3);
			Assert.True(w.Player.IsOnGround);
			// The run animation's speed parameter follows the body's speed.
			Assert.True(PlayerAnimator(w).GetFloat(SpeedParam) > 6f);

			WorldHelpers.Arrows(Vector2.zero);
			EngineLoop.Run(10);
			Assert.Equal(0f, w.Body.velocity.magnitude, 3);
			// Ten frames after release, both the body and the animation speed are back at 0.
			Assert.Equal(0f, PlayerAnimator(w).GetFloat(SpeedParam));
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void PlayerMovement_StickSnapsToTheAxisAndFrozenInputHoldsThePlayer()
		{
			World w = WorldHelpers.BuildWorld();
			var pad = new InputDevice("Pad");
			// A virtual pad, so the stick can be set to exact values.
			InputManager.AttachDevice(pad);
			// 10 degrees off the x axis lies inside the 14 degree snap leeway: the player runs straight along x.
			pad.SetInput(InputControlType.LeftStickRight, Mathf.Cos(10f * Mathf.Deg2Rad));
			// The stick reads about (0.985, 0.174), a unit vector 10 degrees off the x axis.
			pad.SetInput(InputControlType.LeftStickUp, Mathf.Sin(10f * Mathf.Deg2Rad));
			EngineLoop.Run(30);
			Assert.True(w.Body.velocity.x > 4f);
			Assert.Equal(0f, w.Body.velocity.z, 3);
			Assert.Equal(0f, w.Player.transform.position.z, 3);

			// A static flag, cleared again at the end of the test so that it does not hold later
			// tests.
			PlayerInput.inputFrozen = true;
			EngineLoop.Run(10);
			Vector3 held = w.Player.transform.position;
			EngineLoop.Run(30);
			// After ten frames to stop, the position stays exactly the same for another 30 frames.
			Assert.Equal(held, w.Player.transform.position);
			PlayerInput.inputFrozen = false;
		}

		[Fact]
		public void PlayerMovement_RunningOffTheGroundFalls()
		{
			// Starts at x = 28, where running right leaves the ground within 60 frames.
			World w = WorldHelpers.BuildWorld(playerAt: new Vector3(28f, 0f, 0f));
			WorldHelpers.Arrows(Vector2.right);
			Assert.True(EngineLoop.RunUntil(() => !w.Player.IsOnGround, 60));
			EngineLoop.Run(30);
			Assert.True(w.Player.transform.position.y < -1f);
			// Thirty frames after leaving the ground, the player is below -1 and falling faster
			// than 5 units per second.
			Assert.True(w.Body.velocity.y < -5f);
		}

		[Fact]
		public void Stomp_PressesThePlateUnderThePlayer()
		{
			PressurePlateInteractive plate = null;
			World w = WorldHelpers.BuildWorld(x => plate = WorldHelpers.NewStompPlate("Plate", x.Root, new Vector3(3f, 0f, 0f)));
			int down = 0;
			plate.plateDown += () => down++;
			// Walks right until the player is on the plate at x = 3.
			Walk(w, Vector2.right, () => w.Player.transform.position.x > 2.8f);

			WorldHelpers.TapAction();
			// The stomp starts on the tap, but plateDown is not raised yet.
			Assert.True(w.Player.IsStomping());
			Assert.Equal(0, down);
			EngineLoop.Run(40); // the stomp event comes 0.5 s into the stomp
			Assert.Equal(1, down);
			// A plate with its default lock setting locks after one press.
			Assert.True(plate.GetIsLocked());
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void Stomp_OnlyOnAPlateThatTakesIt()
		{
			PressurePlateInteractive plate = null;
			World w = WorldHelpers.BuildWorld(x => plate = WorldHelpers.NewStompPlate("Plate", x.Root, new Vector3(3f, 0f, 0f)));
			int down = 0, up = 0;
			plate.plateDown += () => down++;
			plate.plateUp += () => up++;

			// Off the plate the button does not stomp.
			WorldHelpers.TapAction();
			// With no plate underfoot, the tap does not start a stomp.
			Assert.False(w.Player.IsStomping());

			// A plate that stays pressable comes up when the player steps off it.
			plate.lockAfterUse = false;
			Walk(w, Vector2.right, () => w.Player.transform.position.x > 2.8f);
			WorldHelpers.TapAction();
			// Eighty frames cover the delayed stomp event and the end of the stomp.
			EngineLoop.Run(80);
			Assert.Equal(1, down);
			Walk(w, Vector2.left, () => w.Player.transform.position.x < 0f);
			// Stepping off raises plateUp once, because this plate does not lock.
			Assert.Equal(1, up);

			// A locked plate no longer takes stomps.
			plate.lockAfterUse = true;
			Walk(w, Vector2.right, () => w.Player.transform.position.x > 2.8f);
			WorldHelpers.TapAction();
			EngineLoop.Run(80);
			// This stomp counts as the second press, and it locks the plate.
			Assert.Equal(2, down);
			WorldHelpers.TapAction();
			// Once the plate is locked, a tap on it neither starts a stomp nor raises plateDown.
			Assert.False(w.Player.IsStomping());
			EngineLoop.Run(80);
			Assert.Equal(2, down);
		}

		static ChargeJumpButton JumpPad(Transform parent, Vector3 at, Vector3 jump)
		{
			var go = new GameObject("JumpPad");
			// The object is inactive while the component and its fields are added, so the pad's
			// startup code runs only on activation, with everything wired.
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			go.transform.position = at;
			var pad = go.AddComponent<ChargeJumpButton>();
			pad.jumpPadAnimator = go.AddComponent<Animator>();
			pad.trigger = WorldHelpers.TriggerBox("Trigger", go.transform, new Vector3(0f, 0.5f, 0f), new Vector3(2f, 1f, 2f));
			// The exit trigger, at 3 by 2 by 3, encloses the 2 by 1 by 2 entry trigger.
			pad.triggerExit = WorldHelpers.TriggerBox("TriggerExit", go.transform, new Vector3(0f, 0.5f, 0f), new Vector3(3f, 2f, 3f));
			pad.chargeRings.Add(WorldHelpers.Renderer<MeshRenderer>("Ring0", go.transform));
			pad.cancelChargeAud = WorldHelpers.Child<AudioSourceController>("CancelChargeAudio", go.transform);
			pad.jumpVector = jump;
			go.SetActive(true);
			return pad;
		}

		[Fact]
		public void JumpPad_HoldingTheButtonLaunchesThePlayerAlongAnArc()
		{
			ChargeJumpButton pad = null;
			// A pad at the origin, where the player starts, launching at 12 up and 6 along z.
			World w = WorldHelpers.BuildWorld(x => pad = JumpPad(x.Root, Vector3.zero, new Vector3(0f, 12f, 6f)));
			int jumped = 0;
			pad.jumpedEvent += () => jumped++;
			WorldHelpers.Action(true);
			Assert.True(EngineLoop.RunUntil(() => w.Player.PlayerIsJumping, 200), "the pad never launched");
			// The launch raises jumpedEvent exactly once.
			Assert.Equal(1, jumped);
			WorldHelpers.Action(false);

			// Ballistic under the player's own gravity (9.81 * 2.25): apex v^2 / 2g, range v_z * 2 v_y / g.
			float g = 9.81f * 2.25f, apex = 0f;
			// The frame cap ends the loop if the jump never finishes.
			while (w.Player.PlayerIsJumping && Time.frameCount < 2000)
			{
				EngineLoop.RunFrame();
				apex = Mathf.Max(apex, w.Player.transform.position.y);
			}
			// With g = 22.07, the apex is 144 / 44.15, about 3.26; compared at 0 decimals, both
			// sides round to 3.
			Assert.Equal(12f * 12f / (2f * g), apex, 0);
			// The landing range is 6 × 24 / 22.07, about 6.52, allowed within ±0.5.
			Assert.InRange(w.Player.transform.position.z, 6f * 2f * 12f / g - 0.5f, 6f * 2f * 12f / g + 0.5f);
			Assert.Equal(ChargeJumpButton.MyState.landed, pad.GetJumpButtonState());
			EngineLoop.Run(30);
			Assert.Equal(0f, w.Player.transform.position.y, 3);
			Assert.False(w.Player.IsFrozen());
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void JumpPad_ReleasingEarlyCancelsTheCharge()
		{
			ChargeJumpButton pad = null;
			World w = WorldHelpers.BuildWorld(x => pad = JumpPad(x.Root, Vector3.zero, new Vector3(0f, 12f, 6f)));
			WorldHelpers.Action(true);
			EngineLoop.Run(40);
			// Forty frames into the charge, the player is frozen in place.
			Assert.True(w.Player.IsFrozen());
			WorldHelpers.Action(false);
			EngineLoop.Run(120);
			Assert.False(w.Player.PlayerIsJumping);
			Assert.False(w.Player.IsFrozen());
			Assert.Equal(ChargeJumpButton.MyState.idleAndCharge, pad.GetJumpButtonState());
			// The cancelled charge leaves the player exactly where it started, and the pad is back
			// in its charging state.
			Assert.Equal(Vector3.zero, w.Player.transform.position);
		}

		[Fact]
		public void AcceleratorRing_PassingThroughWithNoBoostDelayBoostsThePlayer()
		{
			World w = WorldHelpers.BuildWorld(x =>
			{
				var ring = WorldHelpers.Node("AcceleratorRing", x.Root, new Vector3(3f, 0.5f, 0f)).gameObject.AddComponent<AcceleratorRing>();
				// Empty renderer and particle arrays, and a bare animator, fill the ring's fields.
				ring.renderers = new Renderer[0];
				WorldHelpers.Set(ring, "particles", new ParticleSystem[0]);
				WorldHelpers.Set(ring, "animator", ring.gameObject.AddComponent<Animator>());
				// The ring faces +x: it is passed through walking right.
				Transform pivot = WorldHelpers.Node("ActivatePivot", ring.transform, Vector3.zero);
				// A -90 degree turn about z turns the pivot's up axis onto +x.
				pivot.rotation = Quaternion.Euler(0f, 0f, -90f);
				WorldHelpers.Set(ring, "activatePivot", pivot);
			});
			WorldHelpers.Arrows(Vector2.right);
			// The boost shows as the player's animator entering its SuperJumpBoost state within
			// 120 frames.
			Assert.True(EngineLoop.RunUntil(() => PlayerAnimator(w).GetCurrentAnimatorStateInfo(0).IsName("SuperJumpBoost"), 120),
				"the ring did not boost the player");
			WorldHelpers.Arrows(Vector2.zero);
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void TransporterKey_LaunchedFollowsItsWaypoints_WaitsForThePlayersTrigger_ThenGoesToItsDock()
		{
			TransporterKey key = null;
			Transform pedestalTop = null, waitForPlayer = null, dockTarget = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				pedestalTop = WorldHelpers.Node("PedestalTop", WorldHelpers.Node("KeyPedestal", x.Root, new Vector3(0f, 1f, 6f)), Vector3.up);
				key = WorldHelpers.Child<TransporterKey>("TransporterKey", pedestalTop);
				key.animator = key.gameObject.AddComponent<Animator>();
				key.followDummy = WorldHelpers.Renderer<MeshRenderer>("FollowDummy", key.transform).transform;
				Transform first = WorldHelpers.Node("Waypoint0", x.Root, new Vector3(0f, 3f, 10f));
				// The first waypoint gives the key a move speed of 2.
				first.gameObject.AddComponent<TransporterKeyWaypoint>().moveSpeed = 2f;
				// The second waypoint waits for the player to walk through its trigger, on the ground at x = 10.
				waitForPlayer = WorldHelpers.Node("Waypoint1", x.Root, new Vector3(8f, 3f, 10f));
				// Offset from the waypoint at (8, 3, 10), the trigger's centre lies at (10, 1, 0),
				// on the ground line the player walks along.
				WorldHelpers.TriggerBox("PlayerTrigger", waitForPlayer, new Vector3(2f, -2f, -10f), new Vector3(2f, 2f, 4f));
				key.wayPointTransforms = new System.Collections.Generic.List<Transform> { first, waitForPlayer };
				key.dockingStation = WorldHelpers.Child<TransporterDockingStation>("DockingStation", x.Root);
				// An awakening station, with its north-west target at (14, 3, 10) as the key's
				// final goal.
				key.dockingStation.isAwakeningStation = true;
				dockTarget = key.dockingStation.northWestTarget = WorldHelpers.Node("NorthWestTarget", x.Root, new Vector3(14f, 3f, 10f));
			});

			key.ActiveKey(pedestalTop);
			Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(key.transform.position, waitForPlayer.position) < 1f, 600), "the key never came to the second waypoint");
			EngineLoop.Run(60);
			// Sixty more frames at the second waypoint show that the key waits there for the
			// player.
			Assert.True(Vector3.Distance(key.transform.position, waitForPlayer.position) < 1f, "the key went on before the player's trigger");

			PuzzleHelpers.WalkTo(w, new Vector3(10f, 0f, 0f));
			// The player walking through the trigger deactivates the waiting waypoint and releases
			// the key toward its dock.
			Assert.False(waitForPlayer.gameObject.activeSelf);
			Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(key.transform.position, dockTarget.position) < 1f, 600), "the key never came to its dock");
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void Orb_PickUpCarryAndPutDown()
		{
			OrbContainer a = null, b = null;
			Orb orb = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				a = WorldHelpers.NewContainer("SocketA", x.Root, new Vector3(0f, 0f, 1.5f), "socket_a");
				b = WorldHelpers.NewContainer("SocketB", x.Root, new Vector3(6f, 0f, 1.5f), "socket_b");
				orb = WorldHelpers.NewOrb("Orb", x.Root, new Vector3(0f, 1f, 1.5f), null, "socket_a");
			});
			int picked = 0, put = 0, attached = 0;
			a.orbPickUpEvent += () => picked++;
			b.orbPutDownEvent += () => put++;
			b.onAttachOrb += o => attached++;
			// The orb starts out held by container A.
			Assert.Same(orb, a.GetOrb());

			WorldHelpers.TapAction();
			// The pickup event fires at once on the tap, and A lets go of the orb.
			Assert.Equal(1, picked);
			Assert.Null(a.GetOrb());
			Assert.True(EngineLoop.RunUntil(() => w.Player.IsOrbFullyCarried(), 60));
			Walk(w, Vector2.right, () => w.Player.transform.position.x > 5.8f);
			Assert.Same(orb, w.Player.GetCarriedOrb());
			// While it is carried, the orb sits exactly on the player's carry transform.
			Assert.Equal(w.Player.orbCarryTransform.position, orb.transform.position);

			WorldHelpers.TapAction();
			Assert.Equal(1, put);
			// Putting the orb down raises B's put-down and attach events at once, but the orb
			// settles into place only over the following 60 frames.
			Assert.Equal(1, attached);
			Assert.Null(w.Player.GetCarriedOrb());
			EngineLoop.Run(60);
			Assert.Same(orb, b.GetOrb());
			Assert.True(b.OrbFullyInPlace());
			Assert.Equal(b.orbAttachPos.position, orb.transform.position);
			// Once in place, the orb belongs to the world's universe.
			Assert.Same(w.Universe, orb.GetParentUniverse());
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void Orb_WithoutAPointLightStartsAndIsPickedUp()
		{
			Orb orb = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				orb = PuzzleHelpers.OrbAtHand(x);
				// The orb's point light is removed before the world starts, and both the start and
				// the pickup must log no exception.
				orb.pointLight = null;
			});
			PuzzleHelpers.PickUp(w, orb);
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Theory]
		[InlineData(0f, 1.5f, 0f, 60)]   // the button held, not a short release
		[InlineData(0f, 3.5f, 0f, 2)]    // out of reach (radius 2.5, z offsets shortened to 80%)
		[InlineData(0f, 1.5f, 2.5f, 2)]  // on another level (height gap over minimumYDist 2)
		public void Orb_NoPickUpWithoutAShortReleaseInReach(float x, float z, float y, int holdFrames)
		{
			OrbContainer socket = null;
			World w = WorldHelpers.BuildWorld(s =>
			{
				socket = WorldHelpers.NewContainer("Socket", s.Root, new Vector3(x, y, z), "socket");
				WorldHelpers.NewOrb("Orb", s.Root, new Vector3(x, y + 1f, z), null, "socket");
			});
			// Holds the action for holdFrames frames before letting go, so a hold of 60 is not a
			// short release.
			WorldHelpers.TapAction(holdFrames);
			EngineLoop.Run(60);
			Assert.Null(w.Player.GetCarriedOrb());
			// No case takes the orb: the player carries nothing and the socket still holds the
			// orb.
			Assert.NotNull(socket.GetOrb());
		}
	}
}
