/*
 * Holds scene-wide singletons in static fields, owns the game configuration and applies it to the
 * engine, lighting, audio and input. Awake publishes the instance and restores or creates the
 * config. Update applies the config through SetConfig whenever it is dirty, then marks it clean.
 * OnDestroy clears most statics so a reloaded scene starts without stale references. The
 * frame-rate helpers turn a FrameRate option into a target rate and a vsync count, based on the
 * display refresh rate.
 */
using System;
using BitCode;
using Welbelor;
using Welbelor.Platform;
using Welbelor.Settings;
using Gameplay.OrbAndAbilities;
using Welbelor.UI;
using Welbelor.Achievements;
using JetBrains.Annotations;
using UnityEngine;

public class Globals : MonoBehaviour 
{
    public enum WarpDirection { None, In, Out }

    #region Inspector

    public GameObject hologramPrefab;

    public Universe dummyUniverse;

    public GameObject endOfDemoCanvas;

    #endregion

    #region DataMembers

    /// <summary>
    /// Static, so it outlives a scene reload; OnDestroy does not clear it, which lets
    /// InitGameConfig hand the same settings to the next Globals instance.
    /// </summary>
    private static GameConfig _lastSavedConfig;

    #endregion

    #region Properties

    public GameConfig config { get; private set; }

    /// <summary>
    /// Only an option value of exactly 1 counts as on; any other stored value reads as false.
    /// </summary>
    public bool isPlayerInvincible
    {
        get { return config.GetValue(GameConfig.Options.PlayerInvincible) == 1; }
    }

    #endregion

    #region Statics
    /// <summary>
    /// Apart from instance, these are assigned outside this class; Update dereferences warpManager
    /// and player every frame, so both must be set before the first Update.
    /// </summary>
    public static Player player;
    public static PlayerRunSpeedModifier playerRunSpeedModifier;
    public static CameraScript cameraScript;
    public static Universe hubUniverse;
    public static OrbRevealAbility orbRevealAbility;
    public static OrbHologramAbility orbHologramAbility;
    public static OrbCloakAbility orbRhythmAbility;
    public static WarpManager warpManager;
    public static CloakManager cloakManager;
    public static Globals instance;
    public static BulletFxManager bulletFxManager;
    public static BulletAbility bulletAbility;
    public static PortalFootprintSystem footPrintSystem;
    public static KeyTargetManager keyTargetManager;
    public static CullingManager cullingManager;
    /// <summary>
    /// Not nulled in OnDestroy: OnDestroy still calls HandlePreGameReload on it after clearing the
    /// others.
    /// </summary>
    public static UIManager uiManager;
    public static AmberAnimationDatabase amberAnimationDatabase;
    public static PulsePlantAnimationDatabase pulsePlantAnimationDatabase;
    public static WaterRipplesFx waterRipplesFx;
    /// <summary>
    /// Reset to false in every Awake.
    /// </summary>
    public static bool abilityUnlockActive;

    #endregion

    /// <summary>
    /// instance is set first and the config is created before anything later can read
    /// Globals.instance.config.
    /// </summary>
    public void Awake() {
        instance = this;
        Debug.Log(buildInfo.version);
        InitGameConfig();
        D.OutputLogStatus();
        abilityUnlockActive = false;
    }

    /// <summary>
    /// Subscribing here rather than in Awake needs warpManager to be assigned by then, or this
    /// throws a NullReferenceException.
    /// </summary>
    private void Start() {
        warpManager.warpStarted += HandleWarp;
    }

