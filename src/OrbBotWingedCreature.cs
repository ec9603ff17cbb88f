/*
 * Drives a winged creature through a one-way cutscene. An orb robot entering its keyhole nest
 * wakes it, and it takes the robot's orb. The player then picks up that orb, and the creature
 * lifts them, flies a smooth path, lowers them at a warp point, drops them on a warp-button press,
 * and flies to an end-chapter socket to attach. SetState resets stateTimer and runs each state's
 * entry actions. LateUpdate advances the timer and calls the matching Update method, which calls
 * SetState once its time or condition is met. SetLoad_Finished skips straight to attached when
 * restoring a save. SetOptimalSocket must be called before either path reaches a socket.
 */
using DG.Tweening;
using Welbelor.Save;
using UnityEngine;

using Object = UnityEngine.Object;


public class OrbBotWingedCreature : MonoBehaviour
{
    /// <summary>
    /// States in the order they are entered: idle, then wakeUp on the keyhole event, dropOrb after
    /// 13 s, pullUp when the player carries the orb, fly after 2 s, lowerOrbAtWarpPoint when the
    /// path curve reaches 1, flyToSocket on the warp button, attachToSocket when the socket curve
    /// reaches 1, and attached after 2.55 s.
    /// </summary>
    private enum MyState
    {
        idle,
        wakeUp,
        dropOrb,
        pullUp,
        fly,
        lowerOrbAtWarpPoint,
        flyToSocket,
        attachToSocket,
        attached
    }

    public SmoothPath smoothPath;
    /// <summary>
    /// Seconds mapped onto the fly curve's input. At stateTimer 3.5 with the default 7, the curve
    /// is sampled at 0.5.
    /// </summary>
    public float flyTime = 7f;
    public AnimationCurve flyUpCurve;
    public AnimationCurve dropOrbCurve;
    public AnimationCurve pullUpCurve;
    public AnimationCurve flyCurve;
    public AnimationCurve attachCurve;
    /// <summary>
    /// Passed to TriggerSavePoint when pullUp begins.
    /// </summary>
    public LoadGameStateSystem.GameStateSwitches stateSwitch = LoadGameStateSystem.GameStateSwitches.None;
    /// <summary>
    /// Holds the orb while the creature carries it. After pickup, its transform is moved onto the
    /// dummy orb every LateUpdate.
    /// </summary>
    public OrbContainer invisibleOrbContainer;
    /// <summary>
    /// Resolved in Init into endChapterSockets, with the same index order.
    /// </summary>
    public GuidReference[] endChapterSockets_refs;
    public GuidReference customCam_Winged_ref;
    public GameObject disableThisWhenActivated;
    public MovingGround movingGround;

    /// <summary>
    /// Its botAttachedEvent starts the wake sequence; subscribed in Init.
    /// </summary>
    public OrbRobotKeyHole orbBotKeyHole;

    private MyState myState = MyState.idle;

    /// <summary>
    /// Captured on entering fly; it is the start point UpdateFly blends away from.
    /// </summary>
    private Vector3 flyStartPos;
    public float movingGroundVelocityScale = 3f;

    private EndChapterSocket[] endChapterSockets;

    private CustomCam_WingedCreatureAttachCameraLogic customCam_Winged;


    ///ANIMATION
    // --------------------------------------------------------------------
    [Header("Animation")]
    public Animator orbRobotCarrierAnimator;
    /// <summary>
    /// Point the player's grab point and the invisible container are glued to. During pullUp its
    /// parent is pushed along local x.
    /// </summary>
    public Transform orbRobotCarrierDummyOrbTransform;
    public Transform blobsRotatorTransform;
    /// <summary>
    /// Seconds since the last SetState. It is incremented before the state update, so the first
    /// update after a change already sees one frame's deltaTime.
    /// </summary>
    private float stateTimer;

    /// <summary>
    /// Its local position is subtracted from path positions so the root joint, not the transform
    /// origin, rides the path.
    /// </summary>
    public Transform rootJoint;

    public Transform orbArm;
    /// <summary>
    /// Sampled with raw stateTimer seconds, not a normalized value.
    /// </summary>
    public AnimationCurve orbGrabRotateWeightCurve;

    public Renderer gravityRingRenderer;
    public Renderer gravityRingRenderer2;
    public Transform gravityRingExtraRotator;
    public ParticleSystem gravityRingParticles;

