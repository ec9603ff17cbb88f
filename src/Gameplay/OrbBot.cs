/*
 * Drives a walking robot that follows the player or a custom target over a NavMesh while carrying
 * an orb container. It runs as a MiniStateMachine whose nested state classes each take over
 * position and animation in turn: follow, idle, jump pad, falling, burial and wake-up, receiver
 * docking, platform and transform riding, and a pit-tracking mode. Start wires up components,
 * registers every state and enters the first one. FixedUpdate probes for movers and ground, adds
 * gravity and forces platform riding, while UpdateMovement and the leg IK in LateUpdate shape the
 * visible body. Public methods let other scripts switch states, and orb container events drive
 * audio parameters and the lid light.
 */
using System;
using Gameplay.StateMachine;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using System.Linq;

namespace Gameplay
{
    /// <summary>
    /// The generic argument makes each nested state see this bot as stateMachine, so the states
    /// read and write its private fields (agent, rigidbody, mover, flags) directly and switch each
    /// other through ChangeState.
    /// </summary>
    public class OrbBot : MiniStateMachine<OrbBot>
    {
        /// <summary>
        /// Found in Start with GetComponentInChildren; states, audio hooks and lid handling use it
        /// without a null check.
        /// </summary>
        private OrbContainer _orbContainer;
        public OrbContainer orbContainer
        {
            get { return _orbContainer; }
        }

        public Collider   bodyCollider;
        private Rigidbody _rigidBody;
        public Rigidbody Rigidbody
        {
            get { return _rigidBody; }
        }

        /// <summary>
        /// Resolved from the layer named "Orb" in Start and assigned to the body collider's object
        /// there.
        /// </summary>
        private int       _orbLayer;
        private Vector3[] _legsLocalStartPos;

        /// <summary>
        /// Distance at which Idle starts following and Follow drops back to Idle;
        /// FollowCustomTarget overwrites it with its stopping distance, and the new value stays for
        /// later player following too.
        /// </summary>
        public  float              trackMinimumThreshold = 3f;
        private NavMeshAgent       _navMeshAgent;
        /// <summary>
        /// Sphere-cast buffer shared by OnMoverCheck and OnGroundCheck; each check refills it
        /// before reading, and its three slots cap how many hits either check can see.
        /// </summary>
        private RaycastHit[]       _rayHits = new RaycastHit[3];
        /// <summary>
        /// Per-foot ray buffer for UpdateLegs, so at most two ground hits under each foot are
        /// compared.
        /// </summary>
        private RaycastHit[]       _groundHits = new RaycastHit[2];
        public  LayerMask          groundLayer;
        public  LayerMask          moverLayer;
        /// <summary>
        /// Written by OnGroundCheck and JumpPadPush; while it is false, FixedUpdate removes extra
        /// vertical speed every physics step.
        /// </summary>
        private bool               _onGround     = false;
        private Collider           groundCollider;
        private bool               _onMover = false;
        /// <summary>
        /// Refreshed by OnMoverCheck each physics step; FixedUpdate and PlatformMoving read its
        /// velocity.
        /// </summary>
        private MovingGround       _movingGround;
        protected readonly int     AnimatorSpeed                                     = Animator.StringToHash("Speed");

        public bool OnGround
        {
            get { return _onGround; }
        }

        public GameObject changeThisObjectLayerToDefaultWhenSlottedIn;
        /// <summary>
        /// idleIfNoOrb sends Follow back to Idle while the container holds no orb;
        /// dontRequireOrbToFollow and forceHasOrbBoolToTrue let Idle start following without a
        /// fully placed orb; forceMinimumYEqualOne pins the container's minimumYDist to 1 while
        /// idle.
        /// </summary>
        public bool       idleIfNoOrb;
        public bool       dontRequireOrbToFollow;
        public Transform  customFollowTransform;
        public bool       forceHasOrbBoolToTrue;
        public bool       forceMinimumYEqualOne;

        [Header("Animation")] public Animator animator;

        /// <summary>
        /// Fraction of the ground-normal tilt applied to the animator transform by UpdateMovement:
        /// 0 keeps the model upright, 1 matches the slope fully.
        /// </summary>
        [SerializeField] private float     slopeAlignAmount;

        /// <summary>
        /// Read only by TransformMoving, which eases its offset at 0.25 × this value units per
        /// second.
        /// </summary>
        [SerializeField] private float     moveSpeed;
        /// <summary>
        /// Gates both the solver setup in Start and the per-frame foot placement in UpdateLegs.
        /// </summary>
        [SerializeField] private bool      useIkLimbs;

        [SerializeField] private IKLimb[] ikLimbs;

        /// <summary>
        /// One leg's IK setup: the target is placed on the ground each LateUpdate, the end joint is
        /// the foot it is measured from, and the pole guides the bend. Start fills the hidden
        /// fields, taking the end joint's grandparent as firstJointTransform and adding a
        /// FastIKFabric to the end joint as ikScript.
        /// </summary>
        [Serializable]
        protected class IKLimb
        {
            public Transform         targetTransform;
            public Transform         endJointTransform;
            public Transform         poleVectorTransform;
            [HideInInspector]public FastIKFabric     ikScript;
            [HideInInspector]public Transform firstJointTransform;
        }

        private int _currentCheckLeg;

        public AnimationCurve longLegDownDampingCurve;
        public AnimationCurve longLegUpDampingCurve;

        /// <summary>
        /// Read once by Start: when true the bot enters no state, frees its rigidbody constraints
        /// and disables the agent and this component. StartAttachedToTransporter sets it, so that
        /// call has to come before Start for the flag to matter.
        /// </summary>
        [HideInInspector]
        public bool startAttachedToTransporter;
        /// <summary>
        /// startBuried makes Buried the first state instead of Idle; inside Buried,
        /// nestWakeUpSequence picks WakeUpInNest over WakeUp, and wokenExternally stops Buried from
        /// waking on its own.
        /// </summary>
        public bool startBuried;
        public bool nestWakeUpSequence;
        public bool wokenExternally;

        /// <summary>
        /// Set by GotoReceiver or SetLoad_AttachedToKeyHole; the docking states cast it to
        /// OrbRobotKeyHole, so it has to be one whenever those states run.
        /// </summary>
        private IRobotReceiver _orbRobotReceiver;

        /// <summary>
        /// onAttached fires once, when AttachToReceiver hands the bot to its receiver; OnWakeUp
        /// fires from the OnEnter of both wake-up states.
        /// </summary>
        public Action onAttached;
        public Action OnWakeUp;

        public GameObject placeHolderLid;
        public AnimationCurve closeLidCurve;
        private float      _closeLidTimer;    // -1 = not playing
        private Quaternion _lidStartRotation;
        private Quaternion _lidTargetRotation;
        /// <summary>
        /// Last value passed to SetClosedLidState, compared so the open or close animation plays
        /// only when the state changes.
        /// </summary>
        private bool       _lidState;
        /// <summary>
        /// Kept current through the container's attach and release events so the lid can switch
        /// this orb's volume light.
        /// </summary>
        private Orb        _orb;

        public bool debugMe;

        public UniverseEvent footstepEvent;

        [RuntimeInfo]
        private string EditorInfo()
        {
            return GetEditorInfo();
        }


        // ------------------ STATES -----

        [Header("States")] [SerializeField] protected Follow               followState;
        /// <summary>
        /// Each state object is serialized so its tuning shows in the Inspector; Start registers
        /// all of them with AddState and ChangeState&lt;T&gt; switches between them by type.
        /// </summary>
        [SerializeField]                    protected PathBlocked          pathBlockedState;
        [SerializeField]                    protected Idle                 idleState;
        [SerializeField]                    protected PlatformMoving       platformMoving;
        [SerializeField]                    protected JumpPadPush          jumpPadPush;
        [SerializeField]                    protected GotoRobotReceiver    gotoRobotReceiver;
        [SerializeField]                    protected AttachToReceiver     attachToReceiver;
        [SerializeField]                    protected FallFromTransversiumBridge fallFromTransversiumBridge;
        [SerializeField]                    protected Buried               buried;
        [SerializeField]                    protected WakeUp               wakeUp;
        [SerializeField]                    protected WakeUpInNest         wakeUpInNest;
        [SerializeField]                    protected Deactivated          deactivated;
        [SerializeField]                    protected TransformMoving      transformMoving;
        [SerializeField]                    protected CloakBlockMoving     cloakBlockMoving;
        [SerializeField]                    protected TwoCloakBlocksPit    twoCloakBlocksPit;

        [Space]
        public RumbleSettings rumbleWakeUp;
        public RumbleSettings rumbleAttachToReceiver;
        
        [Header("----- Audio -----")]
        public AudioSourceController audFootImpactAudio;
        /// <summary>
        /// Created in Start on the footstep source; SetGroundCollider relabels it whenever the
        /// surface material under the bot changes.
        /// </summary>
        private AudioParameter paramFootImpactMaterial;

        [Space(10)]
        public AudioSourceController audWakeUpAudio;
        public bool dontPlayWakeUpAudio;

        [Space(10)]
        public UniverseEvent evtWakeUp;
        
        [Space(10)]
        public AudioSourceController audLandAudio;
        /// <summary>
        /// The four orb_carried parameters are set to 1 on the container's put-down event and to 0
        /// on its pick-up event, so land and launch sounds vary with whether an orb is carried.
        /// </summary>
        private AudioParameter paramLandOrbCarried;

        public AudioSourceController audLaunch;
        private AudioParameter paramLaunchOrbCarried;

        public AudioSourceController audLaunchLand;
        private AudioParameter paramLaunchLandOrbCarried;

        public AudioSourceController audWaterLand;
        private AudioParameter paramWaterLandOrbCarried;

        [FormerlySerializedAs("audNoOrbIdle")] public AudioSourceController audStopWalk;
        [FormerlySerializedAs("audReceiveOrb")] public AudioSourceController audStartWalk;

        public AudioSourceController audGotoReceiver;
        public AudioSourceController audJumpToBotHole;
        public AudioSourceController audInBotHole;
        public AudioSourceController audRemoveOrb;
        public AudioSourceController audReceiveOrb;
        /// <summary>
        /// Set to 1 when the bot docks into a Transporter keyhole.
        /// </summary>
        private AudioParameter isBotHiddenParam;

        public AudioSourceController audSpeakGeneral;

        /// <summary>
        /// Material-to-label table taken from AudioGlobals once in Start; it stays null if no
        /// AudioGlobals instance exists then, and GetParameterName then always returns an empty
        /// label.
        /// </summary>
        private AudioMaterialSelector.MaterialParameter[] materialParameters;
        public AudioMaterial.Material defaultAudioMaterial = AudioMaterial.Material.Concrete;
        /// <summary>
        /// Last surface material pushed to the footstep parameter; FallFromTransversiumBridge also
        /// reads it to choose the water landing sound.
        /// </summary>
        private AudioMaterial.Material currentAudioMaterial;
        
