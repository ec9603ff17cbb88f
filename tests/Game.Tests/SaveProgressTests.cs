/*
 * Drives the save system through a simulated engine loop and checks what reaches the progress
 * file: save-point triggers the player walks into, direct TriggerSavePoint calls, how the boot
 * treats build-stamped or unreadable files, moon devices that record secrets, and achievement
 * unlocks seen through the Steamworks API. Most tests build a world or boot only the save system,
 * advance frames, wait for the asynchronous write with WaitSaved, then read the file back through
 * Saved. Some write a progress file before booting to represent an earlier run, and Reboot replays
 * the boot so the in-memory state is rebuilt from disk.
 */
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;
using Utility;
using Welbelor.Achievements;
using Welbelor.Save;
using Xunit;
using static LoadGameStateSystem;

namespace Game.Tests
{
	/// <summary>
	/// Save points, secrets and switches, and achievements.
	/// </summary>
	public class SaveProgressTests : EngineTest
	{
		/// <summary>
		/// Reads and parses the progress file on every access, so asserts through it check what was
		/// persisted, not the SaveSystem's in-memory copy.
		/// </summary>
		static SaveSystem.GameProgressData Saved => BootHelpers.ReadProgress().savedData;

		/// <summary>
		/// Clears the engine loop and boots only the save system again, so the SaveSystem instance
		/// after this call holds whatever it loaded from the file.
		/// </summary>
		static void Reboot()
		{
			EngineLoop.Reset();
			UiHelpers.BootSaveOnly();
		}

		static SaveProgressTrigger NewSaveTrigger(World w, GameStates state)
		{
			// Placed at x = 3 on the player's walking line, so walking right for 30 frames carries
			// the player through the box.
			Transform t = WorldHelpers.Node("SaveProgressTrigger", w.Root, new Vector3(3f, 1f, 0f));
			// The object stays inactive while the collider and trigger are added and configured;
			// the trigger's startup callbacks therefore run only on the SetActive(true) below,
			// with gameState already set.
			t.gameObject.SetActive(false);
			var box = t.gameObject.AddComponent<BoxCollider>();
			box.size = new Vector3(1f, 2f, 4f);
			box.isTrigger = true;
			var trigger = t.gameObject.AddComponent<SaveProgressTrigger>();
			trigger.gameState = state;
			t.gameObject.SetActive(true);
			return trigger;
		}

		[Fact]
		public void SaveProgressTrigger_PlayerWalksIn_ProgressFileRaised()
		{
			WorldHelpers.BuildWorld(w => NewSaveTrigger(w, GameStates.firstWarp));
			// Before the trigger is reached the file holds the default starting state.
			Assert.Equal(GameStates.intro, Saved.gameState);

			UiHelpers.WalkRight(30);
			UiHelpers.WaitSaved();

			Assert.Equal(GameStates.firstWarp, Saved.gameState);
			Assert.Equal(GameStates.firstWarp, Saved.maxGameState);
			// Every write stamps the running build's version into the file.
			Assert.Equal(UiHelpers.Version, BootHelpers.ReadProgress().buildVersion);
		}

		[Theory]
		[InlineData("key", GameStates.firstWarp, false)]
		[InlineData("orb", GameStates.firstWarp, false)]
		[InlineData("", GameStates.test, false)]
		[InlineData("force", GameStates.test, true)]
		public void SaveProgressTrigger_NeedsKeyOrOrbWhenAsked_OlderStateOnlyWhenForced(string condition, GameStates state, bool saves)
		{
			// Cases: "key" requires a key the player does not hold, "orb" requires an orb placed
			// off the walking path at (-10, 1, 10) that the player never picks up, "" asks for
			// GameStates.test with no condition, and "force" asks for it with forceReSave. Only
			// the forced case is expected to change the saved state.
			World world = WorldHelpers.BuildWorld(w =>
			{
				SaveProgressTrigger trigger = NewSaveTrigger(w, state);
				trigger.requirePlayerHasAKey = condition == "key";
				trigger.forceReSave = condition == "force";
				if (condition == "orb")
				{
					Scenes.Guid(WorldHelpers.NewOrb("RequiredOrb", w.Root, new Vector3(-10f, 1f, 10f), null, null).gameObject, "required_orb");
					trigger.requireThatPlayerCarriesThisOrb_ref = new GuidReference("required_orb");
				}
			});

			UiHelpers.WalkRight(30);
			UiHelpers.WaitSaved();

			// Confirms the player really passed the trigger at x = 3, so an unchanged state comes
			// from the trigger's conditions and not from never reaching it.
			Assert.True(world.Player.transform.position.x > 3f);
			Assert.Equal(saves ? state : GameStates.intro, Saved.gameState);
		}

