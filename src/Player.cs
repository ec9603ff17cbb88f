using System;
using System.Collections.Generic;
using Welbelor;
using Welbelor.Platform;
using Unity.Mathematics;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Top level Player class.
/// Contains state information about the player.
/// </summary>
public class Player : MonoBehaviour {

    /// <summary>
    /// The collider used to detect if stomp is available
    /// </summary>
    public Collider collider;
    
    /// <summary>
    /// The collider used to detect if orb pickup is available
    /// </summary>
    public Collider orb_collider;
    
    /// <summary>
    /// The inner child that does the rotating.
    /// </summary>
    public Transform gfx;
    
    /// <summary>
    /// The animation script that is used by the animator.
    /// </summary>
    public PlayerAnimation playerAnimation;
    
    /// <summary>
    /// What objects should the player collide with.
    /// </summary>
    public LayerMask groundLayerMask;
    
    /// <summary>
    /// The transform, attached to the player, where the orb is held.
    /// </summary>
    public Transform orbCarryTransform;
    
    [Header("---- Input ----")]
    public bool useRefactoredInput;
    
    
    [Space]
    public float debug_inputMagnitude;
    public float debug_target_runningVsWalkFrac;
    public float debug_runningVsWalkFrac;
    public float debug_stickSpeedScale;
    
    
    [Header("---- Rendering ----")]
    /// <summary>
    /// The body mesh renderer for the player.
    /// </summary>
    public SkinnedMeshRenderer bodyRenderer;
    
    /// <summary>
    /// The eye mesh renderer for the player.
    /// </summary>
    public SkinnedMeshRenderer eyesRenderer;
    
    /// <summary>
    /// The left clamp mesh renderer for the player.
    /// </summary>
    public SkinnedMeshRenderer clampLeftRenderer;
    
    /// <summary>
    /// The right clamp for the player.
    /// </summary>
    public SkinnedMeshRenderer clampRightRenderer;
    
    /// <summary>
    /// The left wing mesh renderer for the player.
    /// </summary>
    public SkinnedMeshRenderer wingLeftRenderer;
    
    /// <summary>
    /// The right wing mesh renderer for the player.
    /// </summary>
    public SkinnedMeshRenderer wingRightRenderer;
    
    /// <summary>
    /// Called when the orb begins to be dropped.
    /// </summary>
    [Header("---- Audio ----")]
    public UniverseEvent audioOrbDropStart;

    /// <summary>
    /// Called when the orb makes impact with the ground after being dropped.
    /// </summary>
    public UniverseEvent audioOrbDrop;
    
    /// <summary>
    /// Called when the orb snaps into the carry point.
    /// The orb is not actually carried until this point.
    /// </summary>
    public UniverseEvent audioOrbInPlace;
    
    /// <summary>
    /// Called when orb pickup begins.
    /// </summary>
    public UniverseEvent audioClampsGrab;
    
    /// <summary>
    /// Called if the player is actively carrying an orb and the clamps open.
    /// </summary>
    public UniverseEvent audioClampsGrab_small;
    
    /// <summary>
    /// Called when the clamps close without an orb in their hands.
    /// </summary>
    public UniverseEvent audioClampsRetract;

    /// <summary>
    /// Called when the pickup operation successfully begins.
    /// </summary>
    public UniverseEvent audioOrbGrab;
    
    /// <summary>
    /// Called when a large stomp is created.
    /// </summary>
    public UniverseEvent audioStomp;
    
    /// <summary>
    /// Called each time a footstep occurs.
    /// </summary>
    public UniverseEvent audioFootstep;
    
    /// <summary>
    /// Called when the player begin hovering.
    /// </summary>
    public UniverseEvent audioHoverStart;
    
    /// <summary>
    /// Called when the player stops hovering.
    /// </summary>
    public UniverseEvent audioHoverStop;
    
    /// <summary>
    /// Called when a small stomp is created.
    /// </summary>
    public UniverseEvent audioStompSwoosh;
    private bool audioHover;
    
    /// <summary>
    /// A player specific audio listener.
    /// </summary>
    public AudioUniverseMicrophone audioMicrophone;

    [Header("---- Rumble ----")]
    /// <summary>
    /// The rumble ui is used for something similar to stomping.
    /// </summary>
    public RumbleSettings rumbleInteract;
    
    /// <summary>
    /// Called when a cloak is lifted in a speedy fashion.
    /// </summary>
    public RumbleSettings rumbleCloakLiftPlayerFast;
    
    /// <summary>
    /// Called when a cloak is lifted in a slow manner.
    /// </summary>
    public RumbleSettings rumbleCloakLiftPlayerSlow;
    
    /// <summary>
    /// Called when a two story cloak is lifted.
    /// </summary>
    public RumbleSettings rumbleCloakLiftPlayerTall;
    
    /// <summary>
    /// Called when stomp hits.
    /// </summary>
    public RumbleSettings rumbleJumpLand;
    
    /// <summary>
    /// Called when small stomp hits.
    /// </summary>
    public RumbleSettings rumbleSmallJumpLand;
    private bool rumbleQueue;

    
    /// <summary>
    /// The material that contains the players body.
    /// </summary>
    public Material bodyMaterial { get; private set; }
    
    /// <summary>
    /// The material that contains the players eyes.
    /// </summary>
    public Material eyesMaterial { get; private set; }
    
    /// <summary>
    /// The material that contains the players left clamp.
    /// </summary>
    public Material clampLeftMaterial { get; private set; }
    
    /// <summary>
    /// The material that contains the players right clamp.
    /// </summary>
    public Material clampRightMaterial { get; private set; }
    
    /// <summary>
    /// The material that contains the players left wing.
    /// </summary>
    public Material wingLeftMaterial { get; private set; }
    
    /// <summary>
    /// The material that contains the players right wing.
    /// </summary>
    public Material wingRightMaterial { get; private set; }
    
    /// <summary>
    /// The base color of the players body.
    /// </summary>
    public Color bodyColor { get; private set; }
    
    /// <summary>
    /// The base color of the players eyes.
    /// </summary>
    public Color eyesColor { get; private set; }
    
    /// <summary>
    /// The base color of the players clamps.
    /// </summary>
    public Color clampColor { get; private set; }
    
    /// <summary>
    /// The base color of the players wings.
    /// </summary>
    public Color wingColor { get; private set; }
    
    /// <summary>
    /// Id of the body color property in the material.
    /// </summary>
    public static readonly int bodyColorProp = Shader.PropertyToID("_BaseColor");
    
    /// <summary>
    /// Id of the eyes color property in the material.
    /// </summary>
    public static readonly int eyesColorProp = Shader.PropertyToID("_BaseColor");
    
    /// <summary>
    /// Id of the clamps color property in the material.
    /// </summary>
    public static readonly int clampColorProp = Shader.PropertyToID("_FresnelRim");
    
    /// <summary>
    /// Id of the wings color property in the material.
    /// </summary>
    public static readonly int wingColorProp = Shader.PropertyToID("_BaseColor");

    /// <summary>
    /// The max speed the player can move at via input
    /// </summary>
    public float moveSpeed = 8f;
    
    /// <summary>
    /// How much input is modified by avoidance.
    /// </summary>
    public float avoidObjectInputFactor = 0.8f;
    
    /// <summary>
    /// Below this input, the player will begin to walk.
    /// </summary>
    public float playerWalkRunLow = 0.2f;
    
    /// <summary>
    /// Above this input, the player will be at 100% running speed.
    /// </summary>
    public float playerWalkRunHigh = 0.98f;

    /// <summary>
    /// How much a slow stick reduces movement speed overall.
    /// </summary>
    public float playerStickSpeedLow = 0.4f;
    
    /// <summary>
    /// If enabled, the player will have the full speed while lined up with world forward.
    /// </summary>
    public bool extraSpeedInZOnLowAngles = true;

    private Rigidbody myRigidBody;
    
    // Raycast hits, full player-world hits.
    private RaycastHit[] hits;
    
    // We pre-collect the lower world raycast to avoid having to do multiple of them for ground checks.
    private Ray groundRay = new Ray(Vector3.zero, Vector3.down);
    
    // Raycast layer mask for interacting with movers.
    private int moverLayer;
    
    // Raycast layer mask for interacting with orbs.
    private int orbLayer;
    
    // All orbs found in a given scene/architecture, within the radius of the player.
    private List<Orb> availableOrbs;
    
    // All orb holograms found in a given scene/architecture, within the radius of the player.
    private OrbEgg[] availableOrbHolograms;
    
    // All renderers on the player, cached for fade fx.
    private Renderer[] allRenderersOnPlayer;
    
    // All materials on the player, cached for fade fx.
    private Material[] allMaterialsOnPlayer;
    
    // Determines if the player can turn by itself.
    private bool allowTurn = true;

    // How long since the orb was placed down.
    private float timeSinceOrbDropped = 1000f;
    
    // An array of the potential stompables available to the player.
    private iStompable[] iStompables;

    // How close the raycast is in relation to the players horizontal area.
    public float test_radius = 0.05f;
    
    // Used to mask off the objects the avoidance logic should care about.
    private int avoidLayerMask;

    // The orb the player is current carrying.
    private Orb orbCarried;

    // How long the player should be stunned for.
    private float stunTimer = 0f;
    
    // Determines if the player is allowed to rotate.
    private float turnSlowRotTimer = -1000;
    
    // Determines if the orb has been fully picked up and is ready to go.
    private bool orbFullyCarried = false;
    
    // Key data.
    private Key keyFollowingPlayer;
    
    // Animation forcing fields.
    private float forceAnimTimer = -1f;
    private bool useSlowAnimTurn = false;
    
    // How long since the player began picking up the orb.
    private float timeSincePickUp = 1000f;

    // The last orb that was dropped.
    private Orb lastOrbRemoved;
    
