/*
 * Four scene behaviours built around key killers and the key's path to a door. KeyKillerMover
 * shuttles its transform between two targets. Orb switch events, polling of a covered orb
 * container, or auto-reversal on arrival pick the target, and pause, ease-in and amber-pause
 * timers shape its speed. KeyKillerMoverStation mirrors the same orb state in an animator and an
 * eye colour. KeyKillerWakeUp opens killers once when the player enters its trigger. KeyPathToDoor
 * lights its child tiles outward from the key receiver, then pulses them until told to fade back.
 */
using System.Linq;
using UnityEngine;
using PropertyAttribute = UnityEngine.PropertyAttribute;

public class KeyKillerMover : MonoBehaviour
{
    public float moveSpeed = 2f;
    public float easeInTime = 0.75f;

    public KeyKiller keyKiller;
    public KeyKiller secondaryKiller;

    public Transform target1;
    public Transform target2;

    public bool useEaseInTimer;
    public bool autoMoveWhenActive;
    public float pauseTime;
    public float firstMoveDelay;

    public AudioSourceController hoverSound;

    public KeySwitch stopAtTarget2WhenThisKeySwitchActivates;

    public OrbSwitch orbSwitch;

    public OrbSwitchForLiftAnimation orbSwitchWithCover;
    public bool orbSwitchWithCoverStartClosed;
    /// <summary>
    /// True only when the cover was closed in Start; while true, the timed reopen in Update is
    /// blocked, and the first frame a key is caught clears it for good.
    /// </summary>
    private bool coverInitialClosed;

    private bool moveTo1 = true;

    /// <summary>
    /// Starts well above 2.35 s so the cover reopen check in Update can pass before any key has
    /// been caught.
    /// </summary>
    private float timeSinceKeyGrabbed = 10000f;

    private bool stopAtTarget2;
    private Rigidbody springBody;

    private Vector3 forceDir;
    private float easeTimer;

    /// <summary>
    /// Grows only while the key killer is ready; motion runs only while it is above pauseTime, and
    /// auto-reversal can reset it to make a pause between legs.
    /// </summary>
    private float pauseTimer;

    private bool terminated;

    private bool amberPauseActivated;
    private float amberPauseTimer;

    public float extraAmberPauseTime;

    void Start()
    {
        if (orbSwitch)
        {
            // An attached orb sends the mover to target2; detaching sends it back to target1.
            orbSwitch.orbAttached += MoveToTo2;
            orbSwitch.orbDetached += MoveToTo1;
        }
        
        if (orbSwitchWithCoverStartClosed && orbSwitchWithCover)
        {
            orbSwitchWithCover.Close();
            coverInitialClosed = true;
        }

        springBody = keyKiller.springTransform.GetComponentNoAlloc<Rigidbody>();
        // Offsets the pause so the first move waits firstMoveDelay seconds of ready time: with
        // pauseTime 1 and firstMoveDelay 3 the timer starts at -2 and must climb past 1.
        pauseTimer = pauseTime - firstMoveDelay;

        if (stopAtTarget2WhenThisKeySwitchActivates)
        {
            stopAtTarget2WhenThisKeySwitchActivates.switchOn += StopAtTarget2WhenThisKeySwitchActivates_switchOn;
        }
    }

    void StopAtTarget2WhenThisKeySwitchActivates_switchOn()
    {
        stopAtTarget2 = true;
    }

    public void SetLoad_StopAtTarget2()
    {
        // logic for when this object spawns without the key being caught (triggered by the load-sequence-handler)
        stopAtTarget2 = true;
    }

    private void MoveToTo1()
    {
        moveTo1 = true;
        forceDir = -(target1.position - transform.position).normalized;

        // Restarting the ease-in makes the new leg start from zero speed; easeTimer only grows
        // when useEaseInTimer is on.
        if (easeTimer > 0f)
            easeTimer = 0f;
    }

    private void MoveToTo2()
    {
        moveTo1 = false;
        forceDir = -(target2.position - transform.position).normalized;

        if (easeTimer > 0f)
            easeTimer = 0f;
    }