    /// <summary>
    /// The statics are nulled before the cleanup calls, so nothing reached from those calls can
    /// read the cleared references.
    /// </summary>
    void OnDestroy() {

        player = null;
        playerRunSpeedModifier = null;
        cameraScript = null;
        hubUniverse = null;
        orbRevealAbility = null;
        orbHologramAbility = null;
        orbRhythmAbility = null;
        warpManager = null;
        cloakManager = null;
        instance = null;
        bulletFxManager = null;
        bulletAbility = null;
        footPrintSystem = null;
        keyTargetManager = null;
        cullingManager = null;
        amberAnimationDatabase = null;
        pulsePlantAnimationDatabase = null;
        waterRipplesFx = null;
        
        GuidManager.Cleanup();
        uiManager.HandlePreGameReload();

        CameraCache.Instance.Cleanup();
    }

    public Light sunLight;
    public Light lightRim;
    public Light lightWarm;

    public Font debugFontMono;
	
	public BuildInfo buildInfo;

    public	SceneActivator          sceneActivator;
    public  DynamicLoadingSystem    dynamicLoadingSystem;

    public FrameTimeConductor frameTimeConductor;
    public CheatSystem cheatSystem;
    public SettingsManager settingsManager;
    public AchievementsManager achievementsManager;
    /// <summary>
    /// Guards DoWarmup so it runs once per Globals instance.
    /// </summary>
    private bool warmUpPerformed;
    /// <summary>
    /// When positive, replaces the detected refresh rate in IsFrameRateSupported and
    /// GetActualFrameRate; UpdateFramerate ignores it.
    /// </summary>
    public int debugMonitorRefreshRate;



	void Update()
	{
        // The first frame that passes is the one where Time.frameCount is 3; after that the flag
        // keeps the warm-up from repeating.
        if (Time.frameCount > 2 && !warmUpPerformed)
        {
            DoWarmup();
            warmUpPerformed = true;
        }

        UniverseDebug.Set("Globals:Warp frac", warpManager.GetWarpFrac());
        UniverseDebug.Set("Globals:Time.time", Time.time);
		UniverseDebug.Set("Globals:inputFrozen", PlayerInput.inputFrozen);
		UniverseDebug.Set("Globals:Player pos", player.transform.position);

        // A reused config is marked dirty in InitGameConfig, so its settings are reapplied on the
        // first Update after a reload.
        if (config.isDirty)
        {
            SetConfig(config);
            config.SetClean();
        }
	}

    public void SetSunLightsToMatchUniverse(Universe u)
    {
       sunLight.color = u.sunLight.color;
       sunLight.intensity = u.sunLight.intensity;
       sunLight.shadowStrength = u.sunLight.shadowStrength;
       sunLight.transform.localRotation = u.sunLight.transform.localRotation;

       lightRim.color = u.lightRim.color;
       lightRim.intensity = u.lightRim.intensity;
       lightRim.transform.localRotation = u.lightRim.transform.localRotation;

       lightWarm.color = u.lightWarm.color;
       lightWarm.intensity = u.lightWarm.intensity;
       lightWarm.transform.localRotation = u.lightWarm.transform.localRotation;
    }

    /// <summary>
    /// frac 0 gives fromU's lights and 1 gives toU's; Unity's Lerp functions clamp frac to 0..1, so
    /// values outside that range hold at the ends.
    /// </summary>
    public void BlendSunLights(Universe fromU, Universe toU, float frac)
    {
        sunLight.color = Color.Lerp(fromU.sunLight.color, toU.sunLight.color, frac);
        sunLight.intensity = Mathf.Lerp(fromU.sunLight.intensity, toU.sunLight.intensity, frac);
        sunLight.shadowStrength = Mathf.Lerp(fromU.sunLight.shadowStrength, toU.sunLight.shadowStrength, frac);
        sunLight.transform.localRotation = Quaternion.Lerp(fromU.sunLight.transform.localRotation, toU.sunLight.transform.localRotation, frac);

        lightRim.color = Color.Lerp(fromU.lightRim.color, toU.lightRim.color, frac);
        lightRim.intensity = Mathf.Lerp(fromU.lightRim.intensity, toU.lightRim.intensity, frac);
        lightRim.transform.localRotation = Quaternion.Lerp(fromU.lightRim.transform.localRotation, toU.lightRim.transform.localRotation, frac);

        lightWarm.color = Color.Lerp(fromU.lightWarm.color, toU.lightWarm.color, frac);
        lightWarm.intensity = Mathf.Lerp(fromU.lightWarm.intensity, toU.lightWarm.intensity, frac);
        lightWarm.transform.localRotation = Quaternion.Lerp(fromU.lightWarm.transform.localRotation, toU.lightWarm.transform.localRotation, frac);
    }