    // If the player can unfreeze when near a fragment that requires a stomp.
    private bool canStompUnfreeze = true;
    
    // How long since the warp was active.
    private float timeSinceWarpIsActive = 1000f;
    
    // How long till a given stompable runs something like playing a sequence.
    private float current_stompEventTimer = 0.5f;
    private float current_stompTotalTimer = 1.5f;

    // The stick directory used to overwrite normal stick behavior.
    private Vector2 forcedStickDir = Vector2.zero;
    
    // Is the player standing on a group of terrain?
    private bool isOnGround = false;
    
    // Was the player on the ground the previous physics frame?
    private bool prevIsOnGround = false;
    
    // Normal of the ground the player is standing on.
    private Vector3 currentGroundNormal;
    
    // Was a ground position found below the player, and where is it?
    private bool groundPosFound;
    private Vector3 groundPos;
    
    // The moving surface the player is standing on.
    private MovingGround currentMovingGround;
    
    // A moving surface the player is forced to move with.
    private MovingGround forcedCustomMovingGround;
    
    // The collider of the ground the player is standing on.
    private Collider currentGroundCollider;
    
    // Shows if the player is currently in a warp zone where warping should be allowed.
    private WarpPedestal atThisPedestal = null;
    
    // What warpPoint is the player in?
    private WarpPoint atThisWarpPoint = null;
    
    // Is the player in a bridge?
    private UniverseBridge atThisBridge = null;
    
    // Was the use button pressed this frame?
    private bool useButtonPressed;
    
    // How many stompables are on the stack.
    private int iStompableCounter;
    
    // How long since use button is pressed without orb (and player fail to pickup [for example: a placed orb is still too far away])
    private float timeSinceUsePressedWithoutOrb = 100f;

    // How much should it affect run vs walk.
    private float runningVsWalkScale = 1f;
    
    // How much should it affect walk in general.
    private float customSpeedScale = 1f;
    
    // Timed change of the custom speed scale.
    private float customSpeedScaleTarget;
    private float customSpeedScaleTimer;
    private float customSpeedScaleDuration;
    
    // How much should it affect the tilt, noramled is fixed by default.
    private float stickScale = 1f;

    /// <summary>
    /// Angle of the ground in which the player is sitting on.
    /// </summary>
    private float targetEulerZ = 0;
    
    /// <summary>
    /// The current direction of movement defined by the control stick.
    /// </summary>
    private Vector2 prevInputVec = Vector2.zero;
    
    /// <summary>
    /// Determines if the physics operations of the player are frozen.
    /// </summary>
    private bool isPhysicsFrozen = false;
    
    /// <summary>
    /// Determines if the base operations of the player are frozen.
    /// </summary>
    private bool isFrozen = false;
    
    private float runningVsWalkFrac;
    private float current_stickSpeedScale;
    private bool hasChargedDontShowClamps = false;
    private float turnEnabledTimer;
    
    // How much time since the avoid collider was active.
    private float timeSinceObjectIsNear;
    private float timeSinceStopped = 0f;

    // True if the player is inside the stomp collider.
    private bool stompActive = false;
    
    // How long it is until the animation event should spawn.
    private float stompTimer;
    private bool stompEventActive = false;
    private Vector3 stompTargetVelocity = Vector3.zero;
    private bool forcedStickActive = false;
    
    /// <summary>
    /// The curve that determines the strength of the upwards bump when the player lifts themselves up.
    /// </summary>
    [Space]
    public AnimationCurve liftPlayerUpScaleCurve;
    
    /// <summary>
    /// The downward curve that tells the player how much force to pull themselves back to the ground.
    /// </summary>
    public AnimationCurve liftPlayerDownScaleCurve;

    /// <summary>
    /// How strongly the player is grabbed by the boss.
    /// </summary>
    public AnimationCurve grabbedByBossCurve;

    // Does the player currently have an obstacle near them?
    private bool avoidObjectIsNear = false;
    
    // How far is the closest object to the player?
    private float avoidObjectDistance;
    
    // The input vector after all inputs processed but before the avoidance vector is applied.
    private Vector2 playerInputVecThisFrame;
    
    // The world position of the nearest offsetting object.
    private Vector3 avoidObjectPosition;
    
    // Does the target have a movement offsetter?
    private bool avoidObjectIsOrb;
    
    // The curve that determines how much to offset the player by.
    public AnimationCurve avoidScaleDistCurve;

    // Do not show the clamps after the player drops an orb.
    // This normally happens when the orb stops in the world.
    private bool orbDroppedDontShowClamps = false;
    
    // Counts the stompables on the stack each physics frame.
    public bool debugIStompables;
    
    // The position of the player in the previous physics frame.
    private Vector3 playerPrevPos;
    
    // Custom gravity applied while in the air.
    private float customGravityStrength;
    private bool customGravitySet;
    
    // Is the player currently jumping?
    private bool playerIsJumping;
    
    /// <summary>
    /// Binds the player to the globals and caches its renderers, materials and colors.
    /// </summary>
    private void Awake() {
        
        // Fixed size stack of stompables the player is inside.
        iStompables = new iStompable[5];
        
        // Bind the player to the singleton in the globals script.
        Globals.player = this;
        
        availableOrbs = new List<Orb>();
        availableOrbHolograms = new OrbEgg[10];
        
        // Get current materials in the renderers, from here on, materials stored in bodyMaterial etc will be
        // a new material for the player to own. The effects of fading may alter transparency otherwise, while
        // also effecting the material file.
        allRenderersOnPlayer = Globals.player.GetComponentsInChildren<Renderer>();
        allMaterialsOnPlayer = new Material[allRenderersOnPlayer.Length];
        for (int i = 0; i < allRenderersOnPlayer.Length; i++) {
            allMaterialsOnPlayer[i] = allRenderersOnPlayer[i].material;
        }
        
        // Store material information.
        bodyMaterial = bodyRenderer.sharedMaterial;
        eyesMaterial = eyesRenderer.sharedMaterial;
        clampLeftMaterial = clampLeftRenderer.sharedMaterial;
        clampRightMaterial = clampRightRenderer.sharedMaterial;
        wingLeftMaterial = wingLeftRenderer.sharedMaterial;
        wingRightMaterial = wingRightRenderer.sharedMaterial;
        
        // Store material color.
        bodyColor = bodyMaterial.GetColor(bodyColorProp);
        eyesColor = eyesMaterial.GetColor(eyesColorProp);
        clampColor = clampLeftMaterial.GetColor(clampColorProp);
        wingColor = wingLeftMaterial.GetColor(wingColorProp);
        
        
        // Store the layer mask to use for avoid raycasts.
        avoidLayerMask = 1 << LayerMask.NameToLayer("Avoid");

        // Setup raw input, this cannot be done in Start because in some scenes, it will be too late.
        PlayerInput.Initialize();
        
        // Sleep if scene is not ready.
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }
    
    void Start() {
        bool quitIfRaycastFails = false;

        // store raycast hits.
        hits = new RaycastHit[40];
        
        // This raycast tells the architecture scene what universe to load.
        RaycastToFindInitialWorld(quitIfRaycastFails);

        myRigidBody = GetComponent<Rigidbody>();
        
        // Get mover and orb layers.
        moverLayer = LayerMask.NameToLayer("Mover");
        orbLayer = LayerMask.NameToLayer("Orb");
    }
    
    /// <summary>
    /// Called when the player is destroyed.
    /// </summary>
    void OnDestroy() {
        
        // If allMaterialsOnPlayer is not null, go backwards through the array and destroy the materials.
        if (allMaterialsOnPlayer != null) {
            for (int i = allMaterialsOnPlayer.Length - 1; i >= 0; i--) {
                Material material = allMaterialsOnPlayer[i];
                if (material) {
                    Destroy(material);
                }
            }
        }
    }
    
    private void Update() {
        
        if (ShowHover()) {
            playerAnimation.SetHoverStomp(true);
            if (!audioHover) {
                UniverseEvent.Trigger(audioHoverStart, this, "audioHoverStart");
                audioHover = true;
            }
        }
        else {
            playerAnimation.SetHoverStomp(false);
            if (audioHover) {
                UniverseEvent.Trigger(audioHoverStop, this, "audioHoverStop");
                audioHover = false;
            }
        }
        
        // Press warp button.
        if (!isFrozen && PlayerInput.GetWarpButtonPressed()) {
            useButtonPressed = true;
        }
        
        // How long since the warp dome was active for.
        if (Globals.warpManager.IsWarpActive()) {
            timeSinceWarpIsActive = 0f;
        }
        else {
            timeSinceWarpIsActive += Time.deltaTime;
        }
        
        // Update the avoidance zone.
        UpdateAvoidObject();

        stompEventActive = false;

        // Activate stomp if button is pressed, not frozen, and correctly in stomp zone.
        if (!isFrozen && PlayerInput.GetWarpButtonPressed() && stompTimer > current_stompEventTimer + 0.3f) {
            // If inside not a warp pedestal or if it is, and no orb is on it.
            if (atThisPedestal == null || atThisPedestal.IsPlayerInside() == false || atThisPedestal.GetOrbContainer().GetOrb() == null) {
                
                if (IsStompableEnabled()) {
                    UniverseEvent.Trigger(audioStompSwoosh, this);
                    
                    rumbleQueue = true;
                    
                    stompTimer = 0f;
                    PlayerStompAnim();

                    for (int i = 0; i < iStompables.Length; i++) {
                        if (iStompables[i] != null && iStompables[i].IsStompEnabled()) {
                            iStompables[i].IStartedAStomp();
                        }
                    }
                }
            }
        }

        var prevstompTimer = stompTimer;
        
        stompTimer += Time.deltaTime;

        if (rumbleQueue && prevstompTimer < current_stompEventTimer - 0.06f && stompTimer >= current_stompEventTimer - 0.06f) {
            RumbleManager.Rumble(rumbleInteract, gameObject);
            rumbleQueue = false;
        }
        
        if (prevstompTimer < current_stompEventTimer && stompTimer >= current_stompEventTimer) {
            stompEventActive = true;
        }
        
        // Update some rendering properties.
        if (stompActive) {
            playerAnimation.transform.GetChild(0).localPosition = Vector3.back * Mathf.InverseLerp(0.25f, 0f, stompTimer) * 0.1f;
            
            if (stompTimer > current_stompTotalTimer - 0.3f && InputIsOverMoveThreshold()) {
                if (!Globals.warpManager.IsWarpActive() || Globals.warpManager.GetWarpFrac() > (0.5f)) {
                    
                    // Activate move input.
                    if (!playerAnimation.IsPlayingWarpOutIntro()) {
                        UnFreeze();
                    }
                    stompActive = false;
                    
                    // Don't let the player fall.
                    Stun(0.2f);
                }
            }
            if (stompTimer > current_stompTotalTimer) {
                stompActive = false;
                if (canStompUnfreeze) {
                    UnFreeze();
                }
                else
                {
                    SetCanStompUnfreeze(true);
                }
                
            }
        }
        
        UpdateTurnPlayer();
    }
    
