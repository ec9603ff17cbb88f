/*
 * Drives a scripted room sequence: two pressure plates unseal an interactive plate, which opens
 * the shells, ring and door light and starts a timed opening. Entering the room trigger then
 * starts an awakening that plays a timeline, creature animation, claw, sounds and events, and ends
 * by making the orb pickable. Picking up the orb reopens the ring and waits for camera control to
 * blend back. SetState moves through a private enum and resets a shared timer that Update and
 * LateUpdate read for timed one-shot actions guarded by bool flags. LateUpdate also maps animator
 * floats onto tentacle and tail weights and blends the main camera toward a dummy transform.
 */
using FIMSpace.FTail;
using UnityEngine;
using UnityEngine.Playables;

public class AncestorRoomLogicCloak : MonoBehaviour
{
    public Animator roomAnimator;
    /// <summary>
    /// Evaluated in LateUpdate with the state timer in seconds as the camera override weight during
    /// awakening; the Out curve must reach zero or below for the sequence to finish.
    /// </summary>
    public AnimationCurve cameraDrivenByAnimationCurveIn;
    public AnimationCurve cameraDrivenByAnimationCurveOut;
    public Animator shellAnimatorLeft;
    public Animator shellAnimatorRight;
    public Animator roomRingAnimator;
    public Animator bridgeAnimator;
    public Animator clawAnimator;
    public Animation doorLightAnimation;
    public Light doorLight;
    /// <summary>
    /// Only the z positions of the fade start and fade end transforms are used; the player's z
    /// between them scales the door light color.
    /// </summary>
    public Transform doorLightFadeStart;
    public Transform doorLightFadeEnd;
    /// <summary>
    /// Overwritten in Start with the light's current color, so a value set in the inspector does
    /// not survive.
    /// </summary>
    public Color doorLightStartColor;
    /// <summary>
    /// Seconds after the bridge extends at 3.5 s before the door becomes a trigger.
    /// </summary>
    public float timeToOpenDoor = 1.5f;
    
    public Collider door;
    /// <summary>
    /// Enabled only while awakening; Start and the switch to waitForPickup disable it.
    /// </summary>
    public Collider doorEndOfBridge;
    public PressurePlate plateLeft;
    public PressurePlate plateRight;
    public PressurePlateInteractive pressurePlateInteractive;
    public CameraBlendBoxTranslateFromPivot camZonePivot;
    public LookAt lookAt;
    public OrbContainer orbContainer;
    public Collider centerCollider;
    public CollisionEvents enterTrigger;

    public Transform dummyCameraTransform;
    public PlayableDirector director;
    public CameraShake.CameraShakeAnim cameraShakeAnim;
    
    [Space]
    public AudioSourceController audShellOpen;
    public AudioSourceController audBridgeAppear;
    public AudioSourceController audWakeStart;
    public AudioSourceController audIntoOrb;
    [Space]
    public GameObject rumbleTarget;
    public RumbleSettings rumbleOpen;
    public RumbleSettings rumbleGateClose;
    public RumbleSettings rumbleAwake;
    public RumbleSettings rumbleGateOpen;
    
    [Space]
    public UniverseEvent evtClawOpen;
    public UniverseEvent evtClawDescend;
    public UniverseEvent evtClawGrab;
    public UniverseEvent evtGateOpen;
    /// <summary>
    /// Set on orb pickup; Update fires the gate-open event and rumble once the ring animator has
    /// consumed its _openRoom trigger.
    /// </summary>
    bool schedulePlayGateOpenAud;
    public UniverseEvent evtGateClose;
    public UniverseEvent evtAncestorSequenceStart;

    [Header("Ancestor")]
    public Animator ancestorAnimator;
    public FTail_AnimatorBlending dynTentacleLeft;
    public FTail_AnimatorBlending dynTentacleRight;
    public FTail_AnimatorBlending dynTentacleTop;
    public TailAnimator2 dynTail;
    
    /// <summary>
    /// Parameter hashes shared by several animators, which all use the same trigger names.
    /// </summary>
    int _open = Animator.StringToHash("_Open");
    int _openRoom = Animator.StringToHash("_OpenRoom");
    int _loadFinished = Animator.StringToHash("_LoadFinished");
    int _extendSlope = Animator.StringToHash("_ExtendSlope");
    
