/*
 * Runs a walking bot that sits kinematic on the Orb layer until the player carries its controller
 * orb, then wakes, moves opposite to that orb's ground velocity, and goes back to sleep when the
 * orb is released. Each frame Update runs one state step, probes for lifts, smooths the rigidbody
 * velocity and animates the legs. Any lift the probe finds is registered, and when it starts
 * moving it can trigger a short walk on or off its block. onLiftTransform is a follower parented
 * to the block the bot stands on, and it carries idle or walking-on bots with the block.
 */
using System.Collections.Generic;
using UnityEngine;

public class OrbControlBot : MonoBehaviour
{
    public PullPhysicsOrb controllerOrb;
    public OrbSwitchForLiftAnimation containerWithCover;
    public Collider bodyCollider;
    public Transform upperOrbPart;
    public Transform mainBodyPart;
    public LayerMask liftRayLayerMask;
    public Transform onLiftTransform;
    public List<Transform> legs;
    /// <summary>
    /// Registered lifts are packed from index 0, so the first null slot marks the end of the list.
    /// </summary>
    Lift[] liftsInArea;
    enum MyState
    {
        idle, wakeUp, controlled, goToSleep, 
        walkOffLift, walkOntoLift
    }
    MyState myState;
    Vector3 mainBodyLocalStartPos;
    Vector3 upperOrbPartLocalStartPos;
    Rigidbody myRigidBody;
    int orbLayer, playerLayer;
    Vector3[] legsLocStartPos;
    float stateTimer;
    Vector3 currentVelocity;
    Vector3 targetVelocity;
    float currentMaxSpeed = 1f;
    Orb lastOrbAttached;
    Lift onThisLift;
    Lift nearLift;
    /// <summary>
    /// Both walks share these fields. walkOffDistance is in world units when walking off and in
    /// block-local units when walking on, and walkOffFrac is the 0 to 1 progress that AnimateLegs
    /// reads.
    /// </summary>
    Vector3 walkOffDir;
    Vector3 walkOffStartPos;
    float walkOffDistance;
    float walkOffFrac;
    float legsTimer;

    // Start is called before the first frame update
    void Start()
    {
        myState = MyState.idle;
        mainBodyLocalStartPos = mainBodyPart.localPosition;
        upperOrbPartLocalStartPos = upperOrbPart.localPosition;
        myRigidBody = GetComponent<Rigidbody>();
        orbLayer = LayerMask.NameToLayer("Orb");
        playerLayer = LayerMask.NameToLayer("Player");
        myRigidBody.isKinematic = true;
        bodyCollider.gameObject.layer = orbLayer;
        legsLocStartPos = new Vector3[legs.Count];
        for (int i = 0; i < legsLocStartPos.Length; ++i)
        {
            legsLocStartPos[i] = legs[i].localPosition;
        }
        // Room for five distinct lifts to start with; UpdateLiftsList grows the array when it
        // fills.
        liftsInArea = new Lift[5];
    }

    /// <summary>
    /// Wakes only while the player carries this bot's controller orb. Waking hands the body to
    /// physics and moves its collider to the Player layer.
    /// </summary>
    void UpdateIdle()
    {
        if (Globals.player.GetCarriedOrb() != controllerOrb.pullOrb) return;
        StartWakeUp();
        Vector3 storedPos = transform.position;
        myRigidBody.isKinematic = false;
        transform.position = storedPos;
        bodyCollider.gameObject.layer = playerLayer;
    }

    void StartWakeUp()
    {
        stateTimer = 0f;
        containerWithCover.Close();
        myState = MyState.wakeUp;
    }

    /// <summary>
    /// Raises the parts over 0.35 s to 0.15 and 0.25 units above rest, so at 0.175 s both are
    /// halfway up. Control starts only when the rise completes.
    /// </summary>
    void UpdateWakeUp()
    {
        stateTimer += Time.deltaTime;
        float locTime = Mathf.InverseLerp(0f, 0.35f, stateTimer);
        mainBodyPart.localPosition = mainBodyLocalStartPos + Vector3.up * locTime * 0.15f;
        upperOrbPart.localPosition = upperOrbPartLocalStartPos + Vector3.up * locTime * 0.25f;
        if (locTime >= 1f)
        {
            myState = MyState.controlled;
            myRigidBody.interpolation = RigidbodyInterpolation.Interpolate;
        }
    }