    // Updates what is in the players avoid radius.
    void UpdateAvoidObject() {
        RaycastHit closestHit = new RaycastHit();
        float closestDist = float.MaxValue;
        var moveInput = useRefactoredInput ? PlayerInput.GetMoveInput() : new Vector3(PlayerInput.GetMoveInputX(),
            0, PlayerInput.GetMoveInputY());
        if (moveInput.magnitude > 0 || !useRefactoredInput) {
            var spherecastRadius = 0.3f;
            if (ObjectUtils.HasObjectValue(orbCarried)) {
                spherecastRadius = 0.55f;
            }
            var hitCount = Physics.SphereCastNonAlloc(transform.position + Vector3.up * 0.75f, spherecastRadius,
                moveInput.normalized, hits, 10, avoidLayerMask);
            for (int i = 0; i < hitCount; i++) {
                var rayCastHit = hits[i];
                var coll = rayCastHit.collider;
                if (ObjectUtils.HasObjectValue(orbCarried)) {
                    if (orbCarried.avoidCollider == coll) {
                        continue;
                    }
                }

                if (timeSinceOrbDropped < 0.4f) {
                    if (lastOrbRemoved.avoidCollider == coll) {
                        continue;
                    }
                }

                if (ObjectUtils.HasObjectValue(coll.transform.parent) && coll.transform.parent.gameObject.layer == orbLayer && Globals.warpManager.GetTimeSinceWarpedOut() < 1f) {
                    continue;
                }
                if (rayCastHit.distance < closestDist) {
                    closestDist = rayCastHit.distance;
                    closestHit = rayCastHit;
                }
            }
        }

        if (ObjectUtils.HasObjectValue(closestHit.collider)) {
            avoidObjectIsNear = true;
            avoidObjectDistance = closestDist;
            avoidObjectPosition = closestHit.collider.transform.position;
            if (ObjectUtils.HasObjectValue(closestHit.collider.transform.parent) && closestHit.collider.transform.parent.gameObject.layer == orbLayer) {
                avoidObjectIsOrb = true;
            }
            return;
        }
        avoidObjectIsNear = false;
        avoidObjectIsOrb = false;

    }
    
    /// <summary>
    /// Used to rotate the object to the correct tilt without moving when no input is present.
    /// Will only slowly adjust when it can see that the rotation is incorrect.
    /// </summary>
    private void UpdateTurnPlayer() {
        
        // Turning can be disabled, currently not used.
        if (isPhysicsFrozen) {
            return;
        }
        
        turnSlowRotTimer -= Time.deltaTime;

        // Get raw stick input.
        var stickDir = playerInputVecThisFrame;
        if (forcedStickActive) {
            stickDir = forcedStickDir;
        }
        // Get the current rotation.
        var eulerAngles = gfx.localRotation.eulerAngles;
        
        // Used to only apply the updated rotation to the x component.
        var finalRot = Vector3.zero;
        
        // Determine that the target angle is facing the way the player is trying to go.
        // Ignore the frame they release the stick, because this places them in a wrong orientation.
        if (isOnGround && stickDir.sqrMagnitude > 0.04f && !isFrozen && !stompActive) {
           
            // Atan2 returns angle in radians and works well with unity coordinate system without changes.
            // Convert atan2 to degrees, then adjust the axis.
            targetEulerZ = Mathf.Atan2(stickDir.y, stickDir.x) * Mathf.Rad2Deg - 90f;
        }

        // If the stick input is much larger than what is coded, its a platform with no deadzone,
        // this caused some minor artifacts with migrating towards the target angle when no input was present.
        if (stickDir.sqrMagnitude > 0.5f) {
            useSlowAnimTurn = false;
        }

        
        // Target has an angular range of 360.
        // Every degree is a unit (360 units return to 0)
        
        // How fast to rotate per sec
        float angularTurnSpeed = 20;
        if (useSlowAnimTurn) {
            angularTurnSpeed = 12;
        }
        angularTurnSpeed *= 1.4f;

        // Slow the player rotation after a turn.
        if (turnSlowRotTimer > 0f) {
            if (orbCarried == null) {
                angularTurnSpeed *= .5f;
            }
            else {
                angularTurnSpeed *= .45f;
            }
        }
        else {
            angularTurnSpeed *= .5f;
        }
        
        if (timeSinceObjectIsNear > 0) {
            angularTurnSpeed *= Mathf.Lerp(0.4f, 1f, timeSinceObjectIsNear * 2);
        }
        else {
            angularTurnSpeed *= .8f;
        }

        var additiveTurn = 0f;
        if (allowTurn || orbCarried == null) {
            
            
            if ((Mathf.Abs(eulerAngles.z - 270) < 5) && Mathf.Abs(targetEulerZ - 90) < 5) {
                additiveTurn = -5;
            }

            if ((Mathf.Abs(eulerAngles.z - 90) < 5) && Mathf.Abs(targetEulerZ - -90) < 5) {
                additiveTurn = 5;
            }

            if (Mathf.Abs(additiveTurn) > 0) {
                if (Mathf.Abs(Mathf.DeltaAngle(eulerAngles.z, targetEulerZ)) < 20) {
                    additiveTurn = 0;
                }
            }

            finalRot.z = Mathf.LerpAngle(eulerAngles.z, (targetEulerZ - additiveTurn), Time.deltaTime * angularTurnSpeed);
        }
        else {
            finalRot.z = eulerAngles.z;
            targetEulerZ = finalRot.z;
        }
            
        gfx.localRotation = Quaternion.Euler(finalRot);
        prevInputVec = stickDir;

    }
    
    private void FixedUpdate() {
        if (debugIStompables) {
            DebugIStompables();
        }
        
        // Hide the clamps while charging or warping out.
        if (playerAnimation.IsCharging() || Globals.warpManager.IsWarpOUTActive()) {
            hasChargedDontShowClamps = true;
        }
        
        // Update the avoidance zone.
        UpdateAvoidObject();
        
        // Timer until opening can again start.
        timeSinceOrbDropped += Time.deltaTime;
        
        // However this timer might get cancelled early, if the player is outside the reach of the orb, no importance.
        if (lastOrbRemoved != null) {
            if ((transform.position - lastOrbRemoved.transform.position).sqrMagnitude > 11) {
                timeSinceOrbDropped = 1000;
                orbDroppedDontShowClamps = false;
            }
        }
        
        // Tells the animation script to close the jaw.
        timeSinceUsePressedWithoutOrb += Time.deltaTime;
        if (orbCarried == null) {
            if (useButtonPressed && timeSinceOrbDropped > 0.3f) {
                if (stompTimer > 0.05f) {
                    timeSinceUsePressedWithoutOrb = 0;
                    orbDroppedDontShowClamps = false;
                }
            }
        }
        
        // Collect some data about the ground.
        CollectGroundData();

        // If on a moving surface, tell it that the player is currently on it.
        if (this.currentMovingGround) {
            this.currentMovingGround.playerOnMover = true;
        }

        stunTimer -= Time.deltaTime * 1.2f;

        if (useRefactoredInput) {
            FixedUpdateNew();
        } else {
            FixedUpdateOld();
        }
        
        // Apply gravity in 2D, if not on the ground.
        if (!isOnGround && !isPhysicsFrozen) {
            Vector3 vel = myRigidBody.velocity;
            float gravScale = -9.81f;
            if (customGravitySet) {
                gravScale = customGravityStrength;
            }
            
            vel.y += gravScale * Time.deltaTime * 2.25f;
            myRigidBody.velocity = vel;
            
        }

        // snap the player to the correct height when grounded and moving off small steps.
        if (isOnGround && !playerIsJumping && !isPhysicsFrozen && groundPosFound) {
            var p = transform.position;
            p.y = groundPos.y;
            transform.position = p;
        }

        // Determine if the player can animate.
        float visualSpeed;
        if (!isFrozen &&
            !stompActive ) {
            
            // 0 to 1 for visual speed, until more blend trees are in the animator, this is used for 2 main
            // animations.
            visualSpeed = playerInputVecThisFrame.magnitude * moveSpeed;

        }
        else {
            visualSpeed = 0;
        }

        // Apply speed to the animator, both walk and run are managed by the same receiver, with a separate blend tree for run and walk.
        if (forceAnimTimer < 0f) {
            if (timeSinceWarpIsActive > 0.2f) {
                playerAnimation.SetPlayerSpeed(visualSpeed);
            }
            else {
                playerAnimation.SetPlayerSpeed(0f);
            }
        }
        forceAnimTimer -= Time.deltaTime;

        // Reset stomp inputs.
        useButtonPressed = false;

        if (playerIsJumping) {
            UpdateJumpCollision();
        }

        playerPrevPos = transform.position;
        prevIsOnGround = isOnGround;
    }

