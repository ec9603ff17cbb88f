using System;
using System.IO;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor.Save;
using Welbelor.UI;
using Xunit;
using static LoadGameStateSystem;

namespace Game.Tests
{
	/// <summary>
	/// Shared driving for the boot and menu tests: boots the start's scenes (example/Scenes.cs), writes
	/// and reads the save files, presses the stand-in keys.
	/// </summary>
	public static class BootHelpers
	{
		public const int MaxFrames = 20000;

		public static string SaveFolder => Path.Combine(Application.persistentDataPath, SteamUser.GetSteamID().ToString());
		public static string ProgressFile => Path.Combine(SaveFolder, "UniverseProgressSave.far");
		public static string SettingsFile => Path.Combine(SaveFolder, "UniverseSettingsSave.far");

		public static void Run(Func<bool> done, string what)
		{
			Assert.True(EngineLoop.RunUntil(done, MaxFrames), what);
		}

		/// <summary>
		/// Boots the start's scenes until the first screen (intro or title menu) is up and the save is idle;
		/// bootScene may change the boot scene's objects as another scene file would hold them.
		/// </summary>
		public static UIScreen BootToFirstScreen(Action<Scene> bootScene = null)
		{
			Scenes.RegisterAll();
			if (bootScene != null)
				SceneManager.RegisterSceneBuilder(Scenes.BootSceneName, s => { Scenes.BuildBoot(s); bootScene(s); });
			SceneManager.LoadScene(Scenes.BootSceneName);
			Run(() => (Scenes.TopScreen is IntroScreen || Scenes.TopScreen is SplashScreen) && SaveSystem.Instance.IsReady, "no first screen");
			return Scenes.TopScreen;
		}

		/// <summary>Writes a progress save as the game writes it (encrypted), for this build unless told otherwise.</summary>
		public static void WriteProgress(GameStates state, GameStates maxState, string version = Scenes.BuildVersion)
		{
			var save = new SaveData<SaveSystem.GameProgressData>
			{
				fileName = "UniverseProgressSave",
				buildVersion = version,
				savedData = new SaveSystem.GameProgressData { gameState = state, maxGameState = maxState },
			};
			Directory.CreateDirectory(SaveFolder);
			File.WriteAllBytes(ProgressFile, SaveSerializer.SerializeSaveDataToBytes(save, true));
		}

		/// <summary>The progress file, decrypted; runs frames while it is still being written (the save runs on a worker thread).</summary>
		public static SaveData<SaveSystem.GameProgressData> ReadProgress()
		{
			byte[] bytes = null;
			Run(() => (bytes = TryReadBytes(ProgressFile)) != null, "the progress file never became readable");
			return SaveSerializer.DeserializeSaveDataFromBytes<SaveSystem.GameProgressData>(bytes, true);
		}

		static byte[] TryReadBytes(string path)
		{
			try { return File.ReadAllBytes(path); }
			catch (IOException) { return null; }
		}

		/// <summary>A file's text, or null while it is missing or still being written.</summary>
		public static string TryReadText(string path)
		{
			try { return File.ReadAllText(path); }
			catch (IOException) { return null; }
		}

		/// <summary>Holds a key for one frame and releases it the next (a press as the stand-in input sees it).</summary>
		public static void Press(KeyCode key)
		{
			Input.SetKey(key, true);
			EngineLoop.RunFrame();
			Input.SetKey(key, false);
			EngineLoop.RunFrame();
		}
	}
}
