/*
 * Runs a two-plate puzzle: standing on both pressure plates charges a row of three lights per
 * side, and once both rows are full the plates lock, the lights blink, the seal opens, the moon
 * ancestor (if set) floats to its target and the bridge door is removed. Start subscribes to the
 * plate events, gives each light renderer its own material copy, and checks save data to jump
 * straight to the finished layout. The plate callbacks only set flags. Update drives the state
 * machine idle → platesInProgress → allActive → opening → fnished, and moves the camera during the
 * last two timed states.
 */
using DG.Tweening;
using UnityEngine;

public class Tel_SecretWithOrbBotLogic : MonoBehaviour
{
    public PressurePlate pressurePlateLeft;
    public PressurePlate pressurePlateRight;
    public MoonChargeDevice moonChargeDevice;
	
    /// <summary>
    /// Receives the camera modifier that Start creates; Update writes zoom and offset into that
    /// modifier.
    /// </summary>
    public CameraBlendBoxTranslateFromPivot camPivot;
	
    [Space]
    public MoonAncestor moonAncestor;
    
    public Transform moonAncestorTarget;
    /// <summary>
    /// Maps the normalized opening time (0..1 over bridgeDoorOpenTime) to the lerp fraction between
    /// the ancestor's start position and moonAncestorTarget.
    /// </summary>
    public AnimationCurve moonAncestorFloatUpCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    /// <summary>
    /// Seconds after the opening state begins until the door is disabled and the state becomes
    /// fnished; it is also the length of the float-up lerp.
    /// </summary>
    public float bridgeDoorOpenTime = 8.25f;
	
    /// <summary>
    /// UpdateLights indexes entries 0, 1 and 2, so each array needs at least three renderers;
    /// lightRenderersLeft[0] also supplies the on colors for both sides.
    /// </summary>
    public Renderer[] lightRenderersLeft;
    public Renderer[] lightRenderersRight;
    /// <summary>
    /// Evaluated with the seconds spent in allActive; 0 gives the normal on color and 1 gives
    /// white.
    /// </summary>
    public AnimationCurve blinkCurve;
    public Animator sealAnimator;
    public GameObject bridgeDoor;
    [Space]
    public ParticleSystem[] openParticles;
    [Space]
    public AudioSourceController secretSolvedAudioEvent;
    public AudioSourceController lightOnAudioEvent;
    public AudioSourceController lightOffAudioEvent;
    
    [Space]
    public RumbleSettings rumbleOpen;
	
    private AudioParameter lightOnSequenceParam;
    private AudioParameter lightOffSequenceParam;
    /// <summary>
    /// Sent to the audio parameter before each light sound, then raised by one for each on sound
    /// and lowered by one for each off sound; it is never reset.
    /// </summary>
    private int lightSeqNumber;
	
    private bool solvedSoundPlayed;
	
    private Material[] matInstancesLeft;
    private Material[] matInstancesRight;
	
    private bool leftPlateActive;
    private bool rightPlateActive;
	
    private MyState myState;
    private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
    /// <summary>
    /// Seconds spent in the current timed state; it is set back to 0 when allActive hands over to
    /// opening.
    /// </summary>
    private float stateTimer;
    private Vector3 _moonAncestorStartPos;
	
    private ExternalCameraBlendBoxModifier boxModifier;

    private Color onColor;
    private Color onColor_color;
    /// <summary>
    /// Charge per side, kept in 0..1 by MoveTowards.
    /// </summary>
    private float leftChargeFrac;
    private float rightChargeFrac;
    /// <summary>
    /// Only advances during allActive and opening, and is never reset, so the camera tween runs
    /// once.
    /// </summary>
    private float cameraTimer;
    
    private enum MyState
    {
        idle,
        platesInProgress,
        allActive,
        opening,
        fnished
    }
    
