/*
 * Opens a key door in overlapping stages. OpenDoor starts the material blend and the open timers,
 * and Update later fires the door animation, a rumble, events and collider removal. The door's
 * renderers either share one cloned material, whose colour and shader values blend from fixed
 * start values toward the template's values, or, with newIridescence, get iridescence amounts
 * through a MaterialPropertyBlock. A separate trigger volume can mark the door as loaded open,
 * which stops all further Update work. Start builds the clones and the property block that Update
 * and ResetDoorMaterial depend on.
 */
using System;
using Welbelor.Save;
using UnityEngine;
using Object = UnityEngine.Object;

public class KeyDoorBehavior : UniverseBehaviour
{
    // -------------------------------------------------------

    private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
    private static readonly int Diffuseness = Shader.PropertyToID("_Diffuseness");
    private static readonly int SpectralMultiplier = Shader.PropertyToID("_SpectralMultiplier");
    private static readonly int LutLerp = Shader.PropertyToID("_LUTLerp");
    
    // -------------------------------------------------------

    private static readonly int IridecenceAmplitude = Shader.PropertyToID("_IridecenceAmplitude");
    private static readonly int IridecenceSpectrumAmplitude = Shader.PropertyToID("_IridecenceSpectrum_Amplitude");

    
    
    /// <summary>
    /// Animators that receive door triggers: doorAnimator alone when it is set, otherwise every
    /// Animator under this object.
    /// </summary>
    private Animator[] anims;
    private bool _isOpen;

    private Renderer[] renderers;
    public Animator doorAnimator;

    /// <summary>
    /// Seconds after OpenDoor before the open animation may start; it also waits for the colour
    /// blend to finish, so the later of this time and materialLerpT applies.
    /// </summary>
    public float timeUntilOpenDoor = 2.5f;
    
    /// <summary>
    /// Fixed start values that the cloned material is reset to and then blended away from.
    /// </summary>
    private const float diffStart = 2f;
    private const float specStart = 2.5f;
    private const float lutLerpValueStart = 0.1f;

    
    /// <summary>
    /// Any value above zero replaces the template's spectral multiplier as the blend target; the
    /// default of -1 turns the override off.
    /// </summary>
    public float overrideSpecTarget = -1f;
    /// <summary>
    /// Extra seconds the spectral and LUT blends take beyond materialLerpT; with 0.45 and 2 they
    /// finish at 2.45 seconds.
    /// </summary>
    public float specifiedDoorMaterialDelay = 2f;

    public Color colorDoorOff;
    public Color colorDoorActive;
    public float materialLerpT = 0.45f;
    private bool _isLerping;

    public UniverseEvent evtOpen;
    public AudioSourceController audOpenLessWait;
    /// <summary>
    /// Set when the open trigger fires; Update then raises evtOpen once the first animator's
    /// _openDoor parameter reads false.
    /// </summary>
    private bool schedulePlayAudOpen = false;

    public UniverseEvent evtFullyOpen;
    /// <summary>
    /// Seconds after OpenDoor when collidersToRemoveAtTime are disabled and evtFullyOpen is raised.
    /// </summary>
    public float removeCollidersTime = 7f;
    
    public Transform changeColorTransformsParent;

    /// <summary>
    /// Template that is cloned once in Start; its values are only read, and they serve as the blend
    /// targets.
    /// </summary>
    public Material specifiedDoorMaterial;
    public Material alternateDoorMaterial;

    [Space] 
    public RumbleSettings rumbleOpening;

    [Space]
    // These renderers are only required if you currently have a door with an alternate material that needs to match.
    public Renderer[] renderersForAlternateMaterial;

    public Collider[] collidersToRemoveAtTime;

    public CollisionEvents setDoorLoadedOpenTrigger;

    /// <summary>
    /// Clones shared by all the door renderers; OnDestroy destroys them.
    /// </summary>
    private Material shareDoorMaterial;
    private Material alt_shareDoorMaterial;

    public bool newIridescence = false;

    [Space]
    public bool saveGame;
    public LoadGameStateSystem.GameStates saveGameState;

    private MaterialPropertyBlock _materialPropertyBlock;
    /// <summary>
    /// Once set, Update returns at once and skips every timer, event and material step.
    /// </summary>
    private bool loadedOpen = false;

    /// <summary>
    /// Seconds since the material blend started; it grows only while _isLerping is true.
    /// </summary>
    private float timer;
    private bool doorAnimTriggered;
    /// <summary>
    /// Seconds since OpenDoor; it drives the rumble at 0.3 seconds, the collider removal and
    /// evtFullyOpen.
    /// </summary>
    private float colliderTimer;
    private bool evtFullyOpenTriggered;
    
