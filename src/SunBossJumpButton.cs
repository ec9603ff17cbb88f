/*
 * Runs a one-shot launch pad as a state machine, with one handler per state chosen in Update. The
 * pad wakes when the player carries the reward orb near the charge pivot, or when autoActivate is
 * set and the player stands in the trigger. It then shows its rings and waits for a grounded warp
 * press. Charging pulls the player onto the pivot. Letting go early drops them back to Active,
 * while a full charge flies them along playerPath, lands them and marks the pad Complete. Update
 * writes the shared stateTimer, cameraBlendTarget and cameraTargetPos, which LateUpdate reads to
 * move the camera and override the player's rotation.
 */
using System.Runtime.CompilerServices;
using System;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Implements iStompable so the player can register the pad while inside the trigger;
/// IsStompEnabled always returns false.
/// </summary>
public class SunBossJumpButton : MonoBehaviour, iStompable
{
    /// <summary>
    /// The usual order is Idle, Prepare, Active, Charge, then either CancelCharge (which returns to
    /// Active) or Fly, Release, Complete. debugActivate goes from Idle straight to Active, and
    /// LoadCompleted jumps to Complete from any state.
    /// </summary>
    public enum State
    {
        Idle,
        Prepare,
        Active,
        Charge,
        CancelCharge,
        Fly,
        Release,
        Complete
    }

    /// <summary>
    /// Start subscribes to this trigger's enter and exit events, which keep playerInsideTrigger
    /// current.
    /// </summary>
    public CollisionEvents trigger;
    /// <summary>
    /// Lets Idle start Prepare whenever the player is inside the trigger, with no orb needed.
    /// </summary>
    public bool autoActivate;

    public bool debugActivate;

    [Space]
    public SunLiftSphere[] orbSpheres;
    /// <summary>
    /// When this array is non-empty, Start replaces orbSpheres with the SunLiftSphere found on each
    /// referenced object; when it is empty, the inspector array is kept.
    /// </summary>
    public GuidReference[] orbSpheres_refs;
    /// <summary>
    /// Resolved in Start into orbReward, which IdleState compares against the orb the player is
    /// carrying.
    /// </summary>
    public GuidReference orbReward_ref;
    Orb orbReward;

    [Space]
    public Renderer plateRenderer;
    /// <summary>
    /// Per-renderer material taken from plateRenderer.material in Start; every PlatformVisuals
    /// preset writes into it, and OnDestroy destroys it.
    /// </summary>
    private Material platformMaterialInstance;

    /// <summary>
    /// SetCompleteState calls SetActive(false) on each of these objects.
    /// </summary>
    [Space]
    public GameObject[] deactivateOnCompletion;

    public SmoothPath playerPath;
    /// <summary>
    /// flyDuration is the unboosted time in seconds for flyFraction to reach 1; a ring speed boost
    /// shortens the flight.
    /// </summary>
    [Header("----- Fly -----")]
    public float flyDuration = 5.0f;
    public AnimationCurve playerFlyCurve;
    public float flyRotateSpeed = 1.0f;
    /// <summary>
    /// When flyFraction reaches this value, the one-time fall setup runs and landing checks begin.
    /// </summary>
    public float flyCompleteFraction = 0.95f;
    public AnimationCurve fallRotLerpCurve;
    /// <summary>
    /// rollCurve is sampled with the same curved progress used for the path; the result is
    /// multiplied by rollAngle to give the target roll, and OnDrawGizmos colours the path by its
    /// sign.
    /// </summary>
    [Space]
    public AnimationCurve rollCurve;
    public bool debugRoll;
    public float rollAngle = 90.0f;
    public float rollAdjustSpeed = 5.0f;

    [Header("----- Charge -----")]
    public Transform playerChargePivot;
    public AnimationCurve chargePosCurve;
    public AnimationCurve chargeRotCurve;

    /// <summary>
    /// Charge length in seconds; chargeFraction is chargeTimer divided by this value.
    /// </summary>
    public float chargeDuration = 3.0f;
    /// <summary>
    /// Releasing the warp button cancels the charge only below this fraction. At or above it, the
    /// charge runs on to full and the flight starts, so with the defaults the point of no return is
    /// 2.55 s into a 3 s charge.
    /// </summary>
    public float chargeAutoCompleteFraction = 0.85f;
    /// <summary>
    /// Scales the vertical speed of the pull toward the pivot, which is added to the player's
    /// velocity when a charge is cancelled.
    /// </summary>
    public float chargeVelocityInherit = 1.0f;

    [Header("----- Ring -----")]
    public AcceleratorRing acceleratorRing;
    public AcceleratorRing[] additionalAcceleratorRings;

    /// <summary>
    /// Prepare lasts appearTime seconds, and the orb spheres are switched to their prepare-fly
    /// state 2 s before it ends.
    /// </summary>
    [Header("----- Visuals -----")]
    public float appearTime = 4.0f;
    public Material stomataOff;
    public Material stomataOn;
    public MeshRenderer[] stomatas;
    /// <summary>
    /// Extra start delay per stomata index; with 0.05, index 3 waits 0.15 s plus a random 0 to 0.05
    /// s before it begins to light.
    /// </summary>
    public float stomataOffset = 0.05f;
    public float stomataTransitionTime = 0.5f;

    [Header("----- Camera -----")]
    public float cameraBlendEaseIn = 0.5f;
    /// <summary>
    /// cameraBlendEaseIn and cameraBlendEaseOut are the SmoothDamp smooth times, used when the
    /// blend target is above or below the current blend fraction; this field caps the blend speed.
    /// </summary>
    public float cameraBlendMaxSpeed = 1.0f;
    public float cameraBlendEaseOut = 2.0f;

