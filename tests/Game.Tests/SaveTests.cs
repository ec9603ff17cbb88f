/*
 * Checks the boot's handling of progress and settings files and the thread LoadAllData calls back
 * on. Each test writes files into the save folder first, boots to the first screen, then compares
 * what SaveSystem loaded with what the file holds afterwards, which shows whether the boot kept
 * the file, replaced it with defaults or left it untouched.
 */
using System.IO;
using UnityEngine;
using Welbelor.Save;
using Xunit;
using static Game.Tests.BootHelpers;
using static LoadGameStateSystem;

namespace Game.Tests
{
	/// <summary>The save's validity checks the boot rests on: which files are kept, which give defaults.</summary>
	public class SaveTests : EngineTest
	{
		/// <summary>
		/// OtherBuildNotVerified is a file stamped with another build while build checking is off;
		/// Empty is a zero-length file.
		/// </summary>
		public enum Case { OtherBuildNotVerified, Empty }

		[Theory]
		[InlineData(Case.OtherBuildNotVerified, GameStates.firstDoor)]
		[InlineData(Case.Empty, GameStates.intro)]
		public void Boot_CaseKeptOrReplacedByDefaults(Case file, GameStates expected)
		{
			// Both cases first write firstDoor for the current and furthest state; only the
			// stamped version differs.
			WriteProgress(GameStates.firstDoor, GameStates.firstDoor, file == Case.OtherBuildNotVerified ? "0.9" : Scenes.BuildVersion);
			// The Empty case then truncates the file to zero bytes.
			if (file == Case.Empty) File.WriteAllBytes(ProgressFile, new byte[0]);

			// Build-id checking is switched off only for the other-build case, so its file is
			// expected to load despite the version mismatch, while the empty file falls back to
			// intro.
			BootToFirstScreen(boot => FindSaveSystem(boot).verifyBuildId = file != Case.OtherBuildNotVerified);

			Assert.Equal(expected, SaveSystem.Instance.GameProgressSave.savedData.maxGameState);
			Assert.Equal(expected, ReadProgress().savedData.gameState); // rewritten by the boot, encrypted again
		}

		[Fact]
		public void Boot_SettingsFile_PlainAndNotBuildChecked_KeptAsWritten()
		{
			Directory.CreateDirectory(SaveFolder);
			// A plain JSON settings file stamped with an older build, which still has to load as
			// written.
			string settings = "{\"fileName\":\"UniverseSettingsSave\",\"buildVersion\":\"0.9\",\"saveVersion\":0,\"savedData\":"
				+ "{\"keyBindings\":\"\",\"language\":\"French\",\"rumbleOn\":false,\"volume\":0.4,\"brightness\":0.5}}";
			File.WriteAllText(SettingsFile, settings);

			BootToFirstScreen();

			SaveSystem.GameSettingsData loaded = SaveSystem.Instance.GameSettingsSave.savedData;
			Assert.Equal(0.4f, loaded.volume);
			Assert.Equal("French", loaded.language);
			Assert.False(loaded.rumbleOn);
			// Compares the whole text, so any rewrite, even one with the same values, would fail
			// the test.
			Assert.Equal(settings, File.ReadAllText(SettingsFile)); // a file that loaded is not written back
		}

		[Fact]
		public void LoadAllData_CallsBackOnTheFrameLoopThread()
		{
			BootToFirstScreen();
			int loopThread = System.Environment.CurrentManagedThreadId, doneThread = -1;

			// Records the managed thread id the callback runs on; -1 means it has not run yet.
			SaveSystem.Instance.LoadAllData(() => doneThread = System.Environment.CurrentManagedThreadId);
			Run(() => doneThread != -1, "the load never called back");

			Assert.Equal(loopThread, doneThread); // as the saves call back: engine calls belong on the main thread
		}

		static SaveSystem FindSaveSystem(UnityEngine.SceneManagement.Scene boot)
		{
			// Searches only the boot scene's root objects for the SaveSystem component.
			foreach (GameObject root in boot.GetRootGameObjects())
				if (root.GetComponent<SaveSystem>() != null) return root.GetComponent<SaveSystem>();
			return null;
		}
	}
}
