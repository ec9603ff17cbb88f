/*
 * Builds a nested menu model of main, settings and graphics levels whose items read and write the
 * settings manager or open other screens. Show stores a context object so Hide can save the
 * highlighted item path and a later Show can restore it. A RootMenuOverride starts the menu at the
 * settings or graphics level, and backing out of that level leaves the screen. UpdateScreen drives
 * the menu each frame, or, after a progress reset reloads the game, swallows input until the new
 * scene is loaded and then switches to the in-game screen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;
using Utility;

namespace Welbelor.UI
{
    public class PauseScreen : UIScreen
    {
        /// <summary>
        /// Context data for this screen; RootMenuOverride is matched by substring in
        /// BuildMenuModel, and SelectedItemPath is written by Hide and read by Show.
        /// </summary>
        public class Data : UIData
        {
            public string RootMenuOverride;
            public string SelectedItemPath;
        }

        [SerializeField] private float _hideDelayOnSplash = 1f;
        [SerializeField] private bool _hideBackgroundOnSplash = true;
        [SerializeField] private float _volumeStep = 0.2f;
        [SerializeField] private float _brightnessStep = 0.2f;
        [SerializeField, FormerlySerializedAs("_menu")] private UIMenuListControl _menuControl;
        [SerializeField] private float _fadeXWhenShowingPopup = 500;
        [SerializeField] private UIBackground _background;

        private Data _screenData;
        /// <summary>
        /// Set only after the reset confirmation, and switches UpdateScreen into waiting for
        /// _mainScene.
        /// </summary>
        private bool _isLoadingScene;
        private Scene _mainScene;
        /// <summary>
        /// Kept so RefreshVSyncLabel can find the control that displays this item.
        /// </summary>
        private UIEnumItem _fpsSelector;

        private float _hideTime;

        public override void Show(UIData data)
        {
            base.Show(data);
            _screenData = data as Data;
            // Without passed data, a fresh Data is registered with UI as this screen's context,
            // and Hide later writes the selected path into this same object.
            if (data == null)
            {
                _screenData = new Data();
                UI.AddContext(Type, _screenData);
            }

            var menu = BuildMenuModel();
            _menuControl.SetMenu(menu);

            // If the stored path is empty or matches no item, the first item is highlighted
            // instead.
            if (!_menuControl.SetHighlightedItem(_screenData.SelectedItemPath))
            {
                _menuControl.SetHighlightedItem(0);
            }

            // In override mode, exiting the root of the menu goes back to the previous screen, and
            // the enter sound plays only on a Show transition, not when returning from a child
            // screen.
            if (IsOverridingRootMenu())
            {
                _menuControl.OnExitMenu += OnBackSelected;

                if (UI.CurrentTransition == UITransitionType.Show)
                {
                    PlayAudio(UIAudioType.EnterItem);
                }
            }
        }

        private bool IsOverridingRootMenu()
        {
            return !string.IsNullOrEmpty(_screenData.RootMenuOverride);
        }

        private UIMenuModel BuildMenuModel()
        {
            // configMode is fixed at 1 here, so the graphics submenu is built and brightness is
            // placed in it rather than in the settings list.
            int configMode = 1;

            var brightness = new UIMenuItem("brightness", "menu.brightness", OnBrightnessAdjustSelected);

            UIMenuModel graphics = null;

            if (configMode != 0)
            {
                graphics = new UIMenuModel();
                graphics.Add(new UIMenuLinkItem("back", "menu.back", true));

                graphics.Add(brightness);

                graphics.Add(new UIMenuItem("resolution", "menu.resolution", OnResolutionSelected));

                // The selector is rebuilt on every build and stored in a field; its modified-state
                // event updates the vsync label.
                _fpsSelector = BuildFPSSelector();
                _fpsSelector.OnModifiedStateChanged += HandleFPSBeingModified;
                graphics.Add(_fpsSelector);

                graphics.Add(new UIToggleItem("fullscreen", "menu.fullscreen", OnGetFullScreen)
                {
                    ValueSetter = OnFullScreenSet,
                    ToggleOnSelect = true
                });
            }

            var settings = new UIMenuModel();
            settings.Add(new UIMenuLinkItem("back", "menu.back", true));

            if (configMode != 0)
            {
                settings.Add(new UIMenuLinkItem("graphics", "menu.graphics", graphics));
            }

            settings.Add(new UIMenuItem("keyboard", "menu.keyboard", OnKeyboardSelected));

            // PS4, PS5 and Switch use the "menu.controls" header; every other platform uses
            // "menu.controller".
            string controllerHeader;
            if (Application.platform == RuntimePlatform.PS4
                || Application.platform == RuntimePlatform.PS5
                || Application.platform == RuntimePlatform.Switch
            )
            {
                controllerHeader = "menu.controls";
            }
            else
            {
                controllerHeader = "menu.controller";
            }

            settings.Add(new UIMenuItem("controller", controllerHeader, OnControllerSelected));
            settings.Add(new UIMenuItem("language", "menu.language", OnLanguageSelected));

            if (configMode == 0)
            {
                settings.Add(brightness);
            }

            // The volume item reads the normalized volume through the getter, and each increment
            // is turned into a step by OnVolumeIncremented.
            settings.Add(new UIFloatItem("volume", "menu.volume", OnGetVolumeNormalized, OnVolumeIncremented));
            settings.Add(new UIMenuItem("credits", "menu.credits", OnCreditsSelected));

            var mainMenu = new UIMenuModel();
            mainMenu.Add(new UIMenuItem("resume", "menu.resume", OnResumeSelected));
            mainMenu.Add(new UIMenuItem("load", "menu.load", OnLoadSelected));

            mainMenu.Add(new UIMenuLinkItem("settings", "menu.settings", settings));

            mainMenu.Add(new UIMenuItem("quit", "menu.quit", OnQuitSelected));

            // The override is matched by Contains, and "graphics" is checked first, so a value
            // containing both words opens graphics. The chosen submenu's Parent is cleared so it
            // is the top of the returned model. An override matching neither word still returns
            // the main menu, while IsOverridingRootMenu stays true.
            if (IsOverridingRootMenu())
            {
                if (_screenData.RootMenuOverride.Contains("graphics"))
                {
                    graphics.Parent = null;
                    return graphics;
                }

                if (_screenData.RootMenuOverride.Contains("settings"))
                {
                    settings.Parent = null;
                    return settings;
                }
            }

            return mainMenu;
        }

        /// <summary>
        /// Static lists shared by all instances; BuildFPSSelector clears and refills them and
        /// passes them to the enum item.
        /// </summary>
        private static readonly List<Enum> _fpsCapsCache = new List<Enum>();
        private static readonly List<string> _actualFPSStringCache = new List<string>();
        private UIEnumItem BuildFPSSelector()
        {
            _fpsCapsCache.Clear();
            _actualFPSStringCache.Clear();

            var enumValues = (GameConfig.FrameRate[])Enum.GetValues(typeof(GameConfig.FrameRate));
            // Only frame rates that Globals reports as supported are offered. Each label is the
            // actual frame rate as a string, added at the same position as its value so the
            // indices of both lists line up.
            for (int i = 0; i < enumValues.Length; i++)
            {
                if (Globals.instance.IsFrameRateSupported(enumValues[i]))
                {
                    _fpsCapsCache.Add(enumValues[i]);
                    _actualFPSStringCache.Add(Globals.instance.GetActualFrameRate(enumValues[i]).ToString());
                }
            }

            return new UIEnumItem("fps", "menu.fpstarget",
                OnGetFPSIndex, OnFPSIndexIncremented,
                _fpsCapsCache, _actualFPSStringCache
            )
            {
                IgnoreContentSize = true
            };
        }

        private void OnResetAllProgressSelected()
        {
            _menuControl.ShowCurrentAsModified();
            UI.ShowScreen(UIScreenType.Dialog, new DialogScreen.Data()
                {
                    Text = "popups.reset_confirmation",
                    OnOptionSelected = result =>
                    {
                        // On confirmation, progress data is deleted, the game is reloaded at the
                        // intro state, and the returned scene is kept so UpdateScreen can wait for
                        // it to load.
                        if (result == true)
                        {
                            Save.SaveSystem.Instance.DeleteProgressData();
                            _mainScene = LoadUtils.ReloadGame(LoadGameStateSystem.GameStates.intro, false, false, true);
                            _isLoadingScene = true;
                        }
                    }
                }
            );
        }

        private void OnFPSIndexIncremented(Enum obj)
        {
            // Applies the chosen rate first, so the label refresh uses the new value.
            var frameRate = (GameConfig.FrameRate)obj;
            Globals.instance.settingsManager.SetTargetFPS(frameRate);

            RefreshVSyncLabel(frameRate);
        }

        private void RefreshVSyncLabel(GameConfig.FrameRate frameRate)
        {
            var fpsControl = _menuControl.GetControl(_fpsSelector);
            if (fpsControl != null)
            {
                // The extra info canvas is shown for every rate except NoSync60FPS and Default.
                bool show = frameRate != GameConfig.FrameRate.NoSync60FPS && frameRate != GameConfig.FrameRate.Default;
                (fpsControl as UIOptionsSliderControl).ShowAdditionalInfoCanvas(show);
            }
        }

        private void HandleFPSBeingModified(bool modified)
        {
            // Refreshes only when the item becomes modified, using the rate currently stored in
            // the settings manager.
            if (modified)
            {
                RefreshVSyncLabel(Globals.instance.settingsManager.GetTargetFPS());
            }
        }

        private Enum OnGetFPSIndex()
        {
            return Globals.instance.settingsManager.GetTargetFPS();
        }


        private void OnCreditsSelected()
        {
            UI.ShowScreen(UIScreenType.Credits, null, null, true);
        }

        public override void UpdateContext(UIData newData)
        {
            base.UpdateContext(newData);

            // Clears the modified mark that ShowCurrentAsModified set before a dialog or child
            // screen opened, but only when this screen is on top again.
            if (UI.GetTopmostScreen() == this)
            {
                _menuControl.ShowCurrentAsModified(false);
            }
        }

        public override void Hide()
        {
            // The path is captured before base.Hide, and any setting changed through the menu is
            // saved here.
            _screenData.SelectedItemPath = _menuControl.GetSelectedItemPath();

            Globals.instance.settingsManager.SaveIfModified();

            // In override mode, going back plays the exit sound.
            if (UI.CurrentTransition == UITransitionType.GoBack && IsOverridingRootMenu())
            {
                PlayAudio(UIAudioType.ExitItem);
            }

            base.Hide();
        }

        private void OnResumeSelected()
        {
            // Clears the submit action's state before going back, so the press that selected
            // Resume is not read again.
            PlayerInput.MenuActions.Submit.ClearInputState();
            UI.GoBack();
        }

        private void OnBackSelected()
        {
            UI.GoBack();
            if (IsOverridingRootMenu())
            {
                PlayAudio(UIAudioType.ExitItem);
            }
        }

        private void OnLoadSelected()
        {
            UI.ShowScreen(UIScreenType.LoadState, null, null, true);
        }

        private void OnFullScreenSet(bool value)
        {
            Globals.instance.settingsManager.SetFullScreen(value);
        }

        private bool OnGetFullScreen()
        {
            return Globals.instance.settingsManager.GetFullScreen();
        }

        private float OnGetVolumeNormalized()
        {
            return Globals.instance.settingsManager.GetVolume();
        }

        private void OnVolumeIncremented(float value)
        {
            // The increment direction is scaled by _volumeStep and clamped; e.g. volume 0.9, an
            // increment of 1 and a step of 0.2 give 1.1, clamped to 1.0.
            var newVolume = Mathf.Clamp01(OnGetVolumeNormalized() + value * _volumeStep);
            Globals.instance.settingsManager.SetVolume(newVolume);
        }

        private void OnKeyboardSelected()
        {
            UI.ShowScreen(UIScreenType.KeyboardSettings, null, null, true);
        }

        private void OnControllerSelected()
        {
            // The item is marked as modified while the child screen is open; UpdateContext clears
            // the mark.
            _menuControl.ShowCurrentAsModified();
            UI.ShowScreen(UIScreenType.ControllerSettings, null, null, true);
        }

        private void OnLanguageSelected()
        {
            _menuControl.ShowCurrentAsModified();
            UI.ShowScreen(UIScreenType.LanguageChange, null, null, true);
            // The language popup also fades out wide menu items by _fadeXWhenShowingPopup.
            _menuControl.FadeOutLongWidthItems(_fadeXWhenShowingPopup);
        }

        private float OnGetBrightnessNormalized()
        {
            return Globals.instance.settingsManager.GetBrightness();
        }

        private void OnBrightnessAdjustSelected()
        {
            UI.ShowScreen(UIScreenType.BrightnessAdjust, null, null, true);
        }

        private void OnResolutionSelected()
        {
            UI.ShowScreen(UIScreenType.ResolutionAdjust, null, null, true);
        }

        public override void UpdateScreen()
        {
            base.UpdateScreen();

            // While waiting for the reload, all UI input is consumed every frame. Once the scene
            // is loaded, the history is replaced by the in-game screen with IsInitializing set.
            if (_isLoadingScene)
            {
                UIInput.Consume();
                if (_mainScene.isLoaded)
                {
                    UI.ShowScreenAndClearHistory(UIScreenType.InGameScreen, new InGameScreen.Data()
                        {
                            IsInitializing = true
                        }
                    );
                }
            }
            else
            {
                // Input the menu handled is consumed so nothing else processes it this frame.
                if (_menuControl.UpdateMenu())
                {
                    UIInput.Consume();
                }
            }
        }

        private void OnQuitSelected()
        {
            // Marks Quit as modified while the confirmation dialog is open; the game quits only on
            // a true result.
            _menuControl.ShowCurrentAsModified();
            UI.ShowScreen(UIScreenType.Dialog, new DialogScreen.Data()
                {
                    Text = "popups.quit_confirmation",
                    OnOptionSelected = result =>
                    {
                        if (result == true)
                        {
                            Application.Quit();
                        }
                    }
                }
            );
        }

    }
}
