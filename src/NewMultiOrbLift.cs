/*
 * Runs a lift along a smooth path using a state machine in FixedUpdate. When every covered
 * container holds an orb the pressure plate is unsealed; pressing it closes the covers, binds the
 * player to the lift's moving ground and drives the rigidbody along the path on a timed curve. On
 * arrival the covers open and the far station door opens. Entering the move-back trigger with
 * every container empty sends the lift back along the path in reverse, and LoadFinished places the
 * lift at the path end for a loaded game.
 */
using UnityEngine;

// This lift is for having multiple orb switches but not needing to press a button
// Needs: A special orb container for the lift which has an always on lid. The lid should open if an orb is removed from the container

public class NewMultiOrbLift : MonoBehaviour {
    public OrbSwitchForLiftAnimation[]  orbContainersWithCover;
    public PressurePlateInteractive     pressurePlateInteractive;
    public SmoothPath                   smoothPath;
    public AnimationCurve               moveCurve;
    public float                        moveTime = 4f;
    public MovingGround                 movingGround;
    public Collider                     startCollider;
    public Collider                     endCollider;
    public CollisionEvents              moveBackTrigger;
    public Collider                     moveBackColliderDoor;
    public LiftStation                  liftStation1;
    public LiftStation                  liftStation2;

    [Header("Audio")]
    public AudioSourceController audMainSequence;
    public AudioSourceController audEnableButton;
    public AudioSourceController audDisableButton;
    /// <summary>
    /// Set to 0 for the outbound trip and 1 for the return, before the main sequence plays.
    /// </summary>
    AudioParameter paramMoveDirection;

    [Space]
    public RumbleSettings rumbleDepart;
    public RumbleSettings rumbleArrive;

    enum MyState {
        idle,
        allOrbsPlaced,
        moveIsActive,
        finished,
        moveBack,
        moveBackFinished
    }
    Rigidbody myRigidBody;
    MyState myState = MyState.idle;
    float moveTimer;
    /// <summary>
    /// Rigidbody position at the end of the last tick, used to work out the moving ground's
    /// velocity.
    /// </summary>
    Vector3 prevPos;

    /// <summary>
    /// Needs myRigidBody from Start. Leaves the lift in finished with the plate sealed, so only the
    /// move-back trigger can move it.
    /// </summary>
    public void LoadFinished() {
        myState = MyState.finished;
        pressurePlateInteractive.SetIsSealedOff(true);
        liftStation2.OpenDoor();
        endCollider.enabled = false;
        startCollider.enabled = true;
        var t = 1.0f;
        var pos = smoothPath.GetPosition(t);
        var rot = smoothPath.GetRotation(t);
        myRigidBody.MovePosition(pos);
        myRigidBody.MoveRotation(rot);
    }

    void Start() {
        pressurePlateInteractive.plateDown += PressurePlateInteractive_plateDown;
        // The plate stays sealed until every container holds an orb.
        pressurePlateInteractive.SetIsSealedOff(true);

        myRigidBody = GetComponent<Rigidbody>();

        myState = MyState.idle;

        //Make sure the start collider is disabled
        startCollider.enabled = false;

        moveBackTrigger.OnTriggerEnterEvent += MoveBackTrigger_OnTriggerEnterEvent;

        liftStation1.OpenDoor();

        paramMoveDirection = new AudioParameter(audMainSequence, "direction", this);
    }

    void MoveBackTrigger_OnTriggerEnterEvent(Collider coll) {
        // The player is released from this lift's moving ground on any entry, whatever the state.
        if(Globals.player.GetCurrentMovingGround() == movingGround) {
            Globals.player.SetForcedCustomMovingGround(null);
        }
        if(myState == MyState.finished) {
            // The return only starts from finished with every container empty. The door collider
            // is enabled and the far station door is closed for the ride.
            if(NoOrbContainersHaveOrbs()) {
                myState = MyState.moveBack;
                moveTimer = 0;
                moveBackColliderDoor.enabled = true;
                liftStation2.CloseDoor();

                paramMoveDirection.Set(1);
                Audio.Play(audMainSequence, this);
            }
        }
    }