    /// <summary>
    /// Input bends the path only when it points partly the same way as the motion. For ground
    /// velocity (2, 0, 0) the bot moves toward -x at speed 2, and input (-0.707, 0, 0.707) gives a
    /// dot of 0.707, so target = (-0.3 - 0.495, 0, 0.495) * 2 ≈ (-1.59, 0, 0.99).
    /// </summary>
    void UpdateControlled()
    {
        Vector3 upNorm = controllerOrb.GetGroundVelocity();
        float speed = upNorm.magnitude;
        upNorm.Normalize();
        Vector3 moveInput = PlayerInput.GetMoveInput();
        moveInput.Normalize();
        if (Vector3.Dot(-upNorm, moveInput) > 0.1f)
        {
            if (moveInput.sqrMagnitude >= 1f*1f)
            {
                targetVelocity = (-upNorm * 0.3f + moveInput * 0.7f) * speed;
            }
            else
            {
                targetVelocity = -upNorm * speed;
            }
        }
        else
        {
            targetVelocity = -upNorm * speed;
        }

        targetVelocity *= currentMaxSpeed;
        // Keeps the body's own vertical velocity so the smoothing in Update does not override
        // falls.
        targetVelocity.y = myRigidBody.velocity.y;
        if (Globals.player.GetCarriedOrb() != controllerOrb.pullOrb)
        {
            GoToSleep();
        }
    }

    void GoToSleep()
    {
        myState = MyState.goToSleep;
        stateTimer = 0f;
    }

    /// <summary>
    /// Lowers the parts over 0.25 s while braking. At the end the body is kinematic on the Orb
    /// layer again and the stored velocity is cleared, so the next wake starts from rest.
    /// </summary>
    void UpdateGoToSleep()
    {
        stateTimer += Time.deltaTime;
        float locTime = Mathf.InverseLerp(0f, 0.25f, stateTimer);
        mainBodyPart.localPosition = mainBodyLocalStartPos + Vector3.up * (1f-locTime) * 0.15f;
        upperOrbPart.localPosition = upperOrbPartLocalStartPos + Vector3.up * (1f-locTime) * 0.25f;
        targetVelocity = Vector3.zero;
        targetVelocity.y = myRigidBody.velocity.y;
        if (locTime >= 1f)
        {
            myState = MyState.idle;
            containerWithCover.Open();
            currentVelocity = Vector3.zero;
            myRigidBody.isKinematic = true;
            bodyCollider.gameObject.layer = orbLayer;
            myRigidBody.interpolation = RigidbodyInterpolation.None;
        }
    }

    /// <summary>
    /// Turns off the collider of an orb placed in the container and remembers that orb. Once the
    /// container is empty again, that same orb's collider is turned back on.
    /// </summary>
    void UpdateOrbAttachedCollisionDisable()
    {
        if (containerWithCover.orbContainer.GetOrb() != null)
        {
            if (lastOrbAttached == null)
            {
                lastOrbAttached = containerWithCover.orbContainer.GetOrb();
                containerWithCover.orbContainer.GetOrb().GetComponent<Collider>().enabled = false;
            }
            return;
        }
        if (lastOrbAttached != null)
        {
            lastOrbAttached.GetComponent<Collider>().enabled = true;
            lastOrbAttached = null;
        }
    }

    /// <summary>
    /// Each lift is added and subscribed once. If the scan reaches the end of the array, every slot
    /// is used and the array doubles, so the sixth lift lands at index 5 of ten slots.
    /// </summary>
    void UpdateLiftsList(Lift lift)
    {
        int i = 0;
        for (; i < liftsInArea.Length && liftsInArea[i] != null; ++i)
        {
            if (liftsInArea[i] == lift) return;
        }
        if (i == liftsInArea.Length) System.Array.Resize(ref liftsInArea, liftsInArea.Length * 2);
        liftsInArea[i] = lift;
        lift.startedMoving += OnLiftStartedMoving;
    }

