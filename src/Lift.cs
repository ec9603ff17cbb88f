/*
 * Moves liftBlock's Rigidbody between two LiftStations: in a straight line at moveSpeed when no
 * SmoothPath is set, or along the path over pathTime when one is. Start subscribes the plates,
 * bullet switch and orb switch to the GoTo methods and places the lift at its starting station.
 * Each GoTo call sets currentTarget and the move state. FixedUpdate steps the state machine,
 * stretches the extend colliders and feeds a velocity to movingGround. Arrival snaps the block
 * into place, unlocks the switches, opens the reached station's door and raises the reached and
 * stop events.
 */
using UnityEngine;
using Gameplay;
public class Lift : MonoBehaviour {

    public LiftStation target1;
    public LiftStation target2;

    public float moveSpeed = 5f;
    public bool startAtStation1 = true;


    public SmoothPath smoothPath;
    public float pathTime;
    public AnimationCurve pathCurve;
    public bool autoSetPathCollision = true;

    public bool useTimer;


    public OrbSwitch orbSwitch;
    public PressurePlate pressurePlate;
    public PressurePlateInteractive pressurePlateInteractive;
    public Gameplay.BulletSwitch bulletSwitch;
    public bool onlyMoveOneWay;

    public Transform pathBlock;
    public Transform liftBlock;
    public Collider onLiftColl1;
    public Collider onLiftColl2;
    public Collider extendColl1;
    public Collider extendColl2;
    public GameObject sideWall1;
    public GameObject sideWall2;
    public MovingGround movingGround;
    private Rigidbody myRigidBody;
    

    public bool useEaseInTimer;
    public float easeInTime = 0.5f;
    public float easeInStartFrac = 0.5f;

    public bool raiseUpWhenActive;
    public float raiseUpAmount = 1f;
    public float raiseUpLerpDist = 1f;
    public AnimationCurve raiseUpCurve;

    public UniverseEvent evtStartMoving;
    public UniverseEvent evtStopMoving;
    public RumbleSettings rumbleImpact;

    public bool getTimeBoostOnVeryFirstMove = false;
    public float allowInteractionDistance = 1f;


    public bool useExtends = true;

    public delegate void LiftEventWithLiftParam(Lift lift);
    public event LiftEventWithLiftParam startedMoving;
    public delegate void LiftEvent();
    public event LiftEvent reachedTarget1;
    public event LiftEvent reachedTarget2;

    /// <summary>
    /// Root position recorded in Start; UpdateExtend skips its work when the player is more than 70
    /// units from it on x or z.
    /// </summary>
    Vector3 holderPos;
    bool isVertical;

    /// <summary>
    /// Paused is left only through a GoTo call, since My_Update runs nothing while paused.
    /// </summary>
    public enum LiftState { idle, move, paused }
    LiftState myState;
    float timer;
    Transform currentTarget;

    bool timeBoostActive;
    bool timeBoostFinished;

    public LiftState CurrentState { get { return myState; } }


    /// <summary>
    /// Rigidbody position at the end of the previous FixedUpdate, used to derive movingGround's
    /// velocity.
    /// </summary>
    Vector3 prevPos;

    float easeTimer;
    /// <summary>
    /// Seconds of travel along the path, scaled by the ease and boost factors; it is mirrored when
    /// the lift reverses.
    /// </summary>
    float pathMoveTimer;
    float timeBoostTimer;

