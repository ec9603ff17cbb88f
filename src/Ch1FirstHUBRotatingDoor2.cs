/*
 * Drives two rotating doors, each with a pair of hatch leaves, from two orb switches: the left
 * switch runs door 1 and the right switch runs door 2. When a switch turns on, Update closes that
 * door's hatch and waits until it has been shut for 0.25 s. It then ramps the door's speed up so
 * the door swings back and forth between its ends, reversing with a shake and rumble at each one.
 * When the switch turns off, the speed decays and the hatch reopens once the speed scaler is below
 * 0.25. Both doors share one movement audio loop, whose speed parameter follows their combined
 * motion.
 */
using UnityEngine;

public class Ch1FirstHUBRotatingDoor2 : MonoBehaviour
{
    private void Start()
    {
        orbSwitchLeft.orbAttached += OnOrbAttachedLeft;
        orbSwitchLeft.orbDetached += OnOrbDetachedLeft;
        orbSwitchRight.orbAttached += OnOrbAttachedRight;
        orbSwitchRight.orbDetached += OnOrbDetachedRight;
        // The start angles are cached so that doors and hatches are later set absolutely from them
        // rather than rotated step by step.
        door1StartRot = rotatingDoor1.localRotation.eulerAngles.y;
        door2StartRot = rotatingDoor2.localRotation.eulerAngles.y;
        door1HatchLeftStartRot = door1HatchLeft.localRotation.eulerAngles;
        door1HatchRightStartRot = door1HatchRight.localRotation.eulerAngles;
        door2HatchLeftStartRot = door2HatchLeft.localRotation.eulerAngles;
        door2HatchRightStartRot = door2HatchRight.localRotation.eulerAngles;
        // The hatches start open (hatch1Open and hatch2Open are true), so their colliders start
        // disabled to match.
        hatch1Collider.enabled = false;
        hatch2Collider.enabled = false;
        paramSpeed = new AudioParameter(audMove, "speed", this);
        lookAtLeft.DeactivateLookAt();
        lookAtRight.DeactivateLookAt();
    }