    [Space]
    public PlatformVisuals platformOff;
    public PlatformVisuals platformInactive;
    public PlatformVisuals platformHover;
    public PlatformVisuals platformCharge;

    public SmoothPath cameraPath;

    [Header("-- Camera Path --")]
    public bool cameraPathMove = true;
    public bool cameraPathRotate = true;

    /// <summary>
    /// One set of platform material values. The four presets (off, inactive, hover, charge) are all
    /// applied to the same material instance, so changing preset blends from wherever the previous
    /// preset left the material.
    /// </summary>
    [System.Serializable]
    public class PlatformVisuals
    {
        public float blendSpeedColor = 1.00f;
        public float blendSpeedFloat = 1.00f;
        public float uvOffsetSpeed = 3.00f;

        static string baseTextureProperty = "_BaseTexture";
        static string baseColorProperty = "_BaseColor";
        static string emissiveTextureProperty = "_EmissiveTexture";
        static string emissiveColorProperty = "_EmissiveColor";
        static string emissionFloatProperty = "_Emission";
        static string uv3ColorProperty = "_UV3Color";

        [Space]
        public Texture baseTexture;
        public Color baseColor;

        [Space]
        public Texture emissiveTexture;
        public Color emissiveColor;
        public float emission;

        [Space]
        public Color uv3Color;
        
        /// <summary>
        /// Textures are swapped at once, while colours and emission move toward the preset at
        /// blendSpeed per second. Vector4.MoveTowards limits the straight-line RGBA distance, so at
        /// 60 fps and speed 1 a colour moves about 0.017 per frame. The scroll speed and offset are
        /// passed by ref because the owner keeps them across preset changes, which stops the scroll
        /// from jumping when the preset changes.
        /// </summary>
        public void BlendVisuals(Material materialInstance, ref float platformOffsetSpeed, ref Vector2 platformOffset)
        {
            materialInstance.SetTexture(baseTextureProperty, baseTexture);
            materialInstance.SetTexture(emissiveTextureProperty, emissiveTexture);

            Color newBaseColor = Vector4.MoveTowards(
                materialInstance.GetColor(baseColorProperty),
                baseColor,
                blendSpeedColor * Time.deltaTime);
            materialInstance.SetColor(baseColorProperty, newBaseColor);

            Color newEmissiveColor = Vector4.MoveTowards(
                materialInstance.GetColor(emissiveColorProperty),
                emissiveColor,
                blendSpeedColor * Time.deltaTime);
            materialInstance.SetColor(emissiveColorProperty, newEmissiveColor);

            float newEmission = Mathf.MoveTowards(
                materialInstance.GetFloat(emissionFloatProperty),
                emission,
                blendSpeedFloat * Time.deltaTime);
            materialInstance.SetFloat(emissionFloatProperty, newEmission);

            Color newUv3Color = Vector4.MoveTowards(
                materialInstance.GetColor(uv3ColorProperty),
                uv3Color,
                blendSpeedColor * Time.deltaTime);
            materialInstance.SetColor(uv3ColorProperty, newUv3Color);

            // Scroll speed eases toward this preset's speed at 1.5 units per second, so going from
            // 0 to the default 3 takes 2 s, and the V offset keeps falling by that speed every
            // frame.
            platformOffsetSpeed = Mathf.MoveTowards(platformOffsetSpeed, uvOffsetSpeed, 1.5f * Time.deltaTime);
            platformOffset.y -= platformOffsetSpeed * Time.deltaTime;
            materialInstance.SetTextureOffset(baseTextureProperty, platformOffset);
        }

        /// <summary>
        /// Applies every value at once with no blending; Start uses it to put the platform in its
        /// off look.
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

    [Header("-- Camera Mirror --")]
    public bool cameraMirrorMove;
    public bool cameraMirrorRotate;
    public AnimationCurve cameraProgress;

    [Header("----- Audio -----")]
    public AudioSourceController audActivate;
    public AudioSourceController audChargeIdle;
    public AudioSourceController audCharge;
    public AudioSourceController audChargeCancel;
    public AudioSourceController audFlyLoop;
    public UniverseEvent evtFlight;

    [Space]
    public AudioSourceController audLandComplete;

    /// <summary>
    /// Fly speed range in units per second that FlyState maps to 0–1 for the flying_speed audio
    /// parameter and currentFlySpeedNorm.
    /// </summary>
    [Space]
    public float minAudioFlySpeed = 21.0f;
    public float maxAudioFlySpeed = 36.9f;
    public AudioMaterial.Material landMaterial = AudioMaterial.Material.Concrete;

    AudioParameter paramFlySpeed;
    AudioParameter paramWingFlutter;
    bool isPLayingAudFlyLoop;

    /// <summary>
    /// Written each Fly frame as the player's speed normalised between minAudioFlySpeed and
    /// maxAudioFlySpeed.
    /// </summary>
    [Range(0f, 1f)] public float currentFlySpeedNorm = default;

    /// <summary>
    /// Player position on the previous Fly frame, used to measure speed. SetFlyState seeds it so
    /// the first frame does not measure from a stale position.
    /// </summary>
    Vector3 previousPosition;

    AudioParameter paramLandMat;
    /// <summary>
    /// Set by CacheAudioMaterialName; it stays null when AudioGlobals is missing or no entry
    /// matches landMaterial.
    /// </summary>
    string cachedMaterialName;

    [Header("-- Rumble --")]
    public RumbleSettings landRumble;
    public RumbleSettings chargeRumble;

    /// <summary>
    /// Starts empty so OnDestroy has nothing to loop over if Start never filled it.
    /// </summary>
    Stomata[] _stomataCollection = Array.Empty<Stomata>();

