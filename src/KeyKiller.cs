/*
 * Drives a trap that hovers near a rest point, unfolds and spreads its two pods over timed phases,
 * catches a key that enters its trigger or crosses its proximity zone, seals it in amber, then
 * reopens and flies the amber to a spawn point. Update runs a state machine on myState, and only
 * closed, opening, ready, keycatched and openWithAmber have a per-frame method. The amber flight
 * runs from the flyToSpawnPoint flag alongside those states. Start must run first because it hooks
 * the trigger events, registers with the spawn point and folds the pods shut. OpenKiller begins
 * the sequence, and isOn together with initilized decide whether a key in the trigger is caught at
 * once or held in keyInsideTrigger.
 */
using UnityEngine;
using DG.Tweening;

public class KeyKiller : MonoBehaviour
{

    /// <summary>
    /// Receives the antenna, ring and react triggers. LateUpdate also copies the pod positions onto
    /// its animatorPod transforms every frame.
    /// </summary>
    public KeyKillerAnimationLogic animationLogic;


    public bool autoOpen = true;

    /// <summary>
    /// When set, Start skips registering with keySpawnPoint and puts the killer in the cutscene
    /// state, which Update's switch does not move.
    /// </summary>
    public bool iscutSceneKiller;
    /// <summary>
    /// cutscene is set only from Start, and flyToSpawn is never assigned because the flight is
    /// tracked by the flyToSpawnPoint flag instead.
    /// </summary>
    public enum KeyKillerState
    {
        closed,
        opening,
        ready,
        keycatched,
        openWithAmber,
        flyToSpawn,
        cutscene,
    }

    public KeySpawnPoint keySpawnPoint;
    public KeyAmber amber;
    public Transform customTarget;
    /// <summary>
    /// Its x rotation runs from -90 (folded, set in Start) to 0 while opening; the y and z rotation
    /// is kept.
    /// </summary>
    public Transform podRotater;
    public Transform pod1;
    public Transform pod2;

    public Transform pod1AnimTransform;
    public Transform pod2AnimTransform;

    /// <summary>
    /// Shared closed position for both pods. Open offsets are measured along local z from it, with
    /// pod1 moving forward and pod2 moving back.
    /// </summary>
    public Transform pod1ClosedTarget;
    public Transform amberInPodTarget;

    /// <summary>
    /// LateUpdate stretches this to the distance between the animated pods. Its space also holds
    /// the caught key's local position, so the key follows the thread as it scales.
    /// </summary>
    public Transform amberThreadScaler;
    public AmberAnimationStrip amberAnimationStrip_open;
    public AmberAnimationStrip amberAnimationStrip_spit;
    public CollisionEvents trigger;
    public CollisionEvents keyProximityTrigger;

    public AnimationCurve rotateCurve;
    public AnimationCurve splitCurve;
    public AnimationCurve keyCatched_CloseCurve;
    public AnimationCurve keyCatched_OpenCurve;
    public AnimationCurve flyCurve;
    public Light pointLight;


    public Rigidbody springTargetTransform;
    /// <summary>
    /// Moved beside the killer in Start. Its Rigidbody speed feeds the hover audio, and a warp-in
    /// pushes it sideways.
    /// </summary>
    public Transform springTransform;


    [Header("---- Audio ----")]
    public AudioSourceController hoverAud;
    bool isHoverAudPlaying;
    /// <summary>
    /// The "filtered_speed" parameter on hoverAud. It tracks spring speed while ready or flying and
    /// is held at catchHoverParamValue while a key is being sealed.
    /// </summary>
    AudioParameter speedParam;
    [Range(0, 1)]
    public float catchHoverParamValue;
    /// <summary>
    /// The speed that maps to a parameter value of 1. With the default 5.2, a velocity of 2.6 gives
    /// 0.5.
    /// </summary>
    public float audioMaxSpeed = 5.2f;
    Rigidbody audioRigidbody;
    public UniverseEvent breatheSound;
    public UniverseEvent trapSound;
    public UniverseEvent extendSound;
    public UniverseEvent shootResinSound;

    [Header("---- Audio First Encounter ----")]
    [SerializeField] bool isFirstEncounter;
    public AudioSourceController audOpenFirst;
    public float firstHoverAudioDelay;
    bool scheduleHoverAudio;
    float hoverAudioWaitCount;