    void Start()
    {
        pressurePlateLeft.plateDown += PressurePlateLeft_plateDown;
        pressurePlateLeft.plateUp += PressurePlateLeft_plateUp;

        pressurePlateRight.plateDown += PressurePlateRoght_plateDown;
        pressurePlateRight.plateUp += PressurePlateRoght_plateUp;

        // Read before the renderers are switched to copies, so both colors come from the original
        // material.
        onColor = lightRenderersLeft[0].sharedMaterial.GetColor(EmissionColor);
        onColor_color =  lightRenderersLeft[0].sharedMaterial.GetColor(BaseColor);
        matInstancesLeft = new Material[lightRenderersLeft.Length];
        for (int i = 0; i < lightRenderersLeft.Length; i++)
        {
            // The copy lets later SetColor calls change only this renderer and not every user of
            // the shared asset.
            matInstancesLeft[i] = new Material(lightRenderersLeft[i].sharedMaterial);
            lightRenderersLeft[i].sharedMaterial = matInstancesLeft[i];
            // Lights start unlit: no emission and half-strength base color, the same values
            // UpdateLights gives at a charge of 0.
            matInstancesLeft[i].SetColor(EmissionColor, Color.black);
            matInstancesLeft[i].SetColor(BaseColor, onColor_color * 0.5f);
        }
        
        matInstancesRight = new Material[lightRenderersRight.Length];
        for (int i = 0; i < lightRenderersRight.Length; i++)
        {
            matInstancesRight[i] = new Material(lightRenderersRight[i].sharedMaterial);
            lightRenderersRight[i].sharedMaterial = matInstancesRight[i];
            matInstancesRight[i].SetColor(EmissionColor, Color.black);
            matInstancesRight[i].SetColor(BaseColor, onColor_color * 0.5f);
        }

        bridgeDoor.SetActive(true);
        
        lightOnSequenceParam = new AudioParameter(lightOnAudioEvent, "tel_secretLightSeq", this);
        lightOffSequenceParam = new AudioParameter(lightOffAudioEvent, "tel_secretLightSeq", this);
        
        // Keeps the seal's open pose if the animator is disabled and enabled again.
        sealAnimator.keepAnimatorStateOnDisable = true;
        _moonAncestorStartPos = moonAncestor.transform.position;
        // A secret already recorded as found skips the puzzle and goes straight to the end layout.
        if (Welbelor.Save.SaveSystem.Instance.GameProgressSave.savedData.WasSecretFound(moonChargeDevice.secret))
        {
            LoadFinished();
        }
        else
        {
            myState = MyState.idle;
        }
        
        // Added in every state; Update only writes to it during allActive and opening, so the
        // camera is not moved before then.
        boxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        
        camPivot.AddExternalModifier(boxModifier);
    }
    
    /// <summary>
    /// Applies the end result at once, with no timers, sounds or particles.
    /// </summary>
    void LoadFinished()
    {
        // secret already found in a previous session
        bridgeDoor.SetActive(false);
        // A zero-length cross-fade jumps directly to the open state.
        sealAnimator.CrossFade("open", 0f); 
        
        if (moonAncestor != null && moonAncestorTarget != null)
        {
            moonAncestor.transform.position = moonAncestorTarget.position;
        }
		
        pressurePlateLeft.Lock();
        pressurePlateRight.Lock();
        
        myState = MyState.fnished;
    }

    /// <summary>
    /// Pressing a plate only starts charging; releasing it never changes the state, and Update
    /// returns to idle once both charges have drained.
    /// </summary>
    private void PressurePlateLeft_plateDown()
    {
        leftPlateActive = true;

        if (myState == MyState.idle)
            myState = MyState.platesInProgress;
    }

    private void PressurePlateLeft_plateUp()
    {
        leftPlateActive = false;
    }

    private void PressurePlateRoght_plateDown()
    {
        rightPlateActive = true;

        if (myState == MyState.idle)
            myState = MyState.platesInProgress;
    }

    private void PressurePlateRoght_plateUp()
    {
        rightPlateActive = false;
    }

    /// <summary>
    /// Splits the 0..1 charge into three bands, one per light. For example, 0.5 gives light 0 a
    /// fraction of 1, light 1 about 0.52 ((0.5−0.33)/0.33) and light 2 a fraction of 0.
    /// </summary>
    private void UpdateLights(Material[] matInstances, float activeFrac)
    {
        // first light
        float frac = Mathf.InverseLerp(0f, 0.33f, activeFrac);
        matInstances[0].SetColor(EmissionColor,  onColor * frac);
        matInstances[0].SetColor(BaseColor, Color.Lerp(onColor_color * 0.5f, onColor_color, frac));
        
        // second light
        frac = Mathf.InverseLerp(0.33f, 0.66f, activeFrac);
        matInstances[1].SetColor(EmissionColor, onColor * frac );
        matInstances[1].SetColor(BaseColor, Color.Lerp(onColor_color * 0.5f, onColor_color, frac));
        
        // third light
        frac = Mathf.InverseLerp(0.66f, 1f, activeFrac);
        matInstances[2].SetColor(EmissionColor, onColor * frac );
        matInstances[2].SetColor(BaseColor, Color.Lerp(onColor_color * 0.5f, onColor_color, frac));
    }
    