    /// <summary>
    /// Fade state for one stomata renderer: its own copies of the on and off materials, the colours
    /// to fade between, and a timer that starts negative to act as a delay.
    /// </summary>
    class Stomata
    {
        public readonly Renderer renderer;
        public readonly Material onMaterial;
        public readonly Material offMaterial;

        public readonly Color onColor;
        public readonly Color offColor;

        public readonly Color onEmission;
        public readonly Color offEmission;

        public float time;

        /// <summary>
        /// Copies both materials so tinting never touches the shared assets, and shows the off copy
        /// first. It records the on copy's colours as fade targets and then blacks them out, so
        /// swapping to the on copy starts dark.
        /// </summary>
        public Stomata(Renderer renderer, Material onMaterial, Material offMaterial, float offset)
        {
            this.renderer = renderer;
            this.onMaterial = new Material(onMaterial);
            this.offMaterial = new Material(offMaterial);

            this.renderer.sharedMaterial = this.offMaterial;

            this.onMaterial.name += " (Instance)";
            this.offMaterial.name += " (Instance)";

            this.onColor = this.onMaterial.GetColor(SunBossJumpButton.BaseColor);
            this.offColor = Color.black;

            this.onEmission = this.onMaterial.GetColor(SunBossJumpButton.EmissionColor);
            this.offEmission = Color.black;

            // A negative start time is the delay: with offset 0.15, TurnOnStomatas must run for
            // 0.15 s before the fade value rises above 0.
            this.time = -offset;

            this.onMaterial.SetColor(SunBossJumpButton.BaseColor, this.offColor);
            this.onMaterial.SetColor(SunBossJumpButton.EmissionColor, this.offEmission);
        }
    }

    /// <summary>
    /// Animator state hashes that GetWingFlapAmount compares with shortNameHash on layer 0.
    /// </summary>
    class Anims
    {
        public static readonly int SuperJumpFly = Animator.StringToHash("SuperJumpFly");
        public static readonly int SuperJumpFly_WithOrb = Animator.StringToHash("SuperJumpFly_WithOrb");
        public static readonly int SuperJumpBoost = Animator.StringToHash("SuperJumpBoost");
        public static readonly int SuperJumpBoost_WithOrb = Animator.StringToHash("SuperJumpBoost_WithOrb");
    }

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    /// <summary>
    /// Wires the trigger events, seeds the camera target, sets up materials and stomatas, resolves
    /// the sphere and orb references, then enters Idle and creates the audio parameters.
    /// </summary>
    void Start()
    {
        trigger.OnTriggerEnterEvent += OnTriggerEnter;
        trigger.OnTriggerExitEvent += OnTriggerExit;

        // Gives LateUpdate a defined target before any flight; cameraBlendFraction starts at 0, so
        // the camera is not pulled toward it yet.
        cameraTargetPos = cameraPath.GetPosition(0);

        platformMaterialInstance = plateRenderer.material;
        platformOff.SetProperties(platformMaterialInstance);

        _stomataCollection = new Stomata[stomatas.Length];
        for (int i = 0, n = stomatas.Length; i < n; i++)
        {
            // Delay per stomata is a random 0 to 0.05 s plus the index times stomataOffset, which
            // lights them in a staggered sweep.
            _stomataCollection[i] = new Stomata(stomatas[i], stomataOn, stomataOff, (UnityEngine.Random.Range(0.0f, 0.05f) + (i * stomataOffset)));
        }

        if (orbSpheres_refs.Length > 0)
        {
            orbSpheres = new SunLiftSphere[orbSpheres_refs.Length];
            for (int i = 0, n = orbSpheres_refs.Length; i < n; i++)
            {
                orbSpheres[i] = orbSpheres_refs[i].gameObject.GetComponent<SunLiftSphere>();
            }

        }
        // The reward reference is resolved unconditionally, unlike the sphere references.
        orbReward = orbReward_ref.gameObject.GetComponent<Orb>();

        SetIdleState();

        paramFlySpeed = new AudioParameter(audFlyLoop, "flying_speed", this);
        paramWingFlutter = new AudioParameter(audFlyLoop, "wing_flutter_amount", this);

        paramLandMat = new AudioParameter(audLandComplete, "material_type", this);

        CacheAudioMaterialName();
    }

    void OnDestroy()
    {
        if (platformMaterialInstance) Destroy(platformMaterialInstance);

        foreach (var stomata in _stomataCollection)
        {
            Destroy(stomata.onMaterial);
            Destroy(stomata.offMaterial);
        }
    }

    /// <summary>
    /// Jumps straight to Complete, disabling the completion objects without playing the sequence.
    /// </summary>
    public void LoadCompleted()
    {
        SetCompleteState();
    }

    void SetIdleState()
    {
        state = State.Idle;
    }

    /// <summary>
    /// Runs three checks in order, and a later one can overwrite the state set by an earlier one in
    /// the same frame. For example, if debugActivate and autoActivate both apply while the player
    /// is in the trigger, Active is set and then replaced by Prepare.
    /// </summary>
    void IdleState()
    {
        if (orbReward && Globals.player.GetCarriedOrb() == orbReward)
        {
            // The player must carry the reward orb and be within 25 units of the charge pivot.
            if (Vector3.Distance(playerChargePivot.position, Globals.player.transform.position) < 25)
            {
                SetPrepareState();
            }
        }

        if (debugActivate)
        {
            SetActiveState();
        }
        if (playerInsideTrigger && autoActivate) SetPrepareState();
        
    }

    State state;
    float stateTimer;
    void SetPrepareState()
    {
        stateTimer = 0.0f;
        state = State.Prepare;
    }

