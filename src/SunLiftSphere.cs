/*
 * Moves a floating carrier that holds an Orb through a state machine, stepped once per frame by
 * Update. The main sequence is appear, idle bobbing, then a prepare phase that lifts along
 * firstPath and blends toward the start of flyPath while the jump button is charging. From there
 * the carrier either flies along flyPath with shaped speed, or follows a PathConfig route paced by
 * the player, and finally drops the orb into an OrbContainer. Callers enter states through the
 * public Set* methods and LoadComplete, and the code itself moves from Fly or PathFollow to Land
 * and then to Complete. The fields timer, currentPos and waveOffset are shared across states, and
 * most moving states set the position to currentPos plus a vertical sine bob. Sibling spheres on
 * the same jump button stagger their landings through OtherOrbLanded.
 */
using System;
using DG.Tweening;
using UnityEngine;


public class SunLiftSphere : MonoBehaviour
{
    
    /// <summary>
    /// Full-path hashes of the ring animator states. HiddenState compares them against
    /// fullPathHash, so they must include the layer prefix.
    /// </summary>
    private static class RingAnim
    {
        public static readonly int In = Animator.StringToHash("Base Layer.In");
        public static readonly int Loop = Animator.StringToHash("Base Layer.Loop");
        public static readonly int Out = Animator.StringToHash("Base Layer.Out");
    }

    public Animator ring;
    public ParticleSystem ringParticles;

    public SunBossJumpButton jumpButton;

    public CollisionEvents landTrigger;

    [Header("---- Appear ----")]
    public Vector3 appearDirection;
    public AnimationCurve appearMoveCurve;
    public float appearMoveDuration = 3f;
    [Space]
    public float appearScaleDuration = 3f;
    
    /// <summary>
    /// Uniform orb scale that LateUpdate applies only while overrideOrb is true, so that it wins
    /// over any scale set earlier in the frame.
    /// </summary>
    private float orbScale;
    private float orbFade = 1f;
    
    
    
    /// <summary>
    /// Set true by SetAppearState and cleared by SetFlyState and SetPathFollowState. It gates both
    /// the scale that LateUpdate forces on the orb and nothing else in the shown code.
    /// </summary>
    private bool overrideOrb;
    private Color orbColorOriginal;
    public AnimationCurve appearScaleCurve;

    [Header("---- Idle ----")]
    public float waveFrequency = 1f;
    public float waveSize = 1f;
    public float waveFactor = 1f;
    
    public AnimationCurve prepareFlyCurve;
    [Header("---- Prepare Fly ----")]
    public float prepareFlyDuration = 3f;
    [Space]
    public float chargeSmoothTime = 1f;
    public float chargeMaxSpeed = 999f;
    
    /// <summary>
    /// Blend between the end of firstPath and the start of flyPath during the second phase of
    /// PrepareFlyState. SmoothDamp moves it toward 1 while the jump button is charging and back
    /// toward 0 otherwise.
    /// </summary>
    private float chargeFraction;
    private float chargeVelocity;

    public AnimationCurve flyCurve;
    public SmoothPath flyPath;
    [Header("---- Fly ----")]
    public float flyDuration = 5f;
    public float flySpeedDefault = 1f;
    public float initialBoostScale = 1f;
    public float initialBoostFadeTime = 1f;
    public float flyVariationFrequency = 3f;
    public float flyVariationAmount = 0.2f;
    public float flyAcceleration = 3f;
    [Space]
    public float pedestalFraction = 0.7f;
    public float pedestalFlySpeed = 0.35f;
    public float pedestalFlyVariationFrequency = 1f;
    public float pedestalFlyVariationAmount = 0.1f;
    public float pedestalFlyAcceleration = 1f;
    [Space]
    public float containerArriveDistance = 10f;
    public float containerArriveDistanceMin = 0.1f;
    public float containerArriveSpeedMin = 0.05f;
    [Space]
    public float loadPathFraction = 0.8f;
    [Space]
    public float takeoffSpeedFraction;
    
