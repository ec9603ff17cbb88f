/*
 * Moves a rigidbody lift between where it starts and targetTransform, triggered by a pressure
 * plate, a bullet switch or an orb switch. MoveToTarget and MoveBackToStart only set the
 * direction, enable every wall and start the loop audio and rumble. FixedUpdate then advances
 * posFrac, maps it through moveCurve, moves the rigidbody, and passes the step's displacement to
 * movingGround as a velocity. On arrival at either end it disables the moving walls and enables
 * that end's walls. At the target it also either reseals or unlocks the plate and starts the
 * return timer; at the start it unlocks the plate.
 */
using UnityEngine;

public class VerticalOneWayLift : MonoBehaviour
{
    public PressurePlateInteractive pressurePlateInteractive;
    public Gameplay.BulletSwitch bulletSwitch;
    public OrbSwitch orbSwitch;
    public OrbSwitchForLiftAnimation orbSwitchForLift_toControlPressurePlate;
    public MovingGround movingGround;
    public Transform targetTransform;
    public CollisionEvents exitTrigger;
    public AnimationCurve moveCurve;
    public Collider[] allWalls;
    public Collider[] wallsWhenAtStart;
    public Collider[] wallsWhenAtTarget;
    public Collider extraFloorWhenNotMoving;

    /// <summary>
    /// When true, arriving at the target seals the pressure plate instead of unlocking it.
    /// </summary>
    public bool stayLockedWhenActivated = false;

    private Rigidbody myRigidBody;
    private Vector3 startPos;

    private bool moveToTarget;
    /// <summary>
    /// Linear progress: 0 at startPos and 1 at targetTransform, before moveCurve is applied.
    /// </summary>
    private float posFrac;

    private bool moving;
    /// <summary>
    /// Last curved value applied; the rigidbody is moved only when this changes.
    /// </summary>
    private float prevPosFracCurved;
    private Vector3 prevPos;
    /// <summary>
    /// Set by SetLoad_SetToTargetPos so that the jump to the target reports zero velocity to
    /// movingGround; it is cleared at the end of every FixedUpdate.
    /// </summary>
    private bool loadSnapPending;

    /// <summary>
    /// Set on arrival at the target; while set, the exit trigger or the timeout can send the lift
    /// back.
    /// </summary>
    private bool moveBackTimerActive;
    private float moveBackTimer;


    /// <summary>
    /// Set when MoveBackToStart reverses a lift that is still moving; FixedUpdate then scales the
    /// step by easeInTimer over the first 0.5 s.
    /// </summary>
    private bool useEaseinTimer;
    private float easeInTimer;

    [Space(5)]
    public AudioSourceController activateAud;
    [Space]
    [Range(0.5f, 1.0f)]
    public float audCompleteThreshold;

    public AudioSourceController completeDownAud, completeUpAud;
    private bool completeAudPlayed;
    /// <summary>
    /// Progress measured at forward speed in either direction; the completion sound plays once when
    /// this passes audCompleteThreshold, and it resets on arrival.
    /// </summary>
    private float audCompleteFrac;

    [Header("Dynamic length lift audio")]
    public AudioSourceController audDynLift;
    public AudioSourceController audDynBase;
    public AudioSourceController audDynStop;
    [Space]
    public bool usingDynamicLengthAudio;

    [Space]
    public GameObject rumbleTarget;
    public RumbleSettings rumbleMove;
    public RumbleSettings rumbleStop;

    private void Start()
    {
        myRigidBody = GetComponent<Rigidbody>();
        if (!rumbleTarget)
            rumbleTarget = gameObject;


        if (pressurePlateInteractive)
            pressurePlateInteractive.plateDown += OnPressurePlateDown;

        if (bulletSwitch)
            bulletSwitch.switchActivated += OnPressurePlateDown;

        if (exitTrigger)
            exitTrigger.OnTriggerExitEvent += ExitTrigger_OnTriggerExitEvent;

        if (orbSwitch)
        {
            orbSwitch.orbAttached += OnOrbSwitch_OrbAttached;
            orbSwitch.orbDetached += OnOrbSwitch_OrbDetached;
        }

        startPos = transform.position;
        ClearColliders();
        // The lift begins at startPos, so after ClearColliders only the start-end walls are
        // enabled again.
        for (int i = 0; i < wallsWhenAtStart.Length; i++)
            wallsWhenAtStart[i].enabled = true;

        if (exitTrigger)
        {
            // Reparenting to the lift's parent keeps the exit trigger in place while the lift
            // moves.
            exitTrigger.transform.parent = transform.parent;
            exitTrigger.transform.SetSiblingIndex(transform.GetSiblingIndex());
        }

        // With an orb switch controlling the plate, the plate starts sealed and FixedUpdate
        // unseals it only while the orb is fully in place.
        if (orbSwitchForLift_toControlPressurePlate != null)
        {
            pressurePlateInteractive.SetIsSealedOff(true);
        }

        // Seeds prevPos so the first velocity is measured from the real starting position.
        prevPos = myRigidBody.transform.position;
    }