    void Update()
    {
        if (terminated)
            return;

        if (orbSwitchWithCover)
        {
            // With a covered switch the target is polled from the orb container every frame, so
            // this also overrides any auto-reversal that disagrees with the orb state.
            if (orbSwitchWithCover.orbContainer.OrbFullyInPlace() && moveTo1)
            {
                MoveToTo2();
            }
            else if (!orbSwitchWithCover.orbContainer.OrbFullyInPlace() && !moveTo1)
            {
                MoveToTo1();
            }

            var isKeytCatched = keyKiller.GetState() == KeyKiller.KeyKillerState.keycatched;

            // Reset, then add this frame's delta, so the count is the time since the last frame
            // the key was caught.
            if (isKeytCatched)
                timeSinceKeyGrabbed = 0;

            timeSinceKeyGrabbed += Time.deltaTime;
            
            if (coverInitialClosed && keyKiller.GetState() == KeyKiller.KeyKillerState.keycatched)
            {
                coverInitialClosed = false;
            }
            
            // The cover closes while a key is caught and reopens 2.35 s after the last catch,
            // unless it started closed and no key has been caught yet.
            if (isKeytCatched && orbSwitchWithCover.IsOpen())
            {
                orbSwitchWithCover.Close();
            }
            else if (!coverInitialClosed && timeSinceKeyGrabbed > 2.35f && !orbSwitchWithCover.IsOpen())
            {
                orbSwitchWithCover.Open();
            }
        }

        float dt = Time.deltaTime;
        float hackSpeed = dt;
        bool moved = false;

        if (keyKiller.GetState() == KeyKiller.KeyKillerState.ready)
        {
            pauseTimer += Time.deltaTime;
        }

        if (pauseTimer > pauseTime)
        {
            if (useEaseInTimer)
            {
                easeTimer += dt;
                // Speed ramps linearly from 0 to full over easeInTime: with 0.75 s and easeTimer
                // 0.3 the step is 0.4 of normal.
                float easeFrac = Mathf.InverseLerp(0, easeInTime, easeTimer);
                hackSpeed *= easeFrac;
            }

            if (!amberPauseActivated)
            {
                // Either killer's amber going off starts a slow-down; this is checked only while
                // the pause has expired.
                if (keyKiller.AmberIsOff() || (secondaryKiller != null && secondaryKiller.AmberIsOff()))
                {
                    amberPauseActivated = true;
                    amberPauseTimer = 0f;
                }
            }

            float fracAmberPause = 1.0f;
            
            if (amberPauseActivated)
            {
                amberPauseTimer += Time.deltaTime;

                // Speed stays zero for 0.4 s plus extraAmberPauseTime, then ramps to full by 3.75
                // s plus the same extra; with no extra time, 2.075 s gives 0.5.
                fracAmberPause = Mathf.InverseLerp(0.4f + extraAmberPauseTime, 3.75f + extraAmberPauseTime, amberPauseTimer);
                
                // After 6 s the flag clears, so if amber is still off, the next frame starts
                // another pause.
                if (amberPauseTimer > 6f)
                {
                    amberPauseActivated = false;
                }
            }

            if (moveTo1)
            {
                transform.position = Vector3.MoveTowards(transform.position, target1.position, moveSpeed * hackSpeed * fracAmberPause);

                // Arrival means being within about 0.224 units (0.05 squared) after this frame's
                // step; until then moved stays true and no reversal happens.
                if ((transform.position - target1.position).sqrMagnitude > 0.05f)
                    moved = true;
            }
            else
            {
                transform.position = Vector3.MoveTowards(transform.position, target2.position, moveSpeed * hackSpeed * fracAmberPause);

                if ((transform.position - target2.position).sqrMagnitude > 0.05f)
                    moved = true;
            }
        }

        // Arrived with auto-move on, the killer ready and the pause expired: either stop for good
        // or reverse.
        if (!moved && autoMoveWhenActive && keyKiller.GetState() == KeyKiller.KeyKillerState.ready && pauseTimer > pauseTime)
        {
            // Reaching target2 after stopAtTarget2 was set makes every later Update return at once
            // and cuts the spring body's drag to 40%.
            if (!moveTo1 && stopAtTarget2)
            {
                terminated = true;
                springBody = keyKiller.springTransform.GetComponentNoAlloc<Rigidbody>();
                springBody.drag *= 0.4f;
                return;
            }

            moveTo1 = !moveTo1;

            // The pause between legs is only restarted when ease-in has run; without
            // useEaseInTimer, easeTimer stays 0, so the mover reverses with no pause.
            if (easeTimer > 0f)
            {
                easeTimer = 0f;
                pauseTimer = 0f;
            }
        }
    }
}