        public bool IsInGoToReceiverState()
        {
            return GetCurrentState() is GotoRobotReceiver;
        }

        public bool OrbBotIsAttachedToReceiver()
        {
            return GetCurrentState() is AttachToReceiver;
        }

        public bool IsInJumpingState()
        {
            return GetCurrentState() is JumpPadPush;
        }

        private static readonly int AnimatorForward = Animator.StringToHash ("Forward");
        private static readonly int AnimatorRight   = Animator.StringToHash("Right");
        
        /// <summary>
        /// Resolves the surface's AudioMaterial, falling back to defaultAudioMaterial for a null
        /// collider or one without the component, and relabels the footstep parameter only when the
        /// material differs from the last one. Example: moving from an untagged collider onto one
        /// marked Water relabels once, and further Water colliders cause no call. The collider
        /// reference is stored either way.
        /// </summary>
        private void SetGroundCollider(Collider nextGroundCollider)
        {
            var audMaterial = defaultAudioMaterial;

            if (ObjectUtils.HasObjectValue(nextGroundCollider))
            {
                var nextAudMaterial = nextGroundCollider.GetComponent<AudioMaterial>();
                if (ObjectUtils.HasObjectValue(nextAudMaterial))
                {
                    audMaterial = nextAudMaterial.material;
                }
            }
            
            if (audMaterial != currentAudioMaterial)
            {
                string nextMaterial = GetParameterName(audMaterial);
                paramFootImpactMaterial.SetByLabel(nextMaterial);
                currentAudioMaterial = audMaterial;
            }
         
            groundCollider = nextGroundCollider;
        }

        /// <summary>
        /// The velocity is handed to the state before the switch because JumpPadPush.OnEnter copies
        /// it into the rigidbody.
        /// </summary>
        public void JumpPadJump(Vector3 velocity)
        {
            jumpPadPush.SetJumpVelocity(velocity);
            ChangeState<JumpPadPush>();
        }


        
        /// <summary>
        /// While set, UpdateMovement tilts toward the direction halfway between the ground normal
        /// and straight up instead of the raw normal.
        /// </summary>
        private bool groundNormalForcedSmooth;
        public void StartForceGroundNormalSmooth()
        {
            groundNormalForcedSmooth = true;
        }

        public void StopForceGroundNormalSmooth()
        {
            groundNormalForcedSmooth = false;
        }
        
        /// <summary>
        /// Tilts the visual model toward the ground and feeds the animator's Forward and Right
        /// blend values. A ray from 1 unit above the bot searches 5 units down; without a hit the
        /// target is the current rotation and the angle 0. The rotation used is the upright pose
        /// blended toward the slope by slopeAlignAmount, eased in at deltaTime × 5 per call. States
        /// call this with their own velocity; passing Vector3.zero still updates the tilt but
        /// zeroes both blend values.
        /// </summary>
        public void UpdateMovement(Vector3 moveVelocity)
        {
            var rotationTarget = animator.transform.rotation;

            var ray = new Ray(transform.position + Vector3.up * 1f, Vector3.down);
            float angle = 0f;
            Physics.Raycast(ray, out RaycastHit hit, 5f, groundLayer);
            if (hit.collider != null)
            {
                rotationTarget = Quaternion.FromToRotation(Vector3.up, hit.normal);
                angle = Vector3.Angle(Vector3.up, hit.normal);
                
                Debug.DrawRay(hit.point, hit.normal * 10f);
            }

            
            if (groundNormalForcedSmooth)
            {
                // Without a ray hit the normal is zero, so the average is straight up and the
                // target stays upright; with a 40° slope normal the averaged direction sits 20°
                // from vertical.
                var forcedSmoothNormal = ((hit.normal + Vector3.up) * 0.5f).normalized;
                rotationTarget = Quaternion.FromToRotation(Vector3.up, forcedSmoothNormal);
                angle          = Vector3.Angle(Vector3.up, forcedSmoothNormal);
            }
            
            // Turns the slope angle into a gain on the blend values below: 0° gives 1, 45° gives
            // 0.8, and 90° gives 0.6 because the value goes negative past 45°.
            float smoothness = 1f - (angle / 45f) * 1f;
            animator.transform.rotation = Quaternion.Lerp(animator.transform.rotation, Quaternion.Lerp(Quaternion.Euler(0f, 0f, 0f), rotationTarget, slopeAlignAmount), Time.deltaTime * 5f);

            // Velocity is projected on the root transform's flat forward and right axes, not on
            // the tilted animator transform.
            var forwardMove = Vector3.Dot(transform.forward, moveVelocity);
            var rightMove   = Vector3.Dot(transform.right, moveVelocity);
            
            animator.SetFloat(AnimatorForward, forwardMove * (smoothness * 0.2f + 0.8f));
            animator.SetFloat(AnimatorRight,   rightMove * (smoothness * 0.2f + 0.8f));
        }

        /// <summary>
        /// Ignored once SetLoad_AttachedToKeyHole has placed the bot in a socket. If the bot is
        /// already heading to a receiver, only the receiver reference changes: distance checks and
        /// path refreshes use the new one, while the keyhole captured on entry, the keyhole type
        /// and the wait flag keep their old values.
        /// </summary>
        public void GotoReceiver(IRobotReceiver orbRobotReceiver, OrbRobotKeyHole.KeyHoleType keyHoleType , bool waitForPlayer = false)
        {
            
            if (_loadAttachedToKeyHole)
            {
                return;
            }
            
            _orbRobotReceiver = orbRobotReceiver;
            if (GetCurrentState() is GotoRobotReceiver)
            {
                return;
            }

            ChangeState<GotoRobotReceiver>();
            
            // Both values are stored after the switch; the wait flag is read only in
            // GotoRobotReceiver.OnUpdate and the type only when AttachToReceiver is entered later.
            attachToReceiver.SetKeyHoleType(keyHoleType);
            gotoRobotReceiver.SetWaitForPlayer(waitForPlayer);
        }
        
        /// <summary>
        /// Snaps the bot to its docked transporter pose: the side-specific final pose plays, an
        /// Update(0) applies it at once, and the bot is parented to the keyhole's attach target at
        /// zero local offset. The flag it sets makes Start skip the initial state and disable this
        /// component.
        /// </summary>
        public void StartAttachedToTransporter(OrbRobotKeyHole keyHole)
        {
            startAttachedToTransporter = true;
            
            animator.Play(keyHole.transporterLeftSide ? "TransporterAttachLeft_FinalPos" : "TransporterAttachRight_FinalPos");
            
            animator.SetFloat("RetractAntennas", 1f);
            animator.Update(0f);
            
            transform.parent = keyHole.robotAttachTarget;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }

        

        public void FollowTarget()
        {
            ChangeState<Follow>();
        }

        public void WakeUpBot()
        {
            ChangeState<WakeUp>();
        }

        /// <summary>
        /// The animation plays only on a change, but the orb's volume light and the container's
        /// disablePickUp follow every call: closing turns the light off and blocks pickup, opening
        /// does the reverse.
        /// </summary>
        public void SetClosedLidState(bool state)
        {
            if (_lidState != state)
            {
                animator.Play(state ? "Close" : "Open");
            }
            
            if (_orb != null)
            {
                _orb.GetOrbVisuals().SetVolumeLightActive(!state, 0.25f);
            }
            
            _orbContainer.disablePickUp = state;
            _lidState = state;
        }

        public bool GetLidState()
        {
            return _lidState;
        }

        #region Legs IK Code

        /// <summary>
        /// Plants each foot after animation: the IK target starts at the animated foot, is moved
        /// onto the nearest ground below it, and the solver then runs. Exactly four limbs are
        /// processed, so ikLimbs needs at least four entries whenever useIkLimbs is on.
        /// </summary>
        public void UpdateLegs()
        {
            if (!useIkLimbs)
            {
                return;
            }
            for (int limbIndex = 0; limbIndex < 4; limbIndex++)
            {
                var limb = ikLimbs[limbIndex];

                limb.targetTransform.position = limb.endJointTransform.position;
                var ray = new Ray();
                // The ray starts 2 units above the foot and reaches 3 units, so ground from 2
                // above to 1 below the foot is found.
                ray.origin    = limb.targetTransform.position + Vector3.up * 2f;
                ray.direction = Vector3.down;
                var hitCount = Physics.RaycastNonAlloc(ray, _groundHits, 3f, groundLayer);

                
                
                if (hitCount > 0)
                {
                    RaycastHit hit   = default;
                    // The start value of 5 exceeds the 3-unit ray, so any hit qualifies and the
                    // loop keeps the closest of the buffered hits.
                    float      lastY = 5f;
                    for (int i = 0; i < hitCount; i++)
                    {
                        var currentHit = _groundHits[i];
                        if (currentHit.distance < lastY)
                        {
                            lastY = currentHit.distance;
                            hit   = currentHit;
                        }
                    }
                    
                    if (hit.collider != null)
                    {
                        float angle  = Vector3.Angle(Vector3.up, hit.normal);
                        float offset = hit.point.y - transform.position.y;
                        if (offset < 0f)
                        {
                            limb.targetTransform.position -= (hit.point - transform.position).normalized * longLegDownDampingCurve.Evaluate(Mathf.Abs(angle)) * Mathf.Abs(offset);
                        }
                        else
                        {
                            limb.targetTransform.position -= (hit.point - transform.position).normalized * longLegUpDampingCurve.Evaluate(Mathf.Abs(angle) * Mathf.Abs(offset));
                        }

                        // The target ends at the hit point raised by the foot's local height
                        // relative to the animator transform.
                        var localPoint = animator.transform.InverseTransformPoint(limb.endJointTransform.position);
                        limb.targetTransform.position = hit.point + new Vector3(0f, localPoint.y, 0f);
                    }
                }

                // The solver runs even when no ground was hit, in which case the target simply
                // sits on the animated foot position.
                limb.ikScript.ResolveIK();
            }

            
        }

        /// <summary>
        /// Casts from 2 units above the bot over 10 units, reaching 8 below it; returns
        /// Vector3.zero, not the bot's position, when nothing is hit. Buried, both wake-up states
        /// and SetActiveState use the result.
        /// </summary>
        public Vector3 GetGroundPosition()
        {
            var pos = Vector3.zero;
            if (Physics.Raycast(transform.position + Vector3.up * 2f, Vector3.down, out RaycastHit hit, 10f, groundLayer))
            {
                pos = hit.point;
                DebugUtils.DrawCross(pos, Vector3.up, 1f, Color.red);
            }

            return pos;
        }

        #endregion

        public Vector3 GetRigidbodyVelocity()
        {
            return _rigidBody.velocity;
        }

        public bool InInJumpPadState()
        {
            return GetCurrentState() is JumpPadPush;
        }

