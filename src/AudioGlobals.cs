using System;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The audio hub of the scene. Every enabled AudioSourceController registers here, and LateUpdate
/// takes each one through its setup (event lookup, sample loading, instance creation) to Ready,
/// then updates it every frame, stopping it while it is distance-culled and restoring it when it
/// comes back. It also keeps the universe controllers, the master volume and music switches,
/// music ducking, and the warp and universe-bridge state the universe controllers mix by.
/// instance is set in Awake.
/// </summary>
public class AudioGlobals : MonoBehaviour
{
    private const string masterBusPath = "bus:/";

    /// <summary>
    /// Debug text about the registered sources and music boxes, for the audio debug pages.
    /// </summary>
    public class DebugInfo
    {
        private readonly AudioGlobals globals;

        public DebugInfo(AudioGlobals globals)
        {
            this.globals = globals;
        }

        /// <summary>
        /// Detailed text of every source registered for debugging outside a universe.
        /// </summary>
        public void DebugASCInfo(MutableString mstr)
        {
            mstr.Add("Debug sources: ");
            mstr.AddInt(globals.debugSources.Count);
            for (int i = 0; i < globals.debugSources.Count; i++)
            {
                AudioSourceController asc = globals.debugSources[i];
                if (asc == null)
                {
                    continue;
                }
                mstr.Add("\n");
                // The detailed text measures distances from the player.
                if (Globals.player != null)
                {
                    asc.ToDebugStringDetailed(mstr);
                }
                else
                {
                    mstr.Add(asc.ToDebugString());
                }
            }
        }

        public void DebugMusicBoxes(MutableString mstr)
        {
            mstr.Add("\nmusic A: ");
            mstr.AddFloat(globals.musicParamA != null ? globals.musicParamA.Get() : 0f, 1, 3);
            mstr.Add("  music B: ");
            mstr.AddFloat(globals.musicParamB != null ? globals.musicParamB.Get() : 0f, 1, 3);
            AudioMusicBox[] boxes = Object.FindObjectsOfType<AudioMusicBox>();
            for (int i = 0; i < boxes.Length; i++)
            {
                mstr.Add("\n");
                mstr.Add(boxes[i].isActive ? "* " : "  ");
                mstr.AddStringFixed(boxes[i].name, 30);
            }
        }
    }

    public static AudioGlobals instance;

    private static readonly List<AudioSourceController> sources = new List<AudioSourceController>();

    [Header("Components")]
    public AudioSystem system;
    public AudioUI audioUI;
    public AudioDude playerAudio;
    public AudioGlobalCloak globalCloak;
    public AudioMusicMomentsEnvelopes musicMoments;
    public AudioUniverseBridgeTransitions bridgeTransitions;
    public AudioWindSystem transversiumWindSystem;
    public AudioWindSystem teleportWindSystem;
    public AudioSourceController snapshotPause;

    [Header("Global Parameters")]
    [ParamRef]
    public string musicParamAName = "mus-param-a";
    [ParamRef]
    public string musicParamBName = "mus-param-b";
    [ParamRef]
    public string bridgeProgressParamName = "bridge-progress";
    [ParamRef]
    public string pluginTestParamName = "plugin-test";

    [Header("Buses")]
    public string musicBusPath = "bus:/music";
    /// <summary>
    /// Muted while the music is soloed.
    /// </summary>
    public string gameBusPath = "bus:/game";

    [Range(0f, 1f)]
    public float volume = 1f;

    [NonSerialized] public AudioParameterGlobal musicParamA;
    [NonSerialized] public AudioParameterGlobal musicParamB;
    [NonSerialized] public AudioParameterGlobal paramBridgeProgress;
    [NonSerialized] public AudioMusicEndOfChapterMachine musicEndOfChapterMachine;
    /// <summary>
    /// The bridge the player is on, null when on none.
    /// </summary>
    [NonSerialized] public AudioUniverseBridge universeBridge;
    [NonSerialized] public DebugInfo dbg;

    private readonly List<AudioUniverseController> universeControllers = new List<AudioUniverseController>();
    private readonly List<AudioSourceController> debugSources = new List<AudioSourceController>();
    private AudioParameterGlobal paramPluginTest;
    private AudioGlobalEvents globalEvents;
    private bool musicMuted;
    private bool musicSoloed;
    private bool pluginTestEnabled;
    private LoadGameStateSystem.GameStates lastSavePointState;
    private bool hasSavePointState;