public class KeyKillerMoverStation : MonoBehaviour 
{
    public OrbSwitch orbSwitch;

    public OrbSwitchForLiftAnimation orbSwitchWithCover;

    public Animator animator;
    public Renderer eye;

    private int _activate = Animator.StringToHash("_activate");
    private int _deactivate = Animator.StringToHash("_deactivate");

    private Color eyeStartColor;
    private Material eyeMaterialInstance;

    private bool isActive;
    private Color colorWhenDetach;
    private float timer;

    void Awake()
    {
        animator.keepAnimatorStateOnDisable = true;
    }
    
    void Start()
    {
        if (orbSwitch)
        {
            orbSwitch.orbAttached += OnOrbAttached; 
            orbSwitch.orbDetached += OnOrbDetached;
        }

        if (eye != null)
        {
            // A private copy of the eye material lets this station recolour its eye without
            // touching other renderers that share the original.
            eyeMaterialInstance = new Material(eye.sharedMaterial); 
            eye.sharedMaterial = eyeMaterialInstance;

            eyeStartColor = eyeMaterialInstance.color;
        }
    }

    void OnOrbAttached()
    {
        animator.SetTrigger(_activate);

        // The eye takes the attached orb's colour, read from the plain switch if one is set,
        // otherwise from the covered switch's container.
        if (orbSwitch && eyeMaterialInstance != null)
        {
            eyeMaterialInstance.color = orbSwitch.GetOrbInSwitch().color;
        }
        else if (orbSwitchWithCover && eyeMaterialInstance != null)
        {
            eyeMaterialInstance.color = orbSwitchWithCover.orbContainer.GetOrb().color;
        }
        
        isActive = true;
    }

    void OnOrbDetached()
    {
        animator.SetTrigger(_deactivate);
        isActive = false;

        // The colour at detach is where the fade back in Update starts.
        colorWhenDetach = eyeMaterialInstance != null ? eyeMaterialInstance.color : eyeStartColor;
        timer = 0;
    }

    void Update()
    {
        if (orbSwitchWithCover)
        {
            // The covered switch is polled; the attach and detach handlers run only when the
            // container's fully-in-place state differs from isActive, so each fires once per
            // change.
            if (!isActive && orbSwitchWithCover.orbContainer.OrbFullyInPlace())
            {
                OnOrbAttached();
            }
            else if (isActive && !orbSwitchWithCover.orbContainer.OrbFullyInPlace())
            {
                OnOrbDetached();
            }
        }
        
        if (!isActive && timer < 1.0f)
        {
            timer += Time.deltaTime;

            if (eyeMaterialInstance != null)
            {
                // The blend factor is timer*3, so the eye is back at its start colour after about
                // 0.33 s; timer 0.1 is 30% of the way, and Lerp clamps the rest of the 1 s window.
                eyeMaterialInstance.color = Color.Lerp(colorWhenDetach, eyeStartColor, timer * 3.0f);
            }
        }
    }
}

public class KeyKillerWakeUp : MonoBehaviour
{
    public KeyKiller keyKiller;
    
    public bool triggerWakeUpWithoutKey;
    public bool openAllKeyKillersAssociatedWithSpawnPoint = true;

    private bool killerAwokened;
    
	void Start () {
		
	}
    
    void OnTriggerEnter(Collider coll)
    {
        // Fires at most once, only for the player's collider and only before the killer is
        // initialized; the player must have a key following unless triggerWakeUpWithoutKey is set.
        if (!killerAwokened && !keyKiller.IsInitialized() && coll == Globals.player.collider)
        {
            if (Globals.player.GetKeyFollowingPlayer() != null
                || triggerWakeUpWithoutKey)
            {
                killerAwokened = true;
                
                if (openAllKeyKillersAssociatedWithSpawnPoint)
                {
                    keyKiller.keySpawnPoint.OpenAllKillers();
                }
                else
                {
                    keyKiller.OpenKiller();
                }
            }
        }
    }
}