		[Fact]
		public void SavePoints_MoveForwardOnly_ForcedStepBackKeepsMax_AndSurviveReboot()
		{
			SaveSystem save = UiHelpers.BootSaveOnly();
			Assert.Equal(GameStates.intro, Saved.gameState);

			save.TriggerSavePoint(GameStates.firstWarp);
			UiHelpers.WaitSaved();
			Assert.Equal(GameStates.firstWarp, Saved.gameState);
			Assert.Equal(GameStates.firstWarp, Saved.maxGameState);

			// An older state is ignored: nothing is saved.
			save.TriggerSavePoint(GameStates.introFinished);
			// IsReady staying true means no write was started, which is why there is no WaitSaved
			// here.
			Assert.True(save.IsReady);
			Assert.Equal(GameStates.firstWarp, save.GameProgressSave.savedData.gameState);

			// Forced, the state goes back but the furthest state stays.
			save.TriggerSavePoint(GameStates.introFinished, true);
			UiHelpers.WaitSaved();
			Assert.Equal(GameStates.introFinished, Saved.gameState);
			Assert.Equal(GameStates.firstWarp, Saved.maxGameState);

			Reboot();
			// After the reboot the in-memory state matches the file, showing both values were
			// persisted and not only held in memory.
			Assert.Equal(GameStates.introFinished, SaveSystem.Instance.GameProgressSave.savedData.gameState);
			Assert.Equal(GameStates.firstWarp, Saved.maxGameState);
		}

		[Theory]
		[InlineData(UiHelpers.Version, false, GameStates.cloakBoss)]
		[InlineData("older-build", false, GameStates.intro)]
		[InlineData(UiHelpers.Version, true, GameStates.intro)]
		public void Boot_KeepsSaveOfThisBuild_ResetsOtherBuildOrUnreadableFile(string version, bool corrupt, GameStates expected)
		{
			// Each case starts from a file that claims cloakBoss for both the current and furthest
			// state, stamped with the given version.
			UiHelpers.WriteProgress(new SaveSystem.GameProgressData { gameState = GameStates.cloakBoss, maxGameState = GameStates.cloakBoss }, version);
			if (corrupt)
			{
				// Twenty arbitrary bytes replace the file, so it no longer parses as a save.
				File.WriteAllBytes(BootHelpers.ProgressFile, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 });
			}

			UiHelpers.BootSaveOnly();

			Assert.Equal(expected, SaveSystem.Instance.GameProgressSave.savedData.gameState);
			Assert.Equal(expected, Saved.gameState);
			Assert.Equal(expected, Saved.maxGameState);
			// In all three cases the boot leaves a file stamped with this build, either the kept
			// one or a rewritten default.
			Assert.Equal(UiHelpers.Version, BootHelpers.ReadProgress().buildVersion);
		}

		[Fact]
		public void MoonChargeDevice_HoldAction_SecretSavedAndAchievementUnlocked()
		{
			MoonChargeDevice moon = null;
			WorldHelpers.BuildWorld(w => moon = UiHelpers.NewMoonDevice(w, new Vector3(3f, 0f, 0f), GameSecrets.Moon_Cloak1, AchievementType.Moon_Cloak1));
			// Twenty-five frames of walking right bring the player from the origin to the device
			// at x = 3.
			UiHelpers.WalkRight(25);

			WorldHelpers.Action(true);
			EngineLoop.Run(60);
			// After 60 held frames the charge is partway; the further 120 frames finish it.
			Assert.InRange(moon.GetChargeFrac(), 0.2f, 0.9f);
			EngineLoop.Run(120);
			UiHelpers.WaitSaved();

			// Secrets are stored as a bitmask, one bit per GameSecrets value, so a single found
			// secret gives exactly its own bit.
			Assert.Equal(1 << (int)GameSecrets.Moon_Cloak1, Saved.secrets);
			// The Steamworks call returns false on failure, so both the return value and the out
			// flag must be true.
			Assert.True(SteamUserStats.GetAchievement("Moon_Cloak1", out bool achieved) && achieved);
		}