    /// <summary>
    /// Called in fixedUpdate, this function controls how the player acts when running, when not using the refactored
    /// input, and alternative implementation of input.
    /// </summary>
    private void FixedUpdateOld() {
        
        // input velocity direction, the player should never be able
        // to sneak faster than their character-coded move speed.
        var final_moveSpeed = moveSpeed;

        if (Cheat.cheatsEnabled) {
            // Check sprint
            if (Input.GetKey(KeyCode.LeftShift)) {
                final_moveSpeed *= 2.25f;
            }
        }

        // If a timed scale was requested, update its current position.
        if (customSpeedScaleDuration != 0) {
            var normalizedT = customSpeedScaleTimer / customSpeedScaleDuration;
            customSpeedScale = Mathf.Lerp(customSpeedScale, customSpeedScaleTarget, normalizedT);
            customSpeedScaleTimer += Time.deltaTime;
            if (normalizedT >= 1.0) {
                customSpeedScaleDuration = 0;
            }
        }
        final_moveSpeed *= customSpeedScale;

        var playerInputVec = new Vector2(PlayerInput.GetMoveInputX(), PlayerInput.GetMoveInputY()); ;
        
        // Snap to 8 directions, apply logic to recalc, avoidance also uses these results.
        playerInputVec = SnapInputVec(playerInputVec);

        // generic normalize to limit the mag to 1.
        if (playerInputVec.sqrMagnitude > 1) {
            playerInputVec.Normalize();
        }

        //Cheat check slow down.
        if (Cheat.cheatsEnabled) {
            if (Input.GetKey(KeyCode.W)) {
                playerInputVec *= 0.4f;
            }
        }

        playerInputVec *= stickScale;
        
        // Manage the changes that will be made to avoid objects.
        timeSinceObjectIsNear += Time.deltaTime;
        
        // This is where the detour starts.
        if (avoidObjectIsNear) {
        
            // Represent inputVec in 3d.
            Vector3 inputVec3D = new Vector3(playerInputVec.x, 0, playerInputVec.y);

            float mag = playerInputVec.magnitude;
            float range = 1.1f;
            if (orbCarried != null) {
                range = 1.65f;
            }

            if (avoidObjectIsOrb) {
                range = 0.31f;
            }
            
            // Determine if an object is near. 
            if (avoidObjectDistance < range) {
                timeSinceObjectIsNear = 0;

                // Move avoidance point to local space.
                Vector3 localAvoidPos = gfx.worldToLocalMatrix.MultiplyPoint(avoidObjectPosition);
                
                // Move inputVec to local space.
                var localInput = gfx.worldToLocalMatrix.MultiplyVector(inputVec3D);
                
                // determine scale factor to apply to the left or right.
                float scaleX = 0 + (1.75f - 0.75f) * avoidScaleDistCurve.Evaluate(Mathf.InverseLerp(range, 0.3f, avoidObjectDistance));
                float fixScale = 1;
                if (orbCarried == null) {
                    fixScale = 0.85f;
                }

                if (avoidObjectIsOrb) {
                    fixScale = 0.7f;
                }
                
                if (localAvoidPos.x > 0f) {
                    localInput.x -= 0.5f * mag * scaleX * fixScale;
                } else {
                    localInput.x += 0.5f * mag * scaleX * fixScale;
                }

                // Convert back to world space.
                localInput = gfx.localToWorldMatrix.MultiplyVector(localInput);
                localInput.Normalize();
                localInput *= mag;
                localInput *= 0.8f;
                playerInputVec.x = localInput.x;
                playerInputVec.y = localInput.z;
            }
        }

        if (playerInputVec.sqrMagnitude < 0.0625f) {
            playerInputVec.x = 0;
            playerInputVec.y = 0;
        }

        if (forcedStickActive) {
            playerInputVec = forcedStickDir;
        }

        this.playerInputVecThisFrame = playerInputVec;

        if (myRigidBody.velocity.sqrMagnitude < 0.01f || playerInputVec.sqrMagnitude < 0.01f) {
            timeSinceStopped = 0f;
        }
        else {
            timeSinceStopped += Time.deltaTime;
        }

        var target_runningVsWalkFrac = 0f;
        var updateRunning = true;
        if (myRigidBody.velocity.sqrMagnitude < 0.01f || playerInputVec.sqrMagnitude < 0.01f) {
            if (timeSinceStopped > 0.2f) {
                target_runningVsWalkFrac = Mathf.InverseLerp(0.4f, 0.85f, Mathf.Min(1, playerInputVec.magnitude));
            }
            else {
                updateRunning = false;
            }
        }
        else {
            target_runningVsWalkFrac = Mathf.InverseLerp(0.4f, 0.85f, Mathf.Min(1, playerInputVec.magnitude));
        }

        this.debug_inputMagnitude = playerInputVec.magnitude;
        this.debug_target_runningVsWalkFrac = target_runningVsWalkFrac;
        target_runningVsWalkFrac *= runningVsWalkScale;
        if (updateRunning) {
            this.runningVsWalkFrac = Mathf.MoveTowards(this.runningVsWalkFrac, target_runningVsWalkFrac, Time.deltaTime * 10);
        }

        // Partially encode animation into the player, create a scale depending on how far they might have
        // pressed the stick. At a higher vs lower rate.
        float target_stickSpeedScale = Mathf.Lerp(0.4f, 1, runningVsWalkFrac);
        if (current_stickSpeedScale < target_stickSpeedScale) {
            current_stickSpeedScale = Mathf.MoveTowards(current_stickSpeedScale, target_stickSpeedScale, Time.deltaTime * 10);
        }
        else {
            current_stickSpeedScale = Mathf.MoveTowards(current_stickSpeedScale, target_stickSpeedScale, Time.deltaTime * 5);
        }

        // The player is stunned for a while after impacts.
        if (stunTimer > -0.1f) {
            var result = Mathf.InverseLerp(0.25f, 0, stunTimer);
            var speedScale = Mathf.Lerp(0.1f, 1.0f, result);
            final_moveSpeed *= Mathf.Max(0, speedScale);
        }
        
        // The player can move a little faster the longer the orb is held on.
        timeSincePickUp += Time.deltaTime;
        var carryScale = Mathf.Lerp(0.9f, 1, Mathf.InverseLerp(0, 1.5f, timeSincePickUp));
        final_moveSpeed *= carryScale;
        playerInputVecThisFrame.Normalize();
        
        // Apply direction change to velocity.
        var initVel = myRigidBody.velocity;

        if (isOnGround) {
            initVel.y = 0.0f;
        }

        var inputVec = new Vector3(playerInputVecThisFrame.x, 0, playerInputVecThisFrame.y);
        var projInput = inputVec;
        
        // On the ground, fix input in place.
        if (this.isOnGround) {
            projInput = Vector3.ProjectOnPlane(inputVec, currentGroundNormal);

        }
        
        // Get direction.
        float projMag = new Vector2(projInput.x, projInput.z).magnitude;
        var v2 = new Vector2(inputVec.x, inputVec.z);
        v2 *= projMag;
        projInput.x = v2.x;
        projInput.z = v2.y;
        inputVec = projInput;
        inputVec.Normalize();

        if (extraSpeedInZOnLowAngles) {
            float flatForward = Mathf.InverseLerp(45, 30, Globals.cameraScript.GetCurrentAngle());
            float moveForward = Mathf.InverseLerp(0, 1, Mathf.Abs(projInput.z));
            float extraMovement = 1 + 0.1f * moveForward * flatForward;
            final_moveSpeed *= extraMovement;
        }
        
        Vector3 finalVelocity = new Vector3(inputVec.x * final_moveSpeed, inputVec.y * final_moveSpeed + initVel.y, inputVec.z * final_moveSpeed);
        finalVelocity *= current_stickSpeedScale;

        if (!this.isOnGround) {
            finalVelocity = new Vector3(initVel.x * 0.9f, inputVec.y * final_moveSpeed + initVel.y, initVel.z * 0.9f);
        }

        var angleRaw = Vector3.Angle(Vector3.up, currentGroundNormal);

        // When the ground angle is not level, but the player is moving, turn them to the facing direction.
        var eulerAngles = gfx.localRotation.eulerAngles;
        var tempTargetAngle = Mathf.Atan2(finalVelocity.z, -finalVelocity.x) * Mathf.Rad2Deg - 90f;
        var currentTurnAngle = -(eulerAngles.z - 0);
        
        var currentTurnDir = new Vector2(Mathf.Sin(currentTurnAngle * Mathf.Deg2Rad), Mathf.Cos(currentTurnAngle * Mathf.Deg2Rad));
        turnEnabledTimer += Time.deltaTime;
        if (turnEnabledTimer > 0.5f && playerInputVecThisFrame.sqrMagnitude > 0.75f && Vector2.Angle(currentTurnDir, playerInputVecThisFrame) > 150) {
            turnEnabledTimer = 0;
        }



        
        if (finalVelocity.sqrMagnitude > 0.25f)
        {
            currentTurnAngle = tempTargetAngle;
        }

        Vector3 currentDirVec = new Vector3(Mathf.Sin(currentTurnAngle * Mathf.Deg2Rad), 0, Mathf.Cos(currentTurnAngle * Mathf.Deg2Rad));
        var rightVector = Vector3.Cross(Vector3.Cross(currentGroundNormal, Vector3.up), currentGroundNormal);
        
        // When on a constantly flat surface, tangent sizes are near zero.
        if (rightVector.sqrMagnitude <= 0.001f) {
            playerAnimation.SetGroundAngle(0f);
        }
        else {
            // flatten
            rightVector.y = 0;
            rightVector.Normalize();
            angleRaw *= Vector3.Dot(rightVector, currentDirVec);
            playerAnimation.SetGroundAngle(angleRaw);
        }
        
        // Turns the player towards the orb when stationary.
        UpdateCloseToOrbAnim();
        
        // Disable velocity when frozen.
        if (isFrozen || stompActive) {
            if (!stompActive) {
                finalVelocity.x = 0;
                finalVelocity.z = 0;
            }
            else {
                finalVelocity = stompTargetVelocity;
                stompTargetVelocity = Vector3.MoveTowards(stompTargetVelocity, Vector3.zero, Time.deltaTime * 50);
            }
        }
        
        // Move with moving platforms.
        if (currentMovingGround != null) {
            finalVelocity += currentMovingGround.velocity;
        }
        
        // Debug the velocity.
        Debug.DrawLine(transform.position, transform.position + finalVelocity);
        
        // Normal behavior moves the velocity of the player to final velocity.
        if (!playerIsJumping) {
            if (!isPhysicsFrozen) {
                myRigidBody.velocity = finalVelocity;
            } else {
                if (currentMovingGround == null) {
                    myRigidBody.velocity = Vector3.zero;
                }
                else {
                    myRigidBody.velocity = currentMovingGround.velocity;
                }
            }
        }
    }

