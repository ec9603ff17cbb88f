/*
 * Loads and saves two persistent files, game progress and game settings, through a
 * SteamSaveGameHandler that Initialize creates. A private state value orders the work: Initialize
 * sets Ready once the handler has started, and loads set Loading. A progress save sets Saving
 * until HandleGameSaved sets SaveDone, and Update then reports the result and returns to Ready.
 * The TriggerSavePoint overloads change the progress data first and then call Save; a save refused
 * by the frame-time budget is marked pending and retried each frame. Progress files from another
 * build are replaced by defaults.
 */
namespace Welbelor.Save
{
    using System;
    using UnityEngine;
    using static LoadGameStateSystem;

    public class SaveSystem : MonoBehaviour
    {
        [Serializable]
        public class GameSettingsData
        {
            public string keyBindings;
            public string language;
            public bool rumbleOn = true;
            public float volume = 1.0f;
            public float brightness = 0.5f;
        }

        [Serializable]
        public class GameProgressData
        {
            /// <summary>
            /// Define current game switch state.
            /// </summary>
            public GameStates gameState;
            public GameStates maxGameState;
            /// <summary>
            /// Use a mask to save the game secrets.
            /// </summary>
            [EnumBitMask(typeof(GameSecrets))] public int secrets;

            /// <summary>
            /// Use a mask to save the game switches.
            /// </summary>
            [EnumBitMask(typeof(GameStateSwitches))] public int switches;

            public bool WasSecretFound(GameSecrets secret)
            {
                return IsTrue(secrets, (int)secret);
            }

            public void SetSecretFound(GameSecrets secret, bool found)
            {
                SetValue(ref secrets, (int)secret, found);
            }

            public bool IsSwitchOn(GameStateSwitches stateSwitch)
            {
                return IsTrue(switches, (int)stateSwitch);
            }

            public void SetSwitch(GameStateSwitches stateSwitch, bool value)
            {
                SetValue(ref switches, (int)stateSwitch, value);
            }

            public void ClearSecrets()
            {
                secrets = 0;
            }

            public void ClearSwitches()
            {
                switches = 0;
            }

            /// <summary>
            /// Checks one bit: a value of 3 tests bit 1 &lt;&lt; 3 = 8, so a mask of 12 (bits 2 and
            /// 3) gives true. Each enum value must lie in 0 to 31 to get its own bit, since C# uses
            /// only the low five bits of an int shift count.
            /// </summary>
            private bool IsTrue(int mask, int value)
            {
                return ((1 << value) & mask) == (1 << value);
            }

            /// <summary>
            /// Sets or clears the bit for value. For example, value 2 with found true turns a mask
            /// of 1 into 5, and with found false turns 5 back into 1. Negative values are ignored.
            /// </summary>
            private void SetValue(ref int mask, int value, bool found)
            {
                if (value < 0)
                {
                    // Coding mistake, none and null values should always be negative.
                    return;
                }
                if (found)
                {
                    mask |= (1 << value);
                }
                else
                {
                    mask &= ~(1 << value);
                }
            }
        }

        /// <summary>
        /// Saving and Loading block new loads and saves. SavePending makes Update retry Save each
        /// frame, and SaveDone makes Update report the result and return to Ready.
        /// </summary>
        private enum State
        {
            Default = 0,
            Ready = 1,
            SavePending = 2,
            Saving = 3,
            SaveDone = 4,
            Loading = 5,
        }

        private ISaveGameHandler _saveHandler = null;

        private const string ProgressFileName = "UniverseProgressSave";
        private const string SettingsFileName = "UniverseSettingsSave";

        public const uint ProgressVersion = 0;
        public const uint SettingsVersion = 0;

        /// <summary>
        /// Static, so every SaveSystem instance shares this progress save, unlike the settings
        /// save.
        /// </summary>
        private static SaveData<GameProgressData> _gameProgressSave;

        public SaveData<GameProgressData> GameProgressSave => _gameProgressSave;

        private SaveData<GameSettingsData> _gameSettingsSave;

        [SerializeField]
        private GameProgressData _currentGameProgress;

        [SerializeField]
        private GameSettingsData _currentGameSettings;

