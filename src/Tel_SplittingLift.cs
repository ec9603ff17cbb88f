/*
 * Moves a lift through a fixed sequence of states, driven from FixedUpdate. A bullet switch
 * summons it along an arrival path while it turns 180 degrees, and it then waits in place while
 * three orb containers fill. As each orb settles, that container's eye rises, and once all three
 * are up the pressure plate is unsealed. Stepping on the plate closes the covers, binds the player
 * to the lift's MovingGround and flies the lift along a second path. It then rises and slots into
 * a socket while turning further. The two event handlers only switch state and reset stateTimer,
 * and FixedUpdate does all motion through the Rigidbody.
 */
using UnityEngine;
using Gameplay;

public class Tel_SplittingLift : MonoBehaviour
{
    /// <summary>
    /// idle waits for the bullet switch and finished waits for nothing; the FixedUpdate switch has
    /// no case for either.
    /// </summary>
    private enum MyState
    {
        idle,
        arrive,
        inPlace,
        flyToTarget,
        slotIntoTarget,
        finished
    }

    public bool startAlreadyInPlace;

    public Transform targetSocket;
    public AnimationCurve intoSocketCurve;
    public float intoSocketTime = 2;

    public SmoothPath arrivePath;
    public AnimationCurve arriveAnimCurve;
    public float arriveTime;

    public SmoothPath flyPath;
    public AnimationCurve flyCurve;
    public float flyTime;

    public OrbSwitchForLiftAnimation orbContainerWithCover1;
    public OrbSwitchForLiftAnimation orbContainerWithCover2;
    public OrbSwitchForLiftAnimation orbContainerWithCover3;

    public PressurePlateInteractive pressurePlateInteractive;

    public BulletSwitch bulletSwitch;

    public Transform eye1;
    public Transform eye2;
    public Transform eye3;

    public Collider mainBodyColliders_walls;
    public Collider colliderAtStartDock1_entrance;
    public Collider colliderAtStartDock1_walls;

    public UniverseEvent evtStartFlying;

    public Animator tentaclesAnimator;
    public Animator mainApertureAnimator;

    public LookAt[] lookAts;

    [Space]
    public RumbleSettings rumbleInPlace;
    public RumbleSettings rumbleFlyToTarget;

    [Space]
    [Header("Audio")]
    public AudioSourceController audSummon;
    public AudioSourceController audEyeOpen;
    public AudioSourceController audEyeClose;
    public AudioSourceController audEnableButton;
    public AudioSourceController audDisableButton;
    public AudioSourceController audMainStart;
    public AudioSourceController audMainEnd;

    /// <summary>
    /// Last audible state of each eye, used by UpdateEyeAudio so the open and close sounds play
    /// once per change.
    /// </summary>
    bool eye1Open;
    bool eye2Open;
    bool eye3Open;

    Vector3 eye1StartPos;
    Vector3 eye2StartPos;
    Vector3 eye3StartPos;

    Rigidbody myRigidbody;
    MovingGround movingGround;

    /// <summary>
    /// Captured once in Start; every state builds its rotation as this plus an absolute yaw for the
    /// current time, so the pose at any moment depends only on stateTimer.
    /// </summary>
    Vector3 startRot;

    MyState myState;
    float stateTimer;

    Vector3 prevPos;

    /// <summary>
    /// Seal value from the previous inPlace step. Starting at true means the first unsealed step
    /// plays the enable sound and an initial seal stays silent.
    /// </summary>
    bool buttonSealLastFrame = true;

    /// <summary>
    /// 0 keeps the eye 0.33 units below its rest position, and 1 puts it at rest.
    /// </summary>
    float eye1Frac;
    float eye2Frac;
    float eye3Frac;
    /// <summary>
    /// Seconds for which all three eyes have been fully open; it drops back to 0 as soon as any one
    /// of them falls below 1.
    /// </summary>
    float allEyesOnTimer;