    void UpdateOnLift()
    {
        Ray downRay = new Ray(transform.position + Vector3.up, Vector3.down);
        RaycastHit checkLiftHit;

        Physics.SphereCast(downRay, 1f, out checkLiftHit, 4f, liftRayLayerMask);

        Lift sphereHitLift = null;

        if (checkLiftHit.collider != null)
        {
            sphereHitLift = checkLiftHit.collider.GetComponentInParent<Lift>();
        }

        bool normalLift = false;
        nearLift = null;

        if (sphereHitLift)
        {
            UpdateLiftsList(sphereHitLift);
            // Compares the x distance with half the block's x scale. Inside it the bot stands on
            // the block; beyond it the lift only counts as nearby.
            float yDist = Mathf.Abs(transform.position.x - sphereHitLift.liftBlock.transform.position.x);
            if (yDist < sphereHitLift.liftBlock.localScale.x * 0.5f * 1f)
            {
                normalLift = true;
            }
            else
            {
                nearLift = sphereHitLift;
            }
        }

        if (myState != MyState.walkOffLift && myState != MyState.walkOntoLift)
        {
            // When the follower is parented back to the bot, the idle snap in Update stops.
            if (sphereHitLift != null && normalLift && myState != MyState.wakeUp)
            {
                onThisLift = sphereHitLift;
                onLiftTransform.parent = onThisLift.liftBlock.transform;
            }
            else
            {
                onThisLift = null;
                onLiftTransform.parent = transform;
            }

            if (sphereHitLift != null)
            {
                // While the bot is awake the follower is reset to the bot's position each frame.
                // After sleep it keeps its last offset on the block, so the block carries an idle
                // bot with it.
                if (myState == MyState.controlled ||
                    myState == MyState.goToSleep)
                {
                    onLiftTransform.position = transform.position;
                }
            }
        }
    }

    /// <summary>
    /// When the bot's own lift starts moving and the bot is within one unit of an edge, the
    /// follower walks inward to one unit inside that edge. The distance is divided by the block's x
    /// scale because the walk moves a local position. For a block at x 0 with scale 10 and the bot
    /// at 4.5, the bot walks left 0.5 world units, which is 0.05 local. A nearby lift instead sends
    /// the bot outward to one unit past its edge.
    /// </summary>
    private void OnLiftStartedMoving(Lift lift)
    {
        if (lift == onThisLift)
        {
            if (Mathf.Abs(transform.position.x - onThisLift.liftBlock.position.x) > onThisLift.liftBlock.localScale.x * 0.5f - 1f)
            {
                myState = MyState.walkOntoLift;
                if (transform.position.x > onThisLift.liftBlock.position.x)
                {
                    walkOffDir = Vector3.left;
                    walkOffDistance = Mathf.Abs(transform.position.x - (onThisLift.liftBlock.position.x + onThisLift.liftBlock.localScale.x * 0.5f - 1f));
                }
                else
                {
                    walkOffDir = Vector3.right;
                    walkOffDistance = Mathf.Abs(transform.position.x - (onThisLift.liftBlock.position.x - onThisLift.liftBlock.localScale.x * 0.5f + 1f));
                }
                walkOffDistance /= onThisLift.liftBlock.localScale.x;
                stateTimer = 0f;
                walkOffStartPos = onLiftTransform.localPosition;
                return;
            }
        }
        else if (lift == nearLift)
        {
            myState = MyState.walkOffLift;
            if (transform.position.x > nearLift.transform.position.x)
            {
                walkOffDir = Vector3.right;
                walkOffDistance = Mathf.Abs(transform.position.x - (nearLift.liftBlock.position.x + nearLift.liftBlock.localScale.x * 0.5f + 1f));
            }
            else
            {
                walkOffDir = Vector3.left;
                walkOffDistance = Mathf.Abs(transform.position.x - (nearLift.liftBlock.position.x - nearLift.liftBlock.localScale.x * 0.5f - 1f));
            }
            stateTimer = 0f;
            walkOffStartPos = transform.position;
        }
    }

    /// <summary>
    /// Short walks run faster: the rate is 0.75 times a factor that goes from 3 at distance 0 to 1
    /// at distance 1. A walk of 0.5 units gets rate 1.5 and lasts 0.5 / 1.5 ≈ 0.33 s.
    /// </summary>
    void UpdateWalkOff()
    {
        float tSpeedScale = Mathf.Lerp(3f, 1f, Mathf.InverseLerp(0f, 1f, walkOffDistance));
        tSpeedScale *= 0.75f;
        stateTimer += Time.deltaTime * tSpeedScale;
        // A walk ends when the scaled timer reaches 0.5, then the bot returns to idle, or to
        // controlled if it is awake.
        float tEval = Mathf.InverseLerp(0f, 0.5f, stateTimer);
        walkOffFrac = tEval;
        transform.position = walkOffStartPos + walkOffDir * walkOffDistance * tEval;
        if (tEval >= 1f)
        {
            myState = myRigidBody.isKinematic ? MyState.idle : MyState.controlled;
        }
    }