    /// <summary>
    /// Starts as idle, the first enum member, so the guard in OpenAncestorRoom passes the first
    /// time.
    /// </summary>
    private MyState _myState;
    private float _targetLightRadius;
    /// <summary>
    /// Seconds since the last SetState; every timed step below counts from the latest transition.
    /// </summary>
    private float _stateTimer;
    private bool _bridgeExtended;
    private bool _startedAwaken;
    private bool _insideOrb;
    private bool _clawLowered;
    private bool _startedAncestorAnim;
    /// <summary>
    /// Number of plates currently pressed; only a count of exactly two unseals the interactive
    /// plate.
    /// </summary>
    private int _platesDownCounter;
    /// <summary>
    /// Written in LateUpdate from the curves and read by Update to end waitForCameraReturn; during
    /// waitForPickup it keeps the last awakening value.
    /// </summary>
    private float _cameraOverrideFrac;
    
    /// <summary>
    /// Last camera pose written while overriding, reapplied while time is paused.
    /// </summary>
    Vector3 _cachedCameraPos;
    Quaternion _cachedCameraRot;
    
    /// <summary>
    /// Exists only when a camera zone pivot is assigned, which is why Update checks it before use.
    /// </summary>
    ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
    CompositorParams compositorParams;
    
    // Looked-up animator parameters.

    private static int PARAM_DYN_TENTACLE_LEFT_ID = Animator.StringToHash("fbx_dynTentacleLeftWeight");
    private static int PARAM_DYN_TENTACLE_RIGHT_ID = Animator.StringToHash("fbx_dynTentacleRightWeight");
    private static int PARAM_DYN_TENTACLE_TOP_ID = Animator.StringToHash("fbx_dynTentacleTopWeight");
    private static int PARAM_DYN_TAIL_ID = Animator.StringToHash("fbx_dynTailWeight");
    
    /// <summary>
    /// The sequence runs idle, opening, awakening, waitForPickup, waitForCameraReturn, then
    /// allFinished.
    /// </summary>
    private enum MyState
    {
        idle,
        waitOpen,
        opening,
        awakening,
        waitForPickup,
        waitForCameraReturn,
        allFinished
    }

    void Start()
    {
        // Keeps each animator's current state when the object is disabled and re-enabled, so an
        // opened room stays opened.
        roomAnimator.keepAnimatorStateOnDisable = true;
        ancestorAnimator.keepAnimatorStateOnDisable = true;
        clawAnimator.keepAnimatorStateOnDisable = true;
        bridgeAnimator.keepAnimatorStateOnDisable = true;
        roomRingAnimator.keepAnimatorStateOnDisable = true;
        shellAnimatorLeft.keepAnimatorStateOnDisable = true;
        shellAnimatorRight.keepAnimatorStateOnDisable = true;

        // Captured so Update can scale this base color by the player's distance along the fade
        // range.
        doorLightStartColor = doorLight.color;
        
        compositorParams = Globals.cameraScript.GetComponent<CompositorParams>();
        
        if (plateLeft)
        {
            plateLeft.plateDown += PlateDown;
            plateLeft.plateUp += PlateUp;
        }

        if (plateRight)
        {
            plateRight.plateDown += PlateDown;
            plateRight.plateUp += PlateUp;
        }

        if (pressurePlateInteractive)
        {
            pressurePlateInteractive.plateDown += OnPressurePlateActivated;
        }

        orbContainer.orbPickUpEvent += OnOrbPickedUp;
        // The orb stays locked until waitForPickup enables pickup; putting it down stays disabled.
        orbContainer.disablePickUp = true;
        orbContainer.disablePutDown = true;

        enterTrigger.OnTriggerEnterEvent += OnRoomEnter;
        
        doorEndOfBridge.enabled = false;

        if (camZonePivot)
        {
            // Created at runtime and registered with the pivot so the opening state can tilt and
            // push the camera zone.
            externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
            camZonePivot.AddExternalModifier(externalCameraBlendBoxModifier);
        }
        
        // Builds the timeline graph up front; the awakening state calls Play on it.
        director.RebuildGraph();
    }