    // --------------------------------------------------------------------
    [Space]
    [Header("Rumble")]
    public RumbleSettings rumblePullUp;
    public RumbleSettings rumbleLowerOrb;
    public RumbleSettings rumbleRelease;

    // --------------------------------------------------------------------
    [Space]
    [Header("Audio")]
    public AudioSourceController PreLoop;
    public AudioSourceController activate;
    public AudioSourceController grabPlayer;
    public AudioSourceController flyLoop;
    public AudioSourceController lowerPlayer;
    public AudioSourceController releaseAndAttach;
    public AudioSourceController orbSatelliteLoop;
    public AudioSourceController audPlayerLand;

    /// <summary>
    /// Set on release so the landing sound can play; hasPlayedLandAudio limits it to once.
    /// </summary>
    private bool shouldPlayLandAudio;
    private bool hasPlayedLandAudio;

    /// <summary>
    /// Both parameters are replaced in Init with ones bound to flyLoop and PreLoop, so inspector
    /// values are overwritten.
    /// </summary>
    public AudioParameter flySpeedParam;
    public AudioParameter distanceToOrbBot;
    private float flySpeed;
    /// <summary>
    /// Previous position used by UpdateFlySpeedParam to measure per-frame movement.
    /// </summary>
    private Vector3 positionLastFrame;

    /// <summary>
    /// While the robot is not picked up, its distance to the creature feeds the DistanceToOrbBot
    /// parameter.
    /// </summary>
    public Transform botTransform;

    private Vector3 nestAwakenBotStartPos;
    /// <summary>
    /// Set 2 s into wakeUp or on load. It stops the distance parameter and starts the
    /// container-follow in LateUpdate.
    /// </summary>
    private bool hasPickedUpRobot;
    /// <summary>
    /// Every ParticleSystem under this object. Index 0 is read in UpdateWakeUp, so at least one
    /// must exist.
    /// </summary>
    private ParticleSystem[] blobParticleSystems;
    private Quaternion orbArmStartRot;
    /// <summary>
    /// Set in Init to 0.65 units below a socket's attach point; the creature rests there when
    /// attached.
    /// </summary>
    private Vector3 socketAttachOffset;
    private Vector3 playerGrabOrbStartPos;

    // --------------------------------------------------------------------
    public Gameplay.OrbBot orbBot { get; private set; }
    private bool hasInitialized;

    /// <summary>
    /// Socket actually flown to. optimalEndChapterSocket is preferred but replaced if busy or
    /// occupied.
    /// </summary>
    private EndChapterSocket targetEndChapterSocket;
    private EndChapterSocket optimalEndChapterSocket;

    public event System.Action onActivate;
    public event System.Action onGrabPlayer;

    private MaterialPropertyBlock gravityRingPropertyBlock;


    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void Start()
    {
        Init();
    }

    /// <summary>
    /// Resumes the ring particles after the object is re-enabled, but only if they had been
    /// started.
    /// </summary>
    private void OnEnable()
    {
        if (_isPlayingParticles)
        {
            gravityRingParticles.Play();
        }
    }


    /// <summary>
    /// Guarded so Start and SetLoad_Finished can both call it; whichever runs first does the work.
    /// </summary>
    private void Init()
    {
        if (hasInitialized) return;

        // Head tracking stays hidden until the wake sequence enables it.
        if (lookAt)
        {
            lookAt.gameObject.SetActive(false);
        }

        hasInitialized = true;
        orbBotKeyHole.botAttachedEvent += OrbRobotEnteredNest;
        endChapterSockets = new EndChapterSocket[endChapterSockets_refs.Length];
        for (int i = 0; i < endChapterSockets_refs.Length; i++)
        {
            endChapterSockets[i] = endChapterSockets_refs[i].gameObject.GetComponentNoAlloc<EndChapterSocket>();
        }
        customCam_Winged = customCam_Winged_ref.gameObject.GetComponentNoAlloc<CustomCam_WingedCreatureAttachCameraLogic>();

        hasPickedUpRobot = false;
        blobParticleSystems = this.GetComponentsInChildren<ParticleSystem>();
        socketAttachOffset = Vector3.down * 0.65f;
        gravityRingPropertyBlock = new MaterialPropertyBlock();
        // Keeps the animator's current state when the object is disabled, like the particle resume
        // in OnEnable.
        orbRobotCarrierAnimator.keepAnimatorStateOnDisable = true;
        flySpeedParam = new AudioParameter(flyLoop, "OrbCarrier_MoveSpeed", this);
        distanceToOrbBot = new AudioParameter(PreLoop, "DistanceToOrbBot", this);
        
        // This pre-activation loop runs until wakeUp or attached stops it.
        Audio.Play(PreLoop, this);
    }

