/*
 * Moves a lift's rigidbody between two LiftStations, either in a straight line or along a
 * SmoothPath, and keeps doors, colliders, sounds and a MovingGround in step. An idle lift starts
 * moving to station 2 by itself once the orb switch holds an orb fully in place. The lift goes
 * back to station 1 only through a call to GoToTarget1. FixedUpdate advances the idle/move state
 * and then turns the rigidbody's position change into the MovingGround velocity that the player
 * uses. Arrival reopens the orb switch and the destination door.
 */
using UnityEngine;
using System;


public class MultiLift2 : MonoBehaviour
{
    public AnimationCurve moveAnimationCurve;
    public float moveSpeed = 5.0f;
    public bool startAtStation1 = true;
    public LiftStation target1;
    public LiftStation target2;
    public SmoothPath smoothPath;
    /// <summary>
    /// Receives the lift's velocity every physics step, and in Start is pointed at the lift's
    /// rigidbody so it measures the moving block.
    /// </summary>
    public MovingGround movingGround;
    public OrbSwitchForLiftAnimation orbSwitchAnimator;
    public Collider extraWallWhenOrbFlyingTowardsSwitch;
    public bool onlyMoveOneWay = false;
    /// <summary>
    /// Awake can stretch and centre this block between the two stations.
    /// </summary>
    public Transform pathBlock; // The non-moveing block underneath the lift.
    public Transform liftBlock;
    /// <summary>
    /// Whichever station the lift rests at has its collider set as a trigger; while moving, both
    /// are solid.
    /// </summary>
    public Collider onLiftColl1;
    public Collider onLiftColl2;
    public bool autoSetPathCollision = true;
    public bool useEaseInTimer;
    public float easeInTime = 0.5f;
    public float easeInStartFrac = 0.5f;
    [Space]
    public AudioSourceController soundStartMoving;
    public AudioSourceController soundMovingLoop;
    public AudioSourceController soundStopMoving;
    public AudioSourceController soundActivate;
    [Space]
    public RumbleSettings rumbleImpact;
    private enum LiftState
    {
        idle,       // Not moving.
        move,        // Animated move sequence.
        paused,
    }

    LiftState myState = LiftState.idle;

    public delegate void LiftEvent();
    public event LiftEvent startedMoving;
    public event LiftEvent reachedTarget1;
    public event LiftEvent reachedTarget2;

    bool isVertical = false;

    Rigidbody myRigidbody;

    public bool debugMe = false;

    private void Awake()
    {
        myRigidbody = liftBlock.GetComponentNoAlloc<Rigidbody>();

        Vector3 scale = pathBlock.transform.localScale;
        Vector3 posA = target1.liftPoint.position;
        posA.y = 0;
        Vector3 posB = target2.liftPoint.position;
        posB.y = 0;
        // Lift points closer than 0.1 units horizontally (squared distance below 0.01) count as a
        // vertical lift, which needs neither on-lift collider.
        if ((posA - posB).sqrMagnitude < 0.01f)
        {
            isVertical = true;
            onLiftColl1.gameObject.SetActive(false);
            onLiftColl2.gameObject.SetActive(false);
        }
        posA = target1.transform.position;
        posA.y = 0;
        posB = target2.transform.position;
        posB.y = 0;
        if (autoSetPathCollision)
        {
            if (!isVertical)
            {
                // Uses the station transforms, not their lift points; for example, stations at x 0
                // and x 10 give a width of 10, centred at x 5 with the block's own height kept.
                scale.x = (posA - posB).magnitude;
                pathBlock.transform.localScale = scale;
                Vector3 pathBlockPos = pathBlock.transform.position;
                Vector3 newPos = (target1.transform.position + target2.transform.position) * 0.5f;
                newPos.y = pathBlockPos.y;
                pathBlock.transform.position = newPos; 
            }
        }
    }

    void Start()
    {
        movingGround.SetRigidBody(myRigidbody);
        myState = LiftState.idle;
        if (startAtStation1)
        {
            if (smoothPath == null)
            {
                liftBlock.transform.position = target1.liftPoint.position;
            }
            else
            {
                Vector3 pos = smoothPath.GetPosition(0);
                Vector3 dir = smoothPath.GetDirection(0);
                dir.y = 0;
                dir.Normalize();
                myRigidbody.position = pos;
                // Yaws the lift from the path's flat direction: a direction of (1,0,0) gives atan2
                // of 0 and so a yaw of 180 degrees.
                myRigidbody.rotation = Quaternion.Euler(90, (-Mathf.Atan2(dir.z, dir.x) * Mathf.Rad2Deg) + 180, 0);
            }
            target1.OpenDoor();
            currentTarget = target1.liftPoint;
            onLiftColl1.isTrigger = true;
        }
        else
        {
            if (smoothPath == null)
            {
                liftBlock.transform.position = target2.liftPoint.position;
            }
            else
            {
                Vector3 pos = smoothPath.GetPosition(1);
                Vector3 dir = smoothPath.GetDirection(1);
                dir.y = 0;
                dir.Normalize();
                myRigidbody.position = pos;
                myRigidbody.rotation = Quaternion.Euler(90, (-Mathf.Atan2(dir.z, dir.x) * Mathf.Rad2Deg) + 180, 0);
            }
            target2.OpenDoor();
            currentTarget = target2.liftPoint;
            onLiftColl2.isTrigger = true;
        }
        // Seeding prevPos here keeps the first FixedUpdate from reporting a jump from the origin
        // as velocity.
        prevPos = myRigidbody.transform.position;
    }