    public static void RegisterAudioSource(AudioSourceController asc)
    {
        if (asc != null && !sources.Contains(asc))
        {
            sources.Add(asc);
        }
    }

    /// <summary>
    /// The source stops (leaving Ready) and is no longer updated until it registers again.
    /// </summary>
    public static void UnRegisterAudioSource(AudioSourceController asc)
    {
        if (sources.Remove(asc))
        {
            Suspend(asc);
        }
    }

    private void Awake()
    {
        instance = this;
        if (system == null)
        {
            system = GetComponent<AudioSystem>();
        }
        if (musicMoments == null)
        {
            musicMoments = GetComponentInChildren<AudioMusicMomentsEnvelopes>();
        }
        if (bridgeTransitions == null)
        {
            bridgeTransitions = GetComponentInChildren<AudioUniverseBridgeTransitions>();
        }
        if (globalCloak == null)
        {
            globalCloak = GetComponent<AudioGlobalCloak>();
        }
        globalEvents = GetComponent<AudioGlobalEvents>();
        dbg = new DebugInfo(this);

        if (system != null)
        {
            musicParamA = system.GetGlobalParameter(musicParamAName);
            musicParamB = system.GetGlobalParameter(musicParamBName);
            paramBridgeProgress = system.GetGlobalParameter(bridgeProgressParamName);
            paramPluginTest = system.GetGlobalParameter(pluginTestParamName);
        }
    }

    private void Start()
    {
        SetVolume(volume);
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Runs after every Update, so play and stop requests made this frame are acted on this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (system == null)
        {
            return;
        }
        bool hasPlayer = Globals.player != null;
        Vector3 playerPos = hasPlayer ? Globals.player.transform.position : Vector3.zero;

        AudioSourceController[] current = sources.ToArray();
        for (int i = 0; i < current.Length; i++)
        {
            AudioSourceController asc = current[i];
            if (asc == null)
            {
                // Destroyed without being disabled first.
                sources.Remove(asc);
                continue;
            }
            UpdateSource(asc, hasPlayer, playerPos);
        }
    }

    private void UpdateSource(AudioSourceController asc, bool hasPlayer, Vector3 playerPos)
    {
        // Each step that succeeds goes straight on to the next, so a new source can become Ready
        // and play in its first frame.
        for (int step = 0; step < 8; step++)
        {
            switch (asc.state)
            {
                case AudioSourceController.State.Uninitialized:
                    asc.state = asc.Init() ? AudioSourceController.State.EventFound : AudioSourceController.State.InitFailed;
                    break;

                case AudioSourceController.State.EventFound:
                    asc.state = Audio.CheckError(asc.evtDesc.loadSampleData(), asc) ? AudioSourceController.State.LoadingSamples : AudioSourceController.State.SampleLoadError;
                    break;

                case AudioSourceController.State.LoadingSamples:
                    LOADING_STATE loading = asc.UpdateSampleLoadingState();
                    if (loading == LOADING_STATE.LOADED)
                    {
                        asc.state = AudioSourceController.State.SamplesLoaded;
                    }
                    else if (loading == LOADING_STATE.ERROR)
                    {
                        asc.state = AudioSourceController.State.SampleLoadError;
                    }
                    else
                    {
                        return;
                    }
                    break;

                case AudioSourceController.State.SamplesLoaded:
                    asc.CreateInstances();
                    asc.state = AudioSourceController.State.InstancesCreated;
                    break;

                case AudioSourceController.State.InstancesCreated:
                    // Ready first: InitInstances may schedule the start-up play.
                    asc.state = AudioSourceController.State.Ready;
                    asc.InitInstances();
                    break;

                case AudioSourceController.State.Ready:
                    if (IsCulled(asc, hasPlayer, playerPos))
                    {
                        Suspend(asc);
                        return;
                    }
                    asc.UpdateSource();
                    return;

                case AudioSourceController.State.DisabledWhilePlaying:
                case AudioSourceController.State.DisabledWhileStopped:
                    if (IsCulled(asc, hasPlayer, playerPos))
                    {
                        return;
                    }
                    bool resume = asc.state == AudioSourceController.State.DisabledWhilePlaying && !asc.isOneShot;
                    asc.state = AudioSourceController.State.Ready;
                    // A looping sound stopped by culling or disabling starts again.
                    if (resume)
                    {
                        asc.SchedulePlay();
                    }
                    break;

                default:
                    // Failed, unloading or unloaded: nothing more to do.
                    return;
            }
        }
    }

