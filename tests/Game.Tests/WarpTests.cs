/*
 * Exercises warping through whole scenes that WorldHelpers builds and EngineLoop steps frame by
 * frame: entering an orb world by charging on its pedestal, leaving it by stomping on its warp
 * point, opening a universe bridge gate and crossing its planes, and unlocking an orb ability
 * after a boss. Three builders set up the scenes, and each fills its result inside the BuildWorld
 * callback. Tests then hold or tap inputs through WorldHelpers and wait with RunUntil under frame
 * limits, so a stuck warp fails instead of hanging. The unlock tests share the static
 * Globals.abilityUnlockActive flag, and one test reads a Steam achievement.
 */
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Warping into and out of orb worlds, universe bridges, ability unlocks - in the world of
	/// WorldHelpers with an orb world ("Inner", far off at x = 500) whose orb sits on a pedestal in the hub.
	/// </summary>
	public class WarpTests : EngineTest
	{
		/// <summary>
		/// The three GUIDs tie the scene together: the orb names InnerGuid as its universe and
		/// PedestalGuid as its container, and the inner universe names InnerOrbGuid, which the
		/// builder gives to the orb.
		/// </summary>
		const string InnerGuid = "universe_inner", InnerOrbGuid = "orb_inner", PedestalGuid = "pedestal";
		/// <summary>
		/// The pedestal is 2 units north of the origin, so a player built at Vector3.zero stands
		/// right in front of it.
		/// </summary>
		static readonly Vector3 InnerAt = new Vector3(500f, 0f, 0f), PedestalAt = new Vector3(0f, 0f, 2f);

		/// <summary>
		/// Holds what BuildOrbWorld made; every field is assigned inside the BuildWorld callback
		/// before BuildOrbWorld returns.
		/// </summary>
		sealed class OrbWorld
		{
			public World W;
			public WarpPedestal Pedestal;
			public Orb Orb;
			public Universe Inner;
			public WarpPoint WarpPoint;
		}

		/// <summary>The hub with a warp pedestal holding the orb of the inner world; the player at `playerAt`.</summary>
		static OrbWorld BuildOrbWorld(Vector3 playerAt, OrbAbility.OrbAbilityTypes ability = OrbAbility.OrbAbilityTypes.Transversium,
			Orb.GfxStyles style = Orb.GfxStyles.Transversium, System.Action<World, OrbWorld> extra = null)
		{
			var o = new OrbWorld();
			o.W = WorldHelpers.BuildWorld(x =>
			{
				o.Pedestal = WorldHelpers.NewPedestal("Pedestal", x.Root, PedestalAt, PedestalGuid);
				o.Orb = WorldHelpers.NewOrb("Orb", x.Root, PedestalAt + Vector3.up, InnerGuid, PedestalGuid, ability, style);
				// The orb gets InnerOrbGuid before the inner universe is built, so the universe
				// can refer to it by that GUID.
				Scenes.Guid(o.Orb.gameObject, InnerOrbGuid);
				o.Inner = WorldHelpers.NewOrbUniverse("Inner", InnerGuid, InnerOrbGuid, InnerAt, ability, out _, out o.WarpPoint);
				// Magenta marks the inner universe's light, so a test can check that the global
				// sun light takes this colour after warping in.
				o.Inner.sunLight.color = Color.magenta;
				// Runs last, after all OrbWorld fields are set, so callers can adjust the warp
				// point, orb or pedestal, or add objects.
				extra?.Invoke(x, o);
			}, playerAt);
			return o;
		}

		/// <summary>Walks the player in the inner world onto its warp point (from 3 units south).</summary>
		static void WalkOntoWarpPoint(World w)
		{
			// Held arrows stay held until reset; from z = -3 the player walks north until z passes
			// -0.2, with at most 200 frames.
			WorldHelpers.Arrows(Vector2.up);
			Assert.True(EngineLoop.RunUntil(() => w.Player.transform.position.z > InnerAt.z - 0.2f, 200));
			// Releasing and settling for 30 frames leaves the player standing still on the point
			// before the next input.
			WorldHelpers.Arrows(Vector2.zero);
			EngineLoop.Run(30);
		}

		[Fact]
		public void WarpIn_ChargingOnThePedestalEntersTheOrbWorld()
		{
			OrbWorld o = BuildOrbWorld(Vector3.zero);
			World w = o.W;
			int warpedIn = 0;
			// Counts warpedIn events; a single warp must raise it exactly once.
			w.Warp.warpedIn += () => warpedIn++;
			Assert.Same(w.Universe, w.Warp.GetCurrentUniverse());

			// The pedestal charges only while Action stays held, so it is released only after the
			// warp has finished.
			WorldHelpers.Action(true);
			Assert.True(EngineLoop.RunUntil(() => w.Warp.IsWarpINActive(), 200), "the charge never started the warp");
			// The warp starts only once the charge reaches startWarpAtFrac, so the charge must be
			// at least that far when IsWarpINActive first turns true.
			Assert.True(o.Pedestal.GetChargeFrac() >= o.Pedestal.startWarpAtFrac);
			Assert.True(w.Player.IsFrozen());
			Assert.True(EngineLoop.RunUntil(() => !w.Warp.IsWarpINActive(), 300), "the warp never finished");
			WorldHelpers.Action(false);

			Assert.Equal(1, warpedIn);
			Assert.Same(o.Inner, w.Warp.GetCurrentUniverse());
			// The landing is exact: the warp point's position raised by playerAtCenterYOffset.
			Assert.Equal(o.WarpPoint.transform.position + Vector3.up * o.WarpPoint.playerAtCenterYOffset, w.Player.transform.position);
			Assert.Equal(o.Inner.sunLight.color, w.Globals.sunLight.color);
			Assert.False(w.Player.IsFrozen());
			// 30 frames let the player settle onto the ground after arriving.
			EngineLoop.Run(30);
			Assert.True(w.Player.IsOnGround);
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Theory]
		[InlineData(false)] // a tap: the charge runs out and is cancelled
		[InlineData(true)]  // held, but the orb on the pedestal leads to the dummy universe
		public void WarpIn_NoWarpWithoutAFullChargeToARealUniverse(bool dummyOrb)
		{
			OrbWorld o = BuildOrbWorld(Vector3.zero);
			World w = o.W;
			if (dummyOrb)
			{
				// Replaces the orb's "universe" field with the global dummy universe; a full
				// 200-frame hold must then still start no warp.
				WorldHelpers.Set(o.Orb, "universe", w.Globals.dummyUniverse);
				WorldHelpers.Action(true);
				EngineLoop.Run(200);
			}
			else
			{
				WorldHelpers.Action(true);
				// 20 frames of holding is too short to start a warp; after release, 120 frames
				// must drain the charge back to exactly zero.
				EngineLoop.Run(20);
				WorldHelpers.Action(false);
				EngineLoop.Run(120);
				Assert.Equal(0f, o.Pedestal.GetChargeFrac());
			}
			Assert.False(w.Warp.IsWarpActive());
			Assert.Same(w.Universe, w.Warp.GetCurrentUniverse());
			Assert.False(o.Pedestal.IsCharging());
		}

		[Fact]
		public void WarpOut_StompingOnTheWarpPointReturnsToTheParentAtThePedestal()
		{
			// Starts the player 3 units south of the inner world's warp point at (500, 0, -3), so
			// the current universe is the inner one from the start.
			OrbWorld o = BuildOrbWorld(InnerAt + Vector3.back * 3f);
			World w = o.W;
			int warpedOut = 0;
			w.Warp.warpedOut += () => warpedOut++;
			Assert.Same(o.Inner, w.Warp.GetCurrentUniverse());
			WalkOntoWarpPoint(w);
			Assert.True(o.WarpPoint.IsPlayerInside());

			// A single tap on the warp point makes the player stomp, and the stomp must start the
			// warp out within 60 frames.
			WorldHelpers.TapAction();
			Assert.True(EngineLoop.RunUntil(() => w.Warp.IsWarpOUTActive(), 60), "the stomp never started the warp out");
			Assert.True(EngineLoop.RunUntil(() => !w.Warp.IsWarpOUTActive(), 200), "the warp out never finished");

			Assert.Equal(1, warpedOut);
			Assert.Same(w.Universe, w.Warp.GetCurrentUniverse());
			Vector3 fromPedestal = w.Player.transform.position - o.Pedestal.transform.position;
			// Only the horizontal distance is checked: the player must land within 3 units of the
			// pedestal.
			Assert.True(new Vector2(fromPedestal.x, fromPedestal.z).magnitude < 3f, "player landed at " + w.Player.transform.position);
			Assert.Equal(Vector3.one * 1.1f, w.Player.transform.localScale);
			// The orb stays in the pedestal's container through the warp out.
			Assert.Same(o.Orb, o.Pedestal.GetOrbContainer().GetOrb());
			Assert.Equal(Color.gray, RenderSettings.ambientLight);
			EngineLoop.Run(60);
			Assert.True(w.Player.IsOnGround);
			Assert.False(w.Player.IsFrozen());
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void WarpOut_FromABossWarpPointWithNoEarlierPoint()
		{
			// The extra callback marks the scene's only warp point as a boss warp point; the warp
			// out must still end in the hub.
			OrbWorld o = BuildOrbWorld(InnerAt + Vector3.back * 3f, extra: (x, ow) => ow.WarpPoint.isBossWarpPoint = true);
			World w = o.W;
			WalkOntoWarpPoint(w);
			WorldHelpers.TapAction();
			Assert.True(EngineLoop.RunUntil(() => w.Warp.IsWarpOUTActive(), 60), "the stomp never started the warp out");
			Assert.True(EngineLoop.RunUntil(() => !w.Warp.IsWarpOUTActive(), 200), "the warp out never finished");
			Assert.Same(w.Universe, w.Warp.GetCurrentUniverse());
			EngineLoop.Run(60);
			Assert.False(w.Player.IsFrozen());
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void WarpOut_BeforeTheCurrentUniverseIsKnownTakesItFromTheWarpPoint()
		{
			OrbWorld o = BuildOrbWorld(InnerAt + Vector3.back * 3f);
			World w = o.W;
			WalkOntoWarpPoint(w);
			// As in a scene where the player's start found no universe under it.
			w.Warp.SetCurrentUniverse(null);
			WorldHelpers.TapAction();
			Assert.True(EngineLoop.RunUntil(() => w.Warp.IsWarpOUTActive(), 60), "the stomp never started the warp out");
			Assert.True(EngineLoop.RunUntil(() => !w.Warp.IsWarpOUTActive(), 200), "the warp out never finished");
			// With no current universe set, the warp out still ends in the hub.
			Assert.Same(w.Universe, w.Warp.GetCurrentUniverse());
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void WarpOut_NotFromADisabledWarpPoint()
		{
			OrbWorld o = BuildOrbWorld(InnerAt + Vector3.back * 3f);
			World w = o.W;
			WalkOntoWarpPoint(w);
			// Disabled after the player is already on the point, so the tap must not even start a
			// stomp.
			o.WarpPoint.DisableCanWarp();
			WorldHelpers.TapAction();
			EngineLoop.Run(120);
			Assert.False(w.Player.IsStomping());
			Assert.False(w.Warp.IsWarpActive());
			Assert.Same(o.Inner, w.Warp.GetCurrentUniverse());
		}

		/// <summary>
		/// The hub with a one-slot bridge gate at (6, 0, 6) saving `orbBotAndBridges`, an orb on a socket by the player,
		/// and the bridge plane A at z = -38 leading to the universe "Bridged" (plane B 200 units east).
		/// </summary>
		static World BuildBridgeWorld(out UniverseBridgeGate gate, out Universe bridged, int slots = 1)
		{
			UniverseBridgeGate g = null;
			Universe b = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				// The orb starts in this socket 1.5 units north of the origin; its container GUID
				// "socket" links it there.
				WorldHelpers.NewContainer("Socket", x.Root, new Vector3(0f, 0f, 1.5f), "socket");
				WorldHelpers.NewOrb("Orb", x.Root, new Vector3(0f, 1f, 1.5f), InnerGuid, "socket");
				var slotsAt = new Vector3[slots];
				for (int i = 0; i < slots; i++)
					slotsAt[i] = new Vector3(6f + 3f * i, 0f, 1.5f);
				g = WorldHelpers.NewBridgeGate("Gate", x.Root, new Vector3(6f, 0f, 6f), slotsAt);
				g.triggerASave = true;
				g.savepointState = LoadGameStateSystem.GameStates.orbBotAndBridges;
				// Plane A leads to the object with GUID "plane_b" in the universe
				// "universe_bridged".
				WorldHelpers.NewBridgeTrigger("PlaneA", x.Root, new Vector3(6f, 0f, -38f), "plane_b", "universe_bridged");
				b = WorldHelpers.NewOrbUniverse("Bridged", "universe_bridged", "orb_bridged", new Vector3(200f, 0f, 0f),
					OrbAbility.OrbAbilityTypes.Cloak, out Transform root, out _);
				Transform planeB = WorldHelpers.Node("PlaneB", root, Vector3.zero);
				// The world position is set after creation: (206, 0, -38) is plane A moved 200
				// units east, matching the bridged universe's offset.
				planeB.position = new Vector3(206f, 0f, -38f);
				Scenes.Guid(planeB.gameObject, "plane_b");
			});
			// Lambdas cannot assign out parameters, so the callback fills locals that are copied
			// out here.
			gate = g;
			bridged = b;
			return w;
		}

		/// <summary>Picks up the orb by the player and puts it into the gate's first slot.</summary>
		static void FillFirstSlot(World w)
		{
			// The first tap picks up the orb from the socket; walking east then stops once x
			// passes 5.8, beside the first slot at x = 6.
			WorldHelpers.TapAction();
			Assert.True(EngineLoop.RunUntil(() => w.Player.IsOrbFullyCarried(), 60));
			WorldHelpers.Arrows(Vector2.right);
			Assert.True(EngineLoop.RunUntil(() => w.Player.transform.position.x > 5.8f, 200));
			WorldHelpers.Arrows(Vector2.zero);
			EngineLoop.Run(30);
			// The second tap puts the carried orb into the slot, and 60 frames let it settle.
			WorldHelpers.TapAction();
			EngineLoop.Run(60);
		}

		[Fact]
		public void Bridge_FilledGateOpensAndSavesAndCrossingMovesThePlayerToTheOtherUniverse()
		{
			World w = BuildBridgeWorld(out UniverseBridgeGate gate, out Universe bridged);
			FillFirstSlot(w);
			Assert.True(gate.orbSwitchesForLift[0].orbContainer.OrbFullyInPlace());
			// Up to 700 frames for the gate to open; it must also save the orbBotAndBridges state
			// it was built with.
			Assert.True(EngineLoop.RunUntil(() => gate.IsOpen(), 700), "the gate never opened");
			UiHelpers.WaitSaved();
			Assert.Equal(LoadGameStateSystem.GameStates.orbBotAndBridges, UiHelpers.ReadProgress().savedData.gameState);

			// Walking north through the gate: once the camera passes plane A, player and camera jump to plane B.
			Vector3 camToPlayer = w.Camera.transform.position - w.Player.transform.position;
			WorldHelpers.Arrows(Vector2.up);
			Assert.True(EngineLoop.RunUntil(() => w.Warp.GetCurrentUniverse() == bridged, 300), "the crossing never happened");
			// A crossing keeps x near the gate's x = 6 shifted 200 units east, so the player lands
			// between 205 and 208.
			Assert.InRange(w.Player.transform.position.x, 205f, 208f);
			// The camera's x offset from the player must survive the jump, compared to one decimal
			// place.
			Assert.Equal(camToPlayer.x, (w.Camera.transform.position - w.Player.transform.position).x, 1);
			EngineLoop.Run(20);
			Assert.True(w.Player.IsOnGround);

			// Walking back south crosses back into the hub.
			WorldHelpers.Arrows(Vector2.down);
			Assert.True(EngineLoop.RunUntil(() => w.Warp.GetCurrentUniverse() == w.Universe, 300), "the way back never happened");
			// The return crossing undoes the shift, so x is back near 6.
			Assert.InRange(w.Player.transform.position.x, 5f, 8f);
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void Bridge_GateWaitsForEverySlot()
		{
			World w = BuildBridgeWorld(out UniverseBridgeGate gate, out _, slots: 2);
			FillFirstSlot(w);
			Assert.True(gate.orbSwitchesForLift[0].orbContainer.OrbFullyInPlace());
			// Waits as long as the open test allows; with one slot empty, the gate must stay
			// closed with its bridge renderer off.
			EngineLoop.Run(700);
			Assert.False(gate.IsOpen());
			Assert.False(gate.universeBridgeRendererGameobject.activeSelf);
			// No save happens, so the saved state is still intro.
			Assert.Equal(LoadGameStateSystem.GameStates.intro, w.Save.GameProgressSave.savedData.gameState);
		}

		/// <summary>
		/// The cloak ability building in the hub around the pedestal, the cloak orb (its ability object still off)
		/// on that pedestal or, with `orbOnPedestal` false, on a socket beside it; the player in the boss world inside.
		/// </summary>
		static OrbWorld BuildUnlockWorld(bool orbOnPedestal, out UnlockAbility_Generic unlock, out OrbCloakAbility cloak)
		{
			UnlockAbility_Generic u = null;
			OrbCloakAbility c = null;
			OrbWorld o = BuildOrbWorld(InnerAt + Vector3.back * 3f, OrbAbility.OrbAbilityTypes.Cloak, Orb.GfxStyles.Cloak, (x, ow) =>
			{
				Transform ability = WorldHelpers.Node("CloakAbility", ow.Orb.transform, Vector3.zero);
				// The ability object starts inactive; only the unlock may activate it.
				ability.gameObject.SetActive(false);
				c = ability.gameObject.AddComponent<OrbCloakAbility>();
				c.cloakOrb = ow.Orb;
				ow.Orb.orbAbilityComponent.cloakOrbAbility = c;
				// The unlock building stands on the pedestal and is keyed to the orb by
				// InnerOrbGuid.
				u = WorldHelpers.NewUnlockBuilding("UnlockBuilding", ow.Pedestal, InnerOrbGuid, Welbelor.Achievements.AchievementType.Ability_Cloak);
				if (!orbOnPedestal)
				{
					// The orb's container becomes a socket 4 units west of the pedestal, which has
					// warp-out settings, so the orb is not on the pedestal.
					WorldHelpers.AddWarpOutSettings(WorldHelpers.NewContainer("Socket", x.Root, new Vector3(-4f, 0f, 2f), "socket").gameObject);
					ow.Orb.orbContainer_ref = new GuidReference("socket");
				}
			});
			unlock = u;
			cloak = c;
			return o;
		}

		[Fact]
		public void AbilityUnlock_WarpingOutAfterTheBossUnlocksTheOrbAndTheAchievement()
		{
			OrbWorld o = BuildUnlockWorld(true, out UnlockAbility_Generic unlock, out OrbCloakAbility cloak);
			World w = o.W;
			WalkOntoWarpPoint(w);
			Globals.abilityUnlockActive = true; // set by the defeated boss
			EngineLoop.Run(2);
			// With the orb on the pedestal, the flag is used up within 2 frames and the pedestal
			// stops being usable.
			Assert.False(Globals.abilityUnlockActive);
			Assert.True(o.Pedestal.disableUse);

			WorldHelpers.TapAction();
			// The warp out finishes in the hub before the claw rises, and the ability is not
			// unlocked until later in the sequence.
			Assert.True(EngineLoop.RunUntil(() => unlock.GetState() == UnlockAbility_Generic.MyState.clawUp, 200), "the claw never rose");
			Assert.Same(w.Universe, w.Warp.GetCurrentUniverse());
			Assert.False(o.Orb.IsAbilityUnlocked());
			Assert.True(EngineLoop.RunUntil(() => o.Orb.IsAbilityUnlocked(), 600), "the ability never unlocked");
			Assert.True(cloak.gameObject.activeSelf);

			Assert.True(EngineLoop.RunUntil(() => unlock.GetState() == UnlockAbility_Generic.MyState.clawDown, 600));
			// GetAchievement's return value only reports whether the read worked; the out value
			// says whether the achievement is set.
			Assert.False(SteamUserStats.GetAchievement("Ability_Cloak", out bool early) && early);
			EngineLoop.Run(320); // the achievement follows 5 s later
			Assert.True(SteamUserStats.GetAchievement("Ability_Cloak", out bool achieved) && achieved);
			// At the end of the sequence the orb can be picked up from the pedestal again.
			Assert.False(o.Pedestal.GetOrbContainer().disablePickUp);
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void AbilityUnlock_WaitsForTheOrbOnThePedestal()
		{
			OrbWorld o = BuildUnlockWorld(false, out UnlockAbility_Generic unlock, out OrbCloakAbility cloak);
			World w = o.W;
			WalkOntoWarpPoint(w);
			Globals.abilityUnlockActive = true;
			EngineLoop.Run(2);
			// With the orb away from the pedestal, the flag stays set instead of being used up.
			Assert.True(Globals.abilityUnlockActive);
			WorldHelpers.TapAction();
			// The warp out itself still finishes in the hub.
			Assert.True(EngineLoop.RunUntil(() => w.Warp.GetCurrentUniverse() == w.Universe && !w.Warp.IsWarpActive(), 200));
			// After 400 more frames the unlock building is still idle and the ability object is
			// still off.
			EngineLoop.Run(400);
			Assert.Equal(UnlockAbility_Generic.MyState.idle, unlock.GetState());
			Assert.False(o.Orb.IsAbilityUnlocked());
			Assert.False(cloak.gameObject.activeSelf);
		}
	}
}