    void OnRoomEnter(Collider coll)
    {
        // Reacts only to the player's collider, and only the first time, because _startedAwaken
        // stays true.
        if (!_startedAwaken && coll == Globals.player.collider)
        {
            SetState(MyState.awakening);
            _startedAwaken = true;
            
            UniverseEvent.Trigger(evtClawGrab, this, nameof(evtClawGrab));
            UniverseEvent.Trigger(evtGateClose, this, nameof(evtGateClose));
            RumbleManager.Rumble(rumbleGateClose, gameObject, false);
        }
    }

    void OnOrbPickedUp()
    {
        // Disables the center collider, reopens the ring, removes the pedestal, releases the
        // look-at, and hands the camera back through the Out curve.
        centerCollider.enabled = false;
        roomRingAnimator.SetTrigger(_openRoom);
        schedulePlayGateOpenAud = true;
        
        clawAnimator.SetTrigger("_RemovePedestal");
        
        lookAt.isActive = false;
        
        SetState(MyState.waitForCameraReturn);
    }

    void PlateDown()
    {
        _platesDownCounter++;

        // Compared with exactly two, so the plates unseal the interactive plate only when both are
        // down together.
        if (_platesDownCounter == 2)
        {
            pressurePlateInteractive.SetIsSealedOff(false);
        }
    }

    void PlateUp()
    {
        _platesDownCounter--;
        // Any plate rising reseals the interactive plate, whatever the count.
        pressurePlateInteractive.SetIsSealedOff(true);
    }

    void OnPressurePlateActivated()
    {
        OpenAncestorRoom();
    }

    public void OpenAncestorRoom()
    {
        // Only works from idle, so repeated plate activations after the first are ignored.
        if (_myState != MyState.idle)
            return;
        shellAnimatorLeft.SetTrigger(_open);
        shellAnimatorRight.SetTrigger(_open);
        roomRingAnimator.SetTrigger(_openRoom);
        doorLightAnimation.Play();
        Audio.Play(audShellOpen, this);
        RumbleManager.Rumble(rumbleOpen, rumbleTarget, false);
        SetState(MyState.opening);
        ancestorAnimator.Play("AncestorIntroDormant");
        // A zero-delta update applies the dormant pose in this same frame instead of on the next
        // animator tick.
        ancestorAnimator.Update(0f);
    }

    /// <summary>
    /// Puts the room straight into its opened end pose by triggering _loadFinished, making the door
    /// passable and marking the bridge extended so Update will not extend it again.
    /// </summary>
    public void LoadOpen()
    {
        shellAnimatorLeft.SetTrigger(_loadFinished);
        shellAnimatorRight.SetTrigger(_loadFinished);
        roomRingAnimator.SetTrigger(_loadFinished);
        door.isTrigger = true;
        _bridgeExtended = true;
        bridgeAnimator.SetTrigger(_loadFinished);
    }

    private void SetState(MyState newState)
    {
        MyState oldState = _myState;

        _stateTimer = 0f;
            
        switch (oldState)
        {
            case MyState.idle:
                break;
            case MyState.waitOpen:
                break;
            case MyState.opening:
                break;
            case MyState.awakening:
                break;
        }

        // Entry actions run once per transition; the switch on the old state above performs
        // nothing.
        switch (newState)
        {
            case MyState.awakening:
                roomRingAnimator.Play("Room Close Anim");
                director.Play();

                roomAnimator.Play("Awaken");
                
                clawAnimator.SetTrigger("_StartClaw");

                doorEndOfBridge.enabled = true;
                
                // Restarts the shake clock and records the base field of view; LateUpdate adds
                // offsets to it, and allFinished restores it.
                cameraShakeAnim.time = 0f;
                cameraShakeAnim.startFov = compositorParams.fieldOfView;
                
                UniverseEvent.Trigger(evtAncestorSequenceStart, this, nameof(evtAncestorSequenceStart));
                break;
            case MyState.waitForPickup:
                // From here on the orb can be picked up, which calls OnOrbPickedUp.
                orbContainer.disablePickUp = false;
                
                doorEndOfBridge.enabled = false;
                break;
            case MyState.allFinished:
                // Restores the base field of view; disabling the component then stops Update and
                // LateUpdate.
                compositorParams.fieldOfView = cameraShakeAnim.startFov;
                
                // Shut me up
                enabled = false;
                break;
            case MyState.idle:
                break;
            case MyState.waitOpen:
                break;
            case MyState.opening:
                break;
        }

        _myState = newState;
    }