    private void ExitTrigger_OnTriggerExitEvent(Collider coll)
    {
        // Only the player leaving while the lift rests at the target sends it back early; this
        // happens even when requireButtonPressToGoBackUp is set.
        if (coll == Globals.player.collider && moveBackTimerActive)
        {
            MoveBackToStart();
        }
    }

    /// <summary>
    /// With posFrac at 1 and moving set, the next FixedUpdate takes the arrival branch and places
    /// the rigidbody at the target. loadSnapPending zeroes the platform velocity for that jump.
    /// </summary>
    public void SetLoad_SetToTargetPos()
    {
        moveToTarget = true;
        moving = true;
        posFrac = 1;
        loadSnapPending = true;
    }


    /// <summary>
    /// Resting state: every wall off and the extra floor on; callers then enable the walls for the
    /// end reached.
    /// </summary>
    private void ClearColliders()
    {
        for (int i = 0; i < allWalls.Length; i++)
            allWalls[i].enabled = false;

        if (extraFloorWhenNotMoving)
            extraFloorWhenNotMoving.enabled = true;
    }

    private void OnOrbSwitch_OrbAttached()
    {
        MoveToTarget();
    }

    private void OnOrbSwitch_OrbDetached()
    {
        MoveBackToStart();
    }

    public bool IsMoving()
    {
        return moving;
    }

    /// <summary>
    /// posFrac is not reset, so calling this mid-travel reverses from the current fraction without
    /// the ease-in.
    /// </summary>
    public void MoveToTarget()
    {
        moveToTarget = true;
        moving = true;

        for (int i = 0; i < allWalls.Length; i++)
            allWalls[i].enabled = true;

        if (extraFloorWhenNotMoving)
            extraFloorWhenNotMoving.enabled = false;


        if (rumbleMove)
        {
            if (usingDynamicLengthAudio)
            {
                RumbleManager.StopRumble(rumbleMove, rumbleTarget);
                RumbleManager.Rumble(rumbleMove, rumbleTarget);
            }
            else
            {
                RumbleManager.Rumble(rumbleMove, rumbleTarget);
            }
        }

        // The loop sounds start only if they are not already playing, so a reversal mid-move keeps
        // them running.
        if (usingDynamicLengthAudio && !audDynLift.isPlaying())
        {
            Audio.Play(audDynLift, this);
            Audio.Play(audDynBase, this);
        }

    }


    /// <summary>
    /// Shared by the plate and the bullet switch. If the lift is not heading to the target, it is
    /// sent there, even mid-return. Otherwise a press sends it back only when
    /// requireButtonPressToGoBackUp is set.
    /// </summary>
    private void OnPressurePlateDown()
    {
        if (!moveToTarget)
        {
            MoveToTarget();
        }
        else
        {
            if (requireButtonPressToGoBackUp)
                MoveBackToStart();
        }

        if (orbSwitchForLift_toControlPressurePlate)
        {
            orbSwitchForLift_toControlPressurePlate.Close();
        }

        Audio.Play(activateAud, this);

    }

    private void MoveBackToStart()
    {
        // Ease in only when reversing a moving lift; from rest the full step is used at once.
        if (moving)
        {
            useEaseinTimer = true;
            easeInTimer = 0f;
        }

        moveToTarget = false;
        moving = true;

        // Cleared so that neither the exit trigger nor the timeout calls this again.
        moveBackTimerActive = false;

        for (int i = 0; i < allWalls.Length; i++)
            allWalls[i].enabled = true;

        if (extraFloorWhenNotMoving)
            extraFloorWhenNotMoving.enabled = false;

        if (rumbleMove)
        {
            if (usingDynamicLengthAudio)
            {
                RumbleManager.StopRumble(rumbleMove, rumbleTarget);
                RumbleManager.Rumble(rumbleMove, rumbleTarget);
            }
            else
            {
                RumbleManager.Rumble(rumbleMove, rumbleTarget);
            }
        }

        if (usingDynamicLengthAudio && !audDynLift.isPlaying())
        {
            Audio.Play(audDynLift, this);
            Audio.Play(audDynBase, this);
        }
    }