    private float variationTimer;
    /// <summary>
    /// Countdown started by OtherOrbLanded. FlyState decrements it, and when it drops to zero or
    /// below it sets landWhenPossible.
    /// </summary>
    private float landTimer;

    private float currentFlySpeed;
    private bool landWhenPossible;
    private Vector3 flyStartPos;

    [Header("---- Follow Path ----")]
    public PathConfig firstPath;
    public PathConfig secondPath;
    private PathConfig currentPath;
    
    /// <summary>
    /// One player-paced route to a container. Setup must run before FollowPath, because FollowPath
    /// divides by pathLength. Fraction and speed persist across frames, so each config holds its
    /// own progress.
    /// </summary>
    [Serializable]
    public class PathConfig
    {
        public SmoothPath path;
        [Space]
        public GuidReference orbContainer_ref;
        public GuidReference orbContainerWithCover_ref;
        [Space]
        public float autoProgressFraction;
    
        private OrbContainer orbContainer;
        private OrbSwitchForLiftAnimation orbSwitchForLift;
        private float pathLength;
        /// <summary>
        /// Progress along path, where 0 is the start. ArriveCheck treats any value above 0.99 as
        /// the end.
        /// </summary>
        private float fraction;
        private float currentSpeed;
    
        [Space]
        public int wayPointCount = 12;
        [Space]
        public float friction = 4f;
        public float pathEndBreakDistance = 8f;
        public float pathStartBreakDistance = 17f;
        public float pathBreakFactorMin = 0.01f;
        [Space]
        public float pathAcceleration = 9f;
        public float pathAccelerationDistance = 5f;
        public float playerAccelerationDistance = 20f;
        public float pathReturnDistance = 20f;
        public float pathReturnAcceleration = 10f;
        public float pathSpeedMax = 11f;
        [Space]
        public float arriveX = 15f;
        public float arriveZ = 6f;
        public float completeFraction = 0.87f;

        /// <summary>
        /// Resolves the optional container references to components and caches the path length. If
        /// a reference has no gameObject, the matching getter returns null.
        /// </summary>
        public void Setup()
        {
            if (orbContainer_ref.gameObject)
            {
                orbContainer = orbContainer_ref.gameObject.GetComponent<OrbContainer>();
            }

            if (orbContainerWithCover_ref.gameObject)
            {
                orbSwitchForLift = orbContainerWithCover_ref.gameObject.GetComponent<OrbSwitchForLiftAnimation>();
            }

            pathLength = path.GetLength();
        }
    
        public OrbContainer GetOrbContainer()
        {
            return orbContainer;
        }

        public OrbSwitchForLiftAnimation GetOrbSwitchForLift()
        {
            return orbSwitchForLift;
        }

