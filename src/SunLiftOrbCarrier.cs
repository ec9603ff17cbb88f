/*
 * Carries an orb along a scripted route and sets it into an orb container, while scaling and
 * spinning a ring of spheres and optionally steering a custom camera target. Update advances a
 * single state field and a shared stateTimer and dispatches to one routine per state. The
 * fixed-path route goes flyUp, flyPath, optionally flyPath2, then dropOrb and finished, and
 * targets targetDropOrbContainer. The PathConfig route goes flyUp, FollowPath, DropOrbPath and
 * OrbRest, and the carrier advances as the player follows it. An orb must be given through SetOrb,
 * AttachOrbToCarrier or DisconnectFromLift before SetFlyUpState, because that method reads the
 * orb's position. LateUpdate then places the camera target between the player and the carriers'
 * midpoint.
 */
using UnityEngine;


using Gameplay;
using Gameplay.OrbAndAbilities;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;





/// <summary>
/// Other carriers read GetState and the transform of this class through otherSunCarries, so one
/// carrier's dropOrb state can release the others.
/// </summary>
public class SunLiftOrbCarrier : MonoBehaviour
{
    
    /// <summary>
    /// Holds the orb before the carrier takes it; DisconnectFromLift empties its inner
    /// orbContainer.
    /// </summary>
    public OrbSwitchForLiftAnimation orbContainerWithCover;
    /// <summary>
    /// Start resolves this GUID reference into targetDropOrbContainer, the container that the
    /// fixed-path route drops into.
    /// </summary>
    public GuidReference targetDropOrbContainer_ref;
    public GuidReference targetDropOrbContainerWithCover_ref;
    public AnimationCurve flyUpFromLiftCuve;
    public SmoothPath smoothPath;
    public float flyTime = 2;
    public AnimationCurve flyCuve;
    public SmoothPath smoothPath2;
    public float flyTime2 = 2;
    public AnimationCurve flyCuve2;
    public float dropTime = 1;
    public AnimationCurve dropCurve;
    /// <summary>
    /// Each sphere is scaled from its stored start scale by sphereScaleFrac every frame, so 0 hides
    /// it and 1 shows it at full size.
    /// </summary>
    public Transform[] spheres;
    Vector3[] sphereStartScales;
    public Transform sphereRotater1;
    public Transform sphereRotater2;
    public Transform customCameraTransform;
    /// <summary>
    /// Used in two ways: if any of these is in dropOrb, this carrier may drop as well, and their
    /// positions are averaged into the camera midpoint.
    /// </summary>
    public SunLiftOrbCarrier[] otherSunCarries;
    public GuidReference nearbyWarpPedestal_ref;
    public WarpPedestal nearbyWarpPedestal;
    /// <summary>
    /// Multiplies how fast stateTimer advances. It ramps toward 1.33 while the player is near the
    /// target in the fly states and is reset to 1 on each drop or path change.
    /// </summary>
    private float speedUpScale = 1;

    [Space]
    public float pathFriction = 2;
    /// <summary>
    /// Within this distance of the path end, the speed cap falls toward pathBreakFactorMin times
    /// pathSpeedMax.
    /// </summary>
    public float pathEndBreakDistance = 10;
    /// <summary>
    /// Added to the auto-progress length to set how far from the start the backward speed cap
    /// reaches full strength.
    /// </summary>
    public float pathStartBreakDistance = 10;
    public float pathBreakFactorMin = 0.2f;
    /// <summary>
    /// The carrier only advances for a nearby player while its distance to the player's nearest
    /// path point is under this value.
    /// </summary>
    public float pathAccelerationDistance = 15;
    public float playerAccelerationDistance = 10;
    /// <summary>
    /// When not advancing, the carrier drifts backward only if it is farther than this from the
    /// player's nearest path point.
    /// </summary>
    public float pathReturnDistance = 3;

    [Header("--- Wobble ---")]
    public float wobbleSmoothTimer = 1.5f;
    public float wobbleSize = 1.5f;
    public float wobbleFrequencyMin = 1;
    public float wobbleFrequencyMax = 1.5f;
    [Space]
    public float wobbleWaveSize = 1;
    public float wobbleWaveSpeed = 1;

