/*
 * Raises a cylinder carrying the player once an orb is fully placed in its covered switch, then
 * returns control and enables a second shifter route. FixedUpdate runs the states: inactive polls
 * the orb container, and movingUp moves the rigidbody from down to up while feeding its velocity
 * to the player's forced moving ground. LateUpdate keeps the shifter on the second route's first
 * target during the ride. LoadComplete skips the ride and sets the finished configuration
 * directly.
 */
using UnityEngine;

public class Bullet_RotatingCloakCylinder : MonoBehaviour
{
    public Transform down;
    public Transform up;

    public OrbSwitchForLiftAnimation orbSwitchWithCover;
    public Transform shifter;

    [Space]
    public MovingGround movingGround;
    public AnimationCurve moveCurve;
    public CloakShiftPosition shifterLogic;
    public GameObject shifterCollider;
    
    [Space]
    public AudioSourceController audRisingTowerStart;
    public AudioSourceController audRisingTowerBrake;
    public AudioSourceController audRisingTowerEnd;

    [Space]
    public RumbleSettings rumbleMoving;
    public RumbleSettings rumbleImpact;

    Rigidbody myRigidBody;
    Vector3 prevPos;
    float moveTimer;
    bool orbCoverOpenedUp;
    bool audioBrakePlaying;

    MyState myState;
    enum MyState {  inactive, movingUp, finished }
    public UniverseEvent evtRisingTowerStart;
    void Start()
    {
        myRigidBody = base.gameObject.GetComponentNoAlloc<Rigidbody>();
        movingGround.SetRigidBody(myRigidBody);
        SetInactiveState();
    }

    public void LoadComplete()
    {
        myRigidBody.transform.position = up.position;
        // A yaw of 225 matches where the ride ends, since MovingUpState reaches -25 + 1 × 250.
        myRigidBody.transform.rotation = Quaternion.Euler(0, 225f, 0);
        orbSwitchWithCover.Close();
        shifterLogic.LoadIntoPosition(true, 3);
        myState = MyState.finished;
    }

    void SetInactiveState()
    {
        myState = MyState.inactive;
    }

    void InactiveState()
    {
        if (orbSwitchWithCover.orbContainer.OrbFullyInPlace())
        {
            SetMovingUpState();
        }
    }

    void SetMovingUpState()
    {
        Audio.Play(audRisingTowerStart, this);
        UniverseEvent.Trigger(evtRisingTowerStart, this, nameof(evtRisingTowerStart));
        orbSwitchWithCover.Close();
        Globals.player.SetForcedCustomMovingGround(movingGround);
        prevPos = myRigidBody.transform.position;
        // Starting at -1 holds the cylinder at down for the first second, because InverseLerp
        // clamps negative time to 0.
        moveTimer = -1f;
        audioBrakePlaying = false;
        shifterCollider.SetActive(false);
        myState = MyState.movingUp;
    }

    void MovingUpState()
    {
        float timerPrev = moveTimer;
        moveTimer += Time.deltaTime;

        // Comparing against the previous timer value fires each rumble exactly once, as the timer
        // crosses its threshold.
        if (moveTimer >= 0.2f && timerPrev < 0.2f)
        {
            RumbleManager.Rumble(rumbleMoving, base.gameObject);
        }
        else if (moveTimer >= 7.3f && timerPrev < 7.3f)
        {
            RumbleManager.Rumble(rumbleImpact, base.gameObject);
            RumbleManager.StopRumble(rumbleMoving, base.gameObject);
        }

        // The climb takes 7.5 s of timer. For example, moveTimer 3.75 gives 0.5 before moveCurve,
        // and the yaw sweeps 250 degrees in total.
        float frac = Mathf.InverseLerp(0, 7.5f, moveTimer);

        frac = moveCurve.Evaluate(frac);
        myRigidBody.MovePosition(Vector3.Lerp(down.position, up.position, frac));
        myRigidBody.MoveRotation(Quaternion.Euler(0, -25f+frac* 250f, 0));

        if (!audioBrakePlaying && moveTimer > 7)
        {
            Audio.Play(audRisingTowerBrake, this);
            audioBrakePlaying = true;
        }

        if (frac >= 1 && orbCoverOpenedUp == false)
        {
            Audio.Play(audRisingTowerEnd, this);
            orbSwitchWithCover.Open();
            orbCoverOpenedUp = true;
        }

        Vector3 newPos = myRigidBody.transform.position;
        // Inside FixedUpdate, Time.deltaTime is the fixed step, so this turns each step's
        // displacement into units per second for the player's moving ground.
        movingGround.velocity = (newPos - prevPos) / Time.deltaTime;
        prevPos = newPos;

        if (frac >= 1)
        {
            // The ride finishes only when the player moves faster than 1 unit per second (squared
            // magnitude above 1), so the forced moving ground stays active until then.
            if (Globals.player.GetVelocity().sqrMagnitude > 1f)
            {
                SetFinishedState();
            }
        }
    }

    void SetFinishedState()
    {
        // enable player shifting
        shifterCollider.SetActive(true);
        shifterLogic.EnableSecondRoute();


        // stop moving ground
        Globals.player.SetForcedCustomMovingGround(null);
        Globals.player.ForceStopAnim();

        // make sure shifter is at right position

        shifter.transform.position = shifterLogic.secoundRoute_targets[0].position;
        shifter.transform.rotation = shifterLogic.secoundRoute_targets[0].rotation;


        myState = MyState.finished;
    }
    void FixedUpdate()
    {
        if (myState == MyState.inactive)
        {
            InactiveState();
        }

        // This is not an else, so the step that detects the orb also runs the first movingUp
        // update.
        if (myState == MyState.movingUp)
        {
            MovingUpState();
        }
    }

    void LateUpdate()
    {
        if (myState == MyState.movingUp)
        {
            shifter.transform.position = shifterLogic.secoundRoute_targets[0].position;
            shifter.transform.rotation = shifterLogic.secoundRoute_targets[0].rotation;
        }
    }
}