    /// <summary>
    /// Each threshold fires once, on the frame the timer first crosses it, by comparing the
    /// previous timer with the new one. With appearTime 4, the spheres switch at 2 s and the pad
    /// becomes Active once the timer passes 4 s.
    /// </summary>
    void PrepareState()
    {
        float prevStateTimer = stateTimer;
        stateTimer += Time.deltaTime;

        // If appearTime is below 2 the threshold is negative, the previous timer of 0 is not below
        // it, and this block does not run.
        if (stateTimer >= appearTime - 2f && prevStateTimer < appearTime - 2f)
        {
            for (int i = 0, n = orbSpheres.Length; i < n; i++)
            {
                SunLiftSphere orbSphere = orbSpheres[i];
                if (orbSphere.currentState != SunLiftSphere.State.PrepareFlyState)
                {
                    orbSphere.SetPrepareFlyState();
                }
            }
        }

        if (stateTimer > appearTime)
        {
            SetActiveState();
        }
    }

    /// <summary>
    /// Also used when returning from CancelCharge, so the rings' Appear and the activate sound run
    /// again, and chargeTimer restarts at 0 for the next charge.
    /// </summary>
    void SetActiveState()
    {
        acceleratorRing.Appear();
        foreach (var additionalAcceleratorRing in additionalAcceleratorRings)
        {
            additionalAcceleratorRing.Appear();
        }
        chargeTimer = 0.0f;
        state = State.Active;

        Audio.Play(audActivate, this);
    }

    float chargeTimer;
    float platformOffsetSpeed;
    Vector2 platformOffset;
    /// <summary>
    /// Each frame it blends toward the hover look and keeps the idle charge sound playing while the
    /// player is in the trigger; otherwise it blends toward the inactive look and stops that sound.
    /// </summary>
    void ActiveState()
    {
        if (playerInsideTrigger)
        {
            platformHover.BlendVisuals(platformMaterialInstance, ref platformOffsetSpeed, ref platformOffset);

            if (!audChargeIdle.isPlaying()) Audio.Play(audChargeIdle, this);
        }
        else
        {
            platformInactive.BlendVisuals(platformMaterialInstance, ref platformOffsetSpeed, ref platformOffset);

            if (audChargeIdle.isPlaying()) Audio.Stop(audChargeIdle, this);
        }

        // Charging needs all three at once: inside the trigger, warp button held, and standing on
        // ground.
        if (playerInsideTrigger && PlayerInput.GetWarpButton() && Globals.player.IsOnGround)
        {
            SetChargeState();
        }

        TurnOnStomatas();
    }

    Vector3 playerChargePos;
    Quaternion playerChargeRot;
    /// <summary>
    /// Freezes the player's control and physics and marks them as jumping; CancelChargeState and
    /// FlyState later wait for a ground contact while this flag is set. The start position and
    /// rotation recorded here are the fixed starting points of the charge's interpolation.
    /// </summary>
    void SetChargeState()
    {
        Globals.player.playerAnimation.PlaySuperJumpCharge();
        Globals.player.playerAnimation.SetChargeFrac(0.0f);
        Globals.player.Freeze();
        Globals.player.FreezePhysics();
        Globals.player.SetPlayerIsJumping(true);

        playerChargePos = Globals.player.transform.position;
        playerChargeRot = Globals.player.playerAnimation.transform.rotation;
        state = State.Charge;

        Audio.Play(audCharge, this);

        if(chargeRumble != null)
        {
            RumbleManager.Rumble(chargeRumble, this.gameObject);
        }
    }

    float roll;
    void ChargeState()
    {
        // The timer stops growing once it reaches the duration, but the last step can overshoot:
        // 2.99 plus a 0.02 frame gives 3.01, a fraction of about 1.003, which still passes the
        // at-or-above-1 check.
        if (chargeTimer < chargeDuration)
        {
            chargeTimer += Time.deltaTime;
        }

        float chargeFraction = chargeTimer / chargeDuration;
        Globals.player.playerAnimation.SetChargeFrac(chargeFraction);

        Vector3 oldPlayerPosition = Globals.player.transform.position;

        // Position and rotation are interpolated from the recorded start toward the pivot, shaped
        // by their own curves.
        Vector3 newPos = Vector3.Lerp(playerChargePos, playerChargePivot.position, chargePosCurve.Evaluate(chargeFraction));
        Globals.player.transform.position = newPos;

        Quaternion newRot = Quaternion.Slerp(playerChargeRot, playerChargePivot.rotation, chargeRotCurve.Evaluate(chargeFraction));
        // Adds a full eased turn around world Y on top of the slerp: SmoothStep of the fraction
        // from 0 to 360 degrees gives 180 at fraction 0.5.
        newRot = Quaternion.Euler(0, Mathf.SmoothStep(0.0f, 360, chargeFraction), 0) * newRot; //unfortunately, this easing cant be done with an animation curve
        Globals.player.playerAnimation.transform.rotation = newRot;

        // The camera blend follows the charge, so the camera is pulled toward the path start as
        // the charge builds.
        cameraBlendTarget = chargeFraction;

        platformCharge.BlendVisuals(platformMaterialInstance, ref platformOffsetSpeed, ref platformOffset);
        TurnOnStomatas();

        // A release cancels only after the first 0.35 s of charging and only below the
        // auto-complete fraction. The vertical speed passed on is this frame's vertical step
        // divided by deltaTime, for example 0.05 units in 1/60 s gives 3 units per second.
        if (!PlayerInput.GetWarpButton() && chargeFraction < chargeAutoCompleteFraction && chargeTimer > 0.35f)
        {
            float posYDiff = newPos.y - oldPlayerPosition.y;
            float playerPosChangeY = 0.0f;
            if (Time.deltaTime > 0.0f)
            {
                playerPosChangeY = posYDiff / Time.deltaTime;
            }
            SetCancelChargeState(playerPosChangeY);
            return;
        }

        if (chargeFraction >= 1.0f)
        {
            SetFlyState();
            return;
        }
    }