    void PressurePlateInteractive_plateDown() {
        // The plate can only be pressed after allOrbsPlaced has unsealed it.
        myState = MyState.moveIsActive;
        Globals.player.SetForcedCustomMovingGround(movingGround);
        for(int i = 0; i < orbContainersWithCover.Length; i++) {
            orbContainersWithCover[i].Close();
        }
        startCollider.enabled = true;

        paramMoveDirection.Set(0);
        Audio.Play(audMainSequence, this);

        RumbleManager.Rumble(rumbleDepart, gameObject, false);
        liftStation1.CloseDoor();
    }

    /// <summary>
    /// Returns true for an empty array, and stops at the first container whose orb is fully in
    /// place.
    /// </summary>
    bool NoOrbContainersHaveOrbs() {
        bool noOrbs = true;
        for(int i = 0; i < orbContainersWithCover.Length; i++) {
            if(orbContainersWithCover[i].orbContainer.OrbFullyInPlace()) {
                noOrbs = false;
                break;
            }
        }
        return noOrbs;
    }

    /// <summary>
    /// Also true for an empty array, so with no containers the plate unseals on the first tick.
    /// </summary>
    bool DoesAllContainersHaveOrbs() {
        bool alL = true;
        for(int i = 0; i < orbContainersWithCover.Length; i++) {
            if(!orbContainersWithCover[i].orbContainer.OrbFullyInPlace()) {
                alL = false;
                break;
            }
        }
        return alL;
    }

    void FixedUpdate() {
        switch(myState) {
            case MyState.idle: {
                // idle and allOrbsPlaced switch back and forth as orbs come and go. Taking an orb
                // out seals the plate again and plays the disable sound.
                if(DoesAllContainersHaveOrbs()) {
                    myState = MyState.allOrbsPlaced;
                    pressurePlateInteractive.SetIsSealedOff(false);
                    Audio.Play(audEnableButton, this);
                }
            }
            break;

            case MyState.allOrbsPlaced: {
                if(!DoesAllContainersHaveOrbs()) {
                    myState = MyState.idle;
                    pressurePlateInteractive.SetIsSealedOff(true);
                    Audio.Play(audDisableButton, this);
                }
            }
            break;

            case MyState.moveIsActive: {
                moveTimer += Time.deltaTime;
                // Progress is elapsed time over moveTime, clamped, then shaped by moveCurve. With
                // moveTime 4, 2 s in gives 0.5 before the curve. Arrival needs the curve's output
                // to reach 1.
                var t = Mathf.InverseLerp(0, moveTime, moveTimer);
                t = moveCurve.Evaluate(t);
                var pos = smoothPath.GetPosition(t);
                var rot = smoothPath.GetRotation(t);
                myRigidBody.MovePosition(pos);
                myRigidBody.MoveRotation(rot);

                // The moving ground gets this tick's displacement divided by the tick time.
                movingGround.velocity = (myRigidBody.transform.position - prevPos) / Time.deltaTime;

                if(t >= 1) {
                    RumbleManager.Rumble(rumbleArrive, gameObject, false);

                    myState = MyState.finished;
                    for(int i = 0; i < orbContainersWithCover.Length; i++) {
                        orbContainersWithCover[i].Open();
                        orbContainersWithCover[i].autoCloseWhenOrbRemoved = true;
                    }

                    //If we leave the first collider enabled then the player and box can divert moving groud onto the start collider
                    endCollider.enabled = false;

                    liftStation2.OpenDoor();
                }
            }
            break;

            case MyState.finished: {
                // Holds the moving ground still while the lift waits at the far end.
                movingGround.velocity = Vector3.zero;
            }
            break;

            case MyState.moveBack: {
                moveTimer += Time.deltaTime;
                // The return takes 10% longer, so moveTime 4 gives 4.4 s. The path position is
                // mirrored, so curve output 0 is the path end and 1 is its start.
                var t = Mathf.InverseLerp(0, moveTime * 1.1f, moveTimer);
                t = moveCurve.Evaluate(t);
                var pos = smoothPath.GetPosition(1f - t);
                var rot = smoothPath.GetRotation(1f - t);
                myRigidBody.MovePosition(pos);
                myRigidBody.MoveRotation(rot);

                if(t >= 1) {
                    // No case handles moveBackFinished, so the lift stays at the path start and
                    // the state machine does nothing more.
                    myState = MyState.moveBackFinished;
                }
            }
            break;
        }

        // Recorded in every state, so the first outbound tick measures its velocity from the
        // resting position.
        prevPos = myRigidBody.transform.position;
    }
}