    /// <summary>
    /// Freezing only blocks player input; time and simulation keep running.
    /// </summary>
    public static void SetGameFreeze(bool freeze)
    {
        PlayerInput.inputFrozen = freeze;
    }

    private void DoWarmup() {
        // Pushes pending Transform changes into the physics scene so colliders match object
        // positions.
        Physics.SyncTransforms();
    }

    public string GetInfoString() {
        string outputStr = String.Empty;

        // A line of 100 '=' characters that frames the report at the top and at the bottom.
        string details = new string('=', 100);

        outputStr += "\n\n\n\n";
        outputStr += "Globals.Awake\n";
        outputStr += details;
        outputStr += "\n\n";
        outputStr += buildInfo.GetBuildInfoString();

        outputStr += "\n Dynamic Loading : " + (dynamicLoadingSystem.enabled ? "Enabled" : "Disabled");
        outputStr += "\n Static Shadows  : " + ( IndirectManager.staticShadowsEnabled ? "Enabled" : "Disabled" );

        outputStr += "\n";
        outputStr += BuildInfo.GetSystemInfoString();

        outputStr += "\n\n";
        outputStr += sceneActivator.GetScenesInfoString();

        outputStr += "\n\n" + details+ "\n\n\n\n";
        return outputStr;
    }
    
    public string GetInfoStringShort() {
        string outputStr = String.Empty;
        
        outputStr += buildInfo.GetBuildInfoString();

        outputStr += "\n Dynamic Loading : " + (dynamicLoadingSystem.enabled ? "Enabled" : "Disabled");
        outputStr += "\n Static Shadows  : " + ( IndirectManager.staticShadowsEnabled ? "Enabled" : "Disabled" );

        outputStr += "\n";
        outputStr += BuildInfo.GetSystemInfoString();

        return outputStr;
    }

    /// <summary>
    /// The parameter shadows the config property; Update passes that same object.
    /// </summary>
    void SetConfig(GameConfig config) {

        bool enableWatermark = config.GetValue(GameConfig.Options.Watermark) == 1;

        // Used below as a power of two, not directly as seconds.
        int metricsMonitorSizeSecs = config.GetValue(GameConfig.Options.MetricsWindowSize);
        Cursor.visible = config.GetValue(GameConfig.Options.MouseCursor) == 1;

        Resolution currentReso = Screen.currentResolution;
        UpdateFramerate(config, currentReso);

        if (enableWatermark) {
            string watermark = DebugViewStatusLine.GetBuildInfoText();
            watermark += "                        Copyright 2022 Northwind Games. Do not share.";
            cheatSystem.SetWatermark(watermark);
        } else {
            cheatSystem.DisableWatermark();
        }

        ///////////////AUDIO                   ////////
        
        AudioGlobals audioGlobals;
        // The mute state is written only when it differs from the current one, so unchanged
        // settings cause no redundant call.
        if (AudioSystem.instance != null)
        {
            bool curMute = AudioSystem.instance.IsMuted();
            bool mute = config.GetValue(GameConfig.Options.AudioEnabled) == 0;

            if (curMute != mute)
            {
                AudioSystem.instance.SetMute(mute);
            }
        }

        audioGlobals = AudioGlobals.instance;
        if (audioGlobals != null)
        {
            int audioFlag = config.GetValue(GameConfig.Options.AudioMusicEnabled);
            audioGlobals.MuteMusic(audioFlag == 0);

            audioFlag = config.GetValue(GameConfig.Options.AudioMusicSolo);
            audioGlobals.SoloMusic(audioFlag == 1);

            audioFlag = config.GetValue(GameConfig.Options.AudioPluginTest);
            audioGlobals.SetPluginTestEnabled(audioFlag == 1);

            int bufferCount = config.GetValue(GameConfig.Options.AudioBufferCount);
            // The stored option is a menu index, which GameConfig maps to an actual buffer size.
            uint bufferSize = config.GetBufferSizeFromMenuOptionIdx(config.GetValue(GameConfig.Options.AudioBufferSize));
            // A true result means the audio engine restarted with the new buffers, and
            // AudioGlobals is told so it can react.
            if (audioGlobals.system.SetBufferSize(bufferSize, bufferCount))
            {
                audioGlobals.HandleEngineRestarted();
            }
        }

        // Window length is 2^option seconds at 60 frames each, e.g. an option of 3 gives 8 * 60 =
        // 480 frames and 0 gives 60.
        int windowSizeInFrames = (1 << metricsMonitorSizeSecs) * 60;
        CheatSystem.metricsRecorder.SetWindowSize(windowSizeInFrames);

        Welbelor.Platform.PlatformManager.Instance.LoadOrInitialiseLanguage();
        PlayerInput.SetInputConfig((GameConfig.InputType)config.GetValue(GameConfig.Options.InputType));
    }

