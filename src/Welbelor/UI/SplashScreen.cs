/*
 * Title menu with continue, load, settings and quit. Continue starts a hide transition: it fades
 * the overlay in and switches to the in-game screen, while this screen delays its own base.Hide.
 * Update waits a delay in unscaled time, hides the splash scene, unloads unused assets and then
 * fades the overlay out and hides. Settings reuses the pause screen opened at its settings level.
 * When the game was booted from a platform activity, the menu is skipped and the game jumps to the
 * furthest reached state.
 */
using UnityEngine;
using System;
using System.Collections;
using Welbelor.Platform;
using Utility;

namespace Welbelor.UI
{
    public class SplashScreen : UIScreen
    {
        public class Data : UIData
        {
            public string SelectedItemPath;
        }

        [SerializeField] private float _hideDelayOnSplash = 1f;
        [SerializeField] private float _hideDelayWhenUnloading = 0.3f;
        [SerializeField] private bool _hideBackgroundOnSplash = true;
        [SerializeField] private UIMenuListControl _menuControl;
        [SerializeField] private UIBackground _background;

        /// <summary>
        /// While true, Hide does not call base.Hide; Update or the unload coroutine calls it once
        /// the transition ends.
        /// </summary>
        private bool _isInHideTransition;

        private Data _screenData;
        private float _hideTime;

        public override void Show(UIData data)
        {
            base.Show(data);
            _screenData = data as Data;
            if (data == null)
            {
                _screenData = new Data();
                UI.AddContext(Type, _screenData);
            }
            else
            {
                // This is not the first time that this screen is Shown => We're returning from the Pause Screen.
                PlayAudio(UIAudioType.SplashMenuClose);
            }

            if (_hideBackgroundOnSplash)
            {
                _background.SetVisible(false);
            }

            var menu = BuildMenuModel();
            _menuControl.SetMenu(menu);

            if (!_menuControl.SetHighlightedItem(_screenData.SelectedItemPath))
            {
                _menuControl.SetHighlightedItem(0);
            }
        }

        private UIMenuModel BuildMenuModel()
        {
            var menu = new UIMenuModel();
            // The first item's label switches to start new game when IsFirstReloadAfterEnding is
            // true.
            menu.Add(new UIMenuItem("continue", LoadGameStateSystem.IsFirstReloadAfterEnding() ? "menu.start_new_game" : "menu.continue", OnResumeSelected));
            menu.Add(new UIMenuItem("load", "menu.load", OnLoadSelected));
            menu.Add(new UIMenuItem("settings", "menu.settings", OnSettingsSelected));
            menu.Add(new UIMenuItem("quit", "menu.quit", OnQuitSelected));
            return menu;
        }

        public override void UpdateContext(UIData newData)
        {
            base.UpdateContext(newData);

            if (UI.GetTopmostScreen() == this)
            {
                _menuControl.ShowCurrentAsModified(false);
            }
        }

        /// <summary>
        /// Driven by the MonoBehaviour Update rather than UpdateScreen, so the hide timing advances
        /// on its own after Continue has opened the in-game screen.
        /// </summary>
        private void Update()
        {
            if (_isInHideTransition)
            {
                bool shouldUnload = ShouldUnloadAssetsOnHide();

                // Since ShouldUnloadAssetsOnHide returns true, the wait is _hideDelayWhenUnloading
                // (0.3 by default). The time is checked before it is increased, so the hide
                // happens on the first frame where the accumulated time reaches the delay.
                float requiredWaitTime = shouldUnload ? _hideDelayWhenUnloading : _hideDelayOnSplash;

                if (_hideTime >= requiredWaitTime)
                {
                    _isInHideTransition = false;
                    if (shouldUnload)
                    {
                        // The splash scene is hidden with unloading, and the rest of the hide
                        // waits for OnSplashSceneHidden.
                        UI.HideSplashScene(true, OnSplashSceneHidden);
                    }
                    else
                    {
                        UI.HideSplashScene(false);
                        UI.FadeOverlay(false, 0.2f);
                        base.Hide();
                    }
                }
                _hideTime += Time.unscaledDeltaTime;
            }
        }

        private void OnSplashSceneHidden()
        {
            StartCoroutine(UnloadSplashAssetsRoutine());
        }

        // This is used to show a loading screen while we destroy unused resources (like the splash assets that are no longer needed)
        private IEnumerator UnloadSplashAssetsRoutine()
        {
            // Waits for the unused-asset unload to finish and one more frame before fading the
            // overlay out and hiding the screen.
            yield return Resources.UnloadUnusedAssets();
            yield return null;
            UI.FadeOverlay(false, 0.2f);
            base.Hide();
        }

        public override void UpdateScreen()
        {
            base.UpdateScreen();
            // On an activity boot, nothing happens while a hide transition is pending. Otherwise
            // the flag is cleared once, and the game either reloads at maxGameState when it
            // differs from the saved state or continues as if Continue were chosen.
            if (PlatformManager.Instance.BootedFromActivity)
            {
                // Do nothing on the frame we detect that the game was launched from an Activity.
                if (_isInHideTransition)
                {
                    return;
                }

                PlatformManager.Instance.SetBootedFromActivityState(false);

                // Jump to the latest save point when booting from an Activity because the player is starting a new game.
                LoadGameStateSystem.GameStates newState = Save.SaveSystem.Instance.GameProgressSave.savedData.maxGameState;

                if (Save.SaveSystem.Instance.GameProgressSave.savedData.gameState != newState)
                {
                    LoadUtils.ReloadGame(newState, false, true, true);
                }
                else
                {
                    OnResumeSelected();
                }
            }
            else if (_menuControl.UpdateMenu())
            {
                UIInput.Consume();
            }
        }

        public override void Hide()
        {
            _screenData.SelectedItemPath = _menuControl.GetSelectedItemPath();

            Globals.instance.settingsManager.SaveIfModified();

            // During a hide transition, base.Hide is left to Update or the unload coroutine.
            if (!_isInHideTransition)
            {
                base.Hide();
            }
        }

        private void OnResumeSelected()
        {
            PlayerInput.MenuActions.Submit.ClearInputState();
            _isInHideTransition = true;
            UI.FadeOverlay(true, 0.2f);

            UI.ShowScreenAndClearHistory(UIScreenType.InGameScreen);
        }

        private void OnLoadSelected()
        {
            UI.ShowScreen(UIScreenType.LoadState, null, null, true);
            PlayAudio(UIAudioType.SplashMenuOpen);
        }

        private void OnSettingsSelected()
        {
            // Settings opens the pause screen at its settings level.
            UI.ShowScreen(UIScreenType.Pause, new PauseScreen.Data { RootMenuOverride = "settings" }, null, true);
            PlayAudio(UIAudioType.SplashMenuOpen);
        }

        private void OnQuitSelected()
        {
            _menuControl.ShowCurrentAsModified();
            UI.ShowScreen(UIScreenType.Dialog, new DialogScreen.Data
                {
                    Text = "popups.quit_confirmation",
                    OnOptionSelected = result =>
                    {
                        if (result)
                        {
                            Application.Quit();
                        }
                    }
                }
            );
        }

        private bool ShouldUnloadAssetsOnHide()
        {
            return true;
        }

    }
}
