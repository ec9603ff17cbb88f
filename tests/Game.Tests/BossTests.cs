/*
 * Plays each boss fight in a small world from WorldHelpers and checks that beating the boss writes
 * the matching game state, both in the save system's memory and in the progress file read back
 * from disk. The first five tests fight to the end through BossHelpers routines that drive the
 * engine loop until a condition holds or a frame limit runs out. The later tests each pin one rule
 * the fights rest on: state-machine switching, trigger gating, bomb range, shields, stage
 * transitions, grabs, armour and keys. Saved reads only the in-memory save, while
 * AssertSavedOnDisk waits for the write and then reads the file.
 */
using System;
using System.Linq;
using Gameplay.Bosses;
using Gameplay.Bosses.BossStateMachine;
using Gameplay.Bosses.Bullet;
using Gameplay.Bosses.Cloak;
using Gameplay.Bosses.Cloak.States;
using Gameplay.Bosses.Sun;
using Gameplay.Bosses.Teleport;
using UnityEngine;
using Welbelor.Save;
using Xunit;
using static LoadGameStateSystem;

namespace Game.Tests
{
	/// <summary>The bosses, from their entry points to the save point their defeat writes.</summary>
	public class BossTests : EngineTest
	{
		/// <summary>
		/// Reads the in-memory progress save, not the file, so it turns true as soon as the save
		/// system records the state, which can be before the file is written.
		/// </summary>
		static bool Saved(GameStates state) => SaveSystem.Instance.GameProgressSave.savedData.gameState == state;

		/// <summary>Runs until the progress file on disk holds the state.</summary>
		static void AssertSavedOnDisk(GameStates state)
		{
			// Waiting comes first because the in-memory state can change before the file is
			// written, and reading the file too early would return the previous state.
			UiHelpers.WaitSaved();
			Assert.Equal(state, BootHelpers.ReadProgress().savedData.gameState);
		}

		[Fact]
		public void TransversiumBoss_FourBombHitsKillItAndSaveTransversiumAbility()
		{
			World w = WorldHelpers.BuildWorld();
			BossTransversium boss = BossHelpers.TransversiumArena(new Vector3(0, 0, 8)); // the player stands in its area trigger
			BossHelpers.Activate(boss);

			// The condition handed to the bombing helper is the in-memory save, so the assertion
			// holds once the kill has recorded transversiumAbilityUnlock, and 3000 bounds how long
			// the helper keeps trying.
			Assert.True(BossHelpers.BombTheBoss(boss, () => Saved(GameStates.transversiumAbilityUnlock), 3000));
			AssertSavedOnDisk(GameStates.transversiumAbilityUnlock);
			Assert.Equal(BossTransversium.MyState.dead, boss.GetBossState());
			// A dead Transversium boss is switched off together with its arena floor.
			Assert.False(boss.gameObject.activeSelf);
			Assert.False(boss.arenaFloor.activeSelf);
		}

		[Fact]
		public void CloakBoss_ThrusterBombOnTheReloadingBossKillsItAndSavesCloakAbility()
		{
			World w = WorldHelpers.BuildWorld();
			BossCloak boss = BossHelpers.CloakArena(new Vector3(0, 0, 8), 2, new Vector3(0, 0, 5.5f));
			BossHelpers.Activate(boss);
			// The activated boss gets thirty frames before the thruster flight starts.
			EngineLoop.Run(30);

			Assert.True(BossHelpers.FlyThrusterOntoBoss(boss, w.Player, () => Saved(GameStates.cloakAbilityUnlocked), 2400));
			AssertSavedOnDisk(GameStates.cloakAbilityUnlocked);
			// Unlike the Transversium boss, the cloak boss stays active after its defeat, and its
			// defeat shows as the current state object being the die state.
			Assert.True(boss.isBossActive);
			Assert.IsType<BossStateCloakDie>(boss.GetCurrentState());
		}