    void Awake() {

        if (smoothPath == null) {
            if (pathBlock.gameObject.activeSelf) {
                sideWall1.SetActive(false);
                sideWall2.SetActive(false);
            }
            Vector3 pathScale = pathBlock.transform.localScale; ;

            Vector3 t1pos = target1.liftPoint.position;
            t1pos.y = 0f;
            Vector3 t2pos = target2.liftPoint.position;
            t2pos.y = 0f;
            // Lift points closer than 0.1 units horizontally (squared 0.01) mark a vertical lift,
            // which gets no on-lift or extend colliders.
            if ((t1pos - t2pos).sqrMagnitude < 0.01f) {
                isVertical = true;
                onLiftColl1.gameObject.SetActive(false);
                onLiftColl2.gameObject.SetActive(false);
                extendColl1.gameObject.SetActive(false);
                extendColl2.gameObject.SetActive(false);

            }

            t1pos = target1.transform.position;
            t1pos.y = 0f;
            t2pos = target2.transform.position;
            t2pos.y = 0f;
            // The path block is stretched along its local x to the horizontal distance between the
            // stations and centred between them at its own height; stations at x 0 and x 10 give
            // scale 10 at x 5.
            if (autoSetPathCollision && !isVertical) {
                pathScale.x = (t1pos - t2pos).magnitude;
                pathBlock.transform.localScale = pathScale;
                Vector3 pathPos = pathBlock.transform.position;

                Vector3 pos = (target1.transform.position + target2.transform.position) * 0.5f;
                pos.y = pathPos.y;
                pathBlock.transform.position = pos;
            } else {
                extendColl1.gameObject.SetActive(false);
                extendColl2.gameObject.SetActive(false);
            }
        } else {
            pathBlock.gameObject.SetActive(false);
        }

        if (useExtends == false) {
            extendColl1.gameObject.SetActive(false);
            extendColl2.gameObject.SetActive(false);
        }

        // The Rigidbody comes from liftBlock, so every physics move and the MovingGround link act
        // on the block rather than on this root.
        myRigidBody = liftBlock.GetComponentNoAlloc<Rigidbody>();
    }


    /// <summary>
    /// Places the lift at the station opposite its start one, at the far lift point or path end,
    /// with that station's door open and the other closed. currentTarget then names the far
    /// station, so the next GoToOtherTarget heads back toward the start.
    /// </summary>
    public void SetLoad_SetToOtherPos() {

        if (smoothPath == null) {

            Vector3 temp = target1.transform.position - extendColl1.transform.position;
            
            if (!isVertical) {
                temp.y = 0;
            }

            Vector3 temp2 = liftBlock.transform.position - extendColl1.transform.position;
            
            if (!isVertical) {
                temp2.y = 0;
            }

            if (startAtStation1) {
                liftBlock.transform.position = target2.liftPoint.position;
                target1.CloseDoor();
                target2.OpenDoor();
                currentTarget = target2.liftPoint;

                // The extend collider numbered like the station the lift now sits at becomes a
                // trigger; the GoTo methods make it solid again when the lift departs.
                extendColl2.isTrigger = true;
            } else {
                liftBlock.transform.position = target1.liftPoint.position;
                target1.OpenDoor();
                target2.CloseDoor();
                currentTarget = target1.liftPoint;

                extendColl1.isTrigger = true;
            }
        } else {
            Vector3 newPos = smoothPath.GetPosition(1f);
            Vector3 newDir = smoothPath.GetDirection(1f);

            if (!startAtStation1) {
                newPos = smoothPath.GetPosition(0f);
                newDir = smoothPath.GetDirection(0f);
            }
            newDir.y = 0;
            newDir.Normalize();
            myRigidBody.MovePosition(newPos);
            // The block lies at 90 degrees on x and yaws by minus the heading angle: a direction
            // of (0,0,1) gives atan2 of 90 degrees and so a yaw of -90, and (1,0,0) gives a yaw of
            // 0.
            myRigidBody.MoveRotation(Quaternion.Euler(90f, -Mathf.Atan2(newDir.z, newDir.x) * Mathf.Rad2Deg, 0f));

            if (startAtStation1) {
                currentTarget = target2.liftPoint;
                target1.CloseDoor();
                target2.OpenDoor();
            } else {
                currentTarget = target1.liftPoint;
                target1.OpenDoor();
                target2.CloseDoor();
            }
        }
    }