    /// <summary>
    /// Eases toward 1 in the closed and ready states and toward 0 otherwise, at one unit per
    /// second. It scales the bob amplitude.
    /// </summary>
    float hoverScale = 1f;
    Vector3 currentHover = Vector3.zero;
    float hoverTimer;


    [Space]
    public Vector3 startOffset;
    public PullTranslater optional_PullMover;
    public bool hideAtStart;
    public WarpPoint GetForceFromThisWarppoint;

    Material amberThreadMaterialInstance;


    /// <summary>
    /// A key that entered the catch trigger while the killer was off or not yet opened. It is
    /// caught as soon as both conditions allow.
    /// </summary>
    Key keyInsideTrigger;
    /// <summary>
    /// The key inside the proximity zone, plus the side it entered from (+1 or -1 on local x).
    /// Crossing to the other side catches it.
    /// </summary>
    Key _inProximityKey;
    int _initialKeyDirection;


    Vector3 fogPos;
    Vector3 posBetweenPods;

    /// <summary>
    /// Rest position captured in Start before startOffset is applied. Its x and z also set the
    /// hover phase.
    /// </summary>
    Vector3 killerStartPos;


    KeyKillerState myState;

    Vector3 rotaterStartEuler;
    /// <summary>
    /// pod1's authored local z, read before Start closes the pods. It is the full open offset of
    /// each pod.
    /// </summary>
    float splitDistance;

    Renderer[] allRenderers;
    Color amberThreadStartColor;
    bool isOn;

    Key keyCatched;

    /// <summary>
    /// Saved return speed of the pull mover. It is zeroed during a catch and restored when the
    /// killer returns to ready.
    /// </summary>
    float pullMoverMoveBackSpeed;

    Vector3 pos1AtKill;
    Vector3 pos2AtKill;
    Vector3 keyInAmber1LocalPos;

    /// <summary>
    /// Set by the first successful OpenKiller. Until then, keys in the trigger are only remembered.
    /// </summary>
    bool initilized;
    float flyUpTimer;
    /// <summary>
    /// Grows while the player is within 30 units and has a key following them. Nothing here resets
    /// it.
    /// </summary>
    float keyHasBeenPickedUpTimer;
    /// <summary>
    /// Time since opening began. It is not reset, so ReadyToAlertKey stays true after the first
    /// opening.
    /// </summary>
    float openingTimer;
    bool openAmberThreadAnimPlayed;