    private void FixedUpdate()
    {
        // Grows every step, so InverseLerp(0, 0.5, easeInTimer) clamps to 1 after 0.5 s. For
        // example, 0.25 s after a reversal the step is halved.
        easeInTimer += Time.deltaTime;

        if (orbSwitchForLift_toControlPressurePlate)
        {
            if (orbSwitchForLift_toControlPressurePlate.orbContainer.OrbFullyInPlace())
                pressurePlateInteractive.SetIsSealedOff(false);
            else
                pressurePlateInteractive.SetIsSealedOff(true);
        }

        if (moving)
        {
            float dt = Time.deltaTime;
            if (useEaseinTimer)
            {
                var scalar = Mathf.InverseLerp(0f, 0.5f, easeInTimer);
                dt *= scalar;
            }

            // Uses moveTime even when returning. With moveTime 1 and threshold 0.8, the sound
            // fires after 0.8 s of scaled travel.
            audCompleteFrac = Mathf.MoveTowards(audCompleteFrac, 1f, dt / moveTime);
            if (!completeAudPlayed && audCompleteFrac >= audCompleteThreshold)
            {
                if (moveToTarget)
                    Audio.Play(completeDownAud, this);
                else
                    Audio.Play(completeUpAud, this);

                completeAudPlayed = true;
            }

            if (moveToTarget)
            {
                posFrac = Mathf.MoveTowards(posFrac, 1f,
                    dt / moveTime);
            }
            else
            {
                // A return takes moveTime * moveBackTimeScale seconds; moveTime 1 and scale 2 give
                // 2 s.
                posFrac = Mathf.MoveTowards(posFrac, 0f,
                    dt / (moveTime * moveBackTimeScale));
            }

            // MoveTowards clamps posFrac, so exactly 1 or 0 marks arrival.
            if (posFrac >= 1f || posFrac <= 0f)
            {
                moving = false;
                audCompleteFrac = 0f;
                completeAudPlayed = false;

                if (orbSwitchForLift_toControlPressurePlate)
                {
                    // Reopens the orb switch that OnPressurePlateDown closed.
                    orbSwitchForLift_toControlPressurePlate.Open();
                }

                if (usingDynamicLengthAudio)
                {
                    Audio.Stop(audDynLift, this);
                    Audio.Stop(audDynBase, this);
                    Audio.Play(audDynStop, this);

                    if (rumbleStop)
                        RumbleManager.Rumble(rumbleStop, rumbleTarget);

                    if (rumbleMove)
                        RumbleManager.StopRumble(rumbleMove, rumbleTarget);
                }

                ClearColliders();
                if (posFrac >= 1f)
                {
                    if (pressurePlateInteractive)
                    {
                        if (stayLockedWhenActivated)
                        {
                            pressurePlateInteractive.SetIsSealedOff(true);
                        }
                        else if (requireButtonPressToGoBackUp)
                        {
                            pressurePlateInteractive.Unlock(true);
                        }
                    }
                    // The timer runs in every case, but FixedUpdate only counts it up when
                    // requireButtonPressToGoBackUp is false.
                    moveBackTimerActive = true;
                    moveBackTimer = 0f;

                    for (int i = 0; i < wallsWhenAtTarget.Length; i++)
                        wallsWhenAtTarget[i].enabled = true;
                }
                else
                {
                    if (pressurePlateInteractive)
                    {
                        pressurePlateInteractive.Unlock(true);
                    }

                    for (int i = 0; i < wallsWhenAtStart.Length; i++)
                        wallsWhenAtStart[i].enabled = true;
                }
            }
        }

        if (moveBackTimerActive && !requireButtonPressToGoBackUp)
        {
            moveBackTimer += Time.deltaTime;
            if (moveBackTimer >= timeOutSeconds)
            {
                MoveBackToStart();
            }
        }

        // Example: with the start at y 0 and the target at y -10, a curved value of 0.5 gives y
        // -5. Moving from -4.8 to -5 in a 0.02 s step reports a y velocity of -10.
        float evaluated = moveCurve.Evaluate(posFrac);
        if (!Mathf.Approximately(evaluated, prevPosFracCurved))
        {
            Vector3 newPos = Vector3.Lerp(startPos, targetTransform.position, evaluated);
            myRigidBody.MovePosition(newPos);
            movingGround.velocity = loadSnapPending ? Vector3.zero : (newPos - prevPos) / Time.deltaTime;
            prevPos = newPos;
            prevPosFracCurved = evaluated;
        }
        else
        {
            // At rest the curved value stops changing, so the platform reports no motion.
            movingGround.velocity = Vector3.zero;
        }
        loadSnapPending = false;
    }

    public bool resetPipeSwitch = true;
    /// <summary>
    /// Seconds the lift waits at the target before returning on its own.
    /// </summary>
    public float timeOutSeconds = 2.5f;
    public bool requireButtonPressToGoBackUp = true;
    /// <summary>
    /// Seconds for a full trip to the target.
    /// </summary>
    public float moveTime = 1.0f;
    public float moveBackTimeScale = 1f;
}