        public SaveData<GameSettingsData> GameSettingsSave => _gameSettingsSave;

        /// <summary>
        /// When false, every TriggerSavePoint overload returns without changing or saving anything.
        /// </summary>
        public bool isSaveSystemActive = true;

        public BuildInfo buildInfoPrefab;
        public bool verifyBuildId = true;
        public GameStates defaultSaveState = GameStates.intro;

        private State _currentState;

        private string _lastSaveError = null;

        public bool HasLoadedProgressSave => _gameProgressSave != null;

        public bool HasLoadedSettingsSave => _gameSettingsSave != null;

        // Singleton instance
        private static SaveSystem _instance;

        public static SaveSystem Instance => _instance;

        public bool IsReady => _currentState == State.Ready;

        private void Awake()
        {
            // Check if another instance already exists
            if (_instance != null)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;

            DontDestroyOnLoad(this);
        }

        public void Initialize()
        {
            // Runs only once; later calls find the handler already set. The state becomes Ready
            // only when the handler calls back, which may happen after this method returns.
            if (_saveHandler != null)
            {
                return;
            }

            _saveHandler = new SteamSaveGameHandler();

            _saveHandler.Init(HandleInitializationDone);
        }

        private void HandleInitializationDone(string error)
        {
            _currentState = State.Ready;
        }

        private void Update()
        {
            // A null or empty error means success. The success popup waits until scene wake-up is
            // done, while a failure is reported at once.
            if (_currentState == State.SaveDone)
            {
                if (!string.IsNullOrEmpty(_lastSaveError))
                {
                    GetPopupHandlerIfAvailable()?.PopupError("SAVE FAILED");
                }
                else if (SceneActivator.instance != null && SceneActivator.IsWakeUpDone)
                {
                    GetPopupHandlerIfAvailable()?.Popup("SAVED " + GameProgressSave.savedData.gameState);
                }

                _currentState = State.Ready;
            }
            else if (_currentState == State.SavePending)
            {
                // Retries a save that the frame-time budget refused; Save sets SavePending again
                // if it is refused again.
                Save();
            }
        }

        public void LoadGameProgress(bool autoSaveIfFail = true)
        {
            Initialize();
            // A load or save in flight makes this call a no-op and leaves the current progress
            // data in place.
            if (_currentState == State.Loading || _currentState == State.Saving)
            {
                return;
            }

            _gameProgressSave = _saveHandler.LoadImmediate<GameProgressData>(ProgressFileName, false);

            // A missing file or a build mismatch falls back to the default progress, which is
            // written back unless autoSaveIfFail is false.
            if (_gameProgressSave == null || !CheckValidSave(_gameProgressSave))
            {
                _gameProgressSave = GetDefaultProgressSave();

                if (autoSaveIfFail)
                {
                    _currentState = State.Saving;

                    try
                    {
                        _saveHandler.TriggerSave(_gameProgressSave, HandleGameSaved, false);
                    }
                    catch (Exception e)
                    {
                        _lastSaveError = e.Message;
                        _currentState = State.SaveDone;
                        // The state is set to SaveDone before rethrowing, so Update reports the
                        // error and the system does not stay in Saving.
                        throw;
                    }
                }
            }

            _currentGameProgress = _gameProgressSave.savedData;
        }

        public void LoadAllData(Action onDone = null)
        {
            Initialize();

            if (_currentState == State.Loading || _currentState == State.Saving)
            {
                return;
            }

            _currentState = State.Loading;

            // Progress is read first, and settings load only from inside its callback, so settings
            // never load before progress is in place.
            _saveHandler.TriggerLoad<GameProgressData>(ProgressFileName, (SaveData<GameProgressData> data) =>
            {
                // Apply version on load
                _gameProgressSave = data;

                if (_gameProgressSave == null || !CheckValidSave(_gameProgressSave))
                {
                    // create a default save data by default
                    _gameProgressSave = GetDefaultProgressSave();
                }

                // Stamps the current format version on whatever data was kept, including a file
                // loaded from disk.
                _gameProgressSave.saveVersion = ProgressVersion;

                _currentGameProgress = _gameProgressSave.savedData;

                // Settings need to be loaded after Progress 
                StartLoadingGameSettings(() =>
                {
                    // Only a state still at Loading is moved to Ready; any other state set during
                    // the load is left as it is.
                    if (_currentState == State.Loading)
                    {
                        _currentState = State.Ready;
                    }

                    onDone?.Invoke();
                });
            }, false);
        }