    void Start() {
        movingGround.SetRigidBody(myRigidBody);
        // Lift points must be placed before the code below moves the block onto them; each sits
        // half the block's x scale from its station.
        if(autoSetPathCollision) {
            target1.SetLiftPointFromLift(liftBlock.localScale.x);
            target2.SetLiftPointFromLift(liftBlock.localScale.x);
        }

        if (pressurePlate) {
            // Pressing the plate sends the lift away from its start station, and releasing it
            // brings the lift back.
            if (startAtStation1) {
                pressurePlate.plateDown += GoToTarget2;
                pressurePlate.plateUp += GoToTarget1;
            } else {
                pressurePlate.plateDown += GoToTarget1;
                pressurePlate.plateUp += GoToTarget2;
            }
        }

        // The interactive plate and the bullet switch flip the destination on each activation.
        if (pressurePlateInteractive) {
            pressurePlateInteractive.plateDown += GoToOtherTarget;
        }

        if(bulletSwitch) {
            bulletSwitch.switchActivated += GoToOtherTarget;
        }

        // A two-way orb switch flips the destination on both attach and detach. A one-way switch
        // sends the lift to the far station on attach and pauses it on detach.
        if (orbSwitch) {
            if (onlyMoveOneWay == false) {
                orbSwitch.orbAttached += GoToOtherTarget;
                orbSwitch.orbDetached += GoToOtherTarget;
            } else {
                if (startAtStation1) {
                    orbSwitch.orbAttached += GoToTarget2;
                } else {
                    orbSwitch.orbAttached += GoToTarget1;
                }
                orbSwitch.orbDetached += Pause;
            }
        }

        if (smoothPath == null) {

            Vector3 temp = target1.transform.position - extendColl1.transform.position;
            
            if (!isVertical) {
                temp.y = 0;
            }

            Vector3 temp2 = liftBlock.transform.position - extendColl1.transform.position;
            
            if (!isVertical) {
                temp2.y = 0;
            }
            
            if (startAtStation1) {
                liftBlock.transform.position = target1.liftPoint.position;
                target1.OpenDoor();
                currentTarget = target1.liftPoint;

                extendColl1.isTrigger = true;
            } else {
                liftBlock.transform.position = target2.liftPoint.position;
                target2.OpenDoor();
                currentTarget = target2.liftPoint;

                extendColl2.isTrigger = true;
            }
            // Seeding prevPos with the placed position means the first velocity FixedUpdate
            // derives reflects no movement.
            prevPos = liftBlock.transform.position;
        } else {
            // Path parameter 0 is the station 1 end and 1 is the station 2 end, matching the
            // mirroring in UpdateMoveONPath.
            Vector3 newPos = smoothPath.GetPosition(0f);
            Vector3 newDir = smoothPath.GetDirection(0f);
            
            if (!startAtStation1) {
                newPos = smoothPath.GetPosition(1f);
                newDir = smoothPath.GetDirection(1f);
            }

            newDir.y = 0;
            newDir.Normalize();

            var newRot = Quaternion.Euler(90f, -Mathf.Atan2(newDir.z, newDir.x) * Mathf.Rad2Deg, 0f);
            
            myRigidBody.transform.SetPositionAndRotation(newPos, newRot);
            if (startAtStation1) {
                currentTarget = target1.liftPoint;
                target1.OpenDoor();
            } else {
                currentTarget = target2.liftPoint;
                target2.OpenDoor();
            }
            prevPos = newPos;
        }

        if (smoothPath == null) {
            extendColl1.transform.parent = transform;
            extendColl2.transform.parent = transform;
        } else {
            extendColl1.gameObject.SetActive(false);
            extendColl2.gameObject.SetActive(false);
        }


        holderPos = transform.position;

        myState = LiftState.idle;
    }

    public bool IsMoving() {
        return myState == LiftState.move;
    }

    /// <summary>
    /// The start event fires only with the player aboard. The destination flips relative to
    /// currentTarget, so calling this mid-move reverses the lift.
    /// </summary>
    public void GoToOtherTarget() {
        if (movingGround != null) {
            if (movingGround.playerOnMover) {
                UniverseEvent.Trigger(evtStartMoving, this, "[unknown]");
            }
        }
        if (currentTarget == target1.liftPoint) {
            GoToTarget2();
        } else {
            GoToTarget1();
        }
    }

    /// <summary>
    /// Only the one-way orb switch subscription calls this; the lift stays where it is until a GoTo
    /// method runs.
    /// </summary>
    void Pause() {

        myState = LiftState.paused;
        movingGround.velocity = Vector3.zero;
    }


