using System;
using System.IO;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor.Save;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Shared scene building and driving for the save, settings and UI-flow tests (jobs 6-18).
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
			Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == SceneLoaderUtils.MainSceneName
				&& SaveSystem.Instance != null && SaveSystem.Instance.IsReady, 20000), "boot did not reach the main scene");
			return SaveSystem.Instance;
		}

		/// <summary>Runs frames until the save system has finished its current save.</summary>
		public static void WaitSaved()
		{
			Assert.True(EngineLoop.RunUntil(() => SaveSystem.Instance.IsReady, 20000), "save never finished");
		}

		public static string SaveFolder => Path.Combine(Application.persistentDataPath, SteamUser.GetSteamID().ToString());
		public static string ProgressFile => Path.Combine(SaveFolder, "UniverseProgressSave.far");
		public static string SettingsFile => Path.Combine(SaveFolder, "UniverseSettingsSave.far");

		/// <summary>The progress file as written (encrypted), or null when missing.</summary>
		public static SaveData<SaveSystem.GameProgressData> ReadProgress()
		{
			return File.Exists(ProgressFile) ? SaveSerializer.DeserializeSaveDataFromBytes<SaveSystem.GameProgressData>(File.ReadAllBytes(ProgressFile), true) : null;
		}

		/// <summary>The settings file as written (plain JSON), or null when missing or still being written.</summary>
		public static SaveData<SaveSystem.GameSettingsData> ReadSettings()
		{
			try
			{
				return SaveSerializer.DeserializeSaveDataFromBytes<SaveSystem.GameSettingsData>(File.ReadAllBytes(SettingsFile), false);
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
			EngineLoop.RunUntil(() => (data = ReadSettings()?.savedData) != null && check(data), 20000);
			Assert.True(data != null && check(data), "settings file never held the expected values");
			return data;
		}

		/// <summary>A progress file as a previous run would have left it.</summary>
		public static void WriteProgress(SaveSystem.GameProgressData data, string version = Version)
		{
			Directory.CreateDirectory(SaveFolder);
			File.WriteAllBytes(ProgressFile, SaveSerializer.SerializeSaveDataToBytes(new SaveData<SaveSystem.GameProgressData>
			{
				fileName = "UniverseProgressSave", buildVersion = version, savedData = data,
			}, true));
		}

		/// <summary>A settings file as a previous run would have left it.</summary>
		public static void WriteSettings(SaveSystem.GameSettingsData data, string version = Version)
		{
			Directory.CreateDirectory(SaveFolder);
			File.WriteAllBytes(SettingsFile, SaveSerializer.SerializeSaveDataToBytes(new SaveData<SaveSystem.GameSettingsData>
			{
				fileName = "UniverseSettingsSave", buildVersion = version, savedData = data,
			}, false));
		}
	}
}
