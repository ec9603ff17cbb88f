/*
 * Drives one amber pod through a sequence of states: it sits in a dispenser, is released when the
 * player touches a trigger, flies along a smooth path, is pulled into a gun, and finally dashes
 * upward and stops updating. Update advances a shared stateTimer and runs the motion for the
 * current state. LateUpdate overrides the position while idle or opening, so the pod follows the
 * dispenser's animated dummy. Start registers the pod with an arena launcher found through a GUID
 * reference; MoveIntoGun and LaunchFromGun move it into the later states from outside, and
 * SetPaused slows or resumes the path flight.
 */
using Gameplay.Bosses.Bullet;
using UnityEngine;
using UnityEngine.Serialization;

public class Bullet_AmberPod : MonoBehaviour
{
    public int index;
    public float flyTime = 30f;
    public AnimationCurve dashAnimCurve;
    public SmoothPath smoothPath;
    public AnimationCurve flyAnimCurve;
    public AnimationCurve moveIntoGunCurve;
    public CollisionEvents allowFlyPathTrigger;
    public float delay;
    public GuidReference bossBulletArenaLauncher_ref;
    public CollisionEvents trigger;
    public Transform amberTransform;
    public LookAt lookAt;

    BossBulletArenaLauncher bossBulletArenaLauncher;
    public GuidReference gunTargetTransform_ref;
    Vector3 moveIntoGunStartPos;
    public Animator gunTargetAnimator { get; private set; }
    Vector3 randomStartRot;
    public Transform dispenserDummyAmberTransform;
    public Animator dispenserAnimator;

    float flyFrac;

    bool allowFlyPath;
    Vector3 startDashPos;
    public bool hasFinishedFlying { get; private set; }

    enum MyState { idle, opening, keyFlyPath, moveIntoGun, dashAwayAndFlyToArena, finished }
    MyState myState;
    Vector3 amberPodTop_StartPos;
    /// <summary>
    /// Seconds spent in the current state. Entering a state resets it; opening resets it to -delay,
    /// and in keyFlyPath it advances scaled by pauseScale.
    /// </summary>
    float stateTimer;
    const float amberStartScale = 2.3f;

    [FormerlySerializedAs("audMoveIntoLauncher")]
    [Header("Audio")]
    public AudioSourceController audMoveIntoGun;
    public AudioSourceController audLaunchFromGun;
    public AudioSourceController audAmberPod;
    AudioParameter paramAmberPodspeed;
    Vector3 _positionLastFrame;
    bool _amberPodMoving;