    /// <summary>
    /// Called in fixedUpdate, this function controls how the player acts when running, when using the refactored input.
    /// </summary>
    private void FixedUpdateNew() {
        float final_moveSpeed = moveSpeed;

        if (Cheat.cheatsEnabled) {
            // Check sprint
            if (Input.GetKey(KeyCode.LeftShift)) {
                final_moveSpeed *= 2.25f;
            }
        }
        
        
        // If a timed scale was requested, update its current position.
        if (customSpeedScaleDuration != 0) {
            var normalizedT = customSpeedScaleTimer / customSpeedScaleDuration;
            customSpeedScale = Mathf.Lerp(customSpeedScale, customSpeedScaleTarget, normalizedT);
            customSpeedScaleTimer += Time.deltaTime;
            if (normalizedT >= 1.0) {
                customSpeedScaleDuration = 0;
            }
        }
        final_moveSpeed *= customSpeedScale;

        var playerInput = PlayerInput.GetMoveInput();
        var playerInputVec = new Vector2(playerInput.x, playerInput.z);
        // Snap to 8 directions, apply logic to recalc, avoidance also uses these results.
        playerInputVec = SnapInputVec(playerInputVec);

        //Cheat check slow down.
        if (Cheat.cheatsEnabled) {
            if (Input.GetKey(KeyCode.W)) {
                playerInputVec *= 0.01f;
            }
        }

        playerInputVec *= stickScale;
        
        playerInputVec = GetAvoidObjectInput(playerInputVec);

        
        if (forcedStickActive) {
            playerInputVec = forcedStickDir;
        }
        
        this.playerInputVecThisFrame = playerInputVec;

        var targInputMagnitude = playerInputVec.magnitude;
        if (myRigidBody.velocity.sqrMagnitude < 0.01f || targInputMagnitude <= 0f) {
            timeSinceStopped = 0f;
        }
        else {
            timeSinceStopped += Time.deltaTime;
        }

        var target_runningVsWalkFrac = 0f;
        var updateRunning = true;
        if (myRigidBody.velocity.sqrMagnitude < 0.01f || targInputMagnitude <= 0f) {
            if (timeSinceStopped > 0.2f) {
                target_runningVsWalkFrac = Mathf.InverseLerp(playerWalkRunLow, playerWalkRunHigh, Mathf.Min(1, targInputMagnitude));
            }
            else {
                updateRunning = false;
            }
        }
        else {
            target_runningVsWalkFrac = Mathf.InverseLerp(playerWalkRunLow, playerWalkRunHigh, Mathf.Min(1, targInputMagnitude));
        }
        
        target_runningVsWalkFrac *= runningVsWalkScale;
        if (updateRunning) {
            runningVsWalkFrac = Mathf.MoveTowards(runningVsWalkFrac, target_runningVsWalkFrac, Time.deltaTime * 10);
        }
        
        // Partially encode animation into the player, create a scale depending on how far they might have
        // pressed the stick. At a higher vs lower rate.
        float target_stickSpeedScale = Mathf.Lerp(playerStickSpeedLow, 1, runningVsWalkFrac);
        if (current_stickSpeedScale < target_stickSpeedScale) {
            current_stickSpeedScale = Mathf.MoveTowards(current_stickSpeedScale, target_stickSpeedScale, Time.deltaTime * 10);
        }
        else {
            current_stickSpeedScale = Mathf.MoveTowards(current_stickSpeedScale, target_stickSpeedScale, Time.deltaTime * 5);
        }

        this.debug_inputMagnitude = targInputMagnitude;
        this.debug_target_runningVsWalkFrac = target_runningVsWalkFrac;
        this.debug_runningVsWalkFrac = this.runningVsWalkFrac;
        this.debug_stickSpeedScale = current_stickSpeedScale;
        
        // The player is stunned for a while after impacts.
        if (stunTimer > -0.1f) {
            var result = Mathf.InverseLerp(0.25f, 0, stunTimer);
            var speedScale = Mathf.Lerp(0.1f, 1.0f, result);
            final_moveSpeed *= Mathf.Max(0, speedScale);
        }
        
        // The player can move a little faster the longer the orb is held on.
        timeSincePickUp += Time.deltaTime;
        var carryScale = Mathf.Lerp(0.9f, 1, Mathf.InverseLerp(0, 1.5f, timeSincePickUp));
        final_moveSpeed *= carryScale;
        playerInputVecThisFrame.Normalize();
        
        // Apply direction change to velocity.
        var initVel = myRigidBody.velocity;

        if (isOnGround) {
            initVel.y = 0;
        }

        var inputVec = new Vector3(playerInputVecThisFrame.x, 0, playerInputVecThisFrame.y);
        var projInput = inputVec;
        
        // On the ground, fix input in place.
        if (this.isOnGround) {
            projInput = Vector3.ProjectOnPlane(inputVec, currentGroundNormal);
        }
        
        // Get direction.
        float projMag = new Vector2(projInput.x, projInput.z).magnitude;
        var v2 = new Vector2(inputVec.x, inputVec.z);
        v2 *= projMag;
        projInput.x = v2.x;
        projInput.z = v2.y;
        inputVec = projInput;
        inputVec.Normalize();
        
        if (extraSpeedInZOnLowAngles) {
            float flatForward = Mathf.InverseLerp(45, 30, Globals.cameraScript.GetCurrentAngle());
            float moveForward = Mathf.InverseLerp(0, 1, Mathf.Abs(projInput.z));
            float extraMovement = 1 + 0.1f * moveForward * flatForward;
            final_moveSpeed *= extraMovement;
        }
        
        Vector3 finalVelocity = new Vector3(inputVec.x * final_moveSpeed, inputVec.y * final_moveSpeed + initVel.y, inputVec.z * final_moveSpeed);
        finalVelocity *= current_stickSpeedScale;

        if (!this.isOnGround) {
            finalVelocity = new Vector3(initVel.x * 0.9f, inputVec.y * final_moveSpeed + initVel.y, initVel.z * 0.9f);
        }

        var angleRaw = Vector3.Angle(Vector3.up, currentGroundNormal);

        // When the ground angle is not level, but the player is moving, turn them to the facing direction.
        var eulerAngles = gfx.localRotation.eulerAngles;
        var tempTargetAngle = Mathf.Atan2(finalVelocity.z, -finalVelocity.x) * Mathf.Rad2Deg - 90f;
        var currentTurnAngle = -(eulerAngles.z - 0);
        
        var currentTurnDir = new Vector2(Mathf.Sin(currentTurnAngle * Mathf.Deg2Rad), Mathf.Cos(currentTurnAngle * Mathf.Deg2Rad));
        turnEnabledTimer += Time.deltaTime;
        if (turnEnabledTimer > 0.5f && playerInputVecThisFrame.sqrMagnitude > 0.75f && Vector2.Angle(currentTurnDir, playerInputVecThisFrame) > 150) {
            turnEnabledTimer = 0;
        }
        if (finalVelocity.sqrMagnitude > 0.25f)
        {
            currentTurnAngle = tempTargetAngle;
        }

        Vector3 currentDirVec = new Vector3(Mathf.Sin(currentTurnAngle * Mathf.Deg2Rad), 0, Mathf.Cos(currentTurnAngle * Mathf.Deg2Rad));
        var rightVector = Vector3.Cross(Vector3.Cross(currentGroundNormal, Vector3.up), currentGroundNormal);
        
        // When on a constantly flat surface, tangent sizes are near zero.
        if (rightVector.sqrMagnitude <= 0.001f) {
            playerAnimation.SetGroundAngle(0f);
        }
        else {
            // flatten
            rightVector.y = 0;
            rightVector.Normalize();
            angleRaw *= Vector3.Dot(rightVector, currentDirVec);
            playerAnimation.SetGroundAngle(angleRaw);
        }
        
        // Turns the player towards the orb when stationary.
        UpdateCloseToOrbAnim();
        
        // Disable velocity when frozen.
        if (isFrozen || stompActive) {
            if (!stompActive) {
                finalVelocity.x = 0;
                finalVelocity.z = 0;
            }
            else {
                finalVelocity = stompTargetVelocity;
                stompTargetVelocity = Vector3.MoveTowards(stompTargetVelocity, Vector3.zero, Time.deltaTime * 50);
            }
        }
        
        // Move with moving platforms.
        if (currentMovingGround != null) {
            finalVelocity += currentMovingGround.velocity;
        }
        
        // Debug the velocity.
        Debug.DrawLine(transform.position, transform.position + finalVelocity);
        
        // Normal behavior moves the velocity of the player to final velocity.
        if (!playerIsJumping) {
            if (!isPhysicsFrozen) {
                myRigidBody.velocity = finalVelocity;
            } else {
                if (currentMovingGround == null) {
                    myRigidBody.velocity = Vector3.zero;
                }
                else {
                    myRigidBody.velocity = currentMovingGround.velocity;
                }
            }
        }
    }
    
    
    /// <summary>
    /// Two parter, 1. If the player is on the ground, it collects data about the ground its on, this can be used
    /// to collect information about moving clouds, or the normal of a surface.
    /// 2. Collects all ground positions.
    /// </summary>
    void CollectGroundData() {
        Vector3 playerPos = transform.position;
        groundRay.origin = playerPos + Vector3.up * 0.75f;
        float rayHeight = 1.475f;
        
        // when jumping, add on if stuck in the ground.
        if (playerIsJumping) {
            rayHeight = 0.85f;
        }
        
        // Locate ground with correct tangents.
        var hitCountNormal = Physics.SphereCastNonAlloc(groundRay, test_radius, hits, rayHeight, groundLayerMask, QueryTriggerInteraction.Ignore);
        float dist = float.MaxValue;
        Collider _currentGroundCollider = null;
        
        isOnGround = false;
        currentMovingGround = null;

        // Go through all hits.
        for (int i = 0; i < hitCountNormal; i++) {
            RaycastHit rayHit = hits[i];
            
            // Only need to look at ground sections
            if (Vector3.Dot(rayHit.normal, Vector3.up) > 0.4f) {
                var coll = rayHit.collider;
                
                // Mover is the layer associated with an object, that moves along a rail without orb onboard.
                if (coll.gameObject.layer == moverLayer) {
                    currentMovingGround = coll.transform.GetComponentInParent<MovingGround>();
                }

                // Keep the closest ground section.
                if (rayHit.distance < dist) {
                    dist = rayHit.distance;
                    currentGroundNormal = rayHit.normal;
                    _currentGroundCollider = coll;
                    isOnGround = true;
                }
            }
        }
        
        if (isOnGround && _currentGroundCollider.gameObject.layer == moverLayer) {
            currentMovingGround = _currentGroundCollider.transform.GetComponentInParent<MovingGround>();
        }
        
        // Now raycast again, and find ground, this time to do movement correction.
        var normalHitCount = Physics.RaycastNonAlloc(groundRay, hits, rayHeight + 0.1f, groundLayerMask, QueryTriggerInteraction.Ignore);

        dist = float.MaxValue;
        groundPosFound = false;
        for (int i = 0; i < normalHitCount; i++) {
            RaycastHit rayHit = hits[i];
            if (Vector3.Dot(rayHit.normal, Vector3.up) <= 0.4f)
                continue;

            if (rayHit.distance < dist) {
                groundPos = rayHit.point;
                groundPosFound = true;
                dist = rayHit.distance;
                
            }
        }
        
        currentGroundCollider = null;
        if (isOnGround) {
            currentGroundCollider = _currentGroundCollider;
        }
        
        if (isOnGround && groundPosFound) {
            currentGroundCollider = _currentGroundCollider;
        }
        
        if (forcedCustomMovingGround) {
            currentMovingGround = forcedCustomMovingGround;
        }
    }
    