    /// <summary>
    /// Every light gets the same emission, from the on color at blinkFrac 0 to white at 1.
    /// </summary>
    private void UpdateLightsActive(Material[] matInstances, float blinkFrac)
    {
        Color c = Color.Lerp(onColor, Color.white, blinkFrac);
        for (int i = 0; i < matInstances.Length; i++)
        {
            matInstances[i].SetColor(EmissionColor, c);
        }
    }

    /// <summary>
    /// Starts from white, not from the last blink color, so the fade begins at full white.
    /// </summary>
    private void UpdateLightsFadeOut(Material[] matInstances, float fadeOutFrac)
    {
        Color c = Color.Lerp(Color.white, Color.black, fadeOutFrac);
        for (int i = 0; i < matInstances.Length; i++)
        {
            matInstances[i].SetColor(EmissionColor, c);
        }
    }
    
    void Update()
    {
        if (myState == MyState.allActive || myState == MyState.opening)
        {
            // camera
            cameraTimer += Time.deltaTime;
            
            // The zoom eases in over 2.5 s; at 1.25 s InverseLerp gives 0.5, SmoothStep keeps 0.5,
            // and the zoom is 0.25.
            float tweenIn = Mathf.InverseLerp(0f, 2.5f, cameraTimer);
            tweenIn = Mathf.SmoothStep(0f, 1f, tweenIn);
            
            boxModifier.externalZoom = 0.5f * tweenIn;
            
            // A flat vector from the player to the device, clamped to length 12 (144 is 12²). At
            // full tween the offset is at most 12 × 0.2 = 2.4 units.
            Vector3 _dir = (this.moonChargeDevice.transform.position - Globals.player.transform.position);
            _dir.y = 0f;
            if ((_dir.sqrMagnitude) > 144f)
            {
                _dir = _dir.normalized * 12f;
            }
            boxModifier.externalOffset = _dir * 0.2f * tweenIn;
        }

        switch (myState)
        {
            default:
                break;
            case MyState.platesInProgress:
            {
                // Values from the previous frame, used below to find threshold crossings.
                float prevLeftChargrFrac = leftChargeFrac;
                float prevRightChargrFrac = rightChargeFrac;
                
                if (leftPlateActive)
                {
                    // At 2.5 per second a side goes from empty to full in 0.4 s.
                    leftChargeFrac = Mathf.MoveTowards(leftChargeFrac, 1f, Time.deltaTime * 2.5f);
                }
                else
                {
                    leftChargeFrac = Mathf.MoveTowards(leftChargeFrac, 0f, Time.deltaTime * 2.5f);
                }
                
                if (rightPlateActive)
                {
                    rightChargeFrac = Mathf.MoveTowards(rightChargeFrac, 1f, Time.deltaTime * 2.5f);
                }
                else
                {
                    rightChargeFrac = Mathf.MoveTowards(rightChargeFrac, 0f, Time.deltaTime * 2.5f);
                }
                
                // This check runs before UpdateLights, so the lights are drawn dark on the frame
                // the state falls back to idle.
                if (leftChargeFrac <= 0f && rightChargeFrac <= 0f)
                {
                    myState = MyState.idle;
                }
                
                if (leftChargeFrac >= 1f && rightChargeFrac >= 1f)
                {
                    // Locking both plates means their charges stay full from here on; the lights
                    // are taken over by UpdateLightsActive.
                    myState = MyState.allActive;
                    pressurePlateLeft.Lock();
                    pressurePlateRight.Lock();
                }
            
                UpdateLights(matInstancesLeft, leftChargeFrac);
                UpdateLights(matInstancesRight, rightChargeFrac);
                
                // audio
                // play up
                // test each fraction
                if ((prevLeftChargrFrac < 0.33f && leftChargeFrac >= 0.33f) ||  (prevLeftChargrFrac < 0.66f && leftChargeFrac >= 0.66f) ||  (prevLeftChargrFrac < 0.99f && leftChargeFrac >= 0.99f) )
                {
                    // One sound per side per frame, even if a long frame crosses more than one
                    // threshold.
                    PlayLightOnSound();
                }
                if ((prevRightChargrFrac < 0.33f && rightChargeFrac >= 0.33f) ||  (prevRightChargrFrac < 0.66f && rightChargeFrac >= 0.66f) ||  (prevRightChargrFrac < 1f && rightChargeFrac >= 1f) )
                {
                    PlayLightOnSound();
                }
                
                // play down
                if ((prevLeftChargrFrac > 0.33f && leftChargeFrac <= 0.33f) ||  (prevLeftChargrFrac > 0.66f && leftChargeFrac <= 0.66f) ||  (prevLeftChargrFrac > 0.99f && leftChargeFrac <= 0.99f) )
                {
                    // Off sounds mirror the on sounds as a charge falls back through the
                    // thresholds.
                    PlayLightOffSound();
                }
                if ((prevRightChargrFrac > 0.33f && rightChargeFrac <= 0.33f) ||  (prevRightChargrFrac > 0.66f && rightChargeFrac <= 0.66f) ||  (prevRightChargrFrac > 0.99f && rightChargeFrac <= 0.99f) )
                {
                    PlayLightOffSound();
                }
            }
            break;
            case MyState.allActive:
            {
                // stateTimer starts at 0 here, because nothing changes it before this state.
                stateTimer += Time.deltaTime;

                float blinkFrac = blinkCurve.Evaluate(stateTimer);
                
                UpdateLightsActive(matInstancesLeft, blinkFrac);
                UpdateLightsActive(matInstancesRight, blinkFrac);
                // Called every frame in this state, but the flag inside lets the sound play only
                // once.
                PlaySolvedAudioSequence();
                
                // After 1.2 s of blinking the seal opens, the rumble and particles start, and the
                // timer restarts for the opening state.
                if (stateTimer > 1.2f)
                {
                    myState = MyState.opening;
                    sealAnimator.SetTrigger("_openSeal");
                    RumbleManager.Rumble(rumbleOpen, gameObject);
    
                    foreach (var _particle in openParticles)
                    {
                        _particle.Play();
                    }

                    stateTimer = 0f;
                }
                
            }
                break;
            case MyState.opening:
            {
                stateTimer += Time.deltaTime;

                // The lights stay white for 3 s into opening, then fade to black by 5 s.
                float fadeOutFrac = Mathf.InverseLerp(3f, 5f, stateTimer);
                
                UpdateLightsFadeOut(matInstancesLeft, fadeOutFrac);
                UpdateLightsFadeOut(matInstancesRight, fadeOutFrac);
                
                
               if (moonAncestor != null && moonAncestorTarget != null)
               {
                    // This crossing test is true on exactly one frame, the one where the timer
                    // passes 1.25 s, so FloatUp is played once.
                    if (stateTimer - Time.deltaTime < 1.25f && stateTimer >= 1.25f)
                    {
                        moonAncestor.animator.Play("FloatUp");
                    }
                    
                    // With the default 8.25 s and an ease-in-out curve, at 4.125 s the input is
                    // 0.5 and the curve gives 0.5, which places the ancestor halfway to the
                    // target.
                    float pos = moonAncestorFloatUpCurve.Evaluate(Mathf.InverseLerp(0f, bridgeDoorOpenTime, stateTimer));
                    
                    moonAncestor.transform.position = Vector3.Lerp(_moonAncestorStartPos, moonAncestorTarget.position, pos);
                }

                // fully open
                if (stateTimer >= bridgeDoorOpenTime)
                {
                    bridgeDoor.SetActive(false);
                    if (moonAncestor != null && moonAncestorTarget != null)
                    {
                        // Snaps the ancestor to the exact target, since the last lerp frame may
                        // stop short of it.
                        moonAncestor.transform.position = moonAncestorTarget.position;
                    }
                    myState = MyState.fnished;
                }
            }
                break;
            case MyState.idle:
                break;
        }
        
        
    }
    
    private void PlaySolvedAudioSequence()
    {
        if (!solvedSoundPlayed)
        {
            solvedSoundPlayed = true;
            Audio.Play(secretSolvedAudioEvent, this);
        }
    }

    /// <summary>
    /// Sets the parameter to the current counter, plays, then raises the counter. Three on sounds
    /// use 0, 1 and 2; an off sound after them uses 3 and brings the counter back to 2.
    /// </summary>
    private void PlayLightOnSound()
    {
        lightOnSequenceParam.Set(lightSeqNumber);
        Audio.Play(lightOnAudioEvent, this);
        lightSeqNumber++;
    }
    
    private void PlayLightOffSound()
    {
        lightOffSequenceParam.Set(lightSeqNumber);
        Audio.Play(lightOffAudioEvent, this);
        lightSeqNumber--;
    }
}