    /// <summary>
    /// Must be called before SetLoad_Finished or before lowerOrbAtWarpPoint is entered, since both
    /// read the socket without a null check.
    /// </summary>
    public void SetOptimalSocket(EndChapterSocket socket)
    {
        this.optimalEndChapterSocket = socket;
    }


    /// <summary>
    /// Restores the finished state from a save. It places the creature at its socket, takes the orb
    /// already in the invisible container, and enters attached directly.
    /// </summary>
    public void SetLoad_Finished()
    {
        if (!hasInitialized)
        {
            Init();
        }

        targetEndChapterSocket = this.optimalEndChapterSocket;

        hasPickedUpRobot = true;
        this.orb = invisibleOrbContainer.GetOrb();
        // Starts SpireIdle at a random normalized time between 0 and 1.
        orbRobotCarrierAnimator.Play("SpireIdle", 0, Random.Range(0, 1f));

        transform.position = targetEndChapterSocket.orbBotAttachPoint.position + socketAttachOffset;

        invisibleOrbContainer.orbAttachPos.localPosition = Vector3.zero;
        gravityRingParticles.Play();
        _isPlayingParticles = true;

        SetState(MyState.attached);
    }


    /// <summary>
    /// Ignores a null bot or one without an orb. A repeat event while already waking only updates
    /// orbBot, so the wake timer is not restarted.
    /// </summary>
    private void OrbRobotEnteredNest(Gameplay.OrbBot bot)
    {        
        if (bot == null || bot.orbContainer.GetOrb() == null) return;

        this.orbBot = bot;

        orbBot.SetClosedLidState(false);
        orbBot.orbContainer.disablePickUp = true;

        if (myState != MyState.wakeUp)
        {
            SetState(MyState.wakeUp);
        }
    }

