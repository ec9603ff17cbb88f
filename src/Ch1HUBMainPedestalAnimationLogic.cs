/*
 * Runs a pedestal's opening sequence as a per-frame state machine that moves from idle to opening,
 * then to openOrbSwitches, then to finished. In idle it watches the first orb switch's container
 * and, if assigned, the second and third. It lights one strip per filled container and starts
 * opening once every required container holds an orb fully in place. Opening advances a timer
 * scaled by speedScale and by a smoothed _currentSpeed that eases to zero while paused, fires the
 * animator's open trigger after one timer second, then hands over to reopening the switch covers
 * and disabling cables and listed objects. Each frame UpdateCameraLock also blends a custom camera
 * target toward the pedestal and releases it once the player carries or places an orb, and the
 * occlusion fade ramps down after the cover opens. SetLoad_Finished jumps straight to the finished
 * end state.
 */
using System;
using UnityEngine;

public class Ch1HUBMainPedestalAnimationLogic : MonoBehaviour
{
    /// <summary>
    /// Parameter names are hashed once so the per-frame SetFloat and SetTrigger calls skip string
    /// lookups.
    /// </summary>
    private readonly int _Open = Animator.StringToHash("_OpenCover");
    private readonly int _MoveUp = Animator.StringToHash("_MoveUp");
    private readonly int _MoveClampsUp = Animator.StringToHash("_MoveClampsUp");
    private readonly int _OpenIris = Animator.StringToHash("_OpenIris");
    private readonly int _SpeedScale = Animator.StringToHash("_SpeedScale");
    private readonly int _LoadFinished = Animator.StringToHash("_LoadFinished");
    /// <summary>
    /// openOrbSwitchesDelay and disableCablesDelay are measured in plain seconds from the start of
    /// the openOrbSwitches state, because that state restarts timer at zero and adds unscaled
    /// deltaTime.
    /// </summary>
    public float openOrbSwitchesDelay = 1f;
    /// <summary>
    /// Only matters when waitForOrbPlaced is set; it caps how long opening waits for an orb in the
    /// pedestal's container.
    /// </summary>
    public float openOrbSwitchesTimeout = 11.5f;
    public float disableCablesDelay = 1.33f;
    /// <summary>
    /// orbContainerReadyTime, toggleColliderTime and openOrbSwitchesTime are compared against the
    /// opening timer, which runs faster than real time after its first second when speedScale is
    /// above 1.
    /// </summary>
    public float orbContainerReadyTime = 7f;
    public float toggleColliderTime = 7.5f;
    public float openOrbSwitchesTime = 7.5f;
    /// <summary>
    /// Picks the audio and rumble variants. Above 1.1 the normal-speed cover audio is used, and
    /// above 1 the fast rumble is used.
    /// </summary>
    public float speedScale = 1f;
    public Collider coll;
    public LookAt lookAtTrigger;
    public Animator pedestalAnimator;
    public Animator pedestalAnimator_extra;
    public GameObject[] objectsToDisableWhenPortalUp;
    public GameObject[] objectsToDisableWhenFullyOpen;
    public GameObject pedestalWithLogic;
    public OrbSwitchForLiftAnimation orbSwitchWithCover;
    public OrbSwitchForLiftAnimation orbSwitchWithCover2;
    public OrbSwitchForLiftAnimation orbSwitchWithCover3;
    public CustomCam_Ch1MainHubRoom customCam;

    /// <summary>
    /// When set, opening holds past openOrbSwitchesTime until the pedestal's own orb container has
    /// an orb fully in place or the timer passes openOrbSwitchesTimeout.
    /// </summary>
    [Space] public bool waitForOrbPlaced;

    [Header("Particles")] public ParticleSystem openParticles;

    [Header("Audio")]
    public UniverseEvent evtOpen;
    public UniverseEvent evtStop;
    public UniverseEvent evtStripTopOn;
    public UniverseEvent evtStripTopOff;
    public UniverseEvent evtStripBottomOn;
    public UniverseEvent evtStripBottomOff;