    /// <summary>
    /// Lets the camera blend ease back to 0, restores physics and adds the inherited vertical speed
    /// to the player's current velocity. It also resets stateTimer for CancelChargeState's delay
    /// before control returns. The cancel sound plays only if the charge had lasted more than 0.6
    /// s.
    /// </summary>
    void SetCancelChargeState(float chargeVelocityY)
    {
        cameraBlendTarget = 0.0f;
        Globals.player.playerAnimation.SetStopWarpCharge();
        Globals.player.playerAnimation.PlayFall(0.1f);

        if (chargeTimer > 0.6f)
        {
            Audio.Play(audChargeCancel, this);
        }
        Globals.player.SetDesiredLookAt(Globals.player.transform.position + Globals.player.playerAnimation.transform.up);
        Globals.player.UnFreezePhysics();
        Vector3 playerVelocity = Globals.player.GetVelocity();

        Vector3 inheritVelocity = Vector3.up * (chargeVelocityY * chargeVelocityInherit);

        playerVelocity += inheritVelocity;

        Globals.player.SetVelocity(playerVelocity);

        stateTimer = 0.0f;
        state = State.CancelCharge;

        Audio.Stop(audCharge, this);

        if (chargeRumble != null)
        {
            RumbleManager.StopRumble(chargeRumble, this.gameObject);
        }
    }

    /// <summary>
    /// Waits in two phases. While the jumping flag from SetChargeState is still set, it waits for a
    /// ground collider, then plays the land animation and clears the flag. After that it counts
    /// 0.35 s before unfreezing the player and going back to Active.
    /// </summary>
    void CancelChargeState()
    {
        platformHover.BlendVisuals(platformMaterialInstance, ref platformOffsetSpeed, ref platformOffset);
        if (Globals.player.PlayerIsJumping)
        {
            Collider groundCollider = Globals.player.GetCurrentGroundCollider();
            if (groundCollider != null)
            {
                Globals.player.playerAnimation.PlayLand(0.05f);
                Globals.player.SetPlayerIsJumping(false);

                if (landRumble != null)
                {
                    RumbleManager.Rumble(landRumble, Globals.player.gameObject);
                }
            }
        }
        else
        {
            stateTimer += Time.deltaTime;
            if (stateTimer > 0.35f)
            {
                Globals.player.UnFreeze();
                SetActiveState();
            }
        }
    }

    Vector3 cameraStartPos;
    Vector3 previousCameraPos;
    Vector3 cameraVelocity;
    /// <summary>
    /// Records the camera position for the mirror camera mode and seeds previousPosition for the
    /// speed measurement. It then launches every orb sphere at its default speed times its takeoff
    /// fraction, and starts the fly audio whose wing-flutter value Update refreshes while
    /// isPLayingAudFlyLoop is true.
    /// </summary>
    void SetFlyState()
    {
        stateTimer = 0.0f;

        cameraStartPos = Globals.cameraScript.transform.position;
        previousPosition = Globals.player.transform.position;

        acceleratorRing.Activate();

        for (int i = 0, n = orbSpheres.Length; i < n; i++)
        {
            SunLiftSphere orbSphere = orbSpheres[i];
            float arrivalSpeed = orbSphere.flySpeedDefault * orbSphere.takeoffSpeedFraction;
            orbSphere.SetFlyState(0.0f, true, arrivalSpeed);
        }

        Globals.player.playerAnimation.PlaySuperJumpBoost(0.5f);

        paramWingFlutter.Set(GetWingFlapAmount());

        Audio.Play(audFlyLoop, this);

        UniverseEvent.Trigger(evtFlight, this, "evtFlight");

        isPLayingAudFlyLoop = true;

        // The landing material label is only pushed when AudioGlobals exists; otherwise the
        // parameter keeps its previous value.
        if (AudioGlobals.instance != null)
        {
            paramLandMat.SetByLabel(cachedMaterialName);
        }

        state = State.Fly;
    }

    float timeSinceRingActivated;
    float _speedBoost = 1.2f;
    /// <summary>
    /// Restarts the boost decay: FlyState lerps the boost from speedBoost back to 1 over the next 2
    /// s.
    /// </summary>
    public void AcceleratorRingActivated(float speedBoost)
    {
        timeSinceRingActivated = 0.0f;
        _speedBoost = speedBoost;
    }

    Vector3 cameraTargetPos;
    float cameraBlendFraction;
    float cameraBlendVelocity;
    float cameraBlendTarget;

    float flyFraction;

    bool playerInsideTrigger = false;

    Quaternion currentCameraRotationTarget;

