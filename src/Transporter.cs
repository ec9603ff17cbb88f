/*
 * Drives a level transporter through a state machine that runs from dormant, through awakening and
 * docking, to a scripted flight with the player aboard, a landing and a finished end state. Two
 * orb bots attaching to key holes feed the first transition, and a pressure plate starts the
 * flight. Update, FixedUpdate and LateUpdate each advance part of the machine and share `_state`
 * and `_stateTimer`, which SetState resets on every change. Save-system switches and save points
 * are written as bots attach, and the player's material colours are blended toward tweak colours
 * while flying. SetLoad_Finished jumps straight to the end pose when a save is loaded.
 */
using System.Collections.Generic;
using CameraShake;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Welbelor.Save;


public class Transporter : MonoBehaviour
{
    /// <summary>
    /// Cached shader property IDs: emission is written on key wing materials, base colour on the
    /// tendon wall, and spec colour on the player's wings.
    /// </summary>
    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
    private static readonly int BaseColor = Shader.PropertyToID("_Color");
    private static readonly int SpecColor = Shader.PropertyToID("_SpecColor");

    /// <summary>
    /// Local Y range of the pressure plate during AWAKEN: the plate sits at DockPlateStartY when
    /// tilted flat and sinks by DockPlateSinkDist as it turns upright, for example 1.4 - 0.65 =
    /// 0.75 when fully upright, the same height used for the docked and finished poses.
    /// </summary>
    private const float DockPlateStartY = 1.4f;
    private const float DockPlateSinkDist = 0.65f;

    /// <summary>
    /// Animator state hashes, compared against shortNameHash or passed to Play and CrossFade so
    /// that no string lookup happens each frame.
    /// </summary>
    private static class Anims
    {
        public static readonly int
            Dormant = Animator.StringToHash("Dormant"),
            Awaken = Animator.StringToHash("Awaken"),
            DockedIdle = Animator.StringToHash("DockedIdle"),
            Dock = Animator.StringToHash("Dock"),
            UnDock = Animator.StringToHash("UnDock"),
            FlyWithPlayer = Animator.StringToHash("FlyWithPlayer"),
            LiftOff = Animator.StringToHash("LiftOff"),
            FlyingIdle = Animator.StringToHash("FlyingIdle"),
            Landing = Animator.StringToHash("Landing"),
            Landed = Animator.StringToHash("Landed"),
            BotAttachLeft = Animator.StringToHash("BotAttachLeft"),
            BotAttachRight = Animator.StringToHash("BotAttachRight"),
            HideUnderButton = Animator.StringToHash("HideUnderButton"),
            Active = Animator.StringToHash("Active"),
            TransporterLanding = Animator.StringToHash("TransporterLanding"),
            anim = Animator.StringToHash("anim"),
            FlyingPreDock = Animator.StringToHash("FlyingPreDock");
    }

    /// <summary>
    /// Time in seconds of `_stateTimer` in FLYING at which the separation particle systems start.
    /// </summary>
    private static class AnimEvent
    {
        public static readonly float
            SeparationParticles = 36.0f;
    }
    
    /// <summary>
    /// Full-path state hashes played on each entry of engineAnimators during the flight.
    /// </summary>
    private static class KeyAnims
    {
        public static readonly int
            DormantInEngine = Animator.StringToHash("TransporterKeyV2@DormantInEngine"),
            WakeInEngine = Animator.StringToHash("TransporterKeyV2@WakeInEngine"),
            Fly = Animator.StringToHash("TransporterKeyV2@Fly"),
            SleepInEngine = Animator.StringToHash("TransporterKeyV2@SleepInEngine");
    }
    
    /// <summary>
    /// Seconds into FLYING at which the engine wake, the separation rumble and the engine sleep
    /// fire; WakeInEngine works out to about 4.17 s.
    /// </summary>
    private static class KeyAnimEvent
    {
        public static readonly float
            WakeInEngine = 250f / 60f,
            SeparationRumble = 31.6f,
            SleepInEngine = 55f;
    }

    /// <summary>
    /// States run in declaration order from DORMANT to FINISHED; loading straight to FINISHED and
    /// starting docked skip the earlier states.
    /// </summary>
    public enum TransporterState
    {
        DORMANT,
        AWAKEN,
        DOCKED,
        WAITING_FOR_TAKEOFF,
        FLYING,
        ATBUILDING,
        FLYING_AFTER_BUILDING,
        LANDED,
        FINISHED,
    }

    [Space]
    [SerializeField][ReadOnly] private TransporterState _state;
    [Space]
    public Animator animator;
    [Space]
    public Animator stationMouthAnimator;
    public GameObject stationTongueStatic;
    public GameObject stationTongueAnim;
    [Space]
    public GameObject entranceCollider_North;
    public GameObject entranceCollider_South;
    public GameObject entranceColliderOpen_North, entranceColliderOpen_South;
    public GameObject wallsCollider;
    public GameObject flightWallsCollider;
    public CollisionEvents playerEnterTrigger;
    public Transform platformJointTransform;
    public List<Animator> engineAnimators;
    public SkinnedMeshRenderer domeRenderer;
    public CameraShakeSettingsBase shakeDock;
    public PressurePlateInteractive pressurePlate;
    public Light caveFlightLight;
    public FogVolume fogBehindTendons;
    public OrbCable orbCableLeft, orbCableRight;
    public Animator tendonsBackWall;
    public Animator tendonsforTransporter;
    public Animator tendonsforTransporter_transporterRef;
    
    /// <summary>
    /// Enabled on landing and on a finished load so the transporter's docked collision is present
    /// once it rests at loadTarget.
    /// </summary>
    public Collider[] whenDockedColliders;
    
    [Space]
    public GuidReference transversiumOrb_ref;
    public CollisionEvents saveProgressTrigger;
    /// <summary>
    /// Resolved from transversiumOrb_ref in Start and compared with the player's carried orb in
    /// OnSaveProgressTrigger.
    /// </summary>
    private Orb transversiumOrb;
    
    [Header("Player Color Tweak")] 
    
