/*
 * Keeps a single persistent PlatformManager that owns the platform handler and exposes its
 * features to the rest of the game. Init creates the handler once, plus the service updater and,
 * when the handler supports one, a light bar manager. It then starts the handler's own
 * initialisation. After that, Unity's Update forwards each frame to the handler, the light bar and
 * the memory sentinel. Most public methods just forward to the handler and return a neutral value
 * while no handler exists.
 */
namespace Welbelor.Platform
{
    using System;
    using Welbelor.Achievements;
    using Welbelor.Save;
    using I2.Loc;
    using RenmeVia;
    using UnityEngine;
    using static LoadGameStateSystem;

    public class PlatformManager : MonoBehaviour
    {
        private AbstractPlatformHandler _handler = null;
        private LightBarManager lightBarManager = null;
        private BitCodeAchievements _bitcodeAchievements = null;

        public BitCode.IServiceUpdater ServiceUpdater { get; private set; }

        public BitCode.Performance.PerformanceCounters PerformanceCounters { get; private set; }

        public bool BootedFromActivity { get; private set; } = false;

        public event Action<bool> OnPlatformMenuOpened;

        public ISaveGameHandler SaveGameHandler = null;

        private static PlatformManager _instance;

        public static PlatformManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Adding the component here runs its Awake, which registers it and keeps it
                    // alive across scene loads.
                    _instance = new GameObject("PlatformManager").AddComponent<PlatformManager>();
                }
                return _instance;
            }
        }

        public static bool Initialized => _instance != null;

        private void Awake()
        {
            // Check if another instance already exists
            if (_instance != null)
            {
                // A second PlatformManager destroys its own GameObject, so only the first one
                // handles calls.
                Destroy(gameObject);
                return;
            }

            _instance = this;

            DontDestroyOnLoad(this);

            // Loaded once here; TriggerAchievementUnlock maps achievement types to achievements
            // through this asset.
            _bitcodeAchievements = Resources.Load<BitCodeAchievements>("Achievements");
        }

        private void Update()
        {
            if (_handler != null)
            {
                _handler.Update();

                if (_handler.SupportsLightBar && lightBarManager != null)
                {
                    lightBarManager.UpdateLightBarColor();
                }

                // The sentinel is polled each frame so it can react to new memory lows between
                // explicit unload requests.
                _handler.MemorySentinel?.Update();
            }
        }

        private void OnDestroy()
        {
            // Kill handlers if they are disposable
            if (_handler is IDisposable disposable)
            {
                disposable.Dispose();
                _handler = null;
            }

            if (PerformanceCounters != null)
            {
                PerformanceCounters.Dispose();
                PerformanceCounters = null;
            }

            
        }

        public static void Init(Action onDone)
        {
            Instance.Initialize(onDone);
        }

        private void Initialize(Action onDone)
        {
            // The handler and its helpers are built on the first call only. Later calls reuse them
            // but still run the handler's Initialize again with the new callback.
            if (_handler == null)
            {
                ServiceUpdater = new BitCode.ServiceUpdater();

                _handler = new WinPlatformHandler(this);

                // The handler also serves as the save back end only if it implements
                // ISaveGameHandler; otherwise SaveGameHandler stays null.
                if (_handler is ISaveGameHandler saveGameHandler)
                {
                    SaveGameHandler = saveGameHandler;
                }

                CreatePerformanceCountersAndDynamicResolutionSystem();

                if (_handler.SupportsLightBar)
                {
                    lightBarManager = new LightBarManager(_handler);
                }
            }

            _handler.Initialize(onDone);
        }

        public bool GetSwapConfirmButton()
        {
            if (_handler == null)
            {
                return false;
            }

            return _handler.SwapConfirmButton;
        }

        public string GetImageSetId()
        {
            return _handler?.ImageSetId;
        }

        /// <summary>
        /// Before Init this returns false, unlike the handler's own default of true, so no
        /// disconnect popup is requested until a handler exists.
        /// </summary>
        public bool GetShowControllerDisconnectPopup()
        {
            if (_handler == null)
            {
                return false;
            }

            return _handler.ShowControllerDisconnectPopup;
        }

        public void PlatformMenuOpened(bool opened)
        {
            OnPlatformMenuOpened?.Invoke(opened);
        }

        public void TriggerCloudSave(string identifier, byte[] data, Action<string> onDone)
        {
            _handler?.TriggerCloudSave(identifier, data, onDone);
        }

        public byte[] LoadSaveFromCloud(string identifier)
        {
            return _handler?.LoadSaveFromCloud(identifier);
        }

        /// <summary>
        /// The achievement asset is looked up even when no handler exists; only the unlock call
        /// itself is skipped.
        /// </summary>
        public void TriggerAchievementUnlock(AchievementType achievementType)
        {
            var achievement = _bitcodeAchievements.GetAchievement(achievementType);
            _handler?.TriggerAchievementUnlock(achievement);
        }

        /// <summary>
        /// A language saved by the settings manager always wins. The handler is asked only when no
        /// language is saved.
        /// </summary>
        public void LoadOrInitialiseLanguage()
        {
            //Load Game Language only if previously set by our gamesettingsmanager
            string savedLanguage = Globals.instance.settingsManager.GetLanguage();
            if (!string.IsNullOrEmpty(savedLanguage))
            {
                // Do not let the platform initialise or override our selected language.
                LocalizationManager.CurrentLanguage = savedLanguage;
                return;
            }

            _handler?.LoadOrInitialiseLanguage();
        }

        public void ChangeLightBarColor(OrbAbility.OrbAbilityTypes type)
        {
            if (_handler != null && _handler.SupportsLightBar && lightBarManager != null)
            {
                lightBarManager.ChangeLightBarColor(type);
            }
        }

        /// <summary>
        /// Scales both motor values in place by the handler's intensity. For example, heavy 0.8 and
        /// light 0.4 with intensity 0.5 become 0.4 and 0.2. Without a handler, both are left
        /// unchanged.
        /// </summary>
        public void SetRumbleIntensity(ref float heavy, ref float light)
        {
            if (_handler != null)
            {
                float multiplier = _handler.RumbleIntensity;
                heavy *= multiplier;
                light *= multiplier;
            }
        }

        public Unity.Mathematics.int2 GetBaseBufferSize(Unity.Mathematics.int2 baseSize)
        {
            if (_handler != null)
            {
                return _handler.GetBaseBufferSize(baseSize);
            }
            return baseSize;
        }

        public Unity.Mathematics.int2 GetViewportSize(Unity.Mathematics.int2 baseSize)
        {
            if (_handler != null)
            {
                return _handler.GetViewportSize(baseSize);
            }
            return baseSize;
        }

        public string GetUserIdForDisplay()
        {
            return _handler?.GetUserIdForDisplay();
        }

        public string GetUserIdSuffixForDisplay()
        {
            return _handler?.GetUserIdSuffixForDisplay();
        }

        public void SetBootedFromActivityState(bool state)
        {
            BootedFromActivity = state;
        }

        /// <summary>
        /// Forwards the state to the handler's ResumeGameState; the base handler ignores it.
        /// </summary>
        public void SetActivityProgressState(GameStates state)
        {
            _handler?.ResumeGameState(state);
        }

        /// <summary>
        /// Attempt to free unused memory. This function may have no effect if an Unload is currently in progress or the minimum delay between attempts hasn't expired, given other conditions are met.
        /// </summary>
        /// <param name="freeType">Reason for freeing memory.</param>
        /// <returns>Whether or not an attempt to free memory will be made.</returns>
        public bool TryTriggerAssetUnload(MemoryFreeType freeType)
        {
            return _handler?.MemorySentinel?.TryTriggerAssetUnload(freeType) ?? false;
        }

        /// <summary>
        /// Returns long.MinValue when there is no sentinel, and long.MaxValue until the sentinel's
        /// thread has finished its first read.
        /// </summary>
        public long GetAllocatableMemory()
        {
            return _handler?.MemorySentinel?.CurrentMemory ?? long.MinValue;
        }

        private void CreatePerformanceCountersAndDynamicResolutionSystem()
        {
        }
    }
}
