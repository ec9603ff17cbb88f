/*
 * Runs a one-way lift sequence through a state machine that FixedUpdate dispatches once per
 * physics step. In idle it watches the three orb sockets and unseals the pressure plate only while
 * every orb sits fully in place. Stepping on the plate freezes the player onto a helper transform,
 * and an Animator then drives the lift through Move, AtDoor, MoveThroughDoor and MoveUp. Each
 * state advances when the animator's current state hash changes, and LateUpdate copies the
 * animated pose onto the Rigidbody and the player. At the target the player is released, and once
 * every socket has its orb bot attached a pull rotater rises, which the player turns to flip the
 * platform. When the flip completes, a save point is triggered and the warp point is enabled.
 * SetLoadState, SetLoadOrbInContainer and SetLoadFinishedOrb restore this end state from a save,
 * and they need Start to have run first.
 */
using DG.Tweening;
using Welbelor;
using Welbelor.Save;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using static LoadGameStateSystem;


/// <summary>
/// Expects a Rigidbody on the same GameObject, fetched in Start, whose pose is kept equal to the
/// megalift animator's transform while that animator is enabled.
/// </summary>
public class EndOfChapterMachine : MonoBehaviour {

    //
    // DELAY PULL ROTATER
    //
    public float pullRotaterDelay = 2.7f;

    //
    // Scene_TitleMiddle - 3Orb Controller
    //
    public GuidReference bullet_3OrbMegaLiftDoor_ref;

    //
    // CONNECTION TO MOVER
    //
    [Space]
    public PressurePlateInteractive pressurePlateInteractive;
    /// <summary>
    /// Disabled in Start and enabled only in SetStateWarpPointReady, which is reached either after
    /// the flip or directly from SetLoadState.
    /// </summary>
    public WarpPoint warpPoint;

    //
    // MOVE
    //
    [Header("MOVE")]
    [Space]
    public Transform moveToTargetUp;
    [Space]
    public MovingGround movingGround;
    /// <summary>
    /// Evaluated with movePullOrbUpFrac to blend the pull rotater parent's local Y between its
    /// lowered height (initial minus 4) and its initial height.
    /// </summary>
    public AnimationCurve pullRotaterMoveCurve = AnimationCurve.EaseInOut(0 /* These values describe a line */, 0, 1, 1);

    [Space]
    [SerializeField]
    private int orbOpenDuringMoveFrame = 190;

    //
    // ANIMATION
    //
    [Header("ANIMATION")]
    [Space]
    [SerializeField]
    private Animator megaLiftAnimator;
    [SerializeField]
    private ParticleSystem liftDetachParticles;
    /// <summary>
    /// Full path hashes, compared against layer 0's fullPathHash, so each string must match the
    /// animator's layer and state names exactly.
    /// </summary>
    private static class Anims {
        public static readonly int Idle = Animator.StringToHash("Base Layer.3OrbMegaLift@Idle");
        public static readonly int Move = Animator.StringToHash("Base Layer.3OrbMegaLift@Move");
        public static readonly int AtDoor = Animator.StringToHash("Base Layer.3OrbMegaLift@AtDoor");
        public static readonly int MoveThroughDoor = Animator.StringToHash("Base Layer.3OrbMegaLift@MoveThroughDoor");
        public static readonly int MoveUp = Animator.StringToHash("Base Layer.3OrbMegaLift@MoveUp");
        public static readonly int IdleAtTarget = Animator.StringToHash("Base Layer.3OrbMegaLift@IdleAtTarget");
        public static readonly int FinalPosition = Animator.StringToHash("Base Layer.3OrbMegaLift@FinalPosition");
    }

    [Header("SWITCH PLATFORM")]
    [Space]
    [SerializeField]
    private Transform switchPlatformParent;
    [SerializeField]
    private Transform switchPlatform;
    [SerializeField]
    private Transform[] switchPlatformShells;
    /// <summary>
    /// Captured in Start with one entry per shell. UpdateShells applies its extra rotation on top
    /// of these, so the indices must line up with switchPlatformShells.
    /// </summary>
    private Quaternion[] _shellStartRotations = System.Array.Empty<Quaternion>();
    /// <summary>
    /// Mirrors the last value passed to SetIsSealedOff, so UpdateIdle calls it only when the orb
    /// state changes. It starts true, meaning sealed.
    /// </summary>
    private bool pressurePlateSealed = true;
    [SerializeField]
    private Material fullBlackMaterialForShells;
    
    /// <summary>
    /// Listed in the order the sequence moves through. finished has no case in FixedUpdate, so no
    /// state logic runs after it.
    /// </summary>
    private enum MyState {
        idle,
        move,
        atDoor,
        moveThroughDoor,
        moveUp,
        idleAtTarget,
        movePullOrbUp,
        pullOrbReady,
        enableWarpPoint,
        warpPointReady,
        finished
    }
    
    /// <summary>
    /// Built in Start in the order north, east, west. The orbIndex arguments of the SetLoad methods
    /// index into this array (0 north, 1 east, 2 west).
    /// </summary>
    private OrbSocket[] _orbSockets;
    /// <summary>
    /// True from SetStateMove until SetStateIdleAtTarget. While it is true, LateUpdate snaps the
    /// frozen player to _playerFreezeTransform.
    /// </summary>
    private bool _playerFollowAnimation;
    /// <summary>
    /// A hidden helper parented under switchPlatformParent, so it rides along with the animated
    /// lift and carries the player with it.
    /// </summary>
    private Transform _playerFreezeTransform;

