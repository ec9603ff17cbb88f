/*
 * Drives a lift through a state machine: an optional slam down from 50 units above its placed
 * spot, then a wait while orb holders fill and a bullet switch rises, then a ride either by way of
 * a checkpoint or straight to the target, a launched jump of the player at the top, and an
 * optional trip back. Start records the rest positions and subscribes the handlers. The event
 * handlers from the charge device, switches and triggers only change the state and flags. Update
 * animates the bullet switch, the orb holders and a rotater's spin direction. FixedUpdate moves
 * the rigidbody along curve-eased lerps and passes the lift's velocity for each step to
 * movingGround. The player is handled through Globals.player: forced onto the lift as moving
 * ground during the ride, then frozen and given set velocities during the jump, and unfrozen 0.35
 * s after landing.
 */
using Gameplay;
using UnityEngine;

/// <summary>
/// Needs a Rigidbody on the same object; Start fetches it and all lift movement goes through
/// MovePosition.
/// </summary>
public class SunWorldLift : MonoBehaviour
{
    /// <summary>
    /// The normal order is startHighUp, initalSlamDown, idle, moveToCheckPoint (which can fall back
    /// through moveDownFromCheckPoint to idle), moving, finished, allDone, moveBack, finishedBack.
    /// FixedUpdate has no case for startHighUp, idle, allDone or finishedBack, so the lift doesn't
    /// move in those states.
    /// </summary>
    private enum MyState
    {
        startHighUp = 0,
        initalSlamDown = 1,
        idle = 2,
        moveToCheckPoint = 3,
        moveDownFromCheckPoint = 4,
        moving = 5,
        finished = 6,
        moveBack = 7,
        finishedBack = 8,
        allDone = 9
    }

    public Transform target;

    public float moveTime = 4f;

    public float moveBackTime = 15f;

    public float slamDownTime = 1.25f;

    public AnimationCurve moveCurve;

    /// <summary>
    /// Holders that must all hold an orb before the bullet switch rises, and must all be empty
    /// before the trip back; they are closed and lowered for the ride and opened and raised at the
    /// top.
    /// </summary>
    public OrbSwitchForLiftAnimation[] orbContainersWithCover;

    public MovingGround movingGround;

    public Collider doorSouth;

    public Collider doorNorth;

    public Collider world_northDoor;

    public Collider world_southDoor;

    public CollisionEvents moveBackTrigger;

    /// <summary>
    /// When set, Start moves the lift 50 units above its placed position, where it waits for
    /// StartSlamDown.
    /// </summary>
    public bool startHighUp;

    public SunLiftChargeDevice chargeDevice;

    public BulletSwitch slamDown_bulletSwitch;

    public AnimationCurve slamDownCurve;

    public CameraShake.CameraShakeSettingsImpulse slamDownCameraShake;

    public BulletSwitch bulletSwitch;

    public AnimationCurve bulletSwitchCurve;

    public Transform checkpointTarget;

    public float upToCheckPointTime;

    public AnimationCurve upToCheckpointCurve;

    public float downFromCheckPointTime;

    public AnimationCurve downFromCheckpointCurve;

    public BulletSwitch[] checkpointBulletSwitches;

    /// <summary>
    /// Direction multiplier that the rotater eases toward; only the second checkpoint hit of a
    /// visit flips it.
    /// </summary>
    private float bulletRotaterRotTargetSign = 1f;

    /// <summary>
    /// Eased multiplier that Update moves toward the target at 2 per second, so a flip from 1 to -1
    /// takes one second and passes through zero speed.
    /// </summary>
    private float bulletRotaterRotCurrentSign = 1f;

    public CollisionEvents playerNearLiftTrigger;

    public SunLiftOrbCarrier[] sunLiftOrbCarriers;

    public RotateForever bulletRotaterToChangeDirectionOn;

    /// <summary>
    /// With the checkpoint switches only partly on, the number of seconds without a new hit after
    /// which every checkpoint switch is unlocked.
    /// </summary>
    public float checkPointSwitchTimeout = 2f;

    /// <summary>
    /// Extra seconds past upToCheckPointTime that the lift waits at the checkpoint before it goes
    /// back down, provided no switch is on.
    /// </summary>
    public float timeToHitAllCheckpointTargets = 4f;

    /// <summary>
    /// Stays true for good if no playerNearLiftTrigger is assigned.
    /// </summary>
    private bool playerIsNearLift;