    /// <summary>
    /// Entry actions run before myState is assigned, so code inside each case still sees the
    /// previous state. idle has no entry actions.
    /// </summary>
    private void SetState(MyState newState)
    {
        stateTimer = 0f;

        switch (newState)
        {
            case MyState.wakeUp:
                // The orb is read here, before UpdateWakeUp hides the robot and clears its
                // container.
                orb = orbBot.orbContainer.GetOrb();
                orbRobotCarrierAnimator.CrossFadeInFixedTime("Awaken", 0.25f);
                nestAwakenBotStartPos = orbBot.transform.position;
                if(disableThisWhenActivated)
                {
                    disableThisWhenActivated.gameObject.SetActive(false);
                }
                // Locks the invisible container so the orb can't be taken during the wake
                // sequence.
                invisibleOrbContainer.disablePutDown = true;
                invisibleOrbContainer.disablePickUp = true;
                if (lookAt)
                {
                    lookAt.gameObject.SetActive(true);
                    lookAt._transformToLookAt = orb.transform;
                }
                Audio.Play(activate, this);
                if (onActivate != null) onActivate();
                Audio.Stop(PreLoop, this);
                break;

            case MyState.dropOrb:
                // Unlocks pickup so the player can take the orb; UpdateDropOrb waits for that.
                invisibleOrbContainer.disablePickUp = false;
                break;

            case MyState.pullUp:
                if (lookAt)
                {
                    lookAt.DeactivateLookAt();
                }

                invisibleOrbContainer.disablePutDown = true;
                invisibleOrbContainer.disablePickUp = true;
                orb.SetTransformToFollow(invisibleOrbContainer.orbAttachPos);
                // The player is frozen with no moving ground, because the following states set the
                // player's position directly every frame.
                Globals.player.Freeze();
                Globals.player.FreezePhysics();
                Globals.player.SetForcedCustomMovingGround(null);
                Globals.player.playerAnimation.SetCutScenePullCrane_Begin();

                orbRobotCarrierAnimator.CrossFadeInFixedTime("PlayerGrabOrb", 0.1f);

                // Start of the arm's blend in UpdatePullUp.
                this.orbArmStartRot = orbArm.rotation;

                // Reset so UpdatePullUp recomputes the reach during its first sixth of a second.
                diff = 0f;
                playerGrabOrbStartPos = Globals.player.transform.position;

                SaveSystem.Instance.TriggerSavePoint(this.stateSwitch, true);

                Globals.instance.dynamicLoadingSystem.MakeUniverseUnavailable(orb.orbAbility);

                Audio.Play(grabPlayer, this);

                if (onGrabPlayer != null) onGrabPlayer();

                RumbleManager.Rumble(rumblePullUp, gameObject);
                break;

            case MyState.fly:
                flyStartPos = transform.position;

                Audio.Play(flyLoop, this);

                break;

            case MyState.lowerOrbAtWarpPoint:

                // Uses the optimal socket if it is idle and empty. Otherwise it takes the first
                // idle, empty socket in array order. If none qualifies, targetEndChapterSocket
                // keeps its earlier value.
                if (this.optimalEndChapterSocket.IsIdle() && this.optimalEndChapterSocket.orbContainerWithCover.orbContainer.GetOrb() == null)
                {
                    this.targetEndChapterSocket = this.optimalEndChapterSocket;
                }
                else
                {
                    for (int i = 0; i < endChapterSockets.Length; i++)
                    {
                        EndChapterSocket tmpEndChapterSocket = endChapterSockets[i];

                        if (tmpEndChapterSocket.IsIdle() && tmpEndChapterSocket.orbContainerWithCover.orbContainer.GetOrb() == null)
                        {
                            this.targetEndChapterSocket = tmpEndChapterSocket;
                            break;
                        }
                    }
                }

                // Stops the chosen socket from accepting the orb while the creature is heading
                // there.
                this.targetEndChapterSocket.orbContainerWithCover.orbContainer.disablePutDown = true;

                orbRobotCarrierAnimator.CrossFadeInFixedTime("ReleasePlayer", 0.1f);

                Audio.Play(lowerPlayer, this);

                RumbleManager.Rumble(rumbleLowerOrb, gameObject);
                break;

            case MyState.flyToSocket:
                // Makes LateUpdate run UpdatePlayerDropping until the player has landed.
                playerDropActive = true;
                // Physics resumes so the player falls, but the input freeze stays until
                // UpdatePlayerDropping releases it.
                Globals.player.UnFreezePhysics();
                Globals.player.SetPlayerIsJumping(true);

                Globals.player.playerAnimation.SetCutScenePullCrane_Release();

                customCam_Winged.StartCustomCam(this);

                Globals.player.RemoveOrb();

                orbRobotCarrierAnimator.CrossFadeInFixedTime("FlyToSocket", 0.2f);

                Audio.Play(releaseAndAttach, this);
                
                RumbleManager.Rumble(rumbleRelease, gameObject);

                shouldPlayLandAudio = true;

                break;

            case MyState.attachToSocket:
                // The orb is hidden and handed to the robot's container. LateUpdate reactivates it
                // 2 s into attached.
                orb.gameObject.SetActive(false);
                orbBot.orbContainer.AttachOrb(orb);

                Audio.Stop(flyLoop, this);
                break;

            case MyState.attached:
                targetEndChapterSocket.OrbBotAttached(this);
                customCam_Winged.StopCustomCam();
                Audio.Play(orbSatelliteLoop, this);
                Audio.Stop(PreLoop, this);
                break;
        }

        myState = newState;
    }