    /// <summary>
    /// Blend from 0 to 1 that is sent to the tentacle animator as "movingFrac".
    /// </summary>
    float tentaclesBlendFrac;
    private void Start()
    {
        bulletSwitch.switchActivated += BulletSwitch_switchActivated;

        myRigidbody = GetComponent<Rigidbody>();
        movingGround = GetComponent<MovingGround>();

        startRot = transform.localRotation.eulerAngles;

        eye1StartPos = eye1.localPosition;
        eye2StartPos = eye2.localPosition;
        eye3StartPos = eye3.localPosition;

        // Eyes start hidden, matching eyeFrac 0, until their orbs arrive.
        eye1.localPosition = eye1StartPos + Vector3.down * 0.33f;
        eye2.localPosition = eye2StartPos + Vector3.down * 0.33f;
        eye3.localPosition = eye3StartPos + Vector3.down * 0.33f;

        pressurePlateInteractive.plateDown += PressurePlateInteractive_plateDown;

        buttonSealLastFrame = true;

        foreach (var item in lookAts)
        {
            item.DeactivateLookAt();
        }

        // Keeps the aperture pose if the animator object is disabled.
        mainApertureAnimator.keepAnimatorStateOnDisable = true;
    }

    /// <summary>
    /// Jumps straight to the end pose: at the socket, turned 180 + 150 + 120 degrees, aperture at its
    /// last frame.
    /// </summary>
    public void LoadFinished()
    {
        transform.position = targetSocket.position;

        Vector3 tR = startRot;
        // 180 from arrival, 150 from flight and 120 from slotting give 450 degrees of yaw, the
        // value the states reach at their ends.
        tR.y += 180 + 150 + 120;
        transform.rotation = Quaternion.Euler(tR);

        transform.rotation = Quaternion.Euler(tR);

        mainApertureAnimator.Play("splittingLiftMainAperture_anim", 0, 1);

        myState = MyState.finished;

        tentaclesAnimator.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns unless the lift is inPlace, so presses during arrival, flight or after finishing do
    /// nothing.
    /// </summary>
    private void PressurePlateInteractive_plateDown()
    {
        if (myState != MyState.inPlace)
            return;

        stateTimer = 0;
        myState = MyState.flyToTarget;

        // Swaps the dock's walls for the lift body's own walls before the lift leaves the dock.
        colliderAtStartDock1_walls.enabled = false;

        mainBodyColliders_walls.enabled = true;

        orbContainerWithCover1.Close();
        orbContainerWithCover2.Close();
        orbContainerWithCover3.Close();

        // The player rides the lift through this MovingGround, whose velocity FixedUpdate writes
        // each step; slotIntoTarget releases it on arrival.
        Globals.player.SetForcedCustomMovingGround(movingGround);

        RumbleManager.Rumble(rumbleFlyToTarget, gameObject);

        UniverseEvent.Trigger(evtStartFlying, this, "evtStartFlying");


        Audio.Play(audMainStart, this);

        foreach (var item in lookAts)
        {
            item.ActivateLookAt();
        }
    }

    /// <summary>
    /// Only the first activation while idle counts; later hits are ignored.
    /// </summary>
    private void BulletSwitch_switchActivated()
    {
        if (myState == MyState.idle)
        {
            myState = MyState.arrive;
            stateTimer = 0;

            Audio.Play(audSummon, this);
        }
    }

    [Space]
    public AnimationCurve rotZCurve;

    /// <summary>
    /// Starts true; slotIntoTarget changes it according to its turn progress.
    /// </summary>
    bool stopTentacles = true;

    bool mainAperturePlayed = false;

    /// <summary>
    /// Lets the animator parameter be written only when the blend actually changes.
    /// </summary>
    float prevTentaclesBlendFrac;

    void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime gives the fixed step, so all timings here are in
        // seconds.
        stateTimer += Time.deltaTime;

        switch (myState)
        {
            case MyState.arrive:
                // The position follows the curve over arriveTime. The turn ends one second early:
                // with arriveTime 5 the yaw reaches +180 at 4 s and holds there.
                float animFrac = Mathf.InverseLerp(0, arriveTime, stateTimer);
                animFrac = arriveAnimCurve.Evaluate(animFrac);

                myRigidbody.MovePosition(arrivePath.GetPosition(animFrac));

                float turnFrac = Mathf.InverseLerp(0, arriveTime - 1, stateTimer);
                turnFrac = Mathf.SmoothStep(0, 1, turnFrac);
                Vector3 rot = startRot;

                rot.y += 180 * turnFrac;

                myRigidbody.MoveRotation(Quaternion.Euler(rot));

                // The state ends only when the curve's output reaches 1, so arriveAnimCurve must
                // end at 1 or above for inPlace to be reached.
                if (animFrac >= 1)
                {
                    colliderAtStartDock1_entrance.enabled = false;

                    RumbleManager.Rumble(rumbleInPlace, gameObject);

                    myState = MyState.inPlace;
                    stateTimer = 0;
                }

                break;
            case MyState.inPlace:
                // Each eye moves toward 1 while its orb is fully in place and toward 0 otherwise,
                // at 5 per second, so a full open or close takes 0.2 s.
                eye1Frac = Mathf.MoveTowards(eye1Frac, orbContainerWithCover1.orbContainer.OrbFullyInPlace() ? 1 : 0, Time.deltaTime * 5);
                eye2Frac = Mathf.MoveTowards(eye2Frac, orbContainerWithCover2.orbContainer.OrbFullyInPlace() ? 1 : 0, Time.deltaTime * 5);
                eye3Frac = Mathf.MoveTowards(eye3Frac, orbContainerWithCover3.orbContainer.OrbFullyInPlace() ? 1 : 0, Time.deltaTime * 5);

                eye1.localPosition = eye1StartPos + Vector3.down * 0.33f * (1-eye1Frac);
                eye2.localPosition = eye2StartPos + Vector3.down * 0.33f * (1-eye2Frac);
                eye3.localPosition = eye3StartPos + Vector3.down * 0.33f * (1-eye3Frac);

                UpdateEyeAudio();

                if (eye1Frac >= 1 && eye2Frac >= 1 && eye3Frac >= 1)
                    allEyesOnTimer += Time.deltaTime;
                else
                    allEyesOnTimer = 0;

                bool seal = true;

                // The seal lifts on the first step with all three eyes open; it adds no waiting
                // time.
                if (allEyesOnTimer > 0)
                    seal = false;

                pressurePlateInteractive.SetIsSealedOff(seal);

                // Sounds play only when the seal flips, not on every step.
                if (seal && !buttonSealLastFrame)
                {
                    Audio.Play(audDisableButton, this);
                }

                if (!seal && buttonSealLastFrame)
                {
                    Audio.Play(audEnableButton, this);
                }

                buttonSealLastFrame = seal;


                break;
            case MyState.flyToTarget:

                // Works like arrival, but the turn spans the whole of flyTime, taking the yaw from
                // 180 to 330.
                float otherAnimFrac = Mathf.InverseLerp(0, flyTime, stateTimer);
                otherAnimFrac = flyCurve.Evaluate(otherAnimFrac);

                myRigidbody.MovePosition(flyPath.GetPosition(otherAnimFrac));

                float otherTurnFrac = Mathf.InverseLerp(0, flyTime, stateTimer);
                otherTurnFrac = Mathf.SmoothStep(0, 1, otherTurnFrac);
                Vector3 otherRot = startRot;

                otherRot.y += 180 + 150 * otherTurnFrac;
                // The roll curve is sampled with raw seconds, not with a 0 to 1 fraction.
                otherRot.z = rotZCurve.Evaluate(stateTimer);

                myRigidbody.MoveRotation(Quaternion.Euler(otherRot));

                if (otherAnimFrac >= 1)
                {
                    myState = MyState.slotIntoTarget;
                    // The negative start makes both slot fractions clamp to 0, so the lift holds
                    // at the path's end for 0.5 s.
                    stateTimer = -0.5f;

                    for (int i = 0; i < lookAts.Length; i++)
                    {
                        lookAts[i].DeactivateLookAt();
                    }
                }

                break;
            case MyState.slotIntoTarget:

                // Traced in stateTimer: from -0.5 to 0 the lift holds, from 0 to 0.75 it rises 0.5
                // units, and from 0.75 to 1 it holds at the raised point. From 1 to 1 +
                // intoSocketTime it moves into the socket.
                float moveFracFlyUp = Mathf.InverseLerp(0, 0.75f, stateTimer);
                moveFracFlyUp = Mathf.SmoothStep(0, 1, moveFracFlyUp);

                float moveFrac = Mathf.InverseLerp(0, intoSocketTime, stateTimer - 1);
                moveFrac = intoSocketCurve.Evaluate(moveFrac);

                // Plays once, when the socket approach passes 60 percent of its curve.
                if (!mainAperturePlayed && moveFrac > 0.6f)
                {
                    mainApertureAnimator.Play("splittingLiftMainAperture_anim");
                    mainAperturePlayed = true;
                }

                if (moveFracFlyUp < 1)
                {
                    myRigidbody.MovePosition(Vector3.Lerp(flyPath.GetPosition(1), flyPath.GetPosition(1) + Vector3.up * 0.5f, moveFracFlyUp));
                }
                else
                {
                    myRigidbody.MovePosition(Vector3.Lerp(flyPath.GetPosition(1) + Vector3.up * 0.5f, targetSocket.position, moveFrac));
                }


                Vector3 rotTrgt = startRot;

                // The yaw goes from 330 to 450 between 0.25 and 2.5 s, independent of
                // intoSocketTime.
                float rotFrac = Mathf.InverseLerp(0.25f, 2.5f, stateTimer);
                rotFrac = Mathf.SmoothStep(0, 1, rotFrac);

                rotTrgt.y += 180 + 150 + 120 * rotFrac;

                myRigidbody.MoveRotation(Quaternion.Euler(rotTrgt));


                // At rotFrac 0.1 or below, the flag keeps its earlier value, which starts as true.
                // From 0.1 to 0.75 the tentacles blend in, and above 0.75 they blend out.
                if (rotFrac > 0.75f)
                    stopTentacles = true;
                else if (rotFrac > 0.1f)
                    stopTentacles = false;

                // On arrival the lift seals the plate, removes its walls, releases the player from
                // its ground and hides the tentacles.
                if (moveFrac >= 1)
                {
                    pressurePlateInteractive.SetIsSealedOff(true);
                    mainBodyColliders_walls.enabled = false;

                    Globals.player.SetForcedCustomMovingGround(null);

                    myState = MyState.finished;
                    stateTimer = 0;

                    Audio.Play(audMainEnd, this);
                    Audio.Play(audDisableButton, this);

                    tentaclesAnimator.gameObject.SetActive(false);
                }

                break;
        }

        // The blend rises at 2 per second, reaching full in 0.5 s, while the lift moves. Otherwise
        // it falls at 1 per second, which takes 1 s.
        if (myState == MyState.flyToTarget || myState == MyState.arrive || (myState == MyState.slotIntoTarget && !stopTentacles))
        {
            tentaclesBlendFrac = Mathf.MoveTowards(tentaclesBlendFrac, 1, Time.deltaTime * 2.0f);
        }
        else
        {
            tentaclesBlendFrac = Mathf.MoveTowards(tentaclesBlendFrac, 0, Time.deltaTime);
        }

        if (tentaclesBlendFrac != prevTentaclesBlendFrac)
        {
            tentaclesAnimator.SetFloat("movingFrac", tentaclesBlendFrac);
        }
        // Velocity comes from the displacement since the previous FixedUpdate, which lets
        // MovingGround carry the player along with the lift.
        movingGround.velocity = (myRigidbody.transform.position - prevPos) / Time.deltaTime;
        prevPos = transform.position;

        prevTentaclesBlendFrac = tentaclesBlendFrac;
    }
    /// <summary>
    /// Open fires above 0.8, close below 0.2; this gap keeps a half-open eye from retriggering the
    /// sound each frame.
    /// </summary>
    void UpdateEyeAudio()
    {
        // Each eye repeats the same hysteresis with its own flag and fraction.
        if (!eye1Open)
        {
            if (eye1Frac > 0.8f)
            {
                Audio.PlayAtTransform(audEyeOpen, eye1, this);
                eye1Open = true;
            }
        }
        else
        {
            if (eye1Frac < 0.2f)
            {
                Audio.PlayAtTransform(audEyeClose, eye1, this);
                eye1Open = false;
            }
        }

        if (!eye2Open)
        {
            if (eye2Frac > 0.8f)
            {
                Audio.PlayAtTransform(audEyeOpen, eye2, this);
                eye2Open = true;
            }
        }
        else
        {
            if (eye2Frac < 0.2f)
            {
                Audio.PlayAtTransform(audEyeClose, eye2, this);
                eye2Open = false;
            }
        }

        if (!eye3Open)
        {
            if (eye3Frac > 0.8f)
            {
                Audio.PlayAtTransform(audEyeOpen, eye3, this);
                eye3Open = true;
            }
        }
        else
        {
            if (eye3Frac < 0.2f)
            {
                Audio.PlayAtTransform(audEyeClose, eye3, this);
                eye3Open = false;
            }
        }
    }
}
