/*
 * Drives the booted game through its pause menu, settings submenus, credits, quit dialog and
 * controller-disconnected popup, using keyboard presses and a virtual gamepad. Each test boots
 * first, through UiHelpers.BootToGame or BootToTitle, then reads the top screen type,
 * Time.timeScale, the FMOD game bus and the menu highlight to check each step. Some tests change
 * the engine's frame time, so Dispose restores it to one sixtieth of a second before the base
 * teardown.
 */
using InControl;
using Steamworks;
using UnityEngine;
using Welbelor.Save;
using Welbelor.UI;
using Xunit;
using static LoadGameStateSystem;

namespace Game.Tests
{
	/// <summary>
	/// The pause menu, the credits, the dialogs and quit, and the controller-disconnected popup, driven
	/// through the program's boot, main scene and UI screens.
	/// </summary>
	public class UiFlowTests : EngineTest
	{
		/// <summary>
		/// Type of the screen currently on top of the UI stack; most assertions here compare
		/// against it.
		/// </summary>
		static UIScreenType Top => Scenes.TopScreen.Type;

		public override void Dispose()
		{
			// The credits tests run at 0.25 s per frame; without this reset the next test would
			// inherit that step.
			EngineLoop.FrameTime = 1f / 60f;
			base.Dispose();
		}

		static bool GameBusPaused
		{
			get
			{
				// Reads the paused flag of the FMOD "bus:/game" bus, which pausing is expected to
				// set alongside the zero time scale.
				AudioSystem.instance.studioSystem.getBus("bus:/game", out FMOD.Studio.Bus bus);
				bus.getPaused(out bool paused);
				return paused;
			}
		}

		[Fact]
		public void PauseMenu_StartPausesTimeAndAudio_ResumeUndoesIt()
		{
			UiHelpers.BootToGame();

			// Start on the pad attached by BootToGame opens the pause menu within PressPad's three
			// frames.
			UiHelpers.PressPad(InputControlType.Start);
			Assert.Equal(UIScreenType.Pause, Top);
			Assert.Equal(0f, Time.timeScale);
			Assert.True(GameBusPaused);
			Assert.True(PlayerInput.inputFrozen);

			UiHelpers.Choose("resume");
			Assert.Equal(UIScreenType.InGameScreen, Top);
			Assert.Equal(1f, Time.timeScale);
			Assert.False(GameBusPaused);
			Assert.False(PlayerInput.inputFrozen);
		}

		[Theory]
		[InlineData("pad B")]
		[InlineData("steam overlay")]
		[InlineData("escape")]
		public void PauseOpensOnPadCancelOrOverlay_NotOnKeyboardEscape_PauseCompletesAFrameLater(string entry)
		{
			// Escape is pressed and released in two frames and must leave the game running; pad B
			// (Action2) and the overlay open the pause menu instead.
			UiHelpers.BootToGame();
			if (entry == "escape")
			{
				BootHelpers.Press(KeyCode.Escape);
				Assert.Equal(UIScreenType.InGameScreen, Top);
				Assert.Equal(1f, Time.timeScale);
				return;
			}
			if (entry == "pad B")
			{
				UiHelpers.Pad.SetInput(InputControlType.Action2, 1f);
			}
			else
			{
				SteamManager.SetOverlayActive(true);
			}
			// A single frame, so the assertions below can see the screen open while time still
			// runs.
			EngineLoop.RunFrame();
			// The screen is up at once; time stops one frame (and 12 ms) later.
			Assert.Equal(UIScreenType.Pause, Top);
			Assert.Equal(1f, Time.timeScale);
			EngineLoop.RunFrame();
			Assert.Equal(0f, Time.timeScale);
		}