    void Update()
    {
        _stateTimer += Time.deltaTime;

        switch (_myState)
        {
            case MyState.opening:

                float camLerpInFrac = Mathf.InverseLerp(0f, 2.6f, _stateTimer);
                // Ramps from 0 to 1 over eight seconds; at 4 s it is 0.5, giving a -2 degree angle
                // and half a unit of forward offset.
                float camShakeFrac = Mathf.InverseLerp(0f, 8.0f, _stateTimer);

                // The end z is passed as the first bound, so the player at the end gives 0 and at
                // the start gives 1, clamped; halfway gives 0.5, which SmoothStep keeps at 0.5.
                float doorLightFrac = Mathf.InverseLerp(doorLightFadeEnd.position.z, doorLightFadeStart.position.z, Globals.player.transform.position.z);
                doorLightFrac = Mathf.SmoothStep(0f, 1f, doorLightFrac);

                doorLight.color = doorLightStartColor * doorLightFrac;
                
                if (externalCameraBlendBoxModifier)
                {
                    externalCameraBlendBoxModifier.externalAngle = -4f * camShakeFrac;
                    externalCameraBlendBoxModifier.externalOffset = Vector3.forward * camShakeFrac;
                }

                if (!_bridgeExtended)
                {
                    // The bridge extends once after 3.5 s, unless LoadOpen already marked it
                    // extended.
                    if (_stateTimer > 3.5f)
                    {
                        bridgeAnimator.SetTrigger(_extendSlope);
                        Audio.Play(audBridgeAppear, this);
                        _bridgeExtended = true;
                    }
                }

                if (!door.isTrigger)
                {
                    // With the default 1.5 s the door becomes passable at 5 s into the opening.
                    if (_stateTimer > (3.5f + timeToOpenDoor))
                    {
                        door.isTrigger = true;
                    }
                }
                break;
            
            case MyState.awakening:
                
                doorLight.enabled = false;

                if (!_startedAncestorAnim)
                {
                    // Timed beats from the start of awakening: the creature wakes at 2 s, the orb
                    // sound plays at 28 s, the claw is removed at 29 s, and the pickup wait begins
                    // at 29.7 s.
                    if (_stateTimer >= 2f)
                    {
                        Audio.Play(audWakeStart, this);
                        ancestorAnimator.Play("AncestorIntroAwaken");
                        RumbleManager.Rumble(rumbleAwake, gameObject, false);
                        _startedAncestorAnim = true;
                    }
                }
                
                if (!_insideOrb)
                {
                    if (_stateTimer >= 28f)
                    {
                        Audio.Play(audIntoOrb, this);
                        _insideOrb = true;
                    }
                }

                if (!_clawLowered)
                {
                    if (_stateTimer >= 29f)
                    {
                        clawAnimator.SetTrigger("_RemoveClaw");
                        _clawLowered = true;
                        UniverseEvent.Trigger(evtClawOpen, this, nameof(evtClawOpen));
                        UniverseEvent.Trigger(evtClawDescend, this, nameof(evtClawDescend));
                    }
                }

                if (_stateTimer >= 29.7f)
                {
                    // The transition resets the timer, so the claw and orb flags stop mattering
                    // after this.
                    SetState(MyState.waitForPickup);
                }
                break;
            
            case MyState.waitForCameraReturn:
                // On the first frame of this state the value still comes from the awakening curve,
                // because Update runs before LateUpdate re-evaluates it with the Out curve.
                if (_cameraOverrideFrac <= 0f)
                {
                    SetState(MyState.allFinished);
                }
                break;
            
            case MyState.idle:
                break;
            
            case MyState.waitOpen:
                break;
        }
        
        // A trigger parameter reads true until a transition consumes it, so this fires only after
        // the ring animator has acted on _openRoom.
        if (schedulePlayGateOpenAud && !roomRingAnimator.GetBool(_openRoom))
        {
            UniverseEvent.Trigger(evtGateOpen, this, nameof(evtGateOpen));
            RumbleManager.Rumble(rumbleGateOpen, gameObject, false);
            schedulePlayGateOpenAud = false;
        }
    }