    private void InitGameConfig()
    {
        // Reusing the saved config keeps settings across reloads; SetDirty forces Update to
        // reapply them to the new scene.
        if (_lastSavedConfig != null)
        {
            config = _lastSavedConfig;
            config.SetDirty();
        }
        else
        {
            config = new GameConfig();
            _lastSavedConfig = config;
        }
    }

    /// <summary>
    /// Traces for a reported rate: NoSync60FPS is offered only when the refresh rate is not a
    /// multiple of 60 (144 Hz gives 24, so true; 120 Hz gives 0, so false). 120 FPS needs more than
    /// 60 Hz, 30 FPS is refused above 150 Hz, and 60 FPS is refused at 30 Hz or less. Default
    /// always returns false.
    /// </summary>
    public bool IsFrameRateSupported(GameConfig.FrameRate frameRate)
    {
        if (frameRate == GameConfig.FrameRate.Default)
            return false;
        int targetFrameRate = GetTargetFrameRate(frameRate);
        float refreshRate = GetDisplayRefreshRate(Screen.currentResolution, targetFrameRate);
        if (debugMonitorRefreshRate > 0)
            refreshRate = debugMonitorRefreshRate;
        if (frameRate == GameConfig.FrameRate.NoSync60FPS)
            return (refreshRate % 60) != 0;
        if (targetFrameRate > 60 && refreshRate <= 60)
            return false;
        if (targetFrameRate <= 30 && refreshRate > 150)
            return false;
        if (targetFrameRate == 60 && refreshRate <= 30)
            return false;
        return true;
    }

    /// <summary>
    /// NoSync60FPS returns 60 without consulting the display. Otherwise the refresh rate is divided
    /// by the vsync count, capped at 4, e.g. a count of 2 at 120 Hz gives 60.
    /// </summary>
    public int GetActualFrameRate(GameConfig.FrameRate frameRate)
    {
        int targetFrameRate = GetTargetFrameRate(frameRate);
        if (frameRate == GameConfig.FrameRate.NoSync60FPS)
        {
            return targetFrameRate;
        }

        float refreshRate = GetDisplayRefreshRate(Screen.currentResolution, targetFrameRate);
        if (debugMonitorRefreshRate > 0)
            refreshRate = debugMonitorRefreshRate;
        int vsyncCount = MathUtils.GetVsyncCount(refreshRate, targetFrameRate);
        if (vsyncCount > 4)
        {
            vsyncCount = 4;
        }

        return Mathf.RoundToInt(refreshRate / vsyncCount);
    }

