using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using I2.Loc;
using Steamworks;
using RenmeVia;
using Unity.Mathematics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Welbelor.Platform
{
    /// <summary>
    /// Platform handler for Windows, using the Steamworks API.
    /// </summary>
    public class WinPlatformHandler : AbstractPlatformHandler
    {
        /// <summary>
        /// Steam CGameID of current App.
        /// </summary>
        private CGameID m_GameID;

        /// <summary>
        /// Callback for when the overlay is activated/deactivated
        /// </summary>
        protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;
        
        /// <summary>
        /// Callback for when current user stats from Steam are retrieved.
        /// </summary>
        protected Callback<UserStatsReceived_t> m_UserStatsReceived;
        
        /// <summary>
        /// Callback for when the requested stats are properly stored.
        /// </summary>
        protected Callback<UserAchievementStored_t> m_UserAchievementStored;
        
        /// <summary>
        /// Flag whether the initialiser is currently waiting for the receival of user stats.
        /// </summary>
        private bool _isWaitingForSteamStats;
        
        public WinPlatformHandler(PlatformManager manager) : base(manager) {}
        
        /// <summary>
        /// async void: callers cannot await this; completion is signalled only through onDone,
        /// which runs in the finally block even when initialisation throws.
        /// </summary>
        public override async void Initialize(Action onDone)
        {
            var initTasks = new List<Task>();
            initTasks.Add(InitAssetManager());

            var steamTask = WaitForSteam();
            // Steam is given at most 6 seconds; WhenAny completes when either finishes, so a hung
            // or failed Steam start never blocks initialisation, and a fault inside WaitForSteam
            // is not rethrown here.
            var waitForSteamTask = Task.WhenAny(steamTask, Task.Delay(6000));
            initTasks.Add(waitForSteamTask);

            // Also add the time delay to the main chain:
            Task t = Task.WhenAll(initTasks);

            try
            {
                await t;
            }
            catch (Exception e)
            {
                Log(e);
                throw;
            }
            finally
            {
                // Checked before onDone so a faulted chain is logged even though the callback
                // still fires.
                if (t.IsFaulted)
                {
                    LogError("Initialization task finished in faulted state");
                }
                onDone?.Invoke();
            }
        }

        public override void TriggerAchievementUnlock(BitCodeAchievement achievement)
        {
            base.TriggerAchievementUnlock(achievement);

            // SetAchievement only changes the local state; StoreStats below is what uploads it, so
            // both must run and in this order.
            var success = SteamUserStats.SetAchievement(achievement.SteamId);

            if (!success)
            {
                Debug.LogError("Steam: SetAchievement failed for achievement " + achievement.SteamId);
                return;
            }

            success = SteamUserStats.StoreStats();

            if (!success)
            {
                Debug.LogError("Steam: StoreStats failed for achievement " + achievement.SteamId);
                return;
            }
        }

        public override string GetUserIdForDisplay()
        {
            return base.GetUserIdForDisplay();
        }

        public override void LoadOrInitialiseLanguage()
        {
            base.LoadOrInitialiseLanguage();

            var steamLanguage = SteamApps.GetCurrentGameLanguage();
            // Steam language codes differ from I2 language names for a few languages; any code not
            // listed is passed through unchanged and must match an I2 language name as is.
            LocalizationManager.CurrentLanguage = FromSteamToI2LanguageMap(steamLanguage);
        }

        private string FromSteamToI2LanguageMap(string steamLang)
        {
            switch (steamLang)
            {
                case "schinese":
                    return "Chinese (Simplified)";
                case "tchinese":
                    return "Chinese (Traditional)";
                case "koreana":
                    return "Korean";
                case "brazilian":
                    return "Portuguese (Brazil)";
                case "latam":
                    return "Spanish (Latin Americas)";
                default:
                    return steamLang;
            }
        }

        /// <summary>
        /// Callback for the game's overlay activated event. 
        /// </summary>
        private void HandleGameOverlayActivated(GameOverlayActivated_t arg)
        {
            if (arg.m_bActive != 0)
            {
                Log("Steam: Overlay has been activated");
                OnPlatformMenuOpened(true);
            }
            else
            {
                Log("Steam: Overlay has been closed");
                OnPlatformMenuOpened(false);
            }
        }
        
        /// <summary>
        /// Callback for the retrieval of user stats event.
        /// </summary>
        private void HandleUserStatsReceived(UserStatsReceived_t param)
        {
            // Stats callbacks can arrive for other app IDs; only this game's result ends the wait.
            if (param.m_nGameID == (ulong)m_GameID)
            {
                // Both branches clear the flag so WaitForSteam never spins forever on a failed
                // stats request.
                if (param.m_eResult == EResult.k_EResultOK)
                {
                    _isWaitingForSteamStats = false;
                }
                else
                {
                    _isWaitingForSteamStats = false;
                }
            }
        }

        /// <summary>
        /// Callback for when the achievement is stored in Steam server.
        /// </summary>
        private void HandleAchievementStored(UserAchievementStored_t param)
        {
            var gameID = param.m_nGameID;
            var sameGameID = gameID == (ulong) m_GameID;
        }

        /// <summary>
        /// Initializes Steam client and waits for its completion.
        /// </summary>
        private async Task WaitForSteam()
        {
            try
            {
                // Polls once per frame until SteamManager has finished its own startup; Steam APIs
                // below must not be called before that.
                while (!SteamManager.Initialized)
                {
                    await Task.Yield();
                }

                // m_GameID must be set before the callbacks are created, since
                // HandleUserStatsReceived compares against it.
                m_GameID = new CGameID(SteamUtils.GetAppID());

                //Create callbacks
                m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(HandleGameOverlayActivated);
                m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(HandleUserStatsReceived);
                m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(HandleAchievementStored);

                // If the request cannot be sent the flag stays false and the wait below is
                // skipped.
                var success = SteamUserStats.RequestCurrentStats();
                _isWaitingForSteamStats = success;

                // Cleared only by HandleUserStatsReceived; the 6 second timeout in Initialize
                // bounds this loop from the caller's side.
                while (_isWaitingForSteamStats)
                {
                    await Task.Yield();
                }
            }
            catch (Exception e)
            {
                Log(e);
                throw;
            }
        }
    }
}