    private void Update()
    {
        var prevFrac1 = frac1;
        var shouldPlayMoveAudLoop = false;
        var fracDelta = 0f;
        // Door 1 only gains speed while its switch is active and its hatch has been fully closed
        // for more than 0.25 s. The scaler rises at 1.5 per second, so it goes from 0 to 1 in
        // about 0.67 s; otherwise it falls at 1 per second.
        if (leftSwitchActive && hatch1OpenFrac <= 0f && timeHatch1Closed > 0.25f)
        {
            speedScaler1 = Mathf.MoveTowards(speedScaler1, 1f, Time.deltaTime * 1.5f);
            shouldPlayMoveAudLoop = true;
        }
        else
        {
            speedScaler1 = Mathf.MoveTowards(speedScaler1, 0f, Time.deltaTime * 1f);
        }

        // The hatch closes as soon as the switch turns on. It reopens only after the switch is off
        // and the scaler has decayed below 0.25, which is at least 0.75 s after the scaler was
        // last at 1.
        if (hatch1Open && leftSwitchActive)
        {
            CloseHatch1();
        }
        else if (!hatch1Open && !leftSwitchActive && speedScaler1 < 0.25f)
        {
            OpenHatch1();
        }

        // At full scaler, frac1 crosses 0..1 in openTime seconds (2.5 s by default). moveSign1
        // chooses which end the door heads for.
        if (moveSign1 > 0f)
            frac1 = Mathf.MoveTowards(frac1, 1f, Time.deltaTime / openTime * speedScaler1);
        else
            frac1 = Mathf.MoveTowards(frac1, 0f, Time.deltaTime / openTime * speedScaler1);
        // Reaching an end flips the direction and cuts the scaler to 10%, so the door turns back
        // slowly before ramping up again. The shake, event and rumbles fire only while the switch
        // is active, so a door coasting in after its switch is off reverses silently.
        if (frac1 == 1f && prevFrac1 < 1f)
        {
            if (leftSwitchActive)
            {
                cameraShake.StartShake();
                UniverseEvent.Trigger(evtDoor1ReverseDirection, this, nameof(evtDoor1ReverseDirection));
                RumbleManager.Rumble(rumbleWallImpact, gameObject);
                RumbleManager.Rumble(rumbleRotate, gameObject);
            }

            moveSign1 = -moveSign1;
            speedScaler1 *= 0.1f;
        }

        if (frac1 == 0f && prevFrac1 > 0f)
        {
            if (leftSwitchActive)
            {
                cameraShake.StartShake();
                UniverseEvent.Trigger(evtDoor1ReverseDirection, this, nameof(evtDoor1ReverseDirection));
                RumbleManager.Rumble(rumbleWallImpact, gameObject);
                RumbleManager.Rumble(rumbleRotate, gameObject);
            }

            moveSign1 = -moveSign1;
            speedScaler1 *= 0.1f;
        }

        // fracDelta sums this frame's movement of both doors and drives the audio speed parameter.
        fracDelta += Mathf.Abs(frac1 - prevFrac1);
        // The hatch is updated after the door, so the timeHatch1Closed it accumulates gates the
        // speed check on the next frame.
        UpdateHatch1();
        // Door 2 repeats the same steps with the right switch, hatch 2 and its own events.
        var prevFrac2 = frac2;
        if (rightSwitchActive && hatch2OpenFrac <= 0f && timeHatch2Closed > 0.25f)
        {
            speedScaler2 = Mathf.MoveTowards(speedScaler2, 1f, Time.deltaTime * 1.5f);
            shouldPlayMoveAudLoop = true;
        }
        else
        {
            speedScaler2 = Mathf.MoveTowards(speedScaler2, 0f, Time.deltaTime * 1f);
        }

        if (hatch2Open && rightSwitchActive)
        {
            CloseHatch2();
        }
        else if (!hatch2Open && !rightSwitchActive && speedScaler2 < 0.25f)
        {
            OpenHatch2();
        }

        if (moveSign2 > 0f)
            frac2 = Mathf.MoveTowards(frac2, 1f, Time.deltaTime / openTime * speedScaler2);
        else
            frac2 = Mathf.MoveTowards(frac2, 0f, Time.deltaTime / openTime * speedScaler2);
        if (frac2 == 1f && prevFrac2 < 1f)
        {
            if (rightSwitchActive)
            {
                cameraShake.StartShake();
                UniverseEvent.Trigger(evtDoor2ReverseDirection, this, nameof(evtDoor2ReverseDirection));
                RumbleManager.Rumble(rumbleWallImpact, gameObject);
                RumbleManager.Rumble(rumbleRotate, gameObject);
            }

            moveSign2 = -moveSign2;
            speedScaler2 *= 0.1f;
        }
        else if (frac2 == 0f && prevFrac2 > 0f)
        {
            if (rightSwitchActive)
            {
                cameraShake.StartShake();
                UniverseEvent.Trigger(evtDoor2ReverseDirection, this, nameof(evtDoor2ReverseDirection));
                RumbleManager.Rumble(rumbleWallImpact, gameObject);
                RumbleManager.Rumble(rumbleRotate, gameObject);
            }

            moveSign2 = -moveSign2;
            speedScaler2 *= 0.1f;
        }

        fracDelta += Mathf.Abs(frac2 - prevFrac2);
        UpdateHatch2();
        // Each hatch opening stamps its time. Once 0.4 s have passed, the rotate rumble is stopped
        // a single time and the stamp is reset to -1 so the check does not repeat. Both hatches
        // share rumbleRotate.
        if (hatch2Open && hatch2OpenTime > 0.0 && Time.timeSinceLevelLoad - hatch2OpenTime > 0.4f)
        {
            RumbleManager.StopRumble(rumbleRotate, gameObject);
            hatch2OpenTime = -1f;
        }

        if (hatch1Open && hatch1OpenTime > 0.0 && Time.timeSinceLevelLoad - hatch1OpenTime > 0.4f)
        {
            RumbleManager.StopRumble(rumbleRotate, gameObject);
            hatch1OpenTime = -1f;
        }

        // The loop starts on the first frame that either door is being driven and stops on the
        // first frame that neither is. isAudMovePlaying keeps Play and Stop to one call per
        // change.
        if (shouldPlayMoveAudLoop)
        {
            if (!isAudMovePlaying)
            {
                Audio.Play(audMove, this);
                isAudMovePlaying = true;
            }
        }
        else if (isAudMovePlaying)
        {
            Audio.Stop(audMove, this);
            isAudMovePlaying = false;
        }

        // The speed parameter is the combined movement this frame divided by 0.01 and clamped to
        // 0..1. For example, if door 1 moved 0.003 and door 2 moved 0.002, the parameter is 0.5;
        // any movement of 0.01 or more gives 1.
        var clampedFracDelta = Mathf.Clamp(fracDelta, 0f, maxAudFracDelta);
        paramSpeed.Set(clampedFracDelta / maxAudFracDelta);
        // Rotations are only written when frac changed. Door 1 turns by -rotationAngleAmounts *
        // frac1 and door 2 turns the opposite way, so with the default of 10 each swings up to 10
        // degrees from its start angle.
        if (!Mathf.Approximately(frac1, prevFrac1))
            rotatingDoor1.localRotation = Quaternion.Euler(0f, door1StartRot - rotationAngleAmounts * frac1, 0f);
        if (!Mathf.Approximately(frac2, prevFrac2))
            rotatingDoor2.localRotation = Quaternion.Euler(0f, door2StartRot + rotationAngleAmounts * frac2, 0f);
    }