    [SerializeField] private float playerColorTransitionTime = 0.2f;
    /// <summary>
    /// Target colours the player's materials blend toward while FLYING; each is lerped from the
    /// player's own base colour by `_playerColorFrac`.
    /// </summary>
    [SerializeField] private Color playerBodyColor = new Color(1f, 1f, 1f);
    [SerializeField] private Color playerEyesColor = new Color(1f, 0.9894523f, 0.9705881f);
    [SerializeField] private Color playerClampColor = new Color(0.7498704f, 0.8117647f, 0.7480969f);
    [SerializeField] private Color playerWingColor = new Color(1f, 1f, 1f);
    [SerializeField] private Color playerWingSpecColor = new Color(1f, 1f, 1f);
    
    [Header("Bots")]
    public OrbRobotKeyHole orbRobotKeyHoleLeft;
    public OrbRobotKeyHole orbRobotKeyHoleRight;
    /// <summary>
    /// Current bots on each side; BotAttachedLeft and BotAttachedRight replace them with whichever
    /// bot attaches, and most state code dereferences both without a null check.
    /// </summary>
    [SerializeField] private Gameplay.OrbBot _orbBotLeft;
    [SerializeField] private Gameplay.OrbBot _orbBotRight;
    [SerializeField] private Gameplay.OrbBot _startDockedBotLeft;
    [SerializeField] private Gameplay.OrbBot _startDockedBotRight;
    /// <summary>
    /// Rest local positions of the key holes' robot attach targets, captured on entering FLYING;
    /// the per-frame bob offsets in FLYING and FINISHED are added to these.
    /// </summary>
    private Vector3 _orbAttachPosLeft;
    private Vector3 _orbAttachPosRight;
    
    [Header("Particle FX")]
    [Tooltip("Triggered 3 seconds before the actual split")]
    [SerializeField] private ParticleSystem[] separationParticles;

    [Header("Tweak values")]
    public AnimationCurve tendonWallAlphaCurve;

    [Header("Scene specific")]
    public Transform loadTarget;
    public bool startDocked;

    public Renderer tendonsRenderer;
    public GuidReference tendonsRendererRef;
    public GameObject dockingPlatformWallCollider;
    public GuidReference endSequenceGroundCollider_ref;
    public GuidReference transporterAperture;
    public TransporterBuilding transporterBuilding;
    public UniverseEvent evtStartFlying;
    public UniverseEvent evtLaunchUp;
    public UniverseEvent evtBothBotsAttached;

    //Rumbles
    [Header("Rumble")]
    public RumbleSettings rumbleTakeoff;
    public RumbleSettings rumbleSeperation;
    public RumbleSettings rumbleLand;

    [Header("Audio")]
    public AudioSourceController audBotSlotIn;
    public AudioSourceController audArm;
    public AudioSourceController audActivatePressurePlate;
    public AudioSourceController audMainSequence;
    public AudioSourceController audOpenOrbBotShell;

    private Vector3 previousPos;
    /// <summary>
    /// Seconds spent in the current state; SetState zeroes it and Update adds Time.deltaTime, so
    /// every timed step in a state measures from its entry.
    /// </summary>
    private float _stateTimer;
    /// <summary>
    /// Dome blend weight as a 0..1 fraction, eased toward 0 in flight states and 1 otherwise, then
    /// mapped to the 0..100 blend-shape range in LateUpdate.
    /// </summary>
    private float _domeBlendShapeWeight;
    private float _flightPosFrac;
    private Color _tendonWallStartColor;
    private Transform[] engineOpeningJoints;
    private MaterialPropertyBlock _tendonsMaterialBlock;
    private Collider _endSequenceGroundCollider;
    private float _engineSpeed;
    /// <summary>
    /// Set by SetLoad_Finished so the first FixedUpdate does not reset the transporter to DORMANT.
    /// </summary>
    private bool _startAsFinished;
    private MaterialPropertyBlock _lobeBlock, _engineBlock;
    private List<List<Renderer>> _lobeRenderers;
    private List<Renderer> _engineRenderers;
    private Renderer _tendonsRenderer;
    private Color _engineStartColor, _lobeStartColor;
    private Animator transporterApertureAnimator;

    /// <summary>
    /// Last Awake'd instance, cleared in OnDestroy.
    /// </summary>
    public static Transporter instance;

    private float caveFlightLight_startIntensity;
    private float fogVolume_startAlpha;
    /// <summary>
    /// Accumulates while both orbs are in place in DORMANT; once it passes 0.4 s the transporter
    /// awakens.
    /// </summary>
    private float orbBotsClosedTimer;
    private bool orbsLidsClosed;
    private Color _playerWingSpecInitialColor;

    public bool isPlayerOnTransporter { get; private set; }
    /// <summary>
    /// Zero while the player is inside the enter trigger, otherwise the seconds since they were
    /// last inside.
    /// </summary>
    public float timeSincePlayerOnTransporter { get; private set; }