        public bool IsFallFromTransversiumBridgeState()
        {
            return GetCurrentState() is FallFromTransversiumBridge;
        }
        
        
        /// <summary>
        /// Runs in this order: components, rigidbody and orb layer, the agent set to plan without
        /// moving the transform, IK solvers, registration of every state, the first state, then
        /// audio parameters and container event handlers.
        /// </summary>
        private void Start()
        {
            _orbContainer = GetComponentInChildren<OrbContainer>();
            _rigidBody = GetComponent<Rigidbody>();
            // The body stays kinematic except inside JumpPadPush, which turns physics on for the
            // flight and off again when the state ends.
            _rigidBody.isKinematic = true;
            _orbLayer = LayerMask.NameToLayer("Orb");
            bodyCollider.gameObject.layer = _orbLayer;
            placeHolderLid.SetActive(false);
            
            _navMeshAgent = GetComponent<NavMeshAgent>();
            // With both updates off the agent only simulates; Follow and GotoRobotReceiver copy
            // its nextPosition into the transform themselves.
            _navMeshAgent.updatePosition = false;
            _navMeshAgent.updateRotation = false;
            
            _lidStartRotation = placeHolderLid.transform.rotation;
            _lidTargetRotation = Quaternion.Euler(0, 0, 0);


            if (useIkLimbs)
            {
                foreach (var t in ikLimbs)
                {
                    // The solver's first joint is taken two parents above the end joint, so each
                    // leg is expected to be a three-bone chain.
                    t.firstJointTransform = t.endJointTransform.parent.parent;
                    t.ikScript = t.endJointTransform.gameObject.AddComponent<FastIKFabric>();
                    t.ikScript.Target = t.targetTransform;
                    t.ikScript.Pole = t.poleVectorTransform;
                    t.ikScript.Iterations = 3;
                    t.ikScript.SnapBackStrength = 0.3f;
                }
            }

            // All fifteen serialized states are registered before the first ChangeState below,
            // including those reached only through public methods.
            AddState(followState, this);
            AddState(idleState, this);
            AddState(platformMoving, this);
            AddState(jumpPadPush, this);
            AddState(pathBlockedState, this);
            AddState(gotoRobotReceiver, this);
            AddState(attachToReceiver, this);
            AddState(fallFromTransversiumBridge, this);
            AddState(buried, this);
            AddState(wakeUp, this);
            AddState(wakeUpInNest, this);
            AddState(deactivated, this);
            AddState(transformMoving, this);
            AddState(cloakBlockMoving, this);
            AddState(twoCloakBlocksPit, this);

            // With startAttachedToTransporter set, no state is entered and this component disables
            // itself, leaving the pose from StartAttachedToTransporter as it is; otherwise the bot
            // starts Buried or Idle.
            if (!startAttachedToTransporter)
            {
                if (startBuried)
                {
                    ChangeState<Buried>();
                }
                else
                {
                    ChangeState<Idle>();
                }
            }
            else
            {
                _rigidBody.constraints = RigidbodyConstraints.None;
                _rigidBody.interpolation = RigidbodyInterpolation.None;

                _navMeshAgent.enabled = false;
                enabled          = false;
            }

            // Makes the animator keep its current state when its object is disabled, as
            // SetGFXActive(false) does.
            animator.keepAnimatorStateOnDisable = true;

            paramLandOrbCarried          = new AudioParameter(audLandAudio, "orb_carried", this);
            paramLaunchOrbCarried        = new AudioParameter(audLaunch, "orb_carried", this);
            paramLaunchLandOrbCarried    = new AudioParameter(audLaunchLand, "orb_carried", this);
            paramWaterLandOrbCarried     = new AudioParameter(audWaterLand, "orb_carried", this);
            isBotHiddenParam                 = new AudioParameter(audReceiveOrb, "orb_bot_hidden", this);

            // All four start at 0, the same values the pick-up event sets.
            paramLandOrbCarried.Set(0);
            paramLaunchOrbCarried.Set(0);
            paramLaunchLandOrbCarried.Set(0);
            paramWaterLandOrbCarried.Set(0);

            if (AudioGlobals.instance != null)
            {
                materialParameters = AudioGlobals.instance.GetMaterialParameters();
            }
            // The footstep parameter starts on the default material's label and
            // currentAudioMaterial matches it, so SetGroundCollider relabels only for a different
            // surface.
            paramFootImpactMaterial = new AudioParameter (audFootImpactAudio, "material_type", this);
            currentAudioMaterial = defaultAudioMaterial;
            var nextMaterial = GetParameterName(currentAudioMaterial);
            paramFootImpactMaterial.SetByLabel(nextMaterial);

            
            // Footstep impacts are played when footstepEvent fires, not from the movement code.
            footstepEvent.TryAddHandler(HandleFootstep);


            _orbContainer.orbPutDownEvent += OrbPutDownEvent;
            _orbContainer.orbPickUpEvent += OrbPickUpEvent;

            _orbContainer.onAttachOrb  += OnOrbAttached;
            _orbContainer.onReleaseOrb += OnOrbRelease;
        }
        
        private void OnDestroy()
        {
            _orbContainer.onAttachOrb  -= OnOrbAttached;
            _orbContainer.onReleaseOrb -= OnOrbRelease;
        }

        /// <summary>
        /// Handles the container's pick-up event: the four orb_carried parameters return to 0 and
        /// the removal sound plays.
        /// </summary>
        private void OrbPickUpEvent()
        {
            paramLandOrbCarried.Set(0);
            paramLaunchOrbCarried.Set(0);
            paramLaunchLandOrbCarried.Set(0);
            paramWaterLandOrbCarried.Set(0);
            
            Audio.Play(audRemoveOrb, this);
        }

        /// <summary>
        /// Handles the put-down event: the parameters go to 1, and the receive sound is skipped
        /// while Buried, where the placed orb is what wakes the bot.
        /// </summary>
        private void OrbPutDownEvent()
        {
            paramLandOrbCarried.Set(1);
            paramLaunchOrbCarried.Set(1);
            paramLaunchLandOrbCarried.Set(1);
            paramWaterLandOrbCarried.Set(1);
            
            if(GetCurrentState() is Buried)
                return;
            
            Audio.Play(audReceiveOrb, this);
        }

        /// <summary>
        /// One distance drives both trackMinimumThreshold and the agent's stopping distance, so the
        /// agent brakes where Follow hands over to Idle.
        /// </summary>
        public void FollowCustomTarget(Transform targetTransform, float stoppingDistance = 2f)
        {
            customFollowTransform  = targetTransform;
            trackMinimumThreshold  = stoppingDistance;
            _navMeshAgent.stoppingDistance = stoppingDistance;
            ChangeState<Follow>();
        }

        private void HandleFootstep(UnityEngine.Object source, UnityEngine.Object evtid )
        {
            Audio.Play(audFootImpactAudio, this);
        }
        
        
        
        /// <summary>
        /// Linear search where the first matching entry wins; an empty label comes back when the
        /// table is missing or has no entry for the material.
        /// </summary>
        private string GetParameterName(AudioMaterial.Material material)
        {
            if (materialParameters != null)
            {
                for (int i = 0, len = materialParameters.Length; i < len; i++)
                {
                    if (materialParameters[i].material == material)
                    {
                        return materialParameters[i].parameterName;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Skipped while rising, so _onGround and the ground collider keep their last values during
        /// an ascent. A radius-1 sphere starting 1 unit above the bot sweeps 1.1 units down, and
        /// the first buffered hit with a transform becomes the ground collider. When the cast hits
        /// nothing the collider becomes null while _onGround keeps its previous value.
        /// </summary>
        private void OnGroundCheck()
        {
            if (_rigidBody.velocity.y > 0f)
            {
                return;
            }

            var hitCount = Physics.SphereCastNonAlloc(new Ray(transform.position + Vector3.up * 1f, Vector3.down), 1f,
                _rayHits, 1.1f, groundLayer);

            Collider nextGroundCollider = null;

            
            if (hitCount > 0)
            {
                for (int i = 0; i < hitCount; i++)
                {
                    var hit = _rayHits[i];
                    if (hit.transform != null)
                    {
                        nextGroundCollider = hit.collider;
                        _onGround = true;
                        break;
                    }
                    _onGround = false;
                }
            }


            // Audio is relabelled only when the surface collider actually changes.
            if (nextGroundCollider != groundCollider)
            {
                SetGroundCollider(nextGroundCollider);
            }
        }

        private void OnMoverCheck()
        {
            // Movers are searched up to 4 units below with a radius-1 sphere. When nothing is hit,
            // the mover reference is cleared.
            var hitCount = Physics.SphereCastNonAlloc(new Ray(transform.position + Vector3.up, Vector3.down), 1f,
                _rayHits, 4f, moverLayer);
            if (hitCount == 0)
            {
                _onMover = false;
                _movingGround = null;
                return;
            }

            for (int i = 0; i < hitCount; i++)
            {
                var hit = _rayHits[i];
                if (hit.collider != null)
                {
                    _onMover = true;
                    // The MovingGround is searched from the hit transform down through its
                    // children, so it can be null even when a mover-layer collider was hit;
                    // PlatformMoving treats null as the end of the ride.
                    _movingGround = hit.transform.GetComponentInChildren<MovingGround>();
                    break;
                }

                _onMover = false;
                _movingGround = null;
            }

        }

        /// <summary>
        /// Order: base state update, mover probe, ground probe, then gravity and the platform
        /// switch, so both use this step's probe results. Off the ground, 9.81 × 2.25 ≈ 22.1 units
        /// per second squared are taken from vertical speed.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            OnMoverCheck();
            OnGroundCheck();

            if (!_onGround)
            {
                var vel = _rigidBody.velocity;
                vel.y        = vel.y - 9.81f * Time.deltaTime * 2.25f;
                _rigidBody.velocity = vel;
            }

            // Any nonzero mover speed forces PlatformMoving from whatever state is active while
            // this component is enabled; PlatformMoving itself leaves once that speed is 0.05 or
            // less.
            if (_movingGround != null && _movingGround.velocity.magnitude > 0f && !(GetCurrentState() is PlatformMoving))
            {
                ChangeState<PlatformMoving>();
            }
        }

        /// <summary>
        /// True when the player is within the container's reach and facing the bot horizontally.
        /// The flattened player-to-bot direction is dotted with the player's look direction: beyond
        /// 2 units (squared length 4) the dot must exceed 0, within 90°; closer it must exceed
        /// −0.25, about 104°.
        /// </summary>
        public bool IsFacingOrbBot()
        {
            if (!orbContainer.PlayerIsWithinDistance())
            {
                return false;
            }

            var relativePos = transform.position - Globals.player.transform.position;
            var relativeLen = relativePos.sqrMagnitude;
            relativePos =  relativePos.Flattened();
            relativePos.Normalize();
            float difRequirement = 0f;
            if (relativeLen < 4f)
            {
                difRequirement = -0.25f;
            }
            
            return Vector3.Dot(relativePos.Flattened(), Globals.player.GetTargetLookDir()) > difRequirement;
        }

        /// <summary>
        /// Advances the placeholder lid while _closeLidTimer is not −1: the curve is sampled over
        /// 0.5 seconds between the start and target rotations, and the timer returns to −1 after
        /// that. Example: 0.25 s in samples the curve at 0.5.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (_closeLidTimer > -1)
            {
                _closeLidTimer += Time.deltaTime;
                placeHolderLid.transform.localRotation =
                    Quaternion.Lerp(_lidStartRotation, _lidTargetRotation, closeLidCurve.Evaluate(_closeLidTimer / 0.5f));

                if (_closeLidTimer / 0.5f > 1)
                {
                    _closeLidTimer = -1;
                }
            }
        }

        /// <summary>
        /// Legs are solved here, after the animator has posed the body this frame.
        /// </summary>
        private void LateUpdate()
        {
            UpdateLegs();
        }

        

        #region Fall From Transversium Bridge
        /// <summary>
        /// Guarded so repeated calls do not restart the fall from its current mid-air position.
        /// </summary>
        public void StartFallFromTransversiumBridge()
        {
            if (!(GetCurrentState() is FallFromTransversiumBridge))
            {
                ChangeState<FallFromTransversiumBridge>();
            }
        }

        /// <summary>
        /// Scripted fall with the agent off: the position follows fallCurve from the start to just
        /// above the ground below at 0.1 seconds per unit of distance, then a landing sound plays
        /// and Follow takes over.
        /// </summary>
        [Serializable]
        protected class FallFromTransversiumBridge : MiniStateBase<OrbBot>
        {
            private Vector3 _startPosition;
            private Vector3 _endPosition;
            public LayerMask groundLayer;

            public AnimationCurve fallCurve;
            private float         _fallDuration;

            public override void OnEnter()
            {
                stateMachine._navMeshAgent.enabled = false;
                _startPosition                     = transform.position;

                // With no ground hit within 10 units, the bot falls the full ray length below its
                // start.
                if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, 10f, groundLayer))
                {
                    _endPosition   = hit.point + Vector3.up * 0.5f;
                    // Example: ground 6.5 units below gives an end point 0.5 above it, 6 units
                    // away, so the fall lasts 0.6 seconds.
                    _fallDuration = Vector3.Distance(_startPosition, _endPosition) * 0.1f;
                }
                else
                {
                    _endPosition  = _startPosition + Vector3.down * 10f;
                    _fallDuration = 10f * 0.1f;
                }

                // The inactive fall animation is used when the container holds no orb.
                stateMachine.animator.CrossFadeInFixedTime(stateMachine.orbContainer.GetOrb() == null ? "FallInactive" : "Fall", 0.05f);
            }

            public override void OnUpdate(float stateTime)
            {
                transform.position = Vector3.Lerp(_startPosition, _endPosition, fallCurve.Evaluate(stateTime / _fallDuration));
                if (stateTime / _fallDuration >= 1f)
                {
                    // currentAudioMaterial comes from the most recent ground check in FixedUpdate.
                    if (stateMachine.currentAudioMaterial == AudioMaterial.Material.Water)
                    {
                        Audio.Play(stateMachine.audWaterLand, stateMachine);
                    }
                    else
                    {
                        Audio.Play(stateMachine.audLandAudio, stateMachine);
                    }
                    
                    stateMachine.ChangeState<Follow>();
                }
            }
        }

