/*
 * Runs a one-way room sequence as a state machine stepped by Update, FixedUpdate and LateUpdate.
 * When the player enters the trigger, the gate closes. When an orb is put into the room's
 * container, the sun boss pulls three orbs out of the bullet orb's indicators and hands them to
 * the sun world's containers, then leaves. When the orb is picked up again, a lift carries the
 * player up its path and the component disables itself. Each Set* method sets up its state once
 * and resets stateTimer. The matching *State method advances that state each frame and moves on
 * when its time threshold is reached. LateUpdate drives the camera pivot, the two gravity-ring
 * materials, the boss fade and the orb scaling, and several of its checks depend on the order of
 * the State enum.
 */
using UnityEngine;
using CameraShake;

public class AncestorRoomLogicSunAlter : MonoBehaviour
{
    public Animator roomRingAnimator;
    public Animator bridgeAnimator;
    public Animator clawAnimator;

    public Collider centerCollider;

    [Space]
    public Transform transversiumOrbTarget;
    public Transform cloakOrbTarget;
    public Transform teleportOrbTarget;

    [Space]
    public GuidReference transversiumOrb_ref;
    public GuidReference cloakOrb_ref;
    public GuidReference teleportOrb_ref;

    public GuidReference bulletOrb_ref;

    public GuidReference bullet_threeOrbMegaPuzzle_ref;

    [Header("---- Idle ----")]

    public CollisionEvents enterTrigger;

    /// <summary>
    /// Animator parameter hashes are computed once per instance, so later Play and SetTrigger calls
    /// skip string lookups.
    /// </summary>
    private int loadFinished = Animator.StringToHash("_LoadFinished");

    [Header("---- Close ----")]

    public UniverseEvent evtGateClose;
    public RumbleSettings rumbleGateClose;
    public GameObject gateCollision;

    private int roomCloseAnim = Animator.StringToHash("Room Close Anim");

    [Header("---- Awaken ----")]

    public OrbContainer orbContainer;

    public AnimationCurve orbToBossCurve;

    public CameraBlendBox alterCamBlendBox;

    [Header("---- Leave ----")]

    public Transform sunBoss;
    public Transform sunBossLeaveTarget;
    public AnimationCurve leaveCurve;

    [Header("---- Lift ----")]

    public Transform lift;
    public GameObject liftDoor;

    public Rigidbody liftRigidbody;

    public MovingGround liftMovingGround;

    public Collider wallsColliderWhenLiftDocked;

    public Collider liftEdgeColl;

    private int startClawAnim = Animator.StringToHash("_StartClaw");
    private int removeClawAnim = Animator.StringToHash("_RemoveClaw");
    private int removePedestalAnim = Animator.StringToHash("_RemovePedestal");

    private int retractBridgeAnim = Animator.StringToHash("retract");

    [Space]
    public SmoothPath liftSmoothPath;

    public Transform liftStartPos;
    public Transform liftDetachPos;
    public Transform liftUp;

    public AnimationCurve liftDetachCurve;
    public AnimationCurve liftUpCurve;

    [Header("Boss & Spire")]
    public SunLiftBoss sunLiftBoss;
    private int intro = Animator.StringToHash("Intro");
    private int platformDownAnim = Animator.StringToHash("04_Platform_DOWN");

    public Animator spireAnimator;

    public Renderer gravityRingRenderer;
    public Renderer gravityRingRenderer2;

    [ColorUsage(true, true)]
    public Color gravityRingPulseColor;
    public AnimationCurve gravityRingPulseCurve;
    public AnimationCurve gravityRingSinglePulseCurve;
    public AnimationCurve gravityRingsAlphaClipCurve;

    public AnimationCurve stealOrbXOffsetCurve;

    public CameraShakeSettingsBase leaveCameraShake;

    public AnimationCurve cloakifyCurve;

    [Header("Rumble")]
    public RumbleSettings bossLeaveRumble;
    public RumbleSettings liftRumble;

    [Header("Audio")]
    public AudioSourceController audSunBossStealSeq;
    public UniverseEvent evtSunBossStealSeq;

    public AudioSourceController audLift;
    public UniverseEvent evtLift;

    /// <summary>
    /// One block is shared by both gravity-ring renderers; LateUpdate overwrites only _BaseMap_ST
    /// between the two SetPropertyBlock calls, so _Cutoff and _EmissionColor are the same on both
    /// rings.
    /// </summary>
    private MaterialPropertyBlock gravityRingPropertyBlock;

    /// <summary>
    /// Cached from the bullet orb's indicators in SetCloseState, so they are null until the gate
    /// has closed; AwakeState and LateUpdate read them only in later states.
    /// </summary>
    private Transform transversiumIndicator;
    private Transform cloakIndicator;
    private Transform teleportIndicator;

    private float transversiumLightStart;
    private float cloakLightStart;
    private float teleportLightStart;