    private float bulletRotaterStartSpeed;

    private MyState myState;

    private Vector3 startPos;

    private Rigidbody myRigidBody;

    private Vector3 bulletSwitchStartPos;

    private Vector3 bulletSwitchStartRot;

    private Vector3[] orbContainersWithCover_startPosistions;

    /// <summary>
    /// Counts the hits during one checkpoint visit; set back to 0 when the lift returns to idle.
    /// </summary>
    private int checkPointSwitchesActivataedCounter;

    private float timeSinceCheckPointSwitchhit;

    private float moveTimer;

    private Vector3 prevPos;

    /// <summary>
    /// 0 means the switch is hidden 20 units down and 1 means fully risen; the value is passed
    /// through bulletSwitchCurve.
    /// </summary>
    private float bulletSwitchUpFrac;

    /// <summary>
    /// This flag and moveOrbSwitchesBackUp share moveOrbSwitchesTimer: lowering moves the holders
    /// 1.1 units down over 1 s, raising brings them back over 0.75 s.
    /// </summary>
    private bool moveOrbSwitchesDown;

    private float moveOrbSwitchesTimer;

    private bool moveOrbSwitchesBackUp;

    private Vector3 moveStartPos;

    /// <summary>
    /// Half of the lift's last measured velocity at the top, used to launch the player.
    /// </summary>
    private Vector3 jumpVelocity;

    private Vector3 playerVelocityWhenJumpStart;

    /// <summary>
    /// Counts seconds after landing; input is unfrozen once the count passes 0.35.
    /// </summary>
    private float unFreezeInputTimer;

    private bool unfreezeInputTimerActive;

    private float finishedTimer;

    private bool playerLanded;

    private void Start()
    {
        this.myState = MyState.idle;
        this.doorSouth.enabled = false;
        if (this.bulletRotaterToChangeDirectionOn != null)
        {
            this.bulletRotaterStartSpeed = this.bulletRotaterToChangeDirectionOn.rotationSpeed;
        }
        if ((bool)this.world_northDoor)
        {
            this.world_northDoor.enabled = false;
        }
        if ((bool)this.world_southDoor)
        {
            this.world_southDoor.enabled = false;
        }
        this.myRigidBody = GetComponent<Rigidbody>();
        // startPos is the rest spot that the slam, checkpoint and return lerps all lead back to,
        // so it has to be read before the high-up offset is applied.
        this.startPos = base.transform.position;
        if (this.startHighUp)
        {
            base.transform.position = this.startPos + Vector3.up * 50f;
            this.myState = MyState.startHighUp;
            if ((bool)this.world_southDoor)
            {
                this.world_southDoor.enabled = true;
            }
        }
        if ((bool)this.chargeDevice)
        {
            this.chargeDevice.activated += StartSlamDown;
        }
        if ((bool)this.slamDown_bulletSwitch)
        {
            this.slamDown_bulletSwitch.switchActivated += StartSlamDown;
        }
        if ((bool)this.bulletSwitch)
        {
            this.bulletSwitchStartPos = this.bulletSwitch.transform.position;
            this.bulletSwitchStartRot = this.bulletSwitch.transform.localRotation.eulerAngles;
            // Hides the switch 20 units below where it was placed; Update raises it while the lift
            // is idle.
            this.bulletSwitch.transform.position = this.bulletSwitchStartPos + Vector3.down * 20f;
            this.bulletSwitch.switchActivated += BulletSwitch_switchActivated;
        }
        for (int i = 0; i < this.checkpointBulletSwitches.Length; i++)
        {
            this.checkpointBulletSwitches[i].switchActivated += CheckpointSwitchActivated;
        }
        if ((bool)this.moveBackTrigger)
        {
            this.moveBackTrigger.OnTriggerEnterEvent += MoveBackTrigger_OnTriggerEnterEvent;
        }
        // These local positions are the raised rest spots that the holder animations offset
        // downward from.
        this.orbContainersWithCover_startPosistions = new Vector3[this.orbContainersWithCover.Length];
        for (int j = 0; j < this.orbContainersWithCover.Length; j++)
        {
            this.orbContainersWithCover_startPosistions[j] = this.orbContainersWithCover[j].transform.localPosition;
        }
        // Without a proximity trigger the player always counts as near, and the early return skips
        // the trigger subscriptions.
        if (this.playerNearLiftTrigger == null)
        {
            this.playerIsNearLift = true;
            return;
        }
        this.playerNearLiftTrigger.OnTriggerEnterEvent += PlayerNearLiftTrigger_OnTriggerEnterEvent;
        this.playerNearLiftTrigger.OnTriggerExitEvent += PlayerNearLiftTrigger_OnTriggerExitEvent;
    }

