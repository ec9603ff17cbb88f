/*
 * Runs a rideable platform as a fixed-step state machine. It waits docked until both orb
 * containers are filled and the player carries its controller orb, then rises and steers by the
 * pull-physics ground velocity while the orb is carried. When the orb is dropped near a claiming
 * docking station, it settles back onto that station. After four key slots are reported through
 * KeySlotsIntoPlace, it flies along a path to a final dock. FixedUpdate runs the current state,
 * then publishes the platform's motion to the moving-ground component and applies a wobble driven
 * by speed and shakes.
 */
using UnityEngine;

public class TransporterBeetle : MonoBehaviour
{
    public PullPhysicsOrb pullPhysics;

    public Orb orb;

    public CollisionEvents trigger;
    public MovingGround movingGround;

    public OrbSwitchForLiftAnimation orbContainerWithCover1;
    public OrbSwitchForLiftAnimation orbContainerWithCover2;

    public OrbRobotKeyHole orbBotKeyHole1;
    public OrbRobotKeyHole orbBotKeyHole2;

    public Transform[] keySlots;

    public Collider floorWhenActive;

    public Renderer[] disableTheseWhenFlyStarted;

    public AnimationCurve flyUpToStartCurve;
    public AnimationCurve flyCurve;
    public AnimationCurve slotIntoPlaceCurve;

    public GuidReference finalDockTransformRef;
    /// <summary>
    /// Resolved once in Start from finalDockTransformRef; it is the end point of the last slide in
    /// UpdateSlotIntoFinalDock.
    /// </summary>
    Transform finalFockTransform;

    public GuidReference fogControllerRef;
    Ch1TeleportWorldFogHeightController fogController;

    public enum MyState
    {
        inactive,
        riseUp,
        adjustToDock,
        moveDown,
        active,
        readyToFly,
        flyUpStart,
        fly,
        slotInFinalDock,
        finished,
    };
    /// <summary>
    /// Starts as inactive, and readyToFly is entered only from KeySlotsIntoPlace. Finished has no
    /// case in FixedUpdate, so the state machine stops there while the wobble and moving-ground
    /// updates continue.
    /// </summary>
    MyState myState;

    /// <summary>
    /// The attach point's authored local position, captured before any offset;
    /// UpdateControllerOrbScale shifts the point down from this base while the orb is shrunk.
    /// </summary>
    Vector3 localStartOrbAttachPos;

    Rigidbody myRigidBody;

    /// <summary>
    /// Set to 1 by slot and bot events and decays at 1 per second in FixedUpdate, keeping the
    /// wobble strong for about a second after each event.
    /// </summary>
    float shakeFrac;

    SmoothPath activeFlyCurve;
    float activeFlyCurveTime;

    /// <summary>
    /// Counts KeySlotsIntoPlace calls; the flight is armed only when the count equals exactly 4.
    /// </summary>
    int keysInPlaceCounter;

    void Awake()
    {
    }
    void Start()
    {
        myState = MyState.inactive;
        finalFockTransform = finalDockTransformRef.gameObject.GetComponentNoAlloc<Transform>();

        pullPhysics.DisablePickUp();

        // Initial scale only; the first FixedUpdate replaces it with the 0.25 minimum from
        // UpdateControllerOrbScale.
        orb.transform.localScale = Vector3.one * 0.1f;
        localStartOrbAttachPos = pullPhysics.orbContainer.orbAttachPos.localPosition;

        trigger.OnTriggerEnterEvent += OnOtherTriggerEnter;
        trigger.OnTriggerExitEvent += OnOtherTriggerExit;

        myRigidBody = gameObject.GetComponentNoAlloc<Rigidbody>();

        movingGround.SetRigidBody(myRigidBody);

        startPos = transform.position;

        // The extra floor exists only once the platform is up and driving; UpdateRiseUp enables
        // it.
        floorWhenActive.enabled = false;

        orbBotKeyHole1.botAttachedEvent += OnOrbBotAttached;
        orbBotKeyHole2.botAttachedEvent += OnOrbBotAttached;

        fogController = fogControllerRef.gameObject.GetComponentNoAlloc<Ch1TeleportWorldFogHeightController>();
    }