    /// <summary>
    /// Moves hatch 1's open fraction toward open at 2 per second (0.5 s) or toward closed at 3 per
    /// second (about 0.33 s) and shapes it with closeHatchCurve. The two leaves then turn in
    /// opposite directions by gapBackAngle * (1 - curve value): a curve value of 0 gives the full
    /// 1.5 degrees by default, and a value of 1 gives none.
    /// </summary>
    private void UpdateHatch1()
    {
        if (hatch1Open)
            hatch1OpenFrac = Mathf.MoveTowards(hatch1OpenFrac, 1f, Time.deltaTime * 2f);
        else
            hatch1OpenFrac = Mathf.MoveTowards(hatch1OpenFrac, 0f, Time.deltaTime * 3f);
        var curvedOpenFrac = closeHatchCurve.Evaluate(hatch1OpenFrac);
        door1HatchLeft.localRotation =
            Quaternion.Euler(door1HatchLeftStartRot.x, door1HatchLeftStartRot.y - gapBackAngle * (1f - curvedOpenFrac),
                door1HatchLeftStartRot.z);
        door1HatchRight.localRotation =
            Quaternion.Euler(door1HatchRightStartRot.x, door1HatchRightStartRot.y + gapBackAngle * (1f - curvedOpenFrac),
                door1HatchRightStartRot.z);
        // Comparing with the previous frame makes the closing shake and rumbles fire only on the
        // frame the hatch becomes fully closed.
        if (hatch1OpenFrac <= 0.0 && prevhatch1OpenFrac > 0.0)
        {
            cameraShake.StartShake();
            RumbleManager.Rumble(rumbleCloseImpact, gameObject);
            RumbleManager.Rumble(rumbleRotate, gameObject);
        }

        // timeHatch1Closed counts how long the hatch has stayed shut and feeds the 0.25 s gate in
        // Update. Any opening resets it.
        if (hatch1OpenFrac <= 0.0)
            timeHatch1Closed += Time.deltaTime;
        else
            timeHatch1Closed = 0f;
        prevhatch1OpenFrac = hatch1OpenFrac;
    }

    /// <summary>
    /// Works the same way as UpdateHatch1, but for hatch 2 and using gapFrontAngle.
    /// </summary>
    private void UpdateHatch2()
    {
        if (hatch2Open)
            hatch2OpenFrac = Mathf.MoveTowards(hatch2OpenFrac, 1f, Time.deltaTime * 2f);
        else
            hatch2OpenFrac = Mathf.MoveTowards(hatch2OpenFrac, 0f, Time.deltaTime * 3f);
        var curvedOpenFrac = closeHatchCurve.Evaluate(hatch2OpenFrac);
        door2HatchLeft.localRotation =
            Quaternion.Euler(door2HatchLeftStartRot.x, door2HatchLeftStartRot.y - gapFrontAngle * (1f - curvedOpenFrac),
                door2HatchLeftStartRot.z);
        door2HatchRight.localRotation =
            Quaternion.Euler(door2HatchRightStartRot.x, door2HatchRightStartRot.y + gapFrontAngle * (1f - curvedOpenFrac),
                door2HatchRightStartRot.z);
        if (hatch2OpenFrac <= 0.0 && prevhatch2OpenFrac > 0.0)
        {
            cameraShake.StartShake();
            RumbleManager.Rumble(rumbleCloseImpact, gameObject);
            RumbleManager.Rumble(rumbleRotate, gameObject);
        }

        if (hatch2OpenFrac <= 0.0)
            timeHatch2Closed += Time.deltaTime;
        else
            timeHatch2Closed = 0f;
        prevhatch2OpenFrac = hatch2OpenFrac;
    }

    /// <summary>
    /// A hatch's collider is enabled while the hatch is closed and disabled while it is open.
    /// </summary>
    private void CloseHatch1()
    {
        hatch1Open = false;
        hatch1Collider.enabled = true;
        UniverseEvent.Trigger(evtDoor1HatchClose, this, nameof(evtDoor1HatchClose));
    }

