/*
 * Launch action that marks the game as booted from an activity and, if the save system is ready,
 * sets a save point at the furthest saved game state. It reloads the game only when a UI manager
 * exists and the splash screen is hidden.
 */
using System;
using Welbelor.Platform;
using Welbelor.Save;
using Utility;

namespace RenmeVia.Activities.Actions
{
    [Serializable]
    public class LoadCampaignSaveActivityAction : IActivityAction
    {
        public bool Execute(LaunchIntent intent)
        {
            PlatformManager.Instance.SetBootedFromActivityState(true);
            if (SaveSystem.Instance.IsReady)
            {
                var saveState = SaveSystem.Instance.GameProgressSave.savedData.maxGameState;

                SaveSystem.Instance.TriggerSavePoint(saveState, false);

                if (Globals.uiManager != null && !Globals.uiManager.IsSplashScreenVisible())
                {
                    LoadUtils.ReloadGame(saveState, false, true, true, false);
                    PlatformManager.Instance.SetActivityProgressState(saveState);
                }
                
                return true;
            }

            // Reports failure to LaunchIntent.Execute when the save system is not ready yet.
            return false;
        }
    }
}