		[Fact]
		public void PauseMenu_CancelLeavesSubmenuThenResumes()
		{
			UiHelpers.BootToGame();
			UiHelpers.PressPad(InputControlType.Start);
			UiHelpers.Choose("settings");
			// Entering the settings submenu highlights its "back" item first.
			Assert.Equal("back", UiHelpers.TopMenu.CurrentMenuModel.HighlightedItem.Id);
			UiHelpers.Choose("graphics");
			// The selected path joins item ids with backslashes, from the root menu down.
			Assert.Equal(@"settings\graphics\back", UiHelpers.TopMenu.GetSelectedItemPath());

			// Escape in a submenu climbs one level, leaving the highlight on the entry it came
			// from.
			BootHelpers.Press(KeyCode.Escape);
			Assert.Equal(@"settings\graphics", UiHelpers.TopMenu.GetSelectedItemPath());
			UiHelpers.Choose("back");
			Assert.Equal("settings", UiHelpers.TopMenu.GetSelectedItemPath());
			Assert.Equal(0f, Time.timeScale);

			// Back from a screen opened from the menu, the menu is where it was left.
			UiHelpers.Choose("settings");
			// "keyboard" opens a separate screen; Escape there returns to the pause menu with the
			// same path selected.
			UiHelpers.Choose("keyboard");
			Assert.Equal(UIScreenType.KeyboardSettings, Top);
			BootHelpers.Press(KeyCode.Escape);
			Assert.Equal(UIScreenType.Pause, Top);
			Assert.Equal(@"settings\keyboard", UiHelpers.TopMenu.GetSelectedItemPath());

			// The first Escape leaves the settings submenu; the second closes the pause menu and
			// restores time.
			BootHelpers.Press(KeyCode.Escape);
			BootHelpers.Press(KeyCode.Escape);
			Assert.Equal(UIScreenType.InGameScreen, Top);
			Assert.Equal(1f, Time.timeScale);
		}

		[Fact]
		public void PauseMenu_BackToParentAtSameIndex_IndicatorOnRebuiltControl()
		{
			UiHelpers.BootToGame();
			UiHelpers.PressPad(InputControlType.Start);
			UIMenuListControl list = UiHelpers.TopMenu;
			// The highlight indicator the menu list carries in the game: a child of its item root with its own image.
			var go = new GameObject("Indicator");
			// Kept inactive until both indicator fields are set, so the components only wake once
			// wired up.
			go.SetActive(false);
			// Reads the list's private item root, where the indicator is parented.
			go.transform.SetParent(BossHelpers.Get<RectTransform>(list, "_itemRoot"), false);
			var indicator = go.AddComponent<UIMenuHighlightIndicator>();
			var image = new GameObject("Image").AddComponent<UnityEngine.UI.Image>();
			image.transform.SetParent(go.transform, false);
			Scenes.Set(indicator, "_highlightIndicator", image);
			go.SetActive(true);
			Scenes.Set(list, "_highlightIndicator", indicator);

			UiHelpers.Choose("settings"); // index 2 of the pause menu
			BootHelpers.Press(KeyCode.DownArrow);
			BootHelpers.Press(KeyCode.DownArrow); // keyboard, index 2 of settings
			BootHelpers.Press(KeyCode.Escape); // the pause menu rebuilt, settings highlighted

			Assert.Equal("settings", list.CurrentMenuModel.HighlightedItem.Id);
			// After the rebuild, the indicator image hangs under the anchor of the newly
			// highlighted control.
			Assert.Same(list.GetHighlightedControl().Anchor, image.transform.parent);
		}

		[Fact]
		public void Credits_FromSettingsScrollToTheEndAndReturn()
		{
			UiHelpers.BootToGame();
			UiHelpers.PressPad(InputControlType.Start);
			UiHelpers.Choose("settings");
			UiHelpers.Choose("credits");
			Assert.Equal(UIScreenType.Credits, Top);

			// At 0.25 s per frame, 20 frames scroll five seconds, and the 600-frame limit below
			// allows 150 seconds.
			EngineLoop.FrameTime = 0.25f;
			EngineLoop.Run(20);
			var content = (RectTransform)Scenes.TopScreen.transform.GetChild(0);
			Assert.True(content.anchoredPosition.y > 0f);
			Assert.True(EngineLoop.RunUntil(() => Top != UIScreenType.Credits, 600), "the credits never ended");
			// The scroll stops at 1920 (3000 minus 1080), checked to one decimal place.
			Assert.Equal(3000f - 1080f, content.anchoredPosition.y, 1);
			Assert.Equal(UIScreenType.Pause, Top);
		}