    private Vector3 transversiumIndicatorStartPos;
    private Vector3 cloakIndicatorStartPos;
    private Vector3 teleportIndicatorStartPos;

    private Orb transversiumOrb;
    private Orb cloakOrb;
    private Orb teleportOrb;

    private Orb bulletOrb;

    private Orb[] allOrbs;

    /// <summary>
    /// Indexed in allOrbs order (0 transversium, 1 cloak, 2 teleport); an entry turns true once
    /// that orb has reached the boss, and from then on LateUpdate keeps that orb at scale .1.
    /// </summary>
    private bool[] _orbsScaledDown;

    private OrbContainer orbContainerTransversium;
    private OrbContainer orbContainerCloak;
    private OrbContainer orbContainerTeleport;

    /// <summary>
    /// Each flag is latched on the first Awake frame where that orb's travel fraction goes above
    /// zero; it fixes the indicator's start position and stops the LateUpdate jitter for that
    /// indicator.
    /// </summary>
    private bool transversiumStealStarted;
    private bool cloakStealStarted;
    private bool teleportStealStarted;

    private bool _bulletOrbVolumeActive = true;
    private Vector3 _bulletOrbCookieLightScale;

    public float orbIndicatorShakeDuration = 2f;

    private Vector3 sunBossLeaveStartPos;

    private Vector3 liftPreviousPos;

    public float detachStartTime = 6f;

    /// <summary>
    /// Reset to zero by each Set* method that needs it, so every timed threshold is measured from
    /// the start of the current state.
    /// </summary>
    private float stateTimer;
    private float pulseTimer;

    /// <summary>
    /// These two are never reset: gravityRingFadeTimer counts only from Leave onward and
    /// bossFadeTimer counts from Awake onward, so each feeds its curve once over the whole
    /// sequence.
    /// </summary>
    private float gravityRingFadeTimer;
    private float bossFadeTimer;

    private ExternalCameraBlendBoxModifier boxModifier;

    public float leaveDuration = 4f;

    [Space]
    public float detachDuration = 1f;

    [Space]
    public float delayDuration = 2f;

    [Space]
    public float upDuration = 6f;

    State state = State.Idle;

    /// <summary>
    /// True while the camera is easing toward the custom pivot; LateUpdate clears it once the
    /// player carries an orb, and customCamFrac then eases back to zero.
    /// </summary>
    private bool customCamPivotActive;
    private float customCamFrac;
    public Transform customCamPivot;

    public LookAt lookAt;

    private bool _isBossLeaving;
    private float _bossLeaveTimer;

    private void Awake()
    {
        // The call passes this component in before Start runs.
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        // Each animator keeps its state while its object is inactive, so poses set here and in
        // later states are not reset.
        roomRingAnimator.keepAnimatorStateOnDisable = true;
        roomRingAnimator.SetTrigger(loadFinished);

        gateCollision.SetActive(false);

        bridgeAnimator.keepAnimatorStateOnDisable = true;
        bridgeAnimator.SetTrigger(loadFinished);

        clawAnimator.keepAnimatorStateOnDisable = true;

        orbContainer.orbPutDownEvent += OnOrbPutDown;
        orbContainer.orbPickUpEvent += OnOrbPickedUp;

        enterTrigger.OnTriggerEnterEvent += OnRoomEnter;

        // Resolves each orb through its GuidReference; Start assumes all four references resolve
        // to objects that carry an Orb.
        transversiumOrb = transversiumOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        cloakOrb = cloakOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        teleportOrb = teleportOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        bulletOrb = bulletOrb_ref.gameObject.GetComponentNoAlloc<Orb>();

        var sunUni = Universe.GetUniverseInParent(this).GetComponentNoAlloc<StateLoader_SunWorld>();
        orbContainerCloak = sunUni.orbContainerCloak;
        orbContainerTransversium = sunUni.orbContainerTransversium;
        orbContainerTeleport = sunUni.orbContainerTeleport;

        // The starting point-light intensities are saved because AwakeState ramps each light from
        // 0 back up to this value while the orb travels.
        transversiumLightStart = transversiumOrb.pointLight.intensity;
        cloakLightStart = cloakOrb.pointLight.intensity;
        teleportLightStart = teleportOrb.pointLight.intensity;

        // The order here sets the meaning of the _orbsScaledDown indices used in AwakeState and
        // LateUpdate.
        allOrbs = new[] { transversiumOrb, cloakOrb, teleportOrb };

        _orbsScaledDown = new bool[allOrbs.Length];

        _bulletOrbVolumeActive = true;
        // The original cookie-light scale is kept so AwakeState can flatten the light and then
        // restore it exactly.
        _bulletOrbCookieLightScale = bulletOrb.GetOrbVisuals().cookieLightUp.transform.localScale;

        liftDoor.SetActive(false);

        liftMovingGround.SetRigidBody(liftRigidbody);

        SetIdle();

        gravityRingPropertyBlock = new MaterialPropertyBlock();

        sunLiftBoss.SetMaterialLerp(1f);
        // The modifier is registered with the alter blend box's translator; AwakeState writes its
        // externalZoom to zoom the camera during the steal.
        boxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        alterCamBlendBox.GetComponent<CameraBlendBoxTranslateFromPivot>().AddExternalModifier(boxModifier);
    }