    public void GoToTarget1() {
        // The boost flag is set on every call, but timeBoostFinished is never reset, so the boost
        // applies to the first path move only.
        if (getTimeBoostOnVeryFirstMove) {
            timeBoostActive = true;
            
        }
        easeTimer = 0;
        // From idle the path timer restarts. On a reversal it is mirrored: with pathTime 4 and 1 s
        // travelled toward target 2, the timer becomes 3, so a linear pathCurve gives path
        // position 1 - 0.75 = 0.25, where the lift already is. A call for the same target keeps
        // the timer and continues.
        if (myState == LiftState.idle) {
            pathMoveTimer = 0;
        } else if (currentTarget != target1.liftPoint) {
            pathMoveTimer = Mathf.Max(0f, pathTime - pathMoveTimer);
        }
        currentTarget = target1.liftPoint;
        timer = 0f;
        myState = LiftState.move;
        target2.CloseDoor();
        if (smoothPath == null) {
            extendColl2.isTrigger = false;
        }
        if (startedMoving != null) {
            startedMoving(this);
        }
    }

    public void GoToTarget2() {
        if (getTimeBoostOnVeryFirstMove) {
            timeBoostActive = true;
        }
        easeTimer = 0;
        if (myState == LiftState.idle) {
            pathMoveTimer = 0;
        } else if (currentTarget != target2.liftPoint) {
            pathMoveTimer = Mathf.Max(0f, pathTime - pathMoveTimer);
        }
        currentTarget = target2.liftPoint;
        timer = 0f;
        myState = LiftState.move;
        target1.CloseDoor();
        if (smoothPath == null) {
             extendColl1.isTrigger = false;
        }
        if (startedMoving != null) {
            startedMoving(this);
        }
    }

    void UpdateMoveNotPath() {
        float moveTime = Time.deltaTime;
        if (useEaseInTimer) {
            easeTimer += Time.deltaTime;
            // Ease-in scales speed from easeInStartFrac up to 1 over easeInTime; with both at 0.5,
            // after 0.25 s the lift moves at 0.75 of moveSpeed.
            var moveSpeedFrac = Mathf.Lerp(easeInStartFrac, 1f, Mathf.InverseLerp(0f, easeInTime, easeTimer));
            moveTime *= moveSpeedFrac;
        }

        var targetDiff = liftBlock.transform.position - currentTarget.position;
        // The interactive plate is made usable once the block comes within
        // allowInteractionDistance of its destination, ahead of the arrival check.
        if (pressurePlateInteractive && targetDiff.sqrMagnitude < allowInteractionDistance * allowInteractionDistance && !pressurePlateInteractive.GetAllowInteraction()) {
            pressurePlateInteractive.AllowInteraction();
        }

        // Arrival is declared within 0.1 units (squared 0.01), and the block is then snapped
        // exactly onto the lift point.
        if (targetDiff.sqrMagnitude <= 0.01f) {
            liftBlock.transform.position = currentTarget.position;
            myState = LiftState.idle;
            timer = 0f;

            movingGround.velocity = Vector3.zero;

            if (movingGround.playerOnMover) {
                Globals.player.ForceStopAnim();
                RumbleManager.Rumble(rumbleImpact, gameObject, false);
            }

            if (pressurePlate != null) {
                pressurePlate.Unlock(false);
            }
            if (bulletSwitch != null) {
                bulletSwitch.UnlockSwitch();
            }

            if (pressurePlateInteractive) {
                pressurePlateInteractive.Unlock(false);
            }

            if (currentTarget == target1.liftPoint) {

                if (reachedTarget1 != null) {
                    reachedTarget1();
                }

                target1.OpenDoor();

                extendColl1.isTrigger = true;

            } else {

                if (reachedTarget2 != null) {
                    reachedTarget2();
                }


                target2.OpenDoor();

                extendColl2.isTrigger = true;
            }
            // evtStopMoving fires on every arrival, while evtStartMoving fires only from
            // GoToOtherTarget with the player aboard.
            UniverseEvent.Trigger(evtStopMoving, this, "[unknown]");

        } else {

            Vector3 newPos = Vector3.MoveTowards(liftBlock.transform.position, currentTarget.position, moveTime * moveSpeed);

            // While the player rides this lift, its height follows the straight-line fraction
            // between the station heights plus a curve-shaped offset. easeTimer only advances with
            // useEaseInTimer; otherwise the curve is read at 0.
            if (raiseUpWhenActive) {
                if (Globals.player.GetCurrentMovingGround() == movingGround) {
                    Vector3 t1ToMove = liftBlock.transform.position - target1.liftPoint.position;
                    float distFromT1 = t1ToMove.magnitude;
                    float totalDist = (target1.liftPoint.position - target2.liftPoint.position).magnitude;
                    // With stations at heights 0 and 4 and 10 units apart, a block 5 units from
                    // station 1 gets a base height of 2.
                    float newHeight = Mathf.Lerp(target1.liftPoint.position.y, target2.liftPoint.position.y, Mathf.InverseLerp(0f, totalDist, distFromT1));

                    float frac = Mathf.InverseLerp(0f, raiseUpLerpDist, easeTimer);
                    frac = raiseUpCurve.Evaluate(frac);


                    newPos.y = newHeight + (frac * raiseUpAmount);
                    
                }
            }

            myRigidBody.MovePosition(newPos);

            // In straight-line mode this is the velocity while moving; FixedUpdate replaces it
            // only when a path is used.
            movingGround.velocity = (liftBlock.transform.position - prevPos) / Time.deltaTime;
        }

    }

