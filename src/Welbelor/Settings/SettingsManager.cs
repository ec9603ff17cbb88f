/*
 * Applies stored settings at startup and offers setters and getters that update the live systems
 * together with the in-memory settings save. The setters mark a modified flag, and SaveIfModified
 * asks SaveSystem to persist only when that flag is set. Frame rate is kept in PlayerPrefs and the
 * game config, not in the settings save. Brightness, rumble, volume, key bindings and language
 * setters, plus GetLanguage, write straight into GameSettingsSave.savedData, which must be
 * non-null when they run.
 */
using System;
using Welbelor.Save;
using UnityEngine;

namespace Welbelor.Settings
{
    public class SettingsManager : MonoBehaviour
    {
        private const string FPSPrefsKey = "Welbelor.Cocoon.TargetFPS";
        private const string ResolutionSetPrefsKey = "Welbelor.Cocoon.ResolutionIsSet";
        
        ResolutionSettings _rezSettings = new ResolutionSettings();
        
        /// <summary>
        /// Set by each setter and cleared by SaveIfModified and at the end of Start.
        /// </summary>
        bool _modified;
        /// <summary>
        /// GetBrightness returns this cache, which only SetBrightness updates.
        /// </summary>
        float _brightnessTEMP;
        
        void Awake()
        {
            _rezSettings.Init();
            
            // Only on the first launch: later launches find the key and keep the player's chosen
            // resolution.
            if (!PlayerPrefs.HasKey(ResolutionSetPrefsKey))
            {
                _rezSettings.SetMaxResolution();
                PlayerPrefs.SetInt(ResolutionSetPrefsKey, 1);
            }

            SceneActivator.SleepUntilScenesLoaded(this);
        }
        
        void Start()
        {
            // Without a loaded settings save, Start applies nothing and the current values stay.
            var settings = SaveSystem.Instance.GameSettingsSave?.savedData;

            if (settings != null)
            {
                SetBrightness(settings.brightness);

                if (PlayerPrefs.HasKey(FPSPrefsKey))
                {
                    var prefValue = PlayerPrefs.GetInt(FPSPrefsKey, -1);
                    // The -1 fallback marks a missing key; a stored number that is no FrameRate
                    // member is ignored, so the config keeps its current value.
                    if (prefValue >= 0 && Enum.IsDefined(typeof(GameConfig.FrameRate), prefValue))
                    {
                        var frameCount = (GameConfig.FrameRate)prefValue;
                        // Both Default and an unsupported rate end up as VSync60FPS before being
                        // applied.
                        if (frameCount == GameConfig.FrameRate.Default)
                        {
                            frameCount = GameConfig.FrameRate.VSync60FPS;
                        }

                        if (!Globals.instance.IsFrameRateSupported(frameCount))
                        {
                            frameCount = GameConfig.FrameRate.VSync60FPS;
                        }
                        
                        // SetTargetFPS also writes the final value back to PlayerPrefs.
                        SetTargetFPS(frameCount);
                    }
                }

                SetRumble(settings.rumbleOn);
                SetVolume(settings.volume);

                // The setters above all set the flag, so it is reset here so that applying loaded
                // values does not count as a change.
                _modified = false;
            }
        }

        #region EXPORTED APIS

        public void SaveIfModified()
        {
            if (!_modified)
            {
                return;
            }

            // A resolution change is logged and its own flag cleared before the settings are
            // saved.
            if (_rezSettings.Modified)
            {
                CheatSystem.metricsRecorder?.LogCurrentResolution("Reso:");
                _rezSettings.Modified = false;
            }

            SaveSystem.Instance.SaveGameSettings();
            _modified = false;
        }

        public void SetFullScreen(bool full)
        {
            Screen.fullScreen = full;
        }

        public bool GetFullScreen()
        {
            return Screen.fullScreen;
        }

        public void SetBrightness(float value)
        {
            _brightnessTEMP = value;
            SaveSystem.Instance.GameSettingsSave.savedData.brightness = value;
            _modified = true;
        }
        
        public float GetBrightness()
        {
            return _brightnessTEMP;
        }

        public void SetResolution(int resolution)
        {
            // Negative indices are ignored outright.
            if (resolution < 0)
            {
                return;
            }

            _rezSettings.SetResolution(resolution);
            
            // |= keeps an earlier pending change and only adds one if ResolutionSettings reports
            // it changed.
            _modified |= _rezSettings.Modified;
        }

        internal ResolutionSettings GetResolutionSettings()
        {
            return _rezSettings;
        }

        public void SetTargetFPS(GameConfig.FrameRate targetFPS)
        {
            int value = (int)targetFPS;
            
            Globals.instance.config.SetValue(GameConfig.Options.FrameRate, value);
            // Stored both in the config and in PlayerPrefs, which is what Start reads on the next
            // launch.
            PlayerPrefs.SetInt(FPSPrefsKey, value);
            
            Globals.instance.config.SetDirty();
        }
        
        public GameConfig.FrameRate GetTargetFPS()
        {
            var value = (GameConfig.FrameRate)Globals.instance.config.GetValue(GameConfig.Options.FrameRate);

            // An unsupported stored rate reads as VSync60FPS without changing what is stored.
            if (!Globals.instance.IsFrameRateSupported(value))
            {
                return GameConfig.FrameRate.VSync60FPS;
            }
            
            return value;
        }

        public void SetRumble(bool on)
        {
            RumbleManager.instance.isRumbleEnabled = on;
            SaveSystem.Instance.GameSettingsSave.savedData.rumbleOn = on;
            _modified = true;
        }
        
        public bool GetRumble()
        {
            return RumbleManager.instance.isRumbleEnabled;
        }

        public void SaveKeyBindings(InControl.PlayerActionSet actionSet)
        {
            SaveSystem.Instance.GameSettingsSave.savedData.keyBindings = actionSet.Save();
            _modified = true;
        }

        public void LoadKeyBindings(InControl.PlayerActionSet actionSet)
        {
            // Missing or empty bindings leave the action set as it is.
            if (!string.IsNullOrEmpty(SaveSystem.Instance.GameSettingsSave?.savedData?.keyBindings))
            {
                actionSet.Load(SaveSystem.Instance.GameSettingsSave.savedData.keyBindings);
            }
        }

        public void SetVolume(float volume)
        {
            // The volume is saved even without AudioGlobals, and in that case GetVolume reports 1.
            if (AudioGlobals.instance != null)
            {
                AudioGlobals.instance.SetVolume(volume);
            }
            SaveSystem.Instance.GameSettingsSave.savedData.volume = volume;
            _modified = true;
        }
        
        public float GetVolume()
        {
            return AudioGlobals.instance != null ? AudioGlobals.instance.GetVolume() : 1f;
        }

        public void SetLanguage(string language)
        {
            SaveSystem.Instance.GameSettingsSave.savedData.language = language;
            _modified = true;
        }
        
        public string GetLanguage()
        {
            return SaveSystem.Instance.GameSettingsSave.savedData.language;
        }
        #endregion
    }
}