    void Start ()
    {
        // cache
        if (doorAnimator == null) anims = GetComponentsInChildren<Animator>();
        else 
        {
            anims = new Animator[1];
            anims[0] = doorAnimator;
        }
        for(int i = 0, c = anims.Length; i < c; i++)
        {
            // Animators keep their state across a disable, so an opened door stays open when it is
            // enabled again.
            anims[i].keepAnimatorStateOnDisable = true;
        }

        // We only end up doing this once on start, which saves us from
        // creating and managing several additional clones of the material.
        if (changeColorTransformsParent == null)
        {
            changeColorTransformsParent = transform;
        }

        // Collected once; this same list receives either the cloned material or the property block
        // values.
        renderers = changeColorTransformsParent.GetComponentsInChildren<Renderer>();

        if (!newIridescence)
        {
            // A single clone replaces the material on every renderer, so one SetColor or SetFloat
            // in Update recolours the whole door and leaves the template asset unchanged.
            shareDoorMaterial = new Material(specifiedDoorMaterial);
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].sharedMaterial = shareDoorMaterial;
            }
            // The alternate clone is made only when an alternate material and at least one
            // renderer for it are both given.
            if (alternateDoorMaterial && renderersForAlternateMaterial.Length > 0)
            {
                alt_shareDoorMaterial = new Material(alternateDoorMaterial);
                for (int i = 0; i < renderersForAlternateMaterial.Length; i++)
                {
                    renderersForAlternateMaterial[i].sharedMaterial = alt_shareDoorMaterial;
                }
            }

            shareDoorMaterial.SetColor(BaseColor, colorDoorOff);