        #endregion

        #region Goto Robot Receiver State

        /// <summary>
        /// Walks the bot to the receiver's dock: along the NavMesh from far away, sliding straight
        /// inside 2 units, and handing over to AttachToReceiver inside 1.25 units. The lid is
        /// closed on entry so the orb cannot be taken on the way, and the bot can pause for a
        /// player who has fallen behind.
        /// </summary>
        [Serializable]
        protected class GotoRobotReceiver : MiniStateBase<OrbBot>
        {
            public AnimationCurve  closeLidCurve;

            private NavMeshAgent _navMeshAgent;
            /// <summary>
            /// Time of the last destination refresh; paths are refreshed at most every 0.25
            /// seconds.
            /// </summary>
            private float        _lastPathCheck;

            private bool _waitForPlayer;
            private bool _isWaiting;

            public override void OnInit()
            {
                _navMeshAgent = stateMachine._navMeshAgent;
            }

            public void SetWaitForPlayer(bool state)
            {
                _waitForPlayer = state;
            }

            /// <summary>
            /// The agent is slowed toward 2 near the dock, so the configured speed is saved in
            /// _startSpeed; the receiver is cast to OrbRobotKeyHole here and its socket starts
            /// opening.
            /// </summary>
            public override void OnEnter()
            {
                Audio.Play(stateMachine.audGotoReceiver, stateMachine);
                stateMachine.animator.CrossFadeInFixedTime("Walk", 0.1f);
                _navMeshAgent.enabled = true;
                _navMeshAgent.SetDestination(stateMachine._orbRobotReceiver.GetRobotDockPosition());
                stateMachine.SetClosedLidState(true);
                stateMachine._orbContainer.disablePickUp = true;
                // A small stopping distance lets the agent get close to the dock;
                // FollowCustomTarget may have left a larger one.
                _navMeshAgent.stoppingDistance           = 0.15f;
                _startSpeed                              = _navMeshAgent.speed;

                _keyHole = (OrbRobotKeyHole)stateMachine._orbRobotReceiver;
                _keyHole.socketAnimator.Play("Opening");
            }

            /// <summary>
            /// Acts only on a change: waiting disables the agent, zeroes the movement blend and
            /// idles, while resuming walks and re-enables the agent.
            /// </summary>
            private void SetWaiting(bool state)
            {
                if (state == _isWaiting)
                {
                    return;
                }

                _isWaiting = state;
                if (_isWaiting)
                {
                    _navMeshAgent.enabled = false;
                    stateMachine.UpdateMovement(Vector3.zero);
                    stateMachine.animator.CrossFadeInFixedTime("ActiveIdle", 0.1f);
                }
                else
                {
                    stateMachine.animator.CrossFadeInFixedTime("Walk", 0.1f);
                    _navMeshAgent.enabled = true;
                }
            }

            public float botDistanceThreshold = 3.5f;
            public float playerDistanceThresholdShort = 10f;
            public float playerDistanceThresholdLong = 14f;

            private float      _startSpeed;
            private OrbRobotKeyHole _keyHole;
            public override void OnUpdate(float stateTime)
            {
                var botPos = transform.position;
                if (_waitForPlayer)
                {
                    var keyHolePos = _keyHole.transform.position;
                    // Hysteresis: waiting starts only when the bot is within botDistanceThreshold
                    // of the keyhole and the player is more than 14 units from it, and lasts until
                    // the player comes within 10. A player 12 units away neither starts nor ends a
                    // wait.
                    float distance = _isWaiting ? playerDistanceThresholdShort : playerDistanceThresholdLong;
                    bool state = botPos.DistanceFlat(keyHolePos) < botDistanceThreshold &&
                                 Globals.player.transform.position.DistanceFlat(keyHolePos) > distance;

                    SetWaiting(state);
                }

                if (_isWaiting)
                {
                    return;
                }

                var distToTarget = botPos.DistanceFlat(stateMachine._orbRobotReceiver.GetRobotDockPosition());

                // Speed eases from the saved speed at 4 units to 2 at 2 units. Example: 3 units
                // away gives 0.5, halfway between _startSpeed and 2.
                var speedLerpValue = Mathf.InverseLerp(4f, 2f, distToTarget);
                _navMeshAgent.speed = Mathf.Lerp(_startSpeed, 2f, speedLerpValue);

                
                // Inside 1.25 units the agent is disabled and docking starts; between 1.25 and 2
                // the bot slides straight toward the dock at 2 units per second without the agent;
                // farther out it follows the agent's simulated position.
                if (distToTarget < 1.25f)
                {
                    _navMeshAgent.enabled = false;
                    stateMachine.ChangeState<AttachToReceiver>();
                    
                }
                else if(distToTarget < 2f)
                {
                    var cached = stateMachine._orbRobotReceiver.GetRobotDockPosition() - transform.position;
                    var dir = cached.normalized * (Time.deltaTime * 2f);
                    transform.position +=dir ;
                    stateMachine.UpdateMovement(dir);
                }
                else
                {
                    transform.position = _navMeshAgent.nextPosition;
                    stateMachine.UpdateMovement(_navMeshAgent.velocity);
                    // The destination is refreshed every 0.25 seconds so a dock that moves is
                    // tracked.
                    if (Time.time - 0.25f > _lastPathCheck)
                    {
                        _lastPathCheck = Time.time;
                        _navMeshAgent.SetDestination(stateMachine._orbRobotReceiver.GetRobotDockPosition());

                        if (_navMeshAgent.path.corners.Length > 0)
                        {
                            Debug.DrawLine(_navMeshAgent.path.corners.Last(),
                                _navMeshAgent.path.corners.Last() + Vector3.up * 3f, Color.yellow, 1f);
                        }
                    }
                }
            }
        }
        #endregion

        #region Attach To Receiver

        /// <summary>
        /// Plays the docking move for the keyhole type set through SetKeyHoleType: Ground burrows
        /// along the authored curves over duration, Transporter slides onto the dock between 1.2
        /// and 1.4 seconds and locks on after 2.15. Once stateTime passes duration the receiver is
        /// given the bot, after which this component gets disabled, stopping all state updates.
        /// </summary>
        [Serializable]
        protected class AttachToReceiver : MiniStateBase<OrbBot>
        {
            private Vector3 _startPos;
            private Vector3 _gotoPosition;
            private Quaternion _startRotation;
            public AnimationCurve yMotionCurve;
            public AnimationCurve xzMotionCurve;
            public float          duration;
            private bool          _botReceived;
            private Orb           _orbOnBotWhenReceived;

            public override void OnInit()
            {
            }

            private OrbRobotKeyHole.KeyHoleType _keyHoleType;
            private OrbRobotKeyHole  _keyHole;
            