    /// <summary>
    /// Snaps input to every cardinal direction available. A normal angle pressed by the player
    /// will be given extra leeway but still snapped in place, this should result in easier exploration,
    /// stick precision is rarely fine enough to press exactly 45 degree directions.
    /// </summary>
    Vector2 SnapInputVec(Vector2 input) {
        float mag;
        if (useRefactoredInput) {
            mag = input.magnitude;
        } else {
            mag = input.sqrMagnitude;
        }
        
        input.Normalize();
        
        float angle = Mathf.Atan2(input.y, input.x) * Mathf.Rad2Deg;
        if (angle < 0) angle += 360;
        int mod = (int) (angle + 22.5f) / 45;
        float delta = Mathf.DeltaAngle(angle, 45 * mod);

        float extraLeeway = 14;
        // Account for an exponential for bottom surfaces, counter-act against the direction its leaning.
        float snapWeight = Mathf.Lerp(0.45f, 1, Mathf.InverseLerp(14, 17.0f, delta));
        
        switch (mod) {
            case 1:
            case 3:
            case 5:
            case 7:
                extraLeeway = 7.25f;
                snapWeight = 1;
                break;
        }

        if (Mathf.Abs(delta) < extraLeeway) {
            delta = 0;
        }

        float ang2 = (mod * 45) - delta * snapWeight;
        var final2d = new Vector2(Mathf.Cos(ang2 * Mathf.Deg2Rad), Mathf.Sin(ang2 * Mathf.Deg2Rad));
        return final2d * mag;
    }

    // Gets player input vector and avoid objects.
    private Vector2 GetAvoidObjectInput(Vector2 moveInput) {
        /* Manage the changes that will be made to avoid objects, like orbs. 
        */
        this.timeSinceObjectIsNear += Time.deltaTime;
        if (!this.avoidObjectIsNear) {
            return moveInput;
        }
        
        float avoidInputRange = 1.1f;
        
        if (this.orbCarried != null) {
            avoidInputRange = 1.65f;
        }

        if (this.avoidObjectIsOrb) {
            avoidInputRange = 0.31f;
        }

        if (this.avoidObjectDistance >= avoidInputRange) {
            return moveInput;
        }
        
        // Get avoidance vector.
        timeSinceObjectIsNear = 0;
        Vector3 inputVec3D = new Vector3(moveInput.x, 0, moveInput.y);
        float inputMag = moveInput.magnitude;

        // Normal behavior avoids objects.
        Vector3 localAvoidPos = gfx.worldToLocalMatrix.MultiplyPoint(avoidObjectPosition);
        
        // Determine if the avoid vector will offset the inputVec .x by positive or negative.
        var localInput = gfx.worldToLocalMatrix.MultiplyVector(inputVec3D);
        
        float scaleX = 0 + avoidScaleDistCurve.Evaluate(Mathf.InverseLerp(avoidInputRange, 0.3f, avoidObjectDistance));

        float fixScale = 1;
        if (orbCarried == null) {
            fixScale = 0.85f;
        }

        if (avoidObjectIsOrb) {
            fixScale = 0.7f;
        }
        
        // Offset the input vector.
        if (localAvoidPos.x > 0f) {
            localInput.x -= 0.5f * inputMag * scaleX * fixScale;
        } else {
            localInput.x += 0.5f * inputMag * scaleX * fixScale;
        }

        // Convert back to world space vectors.
        localInput = gfx.localToWorldMatrix.MultiplyVector(localInput);
        localInput.Normalize();
        localInput *= inputMag;
        localInput *= avoidObjectInputFactor;
        
        // return value scaled back to vector 2.
        return new Vector2(localInput.x, localInput.z);
    }

    // used to play an animation too the player what type of look dir they are currently make with the orb.
    void UpdateCloseToOrbAnim() {
        
        // Dont update if the orb is being carried.
        if (ObjectUtils.HasObjectValue(orbCarried) || Globals.warpManager.IsWarpActive() || timeSinceWarpIsActive < 0.33f) {
            playerAnimation.SetDistToOrbSqr(1000);
            return;
        }
        
        // More of a diff than a dist.
        var playerPos = transform.position;
        var closestOrbDist = float.MaxValue;
        
        var localWorld = Globals.warpManager.GetCurrentUniverse();
        for (int i = 0, count = availableOrbs.Count; i < count; i++) {
            
            // Get orb.
            var orb = availableOrbs[i];
            
            // Only update with orbs in the same local universe as the player.
            if (orb.GetParentUniverse() != localWorld) {
                continue;
            }

            
            // Get orb container.
            var container = orb.GetCurrentOrbContainer();
            if (ObjectUtils.IsNull(container)) {
                continue;
            }

            if (container.disablePickUp) {
                continue;
            }
            
            float dist;
            if (orb == this.lastOrbRemoved && orbDroppedDontShowClamps) {
                dist = 1000;
            }else {
                // Find difference between player and container.
                var diff = playerPos - container.transform.position;
                if (Mathf.Abs(diff.y) < container.minimumYDist) {
                    diff.y = 0;
                }
                else {
                    diff.y = 100;
                }
                dist = diff.sqrMagnitude;
            }

            // Tell the animation script how far away the closest object is
            if (dist < closestOrbDist) {
                closestOrbDist = dist;
            }
        }

        if (ObjectUtils.HasObjectValue(Globals.orbHologramAbility)) {
            for (int i = 0, count = availableOrbHolograms.Length; i < count; i++) {

                // Get orb hologram.
                var orbHologram = availableOrbHolograms[i];
                
                // Skip empty slots.
                if (!ObjectUtils.HasObjectValue(orbHologram)) {
                    continue;
                }

                
                // Find difference between player and container.
                var diff = playerPos - orbHologram.transform.position;
                float dist;
                if (lastOrbRemoved == Globals.orbHologramAbility.GetOrb() && timeSinceOrbDropped < 4) {
                    dist = 1000;
                }else {
                    dist = diff.sqrMagnitude;
                }

                // Tell the animation script how far away the closest object is
                if (dist < closestOrbDist) {
                    closestOrbDist = dist;
                }
            }
        }

        if (hasChargedDontShowClamps) {
            if (closestOrbDist > 9.85f || Globals.warpManager.IsWarpActive()) {
                this.hasChargedDontShowClamps = false;
            }
        }

        
        if (hasChargedDontShowClamps) {
            closestOrbDist = 1000;
        }

        if (timeSinceUsePressedWithoutOrb < 0.4f) {
            closestOrbDist = 1f;
        }

        playerAnimation.SetDistToOrbSqr(closestOrbDist);
    }
    
