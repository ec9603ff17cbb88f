using Gameplay.Bosses.Teleport;
using UnityEngine;
using Welbelor.Save;
using Xunit;
using static LoadGameStateSystem;

namespace Game.Tests
{
	/// <summary>Jobs 40-44: the bosses, from their entry points to the save point their defeat writes.</summary>
	public class BossTests : EngineTest
	{
		static bool Saved(GameStates state) => SaveSystem.Instance.GameProgressSave.savedData.gameState == state;

		/// <summary>Runs until the progress file on disk holds the state.</summary>
		static void AssertSavedOnDisk(GameStates state)
		{
			UiHelpers.WaitSaved();
			Assert.Equal(state, BootHelpers.ReadProgress().savedData.gameState);
		}

		public BossTests()
		{
			BossHelpers.ResetGameStatics();
		}

		[Fact]
		public void Job40_TransversiumBoss_FourBombHitsKillItAndSaveTransversiumAbility()
		{
			World w = WorldHelpers.BuildWorld();
			BossTransversium boss = BossHelpers.TransversiumArena(new Vector3(0, 0, 8)); // the player stands in its area trigger
			BossHelpers.Activate(boss);

			Assert.True(BossHelpers.BombTheBoss(boss, () => Saved(GameStates.transversiumAbilityUnlock), 3000));
			AssertSavedOnDisk(GameStates.transversiumAbilityUnlock);
			Assert.Equal(BossTransversium.MyState.dead, boss.GetBossState());
			Assert.False(boss.gameObject.activeSelf);
			Assert.False(boss.arenaFloor.activeSelf);
		}

		[Fact]
		public void Job43_CloakBoss_ThrusterBombOnTheReloadingBossKillsItAndSavesCloakAbility()
		{
			World w = WorldHelpers.BuildWorld();
			Gameplay.Bosses.Cloak.BossCloak boss = BossHelpers.CloakArena(new Vector3(0, 0, 8), 2, new Vector3(0, 0, 5.5f));
			BossHelpers.Activate(boss);
			EngineLoop.Run(30);

			Assert.True(BossHelpers.FlyThrusterOntoBoss(boss, w.Player, () => Saved(GameStates.cloakAbilityUnlocked), 2400));
			AssertSavedOnDisk(GameStates.cloakAbilityUnlocked);
			Assert.True(boss.isBossActive);
			Assert.IsType<Gameplay.Bosses.Cloak.States.BossStateCloakDie>(boss.GetCurrentState());
		}

		[Fact]
		public void Job42_TeleportBoss_BombOrbHitInFinalPhaseSavesTeleportAbility()
		{
			World w = WorldHelpers.BuildWorld();
			BossTeleportArenaHandler arena = BossHelpers.TeleportArena(Vector3.zero, BossTeleportArenaHandler.DebugStartPhases.Phase3);
			BossHelpers.Activate(arena);
			EngineLoop.Run(2);
			w.Player.transform.position = new Vector3(0, 0, -6); // walks into the arena trigger

			Assert.True(BossHelpers.DodgeAndTakeBomb(arena, w.Player, () => Saved(GameStates.teleportAbilityUnlocked), 2400));
			AssertSavedOnDisk(GameStates.teleportAbilityUnlocked);
			Assert.False(arena.bossTeleport.ShieldActive);
		}
	}
}
