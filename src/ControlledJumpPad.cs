/*
 * Runs a jump pad as a state machine that Update dispatches on each frame. In IdleAndCharge, an
 * activation from a pressure plate or an outside caller builds a charge over chargeDuration, shown
 * on the rings, the camera zoom and the animator. At full charge it launches whoever is in the
 * trigger, with the player taking priority over an orb bot. Jump then waits for that body to land,
 * and Landed fades the rings and zoom back before re-arming the pad. The trigger forwarders keep
 * the inside flags current, and each ring gets its own material copy so its emission color can be
 * set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class ControlledJumpPad : MonoBehaviour, iStompable
{
  /// <summary>
  /// Update switches on these values; _myState starts at its default, IdleAndCharge.
  /// </summary>
  public enum MyState
  {
    IdleAndCharge,
    FloatUp,
    Jump,
    Landed,
  }

    public Color ringChargedColor = Color.white;
    public Color ringColor = Color.black;
    public CollisionEvents triggerEnter;
    public CollisionEvents triggerExit;
    public List<Renderer> chargeRings;
    public CameraBlendBoxTranslateFromPivot cameraZonePivot;
    public Animator jumpPadAnimator;
    public AnimationCurve chargeAnimatorCurve;
    public bool unlockPressurePlateAfterJump = true;
    [Space]
    public RumbleSettings rumbleLaunch;
    public GameObject customCollider;
    [Header("Audio")]
    public AudioSourceController audioCharge;
    public AudioSourceController resetAud;
    AudioParameter paramCharge;

    public UniverseEvent evtPlayerIsOn;
    public UniverseEvent evtPlayerIsOff;
    public UniverseEvent evtPlayerWalkOff;
    public UniverseEvent evtPlayerLaunch;
    public UniverseEvent evtPlayerLaunchQuiet;

    [Header("Player Land Audio")]
    public AudioSourceController landAud;
    AudioParameter landMaterialParam;
    bool landAudHasPlayed = false;
    public AudioMaterial.Material landMaterial;
    bool hasPlayerLaunched = false;

    [Space]
    public bool scaleJumpIfPlayerIsAtBack = false;
    public bool scaleJumpIfPlayerIsAFront = false;

    public PressurePlateInteractive pressurePlateInteractive;
    public PressurePlate pressurePlate;
    public ParticleSystem playerLandParticleSystem; 
    
    /// <summary>
    /// Parameter hashes are computed once for the animator calls; _launch hashes a state name for
    /// CrossFade rather than a parameter.
    /// </summary>
    static int _chargeAmount = Animator.StringToHash("_chargeAmount");
    static int _startCharge  = Animator.StringToHash("_startCharge");
    static int _cancelCharge = Animator.StringToHash("_cancelCharge");
    static int _jump         = Animator.StringToHash("_jump");
    static int _reset        = Animator.StringToHash("_reset");
    static int _launch       = Animator.StringToHash("Launch");

    /// <summary>
    /// Built in Start, one per ring and in the same order as chargeRings, so indices 0 to 3 pick
    /// the rings the update loops color.
    /// </summary>
    Material[] _chargeRingMaterialInstances;

    bool _playerInsideTrigger = false;
    bool _robotInsideTrigger  = false;
    bool _freezeInputLandActive = false;
    /// <summary>
    /// Seconds spent in Landed, reset to zero whenever UpdateJumpAnimation enters that state.
    /// </summary>
    float _landedTimer        = 0.0f;


    void Start()
    {
        jumpPadAnimator.keepAnimatorStateOnDisable = true;

        triggerEnter.OnTriggerEnterEvent += OnTriggerEnter;
        triggerExit. OnTriggerExitEvent  += OnTriggerExit;

        _chargeRingMaterialInstances = new Material[chargeRings.Count];
        for (int i = 0; i < chargeRings.Count; i++)
        {
            // Each renderer gets a private copy, so later SetColor calls recolor only this pad's
            // rings and not every renderer sharing the asset.
            _chargeRingMaterialInstances[i] = new Material(chargeRings[i].sharedMaterial);
            chargeRings[i].sharedMaterial = _chargeRingMaterialInstances[i];
        }

        if (pressurePlateInteractive)
        {
            // Both plate types route through OnActivatePad, which ignores presses while charging
            // or not ready.
            pressurePlateInteractive.plateDown += OnActivatePad;
        }

        if (pressurePlate)
        {
            pressurePlate.plateDown += OnActivatePad;
        }

        if (customCollider)
        {
            // Kept off until a launch turns it on; Landed turns it off again when the pad re-arms.
            customCollider.SetActive(false);
        }


        // Both parameters are created here, so ActivatePad and ActivatePadForced must not run
        // before Start.
        landMaterialParam = new AudioParameter(landAud, "material_type", this);

        paramCharge = new AudioParameter(audioCharge, "charge", this);
        _isReady = true;

        
        if (cameraZonePivot)
        {
            // The camera zone reads this runtime-added modifier; IdleAndCharge and Landed both
            // write its externalZoom.
            externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
            cameraZonePivot.AddExternalModifier(externalCameraBlendBoxModifier);
        }

        if (AudioGlobals.instance != null)
        {
            // Cached once for UpdateLandAudioMaterial, which checks the same instance before it
            // reads this array.
            materialParameters = AudioGlobals.instance.GetMaterialParameters();
        }
    }


    public MyState GetState()
    {
        return _myState;
    }


    void OnActivatePad()
    {
        // A plate press during a charge or before the pad re-arms does nothing; _isReady is
        // cleared by activation and set again only on reset.
        if (_isCharging || !_isReady)
        {
            return;
        }        
        ActivatePad();
    }

    /// <summary>
    /// Has no guard of its own, so a direct call restarts the charge timer from zero even in the
    /// middle of a charge.
    /// </summary>
    public void ActivatePad()
    {
        _isCharging = true;
        _isReady    = false;
        _timeCharging = 0.0f;
        jumpPadAnimator.SetTrigger(_startCharge);
        Audio.Play(audioCharge, this);
        paramCharge.Set(_chargeFrac);
    }

    /// <summary>
    /// In theory lets us start some of the animation in....
    /// </summary>
    public void ActivatePadForced(float launchOffset)
    {
        // Setting the timer to the full duration makes the next IdleAndCharge frame clamp
        // _chargeFrac to 1 and launch at once, with no charge sound. Offsets above 0.1 mark the
        // launch as quiet.
        _isCharging = true;
        _isReady = false;
        _timeCharging = chargeDuration;
        _chargeFrac = 1.0f;
        jumpPadAnimator.CrossFade(_launch, 0.1f, 0, launchOffset);
        launchQuiet = launchOffset > 0.1f;
        paramCharge.Set(_chargeFrac);
    }


    void OnTriggerEnter(Collider coll)
    {
        // Bots are checked first, so a collider under an OrbBot never counts as the player. Only
        // one bot is tracked: a second one entering replaces the first.
        Gameplay.OrbBot orbBot = coll.GetComponentInParent<Gameplay.OrbBot>();
        if (orbBot)
        {
            _robotInsideTrigger   = true;
            _robotOnTrigger       = orbBot;
            return;
        }

        if (coll == Globals.player.collider)
        {
            _playerInsideTrigger = true;
            UniverseEvent.Trigger(evtPlayerIsOn, this, "evtPlayerIsOn");
        }
    }


    void OnTriggerExit(Collider coll)
    {
        Gameplay.OrbBot orbBot = coll.GetComponentInParent<Gameplay.OrbBot>();
        if (orbBot)
        {
            _robotInsideTrigger = false;
            _robotOnTrigger     = null;
            return;
        }

        if (coll == Globals.player.collider)
        {
            _playerInsideTrigger = false;
            UniverseEvent.Trigger(evtPlayerIsOff, this, "evtPlayerIsOff");
        }
    }

    void UpdateLanded()
    {

        // Plays once per player launch, at the player's position on the first Landed frame, using
        // the material UpdateJumpAnimation set.
        if (hasPlayerLaunched && !landAudHasPlayed)
        {
            Audio.PlayAtTransform(landAud, Globals.player.transform, this);
            landAudHasPlayed      = true;
            hasPlayerLaunched     = false;
        }

        _landedTimer += Time.deltaTime;

        // Only a player landing sets this flag; input stays frozen until 0.35 s into Landed.
        if(_freezeInputLandActive && _landedTimer > 0.35f)
        {
            _freezeInputLandActive = false;
            Globals.player.UnFreeze();
        }
        
        float landedTime =_landedTimer;
        // fracDone steps from 0 to 1 between 0.25 s and 0.26 s. At 0.255 s it is 0.5, which puts
        // the zoom at 0.05 on its way from 0.1 to 0.
        float fracDone =  Mathf.InverseLerp(0.25f, 0.26f, landedTime);
        if (externalCameraBlendBoxModifier)
        {
            externalCameraBlendBoxModifier.externalZoom = 0.1f * (1.0f - fracDone);   
        }

        // Added new animation/behavior to the localchargerings due to the ControlledJumpPad Animation no longer including a floatable charging ring.
        for (int i = 0; i < _chargeRingMaterialInstances.Length; i++)
        {
            // The curve value is split into quarters, one per ring, and taken at 1 - fracDone so
            // the rings drain. A value of 0.6 lights rings 0 and 1 fully, gives ring 2
            // InverseLerp(0.5, 0.75, 0.6) = 0.4, and leaves ring 3 dark. Rings past index 3 stay
            // at ringColor.
            float chargeRingFrac = 0.0f;

            if (i == 0)
            {
                chargeRingFrac = Mathf.InverseLerp(0f, 0.25f, chargeRingsChargeCurve.Evaluate(1.0f - fracDone));
            }
            else if (i == 1)
            {
                chargeRingFrac = Mathf.InverseLerp(0.25f, 0.5f, chargeRingsChargeCurve.Evaluate(1.0f - fracDone));
            }
            else if (i == 2)
            {
                chargeRingFrac = Mathf.InverseLerp(0.5f, 0.75f, chargeRingsChargeCurve.Evaluate(1.0f - fracDone));
            }
            else if (i == 3)
            {
                chargeRingFrac = Mathf.InverseLerp(0.75f, 1f, chargeRingsChargeCurve.Evaluate(1.0f - fracDone));
            }

            _chargeRingMaterialInstances[i].SetColor("_EmissionColor", Color.Lerp(ringColor, ringChargedColor, chargeRingFrac));
        }

        // Waiting for the freeze to clear means a player landing re-arms after 0.35 s, while a bot
        // or empty landing re-arms at 0.26 s.
        if (fracDone >= 1.0f && !_freezeInputLandActive)
        {
            if (customCollider)
            {
                customCollider.SetActive(false);
            }

            _chargeFrac    = 0.0f;
            _hoverColorFrac = 0.0f;
            _myState       = ControlledJumpPad.MyState.IdleAndCharge;
            _isReady       = true;

            // Lets the plate be pressed again for the next launch.
            if (pressurePlateInteractive && unlockPressurePlateAfterJump)
            {
                pressurePlateInteractive.Unlock(true);
            }
        }
    }


    void UpdateIdleAndCharge()
    {
        // Ring 0 follows _hoverColorFrac here; the charge display uses rings 1 to 3.
        _chargeRingMaterialInstances[0].SetColor("_EmissionColor", Color.Lerp(ringColor, ringChargedColor, _hoverColorFrac));
        if (_isCharging)
        {
            _timeCharging += Time.deltaTime;
            // Lerp clamps, so the charge reaches exactly 1 once the timer passes chargeDuration.
            // With the default 3 s, 1.5 s of charging gives 0.5.
            _chargeFrac    = Mathf.Lerp(0.0f, 1.0f, _timeCharging / chargeDuration);
        }

        for (int i = 0; i < _chargeRingMaterialInstances.Length; i++)
        {
            float chargeRingFrac = 0;

            // Unlike Landed, the charge range is split 0 to 0.2, 0.2 to 0.66 and 0.66 to 1 across
            // rings 1 to 3.
            if (i == 1)
            {
                chargeRingFrac = Mathf.InverseLerp(0f, 0.2f, chargeRingsChargeCurve.Evaluate(_chargeFrac));
            }
            else if (i == 2)
            {
                chargeRingFrac = Mathf.InverseLerp(0.2f, 0.66f, chargeRingsChargeCurve.Evaluate(_chargeFrac));
            }
            else if (i == 3)
            {
                chargeRingFrac = Mathf.InverseLerp(0.66f, 1f, chargeRingsChargeCurve.Evaluate(_chargeFrac));
            }

            
            if (i != 0)
            {
                _chargeRingMaterialInstances[i].SetColor("_EmissionColor", Color.Lerp(ringColor, ringChargedColor, chargeRingFrac));
            }
            
        }

        if (externalCameraBlendBoxModifier)
        {
            externalCameraBlendBoxModifier.externalZoom = _chargeFrac;
        }

        if (_chargeFrac >= 1.0f)
        {
            if (externalCameraBlendBoxModifier)
            {
                externalCameraBlendBoxModifier.externalZoom = 0.1f;
            }

            _jumpTimer = 0.0f;

            // Player jump
            if (_playerInsideTrigger)
            {
                playerWasJumped = true;
                Globals.player.playerAnimation.PlayLiftJump(false);
                // The freeze is undone in UpdateLanded, 0.35 s after the player touches ground.
                Globals.player.Freeze();
                Globals.player.SetPlayerIsJumping(true);
                Globals.player.playerAnimation.SetStopWarpCharge();


                float scaleJump = 1.0f;
                
                // These flags scale only the horizontal velocity, by pad-local z. At the back, z =
                // 0.75 gives 1.05 (up to 1.1 at z = 1.5); at the front, z = -1.5 gives 0.9. If
                // both flags are set, the front rule overwrites the back one.
                if (scaleJumpIfPlayerIsAtBack)
                {
                    Vector3 playerLocalToJumpPad = transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
                    scaleJump = 1.0f + 0.1f * Mathf.InverseLerp(0.0f, 1.5f, playerLocalToJumpPad.z);
                }

                if (scaleJumpIfPlayerIsAFront)
                {
                    Vector3 playerLocalToJumpPad = transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
                    scaleJump = 1.0f - 0.1f * Mathf.InverseLerp(0.0f, -1.5f, playerLocalToJumpPad.z);
                }

                Vector3 jumpVectorScaled = jumpVector;
                jumpVectorScaled.x *= scaleJump;
                jumpVectorScaled.z *= scaleJump;

                // Replaces the player's velocity outright; the vertical component of jumpVector is
                // never scaled.
                Globals.player.GetComponentNoAlloc<Rigidbody>().velocity = jumpVectorScaled;
            }
            // Robot
            else if (_robotInsideTrigger)
            {
                // The bot always receives the unscaled jumpVector, and it is remembered in
                // orbBotJumped because exiting the trigger clears _robotOnTrigger.
                _robotOnTrigger.JumpPadJump(jumpVector);
				botWasJumped = true;
                orbBotJumped = _robotOnTrigger;
            }

            jumpPadAnimator.SetTrigger(_jump);
            // Cleared so UpdateJumpAnimation fires the reset trigger just once.
            _jumpPadAnimationReset = false;
            Audio.Stop(audioCharge, this);

            // selfOrbContainer is read whenever launchOrbLandContainer is assigned, so both must
            // be set together.
            if (launchOrbLandContainer != null && selfOrbContainer.GetOrb() != null)
            {
                launchOrbLandContainer.SetOrbLauched(true);
            }
            

            // Launch audio.
            if(launchQuiet)
            {
                if (evtPlayerLaunchQuiet)
                {
                    UniverseEvent.Trigger(evtPlayerLaunchQuiet, this, "evtPlayerLaunch");
                }
                launchQuiet = false;
            }
            else
            {
                UniverseEvent.Trigger(evtPlayerLaunch, this, "evtPlayerLaunch");
            }

            _isCharging = false;

            // With nobody on and autoReset off, the pad stays in IdleAndCharge and re-arms at
            // once, without unlocking the plate.
            if (_playerInsideTrigger || _robotInsideTrigger || autoReset)
            {
                if (rumbleLaunch)
                {
                    RumbleManager.Rumble(rumbleLaunch, gameObject, false);
                }

                if (customCollider)
                {
                    customCollider.SetActive(true);
                }

                _myState = ControlledJumpPad.MyState.Jump;
            }
            else
            {
                _chargeFrac = 0f;
                _hoverColorFrac = 0.0f;
                _isReady = true;
            }
        }
    }


    void UpdateJumpAnimation()
    {
        // Runs on the first Jump frame with the player inside, picking the land sound's material
        // ahead of the landing.
        if (_playerInsideTrigger && !hasPlayerLaunched)
        {
            UpdateLandAudioMaterial();
            hasPlayerLaunched   = true;
            landAudHasPlayed    = false;
        }

        _jumpTimer += Time.deltaTime;

        // The reset animation plays 0.9 s after launch, and only on plate-driven pads.
        if (_jumpTimer > 0.9f && !_jumpPadAnimationReset)
        {
            if (pressurePlateInteractive || pressurePlate)
            {
                jumpPadAnimator.SetTrigger(_reset);
                _jumpPadAnimationReset = true;
            }
        }

        // A launched player counts as landed only after 1 s and once grounded, so a player who
        // never grounds keeps the pad in Jump.
        if (playerWasJumped && _jumpTimer > 1.0f && Globals.player.GetCurrentGroundCollider() != null)
        {
            playerWasJumped = false;
            Globals.player.playerAnimation.PlayLiftJumpLand(false);
            Globals.player.SetPlayerIsJumping(false);
            _freezeInputLandActive = true;
            
            if(playerLandParticleSystem)
            {
                playerLandParticleSystem.transform.position = Globals.player.transform.position;
                playerLandParticleSystem.Play();
            }

            _landedTimer = 0.0f;
            _myState = ControlledJumpPad.MyState.Landed;
        }
        else if (botWasJumped && _jumpTimer > 1.0f && orbBotJumped.OnGround)
        {
            botWasJumped = false;
            
            if(playerLandParticleSystem)
            {
                playerLandParticleSystem.transform.position = orbBotJumped.transform.position;
                playerLandParticleSystem.Play();
            }

            _landedTimer = 0.0f;
            _myState = ControlledJumpPad.MyState.Landed;
        }
        else if (!playerWasJumped && !botWasJumped && _jumpTimer > 1.0f)
        {
            _landedTimer = 0.0f;
            _myState = ControlledJumpPad.MyState.Landed;
        }
    }


    void Update()
    {
        switch (_myState)
        {
            case MyState.IdleAndCharge: UpdateIdleAndCharge(); break;
            case MyState.Jump:          UpdateJumpAnimation(); break;
            case MyState.Landed:        UpdateLanded();        break;
        }

        // Runs in every state, so the animator's charge value tracks _chargeFrac even while
        // jumping or landing.
        jumpPadAnimator.SetFloat(_chargeAmount, chargeAnimatorCurve.Evaluate(_chargeFrac));
    }

    public bool GetBotWasJumped()
    {
        return botWasJumped;
    }

    public bool GetPlayerInside()
    {
        return _playerInsideTrigger;
    }
    

    // Everything below this point is for the stomp interface
    public bool ShowHover()
    {
        return false;
    }

    public bool IsStompEnabled()
    {
        return false;
    }

    public bool AlwaysAllowForwardJumpingStomp()
    {
        return false;
    }

    public PlayerAnimation.StompType GetStompType()
    {
        return PlayerAnimation.StompType.standard;
    }

    public void IStartedAStomp()
    {
    }

    /// <summary>
    /// The first entry matching landMaterial wins; with no match, the parameter keeps its previous
    /// label.
    /// </summary>
    void UpdateLandAudioMaterial()
    {
        if (AudioGlobals.instance == null)
            return;

        for (int i = 0; i < materialParameters.Length; i++)
        {
            if (materialParameters[i].material == landMaterial)
            {
                landMaterialParam.SetByLabel(materialParameters[i].parameterName);
                return;
            }
        }
    }

    float _timeCharging = 0f;

    float _hoverColorFrac = 0;
    float _chargeFrac = 0;

    public AnimationCurve chargeAnimCurve;
    public AnimationCurve chargeRingsChargeCurve;

    /// <summary>
    /// Seconds from activation to launch; it divides the charge timer, so it should be above zero.
    /// </summary>
    public float chargeDuration = 3f;
    /// <summary>
    /// The velocity given to the player (horizontally scaled) or passed to a bot at launch.
    /// </summary>
    public Vector3 jumpVector;

    /// <summary>
    /// Makes a charge enter Jump, with rumble and collider, even when nobody is on the pad.
    /// </summary>
    public bool autoReset;

    float _jumpTimer = 0f;

    bool _jumpPadAnimationReset = false;

    bool playerWasJumped = false;
    bool launchQuiet = false;

    Gameplay.OrbBot _robotOnTrigger;

    bool _isReady = true;
    bool _isCharging = false;

    ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
    AudioMaterialSelector.MaterialParameter[] materialParameters;

    [Space]
    public OrbContainer launchOrbLandContainer;
    public OrbContainer selfOrbContainer;

    MyState _myState;
    Gameplay.OrbBot orbBotJumped;
    bool botWasJumped = false;
}