    public UniverseEvent evtPauseOpening;
    public UniverseEvent evtResumeOpening;
    /// <summary>
    /// Set by HandleStrips whenever a strip lights. UpdateIdle checks it before HandleStrips runs,
    /// so it plays the access-denied sound on the frame after an orb lands, if that orb didn't
    /// complete the set.
    /// </summary>
    private bool orbPlacedLastFrame;
    /// <summary>
    /// Copied from warpPedestal when opening starts, and checked before the strip sounds it guards.
    /// </summary>
    private bool dontPlayStripSound;
    public OrbCable orbCable1;
    public OrbCable orbCable2;
    public Transform customCameraTarget;
    public WarpPedestal warpPedestal;
    /// <summary>
    /// Lets removing the first orb pause the opening, but only while the timer is under 5.
    /// </summary>
    public bool canPauseOpening = false;

    public MyState myState = MyState.idle;
    private float timer;

    private float colliderTimer;
    private bool openAnimationTriggered;
    private bool orbContainerReady;
    private bool coversOpened;
    private bool customCameraActive;
    /// <summary>
    /// Lock blend in 0..1, passed through lockCamCurve to scale how far the camera target is pulled
    /// toward the pedestal.
    /// </summary>
    private float lockFrac;
    /// <summary>
    /// Reset to 0 every frame while the lock is active, so the release rate in UpdateCameraLock
    /// eases in over the following 2 seconds.
    /// </summary>
    private float timeCameraLockInactive = 1000;
    public AnimationCurve lockCamCurve;
    private bool strip1Active;
    private bool strip2Active;
    private bool strip3Active;
    private bool isDisablingCustomCam;
    /// <summary>
    /// Playback multiplier in 0..1 that eases toward 0 while paused and toward 1 otherwise at one
    /// unit per second, so a full stop or restart takes one second.
    /// </summary>
    private float _currentSpeed = 1f;
    private float occlusionLightIntensity;
    private bool occlusionLightFadeOn;
    private float occlusionLightFadeTime;
    private bool _isPaused; // Paused meaning not animating

    //Sound
    private AudioSourceController openAudRef;
    private AudioParameter paramOpenSpeed;

    [Header("Debug Stuff")]
    public bool debugStartOpen;
    public event Action OnOpenCover;

    public event Action OnLoadFinished;

    private void Start()
    {
        // Keeps the animator's pose if the object is disabled and re-enabled, so a finished
        // pedestal doesn't snap back to its closed pose.
        pedestalAnimator.keepAnimatorStateOnDisable = true;

        if (lookAtTrigger)
        {
            lookAtTrigger.DeactivateLookAt();
        }

        if (pedestalAnimator_extra)
        {
            pedestalAnimator_extra.keepAnimatorStateOnDisable = true;
        }

        // A state of finished set in the inspector is kept as is.
        if (myState != MyState.finished)
        {
            SetIdleState();
        }

        // Reaches the end state right away, but uses the open trigger rather than the
        // load-finished trigger, and also disables the portal-up objects.
        if (debugStartOpen)
        {
            pedestalAnimator.SetFloat(_SpeedScale, speedScale);
            pedestalAnimator.SetTrigger(_Open);
            occlusionLightFadeOn = true;
            occlusionLightFadeTime = Time.time;
            OnOpenCover?.Invoke();

            foreach (GameObject go in objectsToDisableWhenPortalUp)
            {
                go.SetActive(false);
            }

            if (warpPedestal.cover)
            {
                warpPedestal.cover.SetActive(false);
            }

            if (objectsToDisableWhenFullyOpen != null)
                for (int i = 0, size = objectsToDisableWhenFullyOpen.Length; i < size; i++)
                {
                    objectsToDisableWhenFullyOpen[i].SetActive(false);
                }

            coll.isTrigger = true;
            myState = MyState.finished;
        }

        // The audio source is chosen once here. Changing speedScale later doesn't switch it,
        // though it still changes the opening speed. For example, speedScale 1.5 selects the
        // normal clip.
        if (IsSlow())
        {
            openAudRef = warpPedestal.evtCoverOpenSlow.GetComponent<AudioSourceController>();
        }
        else
        {
            openAudRef = warpPedestal.evtCoverOpenNormal.GetComponent<AudioSourceController>();
        }
        // UpdateOpening writes _currentSpeed to this parameter, so the opening sound slows with
        // the animation.
        paramOpenSpeed = new AudioParameter(openAudRef, "current_speed", this);
    }