    private void Awake()
    {




        // Without pod1 the object disables itself, so Start and Update never run for it.
        if (pod1 == null)
        {
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Goes through OpenKiller, so it does nothing unless the killer is still closed.
    /// </summary>
    public void SetLoad_Open()
    {
        OpenKiller();
    }

    void Start()
    {




        trigger.OnTriggerEnterEvent += OnTriggerEnterEvent;
        trigger.OnTriggerExitEvent += OnTriggerExitEvent;
        keyProximityTrigger.OnTriggerEnterEvent += OnProximityTriggerEnter;
        keyProximityTrigger.OnTriggerExitEvent += OnProximityTriggerExit;

        if (GetForceFromThisWarppoint != null)
        {
            GetForceFromThisWarppoint.warpInParticlesPlayEvent += AddWarpPointForce;
        }


        // Cutscene killers are not registered with the spawn point.
        if (!iscutSceneKiller)
        {
            keySpawnPoint.AddKeyKiller(this);
        }







        // The spring becomes the next sibling after the killer, so it no longer moves as the
        // killer's child.
        springTransform.parent = this.transform.parent;
        springTransform.SetSiblingIndex(this.transform.GetSiblingIndex() + 1);




        // This uses the pods' authored open positions, since the pods are closed only further
        // down. The trigger is centred between them at its own height and its x scale is set to
        // their separation; pods at local z 1.5 and -1.5 give a width of 3.
        Vector3 podCenter = (pod1.position + pod2.position) * 0.5f;
        podCenter.y = trigger.transform.position.y;
        trigger.transform.position = podCenter;
        Vector3 keyTriggerScale = trigger.transform.localScale;
        keyTriggerScale.x = (pod1.localPosition - pod2.localPosition).magnitude;
        trigger.transform.localScale = keyTriggerScale;


        speedParam = new AudioParameter(hoverAud, "filtered_speed", this);
        audioRigidbody = springTransform.GetComponent<Rigidbody>();




        // initilized is still false here, so TurnOn only sets isOn.
        TurnOn();

        myState = KeyKillerState.closed;

        // Amber that does not start in the hive stays hidden until a catch places it in the pods.
        if (amber)
        {
            if (!amber.startsInKeyHive)
            {
                amber.gameObject.SetActive(false);
            }
        }

        // Reads the open layout before the pods are collapsed to the closed target and folded to
        // -90 on x.
        rotaterStartEuler = podRotater.localRotation.eulerAngles;
        splitDistance = pod1.localPosition.z;



        pod1.localPosition = pod1ClosedTarget.localPosition;
        pod2.localPosition = pod1ClosedTarget.localPosition;
        Vector3 red = rotaterStartEuler;
        red.x = -90;
        podRotater.localRotation = Quaternion.Euler(red);


        killerStartPos = transform.position;
        transform.position = killerStartPos + startOffset;



        if (iscutSceneKiller)
        {
            myState = KeyKillerState.cutscene;
        }

        if (hideAtStart)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Ignored during a catch or an active warp. Otherwise it records the entering key and the side
    /// it came from.
    /// </summary>
    private void OnProximityTriggerEnter(Collider coll)
    {
        if(myState == KeyKillerState.keycatched)
        {
            return;
        }

        if (Globals.warpManager.IsWarpActive())
        {
            return;
        }

        Key key = coll.GetComponent<Key>();
        if(key == null)
        {
            return;
        }

        _inProximityKey = key;
        // Mathf.Sign returns 1 for zero, so a key exactly on the centre plane counts as the
        // positive side.
        _initialKeyDirection = (int)Mathf.Sign(transform.InverseTransformPoint(_inProximityKey.transform.position).x);
    }

    private void OnProximityTriggerExit(Collider coll)
    {
        // Any key leaving clears the tracked key, whether or not it is the one recorded.
        if(coll.GetComponent<Key>() == null)
        {
            return;
        }

        _inProximityKey = null;
    }

    public void NoLongerHide()
    {
        gameObject.SetActive(true);
    }
    /// <summary>
    /// Enables catching. If the killer is already initialized and a key waits in the trigger, that
    /// key is caught immediately.
    /// </summary>
    public void TurnOn()
    {

        isOn = true;

        if (initilized && keyInsideTrigger)
        {
            Kill(keyInsideTrigger);
            keyInsideTrigger = null;
        }
    }

    /// <summary>
    /// Catches only from ready or opening; any other state ignores the call.
    /// </summary>
    void Kill(Key key)
    {

        if (myState != KeyKillerState.ready && myState != KeyKillerState.opening)
        {
            return;
        }
        keyCatched = key;
        keyInsideTrigger = null;
        _inProximityKey = null;
        key.CatchInAmberThread();


        Globals.player.SetKeyFollowingPlayer(null);

        myState = KeyKillerState.keycatched;
        animationLogic.PlayAntennasFoldIn();

        catchedTimer = 0;
        posBetweenPods = (pod1.transform.localPosition + pod2.transform.localPosition) * 0.5f;
        // The key is stored in amberThreadScaler space, so UpdateKeyCatched can slide it toward
        // the thread axis while the thread rescales.
        keyInAmber1LocalPos = amberThreadScaler.worldToLocalMatrix.MultiplyPoint(key.transform.position);




        if (amber)
        {
            amber.KeyCaught();
        }

        // Start points for the pods' close, which UpdateKeyCatched lerps from.
        pos1AtKill = pod1.localPosition;
        pos2AtKill = pod2.localPosition;
        UniverseEvent.Trigger(trapSound, this);

        // Freezes the pull mover's return while the catch plays out; UpdateOpenWithAmber restores
        // the saved speed.
        if (optional_PullMover)
        {

            pullMoverMoveBackSpeed = optional_PullMover.autoMoveBackTo1Speed;
            optional_PullMover.autoMoveBackTo1Speed = 0;
        }
    }

    /// <summary>
    /// Works only from closed, so repeated calls are ignored.
    /// </summary>
    public void OpenKiller()
    {
        if (myState != KeyKillerState.closed)
        {
            return;
        }

        initilized = true;
        myState = KeyKillerState.opening;


        // Calling TurnOn again now that initilized is true catches a key that was waiting in the
        // trigger.
        if (isOn)
        {
            TurnOn();

        }

        if(isFirstEncounter)
        {
            Audio.Play(audOpenFirst, this);
        }
        else
        {
            UniverseEvent.Trigger(extendSound, this);
        }
    }

    public void KeyUsed()
    {

        TurnOff();
    }

    /// <summary>
    /// New keys are then held in keyInsideTrigger instead of caught; a key already caught is
    /// unaffected.
    /// </summary>
    public void TurnOff()
    {

        isOn = false;
    }

    void OnTriggerEnterEvent(Collider coll)
    {

        if(myState == KeyKillerState.keycatched)
        {
            return;
        }

        Key key = coll.GetComponent<Key>();
        if (key)
        {
            // If not yet allowed, the key is remembered and caught later by TurnOn or by Update's
            // retry.
            if (isOn && initilized)
            {
                Kill(key);

            }
            else
            {
                keyInsideTrigger = key;
            }

        }

    }


    void OnTriggerExitEvent(Collider coll)
    {
        //need to track this so turning the tune on is applied safely.

        Key key = coll.GetComponent<Key>();
        if (key == keyInsideTrigger)
        {
            keyInsideTrigger = null;
        }
    }

    public bool IsInitialized()
    {
        return initilized;
    }

    void UpdateClosed()
    {

        // 900 is 30 squared. Example: after 0.25 s of this, Lerp(1, 0, 0.25) leaves 75% of
        // startOffset.
        if ((Globals.player.transform.position - transform.position).sqrMagnitude < 900f && Globals.player.GetKeyFollowingPlayer() != null)
        {
            keyHasBeenPickedUpTimer += Time.deltaTime;
        }
        if (customTarget == null)
        {
            transform.position = killerStartPos + (currentHover + startOffset * Mathf.Lerp(1f, 0f, keyHasBeenPickedUpTimer));
        }
        else
        {
            transform.position = customTarget.position + (currentHover + startOffset * Mathf.Lerp(1f, 0f, keyHasBeenPickedUpTimer));
        }
        UpdateStretchAmberThreads();

        // Stops the hover loop whenever the killer sits closed.
        if (isHoverAudPlaying)
        {
            Audio.Stop(hoverAud, this);
            isHoverAudPlaying = false;
        }
    }

    public bool ReadyToAlertKey()
    {
        return openingTimer > 1.1f;
    }

    /// <summary>
    /// Timeline: over 0 to 0.85 s the rotater unfolds through rotateCurve. From 1.15 s to 2.325 s
    /// the pods spread through keyCatched_OpenCurve, and at the end the state becomes ready.
    /// Example: at 1.7375 s, podWidenT is 0.5.
    /// </summary>
    void UpdateOpening()
    {

        if (!isFirstEncounter)
        {
            if (!isHoverAudPlaying)
            {
                Audio.Play(hoverAud, this);
                isHoverAudPlaying = true;
            }
        }


        // On a first encounter, the hover loop is scheduled once and Update plays it after the
        // delay.
        if (isFirstEncounter && !isHoverAudPlaying && !scheduleHoverAudio)
        {
            scheduleHoverAudio = true;
        }

        openingTimer += Time.deltaTime;

        float rotateT = Mathf.InverseLerp(0f, 0.75f, openingTimer);
        rotateT = rotateCurve.Evaluate(rotateT);
        if (customTarget == null)
        {
            transform.position = killerStartPos + (currentHover);
        }
        else
        {
            transform.position = customTarget.position + (currentHover);
        }

        float closePodsT = Mathf.InverseLerp(0f, 0.85f, openingTimer);
        closePodsT = rotateCurve.Evaluate(closePodsT);
        // Re-reading the rotation each frame keeps its y and z, so only x is driven.
        rotaterStartEuler = podRotater.localRotation.eulerAngles;
        pod1.localPosition = pod1ClosedTarget.localPosition;
        Vector3 red = rotaterStartEuler;
        red.x = -90 * (1f - closePodsT);
        podRotater.localRotation = Quaternion.Euler(red);

        float podWidenT = Mathf.InverseLerp(1.15f, 1.15f + 1.175f, openingTimer);
        // This flag is never reset, so the open-thread animation plays only on the first opening.
        if(podWidenT > 0f && !openAmberThreadAnimPlayed)
        {
            openAmberThreadAnimPlayed = true;
            amberAnimationStrip_open.PlayAnimation();
        }
        float c = keyCatched_OpenCurve.Evaluate(podWidenT);
        pod1.localPosition = pod1ClosedTarget.localPosition + Vector3.forward * splitDistance * c;
        pod2.localPosition = pod1ClosedTarget.localPosition - Vector3.forward * splitDistance * c;
        UpdateStretchAmberThreads();


        if (podWidenT >= 1f )
        {
            myState = KeyKillerState.ready;
        }


    }

    void UpdateReady()
    {
        if (customTarget == null)
        {
            transform.position = killerStartPos + (currentHover);
        }
        else
        {
            transform.position = customTarget.position + (currentHover);
        }

        speedParam.Set(GetSpeedNormalized());

    }

    public bool AmberIsOff()
    {
        return amberIsOff;
    }


    float catchedTimer;
    Quaternion amberStartRotation;
    /// <summary>
    /// The pods hold for 0.1 s, then close onto their midpoint over 0.225 s while the key slides
    /// toward the thread axis at 1 unit per second on x and z.
    /// </summary>
    void UpdateKeyCatched()
    {


        speedParam.Set(catchHoverParamValue);
        if (customTarget == null)
        {
            transform.position = killerStartPos + (currentHover);
        }
        else
        {
            transform.position = customTarget.position + (currentHover);
        }


        catchedTimer += Time.deltaTime;
        float podCloseT = Mathf.InverseLerp(0.1f, 0.1f + 0.225f, catchedTimer);
        podCloseT = keyCatched_CloseCurve.Evaluate(podCloseT);
        pod1.localPosition = Vector3.Lerp(pos1AtKill, posBetweenPods, podCloseT);
        pod2.localPosition = Vector3.Lerp(pos2AtKill, posBetweenPods, podCloseT);
        UpdateStretchAmberThreads();

        keyInAmber1LocalPos.x = Mathf.MoveTowards(keyInAmber1LocalPos.x, 0f, Time.deltaTime);
        keyInAmber1LocalPos.z = Mathf.MoveTowards(keyInAmber1LocalPos.z, 0f, Time.deltaTime);
        keyCatched.transform.position = amberThreadScaler.localToWorldMatrix.MultiplyPoint(keyInAmber1LocalPos);

        // Once closed, the amber appears at amberInPodTarget with zero volume-light scale and
        // light range, so UpdateOpenWithAmber can grow them. The timers for the next phase are
        // reset here.
        if (podCloseT >= 1f)
        {
            amberIsOff = true;
            amber.transform.position = amberInPodTarget.position;
            amber.transform.rotation = amberInPodTarget.rotation;
            amber.gameObject.SetActive(true);
            amber.volumeLightTransform.localScale = Vector3.zero;
            amber.ActivatePulsing();
            amber.pointLight.range = 0f;
            myState = KeyKillerState.openWithAmber;
            amberAnimationStrip_open.DisableAnimation();
            amberAnimationStrip_spit.DisableAnimation();
            keyCatched.DisableKey();
            openWithAmberTimer = 0;
            flyToSpawnPointTimer = 0f;
            amberStartRotation = amber.transform.localRotation;
            amber.pointLight.transform.position = amber.transform.position + Vector3.down * 1f;
        }

    }

    float openWithAmberTimer;
    bool flyToSpawnPoint;
    bool amberFlyHasBeenStarted;
    bool amberThreadReset;
    bool unlockAnimPlayed;
    bool antennasBackOut;
    bool lockAnimPlayed;
    bool amberIsOff;
    float flyToSpawnPointTimer;
    float startDistancetoSpawn;
    Vector3 amberStartPos;
    /// <summary>
    /// Timeline from the catch: lock rings at 0.075 s and unlock rings at 0.65 s. From 1.5 s the
    /// pods reopen over 1.875 s (ct). The amber turns upright over 2.05 s, and the killer light
    /// dims over 3 s (kobt). Resin spits after 3.75 s, amberIsOff clears after 4.25 s, and the
    /// state returns to ready once the flight ends and kobt reaches 1.
    /// </summary>
    void UpdateOpenWithAmber()
    {
        if (!amberFlyHasBeenStarted)
        {
            speedParam.Set(catchHoverParamValue);
        }
        else
        {
            speedParam.Set(GetSpeedNormalized());
        }
        if (customTarget == null)
        {
            transform.position = killerStartPos + (currentHover);
        }
        else
        {
            transform.position = customTarget.position + (currentHover);
        }
        openWithAmberTimer += Time.deltaTime;



        if (!lockAnimPlayed && openWithAmberTimer >= 0.075f)
        {
            lockAnimPlayed = true;
            animationLogic.PlayLockRings();
        }

        if (!unlockAnimPlayed && openWithAmberTimer > 0.3f + 0.35f)
        {
            unlockAnimPlayed = true;
            animationLogic.PlayUnlockRings();
        }

        float ct = Mathf.InverseLerp(1.5f, 1.5f + 1.875f, openWithAmberTimer);
        ct = keyCatched_OpenCurve.Evaluate(ct);
        amber.volumeLightTransform.localScale = amber.GetVolumeLightStartScale() * ct;
        pod1.localPosition = pod1ClosedTarget.localPosition + Vector3.forward * splitDistance * ct;
        pod2.localPosition = pod1ClosedTarget.localPosition - Vector3.forward * splitDistance * ct;
        UpdateStretchAmberThreads();
        // The amber light reaches full range at ct 0.8, because lightT is ct × 1.25.
        float lightT = Mathf.Min(1f, ct * 1.25f);
        amber.pointLight.range = Mathf.Lerp(0, amber.GetPointLightStartRange(), lightT);
        float oct = Mathf.InverseLerp(1.5f, 1.5f + 2.05f, openWithAmberTimer);
        oct = rotateCurve.Evaluate(oct);
        // The amber rides the pod midpoint until its flight takes over.
        if (!amberFlyHasBeenStarted)
        {
            amber.transform.position = (pod1.position + pod2.position) * 0.5f;
        }
        if (oct > 0)
        {
            amber.transform.localRotation = Quaternion.Lerp(amberStartRotation, Quaternion.identity, oct);
        }

        float kobt = Mathf.InverseLerp(1.5f, 1.5f + 3f, openWithAmberTimer);
        // ct is zero before 1.5 s, so the killer light is left alone until the reopen starts.
        if (ct > 0f)
        {
            pointLight.intensity = Mathf.Lerp(20, 0, kobt);
            pointLight.range = Mathf.Lerp(1f, 1.4f, kobt);
        }

        if (!antennasBackOut && ct > 0.98f)
        {
            animationLogic.PlayAntennasFoldOut();
            antennasBackOut = true;
        }

        if (!amberThreadReset && ct >= 1f && openWithAmberTimer > 2.25f + 1.5f)
        {
            amberAnimationStrip_spit.PlayAnimation();
            amberThreadReset = true;
            UniverseEvent.Trigger(shootResinSound, this);
        }

        if (amberThreadReset && openWithAmberTimer > 2.25f + 2f)
        {

            if (amberIsOff)
            {
                amberIsOff = false;
            }
        }

        // The flight starts once lightT reaches 0.1, which is ct 0.08. The horizontal distance to
        // the spawn point sets the flight length.
        if (!amberFlyHasBeenStarted && lightT >= .1f)
        {
            flyToSpawnPoint = true;
            amberFlyHasBeenStarted = true;
            flyToSpawnPointTimer = 0f;
            Vector3 diff = amber.transform.position - keySpawnPoint.transform.position;
            diff.y = 0;
            amberStartPos = amber.transform.position;
            startDistancetoSpawn = diff.magnitude;
        }
        // The reset flags allow the next catch to replay the ring, antenna and spit steps.
        if (amberFlyHasBeenStarted && !flyToSpawnPoint && ct >= 1f && kobt >= 1f)
        {
            lockAnimPlayed = false;
            unlockAnimPlayed = false;
            antennasBackOut = false;
            myState = KeyKillerState.ready;
            amberFlyHasBeenStarted = false;
            amberThreadReset = false;
            if (optional_PullMover)
            {

                optional_PullMover.autoMoveBackTo1Speed = pullMoverMoveBackSpeed;
            }
        }
    }

    void UpdateStretchAmberThreads()
    {
    }

    void LateUpdate()
    {
        if (ObjectUtils.HasObjectValue(animationLogic))
        {
            animationLogic.animatorPod2.position = pod1.position;
            animationLogic.animatorPod1.position = pod2.position;
        }
        // The floor of 0.0001 keeps the scale from reaching zero, which keeps worldToLocalMatrix
        // usable for the key position.
        float amberThreadHeight = Mathf.Max(0.0001f, Vector3.Distance(pod1AnimTransform.position, pod2AnimTransform.position));
        amberThreadScaler.localScale = new Vector3(1f, amberThreadHeight, 1f);
    }
    /// <summary>
    /// Called from Update whenever flyToSpawnPoint is set, whatever the state. The clock speed
    /// ramps from 0.4 to 2 over its first 2.5 units. Duration is 1 + 0.2 × distance, so 10 units
    /// gives 2. The target is 5.6 above the spawn point.
    /// </summary>
    void UpdateFlyToSpawn()
    {

        float newSpeed = Mathf.Lerp(0.4f, 2f, Mathf.InverseLerp(0f, 2.5f, flyToSpawnPointTimer));
        flyToSpawnPointTimer += Time.deltaTime * newSpeed;

        float time = 1f + startDistancetoSpawn * 0.2f;

        float t = Mathf.InverseLerp(0f, 0f + time, flyToSpawnPointTimer);
        // The wobble gets the raw fraction; movement uses the curved value.
        amber.amberWobble.frac = t;
        t = flyCurve.Evaluate(t);
        amber.pointLight.transform.position = amber.transform.position + Vector3.down * Mathf.Lerp(1, 3, t);
        Vector3 target = keySpawnPoint.transform.position;
        target.y += 5.6f;
        Vector3 p = Vector3.Lerp(amberStartPos, target, t);
        amber.transform.position = p;


        // On arrival, the amber and the caught key are handed to the spawn point and the flight
        // flag ends.
        if (t >= 1f)
        {
            flyToSpawnPoint = false;
            keySpawnPoint.AddAmberToSpawnPoint(amber);
            keyCatched.SetCurrentSpawnPoint(keySpawnPoint);
            amber.ReadyToCharge();
            amber.AddKeyToAmber(keyCatched);
        }
    }

    public KeyKillerState GetState()
    {
        return myState;
    }


    void AddWarpPointForce(WarpPoint warpPoint)
    {
        // Shoves the spring 2 units along world x. The react animation plays only when the killer
        // is ready.
        springTransform.transform.position += Vector3.right * 2f;

        if (myState == KeyKillerState.ready)
        {
            animationLogic.PlayPlayerWarpInWithKeyReact();
           
           

        }
    }

    private void Update()
    {
        if (_inProximityKey != null)
        {
            // A sign change means the key passed through the killer's local yz plane since
            // entering.
            if (Mathf.Sign(transform.InverseTransformPoint(_inProximityKey.transform.position).x) != _initialKeyDirection
                && myState != KeyKillerState.keycatched
                && !Globals.warpManager.IsWarpActive() )
            {

                Kill(_inProximityKey);
                _inProximityKey = null;
            }
        }



        hoverTimer += Time.deltaTime;
        if (myState == KeyKillerState.closed || myState == KeyKillerState.ready)
        {
            hoverScale = Mathf.MoveTowards(hoverScale, 1f, Time.deltaTime);
        }
        else
        {
            hoverScale = Mathf.MoveTowards(hoverScale, 0f, Time.deltaTime);
        }
        // Bob of 0.2 amplitude. The phase is offset by the rest x+z so that nearby killers do not
        // move in step.
        currentHover = Vector3.up * 0.2f * hoverScale * Mathf.Sin(hoverTimer + killerStartPos.x + killerStartPos.z);
        switch (myState)
        {
            case KeyKillerState.closed:
                UpdateClosed();
                break;

            case KeyKillerState.opening:
                UpdateOpening();
                break;

            case KeyKillerState.ready:
                UpdateReady();
                break;

            case KeyKillerState.keycatched:
                UpdateKeyCatched();
                break;

            case KeyKillerState.openWithAmber:
                UpdateOpenWithAmber();
                break;
            default:
                break;
        }

        if (flyToSpawnPoint)
        {
            UpdateFlyToSpawn();
        }


        // Kill clears keyInsideTrigger only when it succeeds, so a held key is retried every frame
        // until the state allows the catch.
        if (initilized && isOn && keyInsideTrigger != null)
        {
            Kill(keyInsideTrigger);
        }


        if(scheduleHoverAudio)
        {
            hoverAudioWaitCount += Time.deltaTime;
            if(hoverAudioWaitCount >= firstHoverAudioDelay)
            {
                Audio.Play(hoverAud, this);
                scheduleHoverAudio = false;
                isHoverAudPlaying = true;
                isFirstEncounter = false;
            }
        }
    }

    float GetSpeedNormalized()
    {
        // Clamping before dividing keeps the result between 0 and 1.
        return Mathf.Clamp(audioRigidbody.velocity.magnitude, 0, audioMaxSpeed) / audioMaxSpeed;
    }
}