        /// <summary>
        /// Advances fraction once per frame and returns the new point on the path. The speed rises
        /// with pathAcceleration when the carrier should move, falls by pathReturnAcceleration when
        /// the carrier has drifted far from the player's waypoint, and is always reduced by
        /// friction. wobbleTarget reports the speed-limit factor that was applied, or 1 when no
        /// limit was scaled.
        /// </summary>
        public Vector3 FollowPath(Vector3 carrierPos, Vector3 playerPos, out float wobbleTarget)
        {
            bool accelerate = false;
            Vector3 wayPoint;
            bool aheadOfCarrier;
            GetNearestWayPoint(playerPos, out wayPoint, out aheadOfCarrier);
            // The player's nearest sample lies further along the path than the carrier, so the
            // carrier moves forward to catch up.
            if (aheadOfCarrier)
            {
                accelerate = true;
            }

            // The player distance ignores height, but the carrier distance is measured in full 3D.
            float playerWayPointDistance = (playerPos - wayPoint).Flattened().magnitude;
            float carrierWayPointDistance = Vector3.Distance(wayPoint, carrierPos);
            float maxSpeed = pathSpeedMax;
            // Before autoProgressFraction and after completeFraction the carrier always advances.
            // In between, it advances only while both the player and the carrier are close to the
            // player's nearest waypoint.
            if (fraction < autoProgressFraction || fraction > completeFraction)
            {
                accelerate = true;
            }
            else if (playerWayPointDistance < playerAccelerationDistance && carrierWayPointDistance < pathAccelerationDistance)
            {
                accelerate = true;
            }
            
            if (accelerate)
            {
                currentSpeed += pathAcceleration * Time.deltaTime;

                //Fancy slowdown when end of path is near
                float metersPassed = fraction * pathLength;
                // The cap eases off over the last pathEndBreakDistance meters. Example: with
                // length 100 and break distance 8, at 96 meters InverseLerp gives 0.5, Lerp(0.01,
                // 1, 0.5) gives 0.505, and the 11 m/s cap becomes about 5.6.
                float breakFactor = Mathf.InverseLerp(pathLength, pathLength-pathEndBreakDistance, metersPassed);
                breakFactor = Mathf.Lerp(pathBreakFactorMin, 1f, breakFactor);
                maxSpeed *= breakFactor;
                wobbleTarget = breakFactor;
            }
            else if (carrierWayPointDistance > pathReturnDistance)
            {
                currentSpeed += -pathReturnAcceleration * Time.deltaTime;

                // While moving backward, the cap scales with distance travelled, reaching full
                // value at the auto-progress point plus pathStartBreakDistance. Example: with
                // autoProgressFraction 0.2, length 100 and 17 m, full speed comes at 37 meters, so
                // at 18.5 meters the factor is 0.5. At fraction 0 the cap is 0 and the clamp holds
                // the speed at 0.
                float totalMetersToPassForNormalSpeed = autoProgressFraction * pathLength + pathStartBreakDistance;
                float metersPassed = fraction * pathLength;
                float speedFactor = Mathf.InverseLerp(0f, totalMetersToPassForNormalSpeed, metersPassed);
                maxSpeed *= speedFactor;
            
                wobbleTarget = speedFactor;
            }
            else
            {
                wobbleTarget = 1f;
            }

            // Friction opposes the current sign. Unity's Mathf.Sign returns 1 for zero, so a speed
            // of exactly zero is pushed slightly negative before the clamp applies.
            currentSpeed += Mathf.Sign(currentSpeed) * -friction * Time.deltaTime;
            currentSpeed = Mathf.Clamp(currentSpeed, -maxSpeed, maxSpeed);

            // Converts meters per second into path fraction per second. Example: 11 m/s on a 100 m
            // path advances fraction by 0.11 per second.
            fraction += (currentSpeed / pathLength) * Time.deltaTime;

            return path.GetPosition(fraction);
        }

        /// <summary>
        /// Samples wayPointCount + 1 evenly spaced points, at i / wayPointCount, and keeps the one
        /// nearest the player on the flat plane. On a tie the earlier sample wins. With
        /// wayPointCount at 0 or below, only the path start is considered.
        /// </summary>
        public void GetNearestWayPoint(Vector3 playerPos, out Vector3 wayPoint, out bool aheadOfCarrier)
        {
            Vector3 nearestWayPoint = path.GetPosition(0f);
            float wayPointFraction = 0f;
            float distSqr = (playerPos - nearestWayPoint).Flattened().sqrMagnitude;
            for (int i = 1; i <= wayPointCount; i++)
            {
                float wayPointTime = (float)i/wayPointCount;
                Vector3 position = path.GetPosition(wayPointTime);
                float newDistSqr = (playerPos - position).Flattened().sqrMagnitude;
                if (newDistSqr < distSqr)
                {
                    distSqr = newDistSqr;
                    wayPointFraction = wayPointTime;
                    nearestWayPoint = position;
                }
            }
            
            Debug.DrawLine(playerPos, nearestWayPoint, Color.red);

            wayPoint = nearestWayPoint;
            aheadOfCarrier = wayPointFraction > fraction;
        }