    /// <summary>
    /// Jumps straight to the finished state without the timed sequence. The animators get the
    /// load-finished trigger, the collider becomes a trigger, the cover and listed objects are
    /// hidden, the cables are disabled, and the occlusion fade is set to 0 at once instead of
    /// ramping.
    /// </summary>
    public void SetLoad_Finished()
    {
        pedestalAnimator.SetTrigger(_LoadFinished);
        if (pedestalAnimator_extra)
        {
            pedestalAnimator_extra.SetTrigger(_LoadFinished);
        }

        coll.isTrigger = true;
        if (warpPedestal.cover)
        {
            warpPedestal.cover.SetActive(false);
        }

        if (objectsToDisableWhenFullyOpen != null)
            for (int i = 0, size = objectsToDisableWhenFullyOpen.Length; i < size; i++)
            {
                objectsToDisableWhenFullyOpen[i].SetActive(false);
            }

        myState = MyState.finished;

        if (orbCable1)
        {
            orbCable1.DisableCable();
        }

        if (orbCable2)
        {
            orbCable2.DisableCable();
        }

        OnLoadFinished?.Invoke();

        if (warpPedestal.occlusion)
            warpPedestal.occlusion.fade = 0.0f;
    }

    private void UpdateCameraLock()
    {
        if (customCameraActive)
        {
            timeCameraLockInactive = 0;
            // Rises at 0.15 per second, so a full lock takes about 6.7 seconds.
            lockFrac = Mathf.MoveTowards(lockFrac, 1, Time.deltaTime * 0.15f);
            OrbContainer orbContainer = warpPedestal.GetOrbContainer();
            bool orbPlaced = orbContainer && orbContainer.GetOrb() && orbContainer.OrbFullyInPlace();
            // Carrying an orb, or having one fully placed in the pedestal's container, starts the
            // release.
            if (Globals.player.GetCarriedOrb() || orbPlaced)
            {
                customCameraActive = false;
                isDisablingCustomCam = true;
            }
        }

        if (!customCameraActive && isDisablingCustomCam)
        {
            timeCameraLockInactive += Time.deltaTime;
            // Maps squared speed 4..36 (speed 2 to 6) to 0..1. At speed 4, sqrMagnitude 16 gives
            // 0.375 and lockSpeed 0.15 + 0.15 × 0.375 ≈ 0.206, so a moving player releases the
            // lock faster.
            float velFrac = Mathf.InverseLerp(4, 36, Globals.player.GetVelocity().sqrMagnitude);

            if (warpPedestal.IsCharging())
            {
                // Deliberately outside 0..1: charging gives lockSpeed 0.45, triple the base rate.
                velFrac = 2;
            }

            float lockSpeed = 0.15f + 0.15f * velFrac;
            // The rate is scaled by InverseLerp(0, 2, timeCameraLockInactive), which ramps from
            // zero to full over 2 seconds. A negative start value holds it at zero a little
            // longer.
            lockFrac = Mathf.MoveTowards(lockFrac, 0, Time.deltaTime * lockSpeed *
                                                       Mathf.InverseLerp(0, 2, timeCameraLockInactive));

            // An active warp-in drops the lock immediately.
            if (Globals.warpManager.IsWarpINActive())
            {
                lockFrac = 0;
            }

            // Once fully released, the camera goes back to the pedestal's grabbed target, or to
            // none, and the pedestal's own camera logic is re-enabled.
            if (lockFrac <= 0)
            {
                isDisablingCustomCam = false;
                if (warpPedestal.GetCameraTargetGrabbed())
                {
                    Globals.cameraScript.SetCameraTarget(warpPedestal.customCameraTarget);
                }
                else
                {
                    Globals.cameraScript.SetCameraTarget(null);
                }

                warpPedestal.SetCustomCameraLogicEnabled(true);
            }
        }

        // Only positions the target while the camera is actually following it.
        if (Globals.cameraScript.target == customCameraTarget)
        {
            Vector3 camTargetPos = Globals.player.transform.position;
            if (warpPedestal.GetCameraTargetGrabbed())
                camTargetPos = warpPedestal.customCameraTarget.position;

            // Horizontal offset from the followed point to the pedestal. Height is ignored.
            Vector3 zonePosToPlayerDelta = warpPedestal.transform.position - camTargetPos;
            zonePosToPlayerDelta.y = 0;
            // Straying more than 18 units once the lock has passed 0.4 breaks it. The value -0.2
            // delays the release ramp by 0.2 seconds.
            if (customCameraActive && zonePosToPlayerDelta.magnitude > 18f && lockFrac > 0.4f)
            {
                customCameraActive = false;
                isDisablingCustomCam = true;
                timeCameraLockInactive = -0.2f;
            }

            if (zonePosToPlayerDelta.magnitude > 16)
            {
                zonePosToPlayerDelta = zonePosToPlayerDelta.normalized * 16f;
            }

            // The target sits between the followed point and the pedestal, at most 0.47 × 16 =
            // 7.52 units off. For example, 10 units away with a curve value of 1 puts it 4.7 units
            // toward the pedestal.
            customCameraTarget.position = camTargetPos + zonePosToPlayerDelta * 0.47f
                                          * lockCamCurve.Evaluate(lockFrac);
        }
    }