public class KeyPathToDoor : MonoBehaviour
{
    public KeyDoorTrigger keyDoorTrigger;
    
    public Transform keyReceiverPos;
    public OrbSwitchForLiftAnimation[] orbSwitchesWithCoverToOpen;

    public bool newIridescence;
    private static readonly int iridecenceAmpId = Shader.PropertyToID("_IridecenceAmplitude");
    private static readonly int iridecenceSpecAmpId = Shader.PropertyToID("_IridecenceSpectrum_Amplitude");

    private static readonly int emissionColorId = Shader.PropertyToID("_EmissionColor");

    private Renderer[] tilesRenderers;
    private float[] tileDistances;
    private bool _isLerping;
    private float minTileDistance;

    [Space] public UniverseEvent evtActivate;
    public UniverseEvent evtPulse;
    
    private float activationTime = -1f;
    private MaterialPropertyBlock propertyBlock;



    private float pulseIntensityOld = -1;
    private Color defaultEmmissionColor;

    void Awake()
    {
        tilesRenderers = GetComponentsInChildren<Renderer>();
        tileDistances = new float[tilesRenderers.Length];
        minTileDistance = float.MaxValue;
        
        for (int i = 0; i < tilesRenderers.Length; i++)
        {
            // Each tile's distance to the key receiver, and the nearest such distance, set the
            // delay of the wave that runs outward along the path.
            tileDistances[i] = ((tilesRenderers[i].transform.position - keyReceiverPos.position).magnitude);
            minTileDistance = Mathf.Min(tileDistances[i], minTileDistance);
        }

        propertyBlock = new MaterialPropertyBlock();
        defaultEmmissionColor = propertyBlock.GetColor(emissionColorId);
    }

    void Start()
    {
        ResetTileMaterial();
    }

    private float lerpTimer;

    private bool _lerpBackDown;
    private bool isPulsing;

    public void FadePathBackToNormal()
    {
        _lerpBackDown = true;
    }