		[Fact]
		public void Credits_AtEndOfGameClearSwitchesAndRestartAtIntro()
		{
			UiHelpers.BootToGame();
			// Sets a switch and a higher state first, so the reset can be seen afterwards.
			SaveSystem.Instance.TriggerSavePoint(GameStateSwitches.SecondIslandReached);
			UiHelpers.WaitSaved();
			SaveSystem.Instance.TriggerSavePoint(GameStates.firstWarp);
			UiHelpers.WaitSaved();

			// As the space ending does when its timeline stops.
			Globals.uiManager.ShowScreen(UIScreenType.Credits, new CreditsScreen.Data { IsEndGame = true });
			EngineLoop.FrameTime = 0.25f;
			// End-game credits are not skipped by Escape.
			BootHelpers.Press(KeyCode.Escape);
			Assert.Equal(UIScreenType.Credits, Top);
			Assert.True(EngineLoop.RunUntil(() => Top != UIScreenType.Credits, 600), "the credits never ended");
			UiHelpers.WaitSaved();

			// The ending resets the current state to intro and clears the switches, but keeps the
			// highest state reached.
			var saved = BootHelpers.ReadProgress().savedData;
			Assert.Equal(GameStates.intro, saved.gameState);
			Assert.Equal(GameStates.firstWarp, saved.maxGameState);
			Assert.Equal(0, saved.switches);
			// Uses the real-time wait, since restarting goes through file reads and writes.
			Assert.True(UiHelpers.RunUntil(() => Scenes.TopScreen is IntroScreen), "the game did not restart at the intro");
		}

		[Fact]
		public void Quit_ConfirmedInDialogEndsTheLoop()
		{
			UiHelpers.BootToGame();
			UiHelpers.PressPad(InputControlType.Start);
			UiHelpers.Choose("quit");
			Assert.Equal(UIScreenType.Dialog, Top);

			// "option2" confirms quitting; once quit is requested, further Run calls no longer
			// advance the frame count.
			UiHelpers.Choose("option2");
			Assert.True(EngineLoop.QuitRequested);
			int frame = Time.frameCount;
			EngineLoop.Run(10);
			Assert.Equal(frame, Time.frameCount);
		}

		[Theory]
		[InlineData("no")]
		[InlineData("cancel")]
		public void Quit_DeclinedOrCancelledReturnsToMenu(string how)
		{
			UiHelpers.BootToTitle();
			UiHelpers.Choose("quit");
			Assert.Equal(UIScreenType.Dialog, Top);
			// "No" is highlighted first.
			Assert.Equal("option1", UiHelpers.TopMenu.CurrentMenuModel.HighlightedItem.Id);
			if (how == "no")
			{
				// Return submits the highlighted "No", while Escape cancels; both must return to
				// the title menu without quitting.
				BootHelpers.Press(KeyCode.Return);
			}
			else
			{
				BootHelpers.Press(KeyCode.Escape);
			}
			Assert.False(EngineLoop.QuitRequested);
			Assert.Equal(UIScreenType.Pause_Splash, Top);
		}

		[Fact]
		public void ControllerDisconnected_BlocksUntilADeviceIsBack()
		{
			UiHelpers.BootToGame();
			// Play with the pad, then it is unplugged and the player reaches for the keyboard.
			UiHelpers.Pad.SetInput(InputControlType.LeftStickRight, 1f);
			EngineLoop.Run(10);
			UiHelpers.Pad.SetInput(InputControlType.LeftStickRight, 0f);
			EngineLoop.Run(2);
			InputManager.DetachDevice(UiHelpers.Pad);
			BootHelpers.Press(KeyCode.RightArrow);
			Assert.Equal(UIScreenType.ControllerDisconnected, Top);
			// Taken before the blocked input, to prove the held arrow key never moves the player.
			Vector3 at = Globals.player.transform.position;

			// Blocking: no key closes it or reaches the game while no device is there; the game is paused.
			BootHelpers.Press(KeyCode.Return);
			BootHelpers.Press(KeyCode.Escape);
			Input.SetKey(KeyCode.RightArrow, true);
			EngineLoop.Run(60);
			Input.SetKey(KeyCode.RightArrow, false);
			Assert.Equal(UIScreenType.ControllerDisconnected, Top);
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal(at, Globals.player.transform.position);

			// After reattaching, the pad's confirm closes the popup, and the game resumes within
			// ten frames.
			InputManager.AttachDevice(UiHelpers.Pad);
			EngineLoop.Run(2);
			UiHelpers.PressPad(InputControlType.Action1);
			Assert.Equal(UIScreenType.InGameScreen, Top);
			Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 1f, 10), "the game stayed paused");
		}
	}
}