    int _animID_dispenserOpen = Animator.StringToHash("Open");
    /// <summary>
    /// Multiplier on time along the fly path. UpdateKeyFlyPath eases it toward 0 while paused and
    /// back toward 1 otherwise.
    /// </summary>
    float pauseScale = 1;
    bool isPaused;
    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }
    void Start()
    {
        dispenserAnimator.keepAnimatorStateOnDisable = true;
        
        if (lookAt != null)
            lookAt.gameObject.SetActive(false);

        myState = MyState.idle;
        trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
        allowFlyPathTrigger.OnTriggerEnterEvent += AllowFlyPathTrigger_OnTriggerEnterEvent;

        bossBulletArenaLauncher = bossBulletArenaLauncher_ref.gameObject.GetComponentNoAlloc<BossBulletArenaLauncher>();
        
        gunTargetAnimator = gunTargetTransform_ref.gameObject.GetComponent<Animator>();

        // Hands this pod to the launcher resolved above, so both GUID references must resolve by
        // the time Start runs.
        bossBulletArenaLauncher.AddKeyAmberPod(this);

        // Random per-pod offset added to the spin in Update, so pods spawned together don't rotate
        // in lockstep.
        randomStartRot = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));

        paramAmberPodspeed = new AudioParameter(audAmberPod, "speed", this);
    }
    public void SetLoad_ReadyToMoveIntoGun()
    {
        flyFrac = 1;
        // flyFrac is recomputed from stateTimer every frame, so the timer is pushed far past
        // flyTime to keep the recomputed value clamped at 1. With the default flyTime of 30,
        // InverseLerp(0, 30, 100) gives 1, and hasFinishedFlying turns true on the next update.
        stateTimer = 100;
        myState = MyState.keyFlyPath;
    }
    public void SetLoad_Finished()
    {
        myState = MyState.finished;
    }
    
    void AllowFlyPathTrigger_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            // allowFlyPath gates the switch from opening to keyFlyPath in LateUpdate.
            allowFlyPath = true;
            amberTransform.GetComponent<AmberWobble>().frac = .1f;
        }
    }
    void Trigger_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            // Only an idle pod responds, so touching the trigger again after the release does
            // nothing.
            if (myState == MyState.idle)
            {
                myState = MyState.opening;
                // The negative start makes the opening state wait delay seconds before Update
                // plays the dispenser animation.
                stateTimer = -delay;
                if (lookAt != null)
                    lookAt.gameObject.SetActive(true);
                Audio.Play(audAmberPod, this);
                _amberPodMoving = true;
            }
        }
    }
    public bool IsMovingIntoGun()
    {
        return myState == MyState.moveIntoGun;
    }
    public void MoveIntoGun()
    {
        Audio.Play(audMoveIntoGun, this);
        myState = MyState.moveIntoGun;
        stateTimer = 0;
        moveIntoGunStartPos = amberTransform.position;

        gunTargetAnimator.Play("Awaken");
        Audio.Stop(audAmberPod, this);
        _amberPodMoving = false;

    }
    public void LaunchFromGun()
    {
        // Calls made after the dash has begun are ignored, so repeated launches don't reset
        // startDashPos, the timer or the launch sound.
        if (myState == MyState.dashAwayAndFlyToArena || myState == MyState.finished)
            return;

        Audio.Play(audLaunchFromGun, this);
        myState = MyState.dashAwayAndFlyToArena;
        startDashPos = amberTransform.position;
        stateTimer = 0;

        gunTargetAnimator.Play("Launch");
    }
    public bool StartedLaunchSequence()
    {
        return myState == MyState.dashAwayAndFlyToArena;
    }
    public bool StartedMoveIntoGun()
    {
        return myState == MyState.moveIntoGun;
    }

    public void SetPaused(bool b)
    {
        isPaused = b;
    }
    public float GetFlyFrac()
    {
        return flyFrac;
    }

    void UpdateKeyFlyPath()
    {
        if (smoothPath == null)
            return;

        // Raw fraction of flyTime elapsed, clamped to 0..1. For example, flyTime 30 and stateTimer
        // 15 give 0.5 before flyAnimCurve reshapes it.
        flyFrac = Mathf.InverseLerp(0f, flyTime, stateTimer);

        // pauseScale falls at 0.4 per second, about 2.5 s from full speed to a stop, and rises at
        // 0.8 per second, about 1.25 s, so pausing and resuming are gradual.
        if (isPaused)
        {
            pauseScale = Mathf.MoveTowards(pauseScale, 0, Time.deltaTime * 0.4f);
        }
        else
        {
            pauseScale = Mathf.MoveTowards(pauseScale, 1, Time.deltaTime * 0.8f);
        }



        flyFrac = flyAnimCurve.Evaluate(flyFrac);

        amberTransform.position = smoothPath.GetPosition(flyFrac);

        // Vertical bob of ±0.33 units; index shifts the phase so neighbouring pods bob out of
        // step.
        amberTransform.position += new Vector3(0, Mathf.Sin(Time.time * 2 + index / 4f) * 0.33f, 0);

        // Shrinks from amberStartScale (2.3) at the path start to 2.02 at the end.
        amberTransform.localScale = Vector3.one * Mathf.Lerp(amberStartScale, 2.02f, flyFrac);

        if (flyFrac > 0.5f)
        {
            if (lookAt != null && lookAt.isActive == true)
            {
                lookAt.DeactivateLookAt();
            }
        }

        if (flyFrac >= 1)
        {
            hasFinishedFlying = true;
        }
    }

    void UpdateDashAwayAndFlyToArena()
    {
        // The input stays at 0 for the first second and reaches 1 at five seconds. For example,
        // stateTimer 3 gives 0.5 before dashAnimCurve.
        float frac = Mathf.InverseLerp(1, 5f, stateTimer);
        frac = dashAnimCurve.Evaluate(frac);
        amberTransform.position = Vector3.Lerp(startDashPos, startDashPos + Vector3.up * 100, frac);

        if (frac >= 1)
        {
            myState = MyState.finished;
            // Disabling the component stops Update and LateUpdate, so the pod freezes where the
            // dash ended.
            enabled = false;
        }
    }

    void Update()
    {
        // Only the path flight is scaled by pauseScale; every other state uses plain frame time.
        if (myState == MyState.keyFlyPath)
            stateTimer += Time.deltaTime * pauseScale;
        else
            stateTimer += Time.deltaTime;



        switch (myState)
        {
            case MyState.opening:
            {
                if (stateTimer >= 0)
                {
                    // The open animation is played only when it isn't already the current state,
                    // so it starts once instead of restarting every frame.
                    if (dispenserAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != _animID_dispenserOpen)
                    {
                        dispenserAnimator.Play(_animID_dispenserOpen);
                    }
                }
                break;
            }
            case MyState.moveIntoGun:
            {
                // The curve is evaluated on raw elapsed seconds, so its time axis sets how long
                // the pull into the gun takes. The end point tracks the gun target's current
                // position.
                amberTransform.position = Vector3.Lerp(moveIntoGunStartPos, gunTargetAnimator.transform.position, moveIntoGunCurve.Evaluate(stateTimer));
                break;
            }
            case MyState.keyFlyPath:
                UpdateKeyFlyPath();
                break;
            case MyState.dashAwayAndFlyToArena:
                UpdateDashAwayAndFlyToArena();
                break;
            case MyState.idle:
            case MyState.finished:
                break;
        }


        // The y and z angles spin at 60 and 80 degrees per second, while the x term only ranges
        // from -1 to 1 degree, all offset by randomStartRot.
        amberTransform.rotation = Quaternion.Euler(new Vector3(Mathf.Sin(Time.time * -50), Time.time * 60, Time.time * 80) + randomStartRot);
        
        if (_amberPodMoving && audAmberPod)
        {
            // Distance moved since the last sample times deltaTime times 1000; for example, 0.1
            // units at a deltaTime of 0.016 gives 1.6. It is only sampled between the release and
            // MoveIntoGun.
            var speed2 = Vector3.Distance(amberTransform.position, _positionLastFrame) * Time.deltaTime * 1000;
            paramAmberPodspeed.Set(speed2);
            _positionLastFrame = amberTransform.position;
        }
    }

    void LateUpdate()
    {
        switch (myState)
        {
            case MyState.idle:
            {
                amberTransform.position = dispenserDummyAmberTransform.position;
                amberTransform.localScale = Vector3.one * amberStartScale;
                break;
            }
            case MyState.opening:
            {
                var animState = dispenserAnimator.GetCurrentAnimatorStateInfo(0);
                // Until the Animator reports the Open state, the pod keeps its previous position.
                if (animState.shortNameHash == _animID_dispenserOpen)
                {
                    // Over the last 30% of the open animation the pod travels from the dummy to
                    // the path start. For example, normalizedTime 0.85 gives frac2 0.5, which puts
                    // the pod halfway.
                    float frac2 = Mathf.InverseLerp(0.7f, 1, animState.normalizedTime);
                    amberTransform.position = Vector3.Lerp(dispenserDummyAmberTransform.position, smoothPath.GetPosition(0), frac2);
                    if (animState.normalizedTime >= 1)
                    {
                        // The flight starts only after the animation has finished and the player
                        // has also hit allowFlyPathTrigger; until then the pod waits at the path
                        // start, bobbing.
                        if (allowFlyPath)
                        {
                            myState = MyState.keyFlyPath;
                            stateTimer = 0;
                        }
                    }

                    float addSineW = Mathf.Sin(Time.time * 2 + index / 4f) * 0.33f;
                    // The bob fades in with frac2, so it is at full strength when UpdateKeyFlyPath
                    // takes over.
                    amberTransform.position += new Vector3(0, addSineW, 0) * frac2;
                }

                amberTransform.localScale = Vector3.one * amberStartScale;

                break;
            }
        }
    }
}