    /// <summary>
    /// Registers the singleton and sets keepAnimatorStateOnDisable on every animator it later
    /// disables, so a disabled animator keeps its last pose rather than resetting. The station
    /// mouth starts disabled with the static tongue shown until the flight swaps in the animated
    /// one.
    /// </summary>
    void Awake()
    {
        instance = this;
        animator.keepAnimatorStateOnDisable = true;
        stationMouthAnimator.keepAnimatorStateOnDisable = true;
        stationMouthAnimator.enabled = false;
        stationTongueAnim.SetActive(false);
        stationTongueStatic.SetActive(true);
        for (int i = 0, length = engineAnimators.Count; i < length; i++)
            engineAnimators[i].keepAnimatorStateOnDisable = true;
        tendonsBackWall.keepAnimatorStateOnDisable = true;
        tendonsforTransporter.keepAnimatorStateOnDisable = true;
        tendonsforTransporter_transporterRef.keepAnimatorStateOnDisable = true;
        
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    /// <summary>
    /// Hooks trigger and key-hole events, caches start values that later fades restore from, and
    /// applies the start-docked layout. The cave light intensity is stored and then zeroed so
    /// LateUpdateFlying can ramp it up from dark.
    /// </summary>
    private void Start()
    {
        playerEnterTrigger.OnTriggerEnterEvent += OnOtherTriggerEnter;
        playerEnterTrigger.OnTriggerExitEvent += OnOtherTriggerExit;
        orbRobotKeyHoleLeft.botAttachedEvent += BotAttachedLeft;
        orbRobotKeyHoleRight.botAttachedEvent += BotAttachedRight;
        orbRobotKeyHoleLeft.botStartAttachEvent += BotStartedAttachLeft;
        orbRobotKeyHoleRight.botStartAttachEvent += BotStartedAttachRight;
        caveFlightLight_startIntensity = caveFlightLight.intensity;
        fogVolume_startAlpha = fogBehindTendons.color.a;
        caveFlightLight.intensity = 0f;
        
        // The tendon renderer may be assigned directly or arrive later through its GUID reference;
        // both paths capture the start colour and create the property block that AWAKEN writes
        // into.
        _tendonsRenderer = tendonsRenderer;
        if (_tendonsRenderer)
        {
            _tendonWallStartColor = _tendonsRenderer.material.GetColor(BaseColor);
            _tendonsMaterialBlock = new MaterialPropertyBlock();
        }
        else
        {
            tendonsRendererRef.RegisterForGameObject(HandleTendonsRendererFetched);
        }

        // Starting docked opens the south entrance, closes the north one and puts the bots already
        // attached, mirroring what SetState(DOCKED) and the 9.33 s step in AWAKEN produce in
        // normal play.
        if (startDocked)
        {
            dockingPlatformWallCollider.SetActive(false);
            _orbBotLeft.gameObject.SetActive(true);
            _orbBotRight.gameObject.SetActive(true);
            _orbBotLeft.StartAttachedToTransporter(orbRobotKeyHoleLeft);
            _orbBotRight.StartAttachedToTransporter(orbRobotKeyHoleRight);
            entranceColliderOpen_North.SetActive(false);
            entranceColliderOpen_South.SetActive(true);
            entranceCollider_North.SetActive(true);
            entranceCollider_South.SetActive(false);
            if (_tendonsRenderer)
                _tendonsRenderer.enabled = false;
            pressurePlate.transform.localPosition = new Vector3(0f,0.75f,0f);
            
        }

        endSequenceGroundCollider_ref.FetchGameObject(HandleGroundColliderFetched);

        // The plate starts sealed off; WAITING_FOR_TAKEOFF unseals it only while both orbs are in
        // place.
        pressurePlate.SetIsSealedOff(true);
        pressurePlate.plateDown += OnPressurePlateDown;
        flightWallsCollider.SetActive(false);
        // A random FlyOffset per engine animator puts the engines out of phase with each other.
        foreach (Animator animator in engineAnimators)
		{
            animator.SetFloat("FlyOffset", UnityEngine.Random.Range(0f,1f));
        }

        if (transporterAperture.gameObject)
        {
            transporterApertureAnimator = transporterAperture.gameObject.GetComponent<Animator>();
            transporterApertureAnimator.keepAnimatorStateOnDisable = true;
        }

        saveProgressTrigger.OnTriggerEnterEvent += OnSaveProgressTrigger;

        if (transversiumOrb_ref.gameObject)
        {
            transversiumOrb = transversiumOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        }

        // Captures the wing spec colour before any blending, since the player object holds no
        // separate base value for it and the colour blend needs one.
        _playerWingSpecInitialColor = Globals.player.wingLeftMaterial.GetColor(SpecColor);
    }

    /// <summary>
    /// Drops the pending GUID callback so a late fetch cannot reach a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        tendonsRendererRef.DeregisterForGameObject(HandleTendonsRendererFetched);
        instance = null;
    }

    /// <summary>
    /// The ground collider is on only in FINISHED; if it is fetched after the state is already
    /// FINISHED, for example after SetLoad_Finished, it is enabled here because the FINISHED entry
    /// found no collider to enable.
    /// </summary>
    private void HandleGroundColliderFetched(GameObject obj)
    {
        _endSequenceGroundCollider = obj.GetComponentNoAlloc<Collider>();
        if (_state == TransporterState.FINISHED)
        {
            _endSequenceGroundCollider.enabled = true;
        }
    }
    
    /// <summary>
    /// Late path for the tendon renderer when no direct reference was set; it repeats the setup
    /// from Start and hides the tendons when starting docked.
    /// </summary>
    private void HandleTendonsRendererFetched(GameObject obj)
    {
        _tendonsRenderer = obj.GetComponentNoAlloc<Renderer>();
        _tendonWallStartColor = _tendonsRenderer.material.GetColor(BaseColor);
        _tendonsMaterialBlock = new MaterialPropertyBlock();
        if (startDocked)
        {
            _tendonsRenderer.enabled = false;
        }
    }
    
    public Gameplay.OrbBot GetOrbBotLeft()
    {
        return _orbBotLeft;
    }

    public Gameplay.OrbBot GetOrbBotRight()
    {
        return _orbBotRight;
    }
    
    /// <summary>
    /// Load-time entry points that run the same attach logic as the key-hole events, using the bot
    /// the key hole reports.
    /// </summary>
    public void LoadBotsAttachedRight(OrbRobotKeyHole orbBotKeyHoleRight)
    {
        BotAttachedRight(orbBotKeyHoleRight.GetOrbBot());
    }

    public void LoadBotsAttachedLeft(OrbRobotKeyHole orbBotKeyHoleLeft)
    {
        BotAttachedLeft(orbBotKeyHoleLeft.GetOrbBot());
    }

    /// <summary>
    /// Restores the end-of-sequence pose directly. Each animator layer is jumped to its final
    /// frame, sampled once with Update(0) and then disabled, so the pose holds without the animator
    /// running. Both bots are placed attached, the dome is fully weighted and the docked colliders
    /// are enabled before entering FINISHED. Because `_engineSpeed` stays 0 on this path, Update in
    /// FINISHED switches the component off after 0.2 s.
    /// </summary>
    public void SetLoad_Finished()
    {
        transform.position = loadTarget.position;
        transform.rotation = loadTarget.rotation;
        orbCableLeft.DisableCable();
        orbCableRight.DisableCable();
        animator.Play(Anims.Landed);
        animator.Play(Anims.HideUnderButton, 2, 1f);
        animator.Update(0f);
        animator.enabled = false;
        _startAsFinished = true;
        dockingPlatformWallCollider.SetActive(false);
        _orbBotLeft.gameObject.SetActive(true);
        _orbBotRight.gameObject.SetActive(true);
        _orbBotLeft.startAttachedToTransporter = true;
        _orbBotLeft.animator.SetFloat("RetractAntennas", 1f);
        // Both attach bases sit 0.5 above the key-hole origin, the rest point the FINISHED bob
        // returns them to.
        _orbAttachPosLeft = Vector3.up * 0.5f;
        _orbBotLeft.SetLoad_AttachedToKeyHole(orbRobotKeyHoleLeft);
        _orbAttachPosRight = Vector3.up * 0.5f;
        _orbBotRight.SetLoad_AttachedToKeyHole(orbRobotKeyHoleRight);
        
        _orbBotLeft.enabled = false;
        _orbBotRight.enabled = false;
        _domeBlendShapeWeight = 1f;
        domeRenderer.SetBlendShapeWeight(0, _domeBlendShapeWeight);

        if (transporterApertureAnimator)
        {
            transporterApertureAnimator.Play("Close", 0, 1f);
        }
        
        pressurePlate.transform.localPosition = Vector3.up * 0.75f;
        for (int i = 0; i < whenDockedColliders.Length; i++)
        {
            whenDockedColliders[i].gameObject.SetActive(true);
        }
        
        SetState(TransporterState.FINISHED);
    }