    /// <summary>
    /// Pulls the robot from its nest toward a point 0.5 above the creature. The Lerp factor is
    /// distance × stateTimer × 0.4, and Vector3.Lerp clamps it to 1. At a distance of 2.5, the
    /// robot arrives at stateTimer 1.
    /// </summary>
    private void UpdateWakeUp()
    {
        Vector3 flyPointWhenScrubbingIsFinished = transform.position + Vector3.up * 0.5f;
        Vector3 diff = nestAwakenBotStartPos - flyPointWhenScrubbingIsFinished;
        orbBot.MovePosition(Vector3.Lerp(nestAwakenBotStartPos, flyPointWhenScrubbingIsFinished, diff.magnitude * stateTimer * 0.4f));
        
        // At 2 s the robot is hidden and its orb moves into the invisible container, which
        // LateUpdate then keeps on the dummy orb.
        if (!hasPickedUpRobot && stateTimer >= 2f)
        {
            hasPickedUpRobot = true;

            var cullingObject = orbBot.GetComponent<CullingObject>();

            if (cullingObject)
            {
                cullingObject.enabled = false;
            }

            orbBot.gameObject.SetActive(false);
            orbBot.orbContainer.SetOrbToNull();
            // Plays Closed at normalized time 1, which puts the socket straight into its end pose.
            orbBotKeyHole.socketAnimator.Play("Closed", 0, 1f);
            invisibleOrbContainer.orbAttachPos.localPosition = Vector3.zero;
            invisibleOrbContainer.orbAttachPos.localRotation = Quaternion.identity;
            invisibleOrbContainer.AttachOrb(orb);
            orb.SetTransformToFollow(invisibleOrbContainer.orbAttachPos);
        }


        // At 1.5 s this stops the blob emitters once. The index 0 check fails after the stop.
        // Clearing playOnAwake keeps them from restarting when re-enabled.
        if (stateTimer >= 1.5f && blobParticleSystems[0].isEmitting)
        {
            for (int i = 0; i < blobParticleSystems.Length; i++)
            {
                var particleSystem = blobParticleSystems[i];
                particleSystem.Stop(false);
                var mainModule = particleSystem.main;
                mainModule.playOnAwake = false;
            }
        }

        if (stateTimer >= 13f)
        {
            SetState(MyState.dropOrb);
        }
    }

    private void UpdateDropOrb()
    {
        if (Globals.player.GetCarriedOrb() == this.orb)
        {
            SetState(MyState.pullUp);
        }
    }

    /// <summary>
    /// Reach length, measured from the arm to the player minus from the arm to the dummy orb. Only
    /// measured during pullUp's first sixth of a second; UpdateWakeUp shadows it with a local.
    /// </summary>
    float diff = 0;

    /// <summary>
    /// The reach direction and length are recomputed only while stateTimer &lt; 1/6 and are then
    /// frozen. Each frame adds diff × curve weight to the dummy orb parent's x. Because it uses +=,
    /// the total extension is the sum over frames.
    /// </summary>
    private void UpdatePullUp()
    {
        float grabDurationPercent = 1f / 6f;

        Vector3 targetPos = Globals.player.playerAnimation.playerAnimateAttachToOrbPos.position;

        float rotateWeightGrab = orbGrabRotateWeightCurve.Evaluate(stateTimer);

        var dummyOrbParent = orbRobotCarrierDummyOrbTransform.parent;

        if (stateTimer < grabDurationPercent)
        {
            grabTargetDir = targetPos - orbArm.position;
            float grabTargetDirMagnitude = grabTargetDir.magnitude;
            float dummyOrbMagitude = (orbRobotCarrierDummyOrbTransform.position - orbArm.position).magnitude;
            diff = grabTargetDirMagnitude - dummyOrbMagitude;
        }

        dummyOrbParent.localPosition += new Vector3(diff * rotateWeightGrab, 0f, 0f);

        Vector3 forward = Vector3.Cross(grabTargetDir, Vector3.right);
        // With -grabTargetDir as the up vector, the arm's local down axis points at the player,
        // blended from the start rotation by the curve weight.
        orbArm.rotation = Quaternion.Slerp(orbArmStartRot, Quaternion.LookRotation(forward, -grabTargetDir), rotateWeightGrab);


        // The offset keeps the player's grab point, not their origin, on the dummy orb. The blend
        // factor stateTimer/0.5 is halfway at 0.25 s and fully attached from 0.5 s.
        var newPlayerTargetPos = Globals.player.playerAnimation.playerAnimateAttachToOrbPos.position;
        var offsetPos = Globals.player.transform.position - newPlayerTargetPos;
        Globals.player.transform.position = Vector3.Lerp(playerGrabOrbStartPos, orbRobotCarrierDummyOrbTransform.position + offsetPos, stateTimer / 0.5f);


        if (Globals.player.IsOrbFullyCarried())
        {
            orb.SetTransformToFollow(invisibleOrbContainer.orbAttachPos);
        }

        if (stateTimer >= 2f)
        {
            // Two seconds after the grab, the creature leaves for the flight path.
            SetState(MyState.fly);
        }
    }

