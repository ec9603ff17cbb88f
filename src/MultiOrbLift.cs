/*
 * Moves a lift block toward a target once every listed orb switch has an orb attached, counting
 * attach and detach events from the switches. Each physics tick it carries the two riding
 * colliders and an interpolated graphics body with the block, advances the move, and sets a
 * velocity on the MovingGround base. Removing an orb pauses the lift in place until the count is
 * full again.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiOrbLift : MovingGround {
    public delegate void LiftEvent();
    public event LiftEvent startedMoving;
    public event LiftEvent reachedTarget;

    private enum LiftState {
        idle,
        move,
        paused
    }

    public Transform target;
    public List<OrbSwitch> orbSwitches;
    public Transform liftBlock;
    public float moveSpeed = 5f;
    public Collider onLiftColl1;
    public Collider onLiftColl2;
    public bool startAtStation1 = true;
    public Rigidbody gfxToInterpolate; 

    private LiftState myState;
    private Vector3 onLiftColl1_locPos;
    private Vector3 onLiftColl2_locPos;
    private Vector3 extend1StartPos;
    private Vector3 extend2StartPos;
    private Vector3 extend1TargetPos;
    private Vector3 extend2TargetPos;

    /// <summary>
    /// Number of orbs currently attached, changed only by the switch events. GoToTarget1 fires when
    /// it equals the number of switches.
    /// </summary>
    private int orbCounter;

    private Transform currentTarget;

    private Vector3 prevPos;

    void Awake() {
    }

    void OrbOnContainer() {
        orbCounter++;
        if(orbCounter == orbSwitches.Count) {
            GoToTarget1();
        }
    }

    void OrbRemoved() {
        // Any removal pauses the lift, even mid-move. Only a later attach that brings the count
        // back to full starts it again.
        orbCounter--;
        Pause();
    }

    void Start() {
        myState = LiftState.idle;

        // These offsets are read before the colliders are reparented, and FixedUpdate later
        // applies them through liftBlock.TransformPoint.
        onLiftColl1_locPos = onLiftColl1.transform.localPosition;
        onLiftColl2_locPos = onLiftColl2.transform.localPosition;

        prevPos = liftBlock.transform.position;

        onLiftColl1.transform.parent = transform;
        onLiftColl2.transform.parent = transform;

        //Register listeners for switch
        for(int i = 0; i < orbSwitches.Count; i++) {
            orbSwitches[i].orbAttached += OrbOnContainer;
            orbSwitches[i].orbDetached += OrbRemoved;
        }

        gfxToInterpolate.transform.parent = transform;
    }

    public bool IsMoving() {
        return myState == LiftState.move;
    }

    void Pause() {
        myState = LiftState.paused;
        velocity = Vector3.zero;
    }

    public void GoToTarget1() {
        currentTarget = target;
        myState = LiftState.move;
        onLiftColl1.isTrigger = false;

        if(startedMoving != null) {
            startedMoving();
        }
    }

    void UpdateMove() {
        // Snaps to the target once within 0.1 units, which is a squared distance of 0.01. It then
        // zeroes velocity and raises reachedTarget.
        if((liftBlock.transform.position - currentTarget.position).sqrMagnitude <= 0.01f) {
            liftBlock.transform.position = currentTarget.position;
            myState = LiftState.idle;
            velocity = Vector3.zero;

            if(playerOnMover) {
                Globals.player.ForceStopAnim();
            }

            if(reachedTarget != null) {
                reachedTarget();
            }

            onLiftColl2.isTrigger = true;
        } else {
            liftBlock.transform.position = Vector3.MoveTowards(liftBlock.transform.position, currentTarget.position, Time.deltaTime * moveSpeed); 
            // Velocity is the displacement since the last tick divided by the tick time. For
            // example, 0.1 units in a 0.02 s tick gives 5 units per second.
            velocity = (liftBlock.transform.position - prevPos) / Time.deltaTime;
        }

        prevPos = liftBlock.transform.position; 
    }

    void UpdateIdle() {
        velocity = Vector3.zero;
    }

    void FixedUpdate() {
        //Move the colliders
        if(onLiftColl1) {
            // The colliders are placed from the block's position before My_Update moves the block
            // this tick.
            onLiftColl1.GetComponent<Rigidbody>().MovePosition(liftBlock.transform.TransformPoint(onLiftColl1_locPos));
        }
        if(onLiftColl2) {
            onLiftColl2.GetComponent<Rigidbody>().MovePosition(liftBlock.transform.TransformPoint(onLiftColl2_locPos));
        }

        My_Update();

        gfxToInterpolate.MovePosition(liftBlock.transform.position);
    }

    void My_Update() {
        if(myState == LiftState.move) {
            UpdateMove();
        } else if(myState == LiftState.idle) {
            UpdateIdle();
        }

        if(playerOnMover && myState == LiftState.move) {
            onLiftColl1.isTrigger = false;
            onLiftColl2.isTrigger = false;
        }

        // Cleared every tick, so the player counts as on the lift only if it is marked again
        // before the next tick.
        playerOnMover = false;
    }

    void Update() {
        
    }
}