    [Header("PULL ROTATOR")]
    [Space]
    [FormerlySerializedAs("rotateCenterCollider")]
    public CapsuleCollider switchPlatformBlockingCollider; // block player from entering when falling
    [Space]
    public Transform pullRotaterParent;
    public PullRotater pullRotater;
    [Space]
    [SerializeField]
    private Animator pullZipperAnimator;
    [SerializeField]
    private GameObject pullZipperStart;
    [SerializeField]
    private GameObject pullZipperEnd;
    [SerializeField]
    private GameObject pullZipperBlend;
    /// <summary>
    /// Animator state names started with Play: SlitOpen when the rotater emerges and SlitClose when
    /// the flip completes.
    /// </summary>
    private static readonly int pullZipperAnimSlitClose = Animator.StringToHash("SlitClose");
    private static readonly int pullZipperAnimSlitOpen = Animator.StringToHash("SlitOpen");
    /// <summary>
    /// Starts at -1.5 and rises at 1.3 per second once the rotater is active. It reaches 0 after
    /// about 1.15 s and 1 after about 1.92 s in total, and the curve is evaluated along the way.
    /// </summary>
    private float movePullOrbUpFrac = -1.5f;
    /// <summary>
    /// Seconds UpdateWarppointReady waits after the player stops carrying an orb before it starts
    /// driving movePullOrbUpFrac back toward 0.
    /// </summary>
    private float moveBackDownDelay = 1.25f;

    [Header("ORB SOCKETS")]
    [Space]
    public OrbSocket orbSocketNorth;
    public OrbSocket orbSocketEast;
    public OrbSocket orbSocketWest;
    [System.Serializable]
    public class OrbSocket {
        public GuidReference orbRef;
        [Space]
        public GuidReference orbRobotCarrierRef;

        [Space]
        public OrbSwitchForLiftAnimation orbSwitch;
        public EndChapterSocket endChapterSocket;

        [System.NonSerialized]
        public OrbBotWingedCreature orbRobotCarrier;
    }

    [Header("Camera & FX")]
    [Space]
    public GuidReference cameraBlendBox_ref;
    public CameraShake.CameraShakeSettingsImpulse cameraShake;
    /// <summary>
    /// Local Y offset for the switch platform: UpdateMovePlatformDownState lowers it by 1, and
    /// UpdateEnableWarpPoint raises it back.
    /// </summary>
    private const float _switchPlatformOffsetY = -1;

    [Header("COLLIDERS")]
    public Collider insideShellWall;
    [SerializeField]
    private Collider topDiskEdge;

    [Header("RUMBLE")]
    [Space]
    public RumbleSettings rumbleStart;
    public RumbleSettings rumbleArrive;

    [Header("EVENTS")]
    [Space]
    public UniverseEvent evtStartMoving;
    public AudioSourceController audStartMoving;
    public AudioSourceController audLightsOn;
    [Space]
    public AudioSourceController audPullOrbEmerge;
    private bool hasPlayedAudPullOrbEmerge;
    public AudioSourceController audRotateLoop;
    /// <summary>
    /// Set each step in movePullOrbUp and pullOrbReady from the pull rotater's fraction and speed.
    /// </summary>
    private AudioParameter paramRotateFrac;
    private AudioParameter paramRotateSpeed;
    private bool isPlayingAudioRotateLoop;
    public AudioSourceController audWindLoop;
    private AudioParameter paramWindFrac;
    private bool isPlayingWindLoop;
    public AudioSourceController audRotationComplete;
    public AudioSourceController audPlatformDownImpact;
    private bool hasPlayedAudPlatformDown;

    //
    // STATE
    //
    private MyState myState;
    /// <summary>
    /// Reset in SetStateMoveUp and used only to fire the arrival rumble once, 6.25 s into MoveUp.
    /// </summary>
    private float stateTimer;
    /// <summary>
    /// Starts negative at -pullRotaterDelay. Crossing zero is the single step on which the rotater
    /// and zipper are activated.
    /// </summary>
    private float pullTimer;
    private Rigidbody myRigidBody;
    private float _pullRotaterParentInitialY;
    /// <summary>
    /// The pull rotater is placed 4 units below its authored local Y in Start and raised back to
    /// that Y in UpdateMovePullOrbUp.
    /// </summary>
    private const float pullRotaterOffsetY = -4f;
    private bool _isShellBlack;
    private float _prevPullProgress;
    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
    /// <summary>
    /// Shell open fraction passed to UpdateShells. At 0 each shell carries an extra 90° about local
    /// X; at 1 each shell is at its start rotation.
    /// </summary>
    private float playerShellFrac;
    private bool _isOrbSwitchOpenOnMove;
    /// <summary>
    /// Accumulates only in UpdateMove, where it drives both camera phases.
    /// </summary>
    private float camTimer;
    private float enableWarpTimer;
    private bool pullOrbBackDownActivated;
    private Vector3 prevPos;
    /// <summary>
    /// _movePlatformDown is true while the drop animates, and _platformHasBeenMoved becomes true
    /// when it ends. Together they let the drop run at most once.
    /// </summary>
    private bool _platformHasBeenMoved;
    private bool _movePlatformDown;
    private float _movePlatformDownTimer;
    /// <summary>
    /// Captured when the drop starts (SetLoadState sets only its y). Both the drop and the later
    /// rise are measured from this position.
    /// </summary>
    private Vector3 _switchPlatformInitialPosition;