    /// <summary>
    /// Samples the path at flyCurve(stateTimer / flyTime). Because the Lerp factor is the clamped
    /// stateTimer, the creature blends from its start position onto the path over the first second.
    /// The state ends only when the curve output reaches 1.
    /// </summary>
    private void UpdateFly()
    {
        float inverseLerp = Mathf.InverseLerp(0, flyTime, stateTimer);
        float cuvedLerp = flyCurve.Evaluate(inverseLerp);

        Vector3 targetPos = smoothPath.GetPosition(cuvedLerp) - rootJoint.localPosition;
        transform.position = Vector3.Lerp(flyStartPos, targetPos, stateTimer);


        var newPlayerTargetPos = Globals.player.playerAnimation.playerAnimateAttachToOrbPos.position;
        var offsetPos = Globals.player.transform.position - newPlayerTargetPos;
        Globals.player.transform.position = orbRobotCarrierDummyOrbTransform.position + offsetPos;



        if (cuvedLerp >= 1f)
        {
            // Recorded as the start point for the flight to the socket.
            finalPathPos = transform.position;
            SetState(MyState.lowerOrbAtWarpPoint);
        }

        UpdateFlySpeedParam();
    }

    /// <summary>
    /// Keeps the player glued. It waits until pullUpCurve, sampled over the first second, reaches 1
    /// and the warp button is pressed in the same frame.
    /// </summary>
    private void UpdateLowerOrbAtWarppoint()
    {
        var newPlayerTargetPos = Globals.player.playerAnimation.playerAnimateAttachToOrbPos.position;
        var offsetPos = Globals.player.transform.position - newPlayerTargetPos;
        Globals.player.transform.position = orbRobotCarrierDummyOrbTransform.position + offsetPos;

        float inverseLerp = Mathf.InverseLerp(0, 1, stateTimer);
        float value = pullUpCurve.Evaluate(inverseLerp);


        if (value >= 1f && PlayerInput.GetWarpButtonPressed())
        {
            SetState(MyState.flyToSocket);
        }
    }

    /// <summary>
    /// Reuses flyCurve over a fixed 2 s. The target is recomputed every frame, so the creature
    /// follows the socket's current position.
    /// </summary>
    private void UpdateFlyToSocket()
    {
        float duration = 2f;

        float inverseLerp = Mathf.InverseLerp(0, duration, stateTimer);
        float value = flyCurve.Evaluate(inverseLerp);
        Vector3 targetPos = targetEndChapterSocket.orbBotAttachPoint.position + socketAttachOffset;

        transform.position = Vector3.Lerp(finalPathPos, targetPos, value);

        if (value >= 1f)
        {
            SetState(MyState.attachToSocket);
        }
    
        UpdateFlySpeedParam();
    } 

    /// <summary>
    /// Waits 2.55 s after the orb is handed over before entering attached.
    /// </summary>
    private void UpdateAttachToSocket()
    {

        if (stateTimer >= 2.55f)
        {
            SetState(MyState.attached);
        }
    }
    private bool playerDropActive;
    private bool playerHasLanded;
    private float playerHasLandedTimer;
    private bool unfrozenAfterPlayerDropped;

    /// <summary>
    /// Landing means a ground collider is reported. The player is unfrozen 0.35 s after landing,
    /// and only if still frozen; that also ends these calls.
    /// </summary>
    private void UpdatePlayerDropping()
    {
        if (!playerHasLanded && Globals.player.GetCurrentGroundCollider() != null)
        {
            playerHasLanded = true;
            Globals.player.playerAnimation.SetCutScenePullCrane_Land();
            Globals.player.SetPlayerIsJumping(false);
        }

        if (playerHasLanded)
        {
            playerHasLandedTimer += Time.deltaTime;
        }

        if (playerHasLanded && !unfrozenAfterPlayerDropped && Globals.player.IsFrozen() && playerHasLandedTimer > 0.35f)
        {
            unfrozenAfterPlayerDropped = true;

            Globals.player.UnFreeze();

            playerDropActive = false;
        }
    }

    private Vector3 grabTargetDir;