    private void OnOrbBotAttached(Gameplay.OrbBot orbBot)
    {
        // Each bot that locks into a key hole kicks the wobble to full strength and has its own
        // component disabled.
        shakeFrac = 1;
        orbBot.enabled = false;
    }

    TransporterBeetleDockingStation activeDockStation;

    /// <summary>
    /// The first station to call wins, and later non-debug calls only move the platform to the
    /// chosen station's dock position. A debug call overrides the choice. The walls are then reset
    /// so that only the side matching the dock direction is open; for example, a north dock leaves
    /// the east, south and west walls solid.
    /// </summary>
    public void StartAtThisStation(TransporterBeetleDockingStation station, bool debugStart)
    {
        if (activeDockStation == null) activeDockStation = station;
        if (debugStart) activeDockStation = station;

        transform.position = activeDockStation.dockPos.position;

        if (activeDockStation == station)
        {
            northCollider.enabled = true;
            eastCollider.enabled = true;
            southCollider.enabled = true;
            westCollider.enabled = true;
            if (activeDockStation.dockDirection == TransporterBeetleDockingStation.DockDirection.north)
            {
                northCollider.enabled = false;
            }
            else if (activeDockStation.dockDirection == TransporterBeetleDockingStation.DockDirection.east)
            {
                eastCollider.enabled = false;
            }
            else if (activeDockStation.dockDirection == TransporterBeetleDockingStation.DockDirection.south)
            {
                southCollider.enabled = false;
            }
            else if (activeDockStation.dockDirection == TransporterBeetleDockingStation.DockDirection.west)
            {
                westCollider.enabled = false;
            }
        }
    }

    bool controllerOrbActive = false;
    float scaleFrac;

    Vector3 posWhenRiseUpStarted;

    Vector3 startPos;
    float moveUpFrac;
    [SerializeField, ReadOnly] public float stepFrac;

    float stateTimer;

    Vector3 startMoveDownPos;

    /// <summary>
    /// Called by each key drone once it has slotted in; it shows that slot's renderer and shakes
    /// the platform. The fourth call switches to readyToFly and keeps the path and time passed with
    /// it, so the last drone's path is the one flown.
    /// </summary>
    public void KeySlotsIntoPlace(int keyIndex, SmoothPath flyCurve, float flyTime)
    {
        keySlots[keyIndex].GetComponentNoAlloc<Renderer>().enabled = true;
        shakeFrac = 1;

        keysInPlaceCounter++;

        if (keysInPlaceCounter == 4)
        {
            stateTimer = 0;
            myState = MyState.readyToFly;
            activeFlyCurve = flyCurve;
            activeFlyCurveTime = flyTime;
        }
    }
    /// <summary>
    /// Departs only when both orbs are seated and the player stands on a collider parented directly
    /// to this transform. It then starts the fog blend between the path's end and start, hides the
    /// listed renderers, closes the covers and makes all four walls solid.
    /// </summary>
    void UpdateReadyToFly()
    {
        if (orbContainerWithCover1.orbContainer.OrbFullyInPlace() && orbContainerWithCover2.orbContainer.OrbFullyInPlace()
            && Globals.player.GetCurrentGroundCollider() != null && Globals.player.GetCurrentGroundCollider().transform.parent == transform)
        {
            shakeFrac = 1;
            stateTimer = 0;
            myState = MyState.flyUpStart;
            startFlyUpPos = transform.position;
            fogController.ActivateFlyUpBlend(transform, activeFlyCurve.GetPosition(1), activeFlyCurve.GetPosition(0));

            foreach (var item in disableTheseWhenFlyStarted)
            {
                item.enabled = false;
            }

            orbContainerWithCover1.Close();
            orbContainerWithCover2.Close();
            northCollider.enabled = true;
            eastCollider.enabled = true;
            southCollider.enabled = true;
            westCollider.enabled = true;
        }
    }