		[Fact]
		public void MoonChargeDevice_ReleasedEarlyNoSecret_FoundSecretLoadsFinished()
		{
			MoonChargeDevice moon = null;
			WorldHelpers.BuildWorld(w => moon = UiHelpers.NewMoonDevice(w, new Vector3(3f, 0f, 0f), GameSecrets.Moon_Teleport1, AchievementType.Moon_Teleport1));
			UiHelpers.WalkRight(25);
			WorldHelpers.Action(true);
			EngineLoop.Run(90);
			WorldHelpers.Action(false);
			EngineLoop.Run(120);
			// Releasing after 90 frames leaves the charge unfinished; 120 idle frames later it has
			// fallen back to zero and no secret was written.
			Assert.Equal(0f, moon.GetChargeFrac());
			Assert.Equal(0, Saved.secrets);

			// A secret found in an earlier run: the statue is gone at load and charging does nothing.
			EngineLoop.Reset();
			var progress = new SaveSystem.GameProgressData { gameState = GameStates.intro, maxGameState = GameStates.intro };
			progress.SetSecretFound(GameSecrets.Moon_Teleport1, true);
			UiHelpers.WriteProgress(progress);
			WorldHelpers.BuildWorld(w => moon = UiHelpers.NewMoonDevice(w, new Vector3(3f, 0f, 0f), GameSecrets.Moon_Teleport1, AchievementType.Moon_Teleport1));
			// The device reads the found secret while loading and hides its moonAncestor object.
			Assert.False(moon.moonAncestor.gameObject.activeSelf);
			UiHelpers.WalkRight(25);
			WorldHelpers.Action(true);
			EngineLoop.Run(60);
			Assert.Equal(0f, moon.GetChargeFrac());
		}

		/// <summary>A key barrier cluster with no pieces (already prepared), its glow material and enter trigger.</summary>
		static KeyBarrierCluster EmptyBarrier(string name, Transform parent)
		{
			// The cluster gets a Pieces node with no children, a glow material, a trigger and an
			// empty orb list, so no piece or orb lookup has anything to resolve.
			var cluster = WorldHelpers.Child<KeyBarrierCluster>(name, parent);
			cluster.parent_allKeyBarriers = WorldHelpers.Node("Pieces", cluster.transform, Vector3.zero);
			// Sets the cluster's isPrepared field through the helper.
			WorldHelpers.Set(cluster, "isPrepared", true);
			cluster.glowMat = PuzzleHelpers.Mat("KeyBarrierGlow");
			cluster.trigger = WorldHelpers.Child<CollisionEvents>("Trigger", cluster.transform);
			cluster.moveUpRequireTheseOrbsInSection_refs = new GuidReference[0];
			return cluster;
		}

		[Fact]
		public void MainAreaComplete_LoadsTheCloakShiftAtTheKeyHiveRoutePoint_AndClearsTheArea()
		{
			StateLoader_CloakWorld_14GreenInGreen_02BMainArea area = null;
			WorldHelpers.BuildWorld(w =>
			{
				area = WorldHelpers.Child<StateLoader_CloakWorld_14GreenInGreen_02BMainArea>("MainArea", w.Root);
				area.cloakShiftPosition = WorldHelpers.Child<CloakShiftPosition>("CloakShift", area.transform);
				// Four targets spaced 5 units apart on x at z = 10; the expected route point is
				// targets[3], which sits at (15, 0, 10).
				area.cloakShiftPosition.targets = new Transform[4];
				for (int i = 0; i < 4; i++)
					area.cloakShiftPosition.targets[i] = WorldHelpers.Node("Target" + i, area.transform, new Vector3(5f * i, 0f, 10f));
				area.keyBarrier1 = EmptyBarrier("Barrier1", area.transform);
				area.keyBarrier2 = EmptyBarrier("Barrier2", area.transform);
				area.keyKiller = WorldHelpers.Child<KeyKiller>("KeyKiller", area.transform);
				area.liftMoveBackTrigger = WorldHelpers.Node("LiftMoveBackTrigger", area.transform, Vector3.zero).gameObject;
			});

			// One frame after loading areaComplete, the cloak shift must stand on that point and
			// the key killer and lift trigger must be switched off.
			area.LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_02BMainArea.MyState.areaComplete);
			EngineLoop.Run(1);