    //
    // CAMERA & SHELL SETTINGS
    //
    private const float camMoveTime = 3.5f;
    private const float camZoomOutHoldTime = 4.25f;
    private const float camZoomScaleValue = 0.4f;
    private const float camZoomAdditionalScaleValue = 0.75f;
    private const float camAngleScaleValue = -7f;
    private const float camOffsetLiftStart = 5f;
    private const float shellUnfoldSpeed = 2f;

    //
    // AWAKE
    //
    private void Awake() {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    //
    // START
    //
    private void Start() {

        // The order defines the orbIndex mapping used by SetLoadOrbInContainer and
        // SetLoadFinishedOrb.
        _orbSockets = new[] { orbSocketNorth, orbSocketEast, orbSocketWest };
        
        //
        // CONNECT TRIGGER OF MOVER
        //
        pressurePlateInteractive.plateDown += OnStartMove;

        //
        // set state
        //
        myState = MyState.idle;
        myRigidBody = GetComponent<Rigidbody>();

        //
        // deactive warp point
        //
        Vector3 tempV3 = pullRotaterParent.localPosition;
        _pullRotaterParentInitialY = tempV3.y;
        tempV3.y += pullRotaterOffsetY;
        pullRotaterParent.localPosition = tempV3;
        pullRotater.pullPhysics.orbContainer.disablePickUp = true;
        pullRotaterParent.gameObject.SetActive(false);
        warpPoint.DisableCanWarp();

        //
        // shells
        //
        _shellStartRotations = new Quaternion[switchPlatformShells.Length];
        for (int i = 0; i < _shellStartRotations.Length; i++) {
            _shellStartRotations[i] = switchPlatformShells[i].localRotation;
        }
        UpdateShells(playerShellFrac);
        
        // A socket whose carrier ref resolves no GameObject keeps a null orbRobotCarrier.
        // SetLoadFinishedOrb relies on this being set for the index it is given.
        foreach (OrbSocket socket in _orbSockets) {
            if ((bool)socket.orbRobotCarrierRef.gameObject) {
                socket.orbRobotCarrier = socket.orbRobotCarrierRef.gameObject.GetComponent<OrbBotWingedCreature>();
                socket.orbRobotCarrier.SetOptimalSocket(socket.endChapterSocket);
            }
        }

        //
        // Sync megalift animation & rigidbody
        //
        myRigidBody.position = megaLiftAnimator.transform.position;
        myRigidBody.rotation = megaLiftAnimator.transform.rotation;
        megaLiftAnimator.keepAnimatorStateOnDisable = true;
        megaLiftAnimator.enabled = false;
        
        //
        // Sync Pull Orb Zipper Animation & Gameobject(s)
        //
        pullZipperAnimator.keepAnimatorStateOnDisable = true;
        pullZipperAnimator.enabled = false;
        pullZipperStart.SetActive(false);
        pullZipperEnd.SetActive(true);
        pullZipperBlend.SetActive(false);

        //
        // external zoom
        //
        externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        cameraBlendBox_ref.gameObject.GetComponent<CameraBlendBoxTranslateFromPivot>().AddExternalModifier(externalCameraBlendBoxModifier);


        // "frac_filtered" and "platform_rotate_speed" are parameter names on the audio sources,
        // updated in movePullOrbUp and pullOrbReady.
        paramRotateFrac = new AudioParameter(audRotateLoop, "frac_filtered", this);
        paramRotateSpeed = new AudioParameter(audRotateLoop, "platform_rotate_speed", this);
        paramWindFrac = new AudioParameter(audWindLoop, "frac_filtered", this);

        if (audPullOrbEmerge) {
            audPullOrbEmerge.transformToFollow = pullRotater.objectToTranslate;
        }
    }


    //
    // LATEUPDATE
    //
    private void LateUpdate() {
        // LATE AS IN, MAKE SURE THE MEGA LIFT MATCHES THE ANIMATION HERE
        // some objects like orbs will be using this transform to move around
        // otherwise the object does not move fluidly and/or will vibrate.
        // the rigidbody together with Transform:Interpolate is recommiended for all basic objects
        if (megaLiftAnimator.enabled) {
            Transform megaLiftTransform = megaLiftAnimator.transform;
            if (_playerFollowAnimation) {
                // The frozen player is placed on the helper each frame before the body moves, so
                // the player keeps its spot on the moving platform.
                Globals.player.transform.SetPositionAndRotation(_playerFreezeTransform.position, _playerFreezeTransform.rotation);
            }
            myRigidBody.position = megaLiftTransform.position;
            myRigidBody.rotation = megaLiftTransform.rotation;
            // Socket orb containers are updated after the body pose is set, so they follow this
            // frame's pose.
            foreach (OrbSocket orbSocket in _orbSockets) {
                orbSocket.orbSwitch.UpdateOrbContainerPosition();
            }
        }
        // Runs every frame whether or not the animator is enabled, so the platform drop animates
        // in LateUpdate.
        UpdateMovePlatformDownState();
    }

    //
    // PUBLIC
    //
    public void SetLoadState(bool revealWarpPoint) {

        foreach (Transform shellTransform in switchPlatformShells) {
            shellTransform.GetComponent<Renderer>().sharedMaterial = fullBlackMaterialForShells;
        }
        _isShellBlack = true;
        myRigidBody.MovePosition(moveToTargetUp.position);
        myRigidBody.MoveRotation(moveToTargetUp.rotation);
        pressurePlateInteractive.gameObject.SetActive(false);

        // In the warp case movePullOrbUpFrac is still -1.5, so UpdateWarppointReady reaches
        // SetStateFinished on the first physics step.
        if (revealWarpPoint) {
            topDiskEdge.enabled = false;
            _switchPlatformInitialPosition.y =  0.75f;
            Vector3 tempV3 = switchPlatform.localPosition;
            tempV3.y = _switchPlatformInitialPosition.y;
            switchPlatform.localPosition = tempV3;
            switchPlatform.localRotation = Quaternion.Euler(0, 0, 180);
            pullZipperStart.SetActive(false);
            pullZipperEnd.SetActive(true);
            pullZipperAnimator.enabled = false;
            pullZipperBlend.SetActive(false);
            SetStateWarpPointReady();
        } else {
            SetStateIdleAtTarget();
        }

        // Enables the animator just long enough to evaluate the FinalPosition pose once with
        // Update(0), then disables it, so the lift visuals match the restored position.
        megaLiftAnimator.keepAnimatorStateOnDisable = true;
        megaLiftAnimator.enabled = true;
        megaLiftAnimator.Play(Anims.FinalPosition);
        megaLiftAnimator.Update(0);
        megaLiftAnimator.enabled = false;
        
    }

    /// <summary>
    /// Moves the orb for socket index 0–2 out of whatever container holds it into that socket's
    /// container, snapping it to the attach point. An index outside 0–2 throws.
    /// </summary>
    public void SetLoadOrbInContainer(int orbIndex) {
        OrbSocket orbSocket = _orbSockets[orbIndex];
        Orb orb = orbSocket.orbRef.gameObject.GetComponent<Orb>();
        OrbContainer currentOrbContainer = orb.GetCurrentOrbContainer();
        if (currentOrbContainer) {
            currentOrbContainer.ReleaseOrb();
        }
        OrbContainer orbSocketOrbContainer = orbSocket.orbSwitch.orbContainer;
        orbSocketOrbContainer.AttachOrb(orb);
        Transform orbTransform = orb.transform;
        orbTransform.position = orbSocketOrbContainer.orbAttachPos.position;
        orb.SetTransformToFollow(orbSocketOrbContainer.orbAttachPos);
    }

    /// <summary>
    /// Hands the socket's orb to its carrier's invisible container and blocks putting anything down
    /// in the socket's own container. It requires that socket's orbRobotCarrier to have been
    /// resolved in Start.
    /// </summary>
    public void SetLoadFinishedOrb(int orbIndex) {
        OrbSocket orbSocket = _orbSockets[orbIndex];
        Orb orb = orbSocket.orbRef.gameObject.GetComponent<Orb>();
        if (orb.GetCurrentOrbContainer()) {
            orb.GetCurrentOrbContainer().ReleaseOrb();
        }
        OrbBotWingedCreature orbRobotCarrier = orbSocket.orbRobotCarrier;
        orbRobotCarrier.invisibleOrbContainer.AttachOrb(orb);
        orb.SetTransformToFollow(orbRobotCarrier.invisibleOrbContainer.orbAttachPos);
        orbSocket.orbSwitch.orbContainer.disablePutDown = true;
        orbRobotCarrier.SetLoad_Finished();
    }


    //
    // UPDATE
    //
    void FixedUpdate() {

        //
        // update state methods
        //
        switch (myState) {
            // Each Update* method may call a SetState* method, which changes myState for the next
            // physics step.
            case MyState.idle:              UpdateIdle(); break;
            case MyState.move:              UpdateMove(); break;
            case MyState.atDoor:            UpdateAtDoor(); break;
            case MyState.moveThroughDoor:   UpdateMoveThroughDoor(); break;
            case MyState.moveUp:            UpdateMoveUp(); break;
            case MyState.idleAtTarget:      UpdateIdleAtTarget(); break;
            case MyState.movePullOrbUp:     UpdateMovePullOrbUp(); break;
            case MyState.pullOrbReady:      UpdatePullOrbReady(); break;
            case MyState.enableWarpPoint:   UpdateEnableWarpPoint(); break;
            case MyState.warpPointReady:    UpdateWarppointReady(); break;
        }

        //
        // calculate my velocity based on last position
        //
        float dTime = Time.deltaTime;
        if (dTime <= 0) {
            return;
        }

        // Finite-difference velocity for the moving ground the player is forced onto; for example,
        // 0.1 units moved in a 0.02 s step gives 5 units/s.
        movingGround.velocity = (myRigidBody.transform.position - prevPos) / Time.deltaTime;
        prevPos = myRigidBody.transform.position;
    }

    //
    // IDLE
    //
    private void UpdateIdle() {
    
        // close puzzle if everything is full
        bool allOrbFull = true;
        foreach (OrbSocket orbSocket in _orbSockets) {
            if (!orbSocket.orbSwitch.orbContainer.OrbFullyInPlace()) {
                allOrbFull = false;
                break;
            }
        }
        if (pressurePlateSealed && allOrbFull) {
            pressurePlateInteractive.SetIsSealedOff(false);
            pressurePlateSealed = false;
        }
        else if (!pressurePlateSealed && !allOrbFull) {
            pressurePlateInteractive.SetIsSealedOff(true);
            pressurePlateSealed = true;
        }
      
    }

    //
    // MOVE
    //
    private void OnStartMove() {
        SetStateMove();
    }

    /// <summary>
    /// Starts the ride: shake, forced moving ground, event, audio and rumble, closing all switches,
    /// freezing the player onto the helper, then starting the Move animation.
    /// </summary>
    private void SetStateMove() {
        myState = MyState.move;

        CameraShake.CameraShakeManager.Shake(cameraShake);

        // moving ground
        Globals.player.SetForcedCustomMovingGround(movingGround);
        // event
        UniverseEvent.Trigger(evtStartMoving, this, nameof(evtStartMoving));
        Audio.Play(audStartMoving, this);
        RumbleManager.Rumble(rumbleStart, gameObject);

        // close switches
        foreach (OrbSocket orbSocket in _orbSockets) {
            orbSocket.orbSwitch.Close();
        }

        // detach player and freeze
        Globals.player.Freeze();
        Globals.player.FreezePhysics();
        // SetParent with worldPositionStays false puts the helper under the platform first, so the
        // following world-space set gives the player's exact current pose.
        _playerFreezeTransform = new GameObject { hideFlags = HideFlags.HideAndDontSave }.transform;
        _playerFreezeTransform.SetParent(switchPlatformParent, false);
        _playerFreezeTransform.SetPositionAndRotation(Globals.player.transform.position, Globals.player.transform.rotation);
        _playerFollowAnimation = true;

        // animation enable
        megaLiftAnimator.enabled = true;
        megaLiftAnimator.Play(Anims.Move);
        megaLiftAnimator.Update(0);
        if (liftDetachParticles != null) {
            liftDetachParticles.Play();
        }
    }

    private void UpdateMove() {
        
        // The camera zooms and tilts over 3.5 s with SmoothStep; only after that does the second
        // phase add the forward offset and extra zoom.
        float dTime = Time.deltaTime;

        // CAMERA ZOOM OUT
        camTimer += dTime;
        float camZoomFrac = Mathf.InverseLerp(0, camMoveTime, camTimer);
        camZoomFrac = Mathf.SmoothStep(0,1, camZoomFrac);

        externalCameraBlendBoxModifier.externalZoom = camZoomScaleValue * camZoomFrac;
        externalCameraBlendBoxModifier.externalAngle = camAngleScaleValue * camZoomFrac;

        if (camZoomFrac >= 1) {
            float camZoomFrac2 = Mathf.InverseLerp(camMoveTime, camMoveTime + camZoomOutHoldTime, camTimer);
            camZoomFrac2 = Mathf.SmoothStep(0, 1, camZoomFrac2);

            externalCameraBlendBoxModifier.externalOffset = Vector3.forward * (camOffsetLiftStart * camZoomFrac2);
            externalCameraBlendBoxModifier.externalZoom = camZoomScaleValue + camZoomAdditionalScaleValue * camZoomFrac2;
        }

        // SwITCH PLATFORM EXPLODE (SPLIT IN 4 PIECES LIKE BOWLING PINS)
        if (playerShellFrac < 1) {
            playerShellFrac = Mathf.MoveTowards(playerShellFrac, 1, dTime * shellUnfoldSpeed);
            UpdateShells(playerShellFrac);
        }

        // The pressure plate is hidden once the shells are fully open.
        if (playerShellFrac >= 1) {
            if (pressurePlateInteractive.gameObject.activeSelf) {
                pressurePlateInteractive.gameObject.SetActive(false);
            }
        }

        AnimatorStateInfo animStateInfo = megaLiftAnimator.GetCurrentAnimatorStateInfo(0);

        // open switch
        if (_isOrbSwitchOpenOnMove == false && animStateInfo.fullPathHash == Anims.Move) {
            AnimatorClipInfo[] clipInfos = megaLiftAnimator.GetCurrentAnimatorClipInfo(0);
            float frameRate = clipInfos.Length > 0 ? clipInfos[0].clip.frameRate : 30; 
            if (animStateInfo.normalizedTime * animStateInfo.length * frameRate >= orbOpenDuringMoveFrame) {
                _isOrbSwitchOpenOnMove = true;
            }
        }



        // switch to next animation
        if (animStateInfo.fullPathHash == Anims.AtDoor) {
            SetStateAtDoor();
        }
    }

    //
    // AT DOOR
    //
    private void SetStateAtDoor() {
        // Without a Bullet_3OrbMegaLiftDoor component on the reference, only the state changes
        // here.
        myState = MyState.atDoor;
    
        // if there are bullets then the lights need to be turned off first
        Bullet_3OrbMegaLiftDoor bullet_3OrbMegaLiftDoor;
        if (bullet_3OrbMegaLiftDoor_ref.gameObject.TryGetComponent(out bullet_3OrbMegaLiftDoor)) {
            bullet_3OrbMegaLiftDoor.TurnOnLights();
            bullet_3OrbMegaLiftDoor.OpenDoor();
            Audio.Play(audLightsOn, this);
        }

    }

    private void UpdateAtDoor() {
        // Waits for the animator to enter MoveThroughDoor.
        if (megaLiftAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == Anims.MoveThroughDoor) {
            SetStateMoveThroughDoor();
        }
    }

    //
    // MOVE THROUGH DOOR
    //
    private void SetStateMoveThroughDoor() {
        myState = MyState.moveThroughDoor;
    }

    private void UpdateMoveThroughDoor() {

        // go up if animation is done
        if (megaLiftAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == Anims.MoveUp) {
            SetStateMoveUp();
        }
    }

    //
    // MOVE UP
    //

    private void SetStateMoveUp()
    {
        // Every container is released before any orb is attached, so no orb is still held
        // elsewhere when it is attached to its own socket. Each orb then ends up in its own
        // socket, whichever socket it was placed in.
        myState = MyState.moveUp;
        stateTimer = 0;
        foreach (OrbSocket orbSocket in _orbSockets) {
            orbSocket.orbSwitch.orbContainer.ReleaseOrb();
        }
        foreach (OrbSocket orbSocket in _orbSockets) {
            Orb orb = orbSocket.orbRef.gameObject.GetComponent<Orb>();
            orbSocket.orbSwitch.orbContainer.AttachOrb(orb);
            orb.SetTransformToFollow(orbSocket.orbSwitch.orbContainer.orbAttachPos);
            orb.transform.position = orbSocket.orbSwitch.orbContainer.orbAttachPos.position;
            orbSocket.orbSwitch.SetLightColorToOrbColor();
        }
    }

    private void UpdateMoveUp() {
        
        float _prevStateTimer = stateTimer;
        stateTimer += Time.deltaTime;

        // Comparing against the previous timer fires the rumble exactly once, on the step the
        // timer crosses 6.25 s.
        if (stateTimer >= 6.25f && _prevStateTimer < 6.25f) {
            RumbleManager.Rumble(rumbleArrive, gameObject);
        }
        if (megaLiftAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == Anims.IdleAtTarget) {
            SetStateIdleAtTarget();
        }
    }

    /// <summary>
    /// Also used by SetLoadState. It opens the switches, reseals the plate, and releases the player
    /// from the forced ground and freeze.
    /// </summary>
    private void SetStateIdleAtTarget() {
        myState = MyState.idleAtTarget;

        topDiskEdge.enabled = false;

        // open switches
        foreach (OrbSocket orbSocket in _orbSockets) {
            orbSocket.orbSwitch.Open();
        }

        pressurePlateInteractive.SetIsSealedOff(true);

        // release player
        Globals.player.SetForcedCustomMovingGround(null);
        Globals.player.UnFreeze();
        Globals.player.UnFreezePhysics();
        _playerFollowAnimation = false;
    
    }

    private void UpdateIdleAtTarget() {

        // Shells close at 2 per second (0.5 s from fully open). The early return holds off the
        // rest of this update until they are closed.
        float dTime = Time.deltaTime;
        float unfoldSpeed = dTime * 2;

        //
        // shells
        //
        if (playerShellFrac > 0) {
            playerShellFrac = Mathf.MoveTowards(playerShellFrac, 0, unfoldSpeed);
            UpdateShells(playerShellFrac);
            return;
        } else {
            // change shell materials for shadow to full black
            if (!_isShellBlack) {
                if (switchPlatformShells.Length > 0) {
                    // Shell materials switch to black only once the player is more than 50 units
                    // from the lift, and only once.
                    if (Vector3.Distance(Globals.player.transform.position, megaLiftAnimator.transform.position) > 50) {
                        foreach (Transform shellTransform in switchPlatformShells) {
                            shellTransform.GetComponent<Renderer>().sharedMaterial = fullBlackMaterialForShells;
                        }
                        _isShellBlack = true;
                    }
                }
            }
        }

        //
        // move switch platform down?
        //
        if (_orbSockets.All(x => x.endChapterSocket.IsOrbBotAttached())) {
            SetStateMovePullOrbUp();
        }

        //
        // Shut off mega lift animator
        //
        if (megaLiftAnimator.enabled) {
            AnimatorStateInfo animState = megaLiftAnimator.GetCurrentAnimatorStateInfo(0);
            if (animState.fullPathHash == Anims.FinalPosition && animState.normalizedTime >= 1) {
                megaLiftAnimator.enabled = false;
            }
        }

    }

    //
    // MOVE PULL ORB UP
    //
    private void SetStateMovePullOrbUp() {
        // The negative start makes UpdateMovePullOrbUp wait pullRotaterDelay seconds first.
        pullTimer = -pullRotaterDelay;
        myState = MyState.movePullOrbUp;

        // check if until next place we need to move
        SetMovePlatformDownState();
    }

    private void UpdateMovePullOrbUp() {
        float dTime = Time.deltaTime;

        pullTimer += dTime;
        // pullTimer - dTime < 0 holds on exactly one step, the one where the timer crosses zero,
        // so activation and audio happen once.
        if (pullTimer < 0) {
            return;
        } else if (pullTimer - dTime < 0 && pullTimer >= 0) {
            // enable pull rotator
            pullRotaterParent.gameObject.SetActive(true);

            // zipper animation
            pullZipperStart.SetActive(false);
            pullZipperEnd.SetActive(false);
            pullZipperBlend.SetActive(true);
            pullZipperAnimator.enabled = true;
            pullZipperAnimator.Play(pullZipperAnimSlitOpen, 0, 0);
            pullZipperAnimator.Update(0);

            if (!hasPlayedAudPullOrbEmerge) {
                Audio.Play(audPullOrbEmerge, this);
                hasPlayedAudPullOrbEmerge = true;
            }
        }

        AnimatorStateInfo animState = pullZipperAnimator.GetCurrentAnimatorStateInfo(0);

        // other animations
        movePullOrbUpFrac = Mathf.MoveTowards(movePullOrbUpFrac, 1, dTime * 1.3f);

        Vector3 localPos = pullRotaterParent.localPosition;
        // At frac 0 or below the curve gives the lowered height (initial - 4); at 1 it gives the
        // initial height.
        localPos.y = Mathf.Lerp(_pullRotaterParentInitialY + pullRotaterOffsetY, _pullRotaterParentInitialY, pullRotaterMoveCurve.Evaluate(movePullOrbUpFrac));
        pullRotaterParent.localPosition = localPos;

        float curFrac = pullRotater.GetPullFracValue();
        paramRotateFrac.Set(curFrac);
        paramWindFrac.Set(curFrac);
        paramRotateSpeed.Set(pullRotater.GetNormalizedPullSpeed());

        // Both the rise and the SlitOpen zipper animation must be complete before the rotater
        // becomes usable.
        if (movePullOrbUpFrac >= 1 && animState.normalizedTime >= 1) {
            SetStatePullOrbReady();
        }
    }

    /// <summary>
    /// Uses a horizontal check against the blocking capsule, with its radius scaled by the larger
    /// of local x and z scale. For example, radius 1.5 with scale 2 gives 3 units, so a player 4
    /// units away starts the drop.
    /// </summary>
    private void SetMovePlatformDownState() {
        if (_platformHasBeenMoved || _movePlatformDown) {
            return;
        }
    
        Transform colliderTransform = switchPlatformBlockingCollider.transform;
        Vector3 playerDelta = Globals.player.transform.position - colliderTransform.position;
        playerDelta.y = 0;
        Vector3 localScale = colliderTransform.localScale;
        float maxScale = Mathf.Max(localScale.x, localScale.z);
        float radius = maxScale * switchPlatformBlockingCollider.radius;
        if (playerDelta.sqrMagnitude > radius*radius ) {
            // Unlock is called only here and in UpdatePullOrbReady once the blocking collider is
            // on, so the rotater stays locked while the player stands over the platform.
            pullRotater.Unlock();
            _movePlatformDown = true;
            switchPlatformBlockingCollider.enabled = true;
            _switchPlatformInitialPosition = switchPlatform.localPosition;
        }
    
    }

    private void UpdateMovePlatformDownState() {
        if (!_movePlatformDown) {
            return;
        }
    
        _movePlatformDownTimer += Time.deltaTime;
    
        if (!hasPlayedAudPlatformDown) {
            Audio.Play(audPlatformDownImpact, this);
            hasPlayedAudPlatformDown = true;
        }
    
        // Drops the platform by 1 unit over 0.66 s with SmoothStep, then latches
        // _platformHasBeenMoved.
        float frac = Mathf.InverseLerp(0, 0.66f, _movePlatformDownTimer);

        Vector3 tempV3 = switchPlatform.localPosition;
        tempV3.y = Mathf.Lerp(_switchPlatformInitialPosition.y, _switchPlatformInitialPosition.y + _switchPlatformOffsetY, Mathf.SmoothStep(0, 1, frac));
        switchPlatform.localPosition = tempV3;
    
        if (frac >= 1) {
            _movePlatformDown = false;
            _platformHasBeenMoved = true;
        }
    }

    //
    // PULL ORB READY
    //
    private void SetStatePullOrbReady() {
        // Locks the rotater and allows its orb to be picked up, then shows the zipper start
        // object.
        myState = MyState.pullOrbReady;
        
        // lock rotator, allow picking up the pull orb
        pullRotater.Lock();
        pullRotater.pullPhysics.orbContainer.disablePickUp = false;

        pullZipperStart.SetActive(true);
        pullZipperEnd.SetActive(false);
        pullZipperBlend.SetActive(false);

    }

    private void UpdatePullOrbReady() {

        float curFrac = pullRotater.GetPullFracValue();

        // rotate switch platform upside down
        switchPlatform.localRotation = Quaternion.Euler(0, 0, 180 * curFrac);

        paramRotateFrac.Set(curFrac);
        paramRotateSpeed.Set(pullRotater.speedNormalized);

        paramWindFrac.Set(curFrac);

        // The rotate loop plays while the orb is carried and the fraction is above 0, and stops
        // otherwise. The wind loop is started together with the first rotate loop and keeps
        // playing until the flip completes.
        if (pullRotater.isBeingCarried && curFrac > 0) {
            if (!isPlayingAudioRotateLoop) {
                Audio.Play(audRotateLoop, this);
                isPlayingAudioRotateLoop = true;

                if (!isPlayingWindLoop) {
                    Audio.Play(audWindLoop, this);
                    isPlayingWindLoop = true;
                }
            }
        } else {
            if (isPlayingAudioRotateLoop) {
                Audio.Stop(audRotateLoop, this);
                isPlayingAudioRotateLoop = false;
            }
        }

        // can the player go through? if not we deactivate a blocking wall
        SetMovePlatformDownState();
        if (switchPlatformBlockingCollider.enabled) {
            pullRotater.Unlock();
        }

        // ready, to be warped
        if (curFrac >= 1) {

            pullZipperStart.SetActive(false);
            pullZipperEnd.SetActive(false);
            pullZipperBlend.SetActive(true);
            pullZipperAnimator.enabled = true;
            pullZipperAnimator.Play(pullZipperAnimSlitClose);

            SetStateEnableWarpPoint();
            Audio.Stop(audRotateLoop, this);
            Audio.Stop(audWindLoop, this);
            Audio.Play(audRotationComplete, this);
        }
    }

    /// <summary>
    /// Locks the rotater again and removes the blocking collider before the platform rises. The
    /// first warp is flagged as slow.
    /// </summary>
    private void SetStateEnableWarpPoint() {
        pullRotater.Lock();
        pullRotater.pullPhysics._pullBackScale *= 4;
        switchPlatformBlockingCollider.enabled = false;

        myState = MyState.enableWarpPoint;
        warpPoint.firstWarpIsSlowWarp = true;

    }

    private void UpdateEnableWarpPoint() {

        enableWarpTimer += Time.deltaTime;

        float frac = Mathf.InverseLerp(0, 0.66f, enableWarpTimer);
        Vector3 tempV3 = switchPlatform.localPosition;
        // Reverses the drop, raising the platform 1 unit back to _switchPlatformInitialPosition.y
        // over 0.66 s.
        tempV3.y = Mathf.Lerp(_switchPlatformInitialPosition.y + _switchPlatformOffsetY, _switchPlatformInitialPosition.y, Mathf.SmoothStep(0, 1, frac));
        switchPlatform.localPosition = tempV3;

        // Once SlitClose finishes, the zipper returns to its static end object and its animator is
        // turned off.
        if (pullZipperAnimator.enabled) {
            if (pullZipperAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1) {
                pullZipperStart.SetActive(false);
                pullZipperEnd.SetActive(true);
                pullZipperAnimator.enabled = false;
                pullZipperBlend.SetActive(false);
            }
        }

        if (frac >= 1) {
            // The save point is triggered when the rise completes, before the warp point is
            // enabled.
            SaveSystem.Instance.TriggerSavePoint(GameStates.threeOrbMegaPuzzleSolved, false);
            SetStateWarpPointReady();
        }
    
    }

    //
    // WARP POINT READY
    //
    private void SetStateWarpPointReady() {
        switchPlatformBlockingCollider.enabled = false;
        warpPoint.EnableCanWarp();
        myState = MyState.warpPointReady;
    }

    private void UpdateWarppointReady() {
        // Once the player carries no orb, the latch is set and pickup is disabled. After the 1.25
        // s delay the fraction falls at 1.3 per second, taking about 0.77 s from 1 down to 0.
        if (Globals.player.GetCarriedOrb() == null) {
            pullOrbBackDownActivated = true;
            pullRotater.pullPhysics.orbContainer.disablePickUp = true;
        }
        if (pullOrbBackDownActivated) {
            moveBackDownDelay -= Time.deltaTime;
            if (moveBackDownDelay < 0) {
                movePullOrbUpFrac = Mathf.MoveTowards(movePullOrbUpFrac, 0, Time.deltaTime * 1.3f);
            }
        }

        if (movePullOrbUpFrac <= 0) {
            SetStateFinished();
        }
    }

    //
    // FINISHED
    //
    private void SetStateFinished() {
        myState = MyState.finished;
    }


    //
    // UTIL
    //
    private void UpdateShells(float t) {
        // rotate shell pieces
        for (int i = 0; i < switchPlatformShells.Length; i++) {
            // At t = 0 each shell gets an extra 90° about its local X; at t = 1 it returns to its
            // start rotation.
            switchPlatformShells[i].localRotation = _shellStartRotations[i] * Quaternion.Euler(90 * (1-t), 0, 0);
        }
        // activate inside collider in the shell to protect from falling into platform
        if (playerShellFrac > 0.2f) {
            if (!insideShellWall.enabled) {
                insideShellWall.enabled = true;
            }
        }
        else if (playerShellFrac < 0.15f) {
            if (insideShellWall.enabled) {
                insideShellWall.enabled = false;
            }
        }
    }
}