    void UpdateMoveONPath() {
        var timeBac = 1f;
        if (useEaseInTimer) {
            easeTimer += Time.deltaTime;
            timeBac = Mathf.Lerp(easeInStartFrac, 1f, Mathf.InverseLerp(0f, easeInTime, easeTimer));
        }
        var timeBoost = 1f;
        if (timeBoostActive) {
            if (timeBoostFinished == false) {
                timeBoostTimer += Time.deltaTime;

                // The first boosted move scales progress by a factor falling from 2 at the start
                // to 1 after 1.5 s; at 0.75 s the factor is 1.5.
                var boostFrac = Mathf.InverseLerp(1.5f, 0f, timeBoostTimer);
                timeBoost = 1f + (1f * boostFrac);

                if (boostFrac <= 0f) {
                    timeBoostFinished = true;
                }
            }
        }
        

        pathMoveTimer += Time.deltaTime * timeBac * timeBoost;

        var frac = Mathf.InverseLerp(0f, pathTime, pathMoveTimer);
        frac = pathCurve.Evaluate(frac);

        // Heading to station 1 mirrors the parameter, so frac 0 means the station 2 end and frac 1
        // the station 1 end.
        var checkFrac = frac;
        if (currentTarget == target1.liftPoint) {
            checkFrac = 1f - checkFrac;
        }

        Vector3 pos = smoothPath.GetPosition(checkFrac);
        Vector3 dir = smoothPath.GetDirection(checkFrac);
        dir.y = 0;
        dir.Normalize();
        myRigidBody.MovePosition(pos);
        myRigidBody.MoveRotation(Quaternion.Euler(90f, -Mathf.Atan2(dir.z, dir.x) * Mathf.Rad2Deg, 0f));
        
        if (pressurePlateInteractive) {
            var targetDiff = liftBlock.transform.position - currentTarget.position;
            if (targetDiff.sqrMagnitude < allowInteractionDistance * allowInteractionDistance && !pressurePlateInteractive.GetAllowInteraction()) {
                pressurePlateInteractive.AllowInteraction();
            }
        }

        // The lift only returns to idle when pathCurve evaluates to at least 1 at the end of
        // pathTime.
        if (frac >= 1f) {

            liftBlock.transform.position = currentTarget.position;

            myState = LiftState.idle;
            timer = 0f;

            movingGround.velocity = Vector3.zero;

            if (movingGround.playerOnMover) {
                Globals.player.ForceStopAnim();
                RumbleManager.Rumble(rumbleImpact, gameObject, false);
            }

            if (pressurePlate != null) {
                pressurePlate.Unlock(false);
            }
            if (bulletSwitch != null) {
                bulletSwitch.UnlockSwitch();
            }

            if (pressurePlateInteractive) {
                pressurePlateInteractive.Unlock(false);
            }

            if (currentTarget == target1.liftPoint) {
               
                if (reachedTarget1 != null) {
                    reachedTarget1();
                }

                target1.OpenDoor();

            } else {

                if (reachedTarget2 != null) {
                    reachedTarget2();
                }

                target2.OpenDoor();
            }
            UniverseEvent.Trigger(evtStopMoving, this, "[unknown]");
        }
    }