    private void SetIdleState()
    {
        myState = MyState.idle;
    }

    private void UpdateIdle()
    {
        // The first switch is required. The second and third count only if assigned.
        if (orbSwitchWithCover.orbContainer.OrbFullyInPlace() &&
            (orbSwitchWithCover2 == null ||
             orbSwitchWithCover2.orbContainer.OrbFullyInPlace()) &&
            (orbSwitchWithCover3 == null ||
             orbSwitchWithCover3.orbContainer.OrbFullyInPlace()))
        {
            SetOpeningState();
            warpPedestal.PlayOpeningAudio(IsSlow());
        }
        else if (orbPlacedLastFrame)
        {
            warpPedestal.PlayPedestalAccessDeniedAudio();
            orbPlacedLastFrame = false;
        }

        // Runs after the opening check, so strips still update on the frame opening starts.
        HandleStrips();
    }

    /// <summary>
    /// For each switch it compares the strip flag with whether an orb is fully in place, so on and
    /// off effects fire once per change rather than every frame.
    /// </summary>
    private void HandleStrips()
    {
        
        if (!strip1Active && orbSwitchWithCover.orbContainer.OrbFullyInPlace())
        {
            warpPedestal.GetComponent<WarpPedestalGfx>().ActivateStrip1(orbSwitchWithCover.orbContainer.GetOrb());
            strip1Active = true;
            UniverseEvent.Trigger(evtStripTopOn, this, nameof(evtStripTopOn));
            orbPlacedLastFrame = true;
            if (!dontPlayStripSound)
            {
                warpPedestal.PlayStripsOnAudio(Strip.top);
            }
        }
        else if (strip1Active && !orbSwitchWithCover.orbContainer.OrbFullyInPlace())
        {
            warpPedestal.GetComponent<WarpPedestalGfx>().DeActiveStrip1();
            strip1Active = false;
            UniverseEvent.Trigger(evtStripTopOff, this, nameof(evtStripTopOff));
            warpPedestal.PlayStripsOffAudio(Strip.top);
        }

        
        if (orbSwitchWithCover2 != null)
        {
            if (!strip2Active && orbSwitchWithCover2.orbContainer.OrbFullyInPlace())
            {
                warpPedestal.GetComponent<WarpPedestalGfx>()
                    .ActivateStrip2(orbSwitchWithCover2.orbContainer.GetOrb());
                strip2Active = true;
                UniverseEvent.Trigger(evtStripBottomOn, this, nameof(evtStripBottomOn));
                orbPlacedLastFrame = true;
                if (!dontPlayStripSound)
                {
                    warpPedestal.PlayStripsOnAudio(Strip.bottom);
                }
            }
            else if (strip2Active && !orbSwitchWithCover2.orbContainer.OrbFullyInPlace())
            {
                warpPedestal.GetComponent<WarpPedestalGfx>().DeActiveStrip2();
                strip2Active = false;
                UniverseEvent.Trigger(evtStripBottomOff, this, nameof(evtStripBottomOff));
                warpPedestal.PlayStripsOffAudio(Strip.bottom);
            }
        }

        if (orbSwitchWithCover3 != null)
        {
            if (!strip3Active && orbSwitchWithCover3.orbContainer.OrbFullyInPlace())
            {
                warpPedestal.GetComponent<WarpPedestalGfx>()
                    .ActivateStrip3(orbSwitchWithCover3.orbContainer.GetOrb());
                strip3Active = true;
                UniverseEvent.Trigger(evtStripBottomOn, this, "evtStripCenterOn");
                orbPlacedLastFrame = true;
                warpPedestal.PlayStripsOnAudio(Strip.center);
            }
            else if (strip3Active && !orbSwitchWithCover3.orbContainer.OrbFullyInPlace())
            {
                warpPedestal.GetComponent<WarpPedestalGfx>().DeActiveStrip3();
                strip3Active = false;
                UniverseEvent.Trigger(evtStripBottomOff, this, "evtStripCenterOff");
                if (!dontPlayStripSound)
                {
                    warpPedestal.PlayStripsOffAudio(Strip.center);
                }
            }
        }
    }

