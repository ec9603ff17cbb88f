using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor.Achievements;
using Welbelor.Save;
using Welbelor.UI;
using InControl;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Shared scene building and driving for the save, settings and UI-flow tests.
	/// </summary>
	public static class UiHelpers
	{
		public const string Version = "test-build";

		/// <summary>
		/// The boot scene as the game holds it (SaveSystem with its BuildInfo, StartupSequence) in
		/// front of an empty main scene; runs the loop until the boot has reloaded into the main
		/// scene and the save system is idle.
		/// </summary>
		public static SaveSystem BootSaveOnly(string version = Version)
		{
			SceneManager.RegisterSceneBuilder("SaveBoot", s =>
			{
				var go = new GameObject("Boot");
				var info = go.AddComponent<BuildInfo>();
				info.version = version;
				var save = go.AddComponent<SaveSystem>();
				save.buildInfoPrefab = info;
				go.AddComponent<StartupSequence>().saveSystem = save;
			});
			SceneManager.RegisterSceneBuilder(SceneLoaderUtils.MainSceneName, s => new GameObject("MainRoot"));
			SceneManager.LoadScene("SaveBoot");
			Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == SceneLoaderUtils.MainSceneName
				&& SaveSystem.Instance != null && SaveSystem.Instance.IsReady), "boot did not reach the main scene");
			return SaveSystem.Instance;
		}

		/// <summary>
		/// Runs frames until done, for work that finishes on other threads (file reads and writes): each frame
		/// waits a millisecond of real time, giving up after `seconds` of real time.
		/// </summary>
		public static bool RunUntil(Func<bool> done, double seconds = 20)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!done())
			{
				if (clock.Elapsed.TotalSeconds > seconds || EngineLoop.QuitRequested) return done();
				EngineLoop.RunFrame();
				System.Threading.Thread.Sleep(1);
			}
			return true;
		}

		/// <summary>Runs frames until the save system has finished its current save.</summary>
		public static void WaitSaved()
		{
			Assert.True(RunUntil(() => SaveSystem.Instance.IsReady), "save never finished");
		}

		public static string ProgressFile => BootHelpers.ProgressFile;
		public static string SettingsFile => BootHelpers.SettingsFile;

		/// <summary>The progress file as written (encrypted), or null when missing.</summary>
		public static SaveData<SaveSystem.GameProgressData> ReadProgress()
		{
			return File.Exists(ProgressFile) ? BootHelpers.ReadProgress() : null;
		}

		/// <summary>The settings file as written (plain JSON), or null when missing or still being written.</summary>
		public static SaveData<SaveSystem.GameSettingsData> ReadSettings()
		{
			try
			{
				return SaveSerializer.DeserializeSaveDataFromBytes<SaveSystem.GameSettingsData>(File.ReadAllBytes(BootHelpers.SettingsFile), false);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>Runs frames until the settings file on disk satisfies the check.</summary>
		public static SaveSystem.GameSettingsData WaitSettingsFile(Func<SaveSystem.GameSettingsData, bool> check)
		{
			SaveSystem.GameSettingsData data = null;
			RunUntil(() => (data = ReadSettings()?.savedData) != null && check(data));
			Assert.True(data != null && check(data), "settings file never held the expected values");
			return data;
		}

		/// <summary>
		/// A moon charge device at `at` under the world root: its trigger, rings, one moon and the
		/// moon ancestor statue, for `secret` and its achievement; plus the audio globals the unlock uses.
		/// </summary>
		public static MoonChargeDevice NewMoonDevice(World w, Vector3 at, LoadGameStateSystem.GameSecrets secret, AchievementType achievement)
		{
			Scenes.BuildAudio();
			var go = WorldHelpers.Node("MoonChargeDevice", w.Root, at).gameObject;
			go.SetActive(false);
			var moon = go.AddComponent<MoonChargeDevice>();
			moon.trigger = WorldHelpers.TriggerBox("Trigger", go.transform, Vector3.up, new Vector3(2f, 2f, 2f));
			moon.outerRing = WorldHelpers.Renderer<MeshRenderer>("OuterRing", go.transform);
			moon.innerRing = WorldHelpers.Renderer<MeshRenderer>("InnerRing", go.transform);
			moon.moons = new Renderer[] { WorldHelpers.Renderer<MeshRenderer>("Moon", go.transform) };
			Transform statue = WorldHelpers.Node("MoonAncestor", go.transform, new Vector3(0f, 0f, 3f));
			moon.moonAncestor = statue.gameObject.AddComponent<MoonAncestor>();
			moon.moonAncestor.animator = WorldHelpers.Child<Animator>("Model", statue);
			moon.moonAncestor.skeletonRoot = WorldHelpers.Node("RootBone", statue, Vector3.zero);
			moon.secret = secret;
			moon.achievementType = achievement;
			go.SetActive(true);
			return moon;
		}

		/// <summary>Walks the player right (+x) for the given frames, then stops.</summary>
		public static void WalkRight(int frames)
		{
			WorldHelpers.Arrows(Vector2.right);
			EngineLoop.Run(frames);
			WorldHelpers.Arrows(Vector2.zero);
			EngineLoop.Run(5);
		}

		// ---- the game with its UI (B1's boot and main scene, example/Scenes.cs) ----

		/// <summary>The gamepad the UI tests play with (attached by BootToGame).</summary>
		public static InputDevice Pad;

		/// <summary>Boots the program's scenes from a save at `state` (past the intro) until the title menu is up.</summary>
		public static void BootToTitle(LoadGameStateSystem.GameStates state = LoadGameStateSystem.GameStates.introFinished)
		{
			BootHelpers.WriteProgress(state, state);
			Assert.IsType<SplashScreen>(BootHelpers.BootToFirstScreen());
		}

		/// <summary>Boots to the title menu, continues into the game and attaches a gamepad.</summary>
		public static void BootToGame()
		{
			BootToTitle();
			BootHelpers.Press(KeyCode.Return);
			Assert.True(RunUntil(() => Scenes.TopScreen is InGameScreen && !Scenes.UI.IsSplashScreenVisible() && Time.timeScale == 1f),
				"continue did not reach the game");
			Pad = new InputDevice("Gamepad");
			InputManager.AttachDevice(Pad);
			EngineLoop.Run(2);
		}

		/// <summary>Presses a gamepad control for one frame and releases it.</summary>
		public static void PressPad(InputControlType control)
		{
			Pad.SetInput(control, 1f);
			EngineLoop.Run(1);
			Pad.SetInput(control, 0f);
			EngineLoop.Run(2);
		}

		/// <summary>The menu of the screen on top.</summary>
		public static UIMenuListControl TopMenu => Scenes.TopScreen.GetComponentInChildren<UIMenuListControl>(true);

		/// <summary>Moves the highlight of the top screen's menu down to the item `id` (arrow keys) and submits it.</summary>
		public static void Choose(string id)
		{
			UIMenuListControl menu = TopMenu;
			for (int i = 0; i < 20 && menu.CurrentMenuModel.HighlightedItem.Id != id; i++)
			{
				BootHelpers.Press(KeyCode.DownArrow);
			}
			Assert.Equal(id, menu.CurrentMenuModel.HighlightedItem.Id);
			BootHelpers.Press(KeyCode.Return);
		}

		/// <summary>A progress file as a previous run would have left it.</summary>
		public static void WriteProgress(SaveSystem.GameProgressData data, string version = Version)
		{
			Directory.CreateDirectory(BootHelpers.SaveFolder);
			File.WriteAllBytes(BootHelpers.ProgressFile, SaveSerializer.SerializeSaveDataToBytes(new SaveData<SaveSystem.GameProgressData>
			{
				fileName = "UniverseProgressSave", buildVersion = version, savedData = data,
			}, true));
		}

		/// <summary>A settings file as a previous run would have left it.</summary>
		public static void WriteSettings(SaveSystem.GameSettingsData data, string version = Version)
		{
			Directory.CreateDirectory(BootHelpers.SaveFolder);
			File.WriteAllBytes(BootHelpers.SettingsFile, SaveSerializer.SerializeSaveDataToBytes(new SaveData<SaveSystem.GameSettingsData>
			{
				fileName = "UniverseSettingsSave", buildVersion = version, savedData = data,
			}, false));
		}
	}
}