    void Update()
    {
        if (_isLerping)
        {
            lerpTimer += Time.deltaTime;
            
            float minFrac = float.MaxValue;

            for (int i = 0; i < tilesRenderers.Length; i++)
            {
                // The delay is 0.085 s per unit beyond the nearest tile: a tile 10 units farther
                // starts 0.85 s later.
                float tileSpecDelayFrac = (tileDistances[i] - minTileDistance) * 0.085f;

                // Each tile fades in between 0.16 s and about 0.71 s after its delay; the nearest
                // tile is done at 0.71 s, the 10-unit one at about 1.56 s.
                float frac = Mathf.InverseLerp(0.16f, 0.710001f, lerpTimer - tileSpecDelayFrac);
                minFrac = Mathf.Min(minFrac, frac);

                propertyBlock.SetFloat(iridecenceAmpId, frac * 4f);
                propertyBlock.SetVector(iridecenceSpecAmpId, new Vector2(frac, frac * 4f));
                
                // Before its delay a tile keeps the default emission; after it, the tile flashes
                // white and dims as its iridescence rises.
                if (lerpTimer - tileSpecDelayFrac > 0)
                {
                    propertyBlock.SetColor(emissionColorId, Color.white * (1f - frac));
                }
                else
                {
                    propertyBlock.SetColor(emissionColorId, defaultEmmissionColor);
                }
                
                tilesRenderers[i].SetPropertyBlock(propertyBlock);
            }

            // Once the last tile is done, the path switches to pulsing and notifies the door
            // trigger, or, only when there is none, opens the listed covered switches.
            if (minFrac >= 1f)
            {
                _isLerping = false;
                isPulsing = true;

                if (keyDoorTrigger)
                {
                    keyDoorTrigger.PathFinished();
                }
                else if(orbSwitchesWithCoverToOpen.Length > 0)
                {
                    for (var i = 0; i < orbSwitchesWithCoverToOpen.Length; i++)
                    {
                        orbSwitchesWithCoverToOpen[i].Open();
                    }
                }

                lerpTimer = 0f;
            }
        }


        if (isPulsing)
        {
            // loopTimer starts at -0.25 and advances at 0.8 per second, so the first pulse waits
            // about 0.31 s after the fill-in ends.
            loopTimer += Time.deltaTime * tweak_pulseSpeedScale;

            if (loopTimer > 0f)
            {
                float maxPulseIntensity = float.MinValue;
                
                for (int i = 0; i < tilesRenderers.Length; i++)
                {
                    float tileSpecDelayFrac = (tileDistances[i] - minTileDistance) * 0.085f;

                    float pulseIntensity = Mathf.Sin(loopTimer * 3f - tileSpecDelayFrac * tweak_pulseÉachPieceDelayFactor);
                    // Tiles glow only while their sine is above 0.6, reaching 0.4 white at 0.95;
                    // the per-tile phase lag makes the glow travel outward.
                    float emScalar = tweak_pulseIntensity * Mathf.InverseLerp(tweak_minFracPulseWidth, 0.95f, Mathf.Max(0, pulseIntensity));
                    maxPulseIntensity = Mathf.Max(maxPulseIntensity, emScalar);

                    float overlayScalar = 0;

                    propertyBlock.SetFloat(iridecenceAmpId, (1f - overlayScalar) * 4f);
                    propertyBlock.SetVector(iridecenceSpecAmpId, new Vector2(1f - overlayScalar, (1f - overlayScalar) * 4f));

                    propertyBlock.SetColor(emissionColorId, Color.white * emScalar);
                    tilesRenderers[i].SetPropertyBlock(propertyBlock);

                    if (i == 0)
                    {
                        // The pulse event follows tile 0's upward zero crossing of the sine and is
                        // held back in the first second after ActivatePath.
                        if ((Time.time - activationTime > 1f && pulseIntensityOld <= 0.0f && pulseIntensity > 0.0f))
                        {
                            UniverseEvent.Trigger(evtPulse, this, "[unknown]");
                        }

                        pulseIntensityOld = pulseIntensity;
                    }
                }

                if (_lerpBackDown)
                {
                    // Fading back waits for a frame where no tile glows, so pulsing never stops
                    // mid-glow.
                    if (maxPulseIntensity <= 0)
                    {
                        isPulsing = false;
                        lerpTimer = 0f;
                    }
                }
            }
        }
        
        if (!_isLerping && !isPulsing && _lerpBackDown)
        {
            lerpTimer += Time.deltaTime;

            float minFrac = float.MaxValue;
            
            for (int i = 0; i < tilesRenderers.Length; i++)
            {
                float tileSpecDelayFrac = (tileDistances[i] - minTileDistance) * 0.085f;

                // The fade-out uses the same per-tile delay over a longer window, 0.16 to about
                // 1.71 s, removing iridescence and emission.
                float frac = Mathf.InverseLerp(0.16f, 1.710001f, lerpTimer - tileSpecDelayFrac);
                minFrac = Mathf.Min(minFrac, frac);

                propertyBlock.SetFloat(iridecenceAmpId, (1f - frac) * 4f);
                propertyBlock.SetVector(iridecenceSpecAmpId, new Vector2(1f - frac, (1f - frac) * 4f));

                propertyBlock.SetColor(emissionColorId, Color.clear);

                tilesRenderers[i].SetPropertyBlock(propertyBlock);
            }

            if (minFrac >= 1f)
            {
                _lerpBackDown = false;

                lerpTimer = 0f;
            }
        }
    }

    public void ActivatePath()
    {
        _isLerping = true;
        lerpTimer = 0f;
        
        UniverseEvent.Trigger(evtActivate, this, "[unknown]");
        // Recorded so pulse events are suppressed for one second after activation.
        activationTime = Time.time;
    }

    void ResetTileMaterial()
    {
        propertyBlock.SetFloat(iridecenceAmpId, 0f);
        propertyBlock.SetVector(iridecenceSpecAmpId, Vector2.zero);
            
        propertyBlock.SetColor(emissionColorId, Color.clear);
        
        for (int i = 0; i < tilesRenderers.Length; i++)
        {
            tilesRenderers[i].SetPropertyBlock(propertyBlock);
        }
    }

    private float loopTimer = -0.25f;
    private float tweak_pulseSpeedScale = 0.8f;
    private float tweak_pulseÉachPieceDelayFactor = 1.4f;
    private float tweak_minFracPulseWidth = 0.6f;
    private float tweak_pulseIntensity = 0.4f;

    public bool IsPulsing()
    {
        return isPulsing;
    }
}