    /// <summary>
    /// Puts the room straight into its finished layout without playing any of the sequence: the
    /// claw is posed at the end of its down animation, the lift is placed at the end of its path,
    /// and the boss is hidden. The component is then disabled so no Update runs.
    /// </summary>
    public void LoadFinished()
    {
        liftDoor.SetActive(false);
        wallsColliderWhenLiftDocked.enabled = true;

        liftEdgeColl.enabled = false;

        state = State.Complete;

        orbContainer.disablePutDown = true;

        clawAnimator.Play(platformDownAnim, 0, 1f);

        {
            // Uses the same pose formula as LiftState at t = 1. The yaw gains 180 *
            // InverseLerp(0.1, 0.9, t), so the full 180-degree turn is applied once t reaches 0.9.
            float t = 1f;

            // The curve's value at 1 is used, so the lift lands where the animated lift would
            // finish.
            t = liftUpCurve.Evaluate(t);

            // The transform is written directly rather than through MovePosition, so the lift is
            // placed at once instead of being moved through physics.
            liftRigidbody.transform.position = liftSmoothPath.GetPosition(t);

            Vector3 euler = liftSmoothPath.GetRotation(t).eulerAngles;
            euler.x = 0f;
            euler.z = 0f;
            euler.y += 180f * Mathf.InverseLerp(0.1f, 0.9f, t);
            liftRigidbody.transform.rotation = Quaternion.Euler(euler);
        }

        sunLiftBoss.gameObject.SetActive(false);

        gateCollision.SetActive(true);

        lookAt.isActive = false;

        enabled = false;
    }

    private void SetIdle()
    {
        state = State.Idle;

        sunLiftBoss.PlayAnimation(SunLiftBoss.Animations.AncestorStealOrbs_Dormant, 0f);
    }

    private void SetCloseState()
    {
        OrbCheat();

        // Caches the indicator transforms that AwakeState moves during the steal; the indices are
        // the bullet orb's indicator slots as given.
        transversiumIndicator = bulletOrb.GetOrbGraphicsController().indicators[0].transform;
        cloakIndicator = bulletOrb.GetOrbGraphicsController().indicators[1].transform;
        teleportIndicator = bulletOrb.GetOrbGraphicsController().indicators[3].transform;

        UniverseEvent.Trigger(evtGateClose, this, nameof(evtGateClose));

        RumbleManager.Rumble(rumbleGateClose, gameObject);

        roomRingAnimator.Play(roomCloseAnim);

        gateCollision.SetActive(true);

        bridgeAnimator.Play(retractBridgeAnim);

        state = State.Close;

        // Translate uses the box's own axes by default, so the box moves 30 units along its local
        // back direction.
        alterCamBlendBox.transform.Translate(Vector3.back * 30f);
    }

    private void CloseState()
    {
    }

    private void SetPrepareAwakeState()
    {
        // Moves the alter camera box forward 6.5 units and adds a 0.25 zoom offset for the
        // awakening shot.
        alterCamBlendBox.gameObject.GetComponentNoAlloc<CameraBlendBoxTranslateFromPivot>().translateOffset = Vector3.forward * 6.5f;
        alterCamBlendBox.gameObject.GetComponentNoAlloc<CameraBlendBoxTranslateFromPivot>().zoomOffset = 0.25f;

        // The pivot starts at the player, and LateUpdate then drags it toward the bullet orb while
        // customCamPivotActive is true.
        customCamPivotActive = true;

        customCamPivot.position = Globals.player.transform.position;

        Globals.cameraScript.SetCameraTarget(customCamPivot);

        // Both pick-up and put-down are blocked from here on; SetOpenClawState and LeaveState turn
        // pick-up back on later.
        orbContainer.disablePickUp = true;
        orbContainer.disablePutDown = true;

        stateTimer = 0f;
        pulseTimer = 0f;

        state = State.PrepareAwake;

        spireAnimator.Play(intro);
        sunLiftBoss.PlayAnimation(SunLiftBoss.Animations.AncestorStealOrbs_Dormant, .2f);

        Audio.Play(audSunBossStealSeq, this);
        UniverseEvent.Trigger(evtSunBossStealSeq, this, nameof(evtSunBossStealSeq));

        lookAt.isActive = true;
        // The look-at target follows the bullet orb, and PrepareAwakeState keeps it there every
        // frame.
        lookAt._transformToLookAt.transform.position = bulletOrb.transform.position;
    }