        /// <summary>
        /// Arrival needs the path to be nearly finished and the player to be within arriveX and
        /// arriveZ of the carrier on each flat axis. A limit of zero or less turns off the check
        /// for that axis.
        /// </summary>
        public bool ArriveCheck(Vector3 carrierPos, Vector3 playerPos)
        {
            if (fraction > 0.99f)
            {
                Vector3 toCarrier = (carrierPos - playerPos).Flattened();
                if (arriveX <= 0f || Mathf.Abs(toCarrier.x) < arriveX)
                {
                    if (arriveZ <= 0 || Mathf.Abs(toCarrier.z) < arriveZ)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public AnimationCurve dropCurve;
    [Header("---- Drop ----")]
    public float dropDuration = 2f;

    [Header("---- Audio ----")] 
    public AudioSourceController audAppear;
    public AudioSourceController audDynFly;
    public AudioSourceController audDropAndDisappear;
    /// <summary>
    /// Audio parameter driven by Update from per-frame displacement; it is created in Start.
    /// </summary>
    private AudioParameter flySpeed;
    /// <summary>
    /// Updated only while the fly audio is playing, so the first frame after playback starts
    /// measures from an older position.
    /// </summary>
    private Vector3 _positionLastFrame;

    public AudioSourceController audDropDetail;
    public Transform dropDetailAudioPosition;


    private Vector3 orbDropStartPos;
    private Vector3 currentPos;
    private float waveOffset;
    private Vector3 flyOffset;
    
    private Orb orb;
    private OrbGraphics orbGraphics;
    private OrbContainer orbContainer;
    private OrbSwitchForLiftAnimation orbSwitchForLift;
    

    private float waveTimer;
    private float timer;
    private State state;
    private float speedBoostTimer;
    

    public State currentState => state;


    public enum State
    { 
        Unknown, Hidden, Appear, Idle, PrepareFlyState, Fly, PathFollow, Land, Complete, LoadWait
    }

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    void Start()
    {
        // A config without a path is skipped here, which leaves its cached length and container
        // unset.
        if (firstPath != null && firstPath.path != null)
        {
            firstPath.Setup();
        }

        if (secondPath != null && secondPath.path != null)
        {
            secondPath.Setup();
        }
        
        
        ring.gameObject.SetActive(false);
        // Keeps the animator state across deactivation, so the ring resumes where it was when it
        // is reactivated.
        ring.keepAnimatorStateOnDisable = true;
        SetHiddenState();

        if (landTrigger)
        {
            landTrigger.OnTriggerEnterEvent += OnLandTriggerEnter;
        }

        // Created after SetHiddenState, so it exists before any Update that reads it.
        flySpeed = new AudioParameter(audDynFly, "OrbCarrier_MoveSpeed", this);
    }



    /// <summary>
    /// Entry point for a restored orb. It parents the orb to the second path's container universe,
    /// sets full scale, places the carrier at loadPathFraction on flyPath, and waits in LoadWait
    /// until the player moves.
    /// </summary>
    public void LoadComplete(Orb orb)
    {
        this.orb = orb;
        orb.SetTransformToFollow(transform);
        Universe universe = secondPath.GetOrbContainer().GetUniverse();
        orb.SetParentUniverse(universe);
        
        orbGraphics = orb.GetOrbGraphicsController();
        orbColorOriginal = orbGraphics.color;

        ring.gameObject.SetActive(true);
        ring.Play(RingAnim.Loop);
        ringParticles.Play();

        orbScale = 1f;
        orb.transform.localScale = Vector3.one * orbScale;

        // The bob is added on top of currentPos, matching how the moving states position the
        // carrier.
        currentPos = flyPath.GetPosition(loadPathFraction);
        transform.position = currentPos + Vector3.up * waveOffset;

        SetLoadWaitState();

        if (!audDynFly.isPlaying())
        {
            Audio.Play(audDynFly, this);
        }
    }

    private void SetHiddenState()
    {
        ring.CrossFadeInFixedTime(RingAnim.Out, 0.2f);
        ringParticles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
        state = State.Hidden;
    }



    public void SetAppearState(Vector3 initialPos, Orb orb)
    {
        this.orb = orb;
        overrideOrb = true;

        orbGraphics = orb.GetOrbGraphicsController();
        orbColorOriginal = orbGraphics.color;

        transform.position = initialPos;
        orb.SetTransformToFollow(transform);
        
        ring.gameObject.SetActive(true);
        ring.Play(RingAnim.In);
        // Evaluates the animator immediately, so the In pose shows on this frame instead of a
        // stale pose.
        ring.Update(0f);
        ringParticles.Play();

        orbScale = appearScaleCurve.Evaluate(0f);
        orb.transform.localScale = Vector3.one * orbScale;

        timer = 0f;
        state = State.Appear;
        Audio.Play(audDynFly, this);
    }
    
    
    /// <summary>
    /// Grows the orb along appearScaleCurve over appearScaleDuration and fades it in, without
    /// moving the carrier. orbFade is lerped toward 0 by the rising time fraction, so it reaches 0
    /// when the fraction reaches 1. As orbFade falls, the point light rises from 0 to its start
    /// intensity and the colour moves from black to the original. Leaving this state needs an
    /// outside call to SetIdleState.
    /// </summary>
    private void AppearState()
    {
        timer += Time.deltaTime;
        float timeFraction = Mathf.Clamp01(timer / appearScaleDuration);
        orbScale = appearScaleCurve.Evaluate(timeFraction);

        orbFade = Mathf.Lerp(orbFade, 0f, timeFraction);
        orb.GetOrbVisuals().SetVolumeLightFadeOutScale(orbFade);
        orb.pointLight.intensity = Mathf.Lerp(orb.GetPointLightStartIntensity(), 0, orbFade);
        orbGraphics.color = Color.Lerp(orbColorOriginal, Color.black, orbFade);
        orbGraphics.opaque = orbFade;
        orbGraphics.transparent = orbFade;
    }



    public void SetIdleState()
    {
        // Captures the current position as the anchor for bobbing.
        currentPos = transform.position;
        waveTimer = 0f;
        timer = 0f;
        state = State.Idle;
    }
    
    private void IdleState()
    {
        UpdateWaveOffset();

        transform.position = currentPos + Vector3.up * waveOffset;
    }


    public void SetPrepareFlyState()
    {
        timer = 0f;
        state = State.PrepareFlyState;
    }    
    
    
    /// <summary>
    /// For prepareFlyDuration seconds the carrier follows firstPath, with prepareFlyCurve mapping
    /// elapsed time to path fraction. After that it hovers between the end of firstPath and the
    /// start of flyPath, depending on whether the jump button is charging.
    /// </summary>
    private void PrepareFlyState()
    {
        timer += Time.deltaTime;

        UpdateWaveOffset();
        
        float flyFraction = timer / prepareFlyDuration;
        if (flyFraction < 1f)
        {
            //First, lift from follow pos
            float speed = prepareFlyCurve.Evaluate(flyFraction);
            currentPos = firstPath.path.GetPosition(speed);
        }
        else
        {
            //Then move towards player's melee point
            Vector3 prevPos = firstPath.path.GetPosition(1f);
            Vector3 playerMeleePos = flyPath.GetPosition(0f);

            float chargeTarget = jumpButton.GetState() == SunBossJumpButton.State.Charge ? 1f : 0f;
            
            chargeFraction = Mathf.SmoothDamp(chargeFraction, chargeTarget, ref chargeVelocity,
                chargeSmoothTime, chargeMaxSpeed);
            
            currentPos = Vector3.Lerp(prevPos, playerMeleePos, chargeFraction);
        }

        transform.position = currentPos + Vector3.up * waveOffset;
    }



    /// <summary>
    /// Starts flight at initialFlyFraction of flyPath by pre-loading timer. With useFadeOffset, the
    /// gap between the current position and the start of flyPath is kept as an offset so the
    /// carrier does not jump; FlyState then shrinks it to zero. Putting down on the second path's
    /// container is disabled for the rest of the flight.
    /// </summary>
    public void SetFlyState(float initialFlyFraction, bool useFadeOffset, float initialFlySpeed)
    {
        this.overrideOrb = false;
        flyStartPos = currentPos;
        if (useFadeOffset)
        {
            flyOffset = currentPos - flyPath.GetPosition(0f);
        }
        else
        {
            flyOffset = Vector3.zero;
        }
        
        secondPath.GetOrbContainer().disablePutDown = true;
        currentFlySpeed = initialFlySpeed;
        variationTimer = 0f;
        timer = (initialFlyFraction * flyDuration);
        state = State.Fly;
    }

    
    /// <summary>
    /// Timer advances by frame time multiplied by currentFlySpeed, so speed changes stretch or
    /// compress the trip along flyPath instead of changing the path.
    /// </summary>
    private void FlyState()
    {
        variationTimer += Time.deltaTime;
        speedBoostTimer += Time.deltaTime;
        // Initial boost fades from initialBoostScale to 1 over initialBoostFadeTime. Example: with
        // a scale of 2 and a fade time of 1, after 0.5 seconds the scale is 1.5.
        float scale = Mathf.Lerp(initialBoostScale, 1f, Mathf.InverseLerp(0f, initialBoostFadeTime, speedBoostTimer));
        timer += (Time.deltaTime * currentFlySpeed) * scale;
        UpdateWaveOffset();
        
        float flyFraction = timer / flyDuration;

        float distanceToContainer = transform.position.DistanceFlat(secondPath.GetOrbContainer().transform.position);
        // Near the container the target speed scales with distance. Example: at 5 units, with a
        // minimum of 0.1 and a maximum of 10, InverseLerp gives about 0.495, so the target is
        // about 0.05 + 0.3 × 0.495 ≈ 0.2. This check comes before the pedestal check, so it takes
        // priority.
        if (distanceToContainer < containerArriveDistance)
        {
            float val = Mathf.InverseLerp(containerArriveDistanceMin, containerArriveDistance, distanceToContainer);
            float flySpeed = Mathf.Lerp(containerArriveSpeedMin, pedestalFlySpeed, val);
            currentFlySpeed = Mathf.MoveTowards(currentFlySpeed, flySpeed, pedestalFlyAcceleration * Time.deltaTime);
        }
        else if (flyFraction > pedestalFraction)
        {
            float multiplier = Mathf.Sin(variationTimer * pedestalFlyVariationFrequency) * pedestalFlyVariationAmount;
            currentFlySpeed =
                Mathf.MoveTowards(currentFlySpeed, pedestalFlySpeed + multiplier, pedestalFlyAcceleration * Time.deltaTime);
        }
        else
        {
            float multiplier = Mathf.Sin(variationTimer * flyVariationFrequency) * flyVariationAmount;

            // This branch uses Lerp and is frame-rate dependent, while the other two branches move
            // at a fixed rate using MoveTowards.
            currentFlySpeed = Mathf.Lerp(currentFlySpeed, flySpeedDefault + multiplier, flyAcceleration * Time.deltaTime);
        }

        currentPos = flyPath.GetPosition(flyFraction) + flyOffset;
        transform.position = currentPos + Vector3.up * waveOffset;

        // Bleeds off the takeoff offset at 0.05 units per second.
        flyOffset = Vector3.MoveTowards(flyOffset, Vector3.zero, 0.05f * Time.deltaTime);

        if (landTimer > 0f)
        {
            landTimer -= Time.deltaTime;
            if (landTimer <= 0f)
            {
                landWhenPossible = true;
            }
        }

        // Landing waits for both a landing request and a flat distance to the container under 0.25
        // units.
        if (landWhenPossible && distanceToContainer < 0.25f)
        {
            SetLandState(secondPath.GetOrbContainer(), secondPath.GetOrbSwitchForLift());
        }
    }


    public void SetPathFollowState(PathConfig nextPath)
    {
        overrideOrb = false;
        currentPath = nextPath;
        timer = 0f;
        state = State.PathFollow;
    }

    /// <summary>
    /// Each frame the player's position drives the current path, and the carrier lands once
    /// ArriveCheck passes.
    /// </summary>
    private void PathFollowState()
    {
        UpdateWaveOffset();
        Vector3 playerPos = Globals.player.transform.position;
        // The carrier position passed in includes the previous bob, while the returned point does
        // not.
        Vector3 carrierPos = currentPath.FollowPath(transform.position, playerPos, out float wobbleTarget);

        transform.position = carrierPos + Vector3.up * waveOffset;


        if (currentPath.ArriveCheck(carrierPos, playerPos))
        {
            SetLandState(currentPath.GetOrbContainer(), currentPath.GetOrbSwitchForLift());
        }
    }
    
    
    /// <summary>
    /// Detaches the orb from the carrier so LandState can move it directly. Putting down on the
    /// target container is disabled, the ring plays its Out animation, and flight audio is switched
    /// to the drop sound.
    /// </summary>
    private void SetLandState(OrbContainer orbContainer, OrbSwitchForLiftAnimation orbSwitchForLift)
    {
        this.orbContainer = orbContainer;
        this.orbSwitchForLift = orbSwitchForLift;
        this.orbContainer.disablePutDown = true;
        orbDropStartPos = transform.position;
        orb.SetTransformToFollow(null);

        ring.CrossFadeInFixedTime(RingAnim.Out, 0.2f);

        timer = 0f;
        state = State.Land;

        Audio.Play(audDropAndDisappear, this);
        Audio.Stop(audDynFly, this);
    }
    
    
    private void LandState()
    {
        timer += Time.deltaTime;
        float tFrac = timer / dropDuration;
        float speed = dropCurve.Evaluate(tFrac);
        // LerpUnclamped lets dropCurve go above 1 or below 0 and overshoot the attach point.
        orb.transform.position = Vector3.LerpUnclamped(orbDropStartPos, orbContainer.orbAttachPos.position, speed);

        // Complete is set on the frame tFrac first reaches 1, and Update has no Complete case, so
        // the drop runs once.
        if (tFrac >= 1f)
        {
            SetCompleteState();
            if (audDropDetail != null)
            {
                Audio.PlayAtTransform(audDropDetail, dropDetailAudioPosition, this);
            }
        }
    }


    /// <summary>
    /// Hands the orb to the container, closes the optional lift switch, marks the orb as placed,
    /// and makes it follow the attach point. Pick-up and put-down are then both disabled on that
    /// container.
    /// </summary>
    private void SetCompleteState()
    {
        orbContainer.AttachOrb(orb);

        if (orbSwitchForLift)
        {
            orbSwitchForLift.Close();
        }

        orb.TurnOnCollider();
        orb.SetOrbIsPlaced();

        orb.SetTransformToFollow(orbContainer.orbAttachPos);

        orbContainer.disablePickUp = true;
        orbContainer.disablePutDown = true;
        state = State.Complete;
    }
    
    
    private void SetLoadWaitState()
    {
        // A random phase makes carriers loaded at the same time bob out of sync.
        waveTimer = UnityEngine.Random.Range(0f, 10f);
        state = State.LoadWait;
    }
    
    
    private void LoadWaitState()
    {
        UpdateWaveOffset();
        transform.position = currentPos + Vector3.up * waveOffset;
        
        // Flight starts at loadPathFraction from zero speed once the player moves faster than 2
        // units per second on the flat plane.
        if (Globals.player.GetVelocity().Flattened().magnitude > 2f)
        {
            SetFlyState(loadPathFraction, false, 0f);
        }
    }


    private void Update()
    {
        // Complete and Unknown have no case and do nothing each frame.
        switch (state)
        {
            case State.Appear:
                AppearState();
                break;
            
            case State.Idle:
                IdleState();
                break;
            
            case State.PrepareFlyState:
                PrepareFlyState();
                break;
            
            case State.Fly:
                FlyState();
                break;
            
            case State.Hidden:
                HiddenState();
                break;
            
            case State.PathFollow:
                PathFollowState();
                break;
            
            case State.Land:
                LandState();
                break;
            
            case State.LoadWait:
                LoadWaitState();
                break;
        }

        // audio
        if (audDynFly && audDynFly.isPlaying())
        {
            // Frame displacement multiplied by frame time and by 1000. Example: 0.1 units moved in
            // a 0.02 s frame gives 2.
            float speed = Vector3.Distance(_positionLastFrame, transform.position) * Time.deltaTime * 1000;
            flySpeed.Set(speed);
            _positionLastFrame = transform.position;
        }
    }

    private void LateUpdate()
    {
        // Scale is forced only while the appear override is active.
        if (overrideOrb)
        {
            orb.transform.localScale = Vector3.one * orbScale;
        }
    }

    private void UpdateWaveOffset()
    {
        waveTimer += Time.deltaTime;
        // waveFactor scales both frequency and amplitude. Example: with a frequency of 1, a size
        // of 1 and a factor of 2, the bob reaches ±2 units with a period of π seconds.
        waveOffset = Mathf.Sin(waveTimer * waveFrequency * waveFactor) * waveSize * waveFactor;
    }

    /// <summary>
    /// Deactivates the ring only after the Out state has played to the end. The check needs the
    /// full-path hash match, so a crossfade still in progress keeps the ring active.
    /// </summary>
    private void HiddenState()
    {
        if (!ring.gameObject.activeSelf)
        {
            return;
        }

        AnimatorStateInfo curState = ring.GetCurrentAnimatorStateInfo(0);
        if (curState.fullPathHash == RingAnim.Out && curState.normalizedTime >= 1f)
        {
            ring.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// When the player enters the trigger, every other sphere on the jump button gets a staggered
    /// landing delay: the first gets a random 0.3 to 0.6 seconds and each next one 0.4 seconds
    /// more. This sphere becomes ready to land at once.
    /// </summary>
    private void OnLandTriggerEnter(Collider collider)
    {
        if (collider == Globals.player.collider)
        {
            var jumpButton = this.jumpButton;
            var nextOrbDelay = UnityEngine.Random.Range(0.3f, 0.6f);
            for (int i = 0, c = jumpButton.orbSpheres.Length; i < c; ++i)
            {
                var s = jumpButton.orbSpheres[i];
                if (s != this)
                {
                    s.OtherOrbLanded(nextOrbDelay);
                    nextOrbDelay += 0.4f;
                }
            }
            landWhenPossible = true;
        }
    }

    /// <summary>
    /// An already running countdown is not replaced, so the first delay received wins.
    /// </summary>
    public void OtherOrbLanded(float landDelay)
    {
        if (landTimer <= 0f)
        {
            landTimer = landDelay;
        }
    }


    /// <summary>
    /// Editor markers on flyPath: cyan where the jump button's flight completes, converted into
    /// this path's fraction; red at pedestalFraction; green at the load position.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (!flyPath.hasSampledPathEditor)
        {
            return;
        }
        float takeoffTime = jumpButton.flyDuration * jumpButton.flyCompleteFraction / flyDuration;
        Vector3 pos = flyPath.GetPosition(takeoffTime);
        Gizmos.color = Color.cyan;
        Gizmos.DrawSphere(pos, 0.3f);
        
        Vector3 pedestalPos = flyPath.GetPosition(pedestalFraction);
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(pedestalPos, 0.3f);
        
        Vector3 loadPos = flyPath.GetPosition(loadPathFraction);
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(loadPos, 0.3f);
    }
}