    void LateUpdate()
    {
        // The ancestor animator's float curves set the dynamic weights; BlendToOriginal is their
        // inverse, so a weight of 1 gives a blend of 0.
        dynTentacleLeft.BlendToOriginal = 1f - ancestorAnimator.GetFloat(PARAM_DYN_TENTACLE_LEFT_ID);
        dynTentacleRight.BlendToOriginal = 1f - ancestorAnimator.GetFloat(PARAM_DYN_TENTACLE_RIGHT_ID);
        dynTentacleTop.BlendToOriginal = 1f - ancestorAnimator.GetFloat(PARAM_DYN_TENTACLE_TOP_ID);
        dynTail.TailAnimatorAmount = ancestorAnimator.GetFloat(PARAM_DYN_TAIL_ID);
        
        // In waitForPickup neither curve is evaluated, so the last awakening value keeps holding
        // the camera.
        if (_myState == MyState.awakening)
        {
            _cameraOverrideFrac = cameraDrivenByAnimationCurveIn.Evaluate(_stateTimer);
        }
        else if (_myState == MyState.waitForCameraReturn)
        {
            _cameraOverrideFrac = cameraDrivenByAnimationCurveOut.Evaluate(_stateTimer);
        }
        
        if (_myState == MyState.awakening || _myState == MyState.waitForPickup || _myState == MyState.waitForCameraReturn)
        {
            Quaternion shakeRotation = Quaternion.identity;
            float fovValues = 0f;

            if (cameraShakeAnim != null)
            {
                // Shake time advances with scaled delta time, so it stops while the game is
                // paused.
                cameraShakeAnim.time += Time.deltaTime;
                shakeRotation = Quaternion.Euler(cameraShakeAnim.GetRotationValues(cameraShakeAnim.time));
                fovValues = cameraShakeAnim.GetFovValues(cameraShakeAnim.time);
            }

            if (_cameraOverrideFrac > 0f)
            {
                // While paused, the camera is held at the last pose written here.
                if (Time.timeScale == 0f)
                {
                    Globals.cameraScript.transform.position = _cachedCameraPos;
                    Globals.cameraScript.transform.rotation = _cachedCameraRot;
                }
                else
                {
                    // Normal logic
                    Vector3 desiredCamPos = dummyCameraTransform.position;
                    // The x stays mostly on the dummy, pulled 7.5% toward the current camera; with
                    // dummy x 10 and camera x 0 the result is 9.25.
                    desiredCamPos.x = Mathf.Lerp(
                        desiredCamPos.x,
                        Globals.cameraScript.transform.position.x,
                        0.075f);

                    // A weight of 1 puts the camera on the target, and 0 leaves it where other
                    // code placed it.
                    Globals.cameraScript.transform.position = Vector3.Lerp(
                        Globals.cameraScript.transform.position,
                        desiredCamPos,
                        _cameraOverrideFrac);
                    
                    // The shake is multiplied on after the slerp, so it applies in the camera's
                    // local frame on top of the blended rotation.
                    Globals.cameraScript.transform.rotation = Quaternion.Slerp(
                        Globals.cameraScript.transform.rotation,
                        dummyCameraTransform.rotation,
                        _cameraOverrideFrac) * shakeRotation;

                    _cachedCameraPos = Globals.cameraScript.transform.position;
                    _cachedCameraRot = Globals.cameraScript.transform.rotation;
                }
            }

            // Written every frame in these states, even when the override weight is zero, so the
            // shake's field of view offset keeps playing.
            compositorParams.fieldOfView = cameraShakeAnim.startFov + fovValues;
        }
    }
}
