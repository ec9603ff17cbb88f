using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor;
using Welbelor.Save;
using Welbelor.UI;
using Xunit;
using static Game.Tests.BootHelpers;
using static LoadGameStateSystem;

namespace Game.Tests
{
	/// <summary>The title menu, the new game intro and loading a save point, through the start's scenes.</summary>
	public class MenuTests : EngineTest
	{
		[Fact]
		public void TitleMenu_LaterSave_ShowsMenu_ContinueSwapsCamerasAndUnloadsSplash()
		{
			WriteProgress(GameStates.introFinished, GameStates.introFinished);
			var menu = Assert.IsType<SplashScreen>(BootToFirstScreen());

			var area = Object.FindObjectOfType<StateLoaderSplashScreenArea>();
			Assert.True(area.IsVisible);
			Assert.False(Globals.cameraScript.cameraComponent.enabled);
			Assert.Equal(new[] { "continue", "load", "settings", "quit" }, MenuIds(menu));

			Press(KeyCode.Return); // Continue is highlighted first
			Run(() => Object.FindObjectOfType<SplashScreen>() == null, "the title menu never finished hiding");

			Assert.False(SceneManager.GetSceneByName(Scenes.SplashSceneName).isLoaded);
			Assert.IsType<InGameScreen>(Scenes.TopScreen);
			Assert.True(Globals.cameraScript.cameraComponent.enabled);
			Assert.False(Scenes.UI.TimeManager.IsPaused);
		}