    /// <summary>
    /// Closes any open switch covers, then hands the camera to customCameraTarget. The target
    /// starts at the player's position, so the blend begins without a jump. The pedestal's camera
    /// logic stays off until UpdateCameraLock finishes releasing.
    /// </summary>
    private void SetOpeningState()
    {
        
        if (lookAtTrigger)
        {
            lookAtTrigger.ActivateLookAt();
        }

        if (orbSwitchWithCover.IsOpen())
        {
            orbSwitchWithCover.Close();
        }

        if (orbSwitchWithCover2 && orbSwitchWithCover2.IsOpen())
        {
            orbSwitchWithCover2.Close();
        }

        if (orbSwitchWithCover3 && orbSwitchWithCover3.IsOpen())
        {
            orbSwitchWithCover3.Close();
        }

        customCameraTarget.position = Globals.player.transform.position;
        Globals.cameraScript.SetCameraTarget(customCameraTarget);
        customCameraActive = true;
        warpPedestal.SetCustomCameraLogicEnabled(false);
        dontPlayStripSound = warpPedestal.dontPlayFinalStripAudio;
        if (openParticles != null)
        {
            openParticles.Play(true);
        }

        colliderTimer = toggleColliderTime;
        myState = MyState.opening;
    }

    private void UpdateOpening()
    {
        if (canPauseOpening)
        {
            // Only removal from the first switch pauses, and only during the first 5 timer units.
            if (!orbSwitchWithCover.orbContainer.OrbFullyInPlace() && timer < 5f)
            {
                SetPausedState(true);
            }
        }

        // The look-at is switched off once, after 6 timer units.
        if (!lookAtDeactivated && timer > 6f)
        {
            if (lookAtTrigger)
            {
                lookAtTrigger.DeactivateLookAt();
            }
            lookAtDeactivated = true;
        }
        

        // Uses last frame's _currentSpeed; the new value is computed just below.
        pedestalAnimator.SetFloat(_SpeedScale, speedScale * _currentSpeed);


        _currentSpeed = Mathf.MoveTowards(_currentSpeed, _isPaused ? 0 : 1, Time.deltaTime);
        if (_currentSpeed < 1)
        {
            // While slowed, the audio parameter follows the speed. Near zero the source is paused
            // outright, and it is unpaused as speed returns.
            paramOpenSpeed.Set(_currentSpeed);
            if (_currentSpeed <= 0.001f)
            {
                openAudRef.SetPauseImmediately(true);
            }
            else
            {
                openAudRef.SetPauseImmediately(false);
            }
        }
        else
        {
            paramOpenSpeed.Set(1);
        }

        // Returning the orb to the first switch resumes the opening.
        if (_isPaused && orbSwitchWithCover.orbContainer.OrbFullyInPlace())
        {
            SetPausedState(false);
        }

        if (timer <= 1f)
        {
            timer += Time.deltaTime * _currentSpeed;
        } // Normal speed until the first part of the open anim has played. Then after the speed is increased
        else
        {
            // With speedScale 3, timer reaches 1 after 1 second and then gains 3 per second, so an
            // openOrbSwitchesTime of 7.5 arrives about 1 + 6.5 / 3 ≈ 3.17 seconds in, without
            // pauses.
            timer += Time.deltaTime * speedScale * _currentSpeed;
        }

        // Fires once, when timer first passes 1, so any pause in the first second delays the cover
        // animation.
        if (timer > 1f && !openAnimationTriggered)
        {
            
            
            openAnimationTriggered = true;
            pedestalAnimator.SetTrigger(_Open);
            // Records the frame, so Update can measure how many frames pass before the animator's
            // open parameter reads false.
            hasScheduledAudioOpen = true;
            audioScheduleFrameDbg = Time.frameCount;
            if (pedestalAnimator_extra)
            {
                pedestalAnimator_extra.SetTrigger(_Open);
            }

            occlusionLightFadeOn = true;
            occlusionLightFadeTime = Time.time;

            UniverseEvent.Trigger(evtOpen, this, nameof(evtOpen));
            if (speedScale > 1)
            {
                RumbleManager.Rumble(warpPedestal.rumbleOpenFast, warpPedestal.gameObject);
            }
            else
            {
                RumbleManager.Rumble(warpPedestal.rumbleOpen, warpPedestal.gameObject);
            }

            OnOpenCover?.Invoke();
        }

        // Latches true. Other code reads it through GetOrbContainerReady.
        if (!orbContainerReady && timer > orbContainerReadyTime)
        {
            orbContainerReady = true;
        }

        // Counts down at real rate until the open trigger fires, then at speedScale, so at
        // speedScale 1 the collider becomes a trigger after about 7.5 seconds by default.
        if (colliderTimer > 0)
        {
            if (openAnimationTriggered)
            {
                colliderTimer -= Time.deltaTime * speedScale * _currentSpeed;
            }
            else
            {
                colliderTimer -= Time.deltaTime * _currentSpeed;
            } // The pedestalled hasn't opened yet

            if (colliderTimer <= 0)
            {
                coll.isTrigger = true;
            }
        }

        if (timer > openOrbSwitchesTime)
        {
            // Without waitForOrbPlaced this passes as soon as openOrbSwitchesTime is exceeded. The
            // collider is made a trigger here too, in case colliderTimer hasn't run out yet.
            if (timer > openOrbSwitchesTimeout || !waitForOrbPlaced ||
                warpPedestal.GetOrbContainer().OrbFullyInPlace())
            {
                coll.isTrigger = true;
                SetOpenOrbSwitchesState();
            }
        }
    }