		[Fact]
		public void SunBoss_ShotChargedOnTheActivatorHitsTheBodyInTheLastStageDefeatsItAndSavesThePart()
		{
			// Assigned inside the build callback so the orb can be picked up once the world
			// exists.
			Orb orb = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				orb = PuzzleHelpers.AbilityOrb(x.Root, new Vector3(0, 0, 1.5f), "sun_bulletSocket", OrbAbility.OrbAbilityTypes.Bullet, Orb.GfxStyles.Bullet);
				PuzzleHelpers.BulletAbility(x.Root, orb); // its pooled bullet is the one the fight fires
			});
			PuzzleHelpers.PickUp(w, orb); // the fight is fought carrying the bullet orb
			SunBossArenaHandler arena = BossHelpers.SunArena(Vector3.zero, GameStates.sunBossPart2Complete);
			arena.autoStart = true; // the arena's debug start, straight into its (last) fighting stage
			BossHelpers.Activate(arena);
			// The arena's "state" member is read by name through BossHelpers.Get, so renaming that
			// member breaks this wait.
			Assert.True(EngineLoop.RunUntil(() => BossHelpers.Get<SunBossArenaHandler.State>(arena, "state") == SunBossArenaHandler.State.Fighting, 600));

			// The activator is looked up under the first stage's obstacle holder, the stage the
			// fight starts in.
			var pad = arena.stageHandler.stages[0].obstacleHolder.GetComponentInChildren<SunBossBulletActivator>();
			WorldHelpers.Arrows(Vector2.up); // flies toward the boss onto the bullet activator
			Assert.True(EngineLoop.RunUntil(() => pad.state == SunBossBulletActivator.State.Inside, 300), "the player did not reach the activator");
			WorldHelpers.Arrows(Vector2.zero);
			WorldHelpers.Action(true); // hold until the activator has charged the shot, then let go: it flies at the boss
			// The player's shoot sub-state is compared by its ToString text: reaching "Aim" is the
			// test's sign that the activator has charged the shot.
			Assert.True(EngineLoop.RunUntil(() => BossHelpers.Get<object>(arena.player.shootState, "subState").ToString() == "Aim", 600), "the shot did not charge");
			WorldHelpers.Action(false);
			// The boss switching to its vulnerable state is how the test sees the bullet striking
			// the body.
			Assert.True(EngineLoop.RunUntil(() => arena.boss.GetState() == arena.boss.vulnerableState, 120), "the bullet did not hit the body");
			Assert.True(EngineLoop.RunUntil(() => Saved(GameStates.sunBossPart2Complete), 600));
			AssertSavedOnDisk(GameStates.sunBossPart2Complete);
			// Identity check: the boss's current mini state is the very defeatedState object, not
			// just a state of the same kind.
			Assert.Same(arena.boss.defeatedState, BossHelpers.Get<object>(arena.boss, "_currentMiniState"));
		}

		[Fact]
		public void BulletBoss_DashesBreakTheLegsItSticksInStickyFieldsAndTheLastOnesLossSavesBulletAbility()
		{
			World w = WorldHelpers.BuildWorld();
			BossBulletLevelHandler level = BossHelpers.BulletArena(new Vector3(0, 0, 10), 2, new Vector3(0, 0, 1.5f)); // debug start: two legs left
			BossHelpers.Activate(level);
			EngineLoop.Run(30);
			BossHelpers.LaunchIntoBulletArena(w, level);
			BossHelpers.Get<BossBulletWakeUpTarget>(level, "tutorialArena.wakeUpTarget").OnDestroyTarget(); // the cocoon breaks: the arena wakes the boss

			// Returns the leg that stuck and gives back the sticky field it stuck in through the
			// out parameter.
			BulletBossLeg stuck = BossHelpers.LureStickyAttack(w, level, out BossBulletDashOrbField sticky);
			Assert.True(Vector3.Distance(stuck.lastJointTransform.position, sticky.transform.position) < 0.1f, "the foot is not in the sticky field");
			// The dash counts as a break once the boss's leg list has dropped from two legs to
			// one.
			Assert.True(BossHelpers.DashAt(w, level, stuck.ikEndJoint.position, () => BossHelpers.BulletLegs(level).Count == 1), "the dash did not break the stuck leg");
			Assert.Equal("LooseFoot", BossHelpers.BulletBossState(level));
			// Losing a leg while another remains writes nothing to the save.
			Assert.False(Saved(GameStates.bulletAbilityUnlocked));

			// One leg left: the boss jumps at the player's fields until it lands on the sticky one and sticks there.
			Assert.True(BossHelpers.DodgeStiltSlams(w, level, () => BossHelpers.BulletLegs(level)[0].isVulnerable, 3000), "the last leg did not get stuck");
			Assert.True(BossHelpers.DashAt(w, level, BossHelpers.BulletLegs(level)[0].ikEndJoint.position, () => BossHelpers.BulletLegs(level).Count == 0),
				"the dash did not break the last leg");
			// Breaking the last leg is what writes bulletAbilityUnlocked.
			AssertSavedOnDisk(GameStates.bulletAbilityUnlocked);
			Assert.Equal("Defeated", BossHelpers.BulletBossState(level));
			Assert.True(EngineLoop.RunUntil(() => w.Player.GetCarriedOrb() == null, 300), "the orb did not slam down"); // then crashes out of the player's hands
			// The whole fight, including the orb's fall, must run without any logged exception.
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void TeleportBoss_BombOrbHitInFinalPhaseSavesTeleportAbility()
		{
			World w = WorldHelpers.BuildWorld();
			// Starts the arena in its third debug phase, so the bomb hit lands in the final phase.
			BossTeleportArenaHandler arena = BossHelpers.TeleportArena(Vector3.zero, BossTeleportArenaHandler.DebugStartPhases.Phase3);
			BossHelpers.Activate(arena);
			EngineLoop.Run(2);
			w.Player.transform.position = new Vector3(0, 0, -6); // walks into the arena trigger

			Assert.True(BossHelpers.DodgeAndTakeBomb(arena, w.Player, () => Saved(GameStates.teleportAbilityUnlocked), 2400));
			AssertSavedOnDisk(GameStates.teleportAbilityUnlocked);
			// After the defeat the boss's shield is down.
			Assert.False(arena.bossTeleport.ShieldActive);
		}
	
		// ---- the rules the fights rest on ----

		/// <summary>A boss state that records what the machine does with it.</summary>
		class RecordingState : BossStateBase
		{
			/// <summary>
			/// Each machine callback appends one entry, so the assertions can compare the exact
			/// order of enters, updates and exits.
			/// </summary>
			public readonly System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
			public override void OnStateEnter() => log.Add("enter");
			public override void OnStateExit() => log.Add("exit");
			/// <summary>
			/// Formats the elapsed time to two decimals so that per-frame values such as 0.00 and
			/// 0.02 compare as strings.
			/// </summary>
			public override void OnStateUpdate(float t) => log.Add("update " + t.ToString("0.00"));
		}

		/// <summary>
		/// A subclass, so that ChangeState&lt;OtherState&gt; selects only these states while
		/// ChangeState&lt;RecordingState&gt; selects them and the base-class state alike.
		/// </summary>
		class OtherState : RecordingState { }

		[Fact]
		public void Bosses_StateMachine_EntersEveryStateOfTheTypeExitsTheLastAndRestartsTheClock()
		{
			var go = new GameObject("Boss");
			// Kept inactive while the components are added and the state list and change handler
			// are in place, and activated only afterwards.
			go.SetActive(false);
			var machine = go.AddComponent<BossStateMachineBase>();
			var a = go.AddComponent<RecordingState>();
			var b1 = go.AddComponent<OtherState>();
			var b2 = go.AddComponent<OtherState>();
			machine.states = new System.Collections.Generic.List<BossStateBase> { a, b1, b2 };
			var changes = new System.Collections.Generic.List<object>();
			machine.OnStateChange += s => changes.Add(s);
			go.SetActive(true);

			machine.ChangeState<OtherState>(); // a is a RecordingState too, so OfType<OtherState> picks b1 and b2 only
			EngineLoop.Run(2);
			machine.ChangeState<RecordingState>(); // all three are RecordingStates: a, b1, b2 in turn, b2 stays
			EngineLoop.Run(1);

			// The base-class state is entered once, during the second change, and exited when the
			// machine moves on to b1.
			Assert.Equal(new[] { "enter", "exit" }, a.log);
			// b1 is passed through twice, once per change, and exited each time because b2 follows
			// it.
			Assert.Equal(new[] { "enter", "exit", "enter", "exit" }, b1.log);
			// Every state entered raises OnStateChange once: b1 and b2 for the first change, then
			// a, b1 and b2 for the second.
			Assert.Equal(new object[] { b1, b2, a, b1, b2 }, changes);
			Assert.Same(b2, machine.GetCurrentState());
			// The update argument is the time since entry: b2 reads 0.00 and then 0.02 over two
			// frames, and after it is re-entered its clock starts again at 0.00.
			Assert.Equal(new[] { "enter", "update 0.00", "update 0.02", "exit", "enter", "update 0.00" }, b2.log);
		}

		[Fact]
		public void Bosses_TriggerDropsEnterAndExitWhileInactive_WeakSpotReportsEveryCollider()
		{
			var go = new GameObject("Trigger");
			var trigger = go.AddComponent<BossTrigger>();
			var weak = go.AddComponent<BossWeakSpot>();
			var other = new GameObject("Other").AddComponent<SphereCollider>();
			int enters = 0, exits = 0, hits = 0;
			trigger.onBossTriggerEnter += o => enters++;
			trigger.onBossTriggerExit += o => exits++;
			weak.OnTrigger += o => hits += o == other.gameObject ? 1 : 0;

			EngineLoop.SendMessage(go, "OnTriggerEnter", other); // as the physics step reports an overlap
			// From here until reactivation, the trigger's exit and enter callbacks are not raised.
			trigger.SetActiveState(false);
			EngineLoop.SendMessage(go, "OnTriggerExit", other);
			EngineLoop.SendMessage(go, "OnTriggerEnter", other);
			trigger.SetActiveState(true);
			EngineLoop.SendMessage(go, "OnTriggerExit", other);

			// Only the first enter and the last exit get through the trigger, while the weak
			// spot's count of 2 includes a message sent while the trigger was inactive, so the
			// weak spot ignores the trigger's active state.
			Assert.Equal((1, 1, 2), (enters, exits, hits));
		}

		[Theory]
		[InlineData(BossTransversium.MyState.sleeping, 0.85f, 0)] // a sleeping boss needs the bomb within 80% of the range
		[InlineData(BossTransversium.MyState.sleeping, 0.75f, 1)]
		[InlineData(BossTransversium.MyState.spin, 0.95f, 2)]      // an awake one takes it anywhere in range; the second hit counts twice
		[InlineData(BossTransversium.MyState.spin, 1.05f, 0)]
		public void TransversiumBoss_BombHurtsWithinItsRange(BossTransversium.MyState state, float range, int damage)
		{
			WorldHelpers.BuildWorld();
			BossTransversium boss = BossHelpers.TransversiumArena(new Vector3(0, 0, 8));
			BossHelpers.Activate(boss);
			EngineLoop.Run(2);
			// A bomb at the boss's own position wakes it, and the test then waits for the spin
			// state.
			if (state == BossTransversium.MyState.spin)
			{
				boss.BombExploded(boss.transform.position); // wakes it
				Assert.True(EngineLoop.RunUntil(() => boss.GetBossState() == state, 600));
			}
			// The damage is measured from here, so the bomb that woke the boss is not counted.
			int before = boss.GetDamageCounter();

			// Places the bomb range times explodeDistance to the right. For example, 0.85 puts it
			// at 85% of the range, beyond the 80% a sleeping boss reacts to, so the damage is 0.
			boss.BombExploded(boss.transform.position + Vector3.right * boss.explodeDistance * range);

			Assert.Equal(damage, boss.GetDamageCounter() - before);
			// A bomb that deals damage also puts the boss into its damaged state, and one that
			// deals none leaves it out of that state.
			Assert.Equal(damage > 0, boss.GetBossState() == BossTransversium.MyState.damaged);
		}
	
		[Fact]
		public void TeleportBoss_ShieldTurnsTheBombAwayAndTilesWrapAroundTheRing()
		{
			World w = WorldHelpers.BuildWorld();
			BossTeleportArenaHandler arena = BossHelpers.TeleportArena(Vector3.zero, BossTeleportArenaHandler.DebugStartPhases.Phase3);
			BossHelpers.Activate(arena);
			EngineLoop.Run(2);
			w.Player.transform.position = new Vector3(0, 0, -6);
			// The shield must be up before the bomb is sent, so that the shield is what turns it
			// away.
			Assert.True(EngineLoop.RunUntil(() => arena.bossTeleport.ShieldActive, 600), "the hovering boss raised no shield");

			arena.HandleBombOrbImpact(Vector3.forward); // a bomb orb reaches it
			EngineLoop.Run(1);

			// The shielded boss takes no damage and saves nothing.
			Assert.False(arena.bossTeleport.IsInDamagedState());
			Assert.False(Saved(GameStates.teleportAbilityUnlocked));
			// Indexes outside the ring wrap around, as on a ring of six tiles: -1 gives field 5
			// and 7 gives field 1.
			Assert.Equal(5, arena.GetArenaTileFromIndex(-1).fieldIndex);
			Assert.Equal(1, arena.GetArenaTileFromIndex(7).fieldIndex);
		}

		[Fact]
		public void TeleportBoss_APushUnderWayWhenTheBossIsBeatenStillLandsThePlayer()
		{
			World w = WorldHelpers.BuildWorld();
			BossTeleportArenaHandler arena = BossHelpers.TeleportArena(Vector3.zero, BossTeleportArenaHandler.DebugStartPhases.Phase3);
			BossHelpers.Activate(arena);
			EngineLoop.Run(2);
			w.Player.transform.position = new Vector3(0, 0, -6);
			EngineLoop.Run(2);

			arena.bossTeleport.AddPlayerPush(Vector3.back, 3f, 0.4f, 0.25f, 0.15f); // a tile's push, then the boss is beaten
			arena.bossTeleport.SetBossDefeated();

			// Even though the defeat comes right after the push starts, the player must be
			// unfrozen within 120 frames.
			Assert.True(EngineLoop.RunUntil(() => !w.Player.IsPhysicsFrozen(), 120), "the player stays frozen");
		}

		[Fact]
		public void SunBoss_ABeatenStageWithStagesLeftMovesOnWithoutSaving()
		{
			Orb orb = null;
			Gameplay.OrbAndAbilities.BulletAbility ability = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				orb = PuzzleHelpers.AbilityOrb(x.Root, new Vector3(0, 0, 1.5f), "sun_bulletSocket", OrbAbility.OrbAbilityTypes.Bullet, Orb.GfxStyles.Bullet);
				ability = PuzzleHelpers.BulletAbility(x.Root, orb);
			});
			PuzzleHelpers.PickUp(w, orb);
			SunBossArenaHandler arena = BossHelpers.SunArena(Vector3.zero, GameStates.sunBossPart1Complete);
			var stages = arena.stageHandler.stages;
			// Inserts a second stage, reusing the first stage's attacks, between the two original
			// stages, so that winning the first stage still leaves stages to go.
			arena.stageHandler.stages = new[] { stages[0], new SunBossStage { obstacleHolder = new GameObject("SecondStage"),
				openingAttacks = stages[0].attacks, attacks = stages[0].attacks, attacksCustom = stages[0].attacks }, stages[1] };
			arena.autoStart = true;
			BossHelpers.Activate(arena);
			var state = () => BossHelpers.Get<SunBossArenaHandler.State>(arena, "state");
			Assert.True(EngineLoop.RunUntil(() => state() == SunBossArenaHandler.State.Fighting, 600));

			// Delivers a hit straight to the body collider with the ability's first pooled bullet,
			// without flying a shot.
			arena.boss.vulnerableState.bodyCollider.OnImpact(ability._bullets[0]);
			Assert.True(EngineLoop.RunUntil(() => state() == SunBossArenaHandler.State.StageTransition, 600));
			// A stage won with stages left over saves nothing, but it is marked complete.
			Assert.False(Saved(GameStates.sunBossPart1Complete));
			Assert.True(stages[0].isComplete);
			Assert.True(EngineLoop.RunUntil(() => state() == SunBossArenaHandler.State.Fighting, 600)); // on to the next stage
			// The next stage starts with the boss unhurt.
			Assert.False(arena.boss.IsHurt());
		}
	
		[Fact]
		public void SunBoss_TheTeleportButtonStartsTheFightBeforeTheArenaHasWelcomedThePlayer()
		{
			Orb orb = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				orb = PuzzleHelpers.AbilityOrb(x.Root, new Vector3(0, 0, 1.5f), "sun_bulletSocket", OrbAbility.OrbAbilityTypes.Bullet, Orb.GfxStyles.Bullet);
				PuzzleHelpers.BulletAbility(x.Root, orb);
			});
			PuzzleHelpers.PickUp(w, orb);
			SunBossArenaHandler arena = BossHelpers.SunArena(Vector3.zero, GameStates.sunBossPart1Complete);
			BossHelpers.Activate(arena);
			EngineLoop.Run(2);
			Assert.Null(SunBossArenaHandler.Instance); // still inactive: the bridge is off, so no welcome has shown the arena

			arena.teleportButton.activated(); // the player's super jump from the teleport button
			Assert.True(EngineLoop.RunUntil(() => BossHelpers.Get<SunBossArenaHandler.State>(arena, "state") == SunBossArenaHandler.State.Fighting, 900),
				"the fight did not start: " + BossHelpers.Get<SunBossArenaHandler.State>(arena, "state"));
			// Once the fight starts, the arena has become the static instance.
			Assert.Same(arena, SunBossArenaHandler.Instance);
		}

		[Fact]
		public void CloakBoss_AHitBeforeTheFinalPhaseOnlyHurtsIt()
		{
			World w = WorldHelpers.BuildWorld();
			// Same arena as the defeat test, but started with 1 where that test passes 2, so the
			// hit comes before the final phase.
			BossCloak boss = BossHelpers.CloakArena(new Vector3(0, 0, 8), 1, new Vector3(0, 0, 5.5f));
			BossHelpers.Activate(boss);
			EngineLoop.Run(30);

			Assert.True(BossHelpers.FlyThrusterOntoBoss(boss, w.Player, () => boss.GetCurrentState() is BossStateCloakTakeDamage, 3000));
			Assert.Equal(2, boss.bossPhase); // the next phase is the final one
			// A hit outside the final phase writes no save.
			Assert.False(Saved(GameStates.cloakAbilityUnlocked));
		}
	
		[Fact]
		public void CloakBoss_AGrabBeforeItHasCloakedHoldsThePlayer()
		{
			World w = WorldHelpers.BuildWorld();
			BossCloak boss = BossHelpers.CloakArena(new Vector3(0, 0, 8), 2, new Vector3(0, 0, 5.5f));
			BossHelpers.Activate(boss);
			EngineLoop.Run(30); // rising in the final phase: it cloaks when the chase starts
			Assert.False(boss.isCloaked);

			boss.ChangeState<BossStateCloakGrabPlayer>(); // as its dash catches the player
			EngineLoop.Run(10);

			// Being held means the boss's holder transform and the player coincide to within 0.01
			// units.
			Assert.True(Vector3.Distance(boss.cloakBossAnimInterface.playerHolderTransform.position, w.Player.transform.position) < 0.01f, "the player was not held");
		}

		[Fact]
		public void BulletBoss_TheFirstStartKeepsTheArmourPlatesOnTheBody()
		{
			WorldHelpers.BuildWorld();
			BossBulletLevelHandler level = BossHelpers.BulletArena(new Vector3(0, 0, 10), 4, new Vector3(0, 0, 1.5f));
			BulletBossAnim anim = level.chaseBoss.animInterface;
			Vector3 at = anim._bodyParent.position + Vector3.up;
			var plate = BossHelpers.Add<BoxCollider>("ArmorPlate", anim._bodyParent, at); // a drill plate as the rig holds it
			plate.gameObject.AddComponent<Rigidbody>();
			plate.gameObject.AddComponent<AudioBulletBossArmor>();
			// Gives the animator exactly one drill armour, backed by the plate, with a skinned
			// mesh under it.
			anim.drillArmors = new[] { new BulletBossAnim.DrillArmor { midJoint = plate.transform, mesh = BossHelpers.Add<SkinnedMeshRenderer>("ArmorMesh", plate.transform) } };

			BossHelpers.Activate(level); // the animator's leg count starts below the boss's four legs
			EngineLoop.Run(2);

			Assert.Empty(EngineLoop.LoggedExceptions);
			// The plate stays parented to the body and unmoved to within 0.01 units, and the start
			// logs no exception.
			Assert.Same(anim._bodyParent, plate.transform.parent);
			Assert.True(Vector3.Distance(at, plate.transform.position) < 0.01f);
		}

		[Fact]
		public void BulletBoss_AKeyInItsReceiverReportsItsActivationOnce()
		{
			BossBulletAmberTarget amber = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				amber = BossHelpers.Add<BossBulletAmberTarget>("AmberTarget", x.Root, new Vector3(0, 2, 0));
				amber.key = BossHelpers.Add<KeyBulletBoss>("Key", amber.transform);
				// Connects the amber target and its key to the world root before the world starts.
				BossHelpers.Wire(x.Root, new Component[] { amber, amber.key });
			});
			var hole = BossHelpers.Add<Transform>("KeyHole", w.Root, new Vector3(3, 1, 0));
			// Fills the private key receiver with the key hole and two materials made from the
			// Standard shader.
			BossHelpers.Set(amber, "_keyTarget", new BossBulletWakeUpTarget.KeyReceiver { keyHoleObject = hole.gameObject,
				lightMaterial = new Material(Shader.Find("Standard")), lightRodMaterial = new Material(Shader.Find("Standard")) });
			amber.key.SetKeyAudio(amber.audKeys); // as the smash that freed the key gave it
			int activations = 0;

			amber.KeyDeactivateBossAmor(a => activations++); // the wake-up target sends the circling key into its receiver
			Assert.True(EngineLoop.RunUntil(() => amber.currentState == BossBulletAmberTarget.State.ActivationFinished, 900), "the key did not reach its receiver");
			// Two more frames after the activation finishes, so that a second report would still
			// be counted.
			EngineLoop.Run(2);

			// The callback must fire exactly once.
			Assert.Equal(1, activations);
		}

		[Fact]
		public void BulletBoss_AKeyCirclingThePlatformBobsUpAndDown()
		{
			KeyBulletBoss key = null;
			WorldHelpers.BuildWorld(x => key = BossHelpers.Wire(BossHelpers.Add<KeyBulletBoss>("Key", x.Root, new Vector3(4, 0, 0)), x.Root));
			key.StartMoveInCircle(); // around the platform at the origin, on the circle's first slot
			// highest keeps the largest height away from zero, measured only after 4.5 s, once the
			// key has settled on its slot.
			float start = Time.time, highest = 0;

			while (Time.time - start < 7f)
			{
				EngineLoop.RunFrame();
				if (Time.time - start > 4.5f) highest = Mathf.Max(highest, Mathf.Abs(key.transform.position.y)); // settled on its slot
			}

			// Over the 2.5 s of measuring, the key must move more than 0.4 units from zero height.
			Assert.True(highest > 0.4f, "the key bobbed by " + highest);
		}

		[Fact]
		public void BulletBoss_ADashIntoALegThatIsNotVulnerableBreaksNothingTheLegCatchesThePlayer()
		{
			World w = WorldHelpers.BuildWorld();
			BossBulletLevelHandler level = BossHelpers.BulletArena(new Vector3(0, 0, 10), 2, new Vector3(0, 0, 1.5f));
			BossHelpers.Activate(level);
			EngineLoop.Run(30);
			BossHelpers.LaunchIntoBulletArena(w, level);
			BossHelpers.Get<BossBulletWakeUpTarget>(level, "tutorialArena.wakeUpTarget").OnDestroyTarget();
			BulletBossLeg stuck = BossHelpers.LureStickyAttack(w, level, out _);
			// The arena starts with two legs, so Single finds exactly the one that is not stuck
			// and throws otherwise.
			BulletBossLeg other = BossHelpers.BulletLegs(level).Single(l => l != stuck);

			// The dash goes at the leg that is not vulnerable and succeeds once that leg reports
			// catching the player.
			Assert.True(BossHelpers.DashAt(w, level, other.ikEndJoint.position, () => level.chaseBoss.LegCaughtPlayer != null), "the leg did not catch the dash");
			Assert.Same(other, level.chaseBoss.LegCaughtPlayer);
			// Neither leg broke, and the stuck leg is still open to a dash.
			Assert.Equal(2, BossHelpers.BulletLegs(level).Count);
			Assert.True(stuck.isVulnerable);
		}
	}
}