    /// <summary>
    /// Set by SetFlyUpState and read only by FlyUpState.
    /// </summary>
    Vector3 flyUpTargetPos;
    float currentFlyUpDuration;
    float currentFlyUpProgressDuration;

    /// <summary>
    /// Path handed over when fly-up finishes. A null config or a config without a path sends the
    /// carrier to flyPath instead.
    /// </summary>
    PathConfig nextPathConfig;
    PathConfig currentPathConfig;

    OrbContainer targetDropOrbContainer;

    OrbSwitchForLiftAnimation targetDropOrbContainerWithCover;
    public KeyBarrierCluster keyBarrierCluster;
    public bool forceCloseTargetOrbContainer;

    public PathConfig groundPath;
    public PathConfig pedestalPath;

    /// <summary>
    /// Starts as idle, the enum's first value, so Update only wobbles and scales the spheres until
    /// a Set... method runs.
    /// </summary>
    State state;
    float stateTimer;
    float sphereScaleFrac;
    Vector3 startPos;
    Orb orb;
    /// <summary>
    /// Scales the camera's offset from the player toward the carriers in LateUpdate. It rises in
    /// the flight states and falls back to 0 during drops and in finished.
    /// </summary>
    float customCamFrac;
    /// <summary>
    /// Start point of the drop lerp, captured when the orb stops following the carrier.
    /// </summary>
    Vector3 orbPosAtStartDrop;

    /// <summary>
    /// Position along currentPathConfig.path as a fraction of its length. It changes by speed
    /// divided by path length each frame.
    /// </summary>
    float pathFraction;
    [Space]
    public float pathAcceleration;
    public float pathReturnAcceleration;
    public float pathSpeedMax;
    float currentPathSpeed;

    /// <summary>
    /// Random drift added to the path position, scaled by wobbleFraction. It is computed every
    /// frame but only applied in FollowPath.
    /// </summary>
    Vector3 wobbleOffset;
    Vector3 wobbleTarget;
    float wobbleTimer;
    Vector3 wobbleVelocity;
    float wobbleFraction;