    /// <summary>
    /// Fires from the pressure plate; the plate stays sealed off until WAITING_FOR_TAKEOFF opens
    /// it, and entering FLYING seals it again.
    /// </summary>
    private void OnPressurePlateDown()
    {
        SetState(TransporterState.FLYING);
        Audio.Play(audMainSequence, this);
    }

    /// <summary>
    /// Records the bot for this side. When it brings an orb and the other side has no bot or no orb
    /// yet, it starts that orb's gyro rotation and opens its lid. The second bot to arrive skips
    /// this and leaves its lid state unchanged.
    /// </summary>
    private void BotAttachedLeft(Gameplay.OrbBot bot)
    {
        _orbBotLeft = bot;
        
        if (_orbBotLeft.orbContainer.GetOrb())
        {
            if (_orbBotRight == null || _orbBotRight.orbContainer.GetOrb() == null)
            {
                _orbBotLeft.orbContainer.GetOrb().EnableGyroRotation();
                _orbBotLeft.SetClosedLidState(false);
            }
        }
    }
    
    private void BotAttachedRight(Gameplay.OrbBot bot)
    {
        _orbBotRight = bot;
        
        if (_orbBotRight.orbContainer.GetOrb())
        {
            if (_orbBotLeft == null || _orbBotLeft.orbContainer.GetOrb() == null)
            {
                _orbBotRight.orbContainer.GetOrb().EnableGyroRotation();
                _orbBotRight.SetClosedLidState(false);
            }
        }
    }

    /// <summary>
    /// The left attach stores whether the right bot is absent or inactive as the bridge-left-behind
    /// switch, then saves at the transporter-awakens point. It plays the attach on animator layer 1
    /// and fires evtBothBotsAttached.
    /// </summary>
    private void BotStartedAttachLeft(Gameplay.OrbBot bot)
    {
        bool onlyOneBotAttached = _orbBotRight == null || _orbBotRight.gameObject.activeSelf == false;
        SaveSystem.Instance.GameProgressSave.savedData.SetSwitch(LoadGameStateSystem.GameStateSwitches.OrbBotBridgeLeftBehind, onlyOneBotAttached);
        
        SaveSystem.Instance.TriggerSavePoint(LoadGameStateSystem.GameStates.transporterAwakens, false);
        animator.Play(Anims.BotAttachLeft, 1, 0f);
        Audio.PlayAtTransform(audBotSlotIn, orbRobotKeyHoleLeft.transform, this);

        UniverseEvent.Trigger(evtBothBotsAttached, this, "evtBothBotsAttached");
    }

    /// <summary>
    /// The right attach's save depends on the saved game state: from orbBotAndBridges it clears the
    /// switch and advances to orbBotAndCloak; from orbBotAndCloak it saves again. In any other
    /// state it saves nothing.
    /// </summary>
    private void BotStartedAttachRight(Gameplay.OrbBot bot)
    {
        if (SaveSystem.Instance.GameProgressSave.savedData.gameState == LoadGameStateSystem.GameStates.orbBotAndBridges)
        {
            SaveSystem.Instance.GameProgressSave.savedData.SetSwitch(LoadGameStateSystem.GameStateSwitches.OrbBotBridgeLeftBehind, false);
            SaveSystem.Instance.TriggerSavePoint(LoadGameStateSystem.GameStates.orbBotAndCloak, false);
        }
        else if (SaveSystem.Instance.GameProgressSave.savedData.gameState == LoadGameStateSystem.GameStates.orbBotAndCloak)
        {
            SaveSystem.Instance.TriggerSavePoint(LoadGameStateSystem.GameStateSwitches.OrbBotBridgeLeftBehind, false);
        }
        animator.Play(Anims.BotAttachRight, 1, 0f);
        Audio.PlayAtTransform(audBotSlotIn, orbRobotKeyHoleRight.transform, this);
    }