    Vector3 startFlyUpPos;
    float flyTime;
    float flyYRotation;
    /// <summary>
    /// Moves from the departure position to the path's start over 3 seconds, shaped by
    /// flyUpToStartCurve. The switch to fly requires the curve to return at least 1 at its end.
    /// </summary>
    void UpdateFlyUpStart()
    {
        stateTimer += Time.deltaTime;
        float frac = Mathf.InverseLerp(0, 3, stateTimer);
        frac = flyUpToStartCurve.Evaluate(frac);
        Vector3 pos = Vector3.Lerp(startFlyUpPos, activeFlyCurve.GetPosition(0), frac);
        myRigidBody.MovePosition(pos);

        if (frac >= 1)
        {
            myState = MyState.fly;
            stateTimer = 0;
        }
    }

    /// <summary>
    /// Time over activeFlyCurveTime is reshaped by flyCurve and used directly as the path
    /// parameter. Yaw spins 720 degrees, two full turns, across the flight; for example, at frac
    /// 0.25 the platform faces 180 degrees. In this state and in flyUpStart, FixedUpdate applies
    /// this yaw instead of the wobble.
    /// </summary>
    void UpdateFly()
    {
        stateTimer += Time.deltaTime;
        float frac = Mathf.InverseLerp(0, activeFlyCurveTime, stateTimer);
        frac = flyCurve.Evaluate(frac);
        Vector3 pos = activeFlyCurve.GetPosition(frac);
        myRigidBody.MovePosition(pos);

        flyYRotation = 720 * frac;

        if (frac >= 1)
        {
            stateTimer = 0;
            myState = MyState.slotInFinalDock;
        }
    }
    /// <summary>
    /// Holds at the path end for 0.25 seconds, then slides to the final dock over 0.3 seconds;
    /// InverseLerp clamps, so frac stays 0 until stateTimer passes 0.25. On arrival, only the north
    /// wall opens and both covers reopen.
    /// </summary>
    void UpdateSlotIntoFinalDock()
    {
        stateTimer += Time.deltaTime;

        float frac = Mathf.InverseLerp(0f, 0.3f, stateTimer-0.25f);
        frac = slotIntoPlaceCurve.Evaluate(frac);
        Vector3 pos = Vector3.Lerp(activeFlyCurve.GetPosition(1), finalFockTransform.position, frac);
        myRigidBody.MovePosition(pos);

        if (frac >= 1f)
        {
            northCollider.enabled = false;

            myState = MyState.finished;

            orbContainerWithCover1.Open();
            orbContainerWithCover2.Open();
        }
    }
    public MyState GetState()
    {
        return myState;
    }
    public void SetActiveDockingStation(TransporterBeetleDockingStation dockStation)
    {
        activeDockStation = dockStation;
    }
    public TransporterBeetleDockingStation GetActiveDockingStation()
    {
        return activeDockStation;
    }