            public override void OnEnter()
            {
                stateMachine.changeThisObjectLayerToDefaultWhenSlottedIn.layer = LayerMask.NameToLayer("Default");
                _botReceived                             = false;
                _startPos                                = transform.position;
                _gotoPosition                            = stateMachine._orbRobotReceiver.GetAttachPosition();
                _keyHole = (OrbRobotKeyHole)stateMachine._orbRobotReceiver;
                _keyHole.socketAnimator.CrossFadeInFixedTime("ReceiveRobot", 0.1f);

                switch (_keyHoleType)
                {
                    case OrbRobotKeyHole.KeyHoleType.Ground:
                        stateMachine.animator.CrossFadeInFixedTime("SocketBurrow", 0.1f);
                        RumbleManager.Rumble(stateMachine.rumbleAttachToReceiver, stateMachine.gameObject, false);
                        Audio.Play(stateMachine.audJumpToBotHole, stateMachine);
                        break;
                    case OrbRobotKeyHole.KeyHoleType.Transporter:
                        // The assignment stays on this state object, so any later Ground docking
                        // also runs with 2.15.
                        duration = 2.15f;

                        stateMachine.isBotHiddenParam.Set(1f);
                        
                        // Orb gyro rotation, collider and agent are switched off before the bot is
                        // later parented to the transporter.
                        stateMachine._orbContainer.GetOrb().DisableGyroRotation();
                        stateMachine.SetColliderActive(false);
                        stateMachine.SetNavAgentActive(false);
                        stateMachine.animator.CrossFadeInFixedTime(
                            _keyHole.transporterLeftSide ? "TransporterAttachLeft" : "TransporterAttachRight", 0.1f);
                        
                        _startRotation = stateMachine.animator.transform.rotation;
                        _keyHole.StartAttachRobotEvent(stateMachine);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                

                // Constraints and interpolation are cleared for both types before the scripted
                // motion begins.
                stateMachine._rigidBody.constraints = RigidbodyConstraints.None;
                stateMachine._rigidBody.interpolation = RigidbodyInterpolation.None;
            }

            public override void OnUpdate(float stateTime)
            {
                var nextPosition = Vector3.zero;
                switch (_keyHoleType)
                {
                    case OrbRobotKeyHole.KeyHoleType.Ground:
                        // Unclamped lerps let curve values outside 0..1 carry the bot past its
                        // start or end point; the y curve is evaluated separately from x and z.
                        nextPosition.x = Mathf.LerpUnclamped(_startPos.x, _gotoPosition.x, xzMotionCurve.Evaluate(stateTime / duration));
                        nextPosition.z = Mathf.LerpUnclamped(_startPos.z, _gotoPosition.z, xzMotionCurve.Evaluate(stateTime / duration));
                        nextPosition.y = Mathf.LerpUnclamped(_startPos.y, _gotoPosition.y, yMotionCurve.Evaluate(stateTime / duration));
                        // After receipt the Ground path stops writing the position.
                        if (!_botReceived)
                        {
                            transform.position = nextPosition;
                        }
                        break;
                    case OrbRobotKeyHole.KeyHoleType.Transporter:
                        // Example: at 1.3 s lerpval is 0.5 and SmoothStep gives 0.5, so the bot is
                        // halfway from its start to 0.5 above the dock and its tilt halfway back
                        // to upright.
                        var lerpval = Mathf.InverseLerp(1.2f, 1.4f, stateTime);
                        var dockPos =  stateMachine._orbRobotReceiver.GetRobotDockPosition() + new Vector3(0f, 0.5f, 0f);
                        transform.position = Vector3.Lerp(_startPos, dockPos, Mathf.SmoothStep(0f, 1f, lerpval));
                        stateMachine.animator.transform.rotation =Quaternion.Slerp(_startRotation, Quaternion.identity, Mathf.SmoothStep(0f, 1f, lerpval));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
               
                
                // Runs once: _botReceived blocks repeats, and the orb on the bot at that moment is
                // remembered for the Ground release check.
                if (!_botReceived && stateTime > duration)
                {
                    _botReceived = true;
                    Audio.Play(stateMachine.audInBotHole, stateMachine);
                    _orbOnBotWhenReceived = stateMachine._orbContainer.GetOrb();
                    stateMachine._orbRobotReceiver.ReceiveRobot(stateMachine);
                    stateMachine.onAttached?.Invoke();
                }

                if (_keyHoleType == OrbRobotKeyHole.KeyHoleType.Ground)
                {
                    // A Ground-docked bot keeps updating until the player carries the orb it had
                    // on receipt; then this component is disabled.
                    if (_botReceived && Globals.player.GetCarriedOrb() == _orbOnBotWhenReceived)
                    {
                        stateMachine.enabled = false;
                        
                    }
                }
                else if(_keyHoleType == OrbRobotKeyHole.KeyHoleType.Transporter)
                {
                    if (_botReceived)
                    {
                        // Transporter docking finishes in the frame of receipt: the component is
                        // disabled and the bot snaps to the final pose under the keyhole's attach
                        // target.
                        stateMachine.enabled = false;
                        
                        stateMachine.animator.Play(_keyHole.transporterLeftSide ? "TransporterAttachLeft_FinalPos" : "TransporterAttachRight_FinalPos");
                        stateMachine.animator.Update(0f);
                        
                        stateMachine.transform.parent = _keyHole.robotAttachTarget;
                        stateMachine.transform.localPosition = Vector3.zero;
                        stateMachine.transform.localRotation = Quaternion.identity;
                    }
                }
            }

            public void SetKeyHoleType(OrbRobotKeyHole.KeyHoleType keyHoleType)
            {
                _keyHoleType = keyHoleType;
            }
        }

        #endregion

        #region Jump Push State

        /// <summary>
        /// Restores a docked bot straight into its end pose without running the walking or docking
        /// states: Play at normalized time 1 plus Update(0) jumps the socket and bot animators to
        /// their last frame. It then marks _loadAttachedToKeyHole so later GotoReceiver calls are
        /// ignored, informs the keyhole, and disables this component and any
        /// OrbBotCameraController.
        /// </summary>
        public void SetLoad_AttachedToKeyHole(OrbRobotKeyHole keyHole)
        {
            _navMeshAgent.enabled = false;
            _orbRobotReceiver = keyHole;
            transform.position       = keyHole.GetAttachPosition();
            keyHole.socketAnimator.Play("ReceiveRobot", 0, 1f);
            keyHole.socketAnimator.Update(0f);
            changeThisObjectLayerToDefaultWhenSlottedIn.layer = LayerMask.NameToLayer("Default");

            if (keyHole.keyHoleType == OrbRobotKeyHole.KeyHoleType.Ground)
            {
                animator.Play("SocketBurrow", 0, 1f);
                animator.Update(0f);
            }
            else
            {
                SetColliderActive(false);
                SetNavAgentActive(false);
                animator.Play(keyHole.transporterLeftSide ? "TransporterAttachLeft_FinalPos" : "TransporterAttachRight_FinalPos"  );
                animator.Update(0f);
                transform.parent = keyHole.robotAttachTarget;
                transform.localPosition = Vector3.zero;
                transform.localRotation       = Quaternion.identity;
            }

                
            keyHole.SetLoad_OrbBotReceived(this);
            _rigidBody.constraints = RigidbodyConstraints.None;
            _rigidBody.interpolation = RigidbodyInterpolation.None;
            _loadAttachedToKeyHole   = true;
            keyHole.LoadCompleted();
            this.enabled = false;
            OrbBotCameraController orbBotCameraController = GetComponent<OrbBotCameraController>();
            if (orbBotCameraController)
            {
                orbBotCameraController.enabled = false;
            }
        }


        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        #endregion

        #region Idle State

        /// <summary>
        /// Stands still and decides when to follow: it waits for an orb unless exempt, widens the
        /// orb container's reach while the player jumps, and switches to Follow once the target is
        /// farther than trackMinimumThreshold.
        /// </summary>
        [Serializable]
        protected class Idle : MiniStateBase<OrbBot>
        {
            private bool _orientate;
            private float      _orbContainerYDist;

            public override void OnInit()
            {
                base.OnInit();
                // Captured once at initialisation; OnExit restores this value after player jumps
                // have raised it to 10.
                _orbContainerYDist = stateMachine._orbContainer.minimumYDist;
            }

            public void SetOrientate(bool state)
            {
                _orientate = state;
            }

            public override void OnEnter()
            {
                Audio.Play(stateMachine.audStopWalk, stateMachine);
                stateMachine._rigidBody.velocity = Vector3.zero;
                stateMachine._navMeshAgent.enabled       = false;

                var current = stateMachine.animator.GetCurrentAnimatorStateInfo(0);

                // Coming out of a fall animation plays the matching landing; any other animation
                // crossfades to ActiveIdle.
                if (current.shortNameHash == Animator.StringToHash("Fall"))
                {
                    stateMachine.animator.Play("Land");
                }
                else if(current.shortNameHash == Animator.StringToHash("FallInactive"))
                {
                    stateMachine.animator.Play("LandInactive");
                }
                else
                {
                    stateMachine.animator.CrossFadeInFixedTime("ActiveIdle", 0.25f);
                }

                stateMachine.animator.SetBool("Orientate", _orientate);
            }

            public override void OnUpdate(float stateTime)
            {
                // An orb is required unless the container reports it fully in place or
                // dontRequireOrbToFollow is set, and forceHasOrbBoolToTrue overrides both; the
                // result also drives the animator's HasOrb.
                bool requireOrb = !stateMachine._orbContainer.OrbFullyInPlace() &&
                                  !stateMachine.dontRequireOrbToFollow;
                
                if (stateMachine.forceHasOrbBoolToTrue)
                {
                    requireOrb = false;
                }
                
                
                stateMachine.animator.SetBool("HasOrb", !requireOrb);
                stateMachine.animator.SetBool("Orientate", _orientate);

                // While the player is jumping the container gets radius 3.5 and minimum Y distance
                // 10, otherwise radius 0 and the captured distance; forceMinimumYEqualOne replaces
                // either distance with 1.
                stateMachine._orbContainer.SetCustomContainerRadius(Globals.player.PlayerIsJumping ? 3.5f : 0f);
                stateMachine._orbContainer.minimumYDist = Globals.player.PlayerIsJumping ? 10f : _orbContainerYDist;
                if (stateMachine.forceMinimumYEqualOne)
                {
                    stateMachine._orbContainer.minimumYDist = 1f;
                }
                
                
                
                if (requireOrb)
                {
                    return;
                }

                if (stateMachine._forcedIdle)
                {
                    return;
                }
                

                if (stateMachine.customFollowTransform == null)
                {
                    // With Orientate on, following waits until the animator reaches ActiveIdle.
                    if (_orientate)
                    {
                        if (stateMachine.animator.GetCurrentAnimatorStateInfo(0).shortNameHash ==
                            Animator.StringToHash("ActiveIdle") &&
                            Vector3.Distance(transform.position, Globals.player.transform.position) >
                            stateMachine.trackMinimumThreshold)
                        {
                            stateMachine.ChangeState<Follow>();
                        }
                    }
                    else if (Vector3.Distance(transform.position, Globals.player.transform.position) >
                             stateMachine.trackMinimumThreshold)
                    {
                        stateMachine.ChangeState<Follow>();
                    }
                }
                else if(Vector3.Distance(stateMachine.customFollowTransform.position, transform.position) >
                        stateMachine.trackMinimumThreshold)
                {
                    stateMachine.ChangeState<Follow>();
                }
            }

            /// <summary>
            /// Orientate lasts one visit: it is cleared on leaving Idle, so SetOrientate has to be
            /// called again for the next one.
            /// </summary>
            public override void OnExit()
            {
                base.OnExit();
                stateMachine._orbContainer.minimumYDist = _orbContainerYDist;
                SetOrientate(false);
            }

            public override void OnFixedUpdate(float stateTime)
            {
                stateMachine.UpdateMovement(Vector3.zero);
            }
        }
        #endregion
        
        #region Platform Moving

        /// <summary>
        /// Rides a moving platform by adding its velocity to the position each frame and passing
        /// the result to the rigidbody; FixedUpdate enters this state whenever the mover below has
        /// any speed.
        /// </summary>
        [Serializable]
        protected class PlatformMoving : MiniStateBase<OrbBot>
        {
            public override void OnInit()
            {
            }

            public override void OnEnter()
            {
                stateMachine._navMeshAgent.enabled = false;
                stateMachine.animator.CrossFadeInFixedTime("ActiveIdle", 0.1f);
            }

            public override void OnUpdate(float stateTime)
            {
                // The bot is carried by the platform's velocity each frame. Once no mover is
                // found below, the ride ends.
                if (stateMachine._movingGround == null)
                {
                    stateMachine.ChangeState<Idle>();
                    return;
                }
                transform.position += stateMachine._movingGround.velocity * Time.deltaTime;
                stateMachine._rigidBody.velocity =  Vector3.zero;
                stateMachine._rigidBody.MovePosition(transform.position);

                // Leaves at 0.05 units per second or less, while FixedUpdate re-enters on any
                // speed above zero.
                if (stateMachine._movingGround.velocity.magnitude <= 0.05f)
                {
                    stateMachine.ChangeState<Idle>();
                }
            }
        }
        #endregion

        #region Transform Moving

        /// <summary>
        /// Keeps the bot on another transform at an offset that eases toward the requested one,
        /// copying that transform's rotation plus the offset captured in SetTransform. SetTransform
        /// has to run before entry since OnUpdate reads _followTransform unchecked;
        /// SetTransformMoving calls them in that order.
        /// </summary>
        [Serializable]
        protected class TransformMoving : MiniStateBase<OrbBot>
        {
            private Transform _followTransform;
            private Quaternion _rotationOffset;
            private Vector3    _offsetDelta;
            private Vector3    _prevOffset;

            public override void OnInit()
            {
            }

            public override void OnEnter()
            {
                stateMachine._navMeshAgent.enabled = false;
                stateMachine.animator.CrossFadeInFixedTime("Walk", 0.1f);
                _isWalking = true;
            }

            private Vector3 _currentOffset;
            private bool _isWalking;
            private Vector3 _transformOffset;
            
            public override void OnUpdate(float stateTime)
            {
                // The offset moves at 0.25 × moveSpeed units per second; with moveSpeed 4, a
                // 2-unit gap closes in 2 seconds.
                _currentOffset = Vector3.MoveTowards(_currentOffset, _transformOffset,Time.deltaTime * stateMachine.moveSpeed * 0.25f);

                transform.position           = _followTransform.position + _currentOffset;
                stateMachine.animator.transform.rotation = _followTransform.rotation * _rotationOffset;
                _offsetDelta = _currentOffset - _prevOffset;

                _prevOffset = _currentOffset;

               // Walks while more than 0.05 units from the requested offset and idles otherwise.
               SetWalking((_transformOffset - _currentOffset).magnitude > .05f);
                
                
                
                stateMachine._rigidBody.velocity = _offsetDelta;
                stateMachine._rigidBody.MovePosition(transform.position);
            }

            private void SetWalking(bool state)
            {
                if (state == _isWalking)
                {
                    return;
                }

                _isWalking = state;
                stateMachine.animator.CrossFadeInFixedTime(_isWalking ? "Walk" : "ActiveIdle", 0.1f);
            }

            public void SetTransform(Transform t, Vector3 transformOffset)
            {
                _transformOffset = transformOffset;
                _followTransform = t;
                // Starting from the current offset keeps the bot from jumping on entry, and the
                // rotation offset preserves its facing relative to the followed transform.
                _currentOffset   = transform.position - _followTransform.position;
                _rotationOffset  = Quaternion.Inverse(_followTransform.rotation) * stateMachine.animator.transform.rotation;
            }
        }
        #endregion

        #region Jump Push

        /// <summary>
        /// Launches the bot with physics and lands it by prediction. On entry the body turns
        /// dynamic with the given velocity and the body collider is off; an inner InAir and Landed
        /// machine looks ahead each physics step, snaps to the landing point, waits landDuration
        /// and then returns to Idle.
        /// </summary>
        [Serializable]
        protected class JumpPadPush : MiniStateBase<OrbBot>
        {
            private Vector3 _jumpVelocity;
            public  LayerMask       groundLayer;
            public  float           landDuration = 1.5f;
            private RaycastHit[]    _rayHits = new RaycastHit[3];
            private Vector3         _landPosition;
            private bool            _landNextFrame;

            public void SetJumpVelocity(Vector3 velocity)
            {
                _jumpVelocity = velocity;
            }

            public override void OnEnter()
            {
                stateMachine._rigidBody.isKinematic = false;
                stateMachine._navMeshAgent.enabled       = false;
                stateMachine.bodyCollider.enabled        = false;
                stateMachine._rigidBody.velocity                                         = _jumpVelocity;
                stateMachine._onGround                   = false;
                
                Audio.Play(stateMachine.audLaunch, stateMachine);
                
                // This is the inner ChangeState, not the bot's; it resets the timer and, for
                // InAir, the landing data.
                ChangeState(States.InAir);
            }
            

            /// <summary>
            /// Restores the collider and kinematic body however the state is left, including when
            /// another state cuts the flight short.
            /// </summary>
            public override void OnExit()
            {
                stateMachine.bodyCollider.enabled        = true;
                stateMachine._rigidBody.isKinematic = true;
            }

            
            
            private float _timer = 0f;
            private States _currentState = States.InAir;
            
            private void ChangeState(States newState)
            {
                _timer = 0f;
                
                switch (newState)
                {
                    case States.InAir:
                        _landPosition = Vector3.zero;
                        _landNextFrame = false;
                        stateMachine.animator.Play("JumpPad");
                        break;
                    
                    case States.Landed:
                        stateMachine.bodyCollider.enabled = true;
                        stateMachine._rigidBody.isKinematic = true;
                        stateMachine._onGround = true;
                        transform.position = _landPosition;
                        Audio.Play(stateMachine.audLaunchLand, stateMachine);
                        stateMachine.animator.Play("Land");
                        break;
 
                    default:
                        throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
                }
                
                
                _currentState = newState;
            }

            public override void OnFixedUpdate(float stateTime)
            {
                // Inside a physics step Time.deltaTime is the fixed step length.
                _timer += Time.deltaTime;
                
                switch (_currentState)
                {
                    case States.InAir:
                        if (stateMachine._rigidBody.velocity.y < 0f)
                        {
                            // Landing takes two steps: the step that predicts a hit only records
                            // the point, and the next descending step snaps there and plays the
                            // landing.
                            if (_landNextFrame)
                            {
                                ChangeState(States.Landed);
                            }
                            
                            if (IsAboutToLand())
                            {
                                _landNextFrame = true;
                                return;
                            }
                        }
                        
                        break;
                    
                    case States.Landed:
                        
                        if (_timer > landDuration)
                        {
                            stateMachine.ChangeState<Idle>();
                            return;
                        }
                        
                        break;
                    
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Sweeps a radius-1 sphere from the current position along the velocity for the
            /// distance covered in one step, so a hit means contact is imminent. Example: falling
            /// at 20 units per second with a 0.02 s step sweeps 0.4 units. The landing point is 0.5
            /// above the first buffered hit with a transform.
            /// </summary>
            private bool IsAboutToLand()
            {
                if (stateMachine._rigidBody.velocity.y > 0f)
                {
                    return false;
                }

                var velocity = stateMachine._rigidBody.velocity;
                
                Debug.DrawLine(transform.position, transform.position + velocity.normalized * velocity.magnitude * Time.deltaTime);

                var ray = new Ray(transform.position, velocity.normalized);
                var hitCount = Physics.SphereCastNonAlloc(ray, 1f, _rayHits, velocity.magnitude * Time.deltaTime, groundLayer);
                if (hitCount == 0)
                {
                    return false;
                }

                for (int i = 0; i < hitCount; i++)
                {
                    var hit = _rayHits[i];
                    if (hit.transform != null)
                    {
                        _landPosition = hit.point + Vector3.up * 0.5f;
                        return true;
                    }
                }

                return false;
            }

            private enum States
            {
                InAir,
                Landed
            }
        }
        #endregion

        #region Path Blocked -- Temp State To Avoid Orb Bot Getting Stuck
        /// <summary>
        /// Holds the bot in place when Follow cannot reach its target, recomputing a path over all
        /// areas every _checkInterval seconds, and returns to Follow once that path ends more than
        /// 2 units from the bot.
        /// </summary>
        [Serializable]
        protected class PathBlocked : MiniStateBase<OrbBot>
        {
            private float _lastPathCheck;
            private NavMeshPath _path;
            private float       _checkInterval;

            public override void OnInit()
            {
                _path = new NavMeshPath();
                _checkInterval = 0.25f;
            }

            public override void OnEnter()
            {
                stateMachine._navMeshAgent.enabled = false;
                stateMachine.animator.CrossFadeInFixedTime("ActiveIdle", 0.1f);
            }

            /// <summary>
            /// Also resets the timer so the first check comes a full interval later.
            /// </summary>
            public void SetCheckInterval(float interval)
            {
                _lastPathCheck = Time.time;
                _checkInterval = interval;
            }

            public override void OnUpdate(float stateTime)
            {
                if (Time.time - _checkInterval > _lastPathCheck)
                {
                    _lastPathCheck = Time.time;

                    var target = stateMachine.customFollowTransform == null ? Globals.player.transform.position : stateMachine.customFollowTransform.position;
                    NavMesh.CalculatePath( transform.position, target, -1, _path);

                    if (_path.corners.Length > 0)
                    {
                        Debug.DrawLine(_path.corners.Last(),
                            _path.corners.Last() + Vector3.up * 5f, Color.yellow, 1f);

                        if (Vector3.Distance(_path.corners.Last(), transform.position) > 2f)
                        {
                            stateMachine.ChangeState<Follow>();
                        }
                    }
                }
            }
        }
        #endregion

        #region Follow State

        /// <summary>
        /// Walks after the player, or customFollowTransform when set, using the agent: the
        /// destination is refreshed every trackInterval, speed scales with distance to the path
        /// end, Idle takes over when close or when the orb or forced-idle rules demand it, and
        /// PathBlocked when the path cannot reach the target.
        /// </summary>
        [Serializable]
        protected class Follow : MiniStateBase<OrbBot>
        {
            public  float trackInterval = 0.25f;
            public  float followSpeedMin;
            public  float followSpeedMax;
            
            private NavMeshAgent _navMeshAgent;
            private float        _lastPathCheck;
            private Vector3      _pathEndPosition;

            public override void OnInit()
            {
                _navMeshAgent = stateMachine.GetComponent<NavMeshAgent>();
            }

            public override void OnEnter()
            {
                Audio.Play(stateMachine.audStartWalk, stateMachine);
                stateMachine.animator.CrossFadeInFixedTime("Walk", 0.25f);
                _navMeshAgent.enabled = true;
            }

            private void PlayFootstep()
            {
                Audio.Play(stateMachine.audFootImpactAudio, stateMachine);
            }

            public override void OnUpdate(float stateTime)
            {
                if (stateMachine.idleIfNoOrb && stateMachine._orbContainer.GetOrb() == null)
                {
                    stateMachine.ChangeState<Idle>();
                    return;
                }

                if (stateMachine._forcedIdle)
                {
                    stateMachine.ChangeState<Idle>();
                    return;
                }

                Vector3 targetPos = stateMachine.customFollowTransform != null ? stateMachine.customFollowTransform.position : Globals.player.transform.position;
                
                var path = _navMeshAgent.path;
                
                // True for a complete path, or for one still being computed that is not partial.
                // Example: a PathPartial result never counts as complete, and a PathInvalid one
                // counts only while a new path is pending.
                bool pathCompleted = (_navMeshAgent.pathPending ||
                                      path.status != NavMeshPathStatus.PathInvalid) &&
                                     path.status != NavMeshPathStatus.PathPartial;

                // While following the player, an airborne player counts as an incomplete path,
                // which can send the bot to PathBlocked once it nears the path end.
                if (stateMachine.customFollowTransform == null && !Globals.player.IsOnGround)
                {
                    pathCompleted = false;
                }
                

                // The last known path end is kept whenever the agent has no path.
                if (_navMeshAgent.hasPath)
                {
                    _pathEndPosition = _navMeshAgent.pathEndPosition;
                }
                
                if (!_navMeshAgent.pathPending && Time.time - trackInterval > _lastPathCheck)
                {
                    _navMeshAgent.SetDestination(targetPos);
                    _lastPathCheck = Time.time;
                }
                
                // Being within 2 units of an incomplete path's end means the bot is as close as
                // the path allows.
                if (!pathCompleted && Vector3.Distance(transform.position, _pathEndPosition) < 2f)
                {
                    stateMachine.ChangeState<PathBlocked>();
                    return;
                }

                if (Vector3.Distance(transform.position, targetPos) < stateMachine.trackMinimumThreshold)
                {
                    stateMachine.ChangeState<Idle>();
                    _navMeshAgent.enabled       = false;
                    return;
                }

                if (!_navMeshAgent.pathPending)
                {
                    var currentPos = transform.position;
                    // Speed and acceleration ramp from minimum at the near bound to maximum at 10
                    // units from the path end; the near bound is trackMinimumThreshold for a
                    // complete path and 1 otherwise. Example: threshold 3 with 6.5 units left
                    // gives 0.5, so speed halfway between min and max and acceleration 18.
                    float lerpVal = Mathf.InverseLerp(pathCompleted ? stateMachine.trackMinimumThreshold : 1f, 10f,  Vector3.Distance(currentPos, _pathEndPosition));
                    _navMeshAgent.speed = Mathf.Lerp(followSpeedMin, followSpeedMax, lerpVal);
                    _navMeshAgent.acceleration = Mathf.Lerp(6f, 30f, lerpVal);
                    
                    // Agent speed times 0.246 drives the animator's Speed value.
                    var forwardMove = _navMeshAgent.velocity.magnitude * 0.246f;
                    stateMachine.animator.SetFloat(stateMachine.AnimatorSpeed, forwardMove);
                }

                // The transform follows the agent's simulated position every frame because
                // updatePosition is off.
                transform.position = _navMeshAgent.nextPosition;
                Debug.DrawLine(targetPos, targetPos + Vector3.up * 10f, Color.yellow);
                Debug.DrawLine(_pathEndPosition, _pathEndPosition + Vector3.up * 5f, Color.green);

                for (int i = 1; i < _navMeshAgent.path.corners.Length; i++)
                {
                    Debug.DrawLine(_navMeshAgent.path.corners[i - 1], _navMeshAgent.path.corners[i], Color.blue);
                }
            }

            public override void OnFixedUpdate(float stateTime)
            {
                stateMachine.UpdateMovement(_navMeshAgent.velocity);
            }
        }

        #endregion


        #region Buried State

        /// <summary>
        /// Keeps the bot under ground with collider and agent off until an orb sits fully in its
        /// container, then plays a wake-up. The ground position is sampled once at initialisation,
        /// so entering later still puts the bot back at that spot.
        /// </summary>
        [Serializable]
        protected class Buried : MiniStateBase<OrbBot>
        {
            private Vector3 _groundPosition;

            public override void OnInit()
            {
                _groundPosition = stateMachine.GetGroundPosition();
            }

            public override void OnEnter()
            {
                stateMachine._navMeshAgent.enabled = false;
                stateMachine.bodyCollider.enabled = false;
                transform.position       = _groundPosition + Vector3.up * 0.5f;
                // Play plus Update(0) shows the buried pose at once without a blend.
                stateMachine.animator.Play(stateMachine._buriedHash);
                stateMachine.animator.Update(0f);
            }

            public override void OnUpdate(float stateTime)
            {
                // With wokenExternally set, waking is left to calls such as WakeUpBot.
                if (stateMachine.wokenExternally)
                    return;
                
                if (!stateMachine.orbContainer.OrbFullyInPlace())
                {
                    return;
                }

                if (stateMachine.nestWakeUpSequence)
                {
                    stateMachine.ChangeState<WakeUpInNest>();
                }
                else
                {
                    stateMachine.ChangeState<WakeUp>();
                }
            }
        }
        
        #endregion
        
        #region Wake Up State

        /// <summary>
        /// Plays the unburrow animation, starts the particles 0.2 s in, and after wakeUpDuration
        /// restores collider and agent and goes Idle. The particles are moved under the bot's
        /// parent at the ground position found at initialisation, so they stay put while the bot
        /// moves.
        /// </summary>
        [Serializable]
        protected class WakeUp : MiniStateBase<OrbBot>
        {
            private Vector3 _groundPosition;
            public  float wakeUpDuration = 1f;
            public  ParticleSystem wakeUpParticles;

            public override void OnInit()
            {
                _groundPosition = stateMachine.GetGroundPosition();
                
                
                if (wakeUpParticles != null)
                {
                    wakeUpParticles.Stop();
                    wakeUpParticles.transform.SetParent(transform.parent);
                    wakeUpParticles.transform.position = _groundPosition;
                }
            }

            public override void OnEnter()
            {
                if(!stateMachine.dontPlayWakeUpAudio)
                    Audio.Play(stateMachine.audWakeUpAudio, stateMachine);
                
                stateMachine.OnWakeUp?.Invoke();
               

                // When the current animator state is named "Burried" the unburrow is blended in;
                // otherwise it starts immediately.
                if (stateMachine.animator.GetCurrentAnimatorStateInfo(0).IsName("Burried"))
                {
                    stateMachine.animator.CrossFadeInFixedTime("Unburrow", 0.1f);
                }
                else
                {
                    stateMachine.animator.Play("Unburrow");
                }
            }

            public override void OnUpdate(float stateTime)
            {
                if (stateTime > 0.2f && wakeUpParticles != null)
                {
                    if(!wakeUpParticles.isPlaying)
                        wakeUpParticles.Play();
                }

                if (stateTime >= wakeUpDuration)
                {
                    stateMachine.bodyCollider.enabled  = true;
                    stateMachine._navMeshAgent.enabled = true;

                    if (wakeUpParticles != null)
                    {
                        wakeUpParticles.Stop();
                    }
                    
                    stateMachine.ChangeState<Idle>();
                }
            }
        }
        #endregion

        #region Wake Up In Nest State

        /// <summary>
        /// Nest variant: it also fires evtWakeUp and a rumble, blocks orb pickup during the
        /// animation, starts particles 0.6 s in, and ends when the animator leaves the unburrow
        /// state rather than after a fixed time. wakeUpParticles is used unchecked here, so it must
        /// be assigned.
        /// </summary>
        [Serializable]
        protected class WakeUpInNest : MiniStateBase<OrbBot>
        {
            private Vector3            _groundPosition;
            public  ParticleSystem wakeUpParticles;


            private int _animID_Unburrow = Animator.StringToHash("UnburrowInNest");
            
            private bool _hasStartedParticles;

            public override void OnInit()
            {
                _groundPosition = stateMachine.GetGroundPosition();
                wakeUpParticles.Stop();
                wakeUpParticles.transform.SetParent(transform.parent);
                wakeUpParticles.transform.position = _groundPosition;
            }

            public override void OnEnter()
            {
                if(!stateMachine.dontPlayWakeUpAudio)
                    Audio.Play(stateMachine.audWakeUpAudio, stateMachine);
                UniverseEvent.Trigger(stateMachine.evtWakeUp, stateMachine, "evtWakeUp");
                RumbleManager.Rumble(stateMachine.rumbleWakeUp, stateMachine.gameObject, false);
                stateMachine.OnWakeUp?.Invoke();

                stateMachine.animator.Play(_animID_Unburrow);
                stateMachine.animator.Update(0f);
                
                stateMachine.orbContainer.disablePickUp = true;
                _hasStartedParticles = false;
            }

            public override void OnUpdate(float stateTime)
            {
                if (!_hasStartedParticles && stateTime > 0.6f)
                {
                    _hasStartedParticles = true;
                    wakeUpParticles.Play();
                    
                }

                // Once the animator's transitions move off UnburrowInNest, collider, agent and
                // pickup are restored and Idle takes over.
                if (stateMachine.animator.GetCurrentAnimatorStateInfo(0).shortNameHash != _animID_Unburrow)
                {
                    stateMachine.bodyCollider.enabled  = true;
                    stateMachine._navMeshAgent.enabled = true;
                    wakeUpParticles.Stop();
                    stateMachine.orbContainer.disablePickUp = false;
                    stateMachine.ChangeState<Idle>();
                }
                
                
            }
        }
        #endregion
        
        #region Deactivated State

        /// <summary>
        /// Has no behaviour of its own, so entering it stops state-driven movement until another
        /// ChangeState; FixedUpdate's gravity and platform switch still run.
        /// </summary>
        [Serializable]
        protected class Deactivated : MiniStateBase<OrbBot>
        {
        }

        #endregion


        #region Move To Two Pillar Pit Zone

        /// <summary>
        /// Parks the bot idle with the agent off while a cloak block moves; CloakBlockMoveEnd
        /// decides where it goes next.
        /// </summary>
        [Serializable]
        protected class CloakBlockMoving : MiniStateBase<OrbBot>
        {
            public override void OnEnter()
            {
                stateMachine._navMeshAgent.enabled = false;
                stateMachine.animator.CrossFadeInFixedTime("ActiveIdle", 0.1f);
            }
        }
        #endregion
        
        #region Two Cloak Blocks Pit State

        /// <summary>
        /// Moves the bot along x to stay near the player in a pit, writing the goal into
        /// targetObject and stepping toward it each frame. The goal x follows the player only after
        /// they move more than trackDeadZone from it and is clamped to the range from Init; an
        /// uncloaked right toggle lowers the upper bound by 4, and an uncloaked middle toggle
        /// pushes the bot toward −z when near.
        /// </summary>
        [Serializable]
        protected class TwoCloakBlocksPit : MiniStateBase<OrbBot>
        {
            public  GameObject targetObject;
            public  GameObject pitCenterObject;
            public  float moveSpeed = 2f;

            private Vector3 _targetObjectPosition;
            private float   _currentMaxX;
            private float   _currentMinX;
            private float _trackTargetHeight  = -93.5f;
            private float _minX               = 2966.7f;
            private float _maxX               = 2988.334f;
            private float _currentMoveSpeed;
            public  float obvalorHardClampMaxX = 2988.334f;
            public  float trackDeadZone = 2f;

            public CloakToggleObject cloakToggleRight;
            public CloakToggleObject cloakToggleMiddle;

            public Collider pitZoneCollider;

            private Vector3 _moveVelocity;
            private Vector3 _currentVelocity;
            
            /// <summary>
            /// Called by SetTwoCloakPitState after switching here; the serialized defaults apply
            /// until then.
            /// </summary>
            public void Init(float height, float minX, float maxX)
            {
                _minX              = minX;
                _maxX              = maxX;
                _trackTargetHeight = height;
            }

            public override void OnEnter()
            {
                stateMachine._navMeshAgent.enabled = false;
                _isMoving                          = false;
            }

            private bool  _isMoving;
            private float _currentZPosition;

            public override void OnUpdate(float stateTime)
            {
                _currentMaxX = _maxX;
                _currentMinX = _minX;
                var centerZ = pitCenterObject.transform.position.z;
                _currentZPosition = centerZ;

                if (!cloakToggleRight.IsCloaked())
                {
                    _currentMaxX = _maxX - 4f;
                }
                
                // Dead zone example: with trackDeadZone 2 and the goal at x=10, a player at 11.5
                // leaves it alone, while one at 12.5 moves it to 12.5.
                if (Mathf.Abs(_targetObjectPosition.x - Globals.player.transform.position.x) > trackDeadZone)
                {
                    _targetObjectPosition.x = Globals.player.transform.position.x;
                }

                if (_targetObjectPosition.x < _currentMinX)
                {
                    _targetObjectPosition.x = _currentMinX;
                }

                if (_targetObjectPosition.x > _currentMaxX)
                {
                    _targetObjectPosition.x = _currentMaxX;
                }

                _targetObjectPosition.y          = _trackTargetHeight;
                _targetObjectPosition.z          = _currentZPosition;
                targetObject.transform.position = _targetObjectPosition;

                var dir = targetObject.transform.position - transform.position;

                // Speed factor is 0 within 0.1 units and rises to 1 at 1 unit, so the bot slows as
                // it arrives. Example: 0.55 units away gives 0.5, half of moveSpeed.
                _currentMoveSpeed = Mathf.InverseLerp(0.1f, 1f, dir.magnitude);
                _moveVelocity = dir.normalized * (Time.deltaTime * moveSpeed * _currentMoveSpeed);

                if (!cloakToggleMiddle.IsCloaked())
                {
                    var orbBotToMiddleRightTogleDirection = Vector3Extensions.DirectionFlat(transform.position, cloakToggleMiddle.transform.position);
                    // The push is 0 beyond 7 flat units from the middle toggle and reaches 9 units
                    // per second at 1 unit; at 4 units it is 4.5 units per second.
                    _moveVelocity.z -= Mathf.InverseLerp(7f, 1f, orbBotToMiddleRightTogleDirection.magnitude) * 9f * Time.deltaTime;
                }
                
                var lastPosition = transform.position;
                transform.position += _moveVelocity;
                _currentVelocity = (transform.position - lastPosition);

                
                // A final clamp on x with its own limit, applied after both contributions, which
                // also zeroes the velocity used for animation.
                if (transform.position.x > obvalorHardClampMaxX)
                {
                    var nextPosition = transform.position;
                    nextPosition.x       = obvalorHardClampMaxX;
                    transform.position = nextPosition;
                    _currentVelocity   = Vector3.zero;
                    _moveVelocity = Vector3.zero;
                }
                if (Time.deltaTime > 0f)
                {
                    // Walks above 0.3 units per second and idles below 0.25, so the animation does
                    // not flicker at a speed between them.
                    var speedMagnitude = _moveVelocity.magnitude / Time.deltaTime;
                   
                    if (speedMagnitude > 0.3f && !_isMoving)
                    {
                        _isMoving = true;
                        stateMachine.animator.CrossFadeInFixedTime("Walk", 0.25f);
                    }

                    if (speedMagnitude < 0.25f && _isMoving)
                    {
                        _isMoving = false;
                        stateMachine.animator.CrossFadeInFixedTime("ActiveIdle", 0.25f);
                    }
                    
                    stateMachine.UpdateMovement(_currentVelocity / Time.deltaTime);
                    // Animator Speed is the actual speed divided by 4.
                    stateMachine.animator.SetFloat(stateMachine.AnimatorSpeed, (_currentVelocity / Time.deltaTime).magnitude / 4f);
                }
            }

            public override void OnFixedUpdate(float stateTime)
            {
            }
        }
        #endregion
        public void EndTwoCloakBlocksPitState()
        {
            _isInTwoPillarPitSequence = false;
            ChangeState<Idle>();
        }

        private bool _isInTwoPillarPitSequence = false;
        
        /// <summary>
        /// During the pit sequence, a bot whose position lies inside the pit collider's world
        /// bounds returns to TwoCloakBlocksPit; every other case ends in Idle.
        /// </summary>
        public void CloakBlockMoveEnd()
        {
            if (_isInTwoPillarPitSequence)
            {
                if (twoCloakBlocksPit.pitZoneCollider.bounds.Contains(transform.position))
                {
                    ChangeState<TwoCloakBlocksPit>();
                    return;
                }
            }

            ChangeState<Idle>();
        }

        public void CloakBlockMoveStart()
        {
            ChangeState<CloakBlockMoving>();
        }

        public bool IsInTwoPillarPitSequence()
        {
            return _isInTwoPillarPitSequence;
        }
        
        /// <summary>
        /// Arguments arrive as maxX then minX and are passed to Init in its own min-then-max order.
        /// Passing false only clears the sequence flag and leaves the current state as it is, while
        /// EndTwoCloakBlocksPitState also switches to Idle. Init is reached through
        /// GetCurrentState, so it applies only if the switch made TwoCloakBlocksPit current.
        /// </summary>
        public void SetTwoCloakPitState(bool state, float trackHeight, float maxX, float minX)
        {
            _isInTwoPillarPitSequence = state;
            
            
            if(state)
            {
                ChangeState<TwoCloakBlocksPit>();
                (GetCurrentState() as TwoCloakBlocksPit)?.Init(trackHeight, minX, maxX);
            }
        }

        /// <summary>
        /// Stops Idle from starting to follow and sends Follow back to Idle; other states do not
        /// read it.
        /// </summary>
        private bool _forcedIdle;
        public void SetForcedIdle(bool b)
        {
            _forcedIdle = b;
        }

        /// <summary>
        /// Set only by SetLoad_AttachedToKeyHole and not cleared in this class; while set,
        /// GotoReceiver returns at once.
        /// </summary>
        private bool _loadAttachedToKeyHole;

        /// <summary>
        /// Writes Follow's speed range directly, taking effect on its next update.
        /// </summary>
        public void SetFollowSpeed(float minSpeed, float maxSpeed)
        {
            followState.followSpeedMax = maxSpeed;
            followState.followSpeedMin = minSpeed;
        }

        /// <summary>
        /// Activating first moves the bot to GetGroundPosition, which is the world origin when no
        /// ground lies within reach below. Graphics, collider and agent then follow the flag; the
        /// current state does not change.
        /// </summary>
        public void SetActiveState(bool state)
        {
            if (state)
            {
                transform.position = GetGroundPosition();
            }

            SetGFXActive(state);
            SetColliderActive(state);
            SetNavAgentActive(state);
        }

        public void SetDeactivated()
        {
            ChangeState<Deactivated>();
        }

        public void SetGFXActive(bool state)
        {
            animator.gameObject.SetActive(state);
        }

        public void SetColliderActive(bool state)
        {
            bodyCollider.enabled = state;
        }

        public void SetNavAgentActive(bool state)
        {
            _navMeshAgent.enabled = state;
        }

        public void SetIdle()
        {
            ChangeState<Idle>();
        }

        public void SetTransformMoving(Transform followTransform, Vector3 transformOffset)
        {
            transformMoving.SetTransform(followTransform, transformOffset);
            ChangeState<TransformMoving>();
        }
        

        /// <summary>
        /// Pushes the bot out of a door's trigger at 1 unit per second along the collider
        /// transform's forward axis, away from the side the bot is on: positive local z moves
        /// forward, otherwise backward. Runs each physics step while overlapping any collider with
        /// a Door among its parents.
        /// </summary>
        private void OnTriggerStay(Collider collisionInfo)
        {
            var door = collisionInfo.transform.GetComponentInParent<Door>();
            if (door == null)
            {
                return;
            }

            var doorTransform = collisionInfo.transform;
            if (doorTransform.InverseTransformPoint(transform.position).z > 0f)
            {
                transform.position += doorTransform.forward * Time.deltaTime;
            }
            else
            {
                transform.position -= doorTransform.forward * Time.deltaTime;
            }
        }

        /// <summary>
        /// Leaving a toggle object clears both container blocks, including a disablePickUp set by a
        /// closed lid.
        /// </summary>
        public void SetInsideToggleObject(bool state)
        {
            _isInsideToggleObject = state;
            if (!state)
            {
                _orbContainer.disablePickUp  = false;
                _orbContainer.disablePutDown = false;
            }
        }

        private bool _isInsideToggleObject;

        /// <summary>
        /// Buried.OnEnter plays this state by hash.
        /// </summary>
        private int _buriedHash = Animator.StringToHash("Buried");

        /// <summary>
        /// Applies to Idle's animator bool on its next entry or update; Idle clears it on exit.
        /// </summary>
        public void SetOrientate(bool state)
        {
            idleState.SetOrientate(state);
        }

        public void TriggerSpeak()
        {
            Audio.Play(audSpeakGeneral, this);
        }

        private void OnOrbAttached(Orb orb)
        {
            _orb = orb;
        }

        /// <summary>
        /// The released orb's volume light is switched back on regardless of the lid state.
        /// </summary>
        private void OnOrbRelease(Orb orb)
        {
            if (orb != null)
            {
                orb.GetOrbVisuals().SetVolumeLightActive(true, 0.25f);
            }
            _orb = null;
        }
    }
}