    void UpdateIdle() {

        movingGround.velocity = Vector3.zero;

        // Without useTimer the timer stays at 0, so the lift waits for a switch. With it, the lift
        // shuttles back and forth, waiting a little over 2 seconds at each station.
        if (useTimer) {
            timer += Time.deltaTime;
        }
        if (timer > 2f) {
            if (currentTarget == target1.liftPoint) {

                GoToTarget2();
            } else {
                GoToTarget1();
            }
        }
    }


    /// <summary>
    /// The state update moves the block first, then the extends follow the on-lift colliders, and
    /// path mode derives its velocity before prevPos is overwritten for the next step.
    /// </summary>
    private void FixedUpdate() {
        My_Update();
        UpdateExtend();
        if (smoothPath) {
            // On a path, velocity comes from this step's displacement and replaces whatever the
            // move or idle update set.
            movingGround.velocity = (myRigidBody.transform.position - prevPos) / Time.deltaTime;
        }
        prevPos = myRigidBody.transform.position;
    }

    void UpdateExtend() {
        if (useExtends == false) {
            return;
        }

        if (smoothPath != null) {
            return;
        }

        var playerPos = Globals.player.transform.position;

        // The distance check covers a 140-unit square around holderPos, not a radius.
        if (Mathf.Abs(playerPos.x  - holderPos.x ) > 70.0f ||
            Mathf.Abs(playerPos.z - holderPos.z) > 70.0f) {
            return;
        }

        // Each extend collider spans the horizontal gap from an on-lift collider to its station,
        // stretched on local y and centred between them; a gap of 3 units along x from a station
        // at 0 gives scale y 3 at x 1.5.
        Vector3 temp = onLiftColl1.transform.position - target1.transform.position;
        temp.y = 0f;
        float dist = temp.magnitude;

        Vector3 scale = extendColl1.transform.localScale;
        scale.y = dist;
        extendColl1.transform.localScale = scale;
        extendColl1.transform.position = (onLiftColl1.transform.position + target1.transform.position) * 0.5f;

        temp = onLiftColl2.transform.position - target2.transform.position;
        temp.y = 0f;
        dist = temp.magnitude;
        scale = extendColl2.transform.localScale;
        scale.y = dist;
        extendColl2.transform.localScale = scale;
        extendColl2.transform.position = (onLiftColl2.transform.position + target2.transform.position) * 0.5f;
    }

    void My_Update() {
        if (myState == LiftState.move) {
   
                if (smoothPath == null) {
                    UpdateMoveNotPath();
                } else {
                    UpdateMoveONPath();
                }
        } else if (myState == LiftState.idle) {
            UpdateIdle();
        }

            // While moving with the player aboard, both on-lift colliders are solid; while moving
            // without the player, both are triggers. When idle or paused, only the collider
            // numbered after currentTarget's station is a trigger.
            if (movingGround.playerOnMover && myState == LiftState.move) {
                onLiftColl1.isTrigger = false;
                if(smoothPath != null) {
                    extendColl1.isTrigger = false;
                }

                onLiftColl2.isTrigger = false;
                if (smoothPath != null) {
                    extendColl2.isTrigger = false;
                }
            } else {
                if (myState == LiftState.move) {
                    onLiftColl1.isTrigger = true;
                    onLiftColl2.isTrigger = true;
                } else {
                    if (currentTarget == target1.liftPoint) {
                        onLiftColl1.isTrigger = true;
                        onLiftColl2.isTrigger = false;
                    } else {
                        onLiftColl1.isTrigger = false;
                        onLiftColl2.isTrigger = true;
                    }
                }
            }


    }
}
