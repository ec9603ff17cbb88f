/*
 * Turns a platform into a launcher that, once its orb switches are filled, lets the grounded
 * player charge up and fly along a spline, then land. Update runs a state machine: Idle waits for
 * orbs, Active waits for the warp button, Charge pulls the player to a pivot, CancelCharge drops
 * them back to Active, Fly moves them along playerPath, Release lets momentum fade and Complete
 * does nothing. Set* methods do one-off entry work and the matching state methods do per-frame
 * work. State methods only set cameraBlendTarget and cameraTargetPos, and LateUpdate moves the
 * camera from them afterwards. Ring spin speed drives the external camera modifier, and player
 * speed and animator state drive audio parameters.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Also acts as an iStompable: it registers with the player while they are inside the trigger and
/// answers the stomp queries near the end of the class.
/// </summary>
public class SuperJumpButton : MonoBehaviour, iStompable
{
    // General
    public CollisionEvents trigger;
    /// <summary>
    /// When true, Start skips the orb check and enters Active straight away.
    /// </summary>
    public bool startActive;
    [Space] public Renderer plateRenderer;
    /// <summary>
    /// A switch whose GameObject is inactive counts as filled in IdleState.
    /// </summary>
    [Space] public OrbSwitch[] orbSwitches;
    /// <summary>
    /// Sampled by fraction from 0 at the launch point to 1 at the path end.
    /// </summary>
    public SmoothPath playerPath;
    /// <summary>
    /// Maps fly time (stateTimer / flyDuration) to a fraction along both playerPath and cameraPath.
    /// </summary>
    public AnimationCurve playerFlyCurve;
    public AnimationCurve fallRotLerpCurve;
    /// <summary>
    /// Multiplied by rollAngle to give the roll target at each path fraction.
    /// </summary>
    [Space] public AnimationCurve rollCurve;
    public bool debugRoll;

    [Header("----- Charge -----")]
    public Transform playerChargePivot;
    public AnimationCurve chargeAnimCurve;
    public AnimationCurve chargePosCurve;
    public AnimationCurve chargeRotCurve;

    [Header("----- Ring -----")]
    public AcceleratorRing acceleratorRing;
    public AcceleratorRing[] additionalAcceleratorRings;
    public ParticleSystem optional_landParticles;
    /// <summary>
    /// Its value at the charge fraction, times ringChargeSpinSpeed, gives the target spin during
    /// charge.
    /// </summary>
    [Space] public AnimationCurve ringSpinCurve;

    [Header("----- Visuals -----")]
    public Material stomataOff;
    public Material stomataOn;

    /// <summary>
    /// Switched from stomataOff to stomataOn on entering Active.
    /// </summary>
    public MeshRenderer[] stomatas;

    /// <summary>
    /// Material presets: Off is applied once in Start, and the others are blended toward each frame
    /// by the state in use.
    /// </summary>
    [Space] public PlatformVisuals platformOff;
    public PlatformVisuals platformInactive;
    public PlatformVisuals platformHover;

    public PlatformVisuals platformCharge;

    [Header("----- Camera New Sam -----")]
    public CameraBlendBoxTranslateFromPivot camTransPivot;

    public Vector3 external_posOffset;

    /// <summary>
    /// Where the path-move camera heads: cameraPath start until Fly, then a point on the path, then
    /// pushed on by velocity during the fall and Release.
    /// </summary>
    private Vector3 cameraTargetPos;
    /// <summary>
    /// Camera position at the moment flying starts, the base for the mirror move.
    /// </summary>
    private Vector3 cameraStartPos;
    public SmoothPath cameraPath;

    [Header("-- Camera Mirror --")] public bool cameraMirrorMove;
    public bool cameraMirrorRotate;
    /// <summary>
    /// Maps the fly fraction to the player-path fraction the mirrored camera copies.
    /// </summary>
    public AnimationCurve cameraProgress;

    /// <summary>
    /// Player pose at the start of the charge, the "from" end of the charge lerps.
    /// </summary>
    private Vector3 playerChargePos;
    private Quaternion playerChargeRot;

    private float roll;

    /// <summary>
    /// Speeds captured at landing that Release lets decay so the camera and orbs coast to a stop.
    /// </summary>
    private Vector3 lingeringCameraVelocity;
    private Vector3 lingeringOrbVelocity;

    /// <summary>
    /// A spin speed, not an angle; it eases toward idle or charge targets and sets the camera
    /// modifier amount in Update.
    /// </summary>
    private float ringSpinVelocity;
    private float ringSpinAdjustVelocity;

    /// <summary>
    /// Reset when entering CancelCharge, Fly and Release; in Fly it advances faster while a ring
    /// boost is active.
    /// </summary>
    private float stateTimer;
    /// <summary>
    /// Grows only while below chargeDuration, so it can overshoot by at most one frame and the
    /// fraction can end slightly above 1.
    /// </summary>
    private float chargeTimer;
    /// <summary>
    /// Passed by ref into every preset's BlendVisuals, so the UV scroll carries on smoothly when
    /// the preset changes.
    /// </summary>
    private float platformOffsetSpeed;

    private Vector2 platformOffset;

    /// <summary>
    /// Recomputed only in Active, Charge and CancelCharge; later states keep turning toward the
    /// last value.
    /// </summary>
    private Quaternion currentCameraRotationTarget;

    /// <summary>
    /// The per-renderer copy that Renderer.material returns, so it is destroyed with this
    /// component.
    /// </summary>
    private Material platformMaterialInstance;

    public bool useFlyAndRings = true;

    /// <summary>
    /// Seconds for the fly timer to reach 1 at no boost.
    /// </summary>
    [Header("----- Fly -----")] public float flyDuration = 5;
    public float flyRotateSpeed = 1;
    public float flyVelocityInherit = 1;
    /// <summary>
    /// Fly fraction at which the fall animation and fall rotation take over.
    /// </summary>
    public float flyCompleteFraction = 0.95f;


    public float rollAngle = 90;
    public float rollAdjustSpeed = 5;

    public float chargeDuration = 3;
    /// <summary>
    /// Scales the vertical speed the charge movement had at the moment of cancelling, which is
    /// added to the player's velocity.
    /// </summary>
    public float chargeVelocityInherit = 1;
    public float ringIdleSpinSpeed = 5;
    public float ringChargeSpinSpeed = 100;
    /// <summary>
    /// SmoothDamp smooth times in seconds: acceleration toward the charge spin, deceleration back
    /// to idle spin.
    /// </summary>
    public float ringAcceleration = 0.5f;
    public float ringDeceleration = 0.5f;

    /// <summary>
    /// Zoom and angle applied in full when the ring spins at ringChargeSpinSpeed, and none at idle
    /// speed.
    /// </summary>
    public float external_zoomOffset = -1f;

    public float external_angleOffset = -5f;



    [Header("----- Camera Lee-----")]
    public float cameraBlendEaseIn = 0.5f;

    public float cameraBlendMaxSpeed = 1;
    public float cameraBlendEaseOut = 2;

    [Header("-- Camera Path --")]
    public bool cameraPathMove = true;

    public bool cameraPathRotate = true;


    [Header("----- Audio -----")]
    public AudioSourceController audChargeIdle;

    public AudioSourceController
        audCharge; //include the tense charging sound and put aside some of the low-level stuff to the idle one

    public AudioSourceController
        audChargeCancel; //this is played when the players lets go before the charge is complete

    public AudioSourceController audFlyLoop;
    public UniverseEvent evtStartFlying;
    private AudioParameter paramFlySpeed;
    private AudioParameter paramWingFlutter;

    /// <summary>
    /// While set, Update pushes the wing flutter amount to the fly loop each frame.
    /// </summary>
    private bool isPLayingAudFlyLoop;

    [Range(0, 1)] public float currentFlySpeedNorm;
    /// <summary>
    /// Player speed range mapped to 0..1 for the flying_speed parameter.
    /// </summary>
    [Space] public float minAudioFlySpeed = 21;
    public float maxAudioFlySpeed = 36.9f;

    private Vector3 previousPosition;

    [Space] public AudioSourceController audLandComplete;
    /// <summary>
    /// Resolved once in Start to a parameter label, which is applied when flying starts.
    /// </summary>
    public AudioMaterial.Material landMaterial = AudioMaterial.Material.Concrete;
    private AudioParameter paramLandMat;
    private string cachedMaterialName;

    /// <summary>
    /// Target for cameraBlendFraction: it follows the charge fraction during Charge and drops to 0
    /// on cancel or fall.
    /// </summary>
    private float cameraBlendTarget;
    /// <summary>
    /// 0..1 weight that LateUpdate uses to pull the camera toward its target position and rotation.
    /// </summary>
    private float cameraBlendFraction;
    private float cameraBlendVelocity;
    private Vector3 cameraVelocity;
    private Vector3 previousCameraPos;
    /// <summary>
    /// Only advances in FlyState; the boost decays to nothing two seconds after it is reset.
    /// </summary>
    private float timeSinceRingActivated;
    private bool playerInsideTrigger;
    private Quaternion fallStartRot;
    private float fallRotLerpFrac;
    /// <summary>
    /// Speed multiplier at the last reset of timeSinceRingActivated. With its starting value,
    /// flying begins 1.2 times faster and settles to normal speed.
    /// </summary>
    private float _speedBoost = 1.2f;
    /// <summary>
    /// Invoked once the charge completes, whether or not rings and flying are used.
    /// </summary>
    public System.Action activated;

    /// <summary>
    /// Animator state hashes compared with shortNameHash in GetWingFlapAmount.
    /// </summary>
    private class Anims
    {
        public static readonly int SuperJumpFly =Animator.StringToHash("SuperJumpFly");
        public static readonly int SuperJumpFly_WithOrb =Animator. StringToHash("SuperJumpFly_WithOrb");
        public static readonly int SuperJumpBoost =Animator. StringToHash("SuperJumpBoost");
        public static readonly int SuperJumpBoost_WithOrb =Animator. StringToHash("SuperJumpBoost_WithOrb");
    }
    
    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    /// <summary>
    /// Destroys the material copy made in Start so it does not outlive the component.
    /// </summary>
    private void OnDestroy()
    {
        if (platformMaterialInstance)
            Destroy(platformMaterialInstance);
    }

    // ####################################################################################################################
    // State Machine:

    private enum State
    {
        Idle,
        Active,
        Charge,
        CancelCharge,
        Fly,
        Release,
        Complete,
    }

    /// <summary>
    /// Starts at Idle (the first member), and Start then chooses Idle or Active.
    /// </summary>
    private State state;

    /// <summary>
    /// Creates the camera modifier before the first Update reads it, and hooks the trigger events
    /// that set playerInsideTrigger.
    /// </summary>
    private void Start()
    {
        externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        camTransPivot.AddExternalModifier(externalCameraBlendBoxModifier);

        trigger.OnTriggerEnterEvent += OnTriggerEnter;
        trigger.OnTriggerExitEvent += OnTriggerExit;

        // The camera target starts at the path start, so the blend that rises during Charge pulls
        // the camera there.
        cameraTargetPos = cameraPath.GetPosition(0);

        // Takes a per-renderer material copy so the visual blends affect only this platform.
        platformMaterialInstance = plateRenderer.material;
        platformOff.SetProperties(platformMaterialInstance);
        for (int j = 0, length = stomatas.Length; j < length; j++)
        {
            stomatas[j].sharedMaterial = stomataOff;
        }

        if (!startActive)
        {
            SetIdleState();
        }
        else
        {
            SetActiveState();
        }

        paramFlySpeed = new AudioParameter(audFlyLoop, "flying_speed", this);
        paramWingFlutter = new AudioParameter(audFlyLoop, "wing_flutter_amount", this);

        paramLandMat = new AudioParameter(audLandComplete, "material_type", this);
        CacheAudioMaterialName();
    }

    private void SetIdleState()
    {
        state = State.Idle;
    }

    /// <summary>
    /// Entered only from Start; it moves to Active once every switch is filled or inactive, and
    /// with no switches at all it does so on the first frame.
    /// </summary>
    private void IdleState()
    {
        // Check all orbs are in their sockets:
        int orbsIn = 0;
        for (int j = 0, length = orbSwitches.Length; j < length; j++)
        {
            OrbSwitch orbSwitch = orbSwitches[j];
            if (!orbSwitch.gameObject.activeSelf || orbSwitch.GetOrbInSwitch())
            {
                orbsIn++;
            }
        }

        // Counts cannot exceed the array length, so this is true only when every switch is
        // counted.
        if (orbsIn >= orbSwitches.Length)
        {
            SetActiveState();
        }
    }

    /// <summary>
    /// Also entered again from CancelCharge, which resets the charge timer and calls Appear on the
    /// rings again.
    /// </summary>
    private void SetActiveState()
    {
        for (int j = 0, length = stomatas.Length; j < length; j++)
        {
            stomatas[j].sharedMaterial = stomataOn;
        }

        chargeTimer = 0;
        acceleratorRing.Appear();
        foreach (var ring in additionalAcceleratorRings)
            ring.Appear();

        state = State.Active;
    }

    private void ActiveState()
    {
        if (playerInsideTrigger)
        {
            // Hover visuals and the idle hum play only while the player stands in the trigger.
            platformHover.BlendVisuals(platformMaterialInstance, ref platformOffsetSpeed, ref platformOffset);
            if (!audChargeIdle.isPlaying())
                Audio.Play(audChargeIdle, this);
        }
        else
        {
            platformInactive.BlendVisuals(platformMaterialInstance, ref platformOffsetSpeed, ref platformOffset);
            if (audChargeIdle.isPlaying())
                Audio.Stop(audChargeIdle, this);
        }

        ringSpinVelocity =
            Mathf.SmoothDamp(ringSpinVelocity, ringIdleSpinSpeed, ref ringSpinAdjustVelocity, ringDeceleration);

        if (playerInsideTrigger)
        {
            // Charging needs the player inside the trigger, holding warp and grounded.
            if (PlayerInput.GetWarpButton() && Globals.player.IsOnGround)
            {
                SetChargeState();
            }
        }
    }

    /// <summary>
    /// Freezes the player and records the start pose that ChargeState lerps from, and the jumping
    /// flag is later used by CancelChargeState.
    /// </summary>
    private void SetChargeState()
    {
        Globals.player.playerAnimation.PlaySuperJumpCharge();

        Globals.player.Freeze();
        Globals.player.FreezePhysics();
        Globals.player.SetPlayerIsJumping(true);
        playerChargePos = Globals.player.transform.position;
        playerChargeRot = Globals.player.playerAnimation.transform.rotation;

        Globals.player.playerAnimation.SetChargeFrac(0);

        Audio.Play(audCharge, this);

        state = State.Charge;
    }

    /// <summary>
    /// Example: with chargeDuration 3, after 1.5 s the fraction is 0.5, so the player is at
    /// chargePosCurve(0.5) of the way to the pivot and the camera blend target is 0.5.
    /// </summary>
    private void ChargeState()
    {
        if (chargeTimer < chargeDuration)
        {
            chargeTimer += Time.deltaTime;
        }

        float fraction = chargeTimer / chargeDuration;
        // Animation
        Globals.player.playerAnimation.SetChargeFrac(fraction);

        // Kept so a cancel can work out the vertical speed of this frame's forced movement.
        Vector3 prevPos = Globals.player.transform.position;

        Vector3 newPos = Vector3.Lerp(playerChargePos, playerChargePivot.position, chargePosCurve.Evaluate(fraction));
        Globals.player.transform.position = newPos;
        Quaternion newRot = Quaternion.Slerp(playerChargeRot,
            playerChargePivot.rotation,
            chargeRotCurve.Evaluate(fraction));
        Globals.player.playerAnimation.transform.rotation = newRot;

        float targetSpin = ringSpinCurve.Evaluate(fraction) * ringChargeSpinSpeed;
        ringSpinVelocity = Mathf.SmoothDamp(ringSpinVelocity, targetSpin, ref ringSpinAdjustVelocity, ringAcceleration);

        cameraBlendTarget = fraction;

        platformCharge.BlendVisuals(platformMaterialInstance, ref platformOffsetSpeed, ref platformOffset);

        // Handle early cancel
        if (!PlayerInput.GetWarpButton() && fraction < 0.85f && chargeTimer > 0.35f)
        {
            float velY;
            // With a zero scaled delta the unscaled delta is used, which avoids dividing by zero.
            if (Time.deltaTime > 0)
            {
                velY = (newPos.y - prevPos.y) / Time.deltaTime;
            }
            else
            {
                velY = (newPos.y - prevPos.y) / Time.unscaledDeltaTime;
            }

            SetCancelChargeState(velY);
            return;
        }

        // Handle charge complete
        if (fraction >= 1)
        {
            SetFlyState();
        }
    }

    /// <summary>
    /// Handles the player letting go before the charge is complete, or a launch without flying
    /// </summary>
    private void SetCancelChargeState(float chargeVelocityY)
    {
        cameraBlendTarget = 0;

        Globals.player.playerAnimation.SetStopWarpCharge();
        Globals.player.playerAnimation.PlayFall(0.1f);
        if (chargeTimer > 0.6f)
            Audio.Play(audChargeCancel, this);
        Globals.player.SetDesiredLookAt(Globals.player.transform.position +
                                        Globals.player.playerAnimation.transform.up);
        Globals.player.UnFreezePhysics();

        Vector3 velocity = Globals.player.GetVelocity();
        velocity += Vector3.up * chargeVelocityY * chargeVelocityInherit;
        Globals.player.SetVelocity(velocity);

        Audio.Stop(audCharge, this);

        stateTimer = 0;
        state = State.CancelCharge;
    }

    /// <summary>
    /// Waits for the player to touch ground, then 0.35 s more, before unfreezing and re-arming the
    /// platform.
    /// </summary>
    private void CancelChargeState()
    {
        platformHover.BlendVisuals(platformMaterialInstance, ref platformOffsetSpeed, ref platformOffset);
        ringSpinVelocity = Mathf.SmoothDamp(ringSpinVelocity, ringIdleSpinSpeed, ref ringSpinAdjustVelocity,
            ringDeceleration);

        if (Globals.player.PlayerIsJumping)
        {
            if (Globals.player.GetCurrentGroundCollider() != null)
            {
                Globals.player.playerAnimation.PlayLand(0.05f);
                Globals.player.SetPlayerIsJumping(false);
            }
        }
        else
        {
            // Counts only after the jumping flag has cleared on landing.
            stateTimer += Time.deltaTime;
            if (stateTimer > 0.35f)
            {
                Globals.player.UnFreeze();
                SetActiveState();
            }
        }
    }

    /// <summary>
    /// Hides the orb cables, records the camera start for the mirror move, starts the boost
    /// animation and audio, then chooses Fly or an immediate cancel.
    /// </summary>
    private void SetFlyState()
    {
        stateTimer = 0;

        for (int j = 0, length = orbSwitches.Length; j < length; j++)
        {
            OrbSwitch orbSwitch = orbSwitches[j];
            for (int i = 0, l = orbSwitch.cableRenderers.Count; i < l; i++)
            {
                orbSwitch.cableRenderers[i].enabled = false;
            }
        }

        cameraStartPos = Globals.cameraScript.transform.position;

        Globals.player.playerAnimation.PlaySuperJumpBoost(1);


        if (useFlyAndRings)
            Audio.Play(audFlyLoop, this);

        UniverseEvent.Trigger(evtStartFlying, this, "evtStartFlying");

        if (AudioGlobals.instance != null)
        {
            // The cached label may be unset if no material entry matched in Start.
            paramLandMat.SetByLabel(cachedMaterialName);
        }

        isPLayingAudFlyLoop = useFlyAndRings;
        paramWingFlutter.Set(GetWingFlapAmount());

        // Without rings, a full charge still plays the fly start sound and then drops straight
        // into cancel with no extra vertical speed. The fly loop and the cancel sound are not
        // played in that case.
        if (useFlyAndRings)
        {
            acceleratorRing.Activate();
            activated?.Invoke();
            state = State.Fly;
        }
        else
        {
            chargeTimer = 0;
            SetCancelChargeState(0);
            activated?.Invoke();
        }

    }

    /// <summary>
    /// Advances the fly timer, places the player on the path, turns and rolls them along it, drags
    /// the orbs, and hands over to the fall and landing near the end.
    /// </summary>
    private void FlyState()
    {
        timeSinceRingActivated += Time.deltaTime;
        // Example: a boost of 1.5 gives 1.5 at the ring, 1.25 one second later and 1 after two
        // seconds, which scales how fast stateTimer grows.
        float boost = Mathf.Lerp(_speedBoost, 1, timeSinceRingActivated * 0.5f);

        stateTimer += Time.deltaTime * boost;
        flyFraction = stateTimer / flyDuration;

        float originalFlyFrac = playerFlyCurve.Evaluate(flyFraction);
        cameraTargetPos = cameraPath.GetPosition(originalFlyFrac);

        //Move the player using their own defined path (not the camera path)
        Vector3 prevPos = Globals.player.transform.position;
        Vector3 newPos = playerPath.GetPosition(originalFlyFrac);
        Globals.player.transform.position = newPos;

        // Looks 0.05 ahead along the path to face the travel direction; this is skipped near the
        // end, where that sample would pass 1.
        if (originalFlyFrac + 0.05f < 1)
        {
            Vector3 targPos = playerPath.GetPosition(originalFlyFrac + 0.05f);
            Quaternion prevRot = Globals.player.playerAnimation.transform.rotation;
            // The extra 90-degree pitch turns the player's local up along the travel direction.
            Quaternion targRot = Quaternion.LookRotation(targPos - newPos) * Quaternion.Euler(90, 0, 0);
            // flyRotateSpeed is a per-frame Slerp weight, not scaled by time; 1 snaps straight to
            // the target.
            Quaternion newRot = Quaternion.Slerp(prevRot, targRot, flyRotateSpeed);
            Globals.player.playerAnimation.transform.rotation = newRot;

            float rotTarg = rollCurve.Evaluate(originalFlyFrac) * rollAngle;
            roll = Mathf.Lerp(roll, rotTarg, rollAdjustSpeed * Time.deltaTime);
            // Applied in local space after the world rotation, adding a 15-degree tilt and the
            // smoothed roll about the local up, which is the travel axis.
            Globals.player.playerAnimation.transform.localRotation *= Quaternion.Euler(15, roll, 0);
        }

        // Move orbs with player
        Vector3 orbDelta = newPos - prevPos;
        // The vertical part is replaced by a small sine bob, so the orbs follow the player
        // horizontally but not up or down.
        orbDelta.y = Mathf.Sin(stateTimer * 2) * 0.05f;
        MoveOrbs(orbDelta);

        if (flyFraction >= flyCompleteFraction)
        {
            // The flag makes the fall setup run only once per flight, while the landing check
            // below runs every frame.
            if (!triggeredFall)
            {
                triggeredFall = true;

                // Trigger fall
                cameraBlendTarget = 0;
                Globals.player.playerAnimation.SetStopWarpCharge();
                Globals.player.playerAnimation.PlaySuperJumpFall();
                Globals.player.SetDesiredLookAt(Globals.player.transform.position +
                                                Globals.player.playerAnimation.transform.up);
                fallStartRot = Globals.player.playerAnimation.transform.localRotation;
            }

            if (Globals.player.PlayerIsJumping)
            {
                Vector3 camVelocity = Globals.player.GetVelocity();
                cameraTargetPos += camVelocity * Time.deltaTime;

                Vector3 orbVelocity = camVelocity;
                // The orbs take almost none of the fall's vertical speed.
                orbVelocity.y *= 0.02f;
                MoveOrbs(orbVelocity * Time.deltaTime);

                // On touching ground the speeds are stored for Release to coast on, and physics is
                // handed back.
                if (Globals.player.GetCurrentGroundCollider() != null)
                {
                    lingeringCameraVelocity = camVelocity;
                    lingeringOrbVelocity = orbVelocity;

                    Globals.player.playerAnimation.PlaySuperJumpLand();

                    Globals.player.SetPlayerIsJumping(false);

                    Globals.player.UnFreezePhysics();

                    if (optional_landParticles)
                    {
                        optional_landParticles.transform.position = Globals.player.transform.position;
                        optional_landParticles.Play();
                    }

                    SetReleaseState();
                }
            }
        }

        if (Time.deltaTime > 0)
        {
            // Example: at 28.95 units/s with the default range 21 to 36.9, the parameter is
            // (28.95-21)/15.9 = 0.5; it is clamped to 0..1.
            float speed = Vector3.Distance(previousPosition, Globals.player.transform.position) / Time.deltaTime;
            currentFlySpeedNorm = Mathf.InverseLerp(minAudioFlySpeed, maxAudioFlySpeed, speed);
            paramFlySpeed.Set(Mathf.InverseLerp(minAudioFlySpeed, maxAudioFlySpeed, speed));
        }

        previousPosition = Globals.player.transform.position;
    }

    /// <summary>
    /// Swaps the fly loop for the landing sound and restarts the state timer that Release uses.
    /// </summary>
    private void SetReleaseState()
    {
        stateTimer = 0;

        Audio.Stop(audFlyLoop, this);
        isPLayingAudFlyLoop = false;
        Audio.Play(audLandComplete, this);

        state = State.Release;
    }

    /// <summary>
    /// Lets the landing speeds fade (camera at 6 units/s², orbs at 16) and unfreezes the player
    /// once 0.35 s have passed. Example: a 12 units/s camera speed reaches zero after 2 s.
    /// </summary>
    private void ReleaseState()
    {
        float prevTimer = stateTimer;
        stateTimer += Time.deltaTime;

        lingeringCameraVelocity = Vector3.MoveTowards(lingeringCameraVelocity, Vector3.zero, 6 * Time.deltaTime);
        cameraTargetPos += lingeringCameraVelocity * Time.deltaTime;

        lingeringOrbVelocity = Vector3.MoveTowards(lingeringOrbVelocity, Vector3.zero, 16 * Time.deltaTime);
        MoveOrbs(lingeringOrbVelocity * Time.deltaTime);


        if (stateTimer >= 0.35f)
        {
            // Comparing with the previous timer makes UnFreeze run only on the frame that crosses
            // 0.35 s.
            if (prevTimer < 0.35f)
            {
                Globals.player.UnFreeze();
            }

            // Finishes once the camera has stopped coasting or the camera blend has fully faded.
            if (Mathf.Approximately(lingeringCameraVelocity.magnitude, 0) || cameraBlendFraction <= 0)
            {
                SetCompleteState();
            }
        }
    }

    /// <summary>
    /// Terminal: Update does nothing here and IsComplete reports true.
    /// </summary>
    private void SetCompleteState()
    {
        state = State.Complete;
    }

    // ####################################################################################################################

    // Camera
    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    // ####################################################################################################################
    // Universe Callbacks

    private void Update()
    {
        //Add the external camera offset
        if (externalCameraBlendBoxModifier)
        {
            // Example: with idle spin 5, charge spin 100 and the ring at 52.5, the amount is 0.5,
            // so the default zoom offset becomes -0.5.
            float amount = Mathf.InverseLerp(ringIdleSpinSpeed, ringChargeSpinSpeed, ringSpinVelocity);

            externalCameraBlendBoxModifier.externalZoom = external_zoomOffset * amount;
            externalCameraBlendBoxModifier.externalAngle = external_angleOffset * amount;
            externalCameraBlendBoxModifier.externalOffset = external_posOffset * amount;
        }

        switch (state)
        {
            case State.Idle:
                IdleState();
                break;
            case State.Active:
                ActiveState();
                break;
            case State.Charge:
                ChargeState();
                break;
            case State.CancelCharge:
                CancelChargeState();
                break;
            case State.Fly:
                FlyState();
                break;
            case State.Release:
                ReleaseState();
                break;
            case State.Complete:
                break;
        }

        if (isPLayingAudFlyLoop)
        {
            paramWingFlutter.Set(GetWingFlapAmount());
        }
    }

    /// <summary>
    /// Written in FlyState and read by LateUpdate for the fall rotation and the mirror camera.
    /// </summary>
    private float flyFraction;

    /// <summary>
    /// Draws the player path in 100 segments, lifted 0.5 units, colored red where roll is zero,
    /// yellow where positive and cyan where negative.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!debugRoll)
            return;

        int segments = 100;
        for (int j = 0; j < segments; j++)
        {
            float fraction = j * (1f / segments);
            Vector3 pos = playerPath.GetPosition(fraction) + Vector3.up * 0.5f;
            Vector3 pos2 = playerPath.GetPosition((j + 1) * (1f / segments)) + Vector3.up * 0.5f;

            float val = rollCurve.Evaluate(fraction);
            Color col;
            if (Mathf.Approximately(val, 0))
                col = Color.red;
            else if (val > 0)
                col = Color.yellow;
            else
                col = Color.cyan;
            Debug.DrawLine(pos, pos2, col);
        }
    }

    /// <summary>
    /// Guards the one-time fall setup in FlyState.
    /// </summary>
    bool triggeredFall;
    /// <summary>
    /// Runs after Update, so the fall rotation here overrides FlyState's facing and the camera
    /// moves after this frame's state changes.
    /// </summary>
    private void LateUpdate()
    {
        // Set look rotation during the fall
        if (state == State.Fly)
        {
            if (flyFraction >= flyCompleteFraction)
            {
                // Slerp between the player forward (set previously) and the current lookat target
                fallRotLerpFrac = Mathf.InverseLerp(flyCompleteFraction, 1, flyFraction);
                Quaternion targetInverseRot = Quaternion.Euler(Globals.player.GetTargetLookAngles());
                Globals.player.playerAnimation.transform.localRotation = Quaternion.Slerp(fallStartRot, targetInverseRot, fallRotLerpCurve.Evaluate(fallRotLerpFrac));
            }
        }

        if (cameraPathMove)
        {
            Vector3 prevPos = Globals.cameraScript.transform.position;

            // Eases in while the blend rises and out while it falls.
            float wantBlend = cameraBlendTarget > cameraBlendFraction ? cameraBlendEaseIn : cameraBlendEaseOut;
            cameraBlendFraction = Mathf.SmoothDamp(cameraBlendFraction, cameraBlendTarget, ref cameraBlendVelocity,
                wantBlend, cameraBlendMaxSpeed);

            // Lerping from the camera's current position by the blend each frame pulls it toward
            // the target, and a blend of 0 leaves the camera alone.
            Vector3 newPos = Vector3.Lerp(prevPos, cameraTargetPos, cameraBlendFraction);
            Globals.cameraScript.transform.position = newPos;

            if (cameraPathRotate)
            {
                Quaternion prevCameraRot = Globals.cameraScript.transform.rotation;

                if (state == State.Active || state == State.Charge || state == State.CancelCharge)
                {
                    currentCameraRotationTarget = Quaternion.LookRotation(Globals.player.transform.position - newPos);
                }

                Globals.cameraScript.transform.rotation =
                    Quaternion.Slerp(prevCameraRot, currentCameraRotationTarget, cameraBlendFraction);
            }
        }

        if (cameraMirrorMove)
        {
            float wantBlend = cameraBlendTarget > cameraBlendFraction ? cameraBlendEaseIn : cameraBlendEaseOut;
            cameraBlendFraction = Mathf.SmoothDamp(cameraBlendFraction, cameraBlendTarget, ref cameraBlendVelocity,
                wantBlend, cameraBlendMaxSpeed);

            if (state == State.Fly)
            {
                Vector3 playerPos0 = playerPath.GetPosition(0);
                float mirrorFrac = cameraProgress.Evaluate(flyFraction);
                Vector3 playerPos1 = playerPath.GetPosition(mirrorFrac);
                // Shifts the camera from its start by the player's travel along the path, copying
                // the player's motion.
                Vector3 targCameraPos = cameraStartPos + (playerPos1 - playerPos0);

                Transform globalCameraTrans = Globals.cameraScript.transform;

                Vector3 prevPos = globalCameraTrans.position;
                Vector3 newPos = Vector3.Lerp(prevPos, targCameraPos, cameraBlendFraction);
                globalCameraTrans.position = newPos;

                // The velocity is kept so Release and Complete can keep the camera coasting after
                // the flight.
                if (Time.deltaTime > 0)
                {
                    cameraVelocity = (newPos - previousCameraPos) / Time.deltaTime;
                }
                else
                {
                    cameraVelocity = Vector3.zero;
                }

                previousCameraPos = newPos;
            }
            else if (state == State.Release || state == State.Complete)
            {
                if (cameraBlendFraction > 0)
                {
                    Vector3 prevPos = Globals.cameraScript.transform.position;
                    // Moves the camera on from its last mirrored position with a speed that decays
                    // at 6 units/s², weighted by the blend.
                    Vector3 newPos = previousCameraPos + cameraVelocity * Time.deltaTime;

                    cameraVelocity = Vector3.MoveTowards(cameraVelocity, Vector3.zero, 6 * Time.deltaTime);

                    Vector3 resultant = Vector3.Lerp(prevPos, newPos, cameraBlendFraction);

                    Globals.cameraScript.transform.position = resultant;

                    previousCameraPos = newPos;
                }
            }

            if (cameraMirrorRotate)
            {
                Vector3 dirToPlayer = (Globals.player.transform.position - Globals.cameraScript.transform.position);
                dirToPlayer.y = 0;
                // Yaws the camera about its own position by the horizontal angle between the
                // direction to the player and world forward, scaled by the blend.
                float angle = Vector3.SignedAngle(dirToPlayer.normalized, Vector3.forward, Vector3.up);
                Globals.cameraScript.transform.RotateAround(Globals.cameraScript.transform.position, Vector3.up,
                    -angle * cameraBlendFraction);
            }
        }
    }

    /// <summary>
    /// Restarts the boost decay in FlyState from the given multiplier.
    /// </summary>
    public void AcceleratorRingActivated(float speedBoost)
    {
        timeSinceRingActivated = 0;
        _speedBoost = speedBoost;
    }

    /// <summary>
    /// Shifts each switch's orb attach point by the same amount, skipping missing switches or ones
    /// without an OrbContainer.
    /// </summary>
    private void MoveOrbs(Vector3 amount)
    {
        for (int j = 0, length = orbSwitches.Length; j < length; j++)
        {
            OrbSwitch orbSwitch = orbSwitches[j];
            if (orbSwitch)
            {
                OrbContainer orbContainer = orbSwitch.GetComponent<OrbContainer>();
                if (orbContainer)
                {
                    orbContainer.orbAttachPos.position += amount;
                }
            }
        }
    }

    // ####################################################################################################################

    private void OnTriggerEnter(Collider collider)
    {
        // Only the player's own collider counts; the stompable registration matches the removal on
        // exit.
        if (collider == Globals.player.collider)
        {
            Globals.player.AddInsideStompable(this);
            playerInsideTrigger = true;
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider == Globals.player.collider)
        {
            Globals.player.RemoveStompable(this);
            playerInsideTrigger = false;
        }
    }

    // ####################################################################################################################
    
     public bool IsComplete() {
        return state == State.Complete;
    }

    /// <summary>
    /// Hover is hidden while Idle and during Charge.
    /// </summary>
    public bool ShowHover() {
        return (state != State.Idle && state != State.Charge);
    }

    public bool IsStompEnabled() {
        return (state != State.Idle);
    }

    public bool AlwaysAllowForwardJumpingStomp() {
        return false;
    }

    public PlayerAnimation.StompType GetStompType() {
        return PlayerAnimation.StompType.standard;
    }

    /// <summary>
    /// Stores the parameter name of the first entry matching landMaterial, and leaves it unset when
    /// there is no match or no AudioGlobals.
    /// </summary>
    private void CacheAudioMaterialName() {
        if (AudioGlobals.instance != null) {
            for (int i = 0; i < AudioGlobals.instance.GetMaterialParameters().Length; i++) {
                if (AudioGlobals.instance.GetMaterialParameters()[i].material == landMaterial) {
                    cachedMaterialName = AudioGlobals.instance.GetMaterialParameters()[i].parameterName;
                    return;
                }
            }
        }
    }

    public void IStartedAStomp() {
    }

    /// <summary>
    /// Returns 1 in a fly animation, the transition's progress while blending from boost into fly,
    /// and 0 otherwise, all on layer 0.
    /// </summary>
    public float GetWingFlapAmount() {
        Animator anim = Globals.player.playerAnimation.GetAnimator();
        AnimatorStateInfo anistatetmp = anim.GetCurrentAnimatorStateInfo(0);
        
        if (anistatetmp.shortNameHash == Anims.SuperJumpFly||
            anistatetmp.shortNameHash == Anims.SuperJumpFly_WithOrb)
            return 1;
        
        if (anistatetmp.shortNameHash == Anims.SuperJumpBoost ||
            anistatetmp.shortNameHash == Anims.SuperJumpBoost_WithOrb) {
            AnimatorStateInfo nextState = anim.GetNextAnimatorStateInfo(0);
            if (nextState.shortNameHash == Anims.SuperJumpFly ||
                nextState.shortNameHash == Anims.SuperJumpFly_WithOrb) {
                return anim.GetAnimatorTransitionInfo(0).normalizedTime;
            }
        }

        return 0;
    }


    /// <summary>
    /// One look for the platform material: BlendVisuals eases toward it over frames and
    /// SetProperties applies it at once.
    /// </summary>
    [System.Serializable]
    public class PlatformVisuals
    {
        private static string baseTextureProperty = "_BaseTexture";
        private static string baseColorProperty = "_BaseColor";
        private static string emissiveTextureProperty = "_EmissiveTexture";
        private static string emissiveColorProperty = "_EmissiveColor";
        private static string emissionFloatProperty = "_Emission";
        private static string uv3ColorProperty = "_UV3Color";

        [Space]
        public Texture baseTexture;

        public Color baseColor;
        [Space] public Texture emissiveTexture;
        public Color emissiveColor;
        public float emission;
        [Space] public Color uv3Color;
        /// <summary>
        /// Per-second step sizes for MoveTowards on colors (as Vector4 distance) and on the
        /// emission float.
        /// </summary>
        public float blendSpeedColor = 1;
        public float blendSpeedFloat = 1;
        public float uvOffsetSpeed = 3;

        /// <summary>
        /// Textures swap at once while colors and emission step toward the preset. Example: black
        /// to white is a distance of about 1.73, so it takes about 1.73 s at speed 1.
        /// </summary>
        public void BlendVisuals(Material materialInstance, ref float platformOffsetSpeed, ref Vector2 platformOffset)
        {
            materialInstance.SetTexture(baseTextureProperty, baseTexture);
            materialInstance.SetTexture(emissiveTextureProperty, emissiveTexture);

            Color newBaseCol = Vector4.MoveTowards(materialInstance.GetColor(baseColorProperty), baseColor,
                blendSpeedColor * Time.deltaTime);
            materialInstance.SetColor(baseColorProperty, newBaseCol);

            Color newEmissiveCol = Vector4.MoveTowards(materialInstance.GetColor(emissiveColorProperty), emissiveColor,
                blendSpeedColor * Time.deltaTime);
            materialInstance.SetColor(emissiveColorProperty, newEmissiveCol);

            float newEmission = Mathf.MoveTowards(materialInstance.GetFloat(emissionFloatProperty), emission,
                blendSpeedFloat * Time.deltaTime);
            materialInstance.SetFloat(emissionFloatProperty, newEmission);

            Color newUV3Color = Vector4.MoveTowards(materialInstance.GetColor(uv3ColorProperty), uv3Color,
                blendSpeedColor * Time.deltaTime);
            materialInstance.SetColor(uv3ColorProperty, newUV3Color);

            // The scroll speed changes by at most 1.5 per second², and the offset moves downward
            // in V by it.
            platformOffsetSpeed =
                Mathf.MoveTowards(platformOffsetSpeed, uvOffsetSpeed, 1.5f * Time.deltaTime);
            platformOffset.y -= platformOffsetSpeed * Time.deltaTime;
            materialInstance.SetTextureOffset(baseTextureProperty, platformOffset);
        }

        /// <summary>
        /// Sets every property at once but leaves the texture offset alone.
        /// </summary>
        public void SetProperties(Material materialInstance)
        {
            materialInstance.SetTexture(baseTextureProperty, baseTexture);
            materialInstance.SetColor(baseColorProperty, baseColor);

            materialInstance.SetTexture(emissiveTextureProperty, emissiveTexture);
            materialInstance.SetColor(emissiveColorProperty, emissiveColor);
            materialInstance.SetFloat(emissionFloatProperty, emission);

            materialInstance.SetColor(uv3ColorProperty, uv3Color);
        }
    }
}
