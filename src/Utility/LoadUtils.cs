/*
 * Reloads the game by loading the main scene again. The public ReloadGame overload may show a
 * loading screen and clear the saved switches. The second overload then triggers a save point for
 * the requested state. ReloadGameRuntime prepares the load state system, enables scene auto
 * reload, notifies audio, unlocks the UI manager and loads the main scene. ReloadGameEditor is a
 * private variant that also gathers the scene loaders, freezes physics and sets the loading save
 * state.
 */
using Welbelor.Save;
using UnityEngine.SceneManagement;

namespace Utility
{
    public static class LoadUtils
    {
        public static void LoadEmptyScene()
        {
            SceneLoaderUtils.LoadEmptyScene();
        }
        
        /// <summary>
        /// Reloads the game from established save file
        /// </summary>
        public static Scene ReloadGame(LoadGameStateSystem.GameStates state, bool showSplash = false, bool showLoadingBar = false, bool clearSwitches = true, bool isPostCredits = false)
        {
            // The null check lets a reload run when there is no UI manager; in that case no
            // loading screen is shown.
            if (showLoadingBar && Globals.uiManager != null)
            {
                Globals.uiManager.ShowLoadingScreen(true);
            }

            if (clearSwitches)
            {
                // The switches are cleared before TriggerSavePoint is called in the next overload.
                SaveSystem.Instance.GameProgressSave.savedData.ClearSwitches();
            }

            // This passes on the SaveSystem.Instance singleton together with the caller's state,
            // showSplash and isPostCredits.
            return ReloadGame(SaveSystem.Instance, state, showSplash, isPostCredits);
        }

        public static Scene ReloadGame(SaveSystem saveSystem, LoadGameStateSystem.GameStates state, bool showSplash, bool isPostCredits)
        {
            // The save point for the target state is triggered before any scene load starts.
            saveSystem.TriggerSavePoint(state, true);
            
            return ReloadGameRuntime(saveSystem, state, showSplash, isPostCredits);
        }

        private static Scene ReloadGameRuntime(SaveSystem saveSystem, LoadGameStateSystem.GameStates state, bool showSplash, bool isPostCredits)
        {
            // When the save system is inactive, PrepareForReload is skipped, but the main scene is
            // still loaded.
            if (saveSystem.isSaveSystemActive)
            {
                LoadGameStateSystem.PrepareForReload(state, showSplash, isPostCredits);
            }

            SceneLoader.EnableAutoReload();
            // With the null-conditional call, no audio notification is sent if there is no
            // AudioGlobals instance.
            AudioGlobals.instance?.HandleReloadGameStarted(state);
            
            if (Globals.uiManager != null)
            {
                // The UI manager is unlocked before the main scene load, and only when one exists.
                Globals.uiManager.IsLocked = false;
            }
            
            return SceneLoaderUtils.LoadMainScene();
        }

        /// <summary>
        /// Unlike the runtime path, this calls PrepareForReload without checking isSaveSystemActive
        /// and triggers no save point.
        /// </summary>
        private static Scene ReloadGameEditor(LoadGameStateSystem.GameStates state, bool showSplash, bool isPostCredits)
        {
            SceneLoaderUtils.GetAllSceneLoaders(false);

            LoadGameStateSystem.PrepareForReload(state, showSplash, isPostCredits);
            
            SceneLoader.EnableAutoReload();
            // Physics is frozen and the loading save state is set before audio is told and the
            // main scene is loaded.
            SceneActivator.FreezePhysics();
            SceneActivator.SetLoadingSaveState();
            AudioGlobals.instance?.HandleReloadGameStarted(state);

            if (Globals.uiManager != null)
            {
                Globals.uiManager.IsLocked = false;
            }
            
            return SceneLoaderUtils.LoadMainScene();
        }
    }
}