    /// <summary>
    /// Besides the flag, the collider and the event, opening stamps hatch1OpenTime so that Update
    /// can stop the rotate rumble 0.4 s later.
    /// </summary>
    private void OpenHatch1()
    {
        hatch1Open = true;
        hatch1Collider.enabled = false;
        hatch1OpenTime = Time.timeSinceLevelLoad;
        UniverseEvent.Trigger(evtDoor1HatchOpen, this, nameof(evtDoor1HatchOpen));
    }

    private void CloseHatch2()
    {
        hatch2Open = false;
        hatch2Collider.enabled = true;
        UniverseEvent.Trigger(evtDoor2HatchClose, this, nameof(evtDoor2HatchClose));
    }

    private void OpenHatch2()
    {
        hatch2Open = true;
        hatch2Collider.enabled = false;
        hatch2OpenTime = Time.timeSinceLevelLoad;
        UniverseEvent.Trigger(evtDoor2HatchOpen, this, nameof(evtDoor2HatchOpen));
    }

    /// <summary>
    /// The orb handlers only set the switch flags that Update reads and turn the matching LookAt on
    /// or off.
    /// </summary>
    private void OnOrbAttachedLeft()
    {
        leftSwitchActive = true;
        lookAtLeft.ActivateLookAt();
    }

    private void OnOrbDetachedLeft()
    {
        leftSwitchActive = false;
        lookAtLeft.DeactivateLookAt();
    }

    private void OnOrbAttachedRight()
    {
        rightSwitchActive = true;
        lookAtRight.ActivateLookAt();
    }

    private void OnOrbDetachedRight()
    {
        rightSwitchActive = false;
        lookAtRight.DeactivateLookAt();
    }

    public Transform rotatingDoor1;
    public Transform rotatingDoor2;
    [Space] public OrbSwitch orbSwitchLeft;
    public OrbSwitch orbSwitchRight;
    public LookAt lookAtLeft;
    public LookAt lookAtRight;
    [Space] public CameraShakeTest cameraShake;
    [Space] public Transform door1HatchLeft;
    public Transform door1HatchRight;
    [Space] public Collider hatch1Collider;
    public Collider hatch2Collider;
    [Space] public Transform door2HatchLeft;
    public Transform door2HatchRight;
    public AnimationCurve closeHatchCurve;
    [Space] public RumbleSettings rumbleRotate;
    public RumbleSettings rumbleCloseImpact;
    public RumbleSettings rumbleWallImpact;
    [Header("---- Audio ----")] public AudioSourceController audMove;

    private bool isAudMovePlaying;
    private AudioParameter paramSpeed;
    [Space] public UniverseEvent evtDoor1ReverseDirection;
    public UniverseEvent evtDoor1HatchOpen;
    public UniverseEvent evtDoor1HatchClose;
    public UniverseEvent evtDoor2ReverseDirection;
    public UniverseEvent evtDoor2HatchOpen;
    public UniverseEvent evtDoor2HatchClose;
    private float door1StartRot;
    private float door2StartRot;
    private Vector3 door1HatchLeftStartRot;
    private Vector3 door1HatchRightStartRot;
    private Vector3 door2HatchLeftStartRot;
    private Vector3 door2HatchRightStartRot;
    private bool leftSwitchActive;
    private bool rightSwitchActive;
    private float frac1;
    private float frac2;
    [Space] public float openTime = 2.5f;
    public float rotationAngleAmounts = 10f;
    public float gapBackAngle = 1.5f;
    public float gapFrontAngle = 1.5f;
    /// <summary>
    /// This is the combined per-frame door movement that maps to a speed parameter of 1.
    /// </summary>
    private readonly float maxAudFracDelta = 0.01f;
    /// <summary>
    /// +1 heads for frac 1 and -1 heads for frac 0; the sign flips at each end.
    /// </summary>
    private float moveSign1 = 1f;
    private float speedScaler1;
    private float moveSign2 = 1f;
    private float speedScaler2;
    private bool hatch1Open = true;
    private bool hatch2Open = true;
    private float hatch1OpenFrac = 1f;
    private float hatch2OpenFrac = 1f;
    /// <summary>
    /// -1 means no rumble stop is pending for that hatch.
    /// </summary>
    private float hatch1OpenTime = -1f;
    private float hatch2OpenTime = -1f;
    private float prevhatch1OpenFrac;
    private float prevhatch2OpenFrac;
    private float timeHatch1Closed;
    private float timeHatch2Closed;
}