    /// <summary>
    /// Runs the one-time entry actions for a state and then stores it; `_state` still holds the
    /// previous state while the switch body runs. States not listed here enter with only the timer
    /// reset.
    /// </summary>
    void SetState(TransporterState newState)
    {
        _stateTimer = 0f;

        switch (newState)
        {
            case TransporterState.DORMANT:
                animator.Play(Anims.Dormant);
                entranceColliderOpen_North.SetActive(false);
                entranceColliderOpen_South.SetActive(false);
                entranceCollider_North.SetActive(false);
                entranceCollider_South.SetActive(false);
                break;

            // Awakening sets the base and button layers, then samples them with Update(0) so the
            // new pose shows this frame. Both bots must already hold orbs, since their gyros are
            // started without null checks.
            case TransporterState.AWAKEN:
                animator.Play(Anims.Awaken);
                animator.Play(Anims.HideUnderButton, 2);
                animator.Update(0f);
                _orbBotLeft.orbContainer.GetOrb().EnableGyroRotation();
                _orbBotRight.orbContainer.GetOrb().EnableGyroRotation();
                tendonsBackWall.Play(Anims.anim);
                tendonsforTransporter.Play(Anims.anim);
                tendonsforTransporter_transporterRef.Play(Anims.anim);
                Audio.Play(audArm, this);
                break;

            case TransporterState.DOCKED:
                fogBehindTendons.enabled = false;
                // Skips the crossfade when DockedIdle is already playing so the idle is not
                // restarted.
                if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash != Anims.DockedIdle)
                    animator.CrossFadeInFixedTime(Anims.DockedIdle, 0.2f);
                entranceColliderOpen_North.SetActive(false);
                entranceColliderOpen_South.SetActive(true);
                entranceCollider_North.SetActive(true);
                entranceCollider_South.SetActive(false);
                Audio.Play(audActivatePressurePlate, this);
                break;

            case TransporterState.WAITING_FOR_TAKEOFF:
                fogBehindTendons.enabled = false;
                break;

            // Starts the flight: main and mouth animators switch to the flight clip and are
            // sampled at once, both entrances close, lids shut and the player is frozen with input
            // locked. The attach targets' current positions become the bases for the downward bob,
            // and the one-shot flight events are re-armed.
            case TransporterState.FLYING:
                animator.Play(Anims.FlyWithPlayer);
                animator.Update(0f);

                stationTongueStatic.SetActive(false);
                stationTongueAnim.SetActive(true);
                stationMouthAnimator.enabled = true;
                stationMouthAnimator.Play(Anims.FlyWithPlayer);
                stationMouthAnimator.Update(0f);

                entranceColliderOpen_North.SetActive(false);
                entranceColliderOpen_South.SetActive(false);
                entranceCollider_North.SetActive(true);
                entranceCollider_South.SetActive(true);
                _orbBotLeft.SetClosedLidState(true);
                _orbBotRight.SetClosedLidState(true);
                CameraShakeManager.Shake(shakeDock);
                RumbleManager.Rumble(rumbleTakeoff, gameObject, false);
                pressurePlate.SetIsSealedOff(true);

                flightWallsCollider.SetActive(true);
                if (_endSequenceGroundCollider)
                {
                    _endSequenceGroundCollider.enabled = false;
                }

                UniverseEvent.Trigger(evtStartFlying, this, "evtStartFlying");
                _platformOffset = platformJointTransform.InverseTransformPoint(Globals.player.transform.position);
                Globals.player.Freeze();
                Globals.player.FreezePhysics();
                PlayerInput.inputFrozen = true;
                Globals.player.playerAnimation.PlayTransporterIn();

                _orbAttachPosLeft = orbRobotKeyHoleLeft.robotAttachTarget.localPosition;
                _orbAttachPosRight = orbRobotKeyHoleRight.robotAttachTarget.localPosition;
                _playedSeparationParticles = false;
                _playedWakeInEngine = false;
                _playedSleepInEngine = false;
                _playedRumbleSeparation = false;
                
                break;

            case TransporterState.FLYING_AFTER_BUILDING:
                _flightPosFrac = 0f;
                break;

            // Ends the flight at loadTarget, unfreezes the player and disables the main animator
            // after sampling Landed so the landing pose holds. LateUpdate then moves to FINISHED
            // once the dome blend is back to full.
            case TransporterState.LANDED:
                orbCableLeft.DisableCable();
                orbCableRight.DisableCable();
                CameraShakeManager.Shake(shakeDock);
                RumbleManager.Rumble(rumbleLand, gameObject, false);
                _engineSpeed = 2f;
                flightWallsCollider.SetActive(false);
                Globals.player.UnFreeze();
                Globals.player.UnFreezePhysics();
                PlayerInput.inputFrozen = false;
                Globals.player.playerAnimation.PlayTransporterOut();
                animator.Play(Anims.Landed);
                animator.Update(0f);
                animator.enabled = false;
                stationMouthAnimator.enabled = false;
                stationTongueAnim.SetActive(false);
                stationTongueStatic.SetActive(true);
                transform.position = loadTarget.position;
                transform.rotation = loadTarget.rotation;
                for (int i = 0; i < whenDockedColliders.Length; i++)
                {
                    whenDockedColliders[i].gameObject.SetActive(true);
                }
                break;

            // Opens everything up: all entrance and wall colliders are turned off and the bot
            // shells opened, with the ground collider enabled if it has been fetched.
            case TransporterState.FINISHED:
                entranceColliderOpen_North.SetActive(false);
                entranceColliderOpen_South.SetActive(false);
                entranceCollider_North.SetActive(false);
                entranceCollider_South.SetActive(false);
                wallsCollider.SetActive(false);
                _orbBotLeft.SetClosedLidState(false);
                _orbBotRight.SetClosedLidState(false);

                Audio.Play(audOpenOrbBotShell, this);
                
                if (_endSequenceGroundCollider)
                {
                    _endSequenceGroundCollider.enabled = true;
                }
                break;
        }

