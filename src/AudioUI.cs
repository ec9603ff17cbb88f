/*
 * Provides public handlers that play or stop the configured sources for pause and resume, menu
 * item navigation, the splash menu and credits snapshots, and save loading. The menu and credits
 * snapshots are played on open and stopped on close, so those calls come in pairs. The load wheel
 * handler also raises a global parameter by a fixed step on each call. That parameter is looked up
 * by name in Start, so Start must run before OnLoadWheelChanged is used.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class AudioUI : MonoBehaviour
{
    public AudioSourceController    audOnPause;
    public AudioSourceController    audOnResume;
    [Space]
    public AudioSourceController    audChangeItem;
    public AudioSourceController    audEnterItem;
    public AudioSourceController    audExitItem;
    [Space]
    public AudioSourceController    audLoadWheelChange;
    public AudioSourceController    audLoadWheelBlocked;
    [ParamRef]
    public string                   paramLoadArcName;
    /// <summary>
    /// Cached in Start from the global parameter named by paramLoadArcName.
    /// </summary>
    private AudioParameterGlobal    paramLoadArc; // this isn't a local AudioParameter because it's ued from UI functions
    [Range(0f, 1f)]
    public float                    loadArcIncrementValue;
    [Space]
    public AudioSourceController    audOnLoadSaveState;
    
    [Space]
    public AudioSourceController    snapshotSplashMenuOpened;
    public AudioSourceController    snapshotSplashCreditsOpened;



    #region MonoBehaviour Functions
    // Start is called before the first frame update
    void Start()
    {
        paramLoadArc = AudioGlobals.instance.system.GetGlobalParameter(paramLoadArcName);
     }
    #endregion
    #region UI sound Functions
    public void OnPausedAudio()
    {
        Audio.Play(audOnPause, this);
    }

    public void OnUnpauseAudio()
    {
        Audio.Play(audOnResume, this);
    }
    public void OnChangeItemAudio()
    {
        Audio.Play(audChangeItem, this);
    }
    public void OnEnterItemAudio()
    {
        Audio.Play(audEnterItem, this);
    }
    public void OnExitItemAudio()
    {
        Audio.Play(audExitItem, this);
    }
    public void OnMenuOpenedAudio()
    {
        Audio.Play(snapshotSplashMenuOpened, this);
    }
    public void OnMenuClosedAudio()
    {
        Audio.Stop(snapshotSplashMenuOpened, this);
    }
    public void OnCreditsStartAudio()
    {
        Audio.Play(snapshotSplashCreditsOpened, this);
    }
    public void OnCreditsStopAudio()
    {
        Audio.Stop(snapshotSplashCreditsOpened, this);
    }

    /// <summary>
    /// hasChanged only chooses between the change sound and the blocked sound. The arc parameter
    /// advances in both cases.
    /// </summary>
    public void OnLoadWheelChanged(bool hasChanged)
    {
        if (hasChanged)
        {
            Audio.Play(audLoadWheelChange, this);
        }
        else
        {
            Audio.Play(audLoadWheelBlocked, this);
        }

        // Adds the increment to the current global value and clamps the result to [0,1]. Example:
        // 0.9 + 0.25 = 1.15 is stored as 1.0, and later calls leave it at 1. Nothing in this class
        // lowers the value again.
        float loadArcCurrentFrac = paramLoadArc.Get();
        float loadArcTargetFrac = loadArcCurrentFrac + loadArcIncrementValue;
        paramLoadArc.Set(Mathf.Clamp01(loadArcTargetFrac));

    }

    public void OnPreLoadSaveState()
    {
        Audio.Play(audOnLoadSaveState, this);
    }
    #endregion
}