    /// <summary>
    /// Returns early when the state is unchanged, so pause and resume events fire once per
    /// transition.
    /// </summary>
    private void SetPausedState(bool state)
    {
        if (state == _isPaused)
        {
            return;
        }

        _isPaused = state;
        if (_isPaused)
        {
            // Pausing reopens the first switch's cover, and HandleStrips runs at once so its strip
            // updates on this frame.
            orbSwitchWithCover.Open();

            UniverseEvent.Trigger(evtPauseOpening, this, nameof(evtPauseOpening));
            HandleStrips();
        }
        else
        {
            // Resuming recaptures the camera from the player's position. lockFrac carries on from
            // its current value.
            customCameraTarget.position = Globals.player.transform.position;
            Globals.cameraScript.SetCameraTarget(customCameraTarget);
            customCameraActive = true;
            
            orbSwitchWithCover.Close();    
                        
            UniverseEvent.Trigger(evtResumeOpening, this, nameof(evtResumeOpening));
            HandleStrips();
        }
    }

    private void SetOpenOrbSwitchesState()
    {
        // Resets timer so the delays in UpdateOpenOrbSwitches count from this moment in plain
        // seconds.
        timer = 0;
        for (int i = 0; i < objectsToDisableWhenPortalUp.Length; i++)
        {
            objectsToDisableWhenPortalUp[i].SetActive(false);
        }

        UniverseEvent.Trigger(evtStop, this, nameof(evtStop));
        myState = MyState.openOrbSwitches;
    }