    /// <summary>
    /// Takes a Ready source out of Ready, stopping it: DisabledWhilePlaying when it was playing,
    /// else DisabledWhileStopped.
    /// </summary>
    private static void Suspend(AudioSourceController asc)
    {
        asc.StopIfPlaying();
    }

    private static bool IsCulled(AudioSourceController asc, bool hasPlayer, Vector3 playerPos)
    {
        return hasPlayer && !asc.ignoreCulling && asc.distanceCulling && asc.IsCulledOut(playerPos);
    }

    #region Universe controllers

    public void Register(AudioUniverseController auc)
    {
        universeControllers.RemoveAll(c => c == null);
        if (auc != null && !universeControllers.Contains(auc))
        {
            universeControllers.Add(auc);
        }
    }

    public List<AudioUniverseController> GetAudioUniverseControllers()
    {
        return universeControllers;
    }

    public AudioUniverseController GetAudioUniverseController(Universe universe)
    {
        if (universe == null)
        {
            return null;
        }
        for (int i = 0; i < universeControllers.Count; i++)
        {
            AudioUniverseController auc = universeControllers[i];
            if (auc != null && auc.GetUniverse() == universe)
            {
                return auc;
            }
        }
        return null;
    }

    /// <summary>
    /// The controller above go, else the one of the universe go belongs to.
    /// </summary>
    public AudioUniverseController GetAudioUniverseController(GameObject go)
    {
        if (go == null)
        {
            return null;
        }
        AudioUniverseController auc = go.GetComponentInParent<AudioUniverseController>();
        if (auc != null)
        {
            return auc;
        }
        return GetAudioUniverseController(Universe.GetUniverseInParent(go));
    }

    /// <summary>
    /// The controller of the universe the player is in.
    /// </summary>
    public AudioUniverseController GetCurrentAudioUniverseController()
    {
        if (Globals.warpManager == null)
        {
            return null;
        }
        return GetAudioUniverseController(Globals.warpManager.GetCurrentUniverse());
    }

    #endregion

    #region Warp and bridges

    public bool IsWarping()
    {
        return Globals.warpManager != null && Globals.warpManager.IsWarpActive();
    }

    public Universe GetWarpTargetUniverse()
    {
        return IsWarping() ? Globals.warpManager.GetWarpTargetUniverse() : null;
    }

    public float GetWarpProgress01()
    {
        return IsWarping() ? Mathf.Clamp01(Globals.warpManager.GetWarpFrac()) : 0f;
    }

    /// <summary>
    /// In when warping into an orb's universe, Out when warping out to the parent universe.
    /// </summary>
    public Globals.WarpDirection GetWarpDirection()
    {
        if (Globals.warpManager == null)
        {
            return Globals.WarpDirection.None;
        }
        if (Globals.warpManager.IsWarpINActive())
        {
            return Globals.WarpDirection.In;
        }
        if (Globals.warpManager.IsWarpOUTActive())
        {
            return Globals.WarpDirection.Out;
        }
        return Globals.WarpDirection.None;
    }

    public void UniverseBridgeEnter(AudioUniverseBridge bridge)
    {
        universeBridge = bridge;
    }

    /// <summary>
    /// Only the bridge the player is on can leave it; a late leave from another bridge is ignored.
    /// </summary>
    public void UniverseBridgeLeave(AudioUniverseBridge bridge)
    {
        if (universeBridge == bridge)
        {
            universeBridge = null;
        }
    }

    public bool IsOnUniverseBridge()
    {
        return universeBridge != null;
    }

    public AudioUniverseBridgeTransitions.TransitionSettings GetTransitionSettingsFromEnum(AudioUniverseBridgeTransitions.UniverseBridgeTransition transition)
    {
        if (bridgeTransitions == null || bridgeTransitions.settings == null)
        {
            return null;
        }
        for (int i = 0; i < bridgeTransitions.settings.Length; i++)
        {
            if (bridgeTransitions.settings[i] != null && bridgeTransitions.settings[i].transition == transition)
            {
                return bridgeTransitions.settings[i];
            }
        }
        return null;
    }