        /// <summary>
        /// Settings are not checked against the build id, so a settings file from another build is
        /// kept. A missing file is replaced by default settings, which are written unencrypted like
        /// every settings save here.
        /// </summary>
        public void StartLoadingGameSettings(Action onDone)
        {
            string buildID = buildInfoPrefab.version;

            _saveHandler.TriggerLoad<GameSettingsData>(SettingsFileName, (SaveData<GameSettingsData> data) =>
            {
                _gameSettingsSave = data;

                if (_gameSettingsSave == null)
                {
                    _gameSettingsSave = new SaveData<GameSettingsData>
                    {
                        fileName = SettingsFileName,
                        buildVersion = buildID,
                        savedData = new GameSettingsData(),
                    };

                    _saveHandler.TriggerSave(_gameSettingsSave, HandleSettingsSaved, true);
                }

                _gameSettingsSave.saveVersion = SettingsVersion;

                _currentGameSettings = _gameSettingsSave.savedData;

                onDone?.Invoke();
            }, true);
        }

        /// <summary>
        /// Synchronous counterpart of StartLoadingGameSettings, without the version stamp.
        /// </summary>
        public void LoadGameSettings()
        {
            string buildID = buildInfoPrefab.version;

            _gameSettingsSave = _saveHandler.LoadImmediate<GameSettingsData>(SettingsFileName, true);

            if (_gameSettingsSave == null)
            {
                _gameSettingsSave = new SaveData<GameSettingsData>
                {
                    fileName = SettingsFileName,
                    buildVersion = buildID,
                    savedData = new GameSettingsData(),
                };
                _saveHandler.TriggerSave(_gameSettingsSave, HandleSettingsSaved, true);
            }

            _currentGameSettings = _gameSettingsSave.savedData;
        }

        /// <summary>
        /// Settings must have been loaded first, because this writes into the existing settings
        /// save.
        /// </summary>
        public void SaveGameSettings(GameSettingsData newSettings)
        {
            _gameSettingsSave.savedData = newSettings;
            _saveHandler.TriggerSave(_gameSettingsSave, HandleSettingsSaved, true);
        }

        public void SaveGameSettings()
        {
            _saveHandler.TriggerSave(_gameSettingsSave, HandleSettingsSaved, true);
        }

        public void TriggerSavePoint()
        {
            if (!isSaveSystemActive)
            {
                return;
            }

            try
            {
                Save();
            }
            catch (Exception)
            {
            }
        }

        public void TriggerSavePoint(GameStateSwitches stateSwitch, bool switchValue = true)
        {
            if (!isSaveSystemActive)
            {
                return;
            }

            // Returns without saving when the switch is None or already on, so setting a switch
            // that is already on does not save again.
            if (stateSwitch == GameStateSwitches.None 
                || GameProgressSave.savedData.IsSwitchOn(stateSwitch))
            {
                return;
            }

            try
            {
                GameProgressSave.savedData.SetSwitch(stateSwitch, switchValue);
                Save();
            }
            catch (Exception)
            {
            }
        }

