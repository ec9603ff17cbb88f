/*
 * Runs a container's trip from a tower to a landing point as a per-frame state machine. The player
 * entering the prepare trigger starts Expand, and entering the activate trigger starts Wake, which
 * lifts the carrier and collapses the tower partway through. Move follows movePath and then hovers
 * until the player is near the landing point, PreLand opens the aperture, Land drops the carrier,
 * and Open leads to Complete. A sine wave bobs the height during the flight, and an optional
 * tumble spins the orb switch. LoadFinished skips straight to the finished layout.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class ContainerCarrier : MonoBehaviour
{
    public GuidReference activateTrigger_ref;

    public GuidReference prepareTrigger_ref;

    public Animator towerAnimator;

    public Animator apertureAnimator;

    [Space(10f)]
    public Transform carrier;

    public OrbSwitchForLiftAnimation orbSwitch;

    [Space(10f)]
    public float wakeDuration;

    public AnimationCurve wakeCurve;

    public float moveDuration;

    public AnimationCurve moveCurve;

    public SmoothPath movePath;

    [Space(10f)]
    public bool moveTumble;

    public Collider apertureCollider;

    [Space(10f)]
    public Transform landTarget;

    public float landDuration;

    public AnimationCurve landCurve;

    public RumbleSettings rumbleLand;

    public ParticleSystem landParticles;

    [Header("Audio")]
    public AudioSourceController audContainerPre;

    public AudioSourceController audContainerFly;

    public AudioSourceController audPillarRetract;

    public AudioSourceController audContainerLand;

    public AudioSourceController audAppertureOpen;

    public AudioFlyingContainerAttenOffset audAttenuationMirror;

    /// <summary>
    /// Seconds spent in the current state; reset by each Set method that uses it.
    /// </summary>
    private float stateTimer;

    private float delayTimer;

    private float tumbleTimer;

    private Vector3 wakeStart;

    private Vector3 landStart;

    private Vector3 landEnd;

    private Quaternion tumbleStartRotation;

    /// <summary>
    /// Base altitude reached at the end of Wake, which Move and PreLand keep.
    /// </summary>
    private float height;

    private float waveOffset;

    private float waveTimer;

    private float apertureSize;

    [Space(10f)]
    public float moveStartDelay = 0.5f;

    /// <summary>
    /// Fraction of Wake progress at which the tower collapse fires, once.
    /// </summary>
    public float collapseFraction = 0.5f;

    public int moveTumbleX = 3;

    public int moveTumbleY = 3;

    public int moveTumbleZ = 4;

    [Space(10f)]
    public float landDelay = 1f;

    public float apertureOpenDuration = 0.4f;

    public float apertureOpenDelay = 0.2f;

    [Space(5f)]
    public float waveFrequency = 2f;

    public float waveHeight = 2f;

    public float playerLandDistance = 6f;

    private bool firstUpdate = true;

    private static int _towerCollapseTriggerAnim = Animator.StringToHash("_collapse");

    private static int _towerExpandAnim = Animator.StringToHash("Expand");

    private static int _action = Animator.StringToHash("Action");

    /// <summary>
    /// Starts as Unknown, which Update ignores until Start sets Idle.
    /// </summary>
    private State state;

    private enum State
    {
        Unknown,
        Idle,
        Expand,
        Wake,
        Move,
        PreLand,
        Land,
        Open,
        Complete
    }

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void Start()
    {
        towerAnimator.keepAnimatorStateOnDisable = true;
        if ((bool)apertureAnimator)
        {
            apertureAnimator.keepAnimatorStateOnDisable = true;
            // Poses the aperture at normalized time 1, the pose PreLand starts from, and hides its
            // collider until PreLand.
            apertureAnimator.CrossFade(_action, 0f, 0, 1f);
            apertureCollider.gameObject.SetActive(value: false);
        }
        if ((bool)apertureCollider)
        {
            apertureSize = apertureCollider.transform.localScale.x;
        }
        if ((bool)activateTrigger_ref.gameObject)
        {
            activateTrigger_ref.gameObject.GetComponent<CollisionEvents>().OnTriggerEnterEvent += WakeTriggerEnter;
        }
        if ((bool)prepareTrigger_ref.gameObject)
        {
            prepareTrigger_ref.gameObject.GetComponent<CollisionEvents>().OnTriggerEnterEvent += PrepareTriggerEnter;
        }
        SetIdleState();
    }

    private void OnDestroy()
    {
        if ((bool)activateTrigger_ref.gameObject)
        {
            activateTrigger_ref.gameObject.GetComponent<CollisionEvents>().OnTriggerEnterEvent -= WakeTriggerEnter;
        }
        if ((bool)prepareTrigger_ref.gameObject)
        {
            prepareTrigger_ref.gameObject.GetComponent<CollisionEvents>().OnTriggerEnterEvent -= PrepareTriggerEnter;
        }
    }

    /// <summary>
    /// Snaps to the end layout without flying; Complete makes Update do nothing.
    /// </summary>
    public void LoadFinished()
    {
        carrier.position = landTarget.position;
        towerAnimator.SetTrigger(_towerCollapseTriggerAnim);
        orbSwitch.Open();
        state = State.Complete;
        apertureAnimator.Play("End");
    }

    private void SetIdleState()
    {
        orbSwitch.Close();
        state = State.Idle;
    }

    private void IdleState()
    {
    }

    private void SetExpandState()
    {
        towerAnimator.Play(_towerExpandAnim);
        state = State.Expand;
        if ((bool)audAttenuationMirror)
        {
            audAttenuationMirror.SetOffsetAndPlay();
        }
        Audio.Play(audContainerPre, this);
    }

    private void ExpandState()
    {
    }

    private void SetWakeState()
    {
        stateTimer = 0f;
        tumbleTimer = 0f;
        wakeStart = carrier.position;
        waveTimer = 0f;
        tumbleStartRotation = orbSwitch.transform.localRotation;
        state = State.Wake;
        Audio.Play(audContainerFly, this);
    }

    private void WakeState()
    {
        // Progress is taken before advancing so the collapse fires only on the frame it crosses
        // collapseFraction: with wakeDuration 2 and fraction 0.5, the frame moving stateTimer from
        // 0.98 to 1.01 fires it.
        float previousProgress = stateTimer / wakeDuration;
        stateTimer += Time.deltaTime;
        UpdateWave();
        float progress = stateTimer / wakeDuration;
        // The curve value is added to the start y as a height offset.
        height = wakeStart.y + wakeCurve.Evaluate(progress);
        Vector3 position = wakeStart;
        position.y = height + waveOffset;
        carrier.position = position;
        if (moveTumble)
        {
            UpdateTumble();
        }
        if (progress >= collapseFraction && previousProgress < collapseFraction)
        {
            towerAnimator.SetTrigger(_towerCollapseTriggerAnim);
        }
        if (progress >= 1f)
        {
            SetMoveState();
        }
    }

    private void SetMoveState()
    {
        stateTimer = 0f;
        delayTimer = 0f;
        // The landing point is captured here, at the start of Move.
        landEnd = landTarget.position;
        state = State.Move;
        Audio.Play(audPillarRetract, this);
    }

    private void MoveState()
    {
        UpdateWave();
        // The carrier waits at the path start until moveStartDelay passes, still bobbing.
        if (delayTimer < moveStartDelay)
        {
            delayTimer += Time.deltaTime;
        }
        else
        {
            stateTimer += Time.deltaTime;
        }
        float progress = stateTimer / moveDuration;
        float t = moveCurve.Evaluate(progress);
        Vector3 position = movePath.GetPosition(t);
        // The path's height is replaced by the Wake altitude plus the wave.
        position.y = height + waveOffset;
        carrier.position = position;
        if (moveTumble)
        {
            UpdateTumble();
        }
        // Once the path ends, the state waits until the player is within playerLandDistance,
        // measured horizontally.
        if (progress >= 1f && Vector3Extensions.DistanceFlat(Globals.player.transform.position, landEnd) < playerLandDistance)
        {
            SetPreLandState();
        }
    }

    private void SetPreLandState()
    {
        stateTimer = 0f;
        // The collider starts with zero width and depth, so it grows from nothing.
        apertureCollider.transform.localScale = new Vector3(0f, apertureSize, 0f);
        apertureCollider.gameObject.SetActive(value: true);
        state = State.PreLand;
        if ((bool)audAppertureOpen)
        {
            Audio.Play(audAppertureOpen, this);
        }
    }

    private void PreLandState()
    {
        stateTimer += Time.deltaTime;
        UpdateWave();
        Vector3 position = carrier.position;
        position.y = height + waveOffset;
        carrier.position = position;
        // The arguments are reversed, so value stays 1 until apertureOpenDelay and falls to 0 by
        // delay plus duration; with 0.2 and 0.4, stateTimer 0.4 gives 0.5, a half-width collider
        // and the animation at time 0.5.
        float value = Mathf.InverseLerp(apertureOpenDelay + apertureOpenDuration, apertureOpenDelay, stateTimer);
        Vector3 localScale = Vector3.one * (apertureSize * (1f - value));
        localScale.y = apertureSize;
        apertureCollider.transform.localScale = localScale;
        apertureAnimator.CrossFade(_action, 0f, 0, value);
        if (moveTumble)
        {
            UpdateTumble();
        }
        // With the defaults, landing starts at 1 s, after the aperture is fully open at 0.6 s.
        if (stateTimer > landDelay)
        {
            SetLandState();
        }
    }

    private void SetLandState()
    {
        stateTimer = 0f;
        // The drop starts from wherever the bob left the carrier.
        landStart = carrier.position;
        state = State.Land;
        Audio.Stop(audContainerFly, this);
        if ((bool)audAttenuationMirror)
        {
            audAttenuationMirror.StopSpatializing();
        }
        if ((bool)audContainerLand)
        {
            Audio.Play(audContainerLand, this);
        }
    }

    private void LandState()
    {
        stateTimer += Time.deltaTime;
        float progress = stateTimer / landDuration;
        float t = landCurve.Evaluate(progress);
        // The unclamped lerp lets landCurve overshoot past the target.
        carrier.position = Vector3.LerpUnclamped(landStart, landEnd, t);
        if (moveTumble)
        {
            UpdateTumble();
        }
        if (progress >= 1f)
        {
            RumbleManager.Rumble(rumbleLand, landTarget.gameObject);
            if (landParticles != null)
            {
                landParticles.Play(withChildren: true);
            }
            SetOpenState();
        }
    }

    private void SetOpenState()
    {
        orbSwitch.Open();
        stateTimer = 0f;
        state = State.Open;
    }

    private void OpenState()
    {
        stateTimer += Time.deltaTime;
        // The aperture collider is hidden 0.2 s after the switch opens.
        if (stateTimer > 0.2f)
        {
            apertureCollider.gameObject.SetActive(value: false);
            state = State.Complete;
        }
    }

    private void UpdateTumble()
    {
        tumbleTimer += Time.deltaTime;
        // The tumble spans the planned flight time; time spent waiting for the player is not
        // included, and after max the rotation holds at t = 1.
        float max = wakeDuration + moveStartDelay + moveDuration + landDelay + landDuration;
        float t = Mathf.InverseLerp(0f, max, tumbleTimer);
        t = EaseInOutSine(t);
        // Whole turns per axis mean t = 1 returns to the start rotation, for example 3, 3 and 4
        // turns.
        orbSwitch.transform.localRotation = tumbleStartRotation * Quaternion.Euler(360f * moveTumbleX * t, 360f * moveTumbleY * t, 360f * moveTumbleZ * t);
    }

    private void Update()
    {
        // Unknown and Complete have no case, so nothing runs in them.
        switch (state)
        {
            case State.Idle:
                IdleState();
                break;
            case State.Expand:
                ExpandState();
                break;
            case State.Wake:
                WakeState();
                break;
            case State.Move:
                MoveState();
                break;
            case State.PreLand:
                PreLandState();
                break;
            case State.Land:
                LandState();
                break;
            case State.Open:
                OpenState();
                break;
        }
    }

    private void UpdateWave()
    {
        waveTimer += Time.deltaTime;
        // Frequency 2 gives a period of about 3.14 s, swinging ±waveHeight.
        waveOffset = Mathf.Sin(waveTimer * waveFrequency) * waveHeight;
    }

    private void WakeTriggerEnter(Collider collider)
    {
        // The activate trigger counts only after the prepare trigger has started Expand.
        if (state == State.Expand && collider == Globals.player.collider)
        {
            SetWakeState();
        }
    }

    private void PrepareTriggerEnter(Collider collider)
    {
        if (state == State.Idle && collider == Globals.player.collider)
        {
            SetExpandState();
        }
    }

    private static float EaseInOutSine(float x)
    {
        // Eases 0→0, 0.5→0.5 and 1→1, slow at both ends.
        return (0f - (Mathf.Cos((float)Math.PI * x) - 1f)) / 2f;
    }
}