    public bool IsMoving()
    {
        return myState == LiftState.move;
    }

    private void Pause()
    {
        myState = LiftState.paused;
        // My_Update handles only the move and idle states, so a paused lift stays where it is.
        movingGround.velocity = Vector3.zero;
    }

    public void GoToTarget1()
    {
        moveTimer = 0;
        currentTarget = target1.liftPoint;
        myState = LiftState.move;
        target2.CloseDoor();
        startedMoving?.Invoke();
        // Suppresses sounds for calls made during the first frames of scene start-up.
        if(Time.frameCount > 10)
        {
            Audio.Play(soundStartMoving, this);
            Audio.Play(soundMovingLoop, this);
        }
    }
    public void GoToTarget2()
    {
        // Closing the switch while travelling away from station 1 matches the Open call on arrival
        // in UpdateMove.
        orbSwitchAnimator.Close();
        moveTimer = 0;
        currentTarget = target2.liftPoint;
        myState = LiftState.move;
        target1.CloseDoor();
        startedMoving?.Invoke();
        if (Time.frameCount > 10)
        {
            Audio.Play(soundActivate, this);
            Audio.Play(soundStartMoving, this);
            Audio.Play(soundMovingLoop, this);
        }
    }

    float moveTimer;
    float timeSinceEmpty;
    float totalScrollTimer;

    private void UpdateMove()
    {
        Transform target = currentTarget;
        Transform returnTarget = target1.liftPoint;
        if (returnTarget == currentTarget)
        {
            returnTarget = target2.liftPoint;
        }
        moveTimer += Time.deltaTime;
        // Duration comes from the distance between lift points; for example, 20 units at a
        // moveSpeed of 5 take 4 seconds.
        float moveDuration = (returnTarget.position - target.position).magnitude / moveSpeed;
        float normalizedTime = Mathf.InverseLerp(0, moveDuration, moveTimer);
        normalizedTime = moveAnimationCurve.Evaluate(normalizedTime);
        //initially this value start from 0 and goes to 1
        //we need to invert the value if we are moving towards the first station
        float normalizedTimeForStationTarget = normalizedTime;
        // Path parameter 0 is station 1 and 1 is station 2, so a move toward station 1 runs the
        // curve output backwards from 1 to 0.
        if(target == target1.liftPoint)
        {
            normalizedTimeForStationTarget = 1 - normalizedTime;
        }
        if (smoothPath == null)
        {
            myRigidbody.MovePosition(Vector3.Lerp(target1.liftPoint.position, target2.liftPoint.position, normalizedTimeForStationTarget));
        }
        else
        {
            Vector3 pos = smoothPath.GetPosition(normalizedTimeForStationTarget);
            Vector3 dir = smoothPath.GetDirection(normalizedTimeForStationTarget);
            dir.y = 0;
            dir.Normalize();
            myRigidbody.MovePosition(pos);
            myRigidbody.MoveRotation(Quaternion.Euler(90, (-Mathf.Atan2(dir.z, dir.x) * Mathf.Rad2Deg) + 180, 0));
        }
        // InverseLerp clamps at 1 once the duration passes, so arrival needs moveAnimationCurve to
        // reach at least 1 at time 1.
        if(normalizedTime >= 1)
        {
            Audio.Stop(soundMovingLoop, this);
            Audio.Play(soundStopMoving, this);
            RumbleManager.Rumble(rumbleImpact, liftBlock.gameObject, false);
            orbSwitchAnimator.Open();
            myState = LiftState.idle;
            if (target == target2.liftPoint)
            {
                target2.OpenDoor();
            }
            else
            {
                target1.OpenDoor();
            }
        }
    }

    private void UpdateIdle()
    {
        if (orbSwitchAnimator.orbContainer.OrbFullyInPlace())
        {
            // Only a lift that is not already at station 2 starts moving on its own, so a held orb
            // cannot send it out again once it has arrived there.
            if (currentTarget != target2.liftPoint)
            {
                GoToTarget2();
            }
        }
    }

    Vector3 prevPos;

    private void FixedUpdate()
    {
        My_Update();
        // Velocity is the frame's position change over deltaTime, which is the fixed step inside
        // FixedUpdate.
        movingGround.velocity = (myRigidbody.transform.position - prevPos) / Time.deltaTime;
        prevPos = myRigidbody.transform.position;
    }

    private void My_Update()
    {
        //if orb is fully in our mechanism and immedietly fly towards it then close
        if (extraWallWhenOrbFlyingTowardsSwitch != null)
        {
            if (orbSwitchAnimator.orbContainer.GetOrb() != null)
            {
                // The wall is only ever switched on here, as soon as the container reports any
                // orb.
                extraWallWhenOrbFlyingTowardsSwitch.enabled = true;
            }
        }
        if (myState == LiftState.move)
        {
            UpdateMove();
        }
        else if (myState == LiftState.idle)
        {
            UpdateIdle();
        }

        // Runs after the state update, so a lift that arrived this step already has its resting
        // station's collider as a trigger.
        if (myState == LiftState.move)
        {
            onLiftColl1.isTrigger = false;
            onLiftColl2.isTrigger = false;
        }
        else if (currentTarget == target1.liftPoint)
        {
            onLiftColl1.isTrigger = true;
            onLiftColl2.isTrigger = false;
        }
        else
        {
            onLiftColl1.isTrigger = false;
            onLiftColl2.isTrigger = true;
        }

    }

    Transform currentTarget;
    void Update()
    {
    }
}
