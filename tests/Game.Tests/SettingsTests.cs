/*
 * Tests that drive the pause menu's settings screens with simulated key and pad presses. After
 * each change they check the engine value it alters, the settings file written once the screens
 * are left, and the value read back after a restart. The helpers give every test the same path:
 * boot into the game, open the pause menu and its settings, change something, press Escape back to
 * the in-game screen, then quit and boot again. Fields capture engine-wide values when the test
 * object is built, and Dispose puts them back. Two tests build scroll components by hand and fill
 * their fields through Scenes.Set before activating them.
 */
using System.Reflection;
using I2.Loc;
using InControl;
using UnityEngine;
using Welbelor.Save;
using Welbelor.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The settings reached from the pause menu, applied at once and written to the settings
	/// file when their screen hides, and read back on the next boot.
	/// </summary>
	public class SettingsTests : EngineTest
	{
		/// <summary>
		/// Most assertions compare this with an expected screen type to tell which screen the last
		/// press left on top.
		/// </summary>
		static UIScreenType Top => Scenes.TopScreen.Type;

		// Engine-wide values the settings change (kept by the engine, and by Globals across scene loads); the window's
		// size and mode are kept with PlayerPrefs in each test's own data folder.
		readonly Resolution[] _resolutions = Screen.resolutions;
		/// <summary>
		/// Field initializers run before the test body, and xUnit builds a new instance for each
		/// test, so Dispose restores the values that held when that test began.
		/// </summary>
		readonly string _language = LocalizationManager.CurrentLanguage;
		readonly Resolution _display = Screen.currentResolution;

		public override void Dispose()
		{
			// base.Dispose runs first, then the captured values are written back. Setting Globals'
			// static _lastSavedConfig to null keeps a value from this test from carrying into the
			// next one.
			base.Dispose();
			Screen.resolutions = _resolutions;
			Screen.currentResolution = _display;
			LocalizationManager.CurrentLanguage = _language;
			typeof(Globals).GetField("_lastSavedConfig", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		static void OpenSettings()
		{
			// Each test starts from the settings list on top of the pause screen, which the pad's
			// Start button opened.
			UiHelpers.BootToGame();
			UiHelpers.PressPad(InputControlType.Start);
			UiHelpers.Choose("settings");
		}

		static void BackToGame()
		{
			// Escape is pressed only while another screen is on top, and at most four times. From
			// the keyboard settings, for example, it takes three presses: keyboard to settings,
			// settings to pause, pause to game. The assertion fails the test if four were not
			// enough.
			for (int i = 0; i < 4 && Top != UIScreenType.InGameScreen; i++)
			{
				BootHelpers.Press(KeyCode.Escape);
			}
			Assert.Equal(UIScreenType.InGameScreen, Top);
		}

		/// <summary>Quits the program (the engine writes its PlayerPrefs) and boots it again into the game.</summary>
		static void Restart()
		{
			Application.Quit();
			// One frame lets the quit be handled before the loop is reset, so the next boot sees
			// what the quitting run stored.
			EngineLoop.RunFrame();
			EngineLoop.Reset();
			UiHelpers.BootToGame();
		}

		static float MasterVolume
		{
			get
			{
				// Reads the volume from FMOD's root bus "bus:/", so the test checks the sound
				// engine itself and not only the game's stored value.
				AudioSystem.instance.studioSystem.getBus("bus:/", out FMOD.Studio.Bus bus);
				bus.getVolume(out float volume);
				return volume;
			}
		}

		[Fact]
		public void Volume_StepsDownAppliedToMasterBusAndSavedOnHide()
		{
			OpenSettings();
			UiHelpers.Choose("volume");
			BootHelpers.Press(KeyCode.LeftArrow);
			BootHelpers.Press(KeyCode.LeftArrow);
			BootHelpers.Press(KeyCode.Return);

			// Two left steps from 1 give 0.6, so each step is 0.2.
			Assert.Equal(0.6f, AudioGlobals.instance.GetVolume(), 3);
			Assert.Equal(0.6f, MasterVolume, 3);
			// The stored settings still hold 1 here: the change is applied at once but written
			// only when the screen hides.
			Assert.Equal(1f, UiHelpers.ReadSettings().savedData.volume);

			BackToGame();
			// Waits until the file shows a volume below 1, then expects exactly the applied 0.6.
			Assert.Equal(0.6f, UiHelpers.WaitSettingsFile(s => s.volume < 1f).volume, 3);
			Assert.Empty(EngineLoop.LoggedExceptions);

			Restart();
			// After a fresh boot the value read from the file reaches the master bus again.
			Assert.Equal(0.6f, MasterVolume, 3);
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void Volume_ClampedTo0And1_UnchangedSettingsNotRewritten()
		{
			OpenSettings();
			UiHelpers.Choose("volume");
			BootHelpers.Press(KeyCode.RightArrow);
			// A right press at 1 stays at 1, the upper clamp.
			Assert.Equal(1f, AudioGlobals.instance.GetVolume());
			// From 1, five steps of 0.2 reach 0. The two extra presses show that the value stops
			// at 0 and does not go below or wrap.
			for (int i = 0; i < 7; i++)
			{
				BootHelpers.Press(KeyCode.LeftArrow);
			}
			Assert.Equal(0f, AudioGlobals.instance.GetVolume());
			BootHelpers.Press(KeyCode.Return);
			BackToGame();
			UiHelpers.WaitSettingsFile(s => s.volume == 0f);

			// Opening and leaving a settings screen without a change writes nothing.
			System.IO.File.Delete(BootHelpers.SettingsFile);
			UiHelpers.PressPad(InputControlType.Start);
			UiHelpers.Choose("settings");
			UiHelpers.Choose("controller");
			BackToGame();
			// Thirty frames give any delayed write time to happen before the file's absence is
			// checked.
			EngineLoop.Run(30);
			Assert.False(System.IO.File.Exists(BootHelpers.SettingsFile));
		}

		[Fact]
		public void Volume_EditingLeftMidSlideLeavesTheContentInPlace()
		{
			OpenSettings();
			UIMenuListControl menu = UiHelpers.TopMenu;
			// Picks the volume bar out of the menu's progress-bar controls by its item Id.
			var volume = System.Array.Find(menu.GetComponentsInChildren<UIMenuProgressBarControl>(), c => c.ItemModel.Id == "volume");
			var content = (RectTransform)volume.transform.Find("Content");
			// The content's resting x, read before any editing starts, is the value the final
			// check compares with.
			float rest = content.anchoredPosition.x;

			UiHelpers.Choose("volume"); // editing: the content slides in over 0.2 s
			BootHelpers.Press(KeyCode.Return); // left again mid-slide
			UiHelpers.Choose("volume");
			EngineLoop.Run(30);
			Assert.Equal(rest, content.anchoredPosition.x);
		}

		[Fact]
		public void Language_ChosenInListAppliedAndSaved()
		{
			// Set first so English is the entry the list must highlight when it opens.
			LocalizationManager.CurrentLanguage = "English";
			OpenSettings();
			UiHelpers.Choose("language");
			Assert.Equal(UIScreenType.LanguageChange, Top);
			Assert.Equal("English", UiHelpers.TopMenu.CurrentMenuModel.HighlightedItem.Id);

			UiHelpers.Choose("German");
			Assert.Equal("German", LocalizationManager.CurrentLanguage);
			// Choosing a language closes the list and returns straight to the pause screen. That
			// hides the list, which writes the file.
			Assert.Equal(UIScreenType.Pause, Top);
			Assert.Equal("German", UiHelpers.WaitSettingsFile(s => s.language == "German").language);
		}

		/// <summary>Opens the language list (English highlighted) and gives each of its entries a CanvasGroup, as its scroll needs.</summary>
		static UIMenuListControl OpenLanguageList()
		{
			LocalizationManager.CurrentLanguage = "English";
			OpenSettings();
			UiHelpers.Choose("language");
			UIMenuListControl list = UiHelpers.TopMenu;
			foreach (UIMenuItem item in list.CurrentMenuModel.Items)
			{
				list.GetControl(item).gameObject.AddComponent<CanvasGroup>();
			}
			return list;
		}

		[Fact]
		public void LanguageList_ScrollWithEdgeOfOneRow_EdgeRowLitAndQuickMovesEndAligned()
		{
			UIMenuListControl list = OpenLanguageList();
			// The row container read from the list is the transform the scroll moves, so its
			// anchored y measures the scroll.
			var rows = BossHelpers.Get<RectTransform>(list, "_itemRoot");
			var go = new GameObject("Scroll");
			// The object stays inactive while the component is added and configured, so Unity runs
			// the component's Awake and OnEnable only after all fields are set.
			go.SetActive(false);
			var scroll = go.AddComponent<MenuListScroll>();
			Scenes.Set(scroll, "_menuControl", list);
			Scenes.Set(scroll, "_scrollEdgeSize", 1);
			Scenes.Set(scroll, "_scrollParams", new TweenParams { Active = true, Duration = 0.5f, Ease = DG.Tweening.Ease.Linear });
			// The fall-off curve runs from 0.5 at 0 to 1 at 1.
			Scenes.Set(scroll, "_alphaFallOff", AnimationCurve.Linear(0f, 0.5f, 1f, 1f));
			scroll.VisibleRows = 4;
			scroll.RowHeight = 10f;
			scroll.MovingTransform = rows;
			go.SetActive(true);
			EngineLoop.RunFrame();
			// The highlighted first row takes 0.5, the curve's value at its start.
			Assert.Equal(0.5f, list.GetHighlightedControl().GetComponent<CanvasGroup>().alpha);

			for (int i = 0; i < 5; i++)
			{
				BootHelpers.Press(KeyCode.DownArrow); // each scroll starts before the last one has ended
			}
			// Sixty frames let the chained 0.5 s linear tweens finish. Three rows of RowHeight 10
			// gives y = 30.
			EngineLoop.Run(60);
			// Rows 3 to 6 are visible: three rows scrolled.
			Assert.Equal(30f, rows.anchoredPosition.y, 3);
		}

		[Theory]
		[InlineData(true, 0f)]
		[InlineData(false, 1f)]
		public void LanguageList_FocusScroll_FarthestEntryBelowFadedOnlyWithFadeOn(bool fade, float farthestAlpha)
		{
			UIMenuListControl list = OpenLanguageList();
			// Entries 110 apart downwards (the stand-in has no layout), the focus area on the first, highlighted one.
			for (int i = 0; i < list.CurrentMenuModel.Items.Count; i++)
			{
				// Entry i sits at y = -110 × i, so the last entry is the farthest below the first.
				list.GetControl(list.CurrentMenuModel.Items[i]).rectTransform.anchoredPosition = new Vector2(0f, -110f * i);
			}
			var go = new GameObject("Scroll");
			go.SetActive(false);
			go.transform.SetParent(list.transform, false);
			var scroll = go.AddComponent<UIMenuListScroll>();
			var scrollRect = go.AddComponent<UnityEngine.UI.ScrollRect>();
			scrollRect.viewport = go.AddComponent<RectTransform>();
			Scenes.Set(scroll, "_scrollRect", scrollRect);
			// The focus area is a fresh RectTransform with default size and position.
			Scenes.Set(scroll, "_noScrollArea", new GameObject("Focus").AddComponent<RectTransform>());
			Scenes.Set(scroll, "_menuControl", list);
			Scenes.Set(scroll, "_doFade", fade);
			// This curve falls from 0.8 at 0 to 0 at 1.
			Scenes.Set(scroll, "_alphaFallOff", AnimationCurve.Linear(0f, 0.8f, 1f, 0f));
			go.SetActive(true);
			// A few frames let the scroll compute each entry's alpha.
			EngineLoop.Run(3);

			var items = list.CurrentMenuModel.Items;
			Assert.Equal(1f, list.GetControl(items[0]).GetComponent<CanvasGroup>().alpha);
			// With fade on, the farthest entry takes the curve's end value 0. With fade off, every
			// entry keeps alpha 1.
			Assert.Equal(farthestAlpha, list.GetControl(items[items.Count - 1]).GetComponent<CanvasGroup>().alpha, 3);
		}

		[Theory]
		[InlineData(null, "English")]
		[InlineData("Korean", "Korean")]
		public void Language_AtBootSavedLanguageWins_ElseSteamLanguage(string saved, string expected)
		{
			// French is set first so that the value the boot picks is visible either way.
			LocalizationManager.CurrentLanguage = "French";
			if (saved != null)
			{
				// The file is written with the current build version. With no file written, the
				// boot settles on English, not the French set above.
				UiHelpers.WriteSettings(new SaveSystem.GameSettingsData { language = saved }, Scenes.BuildVersion);
			}
			UiHelpers.BootToGame();
			Assert.Equal(expected, LocalizationManager.CurrentLanguage);
		}

		[Fact]
		public void Brightness_AdjustedOnItsScreenAndSaved()
		{
			OpenSettings();
			UiHelpers.Choose("graphics");
			UiHelpers.Choose("brightness");
			Assert.Equal(UIScreenType.BrightnessAdjust, Top);
			BootHelpers.Press(KeyCode.RightArrow);
			// One right step leaves brightness at 0.7, applied before Return is pressed.
			Assert.Equal(0.7f, Globals.instance.settingsManager.GetBrightness(), 3);
			BootHelpers.Press(KeyCode.Return);
			Assert.Equal(UIScreenType.Pause, Top);
			Assert.Equal(0.7f, UiHelpers.WaitSettingsFile(s => s.brightness > 0.6f).brightness, 3);

			BackToGame();
			Restart();
			Assert.Equal(0.7f, Globals.instance.settingsManager.GetBrightness(), 3);
		}

		[Fact]
		public void ResolutionFullscreenAndFps_AppliedToTheEngine()
		{
			// Four 60 Hz resolutions. Only 1024x768 is 4:3.
			Screen.resolutions = new[]
			{
				new Resolution { width = 1024, height = 768, refreshRate = 60 },
				new Resolution { width = 1280, height = 720, refreshRate = 60 },
				new Resolution { width = 1680, height = 1050, refreshRate = 60 },
				new Resolution { width = 1920, height = 1080, refreshRate = 60 },
			};
			OpenSettings();
			// First run: the largest resolution is set and remembered.
			Assert.Equal(1920, Screen.width);
			// The flag in PlayerPrefs marks that the first-run resolution has been chosen.
			Assert.Equal(1, PlayerPrefs.GetInt("Welbelor.Cocoon.ResolutionIsSet"));

			UiHelpers.Choose("graphics");
			UiHelpers.Choose("resolution");
			Assert.Equal(UIScreenType.ResolutionAdjust, Top);
			// One left step goes from 1920x1080 to 1680x1050.
			BootHelpers.Press(KeyCode.LeftArrow);
			Assert.Equal(1680, Screen.width);
			Assert.Equal(1050, Screen.height);
			// The next step gives 1280x720. The third press keeps 1280 because 1024x768 is not in
			// the list.
			BootHelpers.Press(KeyCode.LeftArrow);
			BootHelpers.Press(KeyCode.LeftArrow);
			// 4:3 is not offered.
			Assert.Equal(1280, Screen.width);
			BootHelpers.Press(KeyCode.Return);
			Assert.Equal(UIScreenType.Pause, Top);

			UiHelpers.Choose("fullscreen");
			// After the entry is chosen, the engine reports windowed mode.
			Assert.False(Screen.fullScreen);

			UiHelpers.Choose("fps");
			BootHelpers.Press(KeyCode.LeftArrow);
			BootHelpers.Press(KeyCode.Return);
			// Two frames let the frame-rate choice take effect. VSync30FPS means a target of 30
			// with vSyncCount 2, that is every second refresh.
			EngineLoop.Run(2);
			Assert.Equal(30, Application.targetFrameRate);
			Assert.Equal(2, QualitySettings.vSyncCount);
			Assert.Equal((int)GameConfig.FrameRate.VSync30FPS, PlayerPrefs.GetInt("Welbelor.Cocoon.TargetFPS"));

			BackToGame();
			Assert.Empty(EngineLoop.LoggedExceptions);
			// The static is cleared before restarting so the new run takes its values from what
			// was stored, not from this copy kept by Globals.
			typeof(Globals).GetField("_lastSavedConfig", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Restart();
			// The next run keeps the resolution and window mode, and reads the frame rate back from PlayerPrefs.
			Assert.Equal(1280, Screen.width);
			Assert.Equal(720, Screen.height);
			Assert.False(Screen.fullScreen);
			Assert.Equal(30, Application.targetFrameRate);
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void Fps_On30HzDisplayTheUnlistedDefaultCapShowsWithoutError()
		{
			// 60 FPS vsync, the default cap, is not offered on a 30 Hz display, yet it stays the current value.
			Screen.currentResolution = new Resolution { width = 1920, height = 1080, refreshRate = 30 };
			OpenSettings();
			// The game's options slider shows its value on a label by the knob, without a fill bar.
			Scenes.Set(BossHelpers.Get<UIOptionsSliderControl>(UiHelpers.TopMenu, "_enumItemPrefab"), "_filledImage", null);

			UiHelpers.Choose("graphics");
			UiHelpers.Choose("fps");
			// Only the absence of logged exceptions is checked. Showing the current value that is
			// not in the list must not throw.
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void KeyboardRemap_ActionRebound_SavedAndLoadedOnNextBoot()
		{
			OpenSettings();
			UiHelpers.Choose("keyboard");
			Assert.Equal(UIScreenType.KeyboardSettings, Top);
			UiHelpers.Choose("action");
			// Choosing an action's entry puts that action into listening mode.
			Assert.True(PlayerInput.Actions.Action.IsListeningForBinding);
			// The next key pressed ends listening and becomes the action's first binding.
			BootHelpers.Press(KeyCode.Z);
			Assert.False(PlayerInput.Actions.Action.IsListeningForBinding);
			Assert.Equal(new KeyBindingSource(InControl.Key.Z), PlayerInput.Actions.Action.Bindings[0]);

			BackToGame();
			string saved = UiHelpers.WaitSettingsFile(s => !string.IsNullOrEmpty(s.keyBindings)).keyBindings;
			// The file holds exactly the string the actions' Save produces.
			Assert.Equal(PlayerInput.Actions.Save(), saved);

			Restart();
			Assert.Equal(new KeyBindingSource(InControl.Key.Z), PlayerInput.Actions.Action.Bindings[0]);
			// Holding the real Z key for one frame shows that the loaded binding drives input, not
			// just the stored list. The key is released again afterwards.
			Input.SetKey(KeyCode.Z, true);
			EngineLoop.Run(1);
			Assert.True(PlayerInput.Actions.Action.IsPressed);
			Input.SetKey(KeyCode.Z, false);
		}

		[Fact]
		public void KeyboardRemap_EscapeCancelsARebind_ResetDialogRestoresDefaults()
		{
			OpenSettings();
			UiHelpers.Choose("keyboard");
			UiHelpers.Choose("up");
			// Escape during a rebind cancels it: the old UpArrow binding stays, and the keyboard
			// screen stays on top instead of being left.
			BootHelpers.Press(KeyCode.Escape);
			Assert.False(PlayerInput.Actions.Up.IsListeningForBinding);
			Assert.Equal(new KeyBindingSource(InControl.Key.UpArrow), PlayerInput.Actions.Up.Bindings[0]);
			Assert.Equal(UIScreenType.KeyboardSettings, Top);

			// Return starts a rebind on the still-highlighted up entry, and W becomes its binding.
			BootHelpers.Press(KeyCode.Return);
			BootHelpers.Press(KeyCode.W);
			Assert.Equal(new KeyBindingSource(InControl.Key.W), PlayerInput.Actions.Up.Bindings[0]);
			BootHelpers.Press(KeyCode.DownArrow);
			UiHelpers.Choose("reset");
			Assert.Equal(UIScreenType.Dialog, Top);
			// option2 in the reset dialog confirms. The defaults come back and the keyboard screen
			// is on top again.
			UiHelpers.Choose("option2");
			Assert.Equal(UIScreenType.KeyboardSettings, Top);
			Assert.Equal(new KeyBindingSource(InControl.Key.UpArrow), PlayerInput.Actions.Up.Bindings[0]);
			// The write is awaited until the stored bindings mention UpArrow again.
			Assert.Equal(PlayerInput.Actions.Save(), UiHelpers.WaitSettingsFile(s => s.keyBindings.Contains("UpArrow")).keyBindings);
		}

		[Fact]
		public void ControllerSettings_RumbleOffAndAccessibilitySavedAndRestored()
		{
			OpenSettings();
			UiHelpers.Choose("controller");
			Assert.Equal(UIScreenType.ControllerSettings, Top);
			// Rumble starts enabled. Choosing its entry turns it off.
			Assert.True(RumbleManager.instance.isRumbleEnabled);
			UiHelpers.Choose("rumble");
			Assert.False(RumbleManager.instance.isRumbleEnabled);
			UiHelpers.Choose("accessibility");
			Assert.True(PlayerInput.GetAccessibility());

			// Accessibility: the right stick moves and any face button acts.
			UiHelpers.Pad.SetInput(InputControlType.RightStickLeft, 1f);
			UiHelpers.Pad.SetInput(InputControlType.Action4, 1f);
			EngineLoop.Run(1);
			Assert.True(PlayerInput.Actions.Left.IsPressed);
			Assert.True(PlayerInput.Actions.Action.IsPressed);
			// Inputs are released so they are not still held during the presses that follow.
			UiHelpers.Pad.SetInput(InputControlType.RightStickLeft, 0f);
			UiHelpers.Pad.SetInput(InputControlType.Action4, 0f);

			BackToGame();
			var saved = UiHelpers.WaitSettingsFile(s => !s.rumbleOn);
			// The accessibility choice is stored inside the key-binding string, which then
			// mentions the right stick.
			Assert.Contains("RightStick", saved.keyBindings);

			Restart();
			Assert.False(RumbleManager.instance.isRumbleEnabled);
			Assert.True(PlayerInput.GetAccessibility());
			// After the restart the joystick action mode is AllButtons, matching the face-button
			// behaviour checked above.
			Assert.Equal(PlayerInputActions.JoystickActionMode.AllButtons, PlayerInput.Actions.JoystickActionBindingMode);
		}
	}
}
