using System.IO;
using System.Text;
using Gameplay;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utility;
using Welbelor.Save;
using Welbelor.UI;
using Xunit;
using static Game.Tests.BootHelpers;
using static LoadGameStateSystem;

namespace Game.Tests
{
	/// <summary>The boot sequence and restoring a game state, through the start's scenes.</summary>
	public class BootTests : EngineTest
	{
		[Fact]
		public void Boot_FreshInstall_WritesSavesLoadsMainSceneAndShowsIntro()
		{
			UIScreen first = BootToFirstScreen();

			Assert.IsType<IntroScreen>(first);
			Assert.True(Scenes.UI.IsShowingScreen(UIScreenType.InGameScreen));
			Assert.Equal(SceneLoaderUtils.MainSceneName, SceneManager.GetActiveScene().name);
			Assert.NotNull(GameObject.Find("PlatformManager"));
			Assert.True(SceneActivator.IsWakeUpDone);
			// The boot's forced save point wrote the progress (encrypted) and the settings defaults (plain JSON).
			Assert.Equal(GameStates.intro, ReadProgress().savedData.gameState);
			Assert.Equal(Scenes.BuildVersion, ReadProgress().buildVersion);
			Assert.DoesNotContain("gameState", Encoding.UTF8.GetString(File.ReadAllBytes(ProgressFile)));
			Run(() => TryReadText(SettingsFile)?.Contains("\"fileName\":\"UniverseSettingsSave\"") == true, "no plain settings file");
			// The player stands at the birth canyon's start (settling onto the ground under it) and the intro sequence is switched on.
			var canyon = Object.FindObjectOfType<StateLoader_Transversium_00BirthCanyon>();
			Assert.True(Vector3.Distance(canyon.startPos.position, Globals.player.transform.position) < 1f);
			Assert.True(canyon.introSequenceLogic.activeSelf);
		}

		[Fact]
		public void GameStateRestore_ReloadAtIntroFinished_PlayerAtSpawnInGameScreenUp()
		{
			BootToFirstScreen();

			LoadUtils.ReloadGame(GameStates.introFinished);
			Run(() => Scenes.TopScreen is InGameScreen && SaveSystem.Instance.IsReady, "no in-game screen after the reload");

			var canyon = Object.FindObjectOfType<StateLoader_Transversium_00BirthCanyon>();
			Assert.Equal(GameStates.introFinished, Object.FindObjectOfType<LoadGameStateSystem>().GetLoadedState());
			// Placed at the spawn (the player then settles onto the ground under it).
			Assert.True(Vector3.Distance(canyon.startPos.position, Globals.player.transform.position) < 1f);
			Assert.False(canyon.introSequenceLogic.activeSelf);
			Assert.Equal(GameStates.introFinished, ReadProgress().savedData.gameState);
			Assert.True(Globals.cameraScript.cameraComponent.enabled);
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void LoadingBar_RevealsItsPieceWhileEachReloadRuns()
		{
			BootToFirstScreen();
			// A loading bar with one piece under the persistent UI; it hides the piece while nothing loads.
			var bar = new GameObject("LoadingBar").AddComponent<LoadingBar>();
			bar.transform.SetParent(Scenes.UI.transform, false);
			var pieces = new GameObject("Pieces").transform;
			pieces.SetParent(bar.transform, false);
			GameObject piece = new GameObject("Piece");
			piece.transform.SetParent(pieces, false);
			Scenes.Set(bar, "_piecesRoot", pieces);
			EngineLoop.Run(2);

			for (int load = 0; load < 2; load++)
			{
				LoadUtils.ReloadGame(GameStates.introFinished);
				bool shownWhileLoading = false;
				Run(() =>
				{
					SceneActivator activator = Globals.instance == null ? null : Globals.instance.sceneActivator;
					shownWhileLoading |= activator != null && !activator.IsRunning && piece.activeSelf;
					return Scenes.TopScreen is InGameScreen && activator != null && activator.IsRunning && SaveSystem.Instance.IsReady;
				}, "the reload did not finish");
				Assert.True(shownWhileLoading, "piece not shown during load " + load);
				EngineLoop.Run(2);
				Assert.False(piece.activeSelf);
			}
		}
	}
}