    Quaternion fallStartRot;
    float fallRotLerpFrac;
    bool triggeredFall;
    void FlyState()
    {
        timeSinceRingActivated += Time.deltaTime;
        // The lerp t is elapsed time times 0.5, clamped by Mathf.Lerp, so a 1.5 boost is 1.25
        // after 1 s and 1 after 2 s. Both fields start at 0 and 1.2, so until a ring reports a
        // boost, the first 2 s of flight run at up to 1.2 times speed.
        float speedBoost = Mathf.Lerp(_speedBoost, 1.0f, timeSinceRingActivated * 0.5f);

        stateTimer += Time.deltaTime * speedBoost;
        flyFraction = stateTimer / flyDuration;

        // The same curved progress drives both the camera path and the player path, which keeps
        // the camera target in step with the player.
        float flyCurveFraction = playerFlyCurve.Evaluate(flyFraction);
        cameraTargetPos = cameraPath.GetPosition(flyCurveFraction);

        Vector3 oldPlayerPosition = Globals.player.transform.position;
        Vector3 playerPos = playerPath.GetPosition(flyCurveFraction);
        Globals.player.transform.position = playerPos;

        // Faces the player toward a point 0.05 further along the path; this is skipped once that
        // look-ahead would reach 1 or more.
        if (flyCurveFraction + 0.05f < 1)
        {
            Vector3 posAhead = playerPath.GetPosition(flyCurveFraction + 0.05f);

            Quaternion playerAnimRot = Globals.player.playerAnimation.transform.rotation;
            Quaternion targetAnimRot = Quaternion.LookRotation(posAhead - playerPos) * Quaternion.Euler(90f, 0f, 0f);

            // flyRotateSpeed is a per-frame slerp fraction, not scaled by time; the default 1
            // snaps straight to the target each frame.
            Quaternion lerpAnimRot = Quaternion.Slerp(playerAnimRot, targetAnimRot, flyRotateSpeed);
            Globals.player.playerAnimation.transform.rotation = lerpAnimRot;

            float rollFrac = rollCurve.Evaluate(flyCurveFraction);
            float targetRoll = rollFrac * rollAngle;

            // Roll eases toward its target by rollAdjustSpeed times deltaTime of the gap each
            // frame, for example 5 at 60 fps closes about 8% per frame. It is applied around the
            // local Y axis after the facing rotation.
            roll = Mathf.Lerp(roll, targetRoll, rollAdjustSpeed * Time.deltaTime);

            Globals.player.playerAnimation.transform.localRotation *= Quaternion.Euler(0, roll, 0);
        }

        // The frame's path displacement becomes the orb movement, with its vertical part replaced
        // by a sine bob of amplitude 0.05 and period pi seconds of boosted time.
        Vector3 vel = playerPos - oldPlayerPosition;

        // add some random bobbing

        vel.y = Mathf.Sin(stateTimer * 2.0f) * 0.05f;

        MoveOrbs(vel);

        // Entered on every frame from flyCompleteFraction onward; the triggeredFall flag makes the
        // fall setup run only once.
        if (flyFraction >= flyCompleteFraction)
        {
            if (!triggeredFall)
            {
                triggeredFall = true;

                cameraBlendTarget = 0.0f;
                Globals.player.playerAnimation.SetStopWarpCharge();
                Globals.player.playerAnimation.PlaySuperJumpFall();
                // Turns the player toward the last transform of the path and records the local
                // rotation that LateUpdate slerps from during the fall.
                Globals.player.SetDesiredLookAt(playerPath.transforms[playerPath.transforms.Count - 1].position);
                fallStartRot = Globals.player.playerAnimation.transform.localRotation;
            }

            // While the player is still marked as jumping, the camera target drifts with the
            // player's velocity and the orbs move with that velocity, their vertical part cut to
            // 2%.
            if (Globals.player.PlayerIsJumping)
            {
                vel = Globals.player.GetVelocity();

                cameraTargetPos += vel * Time.deltaTime;

                Vector3 orbVel = vel;
                orbVel.y *= 0.02f;
                MoveOrbs(orbVel * Time.deltaTime);

                Collider groundCollider = Globals.player.GetCurrentGroundCollider();
                // On ground contact the velocities are stored so ReleaseState can let camera and
                // orbs coast to a stop instead of halting.
                if (groundCollider != null)
                {
                    lingeringCameraVelocity = vel;
                    lingeringOrbVelocity = orbVel;

                    Globals.player.playerAnimation.PlaySuperJumpLand();
                    Globals.player.SetPlayerIsJumping(false);

                    Globals.player.UnFreezePhysics();

                    if (landRumble != null)
                    {
                        RumbleManager.Rumble(landRumble, Globals.player.gameObject);
                    }

                    SetReleaseState();
                }
            }
        }

        // Speed is the distance moved since the last frame divided by deltaTime; with the
        // defaults, 28.95 units per second maps to 0.5.
        if (Time.deltaTime > 0.0f)
        {
            float currentSpeed = (Vector3.Distance(previousPosition, Globals.player.transform.position) / Time.deltaTime);

            currentFlySpeedNorm = Mathf.InverseLerp(minAudioFlySpeed, maxAudioFlySpeed, currentSpeed);

            paramFlySpeed.Set(Mathf.InverseLerp(minAudioFlySpeed, maxAudioFlySpeed, currentSpeed));
                
        }

        previousPosition = Globals.player.transform.position;
    }

    Vector3 lingeringCameraVelocity;
    Vector3 lingeringOrbVelocity;

    float ringSpinVelocity;
    float ringSpinAdjustVelocity;
    /// <summary>
    /// Clearing isPLayingAudFlyLoop stops Update from writing the wing-flutter parameter after the
    /// fly loop stops.
    /// </summary>
    void SetReleaseState()
    {
        stateTimer = 0.0f;

        Audio.Stop(audFlyLoop, this);
        isPLayingAudFlyLoop = false;

        Audio.Play(audLandComplete, this);

        state = State.Release;
    }

    /// <summary>
    /// Lingering velocities fall to zero at fixed rates of 6 and 16 units per second squared, so a
    /// landing camera speed of 12 coasts for 2 s.
    /// </summary>
    void ReleaseState()
    {
        float prevStateTimer = stateTimer;

        stateTimer += Time.deltaTime;

        lingeringCameraVelocity = Vector3.MoveTowards(lingeringCameraVelocity, Vector3.zero, 6f * Time.deltaTime);
        cameraTargetPos += lingeringCameraVelocity * Time.deltaTime;

        lingeringOrbVelocity = Vector3.MoveTowards(lingeringOrbVelocity, Vector3.zero, 16f * Time.deltaTime);
        MoveOrbs(lingeringOrbVelocity * Time.deltaTime);

        // Unfreeze runs only on the frame the timer first passes 0.35 s. From then on, the pad
        // completes once the camera drift has stopped or the camera blend, whose target was set to
        // 0 when the fall began, has eased down to 0.
        if (stateTimer >= 0.35f) //buffer before unfreezing
        {
            if (prevStateTimer < 0.35f)
            {
                Globals.player.UnFreeze();
            }

            if (Mathf.Approximately(lingeringCameraVelocity.magnitude, 0.0f)
                || cameraBlendFraction <= 0.0f)
            {
                SetCompleteState();
            }
        }
    }