		[Fact]
		public void NewGame_IntroWaitsForSubmit_ThenPlaysToPlayerCanMove_SavesIntroFinished()
		{
			BootToFirstScreen();
			EngineLoop.Run(120); // nothing starts without a press
			Assert.IsType<IntroScreen>(Scenes.TopScreen);
			Assert.True(Globals.player.IsFrozen());

			Press(KeyCode.Space);
			Run(() => !Globals.player.IsFrozen(), "the intro never handed control to the player");

			Assert.False(Globals.player.IsPhysicsFrozen());
			Assert.IsType<InGameScreen>(Scenes.TopScreen);
			Run(() => SaveSystem.Instance.IsReady, "save never finished");
			Assert.Equal(GameStates.introFinished, ReadProgress().savedData.gameState);
			Assert.True(Time.time > 27f); // 4 s of signal approach, then 23 s of travel
			Assert.True(Globals.cameraScript.cameraComponent.enabled);
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void LoadSavePoint_PickEarlierStateAndConfirm_RewritesSaveAndReloadsMainScene()
		{
			WriteProgress(GameStates.firstDoor, GameStates.twoLifts);
			UIRadialListControl radial = OpenLoadWheel(); // title menu: continue -> load
			Assert.Equal(4, radial.CurrentMenuModel.Items.Count); // intro .. twoLifts, the furthest reached
			Assert.Equal(nameof(GameStates.firstDoor), radial.CurrentMenuModel.HighlightedItem.Id);

			Press(KeyCode.UpArrow); // back one save point: introFinished
			Press(KeyCode.Return);
			Assert.IsType<DialogScreen>(Scenes.TopScreen);
			Press(KeyCode.DownArrow); // "no" is highlighted first
			Press(KeyCode.Return);

			Scene before = SceneManager.GetActiveScene();
			Run(() => SceneManager.GetActiveScene() != before && Scenes.TopScreen is InGameScreen && SaveSystem.Instance.IsReady,
				"the main scene never reloaded");
			Assert.Equal(GameStates.introFinished, Object.FindObjectOfType<LoadGameStateSystem>().GetLoadedState());
			var saved = ReadProgress().savedData;
			Assert.Equal(GameStates.introFinished, saved.gameState);
			Assert.Equal(GameStates.twoLifts, saved.maxGameState);
			Assert.Null(Object.FindObjectOfType<LoadStateScreen>());
		}

		[Fact]
		public void TitleMenu_Navigation_WrapsRepeatsWhenHeldAndKeepsSelectionOnReturn()
		{
			WriteProgress(GameStates.introFinished, GameStates.introFinished);
			var menu = (SplashScreen)BootToFirstScreen();
			var list = menu.GetComponentInChildren<UIMenuListControl>();

			Press(KeyCode.UpArrow); // wraps from the first item to the last
			Assert.Equal("quit", list.CurrentMenuModel.HighlightedItem.Id);

			// Held: one step at once, the next after the 0.2 s repeat delay, then one every 0.1 s.
			Input.SetKey(KeyCode.DownArrow, true);
			EngineLoop.RunFrame();
			Assert.Equal("continue", list.CurrentMenuModel.HighlightedItem.Id);
			EngineLoop.Run(8); // 0.15 s
			Assert.Equal("continue", list.CurrentMenuModel.HighlightedItem.Id);
			EngineLoop.Run(6); // 0.25 s
			Assert.Equal("load", list.CurrentMenuModel.HighlightedItem.Id);
			EngineLoop.Run(7); // 0.12 s more
			Assert.Equal("settings", list.CurrentMenuModel.HighlightedItem.Id);
			Input.SetKey(KeyCode.DownArrow, false);
			EngineLoop.RunFrame();

			Press(KeyCode.UpArrow);
			Press(KeyCode.Return); // load: the wheel replaces the menu
			Assert.IsType<LoadStateScreen>(Scenes.TopScreen);
			Assert.Null(Object.FindObjectOfType<SplashScreen>());
			Press(KeyCode.Escape); // back: the menu again, on the item it was left on
			menu = Assert.IsType<SplashScreen>(Scenes.TopScreen);
			Assert.Equal("load", menu.GetComponentInChildren<UIMenuListControl>().CurrentMenuModel.HighlightedItem.Id);
		}

		[Theory]
		[InlineData(GameStates.starSeedPuzzleSolved, true)]
		[InlineData(GameStates.twoLifts, false)]
		public void LoadWheel_StepsPastFurthestStateOnlyWhenAllReached(GameStates furthest, bool wrapsToIntro)
		{
			WriteProgress(furthest, furthest);
			UIRadialListControl wheel = OpenLoadWheel();
			Assert.Equal(furthest.ToString(), wheel.CurrentMenuModel.HighlightedItem.Id);

			Press(KeyCode.DownArrow); // next, past the furthest state
			Assert.Equal(wrapsToIntro ? nameof(GameStates.intro) : furthest.ToString(), wheel.CurrentMenuModel.HighlightedItem.Id);
		}

		[Fact]
		public void LoadConfirmation_No_BackToWheel_NothingReloaded()
		{
			WriteProgress(GameStates.firstDoor, GameStates.twoLifts);
			OpenLoadWheel();
			Scene main = SceneManager.GetActiveScene();

			Press(KeyCode.UpArrow);
			Press(KeyCode.Return);
			Press(KeyCode.Return); // "no"
			EngineLoop.Run(120);

			Assert.IsType<LoadStateScreen>(Scenes.TopScreen);
			Assert.Equal(main, SceneManager.GetActiveScene());
			Assert.Equal(GameStates.firstDoor, ReadProgress().savedData.gameState);
		}

		[Fact]
		public void KeyMappingItem_MenuAudioWithoutGlobalAudio_RebindShowsTheNewKey()
		{
			// The keyboard menu's list with its audio component, in a scene that holds no global audio.
			var list = Object.Instantiate(Scenes.ScreenPrefab(UIScreenType.KeyboardSettings)).GetComponentInChildren<UIMenuListControl>();
			Scenes.Set(list, "_menuAudio", list.gameObject.AddComponent<UIMenuListAudio>());
			InControl.PlayerAction action = PlayerInputActions.CreateWithDefaultBindings().Action;
			var menu = new UIMenuModel();
			menu.Items.Add(new UIKeyMappingItem("action", "action", action));
			list.SetMenu(menu);
			EngineLoop.RunFrame();

			action.ListenForBindingReplacing(action.Bindings[0]); // the item chosen
			EngineLoop.RunFrame();
			action.ReplaceBinding(action.Bindings[0], new InControl.KeyBindingSource(InControl.Key.Z)); // the key found
			action.StopListeningForBinding();
			EngineLoop.RunFrame();

			var control = list.GetComponentInChildren<UIMenuKeyMappingControl>();
			Assert.Equal("Z", BossHelpers.Get<TMPro.TextMeshProUGUI>(control, "_keyText").text);
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		/// <summary>Boots to the title menu and opens its "load" item.</summary>
		static UIRadialListControl OpenLoadWheel()
		{
			BootToFirstScreen();
			Press(KeyCode.DownArrow);
			Press(KeyCode.Return);
			return Assert.IsType<LoadStateScreen>(Scenes.TopScreen).GetComponentInChildren<UIRadialListControl>();
		}

		static string[] MenuIds(SplashScreen menu)
		{
			var control = menu.GetComponentInChildren<UIMenuListControl>();
			return control.CurrentMenuModel.Items.ConvertAll(i => i.Id).ToArray();
		}
	}
}
