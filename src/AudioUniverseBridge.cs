/*
 * Blends audio between two universes while the player walks through a bridge trigger volume. Awake
 * defers LateInit until scenes have loaded; LateInit then finds the audio controllers for
 * universeFrom and universeTo and fetches the settings for the chosen transition. Entering the
 * trigger registers the bridge with AudioGlobals, locks the shared bridge progress parameter and
 * forces both ambience mixers. Each Update then maps the player's depth inside the volume to a
 * 0..1 progress, which goes to the global and local wind parameters; the universe controllers read
 * it back through the two curves. On exit, the mixer of the universe the player ended up in is
 * held in override for a few frames.
 */
using Welbelor.Save;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioUniverseBridge : UniverseBehaviour
{
    /// <summary>
    /// Number of frames the ambience mixers stay forced after the player leaves.
    /// HandleZoneMixerOverrides releases them once Time.frameCount reaches the exit frame plus this
    /// count.
    /// </summary>
    private readonly int                numOfOverrideFrames = 5;
    
    [Range(0f, 1f)]
    public float                        finishedThreshold = 1f;

    public OrbAbility.OrbAbilityTypes   universeFrom;
    public OrbAbility.OrbAbilityTypes   universeTo;


    [Space]
    public AudioUniverseBridgeTransitions.UniverseBridgeTransition transition;
    private AudioUniverseBridgeTransitions.TransitionSettings      transitionSettings;

    [Space]
    public AnimationCurve               curveFrom;
    public AnimationCurve               curveTo;

    private bool                        isOverridingMixer = false;
    private int                         frameCountOnOverride;

    [Space]
    [Range(0f, 1f)]
    public float                        startThreshold;
    private bool                        isActive;
    private bool                        isLateInitialized;

    [Space]
    public AudioSourceController        audIdleWind;
    private AudioParameter              paramProgress;

    private Transform                   transformPlayer;
    private Transform                   transformCollider;
    private Collider                    colPlayer;

    [Space]
    [ReadOnly]
    public AudioUniverseController      audioUniverseFrom;  // Linked with universeFrom, publically visible for debugging only
    [ReadOnly]
    public AudioUniverseController      audioUniverseTo;    // Linked with universeTo,   publically visible for debugging only

    [ReadOnly]
    public float                        progress;

    private MutableString               debugStr;

    #region Monobehaviour Functions

    void Awake()
    {
            // The universe controller lookup and the transition settings lookup wait until scenes
            // have loaded; the null callback slot is not used here.
            SceneActivator.SleepUntilScenesLoaded(this, LateInit);
    }

    void Start()
    {
        transformPlayer     = Globals.player.transform;
        colPlayer           = Globals.player.collider;
        transformCollider   = transform;

        // The local progress parameter is bound to the idle wind source, so the wind follows the
        // same progress as the global bridge parameter.
        paramProgress       = new AudioParameter(audIdleWind, "progress", this);
    }


    //-- Colliders / Triggers -------------------
    void OnTriggerEnter(Collider col)
    {
        if(col == colPlayer)
        {
            ActivateBridge();
        }
    }

    void OnTriggerExit(Collider col)
    {
        if(col == colPlayer)
        {
            DeactivateBridge();

            // The mixer to hold is chosen by where the player ended up: the inside mixer if the
            // current universe is universeTo, the outside one if it is universeFrom, and no
            // override otherwise. Recording the frame starts the countdown that Update runs.
            if (Globals.warpManager.GetCurrentUniverse().GetOrb().orbAbility == universeTo)
            {
                transitionSettings.insideAmbienceZoneMixer.SetOverrideState(true);
                isOverridingMixer = true;
                frameCountOnOverride = Time.frameCount;
            }
            else if (Globals.warpManager.GetCurrentUniverse().GetOrb().orbAbility == universeFrom)
            {
                transitionSettings.outsideAmbienceZoneMixer.SetOverrideState(true);
                isOverridingMixer = true;
                frameCountOnOverride = Time.frameCount;
            }
        }
    }


    void OnDisable()
    {
        // Disabling while active unregisters the bridge and unlocks the global parameter, like a
        // trigger exit, but starts no mixer override.
        if(isActive)
        {
            DeactivateBridge();
        }
    }

    void Update()
    {
        // While within the bridge's collider, established a progess amount
        if (isActive)
        {
            SetProgress();
        }
        else
        {
            // Outside the bridge, the only per-frame work is the short override window after an
            // exit.
            if (isOverridingMixer)
            {
                HandleZoneMixerOverrides();
            }
        }
    }
    #endregion

    #region AudioUniverseBridge Functions
    public float GetProgress01FromUniverse()
    {
        return curveFrom.Evaluate(progress);
    }

    public float GetProgress01ToUniverse()
    {
        return curveTo.Evaluate(progress);
    }

    #endregion // AudioUniverseBridge Functions
    #region SubFunctions

    private void LateInit()
    {
        if (AudioGlobals.instance == null)
        {
            return;
        }

        List<AudioUniverseController> linkedAuc = AudioGlobals.instance.GetAudioUniverseControllers();
        // The first controller found for each universe type is kept, and later duplicates are
        // ignored. If universeFrom equals universeTo, only audioUniverseFrom is filled, because
        // the else-if branch never runs.
        for (int i = 0, n = linkedAuc.Count; i < n; ++i)
        {
            AudioUniverseController auc = linkedAuc[i];

            {
                OrbAbility.OrbAbilityTypes oat = auc.GetUniverse().type;
                if (oat == universeFrom)
                {
                    // Only set if it hasn't been set previously. We're allowing redundant universe defintions
                    if (audioUniverseFrom == null)
                    {
                        audioUniverseFrom = auc;
                    }
                }
                else if(oat == universeTo)
                {
                    // Only set if it hasn't been set previously. We're allowing redundant universe defintions
                    if (audioUniverseTo == null)
                    {
                        audioUniverseTo = auc;
                    }
                }
            }

        }

        transitionSettings = AudioGlobals.instance.GetTransitionSettingsFromEnum(transition);
    }

    private void ActivateBridge()
    {
        if (AudioGlobals.instance == null)
        {
            return;
        }

        // Registration and locking happen before isActive is set, so the first SetProgress finds
        // the bridge already known to AudioGlobals and the parameter locked to this owner.
        AudioGlobals.instance.UniverseBridgeEnter(this);
        AudioGlobals.instance.paramBridgeProgress.Lock(this);

        transitionSettings.UpdateAmbienceZones();

        isActive = true;
    }

    private void DeactivateBridge()
    {
        if (AudioGlobals.instance == null)
        {
            return;
        }

        AudioGlobals.instance.UniverseBridgeLeave(this);
        AudioGlobals.instance.paramBridgeProgress.Unlock(this);
        isActive = false;
    }

    private void SetProgress()
    {
        Vector3 playerPointInColliderLocalSpace = transformCollider.InverseTransformPoint(transformPlayer.position);

        // Reduce the values by 0.5 to preserve the original range and avoid the need for the collider to have its pivot in the center
        float p = Mathf.InverseLerp(startThreshold, finishedThreshold, -playerPointInColliderLocalSpace.z + 0.5f);
        // Example: with startThreshold 0.2 and finishedThreshold 1, a player at local z = 0 gives
        // a depth of 0.5, which InverseLerp maps to (0.5 - 0.2) / 0.8 = 0.375.
        progress = Mathf.Clamp01(p);

        // The same value goes to the shared bridge parameter, with this as the locking owner, and
        // to the wind source's local parameter.
        AudioGlobals.instance.paramBridgeProgress.Set(progress, this);
        paramProgress.Set(progress);
    }
    private void HandleZoneMixerOverrides()
    {
        // On every frame of the window, each overridden mixer gets its zone settings re-applied,
        // or its defaults if no zone is assigned.
        if (transitionSettings.insideAmbienceZoneMixer.GetOverrideState())
        {
            if (transitionSettings.insideAmbienceZone != null)
            {
                transitionSettings.insideAmbienceZoneMixer.ForceApplyZoneSettings(transitionSettings.insideAmbienceZone);
            }
            else
            {
                transitionSettings.insideAmbienceZoneMixer.ForceApplyDefaultSettings();
            }
        }

        if (transitionSettings.outsideAmbienceZoneMixer.GetOverrideState())
        {
            if (transitionSettings.outsideAmbienceZone != null)
            {
                transitionSettings.outsideAmbienceZoneMixer.ForceApplyZoneSettings(transitionSettings.outsideAmbienceZone);
            }
            else
            {
                transitionSettings.outsideAmbienceZoneMixer.ForceApplyDefaultSettings();
            }
        }

        // Example: an override set on frame 100 is re-applied each Update until the first Update
        // at or after frame 105, which still applies it and then clears both override flags.
        if (Time.frameCount >= frameCountOnOverride + numOfOverrideFrames)
        {
            transitionSettings.insideAmbienceZoneMixer.SetOverrideState(false);
            transitionSettings.outsideAmbienceZoneMixer.SetOverrideState(false);
            isOverridingMixer = false;
        }

    }

    public void OnGateOpened()
    {
        // The null check lets a bridge have no wind source, in which case the gate handlers do
        // nothing.
        if (audIdleWind != null)
        {
            Audio.Play(audIdleWind, this);
        }
    }

    public void OnGateClosed()
    {
        if (audIdleWind != null)
        {
            Audio.Stop(audIdleWind, this);
        }
    }

    [RuntimeInfo]
    public string RuntimeInfo()
    {
        // The buffer is allocated once, then cleared and refilled on every call.
        if (debugStr == null)
        {
            debugStr = new MutableString(32);
        }

        debugStr.Clear();
        DebugString(debugStr);

        return debugStr.ToString();
    }

    public void DebugString(MutableString str)
    {
        str.Add("progress: ");
        str.AddFloat(this.progress, 2, 2);
    }

    #endregion // SubFunctions

    #region Gizmos
    /// <summary>
    /// Draws the finish threshold in cyan and the start threshold in yellow as lines offset along
    /// world z from the object's position and scaled by localScale. The transform's rotation is not
    /// used.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Vector3 colliderOrigin = transform.position;

        Vector3 p0 = new Vector3(colliderOrigin.x, colliderOrigin.y, colliderOrigin.z + (finishedThreshold - 0.5f) * transform.localScale.z);
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(new Vector3(p0.x + transform.localScale.x, p0.y, p0.z), new Vector3(p0.x - transform.localScale.x, p0.y, p0.z));

        p0 = new Vector3(colliderOrigin.x, colliderOrigin.y, colliderOrigin.z + (startThreshold - 0.5f) * transform.localScale.z);
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(new Vector3(p0.x + transform.localScale.x, p0.y, p0.z), new Vector3(p0.x - transform.localScale.x, p0.y, p0.z));
    }
    #endregion
}