    /// <summary>
    /// While the player is inside the trigger, this platform is forced as their moving ground, so
    /// they are carried by the movingGround velocity set in FixedUpdate. Leaving the trigger clears
    /// it.
    /// </summary>
    void OnOtherTriggerEnter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            Globals.player.SetForcedCustomMovingGround(movingGround);
        }
    }
    void OnOtherTriggerExit(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            Globals.player.SetForcedCustomMovingGround(null);
        }
    }
    /// <summary>
    /// The controller orb becomes grabbable only when both containers hold their orbs and both
    /// key-hole bots have finished turning into containers; losing either orb afterwards revokes
    /// this. Picking up the orb starts the rise, closes the covers and makes all four walls solid.
    /// </summary>
    void UpdateInActive()
    {
        if (!controllerOrbActive && orbContainerWithCover1.orbContainer.OrbFullyInPlace() && orbContainerWithCover2.orbContainer.OrbFullyInPlace())
        {
            if (orbBotKeyHole1.GetTransformToOrbContainerFinished() && orbBotKeyHole2.GetTransformToOrbContainerFinished())
            {
                controllerOrbActive = true;
                pullPhysics.EnablePickUp();
            }
        }
        else if (controllerOrbActive)
        {
            if (!orbContainerWithCover1.orbContainer.OrbFullyInPlace() || !orbContainerWithCover2.orbContainer.OrbFullyInPlace())
            {
                controllerOrbActive = false;
                pullPhysics.DisablePickUp();
            }
        }

        if (Globals.player.GetCarriedOrb() == orb)
        {
            myState = MyState.riseUp;
            orbContainerWithCover1.Close();
            orbContainerWithCover2.Close();
            northCollider.enabled = true;
            eastCollider.enabled = true;
            southCollider.enabled = true;
            westCollider.enabled = true;

            posWhenRiseUpStarted = transform.position;
        }
    }


    /// <summary>
    /// scaleFrac reaches 1 in 0.5 seconds when active and returns to 0 in about 0.59 seconds
    /// otherwise. At 0, the orb is at 0.25 scale and its attach point sits 0.6 units below its
    /// base; at 1, it is at full scale and at the base position.
    /// </summary>
    void UpdateControllerOrbScale()
    {
        if (controllerOrbActive)
        {
            scaleFrac = Mathf.MoveTowards(scaleFrac, 1, Time.deltaTime * 2);
        }
        else
        {
            scaleFrac = Mathf.MoveTowards(scaleFrac, 0, Time.deltaTime * 1.7f);
        }
        orb.transform.localScale = Mathf.Lerp(0.25f, 1, scaleFrac) * Vector3.one;

        pullPhysics.orbContainer.orbAttachPos.localPosition = localStartOrbAttachPos + Vector3.down * 0.6f * (1f - scaleFrac);
    }

    /// <summary>
    /// Rises 4 units from the recorded position at a rate of 1.26, which takes about 0.79 seconds.
    /// At the top it becomes a non-kinematic body and enables the active floor. moveUpFrac stays at
    /// 1 for UpdateMoveDown to count back down.
    /// </summary>
    void UpdateRiseUp()
    {
        moveUpFrac = Mathf.MoveTowards(moveUpFrac, 1, Time.deltaTime * 1.26f);
        myRigidBody.MovePosition(Vector3.Lerp(posWhenRiseUpStarted, posWhenRiseUpStarted + Vector3.up * 4f, moveUpFrac));
        if (moveUpFrac >= 1)
        {
            myState = MyState.active;
            myRigidBody.isKinematic = false;
            floorWhenActive.enabled = true;
        }
    }

    public float acceleration = 1;
    public float velocityScale = 1;
    /// <summary>
    /// Steers horizontally opposite to the pull-physics ground velocity, scaled by velocityScale
    /// and approached at acceleration units per second. When the orb is not carried and speed drops
    /// below 0.5 units per second (squared 0.25), the body becomes kinematic. Dropping the orb
    /// while a station has claimed the platform starts docking.
    /// </summary>
    void UpdateActive()
    {
        Vector3 desiredVel = -pullPhysics.GetGroundVelocity();

        desiredVel.y = 0;

        desiredVel *= velocityScale;

        Vector3 vel = myRigidBody.velocity;
        vel.y = 0;
        vel = Vector3.MoveTowards(vel, desiredVel, Time.deltaTime * acceleration);

        myRigidBody.velocity = vel;

        if(Globals.player.GetCarriedOrb()==orb)
        {
            myRigidBody.isKinematic = false;
        }
        else 
        {
            if (vel.sqrMagnitude < 0.25f) myRigidBody.isKinematic = true;
        }

        if (Globals.player.GetCarriedOrb() == null && activeDockStation!=null)
        {
            myState = MyState.adjustToDock;
            stateTimer = 0;

            myRigidBody.isKinematic = false;
        }
    }
    /// <summary>
    /// Drives at 4 units per second toward the dock on the horizontal plane until within 2 units,
    /// then brakes to zero. stateTimer advances only inside that radius and is not reset on leaving
    /// it, so 0.1 seconds spent inside in total starts the kinematic descent.
    /// </summary>
    void UpdateAdjustToDock()
    {
        Vector3 toDock = activeDockStation.dockPos.position - transform.position;
        toDock.y = 0;

        Vector3 desiredVel = toDock.normalized * 4;

        if (toDock.sqrMagnitude < 2*2)
        {
            desiredVel = Vector3.zero;
            stateTimer += Time.deltaTime;
        }
        desiredVel.y = 0;

        desiredVel *= velocityScale;

        Vector3 vel = myRigidBody.velocity;
        vel.y = 0;
        vel = Vector3.MoveTowards(vel, desiredVel, Time.deltaTime * acceleration);

        myRigidBody.velocity = vel;

        if(stateTimer > 0.1f)
        {
            myState = MyState.moveDown;
            stateTimer = 0;
            startMoveDownPos = transform.position;

            myRigidBody.isKinematic = true;
        }
    }
    /// <summary>
    /// Counts moveUpFrac back from its risen value at the same rate as the rise, about 0.79 seconds
    /// from 1. Meanwhile it lerps from where docking stopped to the dock position. On arrival, the
    /// wall matching the dock direction opens, the covers reopen and the state returns to inactive.
    /// </summary>
    void UpdateMoveDown()
    {
        stateTimer += Time.deltaTime;

        moveUpFrac = Mathf.MoveTowards(moveUpFrac, 0, Time.deltaTime * 1.26f);
        myRigidBody.MovePosition(Vector3.Lerp(startMoveDownPos, activeDockStation.dockPos.position, 1f - moveUpFrac));
        if (moveUpFrac <= 0)
        {
            myState = MyState.inactive;

            if (activeDockStation.dockDirection == TransporterBeetleDockingStation.DockDirection.north)
            {
                northCollider.enabled = false;
            }
            else if (activeDockStation.dockDirection == TransporterBeetleDockingStation.DockDirection.east)
            {
                eastCollider.enabled = false;
            }
            else if (activeDockStation.dockDirection == TransporterBeetleDockingStation.DockDirection.south)
            {
                southCollider.enabled = false;
            }
            else if (activeDockStation.dockDirection == TransporterBeetleDockingStation.DockDirection.west)
            {
                westCollider.enabled = false;
            }

            orbContainerWithCover1.Open();
            orbContainerWithCover2.Open();
        }
    }

    /// <summary>
    /// StartAtThisStation and UpdateMoveDown open the wall matching the dock direction; riseUp,
    /// readyToFly and the final slide change them as described in those methods.
    /// </summary>
    public Collider northCollider;
    public Collider eastCollider;
    public Collider southCollider;
    public Collider westCollider;

    Vector3 prevPos;
    void FixedUpdate()
    {
        switch (myState)
        {
            case MyState.inactive:
                {
                    UpdateInActive();
                }break;
            case MyState.riseUp:
                {
                    UpdateRiseUp();
                }
                break;
            case MyState.active:
                {
                    UpdateActive();
                }
                break;
            case MyState.adjustToDock:
                {
                    UpdateAdjustToDock();
                }break;
            case MyState.moveDown:
                {
                    UpdateMoveDown();
                }break;
            case MyState.readyToFly:
                {
                    UpdateReadyToFly();
                }
                break;
            case MyState.flyUpStart:
                {
                    UpdateFlyUpStart();
                }
                break;
            case MyState.fly:
                {
                    UpdateFly();
                }
                break;
            case MyState.slotInFinalDock:
                {
                    UpdateSlotIntoFinalDock();
                }
                break;
        }

        // Moving-ground velocity is the measured displacement since the previous fixed step plus
        // the pull-physics ground velocity.
        movingGround.velocity = (myRigidBody.transform.position - prevPos)/Time.deltaTime;
        movingGround.velocity += pullPhysics.GetGroundVelocity();

        prevPos = myRigidBody.transform.position;

        UpdateControllerOrbScale();

        // Maps rigidbody speed from 0 to 6 onto 0 to 1; for example, 3 units per second gives 0.5.
        // A larger recent shake overrides it. The result blends from identity toward a wobble of
        // up to 0.2 degrees of yaw and 2 degrees of roll.
        stepFrac = Mathf.InverseLerp(0, 6, myRigidBody.velocity.magnitude);

        shakeFrac = Mathf.MoveTowards(shakeFrac, 0, Time.deltaTime);

        if (shakeFrac > stepFrac) stepFrac = shakeFrac;

        if (myState != MyState.flyUpStart && myState != MyState.fly)
        {
            myRigidBody.MoveRotation(
    Quaternion.Lerp(Quaternion.identity, Quaternion.Euler(0, 0.2f * Mathf.Sin(1 + Time.time * 5), 2f * Mathf.Sin(Time.time * 22)), stepFrac)
    );
        }
        else
        {
            Quaternion targetRot = Quaternion.Euler(0, flyYRotation, 0);
            myRigidBody.MoveRotation(targetRot);
        }
    }
}