    void UpdateJumpCollision() {
        
        Vector3 vel = transform.position - playerPrevPos;

        if (vel.sqrMagnitude < 0.00001f) {
            return;
        }
        
        var ray = new Ray(playerPrevPos, vel.normalized);

        var hitCount = Physics.RaycastNonAlloc(ray, hits, vel.magnitude, groundLayerMask);
        float dist = float.MaxValue;
        
        RaycastHit best = new RaycastHit();
        bool myisOnGround = false;
        
        for (int i = 0; i < hitCount; i++) {
            RaycastHit rayHit = hits[i];
            var coll = rayHit.collider;
            if (coll.isTrigger)
                continue;
            
            // Only need to look at ground sections
            if (Vector3.Dot(rayHit.normal, Vector3.up) > 0.4f) {
                

                if (rayHit.distance < dist) {
                    dist = rayHit.distance;
                    best = rayHit;
                    isOnGround = true;
                    currentGroundNormal = best.normal;
                    myisOnGround = true;
                }
            }
        }

        if (myisOnGround && myRigidBody.velocity.y < -0.5f) {
            transform.position = best.point;
            myRigidBody.velocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Figures out where the player is raycasting too, and based on the result, determines what
    /// universe to travel too by default. Can spam an error and fail if there isn't any world below,
    /// or the correct layer mask is not enabled.
    /// </summary>
    /// <param name="quitIfNotFound"></param>
    public void RaycastToFindInitialWorld(bool quitIfNotFound = true) {
        // Raycast position on hit
        var count = Physics.RaycastNonAlloc(new Ray(this.transform.position + Vector3.up * 1.5f, Vector3.down), hits, 20, this.groundLayerMask);

        Universe universe = null;
        // Correctly find the world based on results.
        if (count > 0) {
            for (int i = 0; i < count; i++) {
                var hit = hits[i];
                var world = hit.collider.GetComponentInParent<UniverseReference>();
                if (world != null) {
                    universe = world.GetUniverse();
                    Globals.warpManager.SetInitialUniverse(universe);
                    PlatformManager.Instance.ChangeLightBarColor(universe.type);
                    break;
                }
            }

            if (universe == null) {
                if (quitIfNotFound) {
                    Application.Quit();
                }
                else {
                    return;
                }
            }

        }
        else {
            if (quitIfNotFound) {
                Application.Quit();
            }
            else {
                return;
            }
        }

        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
        RenderSettings.ambientLight = universe.sceneAmbientLightColor;
        Globals.instance.SetSunLightsToMatchUniverse(universe);

    }

    /// <summary>
    /// Called by orbs to add themselves to objects that player can see.
    /// </summary>
    /// <param name="orb"></param>
    public void AddOrbToList(Orb orb) {
        this.availableOrbs.Add(orb);
    }

    /// <summary>
    /// Called by orbs to removes themselves to objects that player can see.
    /// </summary>
    public void RemoveOrbFromList(Orb orb) {
        this.availableOrbs.Remove(orb);
    }

    /// <summary>
    /// Called by orb holograms to add themselves to objects that player can see.
    /// </summary>
    /// <param name="egg"></param>
    public void AddOrbHologramToList(OrbEgg egg) {
        for (int i = 0; i < availableOrbHolograms.Length; i++) {
            if (availableOrbHolograms[i] == null) {
                availableOrbHolograms[i] = egg;
                return;
            }
        }
    }

    /// <summary>
    /// Called by orb holograms to removes themselves to objects that player can see.
    /// </summary>
    public void RemoveOrbHologramFromList(OrbEgg egg) {
        for (int i = 0; i < availableOrbHolograms.Length; i++) {
            if (availableOrbHolograms[i] == egg) {
                availableOrbHolograms[i] = null;
                return;
            }
        }
    }

    public bool IsOrbFullyCarried() {
        return orbCarried != null && orbFullyCarried;
    }

    /// <summary>
    /// Sets the orb to grabbed state.
    /// </summary>
    public void SetOrbIsFullyCarried() {
        orbFullyCarried = true;
        UniverseEvent.Trigger(audioOrbInPlace, this);
        orbCarried.SetTransformToFollow(orbCarryTransform);
    }

    /// <summary>
    /// Called, when the orb has collided with a surface after being dropped.
    /// </summary>
    public void PlayOrbDroppedImpactSound() {
        UniverseEvent.Trigger(audioOrbDrop, this);
    }

    /// <summary>
    /// Called when the pickup operation fails.
    /// </summary>
    public void PlayClampsRetractSound() {
        if (orbCarried != null) {
            return;
        }
        UniverseEvent.Trigger(audioClampsRetract, this);
    }

    /// <summary>
    /// Played when a second tap, after a fail pickup is triggered.
    /// </summary>
    public void PlayClampsOpenSound() {
        UniverseEvent.Trigger(audioClampsGrab_small, this);
    }

    /// <summary>
    /// True on the first frame of a pickup being successful.
    /// </summary>
    /// <param name="orb"></param>
    public void PickUpOrb(Orb orb) {
        UniverseEvent.Trigger(audioOrbGrab, this);
        bool isCarrying = orbCarried != null;
        if (!isCarrying) {
            UniverseEvent.Trigger(audioClampsGrab, this);
        }

        this.orb_collider.isTrigger = false;
        this.orbFullyCarried = false;
        this.orbCarried = orb;
        orb.SetOrbIsCarried();

        var directionTowardsOrb = orb.transform.position - Globals.player.transform.position;
        var distance = directionTowardsOrb.magnitude;
        this.stunTimer = Mathf.Lerp(0.525f, 0.65f, Mathf.InverseLerp(1.1f, 1.6f, distance)) * 0.9f;

        // Prevent the player from turning too fast.
        this.timeSincePickUp = 0;
        this.useSlowAnimTurn = true;

        if (!isCarrying) {
            // Keep the current turn.
            var eulerAngles = gfx.localRotation.eulerAngles;

            directionTowardsOrb.y = 0;
            directionTowardsOrb.Normalize();
            this.targetEulerZ = Mathf.Atan2(directionTowardsOrb.z, directionTowardsOrb.x) * Mathf.Rad2Deg + 90f;

            // If the player input is still at rest, start the pickUp idle.
            bool inputPressed;
            if (useRefactoredInput) {
                inputPressed = PlayerInput.GetMoveInput().magnitude > 0;
            } else {
                Vector2 playerInputVec = new Vector2(PlayerInput.GetMoveInputX(), PlayerInput.GetMoveInputY());
                inputPressed = playerInputVec.sqrMagnitude > 0.25f * 0.25f;
            }
            if (!inputPressed) {
                playerAnimation.PickUpIdle();
            }
            
            gfx.localRotation = Quaternion.Euler(eulerAngles);
        }

        if (atThisPedestal != null) {
            var universe = orb.GetUniverse();
            if (universe != null) {
                universe.PreloadIndirect(true);
            }
        }
    }

    /// <summary>
    /// Set key data, called by pickup.
    /// </summary>
    /// <param name="key"></param>
    public void SetKeyFollowingPlayer(Key key) {
        keyFollowingPlayer = key;
    }
    
    /// <summary>
    /// Returns key data if available.
    /// </summary>
    /// <returns>Null if non valid.</returns>
    public Key GetKeyFollowingPlayer() {
        return keyFollowingPlayer;
    }

    public void DisableTurn() {
        this.allowTurn = false;
    }

    public void EnableTurn() {
        this.allowTurn = true;
    }

    public Orb GetCarriedOrb() {
        return orbCarried;
    }

    /// <summary>
    /// Called when the player is placing an orb into a container / onto a surface.
    /// </summary>
    public void RemoveOrb() {
        var universe = orbCarried.GetUniverse();
        if (universe != null) {
            
            // An orb pedestal uses and animation to remove the orb and preload the correct world
            // afterward.
            if (atThisPedestal == null || atThisPedestal.GetOrbContainer() == null ||
            atThisPedestal.GetOrbContainer().GetOrb() != orbCarried) {
                
                universe.PreloadIndirect(false);
            }
        }
        
        UniverseEvent.Trigger(audioOrbDropStart, this);
        this.orb_collider.isTrigger = true;
        this.orbCarried.SetOrbIsPlaced();
        
        // Stun the player during the drop animation.
        this.stunTimer = 0.4f;

        // Keep the previous orb.
        lastOrbRemoved = orbCarried;
        orbDroppedDontShowClamps = true;
        
        // Set orb and reset orb timer for turning.
        this.orbCarried = null;
        this.timeSinceOrbDropped = 0;
    }
    
    public void OnOrbFinishedDropping() {
    }

    /// <summary>
    /// Sets the target rotation of the player.
    /// </summary>
    public void SetRemoveOrbDesiredRot(OrbContainer container) {
        // Find desired turn
        var eulerAngles = gfx.localRotation.eulerAngles;
        var direction = container.transform.position - (Globals.player.transform.position);
        direction.y = 0;
        direction.Normalize();
        this.targetEulerZ = Mathf.Atan2(direction.z, direction.x) * Mathf.Rad2Deg + 90f;

        gfx.localRotation = Quaternion.Euler(eulerAngles);
    }


    /// <summary>
    /// Gest current look direction as a Z normalized vector.
    /// Cannot be used on the ground or if rotation is non Z-only.
    /// </summary>
    /// <returns></returns>
    public Vector3 GetLookDir() {
        return gfx.up;
    }


    /// <summary>
    /// Gets what the ze look target will rotate too.
    /// </summary>
    /// <returns></returns>
    public Vector3 GetTargetLookDir() {
        return new Vector3(Mathf.Cos((targetEulerZ + 90f) * Mathf.Deg2Rad), 0,
            Mathf.Sin((targetEulerZ + 90f) * Mathf.Deg2Rad));
    }

    /// <summary>
    /// Gets the z euler rot of the target, does not take 90 removal into account.
    /// </summary>
    /// <returns></returns>
    public Vector3 GetTargetLookAngles() {
        return new Vector3(0, 0, targetEulerZ);
    }

    /// <summary>
    /// Sets a turn rot on the player to guide them towards a position.
    /// </summary>
    public void SetDesiredLookAt(Vector3 targetPos) {
        var diffDir = Globals.player.transform.position - targetPos;
            
        // Don't turn too fast.
        var eulerAngles = gfx.localRotation.eulerAngles;
            
        diffDir.y = 0;
        diffDir.Normalize();
        this.targetEulerZ = Mathf.Atan2(diffDir.z, diffDir.x) * Mathf.Rad2Deg + 90f;
        this.useSlowAnimTurn = true;
        gfx.localRotation = Quaternion.Euler(eulerAngles);
    }

    /// <summary>
    /// Returns if the player is on the ground or not.
    /// </summary>
    public bool IsOnGround => this.isOnGround;
    
    /// <summary>
    /// Moves with a pillar.
    /// </summary>
    /// <param name="m"></param>
    public void SetForcedCustomMovingGround(MovingGround m) {
        this.forcedCustomMovingGround = m;
    }

    public MovingGround GetCurrentMovingGround() {
        return currentMovingGround;
    }

    public Collider GetCurrentGroundCollider() {
        return currentGroundCollider;
    }

    public void SetTurnSlowRot(float t) {
        turnSlowRotTimer = t;
    }

    public void FreezePhysics() {
        isPhysicsFrozen = true;
    }

    public void UnFreezePhysics() {
        isPhysicsFrozen = false;
    }

    public bool IsPhysicsFrozen() {
        return isPhysicsFrozen;
    }
    
    public void Freeze() {
        isFrozen = true;
    }
    public void UnFreeze() {
        isFrozen = false;
    }
    
    public bool IsFrozen() {
        return isFrozen;
    }

    public void ForceStopAnim() {
        if (!Globals.player.IsStomping()) {
            if (PlayerInput.GetMoveInput().sqrMagnitude <= 0) {
                playerAnimation.PlayStopAnim();
                forceAnimTimer = 1 / 40.0f;
            }
        }
    }

    public float GetStunTimer() {
        return stunTimer;
    }
    
    public float GetRunningVsWalkFrac() {
        return runningVsWalkFrac;
    }

    public bool GetStompEventActive() {
        return stompEventActive;
    }

    public bool IsStomping() {
        return stompActive;
    }

    PlayerAnimation.StompType GetCurrentStompType() {
        for (int i = 0; i < iStompables.Length; i++) {
            if (iStompables[i] != null &&iStompables[i].GetStompType() == PlayerAnimation.StompType.fast) {
                return PlayerAnimation.StompType.fast;
            }
        }

        return PlayerAnimation.StompType.standard;
    }
    /// <summary>
    /// Sets stomp anim and changes sleep time.
    /// </summary>
    public void PlayerStompAnim() {
        
        var stompType = GetCurrentStompType();
        playerAnimation.SetStompTrigger(stompType);
        current_stompEventTimer = playerAnimation.GetStompEventTime(stompType);
        current_stompTotalTimer = playerAnimation.GetStompTotalTime(stompType);
        Stun(0.75f);
        stompActive = true;

        var isValid = false;
        
        for (int i = 0; i < iStompables.Length; i++) {
            if (iStompables[i] == null) {
                continue;
            }

            if (iStompables[i].AlwaysAllowForwardJumpingStomp()) {
                isValid = true;
                break;
            }
            
            var diff = ((iStompables[i] as MonoBehaviour).transform.position - Globals.player.transform.position);
            
            var dot = Vector3.Dot(GetLookDir(), diff.normalized);
            if (dot > 0.2f)
            {
                isValid = true; 
                break;
            }
        }

        if (isValid) {
            this.stompTargetVelocity = myRigidBody.velocity;
        }
        else {
            this.stompTargetVelocity = Vector3.zero;
        }

        UniverseEvent.Trigger(audioStomp, this);
    }

    public void SetPlayerInsideWarpPedestalArea(WarpPedestal pedestal) {
        this.atThisPedestal = pedestal;
        if (orbCarried != null) {
            var universe = orbCarried.GetUniverse();
            if (universe != null) {
                bool preload = pedestal != null;
                universe.PreloadIndirect(preload);
            }
        }
    }

    public WarpPedestal GetAtPedestal() {
        return this.atThisPedestal;
    }

    public void SetPlayerInsideWarpPointArea(WarpPoint warpPoint) {
        this.atThisWarpPoint = warpPoint;
    }

    public void SetPlayerOutsideWarpPointArea(WarpPoint warpPoint) {
        if (this.atThisWarpPoint == warpPoint) {
            this.atThisWarpPoint = null;
        }
    }

    public WarpPoint GetAtWarppoint() {
        return this.atThisWarpPoint;
    }

    public void SetCanStompUnfreeze(bool value) {
        canStompUnfreeze = value;
    }

    public void SetPlayerEnterBridgeArea(UniverseBridge bridge) {
        this.atThisBridge = bridge;
    }
    
    public void SetPlayerExitBridgeArea(UniverseBridge bridge) {
        if (this.atThisBridge == bridge) {
            this.atThisBridge = null;
        }
    }

    public UniverseBridge GetAtBridge() {
        return this.atThisBridge;
    }
    
    public void AddInsideStompable(iStompable iStompable) {
        for (int i = 0; i < iStompables.Length; i++) {
            if (iStompables[i] == iStompable) {
                #if DEBUG
                Debug.Log("Stompable already is on stack.");
                #endif
                return;
            }
        }

        for (int i = 0; i < iStompables.Length; i++) {
            if (iStompables[i] == null) {
                iStompables[i] = iStompable;
                iStompableCounter++;
                return;
            }
        }
    }

    public void ClearAllStompables(int tolorance = 0) {
        var c = 0;
        for (int i = 0; i < iStompables.Length; i++) {
            if (iStompables[i] != null) {
                iStompables[i] = null;
                c++;
            }
        }

        iStompableCounter = 0;
    }
    
    public int GetStompableCount()
    {
        return iStompableCounter;
    }
    
    /// <summary>
    /// Removes an object from the stomp stack.
    /// </summary>
    /// <param name="iStompable"></param>
    public void RemoveStompable(iStompable iStompable) {
        for (int i = 0; i < iStompables.Length; i++) {
            if (iStompables[i] == iStompable) {
                iStompableCounter--;
                iStompables[i] = null;
                return;
            }
        }
    }

    /// <summary>
    /// Returns true if the player is inside the stompable hitbox.
    /// </summary>
    public bool IsStompableOnList(iStompable iStompable) {
        for (int i = 0; i < iStompables.Length; i++) {
            if (iStompables[i] == iStompable) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the time until the stomp event should trigger the functionality.
    /// </summary>
    /// <returns></returns>
    public float GetTimeToStompEvent() {
        if (!stompActive) {
            return float.MaxValue;
        }

        return current_stompEventTimer - stompTimer;
    }

    bool ShowHover() {
        for (int i = 0; i < iStompables.Length; i++) {
            if (iStompables[i] != null) {
                if (iStompables[i].ShowHover()) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// If any objects are onthe stack and are stompable, return true.
    /// </summary>
    /// <returns></returns>
    public bool IsStompableEnabled() {
        for (int i = 0; i < iStompables.Length; i++) {
            if (iStompables[i] != null) {
                if (iStompables[i].IsStompEnabled()) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns if the stick is over the reset threshold.
    /// </summary>
    public bool InputIsOverMoveThreshold() {
        if (useRefactoredInput) {
            return playerInputVecThisFrame.magnitude > (0f);
        }
        return playerInputVecThisFrame.sqrMagnitude > (0.3f * 0.3f);
    }

    public void SetForcedStickDir(Vector2 stick) {
        forcedStickDir = stick;
        forcedStickActive = true;
    }

    public void StopForcedStick() {
        forcedStickActive = false;
    }

    public bool IsForcedStickActive() {
        return forcedStickActive;
    }

    public Vector2 GetForcedStickDir() {
        return forcedStickDir;
    }

    public void SetRunningVsWalkScale(float s) {
        runningVsWalkScale = s;
    }

    public void SetCustomSpeedScale(float s, float time = 0f) {
        customSpeedScaleDuration = time;
        customSpeedScaleTimer = 0;
        if (time == 0) {
            customSpeedScale = s;
            return;
        }

        customSpeedScaleTarget = s;
    }

    void DebugIStompables() {
        var count = 0;
        for (int i = 0; i < iStompables.Length; i++) {
            if (iStompables[i] != null) {
                count++;
            }
        }
    }

    public void SetStickScale(float s) {
        this.stickScale = s;
    }
    
    public float GetStickScale() {
        return this.stickScale;
    }

    public void SetCustomGravityStregth(float f) {
        customGravityStrength = f;
        customGravitySet = true;
    }

    public void ResetCustomGravity() {
        customGravitySet = false;
    }

    /// <summary>
    /// Gets if the player is jumping or not.
    /// </summary>
    public bool PlayerIsJumping => playerIsJumping;

    /// <summary>
    /// Called by animator scripts to set up handling for jumping physics.
    /// </summary>
    /// <param name="b"></param>
    public void SetPlayerIsJumping(bool b) {
        playerIsJumping = b;
        myRigidBody.velocity = Vector3.zero;
    }

    public void Stun(float s) {

        if (Cheat.cheatsEnabled) {
            // Check sprint
            if (Input.GetKey(KeyCode.LeftShift)) {
                return;
            }
        }
        
        if (this.stunTimer < s) {
            this.stunTimer = s;
        }
    }

    public void SetVelocity(Vector3 v) {
        myRigidBody.velocity = v;
    }

    public Vector3 GetVelocity() {
        if (myRigidBody == null) {
            return Vector3.zero;
        }
        
        if (currentMovingGround == null) {
            return myRigidBody.velocity;
        }

        return myRigidBody.velocity - currentMovingGround.velocity;
    }
}