        _state = newState;
    }

    public TransporterState GetState()
    {
        return _state;
    }

    /// <summary>
    /// Per-frame work for the current state, followed by the player colour blend that runs in every
    /// state.
    /// </summary>
    void Update()
    {
        _stateTimer += Time.deltaTime;

        if (isPlayerOnTransporter)
        {
            timeSincePlayerOnTransporter = 0f;
        }
        else
        {
            timeSincePlayerOnTransporter += Time.deltaTime;
        }

        switch (_state)
        {
            case TransporterState.DORMANT:
                break;

            // Awakening fades the tendon wall alpha by curve over state time and at 9.33 s removes
            // the platform wall and opens the south entrance. When layer 0 leaves the Awaken clip,
            // the state moves to DOCKED.
            case TransporterState.AWAKEN:

                _tendonsMaterialBlock.SetColor(BaseColor, new Color(_tendonWallStartColor.r, _tendonWallStartColor.g, _tendonWallStartColor.b, tendonWallAlphaCurve.Evaluate(_stateTimer)));
                _tendonsRenderer.SetPropertyBlock(_tendonsMaterialBlock);

                if (dockingPlatformWallCollider.activeSelf && _stateTimer >= 9.33f)
                {
                    dockingPlatformWallCollider.SetActive(false);
                    entranceColliderOpen_North.SetActive(false);
                    entranceColliderOpen_South.SetActive(true);
                    entranceCollider_North.SetActive(true);
                    entranceCollider_South.SetActive(false);
                }

                AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                if (stateInfo.shortNameHash != Anims.Awaken)
                {
                    SetState(TransporterState.DOCKED);
                }

                // plateForwardFrac is the plate's up vector dotted with world up, clamped to 0..1:
                // upright gives 1 and y = 1.4 - 0.65 = 0.75, tilted 90° gives 0 and y = 1.4, so
                // the plate sinks as it turns upright.
                float plateForwardFrac = Mathf.InverseLerp(0f, 1f, Vector3.Dot(pressurePlate.transform.up, Vector3.up));
                // Fog alpha eases from its start value to zero over the first 10 s of awakening.
                fogBehindTendons.color.a = Mathf.Lerp(fogVolume_startAlpha, 0f, Mathf.SmoothStep(0f, 1f, _stateTimer / 10.0f));
                pressurePlate.transform.localPosition = new Vector3(0f, DockPlateStartY - DockPlateSinkDist * plateForwardFrac, 0f);
                break;

            case TransporterState.DOCKED:
                fogBehindTendons.enabled = false;
                break;

            case TransporterState.WAITING_FOR_TAKEOFF:
                fogBehindTendons.enabled = false;
                // The plate can only be pressed while both orbs are fully in place.
                pressurePlate.SetIsSealedOff(!OrbsArePlaced());
                break;

            case TransporterState.FLYING:
                // Each timed flight event fires once when `_stateTimer` first reaches its
                // threshold, guarded by a flag that SetState(FLYING) re-arms.
                if (!_playedSeparationParticles && _stateTimer >= AnimEvent.SeparationParticles)
                {
                    foreach (var particle in separationParticles)
                    {
                        particle.Play(true);
                    }
                    _playedSeparationParticles = true;
                }

                if (!_playedWakeInEngine && _stateTimer >= KeyAnimEvent.WakeInEngine)
                {
                    foreach (var animator in engineAnimators)
                    {
                        // A random negative start offset of up to 0.3 of the clip staggers the
                        // engines.
                        animator.Play(KeyAnims.WakeInEngine, 0, Random.Range(-0.3f, 0f));
                    }
                    _playedWakeInEngine = true;
                }

                if (!_playedRumbleSeparation && _stateTimer >= KeyAnimEvent.SeparationRumble)
                {
                    RumbleManager.Rumble(rumbleSeperation, gameObject, false);
                    _playedRumbleSeparation = true;
                }

                if (!_playedSleepInEngine && _stateTimer >= KeyAnimEvent.SleepInEngine)
                {
                    foreach (var animator in engineAnimators)
                    {
                        animator.CrossFadeInFixedTime(KeyAnims.SleepInEngine, 0.7f, 0, Random.Range(-0.7f, 0f));
                    }
                    _playedSleepInEngine = true;
                }
                
                // Key emission fades black to white over the 2 s after WakeInEngine (about 4.17 s
                // to 6.17 s), for example half-white at 5.17 s. Once white, the second branch
                // fades back to black over the 2 s after SleepInEngine; before 55 s its
                // InverseLerp clamps to 0, so keys stay white until then.
                float wakeInEngineTime = KeyAnimEvent.WakeInEngine;
                float sleepInEngineTime = KeyAnimEvent.SleepInEngine;
                if (!_didEnableEngineColor)
                {
                    if (_stateTimer >= wakeInEngineTime + 2f)
                    {
                        foreach (var key in _keys)
                        {
                            key.wingMaterial.SetColor(EmissionColor, Color.white);
                        }
                        _didEnableEngineColor = true;
                    }
                    else if (_stateTimer >= wakeInEngineTime)
                    {
                        float lerpFrac = Mathf.InverseLerp(wakeInEngineTime, wakeInEngineTime + 2f, _stateTimer);
                        Color engineColor = Color.Lerp(Color.black, Color.white,  lerpFrac);
                        foreach (var key in _keys)
                        {
                            key.wingMaterial.SetColor(EmissionColor, engineColor);
                        }
                    }
                }
                else if (!_didDisableEngineColor)
                {
                    if (_stateTimer >= sleepInEngineTime + 2f)
                    {
                        foreach (var key in _keys)
                        {
                            key.wingMaterial.SetColor(EmissionColor, Color.black);
                        }
                        _didDisableEngineColor = true;
                    }
                    else if (_stateTimer >= wakeInEngineTime)
                    {
                        float lerpFrac = Mathf.InverseLerp(sleepInEngineTime, sleepInEngineTime + 2f, _stateTimer);
                        Color engineColor = Color.Lerp(Color.white, Color.black,  lerpFrac);
                        foreach (var key in _keys)
                        {
                            key.wingMaterial.SetColor(EmissionColor, engineColor);
                        }
                    }
                }
                
                // The attach targets drop 0.4 below their bases over the first 0.2 s of flight,
                // for example 0.2 down at 0.1 s, pulling the attached bots down.
                Vector3 downOffset = Vector3.down * (Mathf.InverseLerp(0f, 0.2f, _stateTimer) * 0.4f);
                orbRobotKeyHoleLeft.robotAttachTarget.localPosition = _orbAttachPosLeft + downOffset;
                orbRobotKeyHoleRight.robotAttachTarget.localPosition = _orbAttachPosRight + downOffset;
                break;

            case TransporterState.ATBUILDING:
                break;

            case TransporterState.FLYING_AFTER_BUILDING:
                break;

            case TransporterState.LANDED:
                break;

            // On a finished load `_engineSpeed` is 0, so after 0.2 s the first half of the engine
            // animators (indices below Count / 2), the main animator and this component are
            // disabled, which stops all further updates.
            case TransporterState.FINISHED:
                if (_engineSpeed <= 0f && _stateTimer > 0.2f)
                {
                    for (int i = 0; i < engineAnimators.Count / 2; i++)
                        engineAnimators[i].enabled = false;
                    animator.enabled = false;
                    enabled = false;
                }
                foreach (var key in _keys)
                {
                    key.wingMaterial.SetColor(EmissionColor, Color.black);
                }
                
                // Mirrors the flight drop: the offset starts 0.4 down at state entry and returns
                // to zero by 0.2 s, lifting the bots back to their bases.
                Vector3 upOffset = Vector3.down * (Mathf.InverseLerp(0.2f, 0f, _stateTimer) * 0.4f);
                orbRobotKeyHoleLeft.robotAttachTarget.localPosition = _orbAttachPosLeft + upOffset;
                orbRobotKeyHoleRight.robotAttachTarget.localPosition = _orbAttachPosRight + upOffset;
                break;
        }
        
        {
            // Color shifting
            
            bool didEnterOrExitFlying = false;
            // `_playerColorFrac` moves toward 1 while flying and toward 0 otherwise at
            // 1/playerColorTransitionTime per second, so 0.2 s covers the full blend. Materials
            // are only written while the fraction is changing.
            if (_state == TransporterState.FLYING)
            {
                if (_playerColorFrac < 1.0f)
                {
                    _playerColorFrac = Mathf.MoveTowards(_playerColorFrac, 1.0f, Time.deltaTime / playerColorTransitionTime);
                    didEnterOrExitFlying = true;
                }
            }
            else
            {
                if (_playerColorFrac > 0f)
                {
                    _playerColorFrac = Mathf.MoveTowards(_playerColorFrac, 0f, Time.deltaTime / playerColorTransitionTime);
                    didEnterOrExitFlying = true;
                }
            }

            if (didEnterOrExitFlying)
            {
                Color playerClampColor_LF = Color.LerpUnclamped(Globals.player.clampColor, this.playerClampColor, _playerColorFrac);
                Color playerWingColor_LF = Color.LerpUnclamped(Globals.player.wingColor, this.playerWingColor, _playerColorFrac);
                Color playerWingSpecColor_LF = Color.LerpUnclamped(_playerWingSpecInitialColor, this.playerWingSpecColor, _playerColorFrac);
                
                Globals.player.bodyMaterial.SetColor(Player.bodyColorProp, Color.LerpUnclamped(Globals.player.bodyColor, this.playerBodyColor, _playerColorFrac));
                Globals.player.eyesMaterial.SetColor(Player.eyesColorProp, Color.LerpUnclamped(Globals.player.eyesColor, this.playerEyesColor, _playerColorFrac));
                Globals.player.clampLeftMaterial.SetColor(Player.clampColorProp, playerClampColor_LF);
                Globals.player.clampRightMaterial.SetColor(Player.clampColorProp, playerClampColor_LF);
                Globals.player.wingLeftMaterial.SetColor(Player.wingColorProp, playerWingColor_LF);
                Globals.player.wingRightMaterial.SetColor(Player.wingColorProp, playerWingColor_LF);
                Globals.player.wingLeftMaterial.SetColor(SpecColor, playerWingSpecColor_LF);
                Globals.player.wingRightMaterial.SetColor(SpecColor, playerWingSpecColor_LF);
                
            }
        }
    }

    /// <summary>
    /// Lets the first FixedUpdate choose the starting state after Start and any load call have run.
    /// </summary>
    bool _firstUpdate = true;

    /// <summary>
    /// Resolves the starting state on the first tick, then runs the physics-step transitions: the
    /// orb check in DORMANT and the immediate step from DOCKED to WAITING_FOR_TAKEOFF.
    /// </summary>
    void FixedUpdate()
    {
        if (_firstUpdate)
        {
            _firstUpdate = false;

            // Starting docked goes straight to DOCKED. A normal start hides the pre-attached bots
            // and goes DORMANT. A finished load keeps FINISHED.
            if (startDocked)
            {
                SetState(TransporterState.DOCKED);
            }
            else if (!_startAsFinished)
            {
                _startDockedBotLeft.gameObject.SetActive(false);
                _startDockedBotRight.gameObject.SetActive(false);
                SetState(TransporterState.DORMANT);
            }
        }

        switch (_state)
        {
            case TransporterState.DORMANT:
                // Once both orbs are in place, the lids close a single time and the timer runs;
                // inside FixedUpdate Time.deltaTime is the fixed step, so awakening follows 0.4 s
                // of physics steps.
                if (_orbBotLeft != null && _orbBotRight != null && OrbsArePlaced())
                {
                    if (!orbsLidsClosed)
                    {
                        _orbBotLeft.SetClosedLidState(true);
                        _orbBotRight.SetClosedLidState(true);
                        orbsLidsClosed = true;
                    }
                    orbBotsClosedTimer += Time.deltaTime;

                    if (orbBotsClosedTimer > 0.4f)
                    {
                        SetState(TransporterState.AWAKEN);
                    }
                }
                break;

            case TransporterState.DOCKED:
                SetState(TransporterState.WAITING_FOR_TAKEOFF);
                break;

            case TransporterState.AWAKEN:
                break;

            case TransporterState.WAITING_FOR_TAKEOFF:
                break;

            case TransporterState.FLYING:
                break;

            case TransporterState.ATBUILDING:
                break;

            case TransporterState.FLYING_AFTER_BUILDING:
                break;
        }
    }

    /// <summary>
    /// Eases the dome open in flight states and closed otherwise at 2 units per second (0.5 s for a
    /// full change), smoothed through SmoothStep to the 0..100 blend-shape range. LANDED completes
    /// only when the weight reaches 100, which happens exactly when `_domeBlendShapeWeight` hits 1
    /// because SmoothStep(0, 100, 1) is 100.
    /// </summary>
    void LateUpdate()
    {
        float domeTargetWeight = _state == TransporterState.FLYING || _state == TransporterState.ATBUILDING || _state == TransporterState.FLYING_AFTER_BUILDING ? 0f : 1f;
        _domeBlendShapeWeight = Mathf.MoveTowards(_domeBlendShapeWeight, domeTargetWeight, Time.deltaTime * 2f);

        float weight = Mathf.SmoothStep(0f, 100f, _domeBlendShapeWeight);
        domeRenderer.SetBlendShapeWeight(0, weight);

        switch (_state)
        {
            case TransporterState.FLYING:
                LateUpdateFlying();
                break;

            case TransporterState.ATBUILDING:
                break;

            case TransporterState.FLYING_AFTER_BUILDING:
                break;
        }

        if (_state == TransporterState.LANDED && weight >= 100f)
        {
            SetState(TransporterState.FINISHED);
        }
    }

    /// <summary>
    /// Tracks the player inside the enter trigger; once FINISHED both handlers ignore the player,
    /// so isPlayerOnTransporter keeps its last value.
    /// </summary>
    void OnOtherTriggerEnter(Collider coll)
    {
        if (_state != TransporterState.FINISHED && coll == Globals.player.collider)
        {
            isPlayerOnTransporter = true;
        }
    }

    void OnOtherTriggerExit(Collider coll)
    {
        if (_state != TransporterState.FINISHED && coll == Globals.player.collider)
        {
            isPlayerOnTransporter = false;
        }
    }

    /// <summary>
    /// Saves progress only when the player enters carrying the transversium orb while the game
    /// state is orbBotAndBridges; the bridge switch records whether the right bot is absent or
    /// inactive.
    /// </summary>
    void OnSaveProgressTrigger(Collider coll)
    {
        if (coll == Globals.player.collider && Globals.player.GetCarriedOrb() == transversiumOrb)
        {
            if (SaveSystem.Instance.GameProgressSave.savedData.gameState == LoadGameStateSystem.GameStates.orbBotAndBridges)
            {
                bool onlyOneBotAttached = _orbBotRight == null || _orbBotRight.gameObject.activeSelf == false;
                SaveSystem.Instance.GameProgressSave.savedData.SetSwitch(LoadGameStateSystem.GameStateSwitches.OrbBotBridgeLeftBehind, onlyOneBotAttached);
            
                SaveSystem.Instance.TriggerSavePoint(LoadGameStateSystem.GameStates.orbBotAndCloak, false);
            }
        }
    }

    /// <summary>
    /// Both bots must be set, because their containers are read without a null check.
    /// </summary>
    bool OrbsArePlaced()
    {
        return _orbBotLeft.orbContainer.OrbFullyInPlace() && _orbBotRight.orbContainer.OrbFullyInPlace();
    }

    /// <summary>
    /// Animation time of the previous flight frame; each one-shot flight cue fires on the frame
    /// when the time crosses its threshold, that is, previous below and current at or above it.
    /// </summary>
    float _prevFlyAnimTime;
    Vector3 _platformOffset;
    private float _playerColorFrac;

    /// <summary>
    /// Drives the flight from the FlyWithPlayer clip's playback time in seconds, so every cue
    /// scales with the clip length. It does nothing while layer 0 plays any other state, such as
    /// during a transition.
    /// </summary>
    void LateUpdateFlying()
    {
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        if (stateInfo.shortNameHash == Anims.FlyWithPlayer)
        {
            float animTime = stateInfo.normalizedTime * stateInfo.length;

            const float caveFlightLWipeTimeNorm = 0.22950819f;
            float caveFlightLWipeTime = caveFlightLWipeTimeNorm * stateInfo.length;
            
            // The cave light ramps from 0 to its start intensity over the first 8 s, but only
            // until the wipe point. After that it fades linearly from full at the wipe point to
            // zero at the clip's end.
            if (animTime < caveFlightLWipeTime)
            {
                caveFlightLight.intensity = Mathf.InverseLerp(0.0f, 8f, animTime) * caveFlightLight_startIntensity;
            }
            else
            {
                caveFlightLight.intensity = caveFlightLight_startIntensity * Mathf.InverseLerp(stateInfo.length, 
                    caveFlightLWipeTime, animTime);
            }

            const float preDockAnimNorm = 0.9808743f;
            float preDockTime = preDockAnimNorm * stateInfo.length;

            // Over the final stretch of the clip, FlyingPreDock rises from 0 at the pre-dock point
            // to 1 at the end; the aperture closes once when that point is crossed.
            if (animTime >= preDockTime)
            {
                animator.SetFloat(Anims.FlyingPreDock, Mathf.InverseLerp(preDockTime, stateInfo.length,animTime));
            }

            if (_prevFlyAnimTime < preDockTime && animTime >= preDockTime)
            {
                if (transporterApertureAnimator)
                {
                    transporterApertureAnimator.Play("Close");
                }
            }

            const float buildingNeuronsTimeNorm = 0.3852459f;
            float buildingNeuronsTime = buildingNeuronsTimeNorm * stateInfo.length;
            if (_prevFlyAnimTime < buildingNeuronsTime && animTime >= buildingNeuronsTime)
            {
                transporterBuilding.TurnOnNeurons();
            }
            
            const float chainGateTimeNorm = 0.4043716f;
            float chainGateTime = chainGateTimeNorm * stateInfo.length;
            if (_prevFlyAnimTime < chainGateTime && animTime >= chainGateTime)
            {
                UniverseEvent.Trigger(evtLaunchUp, this, "evtLaunchUp");
            }
            
            // During the first 2 s the animated root is pulled toward its local origin. The lerp
            // starts from the current pose each frame, so it converges faster than the linear
            // fraction suggests.
            Transform objToLerp = animator.transform;

            if (animTime < 2f)
            {
                float frac = animTime / 2f;
                objToLerp.localPosition = Vector3.Lerp(objToLerp.localPosition, Vector3.zero, frac);
                objToLerp.localRotation = Quaternion.Slerp(objToLerp.localRotation, Quaternion.identity, frac);
            }
            
            // The player is pulled onto the plate with a squared ease over 3 s of state time, for
            // example 0.25 at 1.5 s, and is then held exactly on the plate, rotated 90° about X,
            // with velocity zeroed each frame.
            float lerpFrac = Mathf.InverseLerp(0f, 3f, _stateTimer);
            lerpFrac *= lerpFrac;
            if (lerpFrac >= 1f)
            {
                Globals.player.transform.position = pressurePlate.transform.position;
                Globals.player.transform.rotation = pressurePlate.transform.rotation * Quaternion.Euler(90f, 0f, 0f);
            }
            else
            {
                Globals.player.transform.position = Vector3.Lerp(Globals.player.transform.position, pressurePlate.transform.position, lerpFrac);
                Globals.player.transform.rotation = Quaternion.Slerp(Globals.player.transform.rotation, pressurePlate.transform.rotation * Quaternion.Euler(90f, 0f, 0f), lerpFrac);
            }

            Globals.player.SetVelocity(Vector3.zero);
            _prevFlyAnimTime = animTime;

            // Reaching the clip end ends the flight.
            if (stateInfo.normalizedTime >= 1f)
            {
                SetState(TransporterState.LANDED);
            }
        }
    }

    /// <summary>
    /// One-shot flags for the emission fades and flight cues; the four played flags are reset on
    /// entering FLYING.
    /// </summary>
    private bool _didEnableEngineColor;
    private bool _didDisableEngineColor;
    private bool _playedSeparationParticles;
    private bool _playedWakeInEngine;
    private bool _playedSleepInEngine;
    private bool _playedRumbleSeparation;
    private List<TransporterKey> _keys = new List<TransporterKey>();

    /// <summary>
    /// Keys register here and are set to black emission at once, so they stay dark until the flight
    /// fades them up.
    /// </summary>
    public void AddKey(TransporterKey transporterKey)
    {
        _keys.Add(transporterKey);
        transporterKey.wingMaterial.SetColor(EmissionColor, Color.black);
    }
}