    /// <summary>
    /// Complete has no per-frame handler, so the pad stays inert from here on.
    /// </summary>
    void SetCompleteState()
    {
        if (deactivateOnCompletion != null)
        {
            for (int i = 0, n = deactivateOnCompletion.Length; i < n; i++)
            {
                deactivateOnCompletion[i].SetActive(false);
            }
        }

        state = State.Complete;
    }

    /// <summary>
    /// Dispatches to the handler for the current state. The wing-flutter refresh runs after it, so
    /// the frame that leaves Fly no longer writes it.
    /// </summary>
    void Update()
    {
        switch (state)
        {
            case State.Idle:
                IdleState();
                break;

            case State.Prepare:
                PrepareState();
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

            default:
                break;
        }

        if (isPLayingAudFlyLoop)
        {
            paramWingFlutter.Set(GetWingFlapAmount());
        }
    }

    /// <summary>
    /// Each stomata is switched to its on material and its timer advanced. While the timer is
    /// negative the clamped fade stays at 0, which creates the staggered start. Once the timer
    /// passes stomataTransitionTime the stomata is skipped, so repeated calls from Active and
    /// Charge are cheap.
    /// </summary>
    void TurnOnStomatas()
    {
        foreach (var stomata in _stomataCollection)
        {
            if (stomata.time > stomataTransitionTime) continue;

            stomata.renderer.sharedMaterial = stomata.onMaterial;

            stomata.time += Time.deltaTime;
            // With a 0.5 s transition and a timer of 0.25, the colours sit halfway between off and
            // on.
            float t = Mathf.Clamp01(stomata.time / stomataTransitionTime);

            stomata.onMaterial.SetColor(BaseColor, Color.LerpUnclamped(stomata.offColor, stomata.onColor, t));
            stomata.onMaterial.SetColor(EmissionColor, Color.LerpUnclamped(stomata.offEmission, stomata.onEmission, t));
        }
    }

    /// <summary>
    /// These property IDs are static readonly fields, so they are set up before the Stomata
    /// constructor reads them in Start.
    /// </summary>
    static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
    static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

    /// <summary>
    /// With debugRoll on, draws the player path in 100 segments raised 0.5 units: red where the
    /// roll curve is about 0, yellow where it is positive and cyan where it is negative.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!debugRoll)
        {
            return;
        }

        int segmentCount = 100;
        for (int segment = 0; segment < segmentCount; segment++)
        {
            float f = segment * (1.0f / segmentCount);
            Vector3 p = playerPath.GetPosition(f) + (Vector3.up * 0.5f);
            Vector3 p2 = playerPath.GetPosition((segment + 1) * (1.0f / segmentCount)) + (Vector3.up * 0.5f);

            float rollFrac = rollCurve.Evaluate(f);
            Color color;
            if (Mathf.Approximately(rollFrac, 0.0f))
            {
                color = Color.red;
            }
            else
            {
                color = rollFrac > 0.0f ? Color.yellow : Color.cyan;
            }
            Debug.DrawLine(p, p2, color);
        }
    }

