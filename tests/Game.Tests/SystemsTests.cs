/*
 * Exercises engine-side systems through the simulated engine loop: scene streaming driven by the
 * player's position, safe zones, unload triggers and failed scene loads, addressable preloading
 * with shared reference-counted requests, the debug menu drawn on a text terminal, the platform
 * layer, a tick-driven task queue, activity launch intents, the memory-release empty scene, camera
 * recording and screenshot tools, and FMOD audio instance slots. Most tests build a world, move
 * the player with SystemsHelpers.MovePlayer or press keys, run a number of frames, then inspect
 * loader flags, AssetManager requests, terminal lines or timing. Several rely on counted frames,
 * so changing a frame count can change which state is observed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RenmeVia;
using RenmeVia.Activities;
using RenmeVia.Activities.Actions;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utility;
using UnityEngine.AddressableAssets;
using Welbelor;
using Welbelor.Achievements;
using Welbelor.AssetManagement;
using Welbelor.UI;
using Welbelor.Platform;
using Welbelor.Save;
using Xunit;
using static LoadGameStateSystem;

namespace Game.Tests
{
	/// <summary>
	/// Dynamic loading, asset preloading, debug menu, platform layer, memory-release
	/// scene, trailer and screenshot tools, audio sources.
	/// </summary>
	public class SystemsTests : EngineTest
	{
		// ---- dynamic loading ----

		/// <summary>
		/// The world with the loaders of the given streamed scenes in its main scene, reached as every
		/// main scene is (a reload: all streamed scenes load before the wake-up), and the dynamic
		/// loading started as the state loading starts it.
		/// </summary>
		static World StreamingWorld(Action<World> extra, params string[] scenes)
		{
			// Auto reload makes the streamed scenes load before the main scene's wake-up, as on a
			// real reload.
			SceneLoader.EnableAutoReload();
			World w = WorldHelpers.BuildWorld(x =>
			{
				foreach (string scene in scenes) SystemsHelpers.Loader(scene);
				extra?.Invoke(x);
			});
			// Starts dynamic loading by hand at the point where state loading would start it.
			Globals.instance.dynamicLoadingSystem.EnsureAssetsLoaded();
			return w;
		}

		[Fact]
		public void DynamicLoading_StreamsASceneOutAndBackInByPlayerPosition()
		{
			string cave = SystemsHelpers.StreamedScene("Cave", new Vector3(20f, 0f, 0f), new Vector3(10f, 10f, 10f));
			World w = StreamingWorld(null, cave);
			SceneLoader loader = SceneLoader.Find(cave);
			Assert.Equal(DynamicLoadingSystemStatus.Initialized, Globals.instance.dynamicLoadingSystem.Status);
			// The cave's one loading zone is the only zone registered.
			Assert.Single(Globals.instance.dynamicLoadingSystem.Zones);

			// The player is far from the cave: its streamed parts go, the scene's own objects stay.
			EngineLoop.Run(3);
			// Unloading removes only the streamed parts: IsFullyLoaded turns false while
			// IsSceneLoaded stays true.
			Assert.False(loader.IsFullyLoaded);
			Assert.True(loader.IsSceneLoaded);
			Assert.Equal(0, SystemsHelpers.Parts("Cave"));

			SystemsHelpers.MovePlayer(w, new Vector3(20f, 0f, 0f), 4);
			Assert.True(loader.IsFullyLoaded);
			Assert.Equal(1, SystemsHelpers.Parts("Cave"));
		}

		[Fact]
		public void SafeZoneScene_WaitsForASafeZone_ForceBoxFinishesPendingLoadAtOnce()
		{
			// The extra arguments give the cave a 4-unit force box inside its 10-unit zone.
			string cave = SystemsHelpers.StreamedScene("Cave", new Vector3(20f, 0f, 0f), new Vector3(10f, 10f, 10f), true, new Vector3(4f, 4f, 4f));
			World w = StreamingWorld(x =>
			{
				// A 6-unit safe zone centred at x = -10, far from the cave, so the player can
				// stand in it while out of the cave's range.
				var safe = SystemsHelpers.TriggerBox<SafeLoadingZone>("SafeZone", x.Root, new Vector3(-10f, 0f, 0f), new Vector3(6f, 6f, 6f));
				safe.BoundingBox = safe.GetComponent<Collider>();
			}, cave);
			SceneLoader loader = SceneLoader.Find(cave);
			SceneActivator activator = Globals.instance.sceneActivator;

			// Out of range, the unload waits until the player stands in a safe zone.
			EngineLoop.Run(3);
			// The unload is queued in the scene activator's wait list and the cave stays fully
			// loaded until the player is in a safe zone.
			Assert.True(activator.HasLoadingInWaitList());
			Assert.True(loader.IsFullyLoaded);
			SystemsHelpers.MovePlayer(w, new Vector3(-10f, 0f, 0f), 3);
			Assert.False(activator.HasLoadingInWaitList());
			Assert.False(loader.IsFullyLoaded);

			// At the edge of the cave the load waits too, until the player reaches the force box.
			SystemsHelpers.MovePlayer(w, new Vector3(17.5f, 0f, 0f), 3);
			Assert.True(activator.HasLoadingInWaitList());
			Assert.False(loader.IsFullyLoaded);
			// Entering the force box at x = 20 completes the pending load within a single frame.
			SystemsHelpers.MovePlayer(w, new Vector3(20f, 0f, 0f), 1);
			Assert.True(loader.IsFullyLoaded);
			Assert.Equal(1, SystemsHelpers.Parts("Cave"));
		}

		[Fact]
		public void TriggerUnloadsWholeSceneOnce_CrossUniverseZoneLoadsItBackAndKeepsIt()
		{
			// The cave gets no zone of its own; it is loaded only through the CaveFromHub zone and
			// unloaded through the trigger at x = -10.
			string cave = SystemsHelpers.StreamedScene("Cave", Vector3.zero, Vector3.zero, zone: false);
			World w = StreamingWorld(x =>
			{
				SystemsHelpers.Zone("CaveFromHub", x.Ground.transform, new Vector3(20f, 0f, 0f), new Vector3(10f, 10f, 10f), cave);
				var unload = SystemsHelpers.TriggerBox<LoadScenesTrigger>("UnloadCave", x.Root, new Vector3(-10f, 1f, 0f), new Vector3(4f, 4f, 4f));
				unload.scenePaths = new[] { cave };
				unload.unload = true;
				unload.unloadWholeScene = true;
			}, cave);
			SceneLoader loader = SceneLoader.Find(cave);
			Assert.True(loader.IsFullyLoaded);

			SystemsHelpers.MovePlayer(w, new Vector3(-10f, 0f, 0f), 4);
			// Walking into the unload trigger removes the whole scene, not just its streamed
			// parts.
			Assert.False(loader.IsSceneLoaded);
			SystemsHelpers.MovePlayer(w, new Vector3(20f, 0f, 0f), 6);
			Assert.True(loader.IsFullyLoaded);

			// Far away and back through the spent trigger: the cave stays.
			SystemsHelpers.MovePlayer(w, new Vector3(0f, 0f, -20f), 4);
			SystemsHelpers.MovePlayer(w, new Vector3(-10f, 0f, 0f), 4);
			Assert.True(loader.IsFullyLoaded);
		}

		[Fact]
		public void SceneNotInTheBuild_FailsItsLoader_AndTheMainSceneWakesWithoutIt()
		{
			string cave = SystemsHelpers.StreamedScene("Cave", Vector3.zero, Vector3.zero, zone: false);
			// A path that is not in the build, so its loader must fail.
			const string missing = "Assets/Scenes/NotInTheBuild.unity";
			StreamingWorld(null, cave, missing);
			SceneLoader lost = SceneLoader.Find(missing);

			// The failed loader does not block the wake-up, the other scene still loads, and
			// loading progress reaches 1 although one loader failed.
			Assert.True(SceneActivator.IsWakeUpDone);
			Assert.True(SceneLoader.Find(cave).IsFullyLoaded);
			Assert.True(lost.HasFailed);
			Assert.False(lost.IsSceneLoaded);
			Assert.False(lost.IsBusy);
			Assert.Equal(1f, Globals.instance.sceneActivator.LoadingProgress);
		}

		// ---- asset preloading ----

		static AssetRequest Request(string address) =>
			AssetManager.Instance.GetAllRequests().TryGetValue(address, out AssetRequest r) ? r : null;

		static Texture3DPreloadZone PreloadZone(World x, string name, Vector3 at, params string[] addresses)
		{
			var zone = SystemsHelpers.TriggerBox<Texture3DPreloadZone>(name, x.Root, at, new Vector3(6f, 4f, 6f));
			// Sets the private address list through the helper.
			WorldHelpers.Set(zone, "_addresses", addresses);
			return zone;
		}

		[Fact]
		public void PreloadZone_LoadsItsAssetsWhilePlayerInside_ReleasesThemOnExit()
		{
			var atlas = new Texture3D(4, 4, 4, TextureFormat.ARGB32, false);
			// Only cave_0 gets a registered asset; cave_1 is expected to succeed as well.
			Addressables.RegisterAsset("indirect/cave_0", atlas);
			World w = WorldHelpers.BuildWorld(x => PreloadZone(x, "CavePreload", new Vector3(10f, 1f, 0f), "indirect/cave_0", "indirect/cave_1"));
			// No request exists before the player enters the zone at x = 10.
			Assert.Null(Request("indirect/cave_0"));

			SystemsHelpers.MovePlayer(w, new Vector3(10f, 0f, 0f), 5);
			Assert.Equal(AssetRequestStatus.Success, Request("indirect/cave_0").Status);
			Assert.Same(atlas, Request("indirect/cave_0").Asset);
			Assert.Equal(AssetRequestStatus.Success, Request("indirect/cave_1").Status);

			SystemsHelpers.MovePlayer(w, Vector3.zero, 3);
			// Leaving the zone releases both requests entirely.
			Assert.Null(Request("indirect/cave_0"));
			Assert.Null(Request("indirect/cave_1"));
		}

		[Fact]
		public void PreloadZones_ShareARequestPerAddress_ReportMissingKeys_ReleaseWhenDestroyed()
		{
			Texture3DPreloadZone a = null, b = null;
			Addressables.RegisterFailure("indirect/missing");
			World w = WorldHelpers.BuildWorld(x =>
			{
				a = PreloadZone(x, "PreloadA", new Vector3(10f, 1f, 0f), "indirect/shared", "indirect/missing");
				b = PreloadZone(x, "PreloadB", new Vector3(13f, 1f, 0f), "indirect/shared");
			});
			// Zone A spans x 7 to 13 and zone B 10 to 16, so at x = 11.5 the player is inside both
			// and the shared address is requested twice on a single request.
			SystemsHelpers.MovePlayer(w, new Vector3(11.5f, 0f, 0f), 5);
			Assert.Equal(2, Request("indirect/shared").ReferenceCount);
			// An address registered as a failure is reported as KeyNotFound.
			Assert.Equal(AssetRequestStatus.KeyNotFound, Request("indirect/missing").Status);

			// Entering again does not take the assets twice.
			SystemsHelpers.MovePlayer(w, new Vector3(15f, 0f, 0f), 3);
			SystemsHelpers.MovePlayer(w, new Vector3(11.5f, 0f, 0f), 3);
			Assert.Equal(2, Request("indirect/shared").ReferenceCount);

			// Destroying a zone drops its reference; after the last one the request is removed.
			UnityEngine.Object.Destroy(b.gameObject);
			EngineLoop.Run(1);
			Assert.Equal(1, Request("indirect/shared").ReferenceCount);
			UnityEngine.Object.Destroy(a.gameObject);
			EngineLoop.Run(1);
			Assert.Null(Request("indirect/shared"));
		}

		[Fact]
		public void SavePointPreviews_AroundTheSavedState_RestWhileInMenu()
		{
			World w = WorldHelpers.BuildWorld();
			var preloader = new GameObject("AssetPreloader").AddComponent<UIAssetPreloader>();
			GameStates[] visible = GameStatesDataContainer.Get().GetVisibleStates();

			// A new game: the current image and those around it, wrapping to the end of the list.
			preloader.PreloadSavePointImagesInBuffer();
			EngineLoop.Run(3);
			Assert.Equal(9, Previews());
			Assert.Equal(AssetRequestStatus.Success, Request(Preview(GameStates.intro)).Status);
			Assert.NotNull(Request(Preview(visible[visible.Length - 1])));
			Assert.NotNull(Request(Preview(visible[3])));

			// Requesting the remaining previews covers every visible state; clearing them goes
			// back to the buffer of nine.
			preloader.PreloadRemainingSavePointImages();
			EngineLoop.Run(2);
			Assert.Equal(visible.Length, Previews());
			preloader.ClearRemainingSavePointImages();
			Assert.Equal(9, Previews());

			w.Save.TriggerSavePoint(GameStates.cloakBoss);
			UiHelpers.WaitSaved();
			// After saving cloakBoss the buffer moves to centre on it, and intro drops out while
			// the count stays at nine.
			preloader.RefreshPreloadedSavePointImages();
			EngineLoop.Run(2);
			Assert.Equal(9, Previews());
			Assert.NotNull(Request(Preview(GameStates.cloakBoss)));
			Assert.Null(Request(Preview(GameStates.intro)));
		}

		/// <summary>
		/// Preview keys are the lowercased state name after a "ui\" prefix; Previews counts only
		/// keys with that prefix, so other asset requests do not affect the totals.
		/// </summary>
		static string Preview(GameStates state) => @"ui\" + state.ToString().ToLower();

		static int Previews()
		{
			int n = 0;
			foreach (string key in AssetManager.Instance.GetAllRequests().Keys) if (key.StartsWith(@"ui\")) n++;
			return n;
		}

		// ---- debug menu and cheats ----

		[Fact]
		public void DebugMenu_ClosedInThisBuild_OpenedThroughCheatSystemItRendersOnTheTerminal()
		{
			WorldHelpers.BuildWorld();
			CheatSystem cheats = Globals.instance.cheatSystem;
			DebugMenuSystem menu = cheats.GetMenuSystem();
			Terminal terminal = menu.GetTerminal();

			// No cheat input exists in this build: the menu keys do nothing.
			SystemsHelpers.Press(KeyCode.F11);
			SystemsHelpers.Press(KeyCode.Return);
			Assert.False(menu.isMenuOpen);
			Assert.False(terminal.enabled);
			Assert.Equal("", terminal.GetLine(0).Trim());

			// Opening through the menu system directly draws the title on row 0, the first page on
			// row 2 and the key help on the bottom row.
			menu.OpenMenuSystem();
			EngineLoop.Run(1);
			Assert.StartsWith("DEBUG", terminal.GetLine(0));
			Assert.StartsWith("Info", terminal.GetLine(2));
			Assert.Contains("F11, Down/Up", terminal.GetLine(terminal.height - 1));
			// The default page draws beside the list.
			Assert.Contains(UiHelpers.Version, terminal.ToString());
			// The game is not frozen: the menu mode that freezes it is never entered in this build.
			Assert.Equal(1f, Time.timeScale);
		}

		[Fact]
		public void DebugMenu_SelectsEntersAndLeavesPages_CloseEndsTheMenu()
		{
			WorldHelpers.BuildWorld();
			DebugMenuSystem menu = Globals.instance.cheatSystem.GetMenuSystem();
			Terminal terminal = menu.GetTerminal();
			menu.OpenMenuSystem();
			// Up from index 0 wraps to the last entry, so the index becomes greater than 1; the
			// first Down wraps back to 0 and the second reaches 1.
			Assert.Equal(0, menu.GetSelectedViewIdx());
			Assert.True(menu.HandleEvent(DebugMenuSystem.InputEvent.Up));
			Assert.True(menu.GetSelectedViewIdx() > 1);
			Assert.True(menu.HandleEvent(DebugMenuSystem.InputEvent.Down));
			Assert.True(menu.HandleEvent(DebugMenuSystem.InputEvent.Down));
			Assert.Equal(1, menu.GetSelectedViewIdx());

			// Activating index 1 enters the Load page.
			Assert.True(menu.HandleEvent(DebugMenuSystem.InputEvent.Activate));
			Assert.Contains("entered: 'Load'", menu.ToDebugString());
			EngineLoop.Run(1);
			// The entered page is marked in the list.
			terminal.GetColorAt(0, 3, out uint fg, out uint bg);
			Assert.Equal(TerminalColorID.RED, fg);

			Assert.True(menu.HandleEvent(DebugMenuSystem.InputEvent.Close));
			Assert.Contains("entered: '-'", menu.ToDebugString());
			// The first Close leaves the page and ends the menu; a second Close is not handled and
			// returns false.
			Assert.False(menu.HandleEvent(DebugMenuSystem.InputEvent.Close));
			Assert.False(menu.isMenuOpen);
			EngineLoop.Run(1);
			// The frame after closing, the terminal is drawn blank again.
			Assert.Equal("", terminal.GetLine(0).Trim());
		}

		[Fact]
		public void WatermarkOption_ShowsTerminalWithTheWatermark_OffHidesIt()
		{
			WorldHelpers.BuildWorld();
			GameConfig config = Globals.instance.config;
			Terminal terminal = Globals.instance.cheatSystem.GetMenuSystem().GetTerminal();
			// The finally block turns the watermark off even when an assert fails, so the option
			// is not left set in the config.
			try
			{
				config.SetValue(GameConfig.Options.Watermark, 1);
				config.SetDirty();
				EngineLoop.Run(2);
				Assert.True(terminal.enabled);
				// The watermark text is drawn on the terminal's middle row.
				Assert.Contains("Do not share", terminal.GetLine(terminal.height / 2));
			}
			finally
			{
				config.SetValue(GameConfig.Options.Watermark, 0);
				config.SetDirty();
				EngineLoop.Run(2);
			}
			Assert.False(terminal.enabled);
		}

		// ---- platform layer ----

		[Fact]
		public void PlatformLayer_BootInitsSteamHandler_ThenRoutesOverlayAndAchievements()
		{
			// The boot (StartupSequence.Start) runs PlatformManager.Init and goes on once it is done.
			UiHelpers.BootSaveOnly();
			// The boot has finished PlatformManager.Init before BootSaveOnly returns.
			Assert.True(PlatformManager.Initialized);
			PlatformManager platform = PlatformManager.Instance;
			bool? menuOpened = null;
			platform.OnPlatformMenuOpened += opened => menuOpened = opened;
			// Overlay state changes are forwarded to OnPlatformMenuOpened with the open or closed
			// flag.
			SteamManager.SetOverlayActive(true);
			Assert.True(menuOpened);
			SteamManager.SetOverlayActive(false);
			Assert.False(menuOpened);

			platform.TriggerAchievementUnlock(AchievementType.Ability_Cloak);
			Assert.True(SteamUserStats.GetAchievement("Ability_Cloak", out bool achieved) && achieved);

			// The manager the boot made survives a scene change.
			SceneManager.RegisterSceneBuilder("Other", s => new GameObject("Other"));
			SceneManager.LoadScene("Other");
			EngineLoop.Run(3);
			// The same instance is still returned after loading another scene.
			Assert.Same(platform, PlatformManager.Instance);
		}

		sealed class Step
		{
			/// <summary>
			/// Completing the source from the test decides exactly when the step's task ends;
			/// StartedAtTick stays -1 until the queue runs the step's factory.
			/// </summary>
			public readonly TaskCompletionSource<bool> Done = new TaskCompletionSource<bool>();
			public int StartedAtTick = -1;
		}

		[Fact]
		public void TaskQueue_StartsEachTaskWhenItsTurnComes_AndMovesOnNextTickAfterItEnds()
		{
			var updater = new BitCode.ServiceUpdater();
			var queue = new TaskQueueProcessor(updater);
			int tick = 0;
			// The counter goes up once per service update, giving the tick each factory ran on.
			updater.Register(() => tick++);
			var a = new Step();
			var b = new Step();
			queue.Enqueue(() => { a.StartedAtTick = tick; return a.Done.Task; });
			queue.Enqueue(() => { b.StartedAtTick = tick; return b.Done.Task; });
			// A factory that returns no task instead of a Task.
			queue.Enqueue(() => null);
			// All three entries count, including the one that will produce no task.
			Assert.Equal(3, queue.Count);

			EngineLoop.Run(3);
			Assert.True(a.StartedAtTick >= 0);
			// Only the head of the queue runs: b has not started after three frames.
			Assert.Equal(-1, b.StartedAtTick);

			a.Done.SetResult(true);
			EngineLoop.Run(1);
			// The finished task leaves the queue; the next one starts only on the following tick.
			Assert.Equal(-1, b.StartedAtTick);
			// One frame after a ends, it has left the queue but b has not started yet.
			Assert.Equal(2, queue.Count);
			EngineLoop.Run(1);
			Assert.True(b.StartedAtTick > a.StartedAtTick);

			// A faulted task ends its turn like a finished one; a factory giving no task ends at once.
			b.Done.SetException(new InvalidOperationException());
			// After b faults and a few frames pass, b and the null-task entry have both left,
			// emptying the queue.
			EngineLoop.Run(4);
			Assert.Equal(0, queue.Count);
		}

		static ProgressActivity CampaignActivity(params IActivityAction[] actions)
		{
			var activity = ScriptableObject.CreateInstance<ProgressActivity>();
			// Writes the action list into the field behind the OnLaunch auto-property through
			// reflection, so the activity launches with exactly the given actions.
			typeof(Activity).GetField("<OnLaunch>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.SetValue(activity, new List<IActivityAction>(actions));
			return activity;
		}

		[Fact]
		public void Activities_CampaignLaunchResumesFurthestState_OnlyOnceTheSaveIsReady()
		{
			SaveSystem save = UiHelpers.BootSaveOnly();
			save.TriggerSavePoint(GameStates.cloakBoss);
			// Right after TriggerSavePoint a write is in progress, so the save is not ready.
			Assert.False(save.IsReady);
			var intent = new LaunchIntent(CampaignActivity(new LoadCampaignSaveActivityAction()));
			// While a save is being written the launch is refused, but the boot is still marked.
			Assert.False(intent.Execute());
			Assert.True(PlatformManager.Instance.BootedFromActivity);
			UiHelpers.WaitSaved();
			// The forced step back leaves the current state at introFinished while the furthest
			// stays at cloakBoss.
			save.TriggerSavePoint(GameStates.introFinished, true);
			UiHelpers.WaitSaved();

			Assert.True(intent.Execute());
			UiHelpers.WaitSaved();
			// The launch resumes the furthest state, cloakBoss, and it is saved as the current
			// state.
			Assert.Equal(GameStates.cloakBoss, UiHelpers.ReadProgress().savedData.gameState);

			// An intent without an activity is refused.
			Assert.False(new LaunchIntent(null).Execute());
		}

		// ---- memory-release scene ----

		[Fact]
		public void EmptyScene_FreesMemory_ThenDoubleSubmitReloadsTheSavedState()
		{
			SaveSystem save = UiHelpers.BootSaveOnly();
			save.TriggerSavePoint(GameStates.firstWarp);
			UiHelpers.WaitSaved();
			// Registers the empty scene with two timing values before loading it.
			EmptySceneController controller = SystemsHelpers.RegisterEmptyScene(0.5f, 0.2f);
			LoadUtils.LoadEmptyScene();
			EngineLoop.Run(1);
			Assert.Equal(SceneLoaderUtils.EmptySceneName, SceneManager.GetActiveScene().name);
			// Looks the controller up again from the loaded scene.
			controller = UnityEngine.Object.FindObjectOfType<EmptySceneController>();
			TMP_Text label = controller._stateLabel;
			Assert.Equal("UnloadingResources", label.text);
			// Waits at most 60 frames for the state label to go from UnloadingResources to Ready.
			Assert.True(EngineLoop.RunUntil(() => label.text == "Ready", 60));

			EngineLoop.Run(15);
			// The first Submit only arms the action and the label stays Ready; the second starts
			// loading the game.
			SystemsHelpers.Press("Submit");
			Assert.Equal("Ready", label.text);
			SystemsHelpers.Press("Submit");
			Assert.Equal("LoadingGame", label.text);
			// Loading the game ends in the main scene with the saved firstWarp state.
			Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == SceneLoaderUtils.MainSceneName, 120));
			UiHelpers.WaitSaved();
			Assert.Equal(GameStates.firstWarp, UiHelpers.ReadProgress().savedData.gameState);
		}

		[Fact]
		public void EmptyScene_IgnoresPressesWhileSettling_DoubleCancelFreesAgain()
		{
			UiHelpers.BootSaveOnly();
			SystemsHelpers.RegisterEmptyScene(0.3f, 0.5f);
			LoadUtils.LoadEmptyScene();
			EngineLoop.Run(1);
			TMP_Text label = UnityEngine.Object.FindObjectOfType<EmptySceneController>()._stateLabel;
			Assert.True(EngineLoop.RunUntil(() => label.text == "Ready", 60));

			// Within the ready delay presses are ignored.
			SystemsHelpers.Press("Submit");
			SystemsHelpers.Press("Submit");
			Assert.Equal("Ready", label.text);
			EngineLoop.Run(40);

			// A press followed by one frame with the button held counts as the second Cancel, so
			// the scene frees memory again.
			SystemsHelpers.Press("Cancel");
			Input.SetButton("Cancel", true);
			EngineLoop.Run(1);
			Assert.Equal("UnloadingResources", label.text);
			Input.SetButton("Cancel", false);
			Assert.True(EngineLoop.RunUntil(() => label.text == "Ready", 60));
			// After the second round of freeing the player is still in the empty scene.
			Assert.Equal(SceneLoaderUtils.EmptySceneName, SceneManager.GetActiveScene().name);
		}

		// ---- trailer and screenshot tools ----

		[Fact]
		public void CameraRecorder_RecordsTheCameraWhileRecordingIsOn()
		{
			CameraRecorder recorder = null;
			World w = WorldHelpers.BuildWorld(x => recorder = new GameObject("CameraRecorder").AddComponent<CameraRecorder>());
			recorder.recordInterval = 3;
			EngineLoop.Run(8);
			// With recording off, eight frames record nothing.
			Assert.Empty(recorder.positions);

			recorder.isRecording = true;
			// Nine frames of movement with a three-frame gap between poses give three poses.
			SystemsHelpers.MovePlayer(w, new Vector3(10f, 0f, 5f), 9);
			// One pose every fourth frame: the recorder waits recordInterval frames between poses.
			Assert.Equal(3, recorder.positions.Count);
			Assert.Equal(recorder.positions.Count, recorder.rotations.Count);
			// The last pose is the camera's position once the move has finished, and it differs
			// from the first, so poses were taken along the way.
			Assert.Equal(w.Camera.transform.position, recorder.positions[2]);
			Assert.NotEqual(recorder.positions[0], recorder.positions[2]);

			recorder.isRecording = false;
			EngineLoop.Run(8);
			// With recording off the count stays at three.
			Assert.Equal(3, recorder.positions.Count);
			// Switching recording on again starts a new take.
			recorder.isRecording = true;
			EngineLoop.Run(4);
			// The earlier poses are dropped and four frames give one pose.
			Assert.Single(recorder.positions);
		}

		[Fact]
		public void ScreenshotAssist_PausesStepsAndFramesTheGameCamera()
		{
			ScreenshotAssist assist = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				assist = new GameObject("ScreenshotAssist").AddComponent<ScreenshotAssist>();
				assist.gameObject.AddComponent<Camera>();
				assist.transform.position = new Vector3(3f, 40f, -30f);
			});
			// The assist's own camera starts disabled.
			Assert.False(assist.GetComponent<Camera>().enabled);

			SystemsHelpers.Press(KeyCode.P);
			Assert.Equal(0f, Time.timeScale);
			float t = Time.time;
			EngineLoop.Run(5);
			// While paused, scaled game time does not advance at all.
			Assert.Equal(t, Time.time);
			// N lets exactly one frame run.
			SystemsHelpers.Press(KeyCode.N);
			EngineLoop.Run(3);
			// Three frames after N, time has moved by less than 0.02 seconds, only one step.
			Assert.True(Time.time > t && Time.time - t < 0.02f);
			SystemsHelpers.Press(KeyCode.P);
			Assert.Equal(1f, Time.timeScale);

			SystemsHelpers.Press(KeyCode.M);
			EngineLoop.Run(1);
			// M places the game camera at the assist's position.
			Assert.Equal(assist.transform.position, w.Camera.transform.position);
		}

		// ---- audio sources ----

		static Vector3 At(AudioSourceController asc, int slot)
		{
			// Reads the 3D position FMOD holds for the event instance in the given slot.
			asc.GetEventInstance(slot).get3DAttributes(out FMOD.ATTRIBUTES_3D a);
			return new Vector3(a.position.x, a.position.y, a.position.z);
		}

		[Fact]
		public void AudioSource_AFreeSlotPlayedAtAPlaceStaysThere_TheBusySlotFollowsTheSource()
		{
			AudioSourceController shots = null;
			Transform hit = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				SystemsHelpers.AddAudio();
				shots = SystemsHelpers.Source("event:/sfx/shot", x.Root, new Vector3(2f, 0f, 0f));
				// Two preallocated instances give the source two slots.
				shots.preallocatedInstances = 2;
				hit = WorldHelpers.Node("Hit", x.Root, new Vector3(-4f, 0f, 6f));
			});
			// The first sound takes slot 0 and plays at the source.
			Audio.PlayIfAvailable(shots, w.Player);
			EngineLoop.Run(3);
			// Slot 0 is busy: the sound at the hit takes slot 1.
			Audio.PlayAtTransformIfInstanceAvailable(shots, hit, w.Player);
			EngineLoop.Run(3);
			Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, SystemsHelpers.Playback(shots, 0));
			Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, SystemsHelpers.Playback(shots, 1));

			// Moving the source moves slot 0's sound with it, while slot 1 stays at the hit
			// position where it was played.
			shots.transform.position = new Vector3(8f, 0f, 0f);
			EngineLoop.Run(2);
			Assert.Equal(new Vector3(8f, 0f, 0f), At(shots, 0));
			Assert.Equal(hit.position, At(shots, 1));
		}
	}
}