    /// <summary>
    /// Uses the same timing with the range scaled to local units, so 0.05 local on a block of scale
    /// 10 also gets rate 1.5. Only the follower moves, and Update copies its position to the bot.
    /// </summary>
    void UpdateWalkOn()
    {
        float tSpeedScale = Mathf.Lerp(3f, 1f, Mathf.InverseLerp(0f, 1f / onThisLift.liftBlock.localScale.x, walkOffDistance));
        tSpeedScale *= 0.75f;
        stateTimer += Time.deltaTime * tSpeedScale;
        float tEval = Mathf.InverseLerp(0f, 0.5f, stateTimer);
        walkOffFrac = tEval;
        onLiftTransform.localPosition = walkOffStartPos + walkOffDir * walkOffDistance * tEval;
        if (tEval >= 1f)
        {
            myState = myRigidBody.isKinematic ? MyState.idle : MyState.controlled;
        }
    }

    /// <summary>
    /// Speed from 0 to 4 sets the bob from none to 0.1 units. During walks the bob is full and
    /// fades out over the last quarter. The timer advances by that amount, so the cycle pauses
    /// rather than jumps. Legs 0 to 3 are indexed directly, so the list needs at least four
    /// entries.
    /// </summary>
    public void AnimateLegs()
    {
        float tMoveAmount = Mathf.InverseLerp(0, 4, currentVelocity.magnitude);
        if (myState == MyState.walkOffLift || myState == MyState.walkOntoLift)
        {
            float tFlipFac = Mathf.InverseLerp(0.75f, 1f, walkOffFrac);
            tMoveAmount = 1f * (1f - tFlipFac);
        }
        legsTimer += Time.deltaTime * tMoveAmount;
        legs[0].localPosition = legsLocStartPos[0] + 0.1f * Vector3.up * Mathf.Sin(legsTimer * 26f) * tMoveAmount;
        legs[1].localPosition = legsLocStartPos[1] + 0.1f * Vector3.up * Mathf.Sin(legsTimer * 26f + Mathf.PI * 0.5f) * tMoveAmount;
        legs[2].localPosition = legsLocStartPos[2] + -0.1f * Vector3.up * Mathf.Sin(legsTimer * 26f) * tMoveAmount;
        legs[3].localPosition = legsLocStartPos[3] + -0.1f * Vector3.up * Mathf.Sin(legsTimer * 26f - Mathf.PI * 0.5f) * tMoveAmount;
    }

    // Update is called once per frame
    void Update()
    {
        // The lift probe is skipped during walks, so the follower keeps its parent until the walk
        // ends.
        UpdateOrbAttachedCollisionDisable();
        // Velocity is driven only when the body was non-kinematic both before and after the state
        // step, which skips the frame the bot wakes and the frame it falls asleep.
        bool wasKinematic = myRigidBody.isKinematic;
        switch (myState)
        {
            case MyState.idle:
                UpdateIdle();
                break;
            case MyState.wakeUp:
                UpdateWakeUp();
                break;
            case MyState.controlled:
                UpdateControlled();
                break;
            case MyState.goToSleep:
                UpdateGoToSleep();
                break;
            case MyState.walkOffLift:
                UpdateWalkOff();
                break;
            case MyState.walkOntoLift:
                UpdateWalkOn();
                break;
        }
        if (myState != MyState.walkOntoLift && myState != MyState.walkOffLift)
        {
            UpdateOnLift();
        }
        if (!myRigidBody.isKinematic && !wasKinematic)
        {
            // A gap of 3 to 10 maps to an acceleration of 30 to 100. A gap of 5 gives (25 - 9) /
            // 91 ≈ 0.18, which is about 42.
            float tSpeedThing = (targetVelocity-currentVelocity).sqrMagnitude;
            float tAccel = Mathf.Lerp(30f, 100f, Mathf.InverseLerp(9f, 100f, tSpeedThing));
            currentVelocity = Vector3.MoveTowards(currentVelocity, targetVelocity, Time.deltaTime * tAccel);
            myRigidBody.velocity = currentVelocity;
        }
        if (myState != MyState.idle)
        {
            AnimateLegs();
        }
        if (myState == MyState.idle || myState == MyState.walkOntoLift)
        {
            // Idle bots snap to the follower only while it is parented to something other than
            // the body.
            if (onLiftTransform.parent != transform)
            {
                transform.position = onLiftTransform.position;
            }
        }
    }
}