    /// <summary>
    /// Marks in green the path point where the fall begins, once the path has editor samples.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (playerPath.hasSampledPathEditor)
        {
            Vector3 endPoint = playerPath.GetPosition(flyCompleteFraction);
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(endPoint, 0.3f);
        }
    }

    /// <summary>
    /// Runs after Update, so its rotation and camera writes win over anything set during Update or
    /// by animation.
    /// </summary>
    void LateUpdate()
    {
        if (state == State.Fly && flyFraction >= flyCompleteFraction)
        {
            // Maps flyFraction from flyCompleteFraction to 1 onto 0 to 1 for the fall rotation
            // curve; with 0.95, a flyFraction of 0.975 gives 0.5, and values past 1 are clamped to
            // 1.
            fallRotLerpFrac = Mathf.InverseLerp(flyCompleteFraction, 1.0f, flyFraction);

            Quaternion targetRotation = Quaternion.Euler(Globals.player.GetTargetLookAngles());
            Globals.player.playerAnimation.transform.localRotation = Quaternion.Slerp(fallStartRot, targetRotation, fallRotLerpCurve.Evaluate(fallRotLerpFrac));
        }

        // The blend fraction moves toward its target with SmoothDamp, and each frame the camera is
        // lerped from where it is toward cameraTargetPos by that fraction. At 0 the camera is left
        // alone; at 1 it sits on the target.
        if (cameraPathMove)
        {
            Vector3 currentPos = Globals.cameraScript.transform.position;

            float easeSpeed = cameraBlendTarget > cameraBlendFraction ? cameraBlendEaseIn : cameraBlendEaseOut;
            cameraBlendFraction = Mathf.SmoothDamp(cameraBlendFraction, cameraBlendTarget, ref cameraBlendVelocity, easeSpeed, cameraBlendMaxSpeed);
            Vector3 targetOffSet = Vector3.Lerp(currentPos, cameraTargetPos, cameraBlendFraction);
            Globals.cameraScript.transform.position = targetOffSet;

            if (cameraPathRotate)
            {
                Quaternion currentCameraRelativeRotation = Globals.cameraScript.transform.rotation;

                // The rotation target is only refreshed in Active, Charge and CancelCharge, where
                // it looks at the player; in the other states the last refreshed target is kept.
                if (state == State.Active || state == State.Charge || state == State.CancelCharge)
                {
                    currentCameraRotationTarget = Quaternion.LookRotation(Globals.player.transform.position - targetOffSet);
                }

                Globals.cameraScript.transform.rotation = Quaternion.Slerp(currentCameraRelativeRotation, currentCameraRotationTarget, cameraBlendFraction);
            }
        }

        // Mirror mode smooths the same blend fraction with the same settings as the path mode.
        if (cameraMirrorMove)
        {
            float easeSpeed = cameraBlendTarget > cameraBlendFraction ? cameraBlendEaseIn : cameraBlendEaseOut;
            cameraBlendFraction = Mathf.SmoothDamp(cameraBlendFraction, cameraBlendTarget, ref cameraBlendVelocity, easeSpeed, cameraBlendMaxSpeed);

            if (state == State.Fly)
            {
                Vector3 start = playerPath.GetPosition(0);

                float playerCurveProgress = cameraProgress.Evaluate(flyFraction);
                Vector3 playerCurrentPos = playerPath.GetPosition(playerCurveProgress);

                // The camera moves by the player's displacement from the path start, sampled
                // through cameraProgress, added to where the camera was at launch. The resulting
                // velocity is recorded for Release.
                Vector3 camTargetPos = cameraStartPos + (playerCurrentPos - start);

                Vector3 newPos = Vector3.Lerp(Globals.cameraScript.transform.position, camTargetPos, cameraBlendFraction);
                Globals.cameraScript.transform.position = newPos;

                if (Time.deltaTime > 0.0f)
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
                // After the flight, the camera keeps coasting on its last recorded velocity, which
                // decays at 6 units per second squared, while the blend fraction is above 0.
                if (cameraBlendFraction > 0.0f)
                {
                    Vector3 currentCamPos = Globals.cameraScript.transform.position;
                    Vector3 predictedCamPos = previousCameraPos + (cameraVelocity * Time.deltaTime);
                    cameraVelocity = Vector3.MoveTowards(cameraVelocity, Vector3.zero, 6f * Time.deltaTime);
                    Vector3 newPos = Vector3.Lerp(currentCamPos, predictedCamPos, cameraBlendFraction);
                    Globals.cameraScript.transform.position = newPos;
                    previousCameraPos = predictedCamPos;
                }
            }

            if (cameraMirrorRotate)
            {
                Vector3 diff = Globals.player.transform.position - Globals.cameraScript.transform.position;
                diff.y = 0.0f;
                // Yaw is the signed angle between the flattened direction to the player and world
                // forward. Turning by its negative, scaled by the blend fraction, spins the camera
                // about world up in proportion to how strongly the blend is applied.
                float angle = Vector3.SignedAngle(diff.normalized, Vector3.forward, Vector3.up);
                Globals.cameraScript.transform.RotateAround(Globals.cameraScript.transform.position, Vector3.up, -angle * cameraBlendFraction);
            }
        }
    }


    //---- Orbs ----
    void MoveOrbs(Vector3 amount)
    {
    }

    /// <summary>
    /// Only the player's own collider counts. Entering registers the pad as a stompable the player
    /// is inside and sets the flag that Active and Idle check.
    /// </summary>
    void OnTriggerEnter(Collider collider)
    {
        if (collider == Globals.player.collider)
        {
            Globals.player.AddInsideStompable(this);
            playerInsideTrigger = true;
        }
    }

    void OnTriggerExit(Collider collider)
    {
        if (collider == Globals.player.collider)
        {
            Globals.player.RemoveStompable(this);
            playerInsideTrigger = false;
        }
    }

    public State GetState()
    {
        return state;
    }

    public bool IsComplete()
    {
        return state == State.Complete;
    }

    //---- Stompable ----
    public bool ShowHover()
    {
        // Hover highlight is offered only while waiting for a charge.
        return state == State.Active;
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

    /// <summary>
    /// Takes the first AudioGlobals material entry whose material equals landMaterial.
    /// </summary>
    void CacheAudioMaterialName()
    {
        if(AudioGlobals.instance != null)
        {
            for(int i = 0; i < AudioGlobals.instance.GetMaterialParameters().Length; i++)
            {
                if (AudioGlobals.instance.GetMaterialParameters()[i].material == landMaterial)
                {
                    cachedMaterialName =  AudioGlobals.instance.GetMaterialParameters()[i].parameterName;
                    break;
                }
            }
        }
    }

    public void IStartedAStomp()
    {
       
    }

    //---- Audio ----
    public float GetWingFlapAmount()
    {
        // Returns 1 while a fly animation plays on layer 0. While a boost animation is blending
        // into a fly animation, it returns the transition's normalised time, for example 0.5
        // halfway through the blend. Otherwise it returns 0.
        Animator animator = Globals.player.playerAnimation.GetAnimator();
        AnimatorStateInfo currentState = animator.GetCurrentAnimatorStateInfo(0);

        if (currentState.shortNameHash == Anims.SuperJumpFly || currentState.shortNameHash == Anims.SuperJumpFly_WithOrb)
        {
            return 1.0f;
        }

        if (currentState.shortNameHash == Anims.SuperJumpBoost || currentState.shortNameHash == Anims.SuperJumpBoost_WithOrb)
        {
            AnimatorStateInfo nextState = animator.GetNextAnimatorStateInfo(0);

            if (nextState.shortNameHash == Anims.SuperJumpFly || nextState.shortNameHash == Anims.SuperJumpFly_WithOrb)
            {
                return animator.GetAnimatorTransitionInfo(0).normalizedTime;
            }
        }

        return 0.0f;
    }
}
