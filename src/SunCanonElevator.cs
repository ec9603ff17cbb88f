/*
 * Runs an elevator platform through a state machine advanced in FixedUpdate: Idle until a flag
 * pole fires, Inside while pole activations are counted and the platform bobs, warpPointOpened
 * once every pole is active, Move after a warp-in ends, Arrived at the top, then Follow once the
 * boss has started. Flag pole events feed activatedCounter and start the charge impulse that
 * InsideState plays out. During Move, Update keeps its own timer to rotate a transform and to
 * detach and pull the boss toward nextCurveTarget. The player is forced onto the platform's moving
 * ground from Inside until arrival.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

public class SunCanonElevator : MonoBehaviour
{

    public Transform upPos;
    public Transform downPos;

    public Rigidbody platform;
    public MovingGround movingGround;

    public Animator animator;

    [Space]

    public float chargeOffsetSize = 0.5f;
    public float chargeOffsetAdjustSpeed = 1.0f;

    /// <summary>
    /// Negative means no impulse is playing; OnFlagPoleActivated sets it to 0 to start one, and
    /// InsideState puts it back to -1 when the curve ends.
    /// </summary>
    private float chargeImpulseTimer = -1f;

    public SunBossFolowLogic sunBossFollowLogic;
    [Space]
    public float moveDuration = 10f;

    [Space]
    public WarpPoint warpPoint;

    public Material lightOn;

    public AnimationCurve moveCurve;

    public float topRingSpeed = 5f;
    public float bottomRingSpeed = 5f;
    [Space]
    public Transform topRing;
    public Transform bottomRing;

    public float chargeImpulseDuration = 1f;

    public float playerJumpImpulse = 5f;

    [Space]
    public KeyHiveFlagPole[] flagPoles;
    public Renderer[] lights;

    [Space]
    public GameObject topBridge;

    public GameObject bottomBridgeLeft;
    public GameObject bottomBridgeRight;

    [Space]
    public AnimationCurve chargeImpulseCurve;

    public float apertureOpenTime = 3.0f;

    /// <summary>
    /// Hashed once so SetTrigger calls avoid string lookups.
    /// </summary>
    int _activeTrigger = Animator.StringToHash("_Activate");
    int _finishedTrigger = Animator.StringToHash("_Finished");
    int _cioseAgainTrigger = Animator.StringToHash("_CloseAgain");

    private enum State { Unknown, Idle, Inside, warpPointOpened, Move, Arrived, Follow }
    private Vector3 topRingInitialPos;
    private Vector3 moveStartPos;
    /// <summary>
    /// Incremented once per pole event received while Idle or Inside, and compared with
    /// flagPoles.Length, so a pole that fires twice counts twice.
    /// </summary>
    private int activatedCounter;
    /// <summary>
    /// Shared by every state; each Set*State method resets it.
    /// </summary>
    private float timer;

    private Material lightOnMatInstance;

    private float previousMoveFraction;

    private State state = State.Idle;

    private bool hasWarpedIn;

    void Start()
    {
        animator.keepAnimatorStateOnDisable = true;
        warpPoint.DisableCanWarp();

        for (var i = 0; i < flagPoles.Length; i++)
        {
            flagPoles[i].poleActivated += OnFlagPoleActivated;
        }

        // A copy, so the render queue change stays off the lightOn asset; every lit light shares
        // this one instance.
        lightOnMatInstance = new Material(lightOn);
        lightOnMatInstance.renderQueue = 2550;

        topRingInitialPos = topRing.position;

        SetIdle();
    }

    /// <summary>
    /// Forwards to each pole and fires the finished trigger but leaves the state machine where it
    /// is.
    /// </summary>
    public void SetLoad_Finished()
    {
        for (var i = 0; i < flagPoles.Length; i++)
        {
            flagPoles[i].SetLoad_Finished();
        }

        warpPoint.firstWarpIsSlowWarp = false;
        animator.SetTrigger(_finishedTrigger);
    }

    void SetIdle()
    {
        platform.position = downPos.position;

        state = State.Idle;
    }

    void IdleState()
    {
        // Leaves Idle on the first pole activation.
        if (activatedCounter > 0)
        {
            SetInsideState();
        }
    }

    void SetInsideState()
    {
        bottomBridgeLeft.SetActive(false);
        bottomBridgeRight.SetActive(false);

        // From here the platform drives movingGround, and the player is held on it until
        // SetArrivedState releases it.
        movingGround.SetRigidBody(platform);

        Globals.player.SetForcedCustomMovingGround(movingGround);
        
        timer = 0f;

        state = State.Inside;

    }

    void InsideState()
    {
        if (chargeImpulseTimer >= 0f)
        {
            chargeImpulseTimer += Time.deltaTime;

            // With chargeImpulseDuration 1, after 0.5 s the ratio is 0.5 and the platform sits at
            // downPos raised by the curve's value at 0.5.
            var ratio = chargeImpulseTimer / chargeImpulseDuration;

            float y = chargeImpulseCurve.Evaluate(ratio);

            var pos = downPos.position + (Vector3.up * y);

            platform.MovePosition(pos);

            if (ratio >= 1f)
            {
                chargeImpulseTimer = -1f;
            }
        }

        // Copied every step so the player is carried along with the platform.
        movingGround.velocity = platform.velocity;

        // After the last pole, waits about 0.21 s of physics time before opening the warp point.
        if (activatedCounter == flagPoles.Length)
        {
            timer += Time.deltaTime;

            if (timer > 0.21f)
            {
                warpPoint.EnableCanWarp();
                warpPoint.firstWarpIsSlowWarp = false;
                animator.SetTrigger(_activeTrigger);
                
                state = State.warpPointOpened;
            }
        }
    }

    void WarpPointOpenedState()
    {
        // Two phases: first wait to see a warp-in begin, then wait for it to end before moving.
        if (!hasWarpedIn)
        {
            if (Globals.warpManager.IsWarpINActive())
            {
                hasWarpedIn = true;
            }
        }

        if (hasWarpedIn)
        {
            if (!Globals.warpManager.IsWarpINActive())
            {
                SetMoveState();

                timer = -2.25f; //The curve goes backwards and does other weird stuff from the very beginning - still doesnt look 100% clean when warping but itll do
                // SetMoveState has just zeroed timer, so this overrides it; updateTimer copies it
                // so Update samples the curve in step with MoveState.
                updateTimer = timer;
            }
        }
    }

    void SetMoveState()
    {
        moveStartPos = platform.position;
        previousMoveFraction = -1f;

        timer = 0f;

        state = State.Move;
    }

    bool bossMovementPaused = false;

    void MoveState()
    {

        timer += Time.deltaTime;

        // Timer starts at -2.25, so with moveDuration 10 the first samples read the curve near
        // -0.225.
        var frac = moveCurve.Evaluate(timer / moveDuration);

        // The boss handoff runs once, on the first step the curve gives a positive fraction.
        if(!bossMovementPaused)
        {
            if(frac > 0.0f)
            {
                sunBossFollowLogic.TempFollowTransformToNextPath();
                bossMovementPaused = true;
            }
        }
        
        var pos = Vector3.Lerp(moveStartPos, upPos.position, frac);
        platform.MovePosition(pos);

        movingGround.velocity = platform.velocity;

        previousMoveFraction = frac;

        // From the -2.25 start, arrival comes 12.25 s after the warp ends when moveDuration is 10.
        if (timer >= moveDuration)
        {
            SetArrivedState();
        }
    }

    void SetArrivedState()
    {
        Globals.player.SetForcedCustomMovingGround(null);

        timer = 0f;

        state = State.Arrived;
    }

    void ArrivedState()
    {
        float prevTimer = timer;
        timer += Time.deltaTime;

        // Comparing with prevTimer makes this fire only on the single step that crosses
        // apertureOpenTime.
        if (timer > apertureOpenTime && prevTimer <= apertureOpenTime)
        {
            warpPoint.EnableCanWarp();
            warpPoint.firstWarpIsSlowWarp = false;
            animator.SetTrigger(_activeTrigger);
        }

        // Polled every step; Arrived has no other exit.
        if (sunBossFollowLogic.GetState() == SunBossFolowLogic.MyState.bossStarted)
        {
            SetFollowState();
        }
    }

    void SetFollowState()
    {
        timer = 0f;

        state = State.Follow;
    }

    void FollowState()
    {
        timer += Time.deltaTime;

        var ratio = timer / 2f;

        // Lowers the top ring 12 units over 2 seconds; Vector3.Lerp clamps the ratio, so the ring
        // then stays at the bottom.
        Vector3 pos = Vector3.Lerp(topRingInitialPos, topRingInitialPos + (Vector3.down * 12f), ratio);
        topRing.position = pos;
    }

    void FixedUpdate()
    {
        // Physics-step dispatch; Unknown has no case and does nothing.
        switch (state)
        {
            case State.Idle:
                IdleState();
                break;

            case State.Inside:
                InsideState();
                break;

            case State.warpPointOpened:
                WarpPointOpenedState();
                break;

            case State.Move:
                MoveState();
                break;

            case State.Arrived:
                ArrivedState();
                break;

            case State.Follow:
                FollowState();
                break;
        }
    }

    float updateTimer;

    public Transform rotateBossTestTransform;

    public Transform thisEndCurveTransform;

    public Transform nextCurveTarget;

    bool bossReparanted = false;

    private void Update()
    {
        // The rings spin in every state, not only while moving.
        topRing.Rotate(0, topRingSpeed * Time.deltaTime, 0);
        bottomRing.Rotate(0, bottomRingSpeed * Time.deltaTime, 0);

        if (state == State.Move)
        {
            updateTimer += Time.deltaTime;
            var frac = moveCurve.Evaluate(updateTimer / moveDuration);

            movingGround.velocity = platform.velocity;

            if(rotateBossTestTransform)
            {
                // Maps frac 0.07 to 0.6 onto 0 to 1 with smoothing, turning the angle from 180 to
                // 570 degrees; at frac 0.335, t is 0.5 and the angle is 375.
                var t = Mathf.InverseLerp(0.07f, 0.6f, frac);
                t = Mathf.SmoothStep(0f, 1f, t);

                rotateBossTestTransform.localRotation = Quaternion.Euler(0f, 180f + (390f * t), 0f);
            }

            // Zero until frac passes 0.725, then climbs to 1 at the end of the curve.
            var repositionRatio = Mathf.InverseLerp(0.725f, 1f, frac);

            if (repositionRatio > 0f)
            {
                if (!bossReparanted)
                {
                    // Done once: the boss is moved up to its grandparent so the following move is
                    // not carried by its old parent.
                    sunBossFollowLogic.boss.transform.parent = sunBossFollowLogic.boss.transform.parent.parent;
                    bossReparanted = true;
                }

                // Eases the boss toward the target at a rate from 0.33 rising to 2.83 as
                // repositionRatio reaches 1.
                sunBossFollowLogic.boss.transform.position = Vector3.Lerp(sunBossFollowLogic.boss.transform.position, nextCurveTarget.position, Time.deltaTime * (0.33f +  repositionRatio* 2.5f ));
            }
        }
    }

    /// <summary>
    /// Reverses the opening: warping is disabled and the close animation triggered.
    /// </summary>
    public void CloseWarpPoint()
    {
        warpPoint.DisableCanWarp();
        animator.SetTrigger(_cioseAgainTrigger);
    }

    void OnFlagPoleActivated(KeyHiveFlagPole pole)
    {
        // Activations after Inside are ignored and neither count nor light up.
        if (state == State.Idle || state == State.Inside)
        {
            activatedCounter++;

            if (chargeImpulseTimer < 0f)
            {
                chargeImpulseTimer = 0f;
            }

            for (var i = 0; i < flagPoles.Length; i++)
            {
                // lights are matched to flagPoles by index; a pole with no light at its index is
                // skipped.
                if (flagPoles[i] == pole && lights.Length > i)
                {
                    lights[i].sharedMaterial = lightOnMatInstance;
                }
            }
        }
    }
}