			Assert.Equal(area.cloakShiftPosition.targets[3].position, area.cloakShiftPosition.transform.position);
			Assert.False(area.keyKiller.gameObject.activeSelf);
			Assert.False(area.liftMoveBackTrigger.activeSelf);
			// Any exception the engine loop caught while loading fails the test even if the
			// visible results look right.
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void SecretsAndSwitches_SetOneBitEach_SaveOnce_ReloadClearsOnlySwitches()
		{
			SaveSystem save = UiHelpers.BootSaveOnly();

			save.TriggerSavePoint(GameSecrets.Moon_Cloak2);
			UiHelpers.WaitSaved();
			save.TriggerSavePoint(GameSecrets.Password_Sun);
			UiHelpers.WaitSaved();
			save.TriggerSavePoint(GameStateSwitches.OrbBotBridgeLeftBehind);
			UiHelpers.WaitSaved();
			// The expected secrets mask is two single bits OR-ed together, one per secret; the
			// switch goes into its own separate mask.
			Assert.Equal((1 << 7) | (1 << 21), Saved.secrets);
			Assert.Equal(1 << 4, Saved.switches);

			// A secret already found, and None, do not save again.
			save.TriggerSavePoint(GameSecrets.Moon_Cloak2);
			save.TriggerSavePoint(GameSecrets.None);
			save.TriggerSavePoint(GameStateSwitches.None);
			// Re-finding a secret and passing None start no write, so the save is still ready
			// without waiting.
			Assert.True(save.IsReady);

			// Reloading the game (load a save point, the end of the game) clears the switches only.
			LoadUtils.ReloadGame(GameStates.firstWarp);
			UiHelpers.WaitSaved();
			Assert.Equal((1 << 7) | (1 << 21), Saved.secrets);
			Assert.Equal(0, Saved.switches);
			Assert.True(Saved.WasSecretFound(GameSecrets.Password_Sun));
			Assert.False(Saved.WasSecretFound(GameSecrets.Moon_Cloak1));
		}

		[Fact]
		public void Achievements_UnlockReachesSteamAndIsStored()
		{
			UiHelpers.BootSaveOnly();
			var stored = new List<string>();
			// Registers a Steamworks callback that records the name in each
			// UserAchievementStored_t, showing the unlock was stored as well as set.
			Callback<UserAchievementStored_t>.Create(p => stored.Add(p.m_rgchAchievementName));
			var achievements = new GameObject("Achievements").AddComponent<AchievementsManager>();

			achievements.UnlockAchievement(AchievementType.Game_Completed);
			// Three frames give the unlock and its store callback time to be dispatched.
			EngineLoop.Run(3);

			Assert.True(SteamUserStats.GetAchievement("Game_Completed", out bool achieved) && achieved);
			Assert.Contains("Game_Completed", stored);
		}

		[Fact]
		public void Achievements_DelayedUnlockWaitsGameTime_NoneAndEarlyUnlocksDropped()
		{
			// The manager exists before BootSaveOnly has brought the platform up.
			var achievements = new GameObject("Achievements").AddComponent<AchievementsManager>();
			// Before the platform is up the unlock is dropped.
			achievements.UnlockAchievement(AchievementType.Ability_Cloak);
			UiHelpers.BootSaveOnly();
			Assert.False(SteamUserStats.GetAchievement("Ability_Cloak", out bool early) && early);

			achievements = new GameObject("Achievements").AddComponent<AchievementsManager>();
			achievements.UnlockAchievement(AchievementType.None);
			achievements.UnlockAchievementDelayed(AchievementType.Ability_Bullet, 1f);
			// With timeScale at 0, 120 frames advance no scaled game time, so the one-second delay
			// has not run out.
			Time.timeScale = 0f;
			EngineLoop.Run(120);
			Assert.False(SteamUserStats.GetAchievement("Ability_Bullet", out bool paused) && paused);
			Time.timeScale = 1f;
			// Once time runs again, 70 frames are expected to exceed the one-second delay.
			EngineLoop.Run(70);
			Assert.True(SteamUserStats.GetAchievement("Ability_Bullet", out bool done) && done);
		}

		[Fact]
		public void Achievements_ResyncedAtBootFromMaxStateAndSecrets()
		{
			// The current state is intro but the furthest is cloakAbilityUnlocked, and two secrets
			// are marked found.
			var progress = new SaveSystem.GameProgressData { gameState = GameStates.intro, maxGameState = GameStates.cloakAbilityUnlocked };
			progress.SetSecretFound(GameSecrets.Moon_Teleport2, true);
			progress.SetSecretFound(GameSecrets.Moon_Bullet3, true);
			UiHelpers.WriteProgress(progress);

			UiHelpers.BootSaveOnly();

			// Expected on after boot: the ability achievements up to the furthest state and the
			// Moon_Teleport2 secret's achievement.
			foreach (string id in new[] { "Ability_Transversium", "Ability_Cloak", "Moon_Teleport2" })
			{
				Assert.True(SteamUserStats.GetAchievement(id, out bool on) && on, id);
			}
			// Expected off: a later ability, the other secret's achievement even though its bit is
			// set, and game completion.
			foreach (string id in new[] { "Ability_Teleport", "Moon_Bullet3", "Game_Completed" })
			{
				Assert.False(SteamUserStats.GetAchievement(id, out bool on) && on, id);
			}
		}
	}
}