    private void PrepareAwakeState()
    {
        stateTimer += Time.deltaTime;

        lookAt._transformToLookAt.transform.position = bulletOrb.transform.position;

        // After 2 seconds the steal phase starts.
        if (stateTimer > 2f)
        {
            SetAwakeState();
        }
    }

    private void SetAwakeState()
    {
        // Each orb is released from whatever it was following and given the starting values of the
        // steal animation: visuals at 0.25 scale, volume light fully on, downward cookie light
        // off.
        for (int i = 0, c = allOrbs.Length; i < c; i++)
        {
            Orb o = allOrbs[i];
            o.SetTransformToFollow(null);
            o.GetOrbVisuals().transform.localScale = Vector3.one * .25f;
            o.GetOrbVisuals().SetVolumeLightFadeOutScale(1f);
            o.GetOrbVisuals().cookieLightDown.intensity = 0f;
        }

        // With the indicator system off, AwakeState and LateUpdate can move the indicator
        // transforms directly; SetLeaveState turns the system back on.
        OrbsWithinOrbsIndicatorSystem.instance.enabled = false;

        stateTimer = 0f;
        state = State.Awake;
    }

    private void AwakeState()
    {
        stateTimer += Time.deltaTime;

        // Eases the external zoom from 0 to 1.2 over the first 5.5 seconds; for example, at 2.75 s
        // SmoothStep(0, 1, 0.5) gives 0.5, so the zoom is 0.6.
        boxModifier.externalZoom = 1.2f * Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0f, 5.5f, stateTimer));

        // With the default detachStartTime 6 and orbIndicatorShakeDuration 2, the transversium orb
        // travels from 8 s to 10 s, the cloak orb from 9.75 s to 11.75 s and the teleport orb from
        // 11.5 s to 13.5 s. Each span feeds the same travel curve and adds its own single pulse.
        float inFrac = Mathf.InverseLerp(detachStartTime + orbIndicatorShakeDuration, detachStartTime + orbIndicatorShakeDuration + 2f, stateTimer);
        float frac = orbToBossCurve.Evaluate(inFrac);
        float pulse = gravityRingSinglePulseCurve.Evaluate(inFrac);

        if (frac > 0f && !transversiumStealStarted)
        {
            transversiumStealStarted = true;

            transversiumIndicatorStartPos = transversiumIndicator.position;

            gravityRingPulseColor = sunLiftBoss._flareColors[1];
        }


        // Between 8 s and 10 s the camera's look-at target slides from the bullet orb to the sun
        // boss.
        lookAt._transformToLookAt.transform.position = Vector3.Lerp(bulletOrb.transform.position, sunBoss.transform.position, Mathf.InverseLerp(8f, 10f, stateTimer));


        // The test `stateTimer >= T && stateTimer - deltaTime < T` is true only on the frame the
        // timer crosses T, so these calls run once.
        if (stateTimer >= .2f && stateTimer - Time.deltaTime < .2f)
        {
            bulletOrb.GetOrbVisuals().SetVolumeLightActive(false, .5f);
            bulletOrb.GetOrbVisuals().SetCookieLightsActive(false, .5f);
            _bulletOrbVolumeActive = false;
        }
        // From 0.2 s to 0.7 s the up cookie light is squashed to 0.001 in x and y while its z
        // scale is kept; the squashed scale is held until the restore time.
        if (stateTimer >= .2f && stateTimer < 2.8f + .5f + 1f + .367f)
        {
            float tFrac = Mathf.InverseLerp(.2f, .7f, stateTimer);

            Vector3 flatScale = new Vector3(.001f, .001f, _bulletOrbCookieLightScale.z);

            bulletOrb.GetOrbVisuals().cookieLightUp.transform.localScale = Vector3.Lerp(_bulletOrbCookieLightScale, flatScale, tFrac);
        }
        // The restore time is 2.8 + 0.5 + 1 + 0.367 = 4.667 s; on that frame the lights fade back
        // in over 0.25 s and the cookie light takes its saved scale.
        if (stateTimer >= 2.8f + .5f + 1f + .367f && stateTimer - Time.deltaTime < 2.8f + .5f + 1f + .367f)
        {
            bulletOrb.GetOrbVisuals().SetVolumeLightActive(true, .25f);
            bulletOrb.GetOrbVisuals().SetCookieLightsActive(true, .25f);
            bulletOrb.GetOrbVisuals().cookieLightUp.transform.localScale = _bulletOrbCookieLightScale;
        }


        if (transversiumStealStarted)
        {
            // The sideways wobble is a 3 rad/s sine whose amplitude comes from
            // stealOrbXOffsetCurve at the same input fraction.
            Vector3 xOffset = Vector3.right * (Mathf.Sin(stateTimer * 3f) * stealOrbXOffsetCurve.Evaluate(inFrac));
            // The start point is pushed 20 units to the right as frac grows, and the result is
            // lerped toward the target by frac. For example, at frac 0.5 the position is halfway
            // between (start + 10 right + wobble) and the target, and at frac 1 it is exactly on
            // the target.
            Vector3 newIndicatorPos = Vector3.Lerp(transversiumIndicatorStartPos + Vector3.right * (20f * frac) + xOffset, transversiumOrbTarget.position, frac);

            transversiumIndicator.position = newIndicatorPos;
            transversiumOrb.transform.transform.position = newIndicatorPos;
            // Over frac .025 to .55 the visuals grow from .25 to .6; over frac .4 to .9 the
            // indicator shrinks from .4 to 0.
            transversiumOrb.GetOrbVisuals().transform.localScale = Vector3.one * Mathf.Lerp(.25f, .6f, Mathf.InverseLerp(.025f, .55f, frac));
            transversiumIndicator.localScale = Vector3.one * Mathf.Lerp(.4f, 0f, Mathf.InverseLerp(.4f, .9f, frac));

            // inFracDown reaches 1 at frac 0.5, so the light swap is already complete halfway
            // along the flight.
            float inFracDown = Mathf.InverseLerp(.0f, .5f, frac);

            transversiumOrb.GetOrbVisuals().SetVolumeLightFadeOutScale(1 - inFracDown);
            transversiumOrb.GetOrbVisuals().cookieLightDown.intensity = inFracDown;

            transversiumOrb.pointLight.intensity = Mathf.Lerp(0f, transversiumLightStart, inFracDown);

            // Once the orb arrives, boss holder 1 is switched on and the orb is marked for the .1
            // scale in LateUpdate; the IsOrbHolderActive check keeps this from repeating.
            if (frac >= 1f && !sunLiftBoss.IsOrbHolderActive(1))
            {
                _orbsScaledDown[0] = true;
                sunLiftBoss.ActivateOrbHolder(1);
            }
        }


        inFrac = Mathf.InverseLerp(detachStartTime + orbIndicatorShakeDuration + 1.75f, detachStartTime + orbIndicatorShakeDuration + 1.75f + 2f, stateTimer);
        frac = orbToBossCurve.Evaluate(inFrac);
        pulse += gravityRingSinglePulseCurve.Evaluate(inFrac);

        if (frac > 0f && !cloakStealStarted)
        {
            cloakStealStarted = true;

            cloakIndicatorStartPos = cloakIndicator.position;

            gravityRingPulseColor = sunLiftBoss._flareColors[0];
        }

        if (cloakStealStarted)
        {
            Vector3 xOffset = Vector3.right * (Mathf.Sin(stateTimer * 3f) * stealOrbXOffsetCurve.Evaluate(inFrac));
            // Same flight as the transversium orb, but the start point drifts 16 units left and
            // the visuals start at .3 instead of .25.
            Vector3 newIndicatorPos = Vector3.Lerp(cloakIndicatorStartPos + Vector3.left * (16f * frac) + xOffset, cloakOrbTarget.position, frac);

            cloakIndicator.transform.position = newIndicatorPos;
            cloakOrb.transform.position = newIndicatorPos;
            cloakOrb.GetOrbVisuals().transform.localScale = Vector3.one * Mathf.Lerp(.3f, .6f, Mathf.InverseLerp(.025f, .5f, frac));
            cloakIndicator.localScale = Vector3.one * Mathf.Lerp(.4f, 0f, Mathf.InverseLerp(.4f, .9f, frac));

            float inFracDown = Mathf.InverseLerp(.0f, .5f, frac);

            cloakOrb.GetOrbVisuals().SetVolumeLightFadeOutScale(1 - inFracDown);
            cloakOrb.GetOrbVisuals().cookieLightDown.intensity = inFracDown;

            cloakOrb.pointLight.intensity = Mathf.Lerp(0f, cloakLightStart, inFracDown);

            // Cloak maps to holder 0 and flare color 0, while its _orbsScaledDown slot is 1.
            if (frac >= 1f && !sunLiftBoss.IsOrbHolderActive(0))
            {
                _orbsScaledDown[1] = true;
                sunLiftBoss.ActivateOrbHolder(0);
            }
        }


        inFrac = Mathf.InverseLerp(detachStartTime + orbIndicatorShakeDuration + 3.5f, detachStartTime + orbIndicatorShakeDuration + 3.5f + 2f, stateTimer);
        frac = orbToBossCurve.Evaluate(inFrac);
        pulse += gravityRingSinglePulseCurve.Evaluate(inFrac);

        if (frac > 0f && !teleportStealStarted)
        {
            teleportStealStarted = true;

            teleportIndicatorStartPos = teleportIndicator.position;

            gravityRingPulseColor = sunLiftBoss._flareColors[2];
        }

        if (teleportStealStarted)
        {
            Vector3 xOffset = Vector3.right * (Mathf.Sin(stateTimer * 3f) * stealOrbXOffsetCurve.Evaluate(inFrac));
            // The teleport orb's start point drifts 15 units upward rather than sideways.
            Vector3 newIndicatorPos = Vector3.Lerp(teleportIndicatorStartPos + Vector3.up * (15f * frac) + xOffset, teleportOrbTarget.position, frac);

            teleportIndicator.transform.position = newIndicatorPos;
            teleportOrb.transform.position = newIndicatorPos;
            teleportOrb.GetOrbVisuals().transform.localScale = Vector3.one * Mathf.Lerp(.3f, .6f, Mathf.InverseLerp(.025f, .5f, frac));
            teleportIndicator.localScale = Vector3.one * Mathf.Lerp(.4f, 0f, Mathf.InverseLerp(.4f, .9f, frac));

            float inFracDown = Mathf.InverseLerp(.0f, .5f, frac);

            teleportOrb.GetOrbVisuals().SetVolumeLightFadeOutScale(1 - inFracDown);
            teleportOrb.GetOrbVisuals().cookieLightDown.intensity = inFracDown;

            teleportOrb.pointLight.intensity = Mathf.Lerp(0f, teleportLightStart, inFracDown);

            if (frac >= 1f && !sunLiftBoss.IsOrbHolderActive(2))
            {
                _orbsScaledDown[2] = true;
                sunLiftBoss.ActivateOrbHolder(2);
            }
        }

        
        // pulse is the sum of the three single-pulse values; Color.Lerp clamps its factor to 0–1,
        // so overlapping pulses cannot go past the last chosen flare color.
        Color c = Color.Lerp(Color.black, gravityRingPulseColor, pulse);

        // Only the block is written here; LateUpdate runs after Update in the same frame and
        // pushes the block to both ring renderers.
        gravityRingPropertyBlock.SetColor("_EmissionColor", c);


        // With the default detachStartTime the boss leaves at 15.5 s, two seconds after the last
        // orb arrives.
        if (stateTimer > detachStartTime + 9.5f)
        {
            SetLeaveState();
        }
    }

    private void SetLeaveState()
    {
        // Each stolen orb is attached to its sun world container and set to follow its target, so
        // from now on the orb moves with its follow target instead of being moved by this class.
        orbContainerCloak.AttachOrb(cloakOrb);
        cloakOrb.SetTransformToFollow(cloakOrbTarget);

        orbContainerTransversium.AttachOrb(transversiumOrb);
        transversiumOrb.SetTransformToFollow(transversiumOrbTarget);

        orbContainerTeleport.AttachOrb(teleportOrb);
        teleportOrb.SetTransformToFollow(teleportOrbTarget);

        OrbsWithinOrbsIndicatorSystem.instance.enabled = true;

        // Indicators go back to the .4 scale they had before the steal shrank them.
        cloakIndicator.localScale = Vector3.one * .4f;
        transversiumIndicator.localScale = Vector3.one * .4f;
        teleportIndicator.localScale = Vector3.one * .4f;

        // BossLeave lerps from this start position; it runs every Update while _isBossLeaving is
        // true, even after the state moves on to OpenClaw.
        sunBossLeaveStartPos = sunBoss.position;

        sunLiftBoss.PlayAnimation(SunLiftBoss.Animations.AncestorStealOrbs_Leave, 0f);

        if (bossLeaveRumble != null)
        {
            RumbleManager.Rumble(bossLeaveRumble, sunBoss.gameObject);
        }

        CameraShakeManager.Shake(leaveCameraShake);

        stateTimer = 0f;
        gravityRingFadeTimer = 0f;
        _bossLeaveTimer = 0f;
        _isBossLeaving = true;
        state = State.Leave;
    }

    private void LeaveState()
    {
        stateTimer += Time.deltaTime;

        // With the default leaveDuration of 4, the claw opens 2 seconds into Leave, while the boss
        // is still moving.
        float t = leaveDuration - 2f;

        if (stateTimer >= t && stateTimer - Time.deltaTime < t)
        {
            SetOpenClawState();
            orbContainer.disablePickUp = false;
        }
    }

    private void BossLeave()
    {
        if (!_isBossLeaving)
        {
            return;
        }

        _bossLeaveTimer += Time.deltaTime;

        // _bossLeaveTimer / leaveDuration is not clamped before going into the curve; the t >= 1
        // check ends the movement on the first frame it is reached.
        float t = _bossLeaveTimer / leaveDuration;
        float frac = leaveCurve.Evaluate(t);

        sunBoss.position = Vector3.Lerp(sunBossLeaveStartPos, sunBossLeaveTarget.position, frac);

        if (t >= 1f)
        {
            // At the end the boss is moved 50 units further left and its object is deactivated,
            // which also stops it from being drawn.
            sunBoss.position += Vector3.left * 50f;
            sunLiftBoss.gameObject.SetActive(false);
            _isBossLeaving = false;
        }
    }

    private void SetOpenClawState()
    {
        lookAt._transformToLookAt.transform.position = bulletOrb.transform.position;

        // Pick-up is enabled again; picking the orb up fires OnOrbPickedUp, which starts the lift.
        orbContainer.disablePickUp = false;

        stateTimer = 0f;
        state = State.OpenClaw;
    }

    private void OpenClawState()
    {
        lookAt._transformToLookAt.transform.position = bulletOrb.transform.position;

        stateTimer += Time.deltaTime;
    }

    private void SetLiftState()
    {
        centerCollider.enabled = false;
        lookAt.isActive = false;

        stateTimer = 0f;

        // The player is forced onto the lift's moving ground for the whole ride; SetCompleteState
        // clears this.
        Globals.player.SetForcedCustomMovingGround(liftMovingGround);

        liftDoor.SetActive(true);

        // The starting position is seeded so the first LiftState velocity is measured from where
        // the lift actually is.
        liftPreviousPos = liftRigidbody.transform.position;

        clawAnimator.CrossFadeInFixedTime(platformDownAnim, .1f);

        Audio.Play(audLift, this);
        UniverseEvent.Trigger(evtLift, this, nameof(evtLift));

        state = State.Lift;
    }

    private void LiftState()
    {
        // Guards the velocity division below against a zero time step.
        if (Time.deltaTime <= 0f)
        {
            return;
        }

        stateTimer += Time.deltaTime;

        // Linear progress over upDuration is clamped to 0–1 and then shaped by the curve; for
        // example, with upDuration 6 the input is 0.5 at 3 s.
        float frac = Mathf.Clamp01(stateTimer / upDuration);

        frac = liftUpCurve.Evaluate(frac);

        // The lift is moved through the rigidbody because LiftState runs from FixedUpdate.
        liftRigidbody.MovePosition(liftSmoothPath.GetPosition(frac));

        Vector3 euler = liftSmoothPath.GetRotation(frac).eulerAngles;
        // Only the path's yaw is kept, so the lift never pitches or rolls, and it gains up to 180
        // degrees of extra turn between path fractions 0.1 and 0.9.
        euler.x = 0f;
        euler.z = 0f;
        euler.y += 180f * Mathf.InverseLerp(0.1f, 0.9f, frac);
        liftRigidbody.MoveRotation(Quaternion.Euler(euler));

        Vector3 newPos = liftRigidbody.transform.position;
        // Velocity is the lift's displacement since the last step divided by the step time, and it
        // is passed to the moving ground.
        liftMovingGround.velocity = (newPos - liftPreviousPos) / Time.deltaTime;
        liftPreviousPos = newPos;

        // The check uses the curved fraction, so the lift finishes only when liftUpCurve reaches
        // 1.
        if (frac >= 1f)
        {
            if (liftRumble != null)
            {
                RumbleManager.Rumble(liftRumble, liftRigidbody.gameObject);
            }

            SetCompleteState();
        }
    }

    private void SetCompleteState()
    {
        Globals.player.SetForcedCustomMovingGround(null);

        // Restores full visual scale on the three orbs; LateUpdate's .1 scaling has already
        // stopped because it applies only in Awake and Leave.
        transversiumOrb.GetOrbVisuals().transform.localScale = Vector3.one;
        cloakOrb.GetOrbVisuals().transform.localScale = Vector3.one;
        teleportOrb.GetOrbVisuals().transform.localScale = Vector3.one;

        liftDoor.SetActive(false);
        wallsColliderWhenLiftDocked.enabled = true;

        liftEdgeColl.enabled = false;

        state = State.Complete;

        enabled = false;
    }

    private void Update()
    {
        switch (state)
        {
            // Idle, Lift and Complete have no per-frame work here: Idle waits for the trigger and
            // Lift is stepped in FixedUpdate.
            case State.Close:
                CloseState();
                break;
            case State.PrepareAwake:
                PrepareAwakeState();
                break;
            case State.Awake:
                AwakeState();
                break;
            case State.Leave:
                LeaveState();
                break;
            case State.OpenClaw:
                OpenClawState();
                break;
        }

        // Runs outside the switch so the boss keeps moving after Leave hands over to OpenClaw.
        BossLeave();
    }

    private void FixedUpdate()
    {
        if (state == State.Lift)
        {
            LiftState();
        }
    }

    private void LateUpdate()
    {
        // The pivot logic runs only while the camera is actually targeting the pivot, so it stops
        // once the target is released.
        if (Globals.cameraScript.target == customCamPivot)
        {
            if (customCamPivotActive)
            {
                // Eases in at 0.75 per second, taking about 1.33 s to reach 1, and eases out at 1
                // per second.
                customCamFrac = Mathf.MoveTowards(customCamFrac, 1f, Time.deltaTime * .75f);
            }
            else
            {
                customCamFrac = Mathf.MoveTowards(customCamFrac, 0f, Time.deltaTime);
            }

            Vector3 attractPos = Globals.player.transform.position;
            // Blends the pivot's x toward the bullet orb: with the player at x 0 and the orb at x
            // 10, the attract x is 6, and at customCamFrac 0.5 the pivot sits at x 3.
            attractPos.x = .4f * Globals.player.transform.position.x + .6f * bulletOrb.transform.position.x;

            customCamPivot.transform.position = Vector3.Lerp(Globals.player.transform.position, attractPos, customCamFrac);

            if (customCamFrac > .5f && Globals.player.GetCarriedOrb() != null)
            {
                customCamPivotActive = false;
            }

            if (!customCamPivotActive && customCamFrac <= 0f)
            {
                Globals.cameraScript.SetCameraTarget(null);
            }
        }

        pulseTimer += Time.deltaTime;


        if (state == State.Awake)
        {
            if (!transversiumStealStarted)
            {
                // Before each steal starts, its indicator jitters along x at its own sine
                // frequency, moving by up to 1.2 units per second.
                transversiumIndicator.position += new Vector3(Mathf.Sin(Time.time * 49f), 0f, 0f) * 1.2f * Time.deltaTime;
            }

            if (!cloakStealStarted)
            {
                cloakIndicator.position += new Vector3(Mathf.Sin(-Time.time * 69f), 0f, 0f) * 1.2f * Time.deltaTime;
            }

            if (!teleportStealStarted)
            {
                teleportIndicator.position += new Vector3(Mathf.Sin(Time.time * 59f), 0f, 0f) * 1.2f * Time.deltaTime;
            }
        }

        // The >= tests depend on the enum order, so Leave, OpenClaw, Lift and Complete all fade
        // the rings; before Leave the cutoff is held at 0.8.
        if (state >= State.Leave)
        {
            gravityRingFadeTimer += Time.deltaTime;

            gravityRingPropertyBlock.SetFloat("_Cutoff", gravityRingsAlphaClipCurve.Evaluate(gravityRingFadeTimer));
        }
        else
        {
            gravityRingPropertyBlock.SetFloat("_Cutoff", .8f);
        }

        // The first ring tiles 4x4 and scrolls at 1.5 and 0.3 per second; Mathf.Repeat wraps the
        // offsets into 0–1.
        gravityRingPropertyBlock.SetVector
            ("_BaseMap_ST", new Vector4(4f, 4f, Mathf.Repeat(Time.time * 1.5f, 1f), Mathf.Repeat(Time.time * .3f, 1f)));

        gravityRingRenderer.SetPropertyBlock(gravityRingPropertyBlock);

        // The second ring tiles 3x3 and scrolls the other way, half a second out of phase, with
        // its x offset halved.
        gravityRingPropertyBlock.SetVector
            ("_BaseMap_ST", new Vector4(3f, 3f, -Mathf.Repeat((Time.time + .5f) * 1f, 1f) / 2f, -Mathf.Repeat((Time.time + .5f) * .3f, 1f)));

        gravityRingRenderer2.SetPropertyBlock(gravityRingPropertyBlock);


        // The boss material lerp starts at 1 in Start and follows cloakifyCurve from the moment
        // Awake begins.
        if (state >= State.Awake)
        {
            bossFadeTimer += Time.deltaTime;

            sunLiftBoss.SetMaterialLerp(cloakifyCurve.Evaluate(bossFadeTimer));
        }


        // Arrived orbs are held at .1 scale every frame through Awake and Leave.
        if (state == State.Awake || state == State.Leave)
        {
            if (_orbsScaledDown[0])
            {
                transversiumOrb.SetScale(.1f);
            }

            if (_orbsScaledDown[1])
            {
                cloakOrb.SetScale(.1f);
            }
                
            if (_orbsScaledDown[2])
            {
                teleportOrb.SetScale(.1f);
            }
        }
    }

    private void OrbCheat()
    {
    }

    private void OnRoomEnter(Collider coll)
    {
        // Only the player's collider starts the sequence, and only from Idle, so the gate closes
        // once.
        if (state == State.Idle && coll == Globals.player.collider)
        {
            SetCloseState();
        }
    }

    /// <summary>
    /// The event moves to PrepareAwake with no state check of its own.
    /// </summary>
    private void OnOrbPutDown()
    {
        SetPrepareAwakeState();
    }

    private void OnOrbPickedUp()
    {
        // Likewise starts the lift from whatever state is current.
        SetLiftState();
    }

    /// <summary>
    /// The members are declared in sequence order, and LateUpdate compares states with &gt;=, so
    /// reordering them changes which effects run.
    /// </summary>
    enum State
    {
        Idle,
        Close,
        PrepareAwake,
        Awake,
        Leave,
        OpenClaw,
        Lift,
        Complete
    }
}