    private void Awake() {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    /// <summary>
    /// The spheres start hidden at zero scale. Their authored scales are kept so that
    /// sphereScaleFrac can restore them.
    /// </summary>
    private void Start()
    {
        // store sphere scales
        sphereStartScales = new Vector3[spheres.Length];
        for (int i = 0; i < spheres.Length; i++) {
            sphereStartScales[i] = spheres[i].localScale;
            spheres[i].localScale = Vector3.zero;
        }

        // get orb container reference
        if (targetDropOrbContainer_ref.gameObject) {
            targetDropOrbContainer = targetDropOrbContainer_ref.gameObject.GetComponent<OrbContainer>();
        }
        if (targetDropOrbContainerWithCover_ref.gameObject) {
            targetDropOrbContainerWithCover = targetDropOrbContainerWithCover_ref.gameObject.GetComponent<OrbSwitchForLiftAnimation>();
        }

        // get warp pedestal reference
        if (nearbyWarpPedestal_ref.gameObject) {
            nearbyWarpPedestal = nearbyWarpPedestal_ref.gameObject.GetComponentNoAlloc<WarpPedestal>();
        }

        // Only configs with an assigned path are set up. Their container getters return null until
        // Setup has run.
        if (groundPath != null && groundPath.path != null) {
            groundPath.Setup();
        }
        if (pedestalPath != null && pedestalPath.path != null) {
            pedestalPath.Setup();
        }
    }


    /// <summary>
    /// The orb follows the carrier, so the carrier first jumps to the orb's position and the lerp
    /// starts where the orb is. The orb is also released from any container it sits in. The target
    /// container is locked against pick-up and put-down until a drop re-enables it.
    /// </summary>
    public void SetFlyUpState(Vector3 targetPos, PathConfig nextPathConfigSet,  float flyUpDuration = 1.5f, float flyUpProgressDuration = 2f) {

        nextPathConfig = nextPathConfigSet;
        currentFlyUpDuration = flyUpDuration;
        currentFlyUpProgressDuration = flyUpProgressDuration;


        // save start pos
        startPos = orb.transform.position;
        transform.position = startPos;

        // disconnect orb from currentlyAttached Orb Container
        OrbContainer curPickUp = orb.GetCurrentOrbContainer();
        if (curPickUp) {
            curPickUp.ReleaseOrb();
        }

        orb.SetTransformToFollow(transform);

        stateTimer = 0;
        if (customCameraTransform) {
            customCameraTransform.position = Globals.player.transform.position;
            Globals.cameraScript.SetCameraTarget(customCameraTransform);
        }

        // disable orb container at target
        if (targetDropOrbContainer) {
            targetDropOrbContainer.disablePickUp = true;
            targetDropOrbContainer.disablePutDown = true;
        }

        flyUpTargetPos = targetPos;
        state = State.flyUp;
    }

    /// <summary>
    /// Motion and hand-off use separate durations. With the defaults of 1.5 and 2, the carrier
    /// reaches the target at 1.5 s and hovers for 0.5 s before moving on. InverseLerp clamps, so
    /// frac stays 1 after the motion time.
    /// </summary>
    void FlyUpState() {

        // At 4 per second the spheres reach full size 0.25 s after the fly-up starts.
        sphereScaleFrac = Mathf.MoveTowards(sphereScaleFrac, 1, Time.deltaTime * 4);
        
        float frac = Mathf.InverseLerp(0, currentFlyUpDuration, stateTimer);
        frac = flyUpFromLiftCuve.Evaluate(frac);

        Vector3 pos = Vector3.Lerp(startPos, flyUpTargetPos, frac);
        this.transform.position = pos;
        
        if (stateTimer > currentFlyUpProgressDuration) {
            if (nextPathConfig != null && nextPathConfig.path != null) {
                SetPathFollowState(nextPathConfig);
            }
            else {
                stateTimer = 0;
                state = State.flyPath;
            }           
        }
    }

    /// <summary>
    /// Makes the carrier appear where it is; AppearComplete reports true once this state has lasted
    /// more than 2 s.
    /// </summary>
    public void SetAppearState() {
        startPos = transform.position;
        if (customCameraTransform) {
            customCameraTransform.position = Globals.player.transform.position;
            Globals.cameraScript.SetCameraTarget(customCameraTransform);
        }
        stateTimer = 0;
        state = State.AppearState;
    }
    /// <summary>
    /// The carrier stays in place while the spheres grow; leaving this state is up to an outside
    /// caller.
    /// </summary>
    void AppearState() {
        sphereScaleFrac = Mathf.MoveTowards(sphereScaleFrac, 1, Time.deltaTime * 4);
    }


    public void SetFloatDownState() {
        stateTimer = 0;
        startPos = transform.position;
        state = State.FloatDownState;
    }
    /// <summary>
    /// The target is 8 units right of and 4 up from the player and is re-read each frame. After 1.5
    /// s the carrier tracks that point exactly as the player moves.
    /// </summary>
    void FloatDownState() {

        float frac = Mathf.InverseLerp(0, 1.5f, stateTimer);

        Vector3 targetPos = Globals.player.transform.position +  Vector3.right * 8 + Vector3.up * 4;

        Vector3 pos = Vector3.Lerp(startPos, targetPos, frac);
        this.transform.position = pos;
    }

    /// <summary>
    /// Speed and fraction restart at 0, so every path is followed from its start, with the spheres
    /// already at full size.
    /// </summary>
    public void SetPathFollowState(PathConfig pathConfig) {
        currentPathConfig = pathConfig;
        pathFraction = 0;
        currentPathSpeed = 0;
        stateTimer = 0;
        sphereScaleFrac = 1;
        state = State.FollowPath;
    }
    /// <summary>
    /// Advances the carrier along a path in step with the player. The path is sampled at
    /// wayPointCount + 1 evenly spaced fractions to find the point nearest the player. The carrier
    /// accelerates forward, drifts back, or waits, and when it arrives near the end with the player
    /// close enough it starts the drop.
    /// </summary>
    void PathFollowState() {
        bool playerMoved = false;

        Vector3 playerPos = Globals.player.transform.position;
        // find nearest point on path to player
        Vector3 playerPointOnPath = currentPathConfig.path.GetPosition(0);
        float nearestPointToPlayerOnPathFrac = 0f;
        float shortestDist = Vector3.Distance(playerPos, playerPointOnPath); 

        // With wayPointCount 12, the samples are the fractions 0, 1/12, 2/12, and so on up to 1.
        // The point at 0 was measured above with a full 3D distance, and the rest use the
        // flattened distance.
        for (int i = 1; i <= currentPathConfig.wayPointCount; i++) {
            float wayPointFrac = (float)i / currentPathConfig.wayPointCount;
            Vector3 wayPoint = currentPathConfig.path.GetPosition(wayPointFrac);
            float dist = Vector3Extensions.Flattened(playerPos - wayPoint).magnitude;
            if (dist < shortestDist) {
                shortestDist = dist;
                nearestPointToPlayerOnPathFrac = wayPointFrac;
                playerPointOnPath = wayPoint;
            }
        }

        // If the player's nearest sample lies ahead of the carrier, the carrier moves forward.
        if (nearestPointToPlayerOnPathFrac > pathFraction) {
            playerMoved = true;
        }
        
        float distanceToPlayerOnPath = Vector3Extensions.Flattened(playerPos - playerPointOnPath).magnitude;
        Debug.DrawLine(playerPos, playerPointOnPath, Color.red);

        customCamFrac = Mathf.MoveTowards(customCamFrac, 1, Time.deltaTime * 0.5f);

        float distanceToLift = Vector3.Distance(playerPointOnPath, transform.position);

        float currentPathSpeedMax = pathSpeedMax;

        // Before autoProgressFraction and after completeFraction the carrier moves on its own.
        // With the defaults of 0 and 0.87, it finishes the last 13% of the path even without the
        // player.
        if (pathFraction < currentPathConfig.autoProgressFraction || pathFraction > currentPathConfig.completeFraction) {
            playerMoved = true;
        }
        else if (distanceToPlayerOnPath < playerAccelerationDistance && distanceToLift < pathAccelerationDistance) {
            playerMoved = true;
        }

        float pathLength = currentPathConfig.GetPathLength();

        if (playerMoved) {
            currentPathSpeed += pathAcceleration * Time.deltaTime;       


            // For example, with pathLength 100, a braking distance of 10 and a fraction of 0.95:
            // InverseLerp(100, 90, 95) gives 0.5, Lerp(0.2, 1, 0.5) gives 0.6, so the cap is 60%
            // of pathSpeedMax. Before distance 90 the factor is 1.
            float breakFactor = Mathf.InverseLerp(pathLength, pathLength - pathEndBreakDistance, pathFraction * pathLength);
            breakFactor = Mathf.Lerp(pathBreakFactorMin, 1, breakFactor);
            currentPathSpeedMax *= breakFactor;

            wobbleFraction = Mathf.Lerp(wobbleFraction, breakFactor, 2 * Time.deltaTime);
        }
        else if (distanceToLift > pathReturnDistance) {
            currentPathSpeed += -pathReturnAcceleration * Time.deltaTime;

            float breakFactor = Mathf.InverseLerp(0, currentPathConfig.autoProgressFraction * pathLength + pathStartBreakDistance, pathFraction * pathLength);      
            currentPathSpeedMax *= breakFactor;

            wobbleFraction = Mathf.Lerp(wobbleFraction, breakFactor, 2 * Time.deltaTime);  
        }
        else {
            wobbleFraction = Mathf.Lerp(wobbleFraction, 1, 2 * Time.deltaTime);            
        }


        // Mathf.Sign returns 1 for zero, so a stopped carrier gets a small negative push each
        // frame, which the clamp below bounds by the current cap.
        currentPathSpeed += Mathf.Sign(currentPathSpeed) * -pathFriction * Time.deltaTime;
        currentPathSpeed = Mathf.Clamp(currentPathSpeed, -currentPathSpeedMax, currentPathSpeedMax);

        // Speed is in world units per second. At a speed of 5 on a path 100 long, the fraction
        // grows by 0.05 per second.
        pathFraction += (currentPathSpeed / pathLength) * Time.deltaTime;



        Vector3 wayPointPos = currentPathConfig.path.GetPosition(pathFraction);   

        //wobble on, when moving
        wayPointPos += wobbleOffset * wobbleFraction;


        transform.position = wayPointPos; 

            // Arrival needs the end of the path, a target container, a ready pedestal if one is
            // linked, and the player inside the arrive box. An arriveX or arriveZ of 0 or less
            // turns off the check on that axis.
            if (GetPathFraction() > 0.99f) {
                if (currentPathConfig.GetOrbContainer()) {

                   Ch1HUBMainPedestalAnimationLogic warpPedestalLogic = currentPathConfig.GetWarpPedestalLogic();
                    if(warpPedestalLogic != null) {
                        if (!warpPedestalLogic.GetOrbContainerReady()) {
                            // Returning here keeps the carrier at the path end and re-runs the
                            // whole check next frame.
                            return;
                        }
                    }

                    var distPosToPlayer = Vector3Extensions.Flattened(wayPointPos - playerPos);

                    // go to targetOrbContainer
                    if(currentPathConfig.arriveX <= 0 || Mathf.Abs(distPosToPlayer.x) < currentPathConfig.arriveX) {
                        if(currentPathConfig.arriveZ <= 0 || Mathf.Abs(distPosToPlayer.z) < currentPathConfig.arriveZ) {
                            SetDropOrbPathState();
                        }
                    }
                }
            }
    }

    /// <summary>
    /// The orb stops following the carrier so the drop can set its position directly. Its current
    /// position is kept as the start of the lerp.
    /// </summary>
    public void SetDropOrbPathState() {
        stateTimer = 0;
        speedUpScale = 1;


        orbPosAtStartDrop = orb.transform.position;
        orb.SetTransformToFollow(null);

        wobbleFraction = 0;
        state = State.DropOrbPath;
    }
    /// <summary>
    /// Subtracting 0.35 delays the drop. InverseLerp returns 0 until stateTimer passes 0.35, so
    /// with dropTime 1 the orb moves between 0.35 s and 1.35 s. It ends only when dropCurve reaches
    /// 1.
    /// </summary>
    void DropOrbPath() {
        sphereScaleFrac = Mathf.MoveTowards(sphereScaleFrac, 0, Time.deltaTime * 4);
        customCamFrac = Mathf.MoveTowards(customCamFrac, 0, Time.deltaTime * 0.33f);

        float frac = Mathf.InverseLerp(0, dropTime, stateTimer - 0.35f);
        frac = dropCurve.Evaluate(frac);

        // The attach point is re-read every frame, so the orb follows it if the container moves.
        Vector3 pos = currentPathConfig.GetOrbContainer().orbAttachPos.position;
        Vector3 newPos = Vector3.Lerp(orbPosAtStartDrop, pos, frac);
        orb.transform.position = newPos;

        if (frac >= 1) {

            OrbSwitchForLiftAnimation orbSwitchForLiftAnimation = currentPathConfig.GetOrbContainerWithCover();
            if (orbSwitchForLiftAnimation) {
                orbSwitchForLiftAnimation.Close();
            }

            SetOrbRestState();
        }
    }

    /// <summary>
    /// Hands the orb to the container and makes it follow the attach point. This re-enables pick-up
    /// and put-down on that container, not on targetDropOrbContainer.
    /// </summary>
    void SetOrbRestState() {
        OrbContainer orbContainer = currentPathConfig.GetOrbContainer();
        orbContainer.AttachOrb(orb);
        orb.TurnOffCollider(true);
        orb.SetOrbIsPlaced();
        orb.SetTransformToFollow(orbContainer.orbAttachPos);
        orbContainer.disablePickUp = false;
        orbContainer.disablePutDown = false;

        state = State.OrbRest;
    }

    void OrbRestState() {

    }

    void Update()
    {
        // A new random target on a sphere of radius wobbleSize is picked every wobbleFrequencyMin
        // to wobbleFrequencyMax seconds, and SmoothDamp eases the offset toward it.
        wobbleTimer -= Time.deltaTime;
        if (wobbleTimer < 0) {
            wobbleTarget = Random.onUnitSphere * wobbleSize;
            wobbleTimer = Random.Range(wobbleFrequencyMin, wobbleFrequencyMax);
        }
        wobbleOffset = Vector3.SmoothDamp(wobbleOffset, wobbleTarget, ref wobbleVelocity, wobbleSmoothTimer);

        // A positive wobbleWaveSize replaces the random vertical offset with a sine wave.
        if(wobbleWaveSize > 0) {
            wobbleOffset.y = Mathf.Sin(Time.timeSinceLevelLoad * wobbleWaveSpeed) * wobbleWaveSize;
        }

        // With speedUpScale at 1.33, a 2 s flyTime is covered in about 1.5 s of real time.
        stateTimer += Time.deltaTime * speedUpScale;
        switch (state) {

            case State.flyUp:
                FlyUpState();
            break;

            // Reads targetDropOrbContainer without a null check, so this route needs that
            // reference resolved in Start.
            case State.flyPath:

                customCamFrac = Mathf.MoveTowards(customCamFrac, 1, Time.deltaTime * 0.5f);

                float frac = Mathf.InverseLerp(0, flyTime, stateTimer);
                frac = flyCuve.Evaluate(frac);

                transform.position = smoothPath.GetPosition(frac);
                        
                // Squared distances are compared against squared radii: 20 units starts the
                // speed-up and 16 units allows the drop.
                float sqDist = (targetDropOrbContainer.transform.position - Globals.player.transform.position).sqrMagnitude;
                if (sqDist <= 20 * 20) {
                    speedUpScale = Mathf.MoveTowards(speedUpScale, 1.33f, Time.deltaTime * 0.4f);
                }

                if (frac >= 1) {

                    // Without a second path, the carrier hovers at the end until the player is
                    // within 16 units or another carrier is already dropping. With a second path,
                    // it waits until the key barrier's critical path is open, or goes on at once
                    // when there is no barrier.
                    if (smoothPath2 == null) {

                        bool anyOtherCarryInDropState = false;
                        for (int i = 0; i < otherSunCarries.Length; i++) {
                            if (otherSunCarries[i].GetState() == State.dropOrb) {
                                anyOtherCarryInDropState = true;
                            }
                        }

                        if(sqDist <= 16 * 16 || anyOtherCarryInDropState) {
                            state = State.dropOrb;
                            stateTimer = 0;
                            speedUpScale = 1;

                            orbPosAtStartDrop = orb.transform.position;
                            // From here the dropOrb case moves the orb directly.
                            orb.SetTransformToFollow(null);
                        }
                    }
                    else {
                        if(keyBarrierCluster == null || (keyBarrierCluster != null && keyBarrierCluster.IsCriticalPathOpen())) {
                            state = State.flyPath2;
                            stateTimer = 0;
                            speedUpScale = 1;
                        }
                    }
                }

                break;

            // Works like flyPath on smoothPath2, then applies the same drop condition of player
            // distance or another carrier dropping.
            case State.flyPath2:
                float frac2 = Mathf.InverseLerp(0, flyTime2, stateTimer);
                frac2 = flyCuve.Evaluate(frac2);

                transform.position = smoothPath2.GetPosition(frac2);

                float sqDist2 = (targetDropOrbContainer.transform.position - Globals.player.transform.position).sqrMagnitude;
                if (sqDist2 <= 20 * 20) {
                    speedUpScale = Mathf.MoveTowards(speedUpScale, 1.33f, Time.deltaTime * 0.4f);
                }

                if (frac2 >= 1) {

                    bool anyOtherCarryInDropState = false;
                    for(int i = 0; i < otherSunCarries.Length; i++) {
                        if (otherSunCarries[i].GetState() == State.dropOrb) {
                            anyOtherCarryInDropState = true;
                        }
                    }

                    if (sqDist2 <= 16 * 16 || anyOtherCarryInDropState) {
                        state = State.dropOrb;
                        stateTimer = 0;
                        speedUpScale = 1;

                        orbPosAtStartDrop = orb.transform.position;
                        orb.SetTransformToFollow(null);
                    }
                }

            break;

            // The same delayed drop as DropOrbPath, but aimed at targetDropOrbContainer. Finishing
            // it unlocks the container that SetFlyUpState locked.
            case State.dropOrb:

                sphereScaleFrac = Mathf.MoveTowards(sphereScaleFrac, 0, Time.deltaTime * 4);
                customCamFrac = Mathf.MoveTowards(customCamFrac, 0, Time.deltaTime * 0.33f);

                float frac3 = Mathf.InverseLerp(0, dropTime, stateTimer - 0.35f);
                frac3 = dropCurve.Evaluate(frac3);
            
                orb.transform.position = Vector3.Lerp(orbPosAtStartDrop, targetDropOrbContainer.orbAttachPos.position, frac3);

                if (frac3 >= 1) {
                    state = State.finished;

                    targetDropOrbContainer.AttachOrb(orb);
                    orb.SetTransformToFollow(targetDropOrbContainer.orbAttachPos);

                    targetDropOrbContainer.disablePickUp = false;
                    targetDropOrbContainer.disablePutDown = false;

                    // Closing needs targetDropOrbContainerWithCover to have been resolved in
                    // Start.
                    if (forceCloseTargetOrbContainer) {
                        targetDropOrbContainerWithCover.Close();
                    }
                }
            break;

            // The camera offset fades out, then control goes back to the default target and the
            // nearby pedestal's own camera logic is switched back on.
            case State.finished:           
                if(customCameraTransform != null && Globals.cameraScript.target == customCameraTransform) {
                    customCamFrac = Mathf.MoveTowards(customCamFrac, 0, Time.deltaTime * 0.33f);
                    if(customCamFrac <= 0) {
                        Globals.cameraScript.SetCameraTarget(null);

                        if(nearbyWarpPedestal) {
                            nearbyWarpPedestal.SetCustomCameraLogicEnabled(true);
                        }
                    }
                }
                break;
            case State.AppearState:
                AppearState();
            break;
            case State.FloatDownState:
                FloatDownState();
            break;
            case State.FollowPath:
                PathFollowState();
            break;
            case State.DropOrbPath:
                DropOrbPath();
            break;
            case State.OrbRest:
                OrbRestState();
            break;
        }

        // sphere scale
        for (int i = 0; i < spheres.Length; i++) {
            spheres[i].localScale = sphereStartScales[i] * sphereScaleFrac;
        }

        // At full size the two rotators spin in opposite directions at 360 degrees per second; the
        // speed falls with the sphere scale.
        sphereRotater1.Rotate(Vector3.up, 360 * Time.deltaTime * sphereScaleFrac);
        sphereRotater2.Rotate(Vector3.up, -360 * Time.deltaTime * sphereScaleFrac);
    }


    /// <summary>
    /// Runs after every Update, so it sees this frame's carrier positions. The pedestal's camera
    /// logic is turned off every frame while the custom target is active.
    /// </summary>
    private void LateUpdate() {
        
        // Set Custom Cam position
        if(customCameraTransform != null && Globals.cameraScript.target == customCameraTransform) {
            if (nearbyWarpPedestal) {
                nearbyWarpPedestal.SetCustomCameraLogicEnabled(false);
            }

            Vector3 middle = this.transform.position;
            for(int i = 0; i < otherSunCarries.Length; i++) {
                middle += otherSunCarries[i].transform.position;
            }
            // The midpoint averages this carrier with all the others; this carrier is counted as
            // the 1.
            middle /= (1 + otherSunCarries.Length);


            Vector3 playerPos = Globals.player.transform.position;
            // When the pedestal holds its own camera target, that target stands in for the player.
            if(nearbyWarpPedestal != null && nearbyWarpPedestal.GetCameraTargetGrabbed()) {
                playerPos = nearbyWarpPedestal.customCameraTarget.position;
            }

            Vector3 dif = middle - playerPos;
            dif.y = 0;

            // The horizontal offset grows with distance, up to 4.5 units at 20 units. For example,
            // at 10 units with customCamFrac 1 the factor is 0.5 and the target moves 2.25 units
            // toward the carriers.
            float factor = Mathf.InverseLerp(0, 20, dif.magnitude);
            customCameraTransform.position = playerPos + dif.normalized * factor * 4.5f * customCamFrac;
        }


    }


    /// <summary>
    /// The orb is released from any current container and set to the current universe, then follows
    /// this carrier. A later SetFlyUpState then starts from it.
    /// </summary>
    public void AttachOrbToCarrier(Orb orb) {

        // disconnect orb from currentlyAttached Orb Container
        OrbContainer curPickUp = orb.GetCurrentOrbContainer();
        if (curPickUp) {
            curPickUp.ReleaseOrb();
        }

        orb.SetParentUniverse(Globals.warpManager.GetCurrentUniverse());
        orb.SetTransformToFollow(transform);
        SetOrb(orb);
    }

    /// <summary>
    /// Takes the orb held by the lift's container and flies up to the start of smoothPath. Passing
    /// a null config means the fly-up continues into flyPath.
    /// </summary>
    public void DisconnectFromLift() {

        Orb nextOrb = orbContainerWithCover.orbContainer.GetOrb();
        orbContainerWithCover.orbContainer.ReleaseOrb();

        SetOrb(nextOrb);

        Vector3 pos = smoothPath.GetPosition(0);
        SetFlyUpState(pos, null, 1.5f, 2f);
    }

    public State GetState() {
        return state;
    }
    public float GetStateTimer() {
        return stateTimer;
    }
    public float GetPathFraction() {
        return pathFraction;
    }
    public bool AppearComplete() {
        return state == State.AppearState && stateTimer > 2f;
    }

    public void SetOrb(Orb nextOrb) {
        orb = nextOrb;
    }

    /// <summary>
    /// Data for one guided path and its drop target. Its getters stay null until Setup resolves the
    /// GUID references.
    /// </summary>
    [System.Serializable]
    public class PathConfig
    {
        public SmoothPath path;
        /// <summary>
        /// The number of segments sampled when finding the player's nearest point; the gizmos draw
        /// the same samples.
        /// </summary>
        public int wayPointCount = 12;
        [Space]
        public float arriveX = 15f;
        public float arriveZ = 6f;
        [Space]
        public float autoProgressFraction = 0f;
        public float completeFraction = 0.87f;

        //-- game objects

        public GuidReference orbContainer_ref;
        public GuidReference orbContainerWithCover_ref;
        public GuidReference warpPedestalLogic_ref;

        OrbContainer orbContainer;
        OrbSwitchForLiftAnimation orbContainerWithCover;
        Ch1HUBMainPedestalAnimationLogic warpPedestalLogic;

        public void Setup() {
            // orbContainer
            if (orbContainer_ref.gameObject) {
                orbContainer = orbContainer_ref.gameObject.GetComponent<OrbContainer>();
            }
            // orbContainer with cover
            if (orbContainerWithCover_ref.gameObject) {
                orbContainerWithCover = orbContainerWithCover_ref.gameObject.GetComponent<OrbSwitchForLiftAnimation>();
            }
            // warp pedestal anim logic
            if (warpPedestalLogic_ref.gameObject) {
                warpPedestalLogic = warpPedestalLogic_ref.gameObject.GetComponent<Ch1HUBMainPedestalAnimationLogic>();
            }
        }

        public OrbContainer GetOrbContainer() {
            return orbContainer;
        }
        public OrbSwitchForLiftAnimation GetOrbContainerWithCover() {
            return orbContainerWithCover;
        }
        public Ch1HUBMainPedestalAnimationLogic GetWarpPedestalLogic() {
            return warpPedestalLogic;
        }

        public float GetPathLength() {
            return path.GetLength();
        }
    }

    //gizmos

    private void OnDrawGizmosSelected() {
        // Draws the same wayPointCount + 1 samples that PathFollowState uses to find the player's
        // nearest point.
        if(currentPathConfig != null && currentPathConfig.path != null) {

            Gizmos.color = Color.red;
            for (int i = 0; i <= currentPathConfig.wayPointCount; i++) {
                float wayPointFrac = (float)i / currentPathConfig.wayPointCount;
                Gizmos.DrawSphere(currentPathConfig.path.GetPosition(wayPointFrac), 0.3f);
            }
        }
    }

    public enum State
    {
        idle,
        flyUp,
        flyPath,
        flyPath2,
        dropOrb,
        finished,
        AppearState,
        FloatDownState,
        FollowPath,
        DropOrbPath,
        OrbRest
    }
}