    /// <summary>
    /// The order matters: the timer first, then the state update, then container tracking, so a
    /// same-frame pickup is already followed. The attached reveal and the ring pulse come after.
    /// </summary>
    private void LateUpdate()
    {
        stateTimer += Time.deltaTime;

        //track volume light
        if (orb)
        {
            orb.GetOrbVisuals().SetVolumeLightColorScaleInOrbSwitch(orbRobotCarrierAnimator.GetFloat("VolumeLight"));
        }


        if (playerDropActive)
        {
            UpdatePlayerDropping();
        }

        switch (myState)
        {
            case MyState.idle:
                // The angle comes from absolute Time.time at −25 degrees per second, so it
                // continues smoothly into wakeUp.
                blobsRotatorTransform.rotation = Quaternion.Euler(0, Time.time * -25f, 0f);
                break;
            case MyState.wakeUp:
                blobsRotatorTransform.rotation = Quaternion.Euler(0, Time.time * -25f, 0f);
                UpdateWakeUp();
                break;
            case MyState.dropOrb:
                UpdateDropOrb();
                break;
            case MyState.pullUp:
                UpdatePullUp();
                break;
            case MyState.fly:
                UpdateFly();
                break;
            case MyState.lowerOrbAtWarpPoint:
                UpdateLowerOrbAtWarppoint();
                break;
            case MyState.flyToSocket:
                UpdateFlyToSocket();
                break;
            case MyState.attachToSocket:

                UpdateAttachToSocket();
                break;
            case MyState.attached:
                // Fades the point light toward its start intensity at 1 unit per second. From 0 to
                // an intensity of 3 takes 3 s.
                if (this.orb.gameObject.activeSelf)
                {
                    this.orb.pointLight.intensity = Mathf.MoveTowards(this.orb.pointLight.intensity, this.orb.GetPointLightStartIntensity(), Time.deltaTime);
                }
                break;
        }

        if (this.botTransform != null && !this.hasPickedUpRobot)
        {
            float distanceToOrbBot = Vector3.Distance(this.transform.position, this.botTransform.position);
            this.distanceToOrbBot.Set(distanceToOrbBot);
        }

        if (hasPickedUpRobot)
        {
            invisibleOrbContainer.transform.position = orbRobotCarrierDummyOrbTransform.position;
        }

        // Only after attachToSocket has hidden the orb: 2 s in, it reappears at the container with
        // its light at 0, and the attached case fades it back up from the next frame.
        if (myState == MyState.attached)
        {
            if (!orb.gameObject.activeSelf && stateTimer >= 2f)
            {
                orb.gameObject.SetActive(true);
                orb.transform.position = invisibleOrbContainer.transform.position;
                orb.pointLight.intensity = 0;
                gravityRingParticles.Play();
                _isPlayingParticles = true;
            }
        }


        // Scrolls the rings' base map offsets. w cycles from 0 to 1 every 2 s: at Time.time 3,
        // Repeat gives 1, so the offset is 0.5. The second ring is half a second out of phase and
        // scrolls the other way.
        if (myState != MyState.idle)
        {

            /// PULSE GRAVITY SHADER
            gravityRingPropertyBlock.SetVector("_BaseMap_ST", new Vector4(2f, 1f, 0f, Mathf.Repeat(Time.time, 2f) / 2f));
            gravityRingRenderer.SetPropertyBlock(gravityRingPropertyBlock);


            gravityRingPropertyBlock.SetVector("_BaseMap_ST", new Vector4(1f, 1f, 0f, -Mathf.Repeat(Time.time + 0.5f, 2f) / 2f));
            gravityRingRenderer2.SetPropertyBlock(gravityRingPropertyBlock);

            // Slow wobble of ±23 degrees on x and ±9 degrees on z.
            gravityRingExtraRotator.localRotation = Quaternion.Euler(Mathf.Sin(stateTimer * 0.88f) * 23f, 0f, Mathf.Cos(stateTimer * 1.5f) * 9f);
        }

        if (shouldPlayLandAudio && !hasPlayedLandAudio && Globals.player.IsOnGround)
        {
            Audio.PlayAtTransform(audPlayerLand, Globals.player.transform, this);
            hasPlayedLandAudio = true;
        }
    }

    /// <summary>
    /// Fly speed is distance moved × deltaTime × 1000. Moving 0.1 units in a 0.016 s frame gives
    /// 1.6.
    /// </summary>
    private void UpdateFlySpeedParam()
    {
        flySpeed = Vector3.Distance(transform.position, positionLastFrame) * Time.deltaTime * 1000;
        positionLastFrame = transform.position;
        flySpeedParam.Set(flySpeed);
    }

    public bool IsAttached()
    {
        return myState == MyState.attached;
    }

    private Vector3 finalPathPos;
    private bool _isPlayingParticles;
    /// <summary>
    /// Taken from the robot on wake, or from the invisible container on load.
    /// </summary>
    private Orb orb;

    /// <summary>
    /// Hidden in Init, pointed at the orb on wake, and deactivated when pullUp starts.
    /// </summary>
    public LookAt lookAt;
}