        public void TriggerSavePoint(GameSecrets secret)
        {
            if (!isSaveSystemActive)
            {
                return;
            }

            // A secret that is None or already found causes no save, so each secret is written
            // only once.
            if (secret == GameSecrets.None 
                || GameProgressSave.savedData.WasSecretFound(secret))
            {
                return;
            }

            try
            {
                GameProgressSave.savedData.SetSecretFound(secret, true);
                Save();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Without force, only a later state triggers a save. With force, gameState can move back,
        /// because it is written as given, while maxGameState only rises and so keeps the latest
        /// state ever reached. Globals is told of the new state before it is written.
        /// </summary>
        public void TriggerSavePoint(GameStates newGameState, bool force = false)
        {
            if (!isSaveSystemActive)
            {
                return;
            }

            // Make sure gamestate is newer
            if (!force && newGameState <= GameProgressSave.savedData.gameState)
            {
                return;
            }

            if (Globals.instance != null)
            {
                Globals.instance.HandleTriggerSavePoint(newGameState);
            }

            try
            {
                GameProgressSave.savedData.gameState = newGameState;
                if (newGameState > GameProgressSave.savedData.maxGameState)
                {
                    GameProgressSave.savedData.maxGameState = newGameState;
                }

                Save();
            }
            catch (Exception)
            {
            }
        }

        private void Save()
        {
            if (_currentState == State.Saving || _currentState == State.Loading)
            {
                return;
            }

            // If the frame-time conductor has no room for a memory card operation this frame, the
            // save is marked pending for Update to retry.
            if (FrameTimeConductor.Initialized && !FrameTimeConductor.Instance.TryPerformOperationInFrame(FrameTimeConductor.Operation.MemoryCard, true))
            {
                _currentState = State.SavePending;
                return;
            }

            try
            {
                _currentState = State.Saving;
                GetPopupHandlerIfAvailable()?.Popup("SAVING");

                _saveHandler.TriggerSave(GameProgressSave, HandleGameSaved, false);
            }
            catch (Exception e)
            {
                _lastSaveError = e.Message;
                _currentState = State.SaveDone;
                throw;
            }
            finally
            {
                // Runs whether TriggerSave returns or throws, releasing the conductor's operation
                // once the save call returns.
                if (FrameTimeConductor.Initialized)
                {
                    FrameTimeConductor.Instance.SetOperationDone(FrameTimeConductor.Operation.MemoryCard);
                }
            }
        }

        /// <summary>
        /// Completion callback for progress saves. The error is kept and the state left at SaveDone
        /// for Update to report.
        /// </summary>
        private void HandleGameSaved(string error)
        {
            _lastSaveError = error;
            _currentState = State.SaveDone;
            _currentGameProgress = GameProgressSave.savedData;
        }

        private void HandleSettingsSaved(string error)
        {
            _currentGameSettings = GameSettingsSave.savedData;
        }

        [ContextMenu("Delete saves progress data")]
        public void DeleteProgressData()
        {
            // Deleting and then reloading writes a fresh default progress save, because the
            // missing file takes the auto-save path.
            _saveHandler.Delete(ProgressFileName);
            LoadGameProgress();
            _currentGameProgress = GameProgressSave.savedData;
        }

        [ContextMenu("Delete saves settings data")]
        public void DeleteSettingsData()
        {
            // Only the file is deleted; the in-memory settings keep their values until settings
            // are loaded again.
            _saveHandler.Delete(SettingsFileName);
            _currentGameSettings = GameSettingsSave.savedData;
        }

        /// <summary>
        /// With verification on, a save is valid only when its buildVersion equals the current
        /// build's version string. A save tagged with any other version is rejected and replaced by
        /// defaults.
        /// </summary>
        private bool CheckValidSave<T>(SaveData<T> save)
        {
            if (!verifyBuildId)
            {
                return true;
            }

            string buildId = buildInfoPrefab.version;
            return save.buildVersion == buildId;
        }

        /// <summary>
        /// Both gameState and maxGameState start at defaultSaveState, and the save is stamped with
        /// the current build so CheckValidSave accepts it.
        /// </summary>
        private SaveData<GameProgressData> GetDefaultProgressSave()
        {
            return new SaveData<GameProgressData>
            {
                fileName = ProgressFileName,
                buildVersion = buildInfoPrefab.version,
                savedData = new GameProgressData { gameState = defaultSaveState, maxGameState = defaultSaveState },
            };
        }

        private static DebugMenuSystem GetDebugMenuSystemIfAvailable()
        {
            DebugMenuSystem result = null;
            Globals globals = Globals.instance;
            if (globals != null)
            {
                CheatSystem cheatSystem = globals.cheatSystem;
                if (cheatSystem != null)
                {
                    result = cheatSystem.GetMenuSystem();
                }
            }
            return result;
        }

        private static PopupHandler GetPopupHandlerIfAvailable()
        {
            return null;
        }
    }
}