    private void UpdateOpenOrbSwitches()
    {
        timer += Time.deltaTime;

        if (orbCable1)
        {
            orbCable1.DisableCable();
        }
        if (orbCable2)
        {
            orbCable2.DisableCable();
        }

        // With the defaults, covers open after 1 second and the state finishes after 1.33 seconds.
        if (timer >= openOrbSwitchesDelay && !coversOpened)
        {
            coversOpened = true;

            orbSwitchWithCover.Open();
            if (orbSwitchWithCover2)
            {
                orbSwitchWithCover2.Open();
            }

            if (orbSwitchWithCover3)
            {
                orbSwitchWithCover3.Open();
            }
        }

        if (timer > disableCablesDelay)
        {
            if (warpPedestal.cover)
            {
                warpPedestal.cover.SetActive(false);
            }

            if (objectsToDisableWhenFullyOpen != null)
                for (int i = 0, size = objectsToDisableWhenFullyOpen.Length; i < size; i++)
                {
                    objectsToDisableWhenFullyOpen[i].SetActive(false);
                }

            // From here Update runs no state handler; only the camera lock and the occlusion fade
            // keep running.
            myState = MyState.finished;

            if (orbCable1)
            {
                orbCable1.DisableCable();
            }
            if (orbCable2)
            {
                orbCable2.DisableCable();
            }
        }
    }

    private void Update()
    {
        // The camera lock runs in every state, including finished.
        UpdateCameraLock();

        switch (myState)
        {
            case MyState.idle:
                UpdateIdle();
                break;
            case MyState.opening:
                UpdateOpening();
                break;
            case MyState.openOrbSwitches:
                UpdateOpenOrbSwitches();
                break;
        }

        // Fills audioFrameDeltaDbg with the number of frames between setting the open trigger and
        // the animator consuming it.
        if (hasScheduledAudioOpen && pedestalAnimator.GetBool(_Open) == false)
        {
            audioFrameDeltaDbg = Time.frameCount - audioScheduleFrameDbg;
            hasScheduledAudioOpen = false;

        }

        if (occlusionLightFadeOn)
        {
            // Fade falls linearly from 1 to 0 over 5 seconds after the cover opens; at 2 seconds
            // it is 0.6. It is rewritten every frame afterwards.
            float fade = Mathf.Clamp01(1 - (Time.time - occlusionLightFadeTime) / 5f);
            if (warpPedestal.occlusion)
            {
                warpPedestal.occlusion.fade = fade;
            }
        }
    }

    public bool GetOrbContainerReady()
    {
        return orbContainerReady;
    }

    bool hasScheduledAudioOpen = false;
    private int audioScheduleFrameDbg;
    private int audioFrameDeltaDbg;
    private bool lookAtDeactivated;
    /// <summary>
    /// Counts speedScale up to 1.1 as slow. At 1.05 the opening audio is the slow clip, but the
    /// fast rumble still plays because that check uses 1.
    /// </summary>
    private bool IsSlow()
    {
        if (speedScale > 1.1f)
        {
            return false;
            
        }
        return true;
    }

    public enum MyState
    {
        idle,
        opening,
        openOrbSwitches,
        finished
    }
}