    public AudioWindSystem GetTransversiumWindSystem()
    {
        return transversiumWindSystem;
    }

    public AudioWindSystem GetTeleportWindSystem()
    {
        return teleportWindSystem;
    }

    #endregion

    #region Music, volume, events

    public void StartMusicDuckingPuzzleSolved()
    {
        if (musicMoments != null)
        {
            musicMoments.StartPuzzleSolvedDuckingEnvelope();
        }
    }

    public void StartMusicDuckingKeyHive()
    {
        if (musicMoments != null)
        {
            musicMoments.StartKeyhiveDuckingEnvelope();
        }
    }

    /// <summary>
    /// The moon ancestor moment ducks the music like a solved key hive.
    /// </summary>
    public void StartMusicDuckingMoonAncestor()
    {
        if (musicMoments != null)
        {
            musicMoments.StartKeyhiveDuckingEnvelope();
        }
    }

    public void MuteMusic(bool mute)
    {
        if (mute != musicMuted && SetBusMute(musicBusPath, mute))
        {
            musicMuted = mute;
        }
    }

    /// <summary>
    /// Soloing the music mutes the game bus.
    /// </summary>
    public void SoloMusic(bool solo)
    {
        if (solo != musicSoloed && SetBusMute(gameBusPath, solo))
        {
            musicSoloed = solo;
        }
    }

    public void SetPluginTestEnabled(bool enabled)
    {
        pluginTestEnabled = enabled;
        if (paramPluginTest != null)
        {
            paramPluginTest.Set(enabled ? 1f : 0f);
        }
    }

    /// <summary>
    /// Master volume, 0 to 1.
    /// </summary>
    public void SetVolume(float newVolume)
    {
        volume = Mathf.Clamp01(newVolume);
        if (system == null)
        {
            return;
        }
        Bus master;
        if (Audio.CheckError(system.studioSystem.getBus(masterBusPath, out master), this))
        {
            Audio.CheckError(master.setVolume(volume), this);
        }
    }

    public float GetVolume()
    {
        return volume;
    }

    public AudioGlobalEvents GetGlobalEvents()
    {
        if (globalEvents == null)
        {
            globalEvents = GetComponent<AudioGlobalEvents>();
        }
        return globalEvents;
    }

    /// <summary>
    /// The material list of the player's footsteps; empty without player audio.
    /// </summary>
    public AudioMaterialSelector.MaterialParameter[] GetMaterialParameters()
    {
        if (playerAudio == null || playerAudio.materialSelector == null)
        {
            return new AudioMaterialSelector.MaterialParameter[0];
        }
        return playerAudio.materialSelector.GetMaterialParams() ?? new AudioMaterialSelector.MaterialParameter[0];
    }

    #endregion

    #region Game flow

    public void HandleSavePointTriggered(LoadGameStateSystem.GameStates gameState)
    {
        lastSavePointState = gameState;
        hasSavePointState = true;
    }

    /// <summary>
    /// Before a state is loaded, every source fades out and the bridge state is dropped.
    /// </summary>
    public void PrepareForLoadState()
    {
        StopAllSources();
        LeaveBridge();
    }

    /// <summary>
    /// On a reload the world's controllers and debug sources go with the old scene; they register
    /// again as the new one wakes up.
    /// </summary>
    public void HandleReloadGameStarted(LoadGameStateSystem.GameStates state)
    {
        StopAllSources();
        LeaveBridge();
        universeControllers.Clear();
        debugSources.Clear();
        musicEndOfChapterMachine = null;
    }

    /// <summary>
    /// After the mixer restarted (new DSP buffers) every event instance is gone, so each source is
    /// set up again from its event, and the global parameters are written again.
    /// </summary>
    public void HandleEngineRestarted()
    {
        for (int i = 0; i < sources.Count; i++)
        {
            AudioSourceController asc = sources[i];
            if (asc == null)
            {
                continue;
            }
            asc.Stop();
            asc.state = AudioSourceController.State.Uninitialized;
        }
        SetVolume(volume);
        if (musicMuted)
        {
            SetBusMute(musicBusPath, true);
        }
        if (musicSoloed)
        {
            SetBusMute(gameBusPath, true);
        }
        if (system != null && system.IsMuted())
        {
            system.SetMute(true);
        }
    }

    #endregion

    #region Debug

