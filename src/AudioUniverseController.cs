/*
 * Sets one universe's global FMOD stratum parameter every frame, based on where that universe sits
 * relative to the player's current universe. Awake registers the controller with the shared
 * AudioGlobals, and Start resolves the Universe from a GUID reference; if that fails, Ensure
 * disables the component. Update takes the stratum from one of three sources: during a warp it
 * interpolates toward the stratum the universe will have after the warp, on a bridge it uses the
 * bridge's from or to curve, and otherwise it uses the current stratum. Strata are signed depths:
 * 0 for the current universe, positive for enclosing ones, negative for nested ones, and
 * stratumNone when unrelated.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using Debug = UnityEngine.Debug;

public class AudioUniverseController : UniverseBehaviour
{
    public const int        errorTransceiverChannel = 31; //transceiver [0, 31], 31 is supposed to be a special channel for "errors"
    /// <summary>
    /// -3 lies outside the -2..2 range that GetStratum returns for related universes.
    /// </summary>
    public const int        stratumNone = -3;
    private const string    paramNameState = "state";
    private const string    paramNameDampen = "dampen";

    public GuidReference    universeRef;
    public AudioGlobals     globals;
    [Range(0, 7)]
    public uint             debugColorBG = 0;       // 0-7 index into Audio.debugBackgroundColors
    [Range(0, 7)]
    public uint             debugColorFG = 1;       // 0-7 index into Audio.debugForegroundColors
    public int              debugIdx = 0;
    public bool             useParamState = false;


    public string           paramNameStratum = "stratum-xxx";
    public string           paramLabelCurrentWorld = "unknown";
    public AudioMaterial.Material defaultMaterial = AudioMaterial.Material.Concrete;
    public string           debugName = "N/A";

    private bool            hasUniverse             = true;
    private AudioParameterGlobal paramStratum;
    [ReadOnly]
    [HideInInspector]       // this doesn't seem to work and it displays fine regardless but it's documentation for the future.
    public string           shortName;  // names are "Root", "Trans", "Sun", "Bullet" and "Cloak"  Getting rid of the "aud-" prefix
    [ReadOnly]
    private Universe        universe;
    [System.NonSerialized]
    private float           debugStratumValue = -1f;
    [System.NonSerialized]
    private List<AudioSourceController> debugASCs = new List<AudioSourceController>(6);

    [System.NonSerialized]
    private string          fatalError;       // if this isn't null then the component is disabled


    #region MonoBehaviour Functions
    private void Awake()
    {
        globals.Register(this);
        // Replace removes every occurrence of "aud-" in the name, not only a leading one.
        shortName = gameObject.name.Replace("aud-", "");
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Ensure records only the first failure message and disables the component. A false
        // hasUniverse also makes DebugInfo report the controller as disabled.
        if (Ensure(universeRef.gameObject != null, "universeRef must be a valid GuidReference"))
        {
            universe = GameObjectExtensions.GetComponentNoAlloc<Universe>(universeRef.gameObject);
            Ensure(universe != null, "Universe must be != null");
            hasUniverse = true;
        }
        else
        {
            hasUniverse = false;
        }
    }

    public bool isReady {
        get {        // wait until audio controller has finished setting up all the global parameters.
            return true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (hasUniverse && isReady)
        {
            // The global parameter is looked up on the first Update and cached. While the lookup
            // returns null it is retried each frame, and no value is set.
            if (paramStratum == null)
            {
                paramStratum = AudioGlobals.instance.system.GetGlobalParameter(paramNameStratum);
            }

            int stratum = AudioUniverseUtils.GetStratum(universe);
            if (globals.IsWarping())
            {
                // There's a warp in progress, we need to merge: the current stratum with the destination stratum.
                int warpTargetStratum = GetTargetStratum();

                // evaluate the direction of the warp -1 if we're bringing something with us
                float oldStateVal = (stratum < -1 || stratum > 1) ? 0 : 1;
                float newStateVal = (warpTargetStratum < -1 || warpTargetStratum > 1) ? 0 : 1;

                float oldDampVal = (stratum < 0) ? 1 : 0;
                float newDampVal = (warpTargetStratum < 0) ? 1 : 0;

                float progress = globals.GetWarpProgress01(); // A tiny bit of an indirect approach because we want control over the curve. Simply call EvaluateFromUniverse() instead if you want instant stratum change.
                // Example: a current stratum of 0, a target of -1 and a warp progress of 0.25 set
                // the parameter to -0.25.
                float targetStratum = Mathf.Lerp(stratum, warpTargetStratum, progress);

                if (paramStratum != null)
                {
                    paramStratum.Set(targetStratum);
                    debugStratumValue = targetStratum;
                }

            }
            else if (globals.IsOnUniverseBridge())
            {
                // Controllers that are neither the bridge's from nor its to universe are pushed to
                // stratumNone. The two linked controllers get their curve value at the current
                // progress, which need not be an integer.
                float targetStratum = AudioUniverseController.stratumNone;
                AudioUniverseBridge bridge = globals.universeBridge;

                if (this == bridge.audioUniverseFrom)
                {
                    targetStratum = bridge.GetProgress01FromUniverse();
                }
                else if (this == bridge.audioUniverseTo)
                {
                    targetStratum = bridge.GetProgress01ToUniverse();
                }

                if (paramStratum != null)
                {
                    paramStratum.Set(targetStratum);
                    debugStratumValue = targetStratum;
                }
            }
            else
            {
                // Nope, not warping, simply pick the curent stratum
                if (paramStratum != null)
                {
                    // Outside warps and bridges, the integer stratum is set directly, so changes
                    // take effect in a single step.
                    paramStratum.Set(stratum);
                    debugStratumValue = stratum;
                }
            }
        }
    }

    #endregion // MonoBehaviour Functions
    #region Debug Functions

    public void RegisterDebugAudioSource(AudioSourceController asc)
    {
        // The list allows duplicates, and Remove takes out only one occurrence.
        debugASCs.Add(asc);
    }

    public void UnregisterDebugAudioSource(AudioSourceController asc)
    {
        debugASCs.Remove(asc);
    }

    #endregion // Debug Functions
    #region Public Functions

    public Vector3 GetOrbPosition()
    {
        if (universe == null || universe.GetOrb() == null)
        {
            return Vector3.zero;
        }

        return universe.GetOrb().transform.position;
    }

    /// <summary>
    /// Returns the stratum this universe will have once the current warp completes. Cases are
    /// tested in order: the warp target is this universe gives 0; the player carries this
    /// universe's orb, or the target is this universe's parent, gives -1; this universe is the
    /// target's parent gives 1; anything else gives -100. Without a warp it returns the current
    /// GetStratum value.
    /// </summary>
    public int GetTargetStratum()
    {
        int stratum = 0;
        if (globals.IsWarping())
        {
            Globals.WarpDirection warpDirection = globals.GetWarpDirection();

            var                 currentOrb          = universe.GetOrb();
            Universe            currentParent       = (currentOrb != null) ? currentOrb.GetParentUniverse() : null;
            Universe            warpTargetUniverse  = globals.GetWarpTargetUniverse();
            var                 warpTargetOrb       = warpTargetUniverse.GetOrb();
            Universe            warpTargetParent    = (warpTargetOrb != null) ? warpTargetOrb.GetParentUniverse() : null;
      
            bool hasCurrentParent = (currentParent != null);
            bool haswarpTargetParent = (warpTargetParent != null);

            Orb carriedOrb            = Globals.player.GetCarriedOrb();
            bool carriedOrbActive = false;

            if (carriedOrb != null && carriedOrb == universe.GetOrb())
            {
                carriedOrbActive = true;
            }

            // Universes are compared by instance ID. A missing parent leaves its ID at 0, and the
            // has-parent flags guard the comparisons that use it.
            int thisInstId              = universe.GetInstanceID();
            int warpTargetInstId        = warpTargetUniverse.GetInstanceID();
            int currentParentInstId     = 0;

            if (hasCurrentParent)
            {
                currentParentInstId = currentParent.GetInstanceID();
            }

            int warpTargetParentInstId = 0;
            if (haswarpTargetParent)
            {
                warpTargetParentInstId = warpTargetParent.GetInstanceID();
            }

            
            if (warpTargetInstId == thisInstId)
            {
                stratum = 0;
            }
            else if (carriedOrbActive || (hasCurrentParent && warpTargetInstId == currentParentInstId))
            {
                stratum = -1;
            } 
            else if (haswarpTargetParent && warpTargetParentInstId == thisInstId)
            {
                stratum = 1;
            } 
            else
            {
                // this shouldn't happen
                stratum = -100;
            }
        }
        else
        {
            stratum = AudioUniverseUtils.GetStratum(universe);
        }

        return stratum;
    }

    /// <summary>
    /// Returns the condition unchanged. On the first failure it stores the message and disables the
    /// component; later failures keep the first message.
    /// </summary>
    private bool Ensure(bool condition, string error)
    {
        if (!condition)
        {
            if (fatalError == null)
            {
                fatalError = error;
                enabled = false;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Writes the current stratum and then, each on a new line, the detailed string of every
    /// registered debug source.
    /// </summary>
    public void DebugInfo(MutableString mstr)
    {
        if (hasUniverse)
        {
            var orbPos = GetOrbPosition();
            mstr.Add("- GetStratum: ", AudioUniverseUtils.GetStratum(universe));
            for (int i = 0, n = debugASCs.Count; i < n; i++)
            {
                mstr.Add("\n");
                debugASCs[i].ToDebugStringDetailed(mstr);
            }
        }
        else
        {
            mstr.Add("\n" + this.gameObject.name + ":\n - Disabled (hasUniverse is false)");
        }
    }

    public Universe GetUniverse()
    {
        return universe;
    }
    #endregion
}