    private void OnDestroy()
    {
        if ((bool)this.chargeDevice)
        {
            this.chargeDevice.activated -= StartSlamDown;
        }
    }

    /// <summary>
    /// Puts the lift at its rest position and enables the world north door without changing
    /// myState; there is no null check on world_northDoor here, so it has to be assigned.
    /// </summary>
    public void SetLoad_Finished()
    {
        base.transform.position = this.startPos;
        this.world_northDoor.enabled = true;
    }

    private void PlayerNearLiftTrigger_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            this.playerIsNearLift = true;
        }
    }

    private void PlayerNearLiftTrigger_OnTriggerExitEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            this.playerIsNearLift = false;
        }
    }

    /// <summary>
    /// Each hit restarts the partial-hit timeout. Only the hit that brings the count to exactly 2
    /// flips the rotater's target direction, and ending the visit doesn't undo the flip.
    /// </summary>
    private void CheckpointSwitchActivated()
    {
        this.checkPointSwitchesActivataedCounter++;
        this.timeSinceCheckPointSwitchhit = 0f;
        if (this.checkPointSwitchesActivataedCounter == 2 && this.bulletRotaterToChangeDirectionOn != null)
        {
            if (this.bulletRotaterRotTargetSign > 0f)
            {
                this.bulletRotaterRotTargetSign = -1f;
            }
            else
            {
                this.bulletRotaterRotTargetSign = 1f;
            }
        }
    }

    /// <summary>
    /// Starts the ride. The player is only attached to the lift as moving ground if they are near
    /// it. moveTimer is not reset here, and every path into idle leaves it at 0. The holders close
    /// and start lowering only if moveOrbSwitchesDown is not already set; the flag stays set until
    /// the lift reaches its target.
    /// </summary>
    private void BulletSwitch_switchActivated()
    {
        if (this.playerIsNearLift)
        {
            Globals.player.SetForcedCustomMovingGround(this.movingGround);
        }
        if ((bool)this.checkpointTarget)
        {
            this.myState = MyState.moveToCheckPoint;
        }
        else
        {
            this.myState = MyState.moving;
            this.moveStartPos = base.transform.position;
        }
        this.doorSouth.enabled = true;
        if ((bool)this.world_southDoor)
        {
            this.world_southDoor.enabled = true;
        }
        if (!this.moveOrbSwitchesDown)
        {
            this.moveOrbSwitchesDown = true;
            for (int i = 0; i < this.orbContainersWithCover.Length; i++)
            {
                this.orbContainersWithCover[i].Close();
            }
        }
    }

    /// <summary>
    /// Restarts the 50-unit drop from the top whatever the current state is.
    /// </summary>
    private void StartSlamDown()
    {
        this.myState = MyState.initalSlamDown;
        this.moveTimer = 0f;
    }

    /// <summary>
    /// Acts only once the player has landed at the top (allDone). An empty holder array counts as
    /// all empty, and any holder with an orb fully in place blocks the trip back.
    /// </summary>
    private void MoveBackTrigger_OnTriggerEnterEvent(Collider coll)
    {
        if (this.myState != MyState.allDone)
        {
            return;
        }
        bool allHoldersEmpty = true;
        for (int i = 0; i < this.orbContainersWithCover.Length; i++)
        {
            if (this.orbContainersWithCover[i].orbContainer.OrbFullyInPlace())
            {
                allHoldersEmpty = false;
                break;
            }
        }
        if (coll == Globals.player.collider && allHoldersEmpty)
        {
            this.myState = MyState.moveBack;
            this.moveTimer = 0f;
            this.world_northDoor.enabled = true;
        }
    }

    private void Update()
    {
        if (this.bulletRotaterToChangeDirectionOn != null)
        {
            this.bulletRotaterRotCurrentSign = Mathf.MoveTowards(this.bulletRotaterRotCurrentSign, this.bulletRotaterRotTargetSign, Time.deltaTime * 2f);
            this.bulletRotaterToChangeDirectionOn.rotationSpeed = this.bulletRotaterStartSpeed * this.bulletRotaterRotCurrentSign;
        }
        // The switch only animates while the lift is idle, so it stays where it was once the lift
        // leaves idle. It rises at 0.65 per second, about 1.54 s from hidden to risen, and sinks
        // at the same rate if an orb is removed; an empty holder array counts as all filled.
        if ((bool)this.bulletSwitch && this.myState == MyState.idle)
        {
            bool allHoldersFilled = true;
            for (int i = 0; i < this.orbContainersWithCover.Length; i++)
            {
                if (!this.orbContainersWithCover[i].orbContainer.OrbFullyInPlace())
                {
                    allHoldersFilled = false;
                    break;
                }
            }
            if (allHoldersFilled)
            {
                this.bulletSwitchUpFrac = Mathf.MoveTowards(this.bulletSwitchUpFrac, 1f, Time.deltaTime * 0.65f);
            }
            else
            {
                this.bulletSwitchUpFrac = Mathf.MoveTowards(this.bulletSwitchUpFrac, 0f, Time.deltaTime * 0.65f);
            }
            // Example: a curve value of 0.5 puts the switch 10 units below its start and turns it
            // 180° about its local y axis.
            this.bulletSwitch.transform.position = this.bulletSwitchStartPos + Vector3.down * 20f * (1f - this.bulletSwitchCurve.Evaluate(this.bulletSwitchUpFrac));
            this.bulletSwitch.transform.localRotation = Quaternion.Euler(this.bulletSwitchStartRot.x, this.bulletSwitchStartRot.y + 360f * this.bulletSwitchCurve.Evaluate(this.bulletSwitchUpFrac), this.bulletSwitchStartRot.z);
        }
        if (this.moveOrbSwitchesBackUp)
        {
            this.moveOrbSwitchesTimer += Time.deltaTime;
            // InverseLerp clamps its result, so after 0.75 s the holders stay at their start
            // positions.
            float t = Mathf.InverseLerp(0f, 0.75f, this.moveOrbSwitchesTimer);
            for (int j = 0; j < this.orbContainersWithCover.Length; j++)
            {
                this.orbContainersWithCover[j].transform.localPosition = this.orbContainersWithCover_startPosistions[j] + Vector3.down * 1.1f * (1f - t);
            }
        }
        if (this.moveOrbSwitchesDown)
        {
            this.moveOrbSwitchesTimer += Time.deltaTime;
            // Clamped at 1 after one second, which leaves the holders 1.1 units down until they
            // are raised again.
            float t = Mathf.InverseLerp(0f, 1f, this.moveOrbSwitchesTimer);
            for (int k = 0; k < this.orbContainersWithCover.Length; k++)
            {
                this.orbContainersWithCover[k].transform.localPosition = this.orbContainersWithCover_startPosistions[k] + Vector3.down * 1.1f * t;
            }
        }
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate Time.deltaTime returns the fixed step; this counts the 0.35 s after
        // landing before input comes back.
        if (this.unfreezeInputTimerActive)
        {
            this.unFreezeInputTimer += Time.deltaTime;
            if (this.unFreezeInputTimer > 0.35f)
            {
                this.unfreezeInputTimerActive = false;
                Globals.player.UnFreeze();
            }
        }
        switch (this.myState)
        {
            case MyState.initalSlamDown:
                {
                    this.moveTimer += Time.deltaTime;
                    float t = Mathf.InverseLerp(0f, this.slamDownTime, this.moveTimer);
                    t = this.slamDownCurve.Evaluate(t);
                    Vector3 liftPos = this.startPos + Vector3.up * (1f - t) * 50f;
                    this.myRigidBody.MovePosition(liftPos);
                    // Completion tests the curve output rather than the timer, so slamDownCurve
                    // has to reach 1 for the lift to leave this state.
                    if (t >= 1f)
                    {
                        this.moveTimer = 0f;
                        this.myState = MyState.idle;
                        CameraShake.CameraShakeManager.Shake(this.slamDownCameraShake);
                        if ((bool)this.world_southDoor)
                        {
                            this.world_southDoor.enabled = false;
                        }
                    }
                    break;
                }
            case MyState.moveToCheckPoint:
                {
                    this.moveTimer += Time.deltaTime;
                    float t = Mathf.InverseLerp(0f, this.upToCheckPointTime, this.moveTimer);
                    t = this.upToCheckpointCurve.Evaluate(t);
                    Vector3 liftPos = Vector3.Lerp(this.startPos, this.checkpointTarget.position, t);
                    this.myRigidBody.MovePosition(liftPos);
                    // The velocity is this step's displacement divided by the step time, and
                    // movingGround passes it on so a rider moves with the lift.
                    this.movingGround.velocity = (this.myRigidBody.transform.position - this.prevPos) / Time.deltaTime;
                    bool allSwitchesOn = true;
                    bool anySwitchOn = false;
                    for (int l = 0; l < this.checkpointBulletSwitches.Length; l++)
                    {
                        if (!this.checkpointBulletSwitches[l].IsSwitchOn())
                        {
                            allSwitchesOn = false;
                        }
                        else
                        {
                            anySwitchOn = true;
                        }
                    }
                    // Example with upToCheckPointTime 3 and the default 4 s: if no switch is on at
                    // 7 s, the lift goes back down. Returning here skips the prevPos assignment at
                    // the end of the method.
                    if (this.moveTimer >= this.upToCheckPointTime + this.timeToHitAllCheckpointTargets && !anySwitchOn)
                    {
                        this.moveTimer = 0f;
                        this.myState = MyState.moveDownFromCheckPoint;
                        return;
                    }
                    else
                    {
                        // This timer is not reset when the state begins, only by a checkpoint hit.
                        this.timeSinceCheckPointSwitchhit += Time.deltaTime;
                        // allSwitchesOn stays true with no checkpoint switches at all, so an empty array
                        // moves straight on to the final leg.
                        if (allSwitchesOn)
                        {
                            this.myState = MyState.moving;
                            this.moveTimer = 0f;
                            this.moveStartPos = base.transform.position;
                        }
                        else if (this.timeSinceCheckPointSwitchhit > this.checkPointSwitchTimeout)
                        {
                            // The switches are partly on and no hit has come for
                            // checkPointSwitchTimeout (2 s by default), so UnlockSwitch is called
                            // on every checkpoint switch each fixed step until a new hit resets
                            // the timer.
                            for (int m = 0; m < this.checkpointBulletSwitches.Length; m++)
                            {
                                this.checkpointBulletSwitches[m].UnlockSwitch();
                            }
                        }
                    }
                    break;
                }
            case MyState.moveDownFromCheckPoint:
                {
                    this.moveTimer += Time.deltaTime;
                    float t = Mathf.InverseLerp(0f, this.downFromCheckPointTime, this.moveTimer);
                    t = this.downFromCheckpointCurve.Evaluate(t);
                    // Lerps with 1 - t so the curve runs from the checkpoint back to startPos;
                    // the same endpoints as the way up keep the path identical.
                    Vector3 liftPos = Vector3.Lerp(this.startPos, this.checkpointTarget.position, 1f - t);
                    this.myRigidBody.MovePosition(liftPos);
                    this.movingGround.velocity = (this.myRigidBody.transform.position - this.prevPos) / Time.deltaTime;
                    // Unlike the way up, the end is tested on the timer, so the curve's final
                    // value decides where the lift stops.
                    if (this.moveTimer >= this.downFromCheckPointTime)
                    {
                        // Resetting the counter lets the second hit of the next visit flip the
                        // rotater again; the rotater keeps its current direction.
                        this.checkPointSwitchesActivataedCounter = 0;
                        this.moveTimer = 0f;
                        this.myState = MyState.idle;
                        CameraShake.CameraShakeManager.Shake(this.slamDownCameraShake);
                        this.doorSouth.enabled = false;
                        if ((bool)this.world_southDoor)
                        {
                            this.world_southDoor.enabled = false;
                        }
                        Globals.player.SetForcedCustomMovingGround(null);
                        for (int k = 0; k < this.checkpointBulletSwitches.Length; k++)
                        {
                            this.checkpointBulletSwitches[k].UnlockSwitch();
                        }
                    }
                    break;
                }
            case MyState.moving:
                {
                    this.moveTimer += Time.deltaTime;
                    float t = Mathf.InverseLerp(0f, this.moveTime, this.moveTimer);
                    t = this.moveCurve.Evaluate(t);
                    Vector3 liftPos = Vector3.Lerp(this.moveStartPos, this.target.position, t);
                    this.myRigidBody.MovePosition(liftPos);
                    this.movingGround.velocity = (this.myRigidBody.transform.position - this.prevPos) / Time.deltaTime;
                    // As with the slam, finishing depends on moveCurve reaching 1.
                    if (t >= 1f)
                    {
                        this.myState = MyState.finished;
                        Globals.player.SetForcedCustomMovingGround(null);
                        this.doorNorth.enabled = false;
                        int i;
                        for (i = 0; i < this.orbContainersWithCover.Length; i++)
                        {
                            this.orbContainersWithCover[i].Open();
                        }
                        this.moveOrbSwitchesTimer = 0f;
                        this.moveOrbSwitchesBackUp = true;
                        this.moveOrbSwitchesDown = false;
                        Globals.player.playerAnimation.PlayLiftJump(false);
                        // The player's velocity is captured before Freeze, so the finished state
                        // can carry a tenth of any strong horizontal motion into the jump.
                        this.playerVelocityWhenJumpStart = Globals.player.GetVelocity();
                        Globals.player.SetPlayerIsJumping(true);
                        // movingGround.velocity still holds the last step of the ride, so the
                        // launch is half the lift's final speed; for example, 20 units/s upward
                        // gives 10.
                        this.jumpVelocity = this.movingGround.velocity * 0.5f;
                        Globals.player.Freeze();
                        for (i = 0; i < this.sunLiftOrbCarriers.Length; i++)
                        {
                            this.sunLiftOrbCarriers[i].DisconnectFromLift();
                        }
                    }
                    break;
                }
            case MyState.moveBack:
                {
                    this.moveTimer += Time.deltaTime;
                    float t = Mathf.InverseLerp(0f, this.moveBackTime, this.moveTimer);
                    t = this.moveCurve.Evaluate(t);
                    // Runs the ride in reverse, from the target back to startPos over
                    // moveBackTime, with moveCurve reused; finishedBack has no case, so the lift
                    // stays there.
                    Vector3 liftPos = Vector3.Lerp(this.target.position, this.startPos, t);
                    this.myRigidBody.MovePosition(liftPos);
                    this.movingGround.velocity = (this.myRigidBody.transform.position - this.prevPos) / Time.deltaTime;
                    if (t >= 1f)
                    {
                        this.myState = MyState.finishedBack;
                    }
                    break;
                }
            case MyState.finished:
                {
                    this.finishedTimer += Time.deltaTime;
                    if (this.playerLanded)
                    {
                        return;
                    }
                    // After 0.15 s the lift's ground velocity is cleared and the player's velocity
                    // is no longer overridden.
                    if (this.finishedTimer > 0.15f)
                    {
                        this.movingGround.velocity = Vector3.zero;
                    }
                    else
                    {
                        Vector3 playerVelocity = Globals.player.GetVelocity();
                        // Only the first 0.05 s push the launch speed upward; later steps keep the
                        // player's own vertical velocity.
                        if (this.finishedTimer < 0.05f)
                        {
                            playerVelocity.y = this.jumpVelocity.y;
                        }
                        // Example: starting the jump at x = 6 gives x = 0.6; without strong
                        // horizontal motion, a jumpVelocity.y of 10 gives a forward z of 0.5.
                        if (Mathf.Abs(this.playerVelocityWhenJumpStart.x) > 2f || Mathf.Abs(this.playerVelocityWhenJumpStart.z) > 2f)
                        {
                            playerVelocity.x = this.playerVelocityWhenJumpStart.x / 10f;
                            playerVelocity.z = this.playerVelocityWhenJumpStart.z / 10f;
                        }
                        else
                        {
                            playerVelocity.z = 1.25f * (this.jumpVelocity.y / 25f);
                        }
                        Globals.player.GetComponentNoAlloc<Rigidbody>().velocity = playerVelocity;
                    }
                    // Landing is checked only after 0.05 s, once the upward push has ended, and
                    // needs the player to report a ground collider.
                    if (!(this.finishedTimer > 0.05f) || !(Globals.player.GetCurrentGroundCollider() != null))
                    {
                        break;
                    }
                    Globals.player.playerAnimation.PlayLiftJumpLand(false);
                    this.playerLanded = true;
                    // Starts the 0.35 s countdown at the top of FixedUpdate, which then unfreezes
                    // the player.
                    this.unfreezeInputTimerActive = true;
                    Globals.player.SetPlayerIsJumping(false);
                    this.myState = MyState.allDone;
                    break;
                }
        }
        // Stored after every step that doesn't return early, so the next velocity is a one-step
        // difference; for example, 0.1 units in a 0.02 s step gives 5 units/s.
        this.prevPos = this.myRigidBody.transform.position;
    }
}