    /// <summary>
    /// Unlike GetActualFrameRate, this uses the passed resolution's rate directly, without the
    /// debugMonitorRefreshRate override. An option value of 2 sets vSyncCount to 0, leaving pacing
    /// to Application.targetFrameRate.
    /// </summary>
    private void UpdateFramerate(GameConfig config, Resolution reso) {
        int framerateOption = config.GetValue(GameConfig.Options.FrameRate);
        int targetFrameRate = GetTargetFrameRate((GameConfig.FrameRate)framerateOption);
        int vsyncCount = MathUtils.GetVsyncCount(GetDisplayRefreshRate(reso, targetFrameRate), targetFrameRate);
        if (vsyncCount > 4)
            vsyncCount = 4;
        // Default maps to -1, which lets Unity use its platform default frame rate.
        Application.targetFrameRate = targetFrameRate;
        if (framerateOption == 2) {
            QualitySettings.vSyncCount = 0;
        } else {
            QualitySettings.vSyncCount = vsyncCount;
        }
    }

    /// <summary>
    /// Used when the current resolution reports 0 Hz. It takes the first listed resolution whose
    /// rate equals the target, otherwise the highest rate seen. With rates 50, 60 and 144 and a
    /// target of 60, the result is 60. A target of -1 falls back to the highest rate, and an empty
    /// list yields 0.
    /// </summary>
    private static float GetDisplayRefreshRate(Resolution reso, int targetFrameRate)
    {
        float refreshRate = reso.refreshRate;
        if (Mathf.Approximately(refreshRate, 0f))
        {
            float highestAvailable = 0;
            bool foundExplicit = false;
            foreach (Resolution availableReso in Screen.resolutions)
            {
                highestAvailable = Mathf.Max(highestAvailable, availableReso.refreshRate);
                if (availableReso.refreshRate == targetFrameRate)
                {
                    refreshRate = availableReso.refreshRate;
                    foundExplicit = true;
                    break;
                }
            }

            if (!foundExplicit)
            {
                refreshRate = highestAvailable;
            }
        }

        return refreshRate;
    }

    /// <summary>
    /// Static shortcut that reads the live config; it needs Globals.instance to be set.
    /// </summary>
    public static int GetTargetFrameRate()
    {
        return GetTargetFrameRate((GameConfig.FrameRate) instance.config.GetValue(GameConfig.Options.FrameRate));
    }

    private static int GetTargetFrameRate(GameConfig.FrameRate frameRate) {
        switch (frameRate) {
            case GameConfig.FrameRate.VSync120FPS:
                return 120;
            case GameConfig.FrameRate.VSync60FPS:
            case GameConfig.FrameRate.NoSync60FPS:
                return 60;
            case GameConfig.FrameRate.VSync30FPS:
                return 30;
        }

        // Default and any unlisted value end up here.
        return -1;
    }

    internal void HandleTriggerSavePoint(LoadGameStateSystem.GameStates gameState)
    {
        CheatSystem.metricsRecorder?.HandleTriggerSavePoint(gameState);
        AudioGlobals.instance?.HandleSavePointTriggered(gameState);
        // A failure while refreshing preloaded save-point images is swallowed, so it cannot break
        // save-point handling.
        if (uiManager != null && uiManager.AssetPreloader != null)
        {
            try
            {
                uiManager.AssetPreloader.RefreshPreloadedSavePointImages();
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }

    void HandleWarp(
        Universe       current,
        Universe       target
        )
    {
        CheatSystem.metricsRecorder?.HandleWarp(current, target);
        
    }

    internal void HandleReloadStart(LoadGameStateSystem.GameStates state)
    {
        CheatSystem.metricsRecorder?.HandleReloadStart(state);
    }
}