    public void RegisterDebugAudioSource(AudioSourceController asc)
    {
        if (asc != null && !debugSources.Contains(asc))
        {
            debugSources.Add(asc);
        }
    }

    /// <summary>
    /// Orders the registered sources by event name for the source list page.
    /// </summary>
    public void SortASCs()
    {
        sources.RemoveAll(s => s == null);
        sources.Sort((a, b) => string.CompareOrdinal(a.GetShortEventName(), b.GetShortEventName()));
    }

    public void DebugStatusLine(MutableString mstr)
    {
        int playing = 0;
        for (int i = 0; i < sources.Count; i++)
        {
            if (sources[i] != null && sources[i].isPlaying())
            {
                playing++;
            }
        }
        mstr.Add("Audio ");
        mstr.AddInt(playing);
        mstr.AddChar('/');
        mstr.AddInt(sources.Count);
        mstr.Add(" vol ");
        mstr.AddFloat(volume, 1, 1);
        if (system != null && system.IsMuted())
        {
            mstr.Add(" MUTED");
        }
    }

    /// <summary>
    /// One line per registered source: a state mark ('>' playing, ' ' ready, '-' stopped while
    /// disabled or culled, '.' loading, '!' failed) and the event name, width - 1 characters.
    /// </summary>
    public void DebugAllASCs(MutableString mstr, int width)
    {
        for (int i = 0; i < sources.Count; i++)
        {
            AudioSourceController asc = sources[i];
            if (asc == null)
            {
                continue;
            }
            if (i > 0)
            {
                mstr.AddChar('\n');
            }
            mstr.AddChar(GetStateMark(asc));
            mstr.AddStringFixed(asc.GetShortEventName(), Mathf.Max(width - 2, 1));
        }
    }

    public void OutputToDebugString(MutableString mstr)
    {
        mstr.Add("\nSources: ");
        mstr.AddInt(sources.Count);
        mstr.Add("\nUniverse controllers: ");
        mstr.AddInt(universeControllers.Count);
        mstr.Add("\nVolume: ");
        mstr.AddFloat(volume, 1, 2);
        mstr.Add(musicMuted ? "\nMusic: MUTED" : "\nMusic: on");
        mstr.Add(musicSoloed ? " SOLO" : "");
        mstr.Add(pluginTestEnabled ? "\nPlugin test: on" : "\nPlugin test: off");
        mstr.Add("\nWarping: ");
        if (IsWarping())
        {
            mstr.Add(GetWarpDirection().ToString());
            mstr.Add(" ");
            mstr.AddFloat(GetWarpProgress01(), 1, 2);
        }
        else
        {
            mstr.Add("no");
        }
        mstr.Add("\nBridge: ");
        mstr.Add(universeBridge != null ? universeBridge.name : "none");
        if (paramBridgeProgress != null)
        {
            mstr.Add(" ");
            mstr.AddFloat(paramBridgeProgress.Get(), 1, 2);
        }
        mstr.Add("\nLast save point: ");
        mstr.Add(hasSavePointState ? lastSavePointState.ToString() : "none");
    }

    private static char GetStateMark(AudioSourceController asc)
    {
        switch (asc.state)
        {
            case AudioSourceController.State.Ready:
                return asc.isPlaying() ? '>' : ' ';
            case AudioSourceController.State.DisabledWhilePlaying:
            case AudioSourceController.State.DisabledWhileStopped:
                return '-';
            case AudioSourceController.State.InitFailed:
            case AudioSourceController.State.SampleLoadError:
            case AudioSourceController.State.UnknownError:
                return '!';
            default:
                return '.';
        }
    }

    #endregion

    private void StopAllSources()
    {
        for (int i = 0; i < sources.Count; i++)
        {
            if (sources[i] != null)
            {
                sources[i].Stop();
            }
        }
    }

    private void LeaveBridge()
    {
        if (universeBridge != null && paramBridgeProgress != null)
        {
            paramBridgeProgress.Unlock(universeBridge);
        }
        universeBridge = null;
    }

    private bool SetBusMute(string path, bool mute)
    {
        if (system == null || string.IsNullOrEmpty(path))
        {
            return false;
        }
        Bus bus;
        if (!Audio.CheckError(system.studioSystem.getBus(path, out bus), this))
        {
            return false;
        }
        return Audio.CheckError(bus.setMute(mute), this);
    }
}