            if (alt_shareDoorMaterial)
            {
                alt_shareDoorMaterial.SetColor(BaseColor, colorDoorOff);
            }
        }
        
        // Subscribes the loaded-open handler only when a trigger volume is assigned.
        if (setDoorLoadedOpenTrigger)
        {
            setDoorLoadedOpenTrigger.OnTriggerEnterEvent += SetDoorLoadedOpenTrigger_OnTriggerEnterEvent;
        }
        
        // The property block must exist before ResetDoorMaterial runs, because the newIridescence
        // path uses it.
        _materialPropertyBlock = new MaterialPropertyBlock();
        ResetDoorMaterial();
    }

    private void OnDestroy()
    {
        if (shareDoorMaterial) Destroy(shareDoorMaterial);
        if (alt_shareDoorMaterial) Destroy(alt_shareDoorMaterial);
    }

    /// <summary>
    /// Fires _loadedOpen on every door animator the first time the player's collider enters, then
    /// sets loadedOpen so Update stops and later entries are ignored.
    /// </summary>
    void SetDoorLoadedOpenTrigger_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider && !loadedOpen)
        {
            for (int i = 0; i < anims.Length; i++)
            {
                anims[i].SetTrigger("_loadedOpen");
            }
            loadedOpen = true;
        }
    }

    void Update () 
    {
        if (loadedOpen) return;

        if (schedulePlayAudOpen)
        {
            // The loop body reads only anims[0] and breaks once it succeeds, so evtOpen is raised
            // at most once per scheduling, on the first frame that parameter reads false.
            for (int i = 0; i < anims.Length; i++)
            {
                if (!anims[0].GetBool("_openDoor"))
                {
                    UniverseEvent.Trigger(evtOpen, this, "evtOpen");
                    schedulePlayAudOpen = false;
                    break;
                }
            }
        }

        if (_isOpen)
        {
            var prevColliderTimer = colliderTimer;
            colliderTimer += Time.deltaTime;

            // Comparing the old and new timer values fires the rumble only on the frame the timer
            // crosses 0.3 seconds.
            if (colliderTimer >= 0.3f && prevColliderTimer < 0.3f)
            {
                RumbleManager.Rumble(rumbleOpening, gameObject);
            }

            // Only the first collider's enabled flag is checked, so after the removal the loop is
            // skipped on later frames.
            if (collidersToRemoveAtTime.Length > 0 && collidersToRemoveAtTime[0].enabled)
            {
                if (colliderTimer >= removeCollidersTime)
                {
                    for (int i = 0; i < collidersToRemoveAtTime.Length; i++)
                    {
                        collidersToRemoveAtTime[i].enabled = false;
                    }
                }
            }

            // Raised once, on the first frame colliderTimer reaches removeCollidersTime.
            if (!evtFullyOpenTriggered && colliderTimer >= removeCollidersTime)
            {
                UniverseEvent.Trigger(evtFullyOpen, this, "evtFullyOpen");
                evtFullyOpenTriggered = true;
            }
        }
		
        if (_isLerping)
        {
            timer += Time.deltaTime;
            // InverseLerp clamps the result to 0 through 1; with materialLerpT 0.45, a timer of
            // 0.3 gives a tClamp of about 0.67.
            var tClamp = Mathf.InverseLerp(0f, materialLerpT, timer);

            // The slower fraction is used for spectral and LUT; with 0.45 plus 2 it reaches 1 at
            // 2.45 seconds, so at 0.3 it is about 0.12.
            var tClamp2 = Mathf.InverseLerp(0f, materialLerpT + specifiedDoorMaterialDelay, timer);

            if (!newIridescence)
            {
                // Targets are read from the template every frame, so the clone blends from the
                // fixed start values to the template's values.
                var diff = Mathf.Lerp(diffStart, specifiedDoorMaterial.GetFloat(Diffuseness), tClamp);
                var spec = Mathf.Lerp(specStart, specifiedDoorMaterial.GetFloat(SpectralMultiplier), tClamp2);
                if (overrideSpecTarget > 0f)
                {
                    spec = Mathf.Lerp(specStart, overrideSpecTarget, tClamp2);
                }
                var lut = Mathf.Lerp(lutLerpValueStart, specifiedDoorMaterial.GetFloat(LutLerp), tClamp2);

                shareDoorMaterial.SetColor(BaseColor, Color.Lerp(colorDoorOff, colorDoorActive, tClamp));
                shareDoorMaterial.SetFloat(Diffuseness, diff);
                shareDoorMaterial.SetFloat(SpectralMultiplier, spec);
                shareDoorMaterial.SetFloat(LutLerp, lut);

                if (renderersForAlternateMaterial.Length > 0)
                {
                    // The alternate clone blends every value on tClamp, including spectral and
                    // LUT, and takes its target colour from the alternate template instead of
                    // colorDoorActive.
                    alt_shareDoorMaterial.SetColor(BaseColor, Color.Lerp(colorDoorOff, alternateDoorMaterial.GetColor(BaseColor), tClamp));

                    diff = Mathf.Lerp(diffStart, alternateDoorMaterial.GetFloat(Diffuseness), tClamp);
                    spec = Mathf.Lerp(specStart, alternateDoorMaterial.GetFloat(SpectralMultiplier), tClamp);
                    lut = Mathf.Lerp(lutLerpValueStart, alternateDoorMaterial.GetFloat(LutLerp), tClamp);

                    alt_shareDoorMaterial.SetFloat(Diffuseness, diff);
                    alt_shareDoorMaterial.SetFloat(SpectralMultiplier, spec);
                    alt_shareDoorMaterial.SetFloat(LutLerp, lut);
                }
            }
            else
            {
                for (int i = 0; i < renderers.Length; i++)
                {
                    renderers[i].GetPropertyBlock(_materialPropertyBlock);
                    // Iridescence amplitude ramps from 0 to 4, and the spectrum vector to (1, 4),
                    // over materialLerpT; tClamp2 is not used on this path.
                    _materialPropertyBlock.SetFloat(IridecenceAmplitude, tClamp * 4f);
                    _materialPropertyBlock.SetVector(IridecenceSpectrumAmplitude, new Vector2(tClamp, tClamp * 4f));
                    renderers[i].SetPropertyBlock(_materialPropertyBlock);
                }
            }

            // Opens the door once, on the first frame after the colour blend is done and timer
            // exceeds timeUntilOpenDoor; with 0.45 and 2.5 that is just after 2.5 seconds.
            if (tClamp >= 1 && timer > timeUntilOpenDoor && !doorAnimTriggered)
            {
                doorAnimTriggered = true;
                
                if (audOpenLessWait)
                {
                    Audio.Play(audOpenLessWait, this);
                }

                for (int i = 0; i < anims.Length; i++)
                {
                    anims[i].SetTrigger("_openDoor");
                }
                // Hands evtOpen off to the check at the top of Update.
                schedulePlayAudOpen = true;
            }

            // Blending stops only when both fractions are full and the door animation has fired;
            // after that the material values no longer change.
            if(tClamp >= 1 && tClamp2 >= 1 && doorAnimTriggered)
            {
                _isLerping = false;
            }
        }
    }

    [Button]
    public void OpenDoor ()
    {
        // Starts the open timers and the material blend; a second call doesn't reset timer or
        // colliderTimer. When saveGame is set, a save point for saveGameState is triggered at
        // once, before any animation plays.
        _isOpen = true;
        _isLerping = true;
        
        if (saveGame)
        {
            SaveSystem.Instance.TriggerSavePoint(saveGameState, false);
        }
    }
  
    /// <summary>
    /// Gives the door its off look: the cloned materials get the fixed start values, or, with
    /// newIridescence, each renderer's block gets zero iridescence. Start calls it after the clones
    /// and the property block exist.
    /// </summary>
    void ResetDoorMaterial()
    {
        if (!newIridescence)
        {
            shareDoorMaterial.SetFloat(Diffuseness, diffStart);
            shareDoorMaterial.SetFloat(SpectralMultiplier, specStart);
            shareDoorMaterial.SetFloat(LutLerp, lutLerpValueStart);

            if (renderersForAlternateMaterial.Length > 0)
            {
                alt_shareDoorMaterial.SetFloat(Diffuseness, diffStart);
                alt_shareDoorMaterial.SetFloat(SpectralMultiplier, specStart);
                alt_shareDoorMaterial.SetFloat(LutLerp, lutLerpValueStart);
            }
        }
        else
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].GetPropertyBlock(_materialPropertyBlock);
                _materialPropertyBlock.SetFloat(IridecenceAmplitude, 0f);
                _materialPropertyBlock.SetVector(IridecenceSpectrumAmplitude, Vector2.zero);
                renderers[i].SetPropertyBlock(_materialPropertyBlock);
            }
        }
    }
}
