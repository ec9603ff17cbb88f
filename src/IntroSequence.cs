/*
 * Plays the game's opening cutscene as a timed state machine. Start renders through a vista camera
 * and light, freezes the player and shows a dummy cocoon. Pressing Submit on the title screen
 * sends a signal down into the vista. After that the main camera takes over, an Animator plays the
 * sequence, and timed checks in Update fire audio, particles, rumble and the player birth
 * animation. Each LateUpdate blends the gameplay camera toward an animated dummy camera, pins the
 * player to a dummy transform and drives lights, exposure and membrane materials. SetState resets
 * the shared timer, so every threshold in Update counts from entry into the current state.
 */
using InControl;
using Welbelor.Save;
using Welbelor.UI;
using UnityEngine;

public class IntroSequence : MonoBehaviour
{
    /// <summary>
    /// States normally advance in declaration order. TRAILER_ZOOM_OUT is entered from SIGNAL_TRAVEL
    /// in no-walk trailer mode, or from the trailer trigger whenever it first fires.
    /// </summary>
    private enum State
    {
        VISTA_INACTIVE,
        VISTA_SIGNAL_APPROACHING,
        SIGNAL_TRAVEL,
        PLAYER_CAN_MOVE,
        TRAILER_ZOOM_OUT,
        FINISHED
    }
    
    [SerializeField] private Animator        _animator;
    [SerializeField] private Animator        _cocoonAnimator;
    [SerializeField] private CameraShake.CameraShakeAnim _cameraShakeAnim;
    [SerializeField] private Camera          _dummyCamera;
    [SerializeField] private Transform       _dummyPlayerTransform;
    [SerializeField] private ParticleSystem  _signalParticles;
    [SerializeField] private GameObject      _dummyCocoon;
    [SerializeField] private Transform       _droneParent;
    [SerializeField] private GameObject      _realCocoonToHide;
    [SerializeField] private bool            _critterReact;
    [SerializeField] private IntroSequenceDrones _droneScript;
    [SerializeField] private AnimationCurve     _postExposureCurve;
    [SerializeField] private MeshRenderer[]     _antennaLightMeshes;
    [SerializeField] private Light[]            _antennaLights;
    [SerializeField] private Renderer        _membraneWholeRenderer;
    [SerializeField] private Renderer        _membraneSplitRenderer;
    [SerializeField] private ParticleSystem  _membraneParticles;
    [SerializeField] private AnimationCurve  _textFadeInCurve;
    [SerializeField] private GuidReference   lightVolume;

    [Header("Trailer")]
    [SerializeField] private bool            _trailerMode;
    [SerializeField] private bool            _walkBeforeSignal;
    [SerializeField] private CollisionEvents _trailerSignalTrigger;
    [SerializeField] private CameraBlendBoxTranslateFromPivot _cameraZonePivot;
    [SerializeField] private AnimationCurve  _cameraZoomCurve;
    [SerializeField] private ParticleSystem  _signalPlayerParticles;
    [SerializeField] private ParticleSystem  _playerLandParticles;

    public GuidReference vista_ref;
    public GuidReference vistaCam_ref;
    public GuidReference vistaLight_ref;
    public GuidReference vistaPost_ref;
    public GuidReference vistaCritter_ref;
    public GuidReference vistaSignal_ref;
    public GuidReference vistaSignalParticles_ref;
    public GuidReference birdFlock_ref;

    public GuidReference[] allScenesToDisable_guidReferences;

    public GameObject backDropArt;
    public GameObject backDropArtDetail;

    [SerializeField] private float                 _inputUnlockTime = 1.0f;
    public              UniverseEvent               evtIntroStarts;

    [Header("Audio")]
    public AudioSourceController intro_idle;
    public AudioSourceController intro_start;
    public AudioSourceController intro_on_impact;
    public AudioSourceController intro_cocoon_metal;
    public AudioSourceController intro_cocoon_open;
    public UniverseEvent         intro_player_land;

    [Header("Rumble")]
    public RumbleSettings rumbleSignalImpact;
    public RumbleSettings rumblePlayerLand;

    [Space]
    public bool obvalor_trailerMode = true;

    private Camera                          _vistaCamera;
    private Light                           _vistaLight;
    private LightVolume                     _vistaPost;
    private Light                           _mainLight;
    private Animator                        _vistaCritterAnimator;
    private Transform                       _vistaSignalTransform;
    /// <summary>
    /// The start position is filled in by Start at 400 units above the end position, which is the
    /// signal's placed position.
    /// </summary>
    private Vector3                         _vistaSignalStartPos;
    private Vector3                         _vistaSignalEndPos;
    private ParticleSystem                  _vistaSignalParticles;
    private IntroScreen                     _introScreen;
    private IntroSequenceBirds              _introSequenceBirds;
    private bool                            _awakenedCritter;
    private GameObject[]                    allscenesToDeactivate;


    private State                         _state;
    private float                         _stateTimer;
    /// <summary>
    /// Holds last frame's timer so one-shot events can test "crossed this threshold this frame" and
    /// fire exactly once.
    /// </summary>
    private float                         _previousStateTimer;
    /// <summary>
    /// Keeps the trailer trigger from re-entering TRAILER_ZOOM_OUT after the first hit.
    /// </summary>
    private bool                          _startedZoomOut;
    private CompositorParams              _compositorParams;
    private ExternalCameraBlendBoxModifier _externalCameraBlendBoxModifier;
    private Universe                      _universe;
    /// <summary>
    /// Post exposure captured at Start; during SIGNAL_TRAVEL LateUpdate sets exposure to this base
    /// plus a curve offset.
    /// </summary>
    private float                         _startPoseExposure;

    /// <summary>
    /// Serves both as the critter crossfade duration and as the delay before the exposure curve
    /// starts in SIGNAL_TRAVEL.
    /// </summary>
    private const float _signalHitCliffTime     = 0.2f;
    private const float _deactivateBackgroundTime = 6.75f;
    /// <summary>
    /// 8/80 = 0.1 s after SIGNAL_TRAVEL begins.
    /// </summary>
    private const float _audioSignalHitCliffTime = 8f/80f;
    /// <summary>
    /// 500/80 = 6.25 s after SIGNAL_TRAVEL begins.
    /// </summary>
    private const float _audioCocoonHitTime      = 500f/80f;
    private const float _audioCocoonOpenTime     = 13f;
    private const float _audioPlayerLandTime     = 19f;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    private void Start()
    {
        // In obvalor trailer mode the butterflies object is switched off for the whole sequence.
        if(obvalor_trailerMode)
        {
            butterFliesToDisableInObvalorTrailerMode.SetActive(false);
        }

        // Each vista component is resolved once from its GUID reference and cached for the state
        // machine.
        _vistaCamera   = vistaCam_ref.gameObject.GetComponentNoAlloc<Camera>();
        _vistaLight    = vistaLight_ref.gameObject.GetComponentNoAlloc<Light>();
        _vistaPost     = vistaPost_ref.gameObject.GetComponentNoAlloc<LightVolume>();
        _vistaCritterAnimator = vistaCritter_ref.gameObject.GetComponentNoAlloc<Animator>();
        _vistaSignalTransform = vistaSignal_ref.gameObject.transform;
        _vistaSignalParticles = vistaSignalParticles_ref.gameObject.GetComponentNoAlloc<ParticleSystem>();
        // Cleared so the signal shows nothing until VISTA_SIGNAL_APPROACHING restarts it 0.5 s in.
        _vistaSignalParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        _vistaSignalEndPos     = _vistaSignalTransform.position;
        _vistaSignalStartPos   = _vistaSignalEndPos + new Vector3(0, 400, 0);
        _introSequenceBirds    = birdFlock_ref.gameObject.GetComponentNoAlloc<IntroSequenceBirds>();
        _universe              = Universe.GetUniverseInParent(this);
        _startPoseExposure     = _universe.lightVolume.postExposure;

        // While a splash screen is up the vista camera is left as it is; otherwise it renders the
        // vista now.
        if (!Globals.uiManager.IsSplashScreenVisible())
        {
            _vistaCamera.enabled = true;
        }

        _introScreen = Globals.uiManager.GetTopmostScreen() as IntroScreen;
        // Rendering moves from the gameplay camera to the vista camera, light volume and light.
        // The original sun is kept in _mainLight so SIGNAL_TRAVEL can restore it.
        Globals.cameraScript.cameraComponent.enabled = false;
        _vistaPost.enabled                           = true;
        _vistaPost.universe.lightVolume.enabled      = false;
        _mainLight                                   = _vistaPost.universe.sunLight;
        _vistaPost.universe.sunLight                 = _vistaLight;

        // Other light volumes are culled during the vista. Only PLAYER_CAN_MOVE outside obvalor
        // mode turns this off again.
        foreach (var lightVolumeData in _universe.GetOtherLightVolumes())
        {
            lightVolumeData.Volume.direct.SetCulling(true);
        }
        
        _compositorParams = Globals.cameraScript.GetComponent<CompositorParams>();

        // The player stays frozen until PLAYER_CAN_MOVE. Meanwhile LateUpdate moves it by setting
        // its position directly.
        Globals.player.Freeze();
        Globals.player.FreezePhysics();

        if (_realCocoonToHide)
            _realCocoonToHide.SetActive(false);
        _dummyCocoon.SetActive(true);

        // Trailer mode listens for the player entering the trigger and adds a zoom modifier to the
        // camera zone, which TRAILER_ZOOM_OUT drives from a curve.
        if (_trailerMode)
        {
            _trailerSignalTrigger.OnTriggerEnterEvent += TrailerSignalOnTrigger;
            _externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
            _cameraZonePivot.AddExternalModifier(_externalCameraBlendBoxModifier);
        }


        // The 44 degree FOV only seeds the shake's start FOV. LateUpdate overwrites fieldOfView
        // every frame from the dummy camera.
        _compositorParams.fieldOfView = 44.0f;
        _cameraShakeAnim.time = 0.0f;
        _cameraShakeAnim.startFov = _compositorParams.fieldOfView;

        // Created here so the block exists before the first LateUpdate writes to it.
        _membraneMaterialBlock = new MaterialPropertyBlock();

        SetState(State.VISTA_INACTIVE);
    }

    private void TrailerSignalOnTrigger(Collider collider)
    {
        // Only the player's own collider counts, and only the first time.
        if (_startedZoomOut || collider != Globals.player.collider)
            return;
        
        SetState(State.TRAILER_ZOOM_OUT);
        _startedZoomOut = true;
    }

    private void SetState(State newState)
    {
        // Reset before the per-state work so each state's thresholds measure time since entry.
        _stateTimer = 0.0f;

        switch (newState)
        {
            case State.VISTA_INACTIVE:
                // This light volume is on for the vista and switched off again in PLAYER_CAN_MOVE.
                if(lightVolume != null && lightVolume.gameObject )
                {
                    lightVolume.gameObject.SetActive(true);
                }
                // Polled by Update, which shows the intro screen once scenes run and no splash
                // screen is visible.
                enableCanvasWhenLoadingDone = true;
                Audio.Play(intro_idle, this);
                _vistaCritterAnimator.Play("IntroIdle");
                // The signal waits at its raised start position until VISTA_SIGNAL_APPROACHING
                // lowers it.
                _vistaSignalTransform.position = _vistaSignalStartPos;
                _awakenedCritter               = false;

                _introSequenceBirds.Init();
                backDropArt.SetActive(true);

                if(_introScreen != null)
                {
                    // With no unlock delay the prompt shows at once. Otherwise it starts hidden
                    // and Update fades it in over _inputUnlockTime.
                    if(_inputUnlockTime == 0f)
                    {
                        _introScreen.pressToStart.alpha        = 1f;
                    }
                    else
                    {
                        _introScreen.pressToStart.alpha        = 0f;
                    }
                }
                
                break;
            case State.VISTA_SIGNAL_APPROACHING:
                UniverseEvent.Trigger(evtIntroStarts, this, "evtIntroStarts");
                Audio.Play(intro_start, this);
                
                
                // Other scenes are hidden only outside obvalor trailer mode; PLAYER_CAN_MOVE
                // re-enables the same stored objects.
                if(!obvalor_trailerMode && (allScenesToDisable_guidReferences.Length != 0))
                {
                    // References that resolve to no object leave a null slot, which both this loop
                    // and PLAYER_CAN_MOVE skip.
                    allscenesToDeactivate = new GameObject[allScenesToDisable_guidReferences.Length];
                    for(int i = 0;i < allScenesToDisable_guidReferences.Length; ++i )
                    {
                        allscenesToDeactivate[i] = allScenesToDisable_guidReferences[i].gameObject;
                        if(allscenesToDeactivate[i])
                        {
                            allscenesToDeactivate[i].SetActive(false);
                        }
                    }
                }
                break;
            case State.SIGNAL_TRAVEL:
                // Undoes Start's vista setup: the gameplay camera, main light volume and original
                // sun come back.
                _vistaCamera.enabled              = false;
                Globals.cameraScript.cameraComponent.enabled = true;
                _compositorParams.staticShadowGroundPlaneFix = false;
                _vistaPost.enabled                = false;
                _vistaPost.universe.lightVolume.enabled = true;
                _vistaPost.universe.sunLight = _mainLight;

                // The walking animation plays unless trailer mode is on without walking before the
                // signal.
                if (!_trailerMode || _walkBeforeSignal)
                    _animator.Play("IntroSequence");
                else
                    _animator.Play("IntroSequenceNoWalk");

                _signalParticles.Play(true);
                // The signal switches from the vista particles to the scene's own signal
                // particles.
                _vistaSignalParticles.Stop(true);
                break;
            case State.PLAYER_CAN_MOVE:
                if(lightVolume != null && lightVolume.gameObject  )
                {
                    lightVolume.gameObject.SetActive(false);
                }
                _compositorParams.staticShadowGroundPlaneFix = true;
                // Records the intro as finished in the save system before the player is released.
                SaveSystem.Instance.TriggerSavePoint(LoadGameStateSystem.GameStates.introFinished, false);

                Globals.player.UnFreeze();
                Globals.player.UnFreezePhysics();
                _droneScript.enabled = false;
                _droneParent.gameObject.SetActive(false);

                if(!obvalor_trailerMode)
                {
                    if(allscenesToDeactivate != null)
                    {
                        for(int i = 0;i < allscenesToDeactivate.Length; ++i)
                        {
                            if(allscenesToDeactivate[i])
                            {
                                allscenesToDeactivate[i].SetActive(true);
                            }
                        }
                    }
                    // Outside obvalor trailer mode the backdrop art is hidden and the other light
                    // volumes stop being culled.
                    backDropArt.SetActive(false);

                    foreach (var lightVolumeData in _universe.GetOtherLightVolumes())
                    {
                        lightVolumeData.Volume.direct.SetCulling(false);
                    }
                    
                }
                break;
            case State.TRAILER_ZOOM_OUT:
                // The player is frozen again for the zoom-out. LateUpdate keeps these particles on
                // the player's head.
                Globals.player.Freeze();
                Globals.player.FreezePhysics();
                _signalPlayerParticles.Play();
                break;
            case State.FINISHED:
                // Disabling the component stops both Update and LateUpdate, so nothing further
                // runs.
                this.enabled = false;
                _droneScript.enabled = false;
                _droneParent.gameObject.SetActive(false);
                if (vista_ref.gameObject != null)
                    vista_ref.gameObject.SetActive(false);
                break;
        }

        _state = newState;
    }

    /// <summary>
    /// Set when VISTA_INACTIVE is entered and cleared by Update after the intro screen is shown
    /// once.
    /// </summary>
    private bool enableCanvasWhenLoadingDone;

    private void Update()
    {
        _stateTimer += Time.deltaTime;
        
        // The lookup is retried here because the topmost screen may not have been an IntroScreen
        // during Start.
        if (enableCanvasWhenLoadingDone && SceneActivator.instance.IsRunning && !Globals.uiManager.IsSplashScreenVisible())
        {
            enableCanvasWhenLoadingDone = false;
            if (_introScreen == null)
            {
                _introScreen = Globals.uiManager.GetTopmostScreen() as IntroScreen;
            }   
        
            if (_introScreen != null)
            {
                _introScreen.ShowContent(true);
            }        
        }
        
        switch (_state)
        {
            case State.VISTA_INACTIVE:
                // Submit is only accepted when scenes are running and time is not paused. It is
                // accepted even before the prompt has faded in.
                if (SceneActivator.instance.IsRunning && PlayerInput.MenuActions.Submit.WasPressed && Time.timeScale > 0f)
                {
                    SetState(State.VISTA_SIGNAL_APPROACHING);
                }

                if(_inputUnlockTime > 0f)
                {
                    // For example, with a 1 s unlock time, the prompt alpha at 0.5 s is the
                    // curve's value at 0.5.
                    float t = _textFadeInCurve.Evaluate(_stateTimer / _inputUnlockTime);
                    if (_introScreen != null)
                    {
                        _introScreen.pressToStart.alpha = t;
                    }
                }
                break;
            case State.VISTA_SIGNAL_APPROACHING:
            {
                if (_introScreen != null)
                {
                    // Title and prompt fade to zero over 0.075 s; at 0.0375 s both are at alpha
                    // 0.5.
                    float t = 1f - Mathf.InverseLerp(0f, 0.075f, _stateTimer);
                    _introScreen.cocoonTitle.alpha = t;
                    _introScreen.pressToStart.alpha = t;
                    if (t <= 0f)
                    {
                        _introScreen.ShowContent(false);
                        // Runs once after the fade ends; clearing _introScreen stops it repeating.
                        Globals.uiManager.GoBack(null);
                        _introScreen = null;
                    }
                }

                // Signal particles start 0.5 s into the state, matching the moment the signal
                // begins to move.
                if(!_vistaSignalParticles.isPlaying && _stateTimer >= 0.5f)
                {
                    _vistaSignalParticles.Play(true);
                }
                
		        // Lerp clamps its fraction, so the signal holds at the start for 0.5 s and lands
		        // at 4 s. At 2.25 s the fraction is 0.5, putting the signal 200 units above its
		        // end.
		        _vistaSignalTransform.position = Vector3.Lerp(_vistaSignalStartPos, _vistaSignalEndPos, (_stateTimer - 0.5f) / 3.5f);

                // The critter wakes 1.5 s in, only if _critterReact is set, and only once per
                // visit to this state.
                if (_critterReact && !_awakenedCritter && _stateTimer >= 1.5f)
                {
                    _awakenedCritter = true;
                    _vistaCritterAnimator.CrossFadeInFixedTime("IntroAwaken", _signalHitCliffTime, 0);
                }
                 
                // SIGNAL_TRAVEL begins at 4 s, the same moment the signal reaches its end
                // position.
                if (_stateTimer >= 4f)
                {
                    SetState(State.SIGNAL_TRAVEL);
                }

                break;
            }
            case State.SIGNAL_TRAVEL:
                // Emission stops at 0.3 s. The isEmitting test makes the stop and the impact
                // rumble happen once.
                if (_stateTimer >= 0.3f && _signalParticles.isEmitting)
                {
                    _signalParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                    RumbleManager.Rumble(rumbleSignalImpact, gameObject, false);
                }

                // Fires on the single frame whose timer passes 0.1 s; this threshold-crossing
                // pattern repeats below.
                if (_stateTimer >= _audioSignalHitCliffTime && _previousStateTimer < _audioSignalHitCliffTime)
                {
                    Audio.Play(intro_on_impact, this);
                }

                // From 3.0833 s on, the cocoon starts "Birth" whenever its animator reports the
                // "None" state.
                if (_stateTimer >= 3.0833f)
                {
                    if (_cocoonAnimator.GetCurrentAnimatorStateInfo(0).IsName("None"))
                    {
                        _cocoonAnimator.Play("Birth");
                    }
                }

                if(_stateTimer >= _audioCocoonHitTime && _previousStateTimer < _audioCocoonHitTime)
                {
                    Audio.Play(intro_cocoon_metal, this);
                }
                
                if (_stateTimer >= _deactivateBackgroundTime && _previousStateTimer < _deactivateBackgroundTime)
                {
                    backDropArtDetail.SetActive(false);
                }

                if (_stateTimer >= _audioCocoonOpenTime && _previousStateTimer < _audioCocoonOpenTime)
                {
                    Audio.Play(intro_cocoon_open, this);
                }

                // From 10.0833 s the player's visual is flipped 180 degrees about z and "Birth" is
                // played. The check retries on any frame where the player is not playing or
                // entering that state.
                if(_stateTimer >= 10.0833f && !Globals.player.playerAnimation.IsPlayingOrTransitioningToState("Birth"))
                {
                    Globals.player.playerAnimation.gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
                
                    Globals.player.playerAnimation.PlayBirth();
                }

                // Landing particles and rumble play from 19.216633 s whenever the particles are
                // not already playing.
                if (_stateTimer >= 19.216633f && !_playerLandParticles.isPlaying)
                {
                    _playerLandParticles.Play();
                    RumbleManager.Rumble(rumblePlayerLand, gameObject, false);
                }
                if (_stateTimer >= _audioPlayerLandTime && _previousStateTimer < _audioPlayerLandTime)
                {
                    UniverseEvent.Trigger(intro_player_land, this, "intro_player_land");
                }
                
                // Normal play unlocks the player at 23.08 s. No-walk trailer mode leaves for
                // TRAILER_ZOOM_OUT at 18.4133 s, so the checks at 19 s and later never run on that
                // path.
                if (!_trailerMode || _walkBeforeSignal)
                {
                    if (_stateTimer >= 23.08f)
                    {
                        SetState(State.PLAYER_CAN_MOVE);
                    }
                }
                else
                {
                    if (_stateTimer >= 18.4133f)
                    {
                        SetState(State.TRAILER_ZOOM_OUT);
                    }
                }
                
                break;
            case State.TRAILER_ZOOM_OUT:
                // The zoom is read from the curve at the seconds elapsed since the zoom-out began.
                _externalCameraBlendBoxModifier.externalZoom = _cameraZoomCurve.Evaluate(_stateTimer * 1f);
                break;
        }

        // Stored after all the checks so next frame's crossing tests compare against this frame's
        // time.
        _previousStateTimer = _stateTimer;       
    }

    public GameObject butterFliesToDisableInObvalorTrailerMode;

    private void LateUpdate()
    {
        // The Animator's "CameraOverrideFrac" sets how far the gameplay camera is pulled toward
        // the dummy camera: 0 leaves it alone and 1 copies it.
        float   animOverrideRotateFrac       = _animator.GetFloat("CameraOverrideFrac");
        Quaternion shakeRotation              = Quaternion.identity;
        float   shakeFrac                    = 0.0f;

        if (_cameraShakeAnim != null)
        {
            // Shake time advances every frame regardless of state and is never reset after Start.
            _cameraShakeAnim.time += Time.deltaTime;
            shakeRotation = Quaternion.Euler(_cameraShakeAnim.GetRotationValues(_cameraShakeAnim.time));
            shakeFrac     = _cameraShakeAnim.GetFovValues(_cameraShakeAnim.time);
        }

        Vector3 cameraPos = _dummyCamera.transform.position;

        if(obvalor_trailerMode)
        {
            // In obvalor trailer mode the animated override is replaced by a timer: full override
            // until 20.1 s, then smoothly blending to zero by 24.75 s.
            if(_state == State.SIGNAL_TRAVEL ||   _state == State.PLAYER_CAN_MOVE)
            {
                // The timer only accumulates in SIGNAL_TRAVEL and PLAYER_CAN_MOVE and is never
                // reset.
                obvalorCamTimer += Time.deltaTime;
                // For example, at 22.425 s InverseLerp gives 0.5, SmoothStep keeps it at 0.5, and
                // the override fraction is 0.5.
                animOverrideRotateFrac = 1f - Mathf.SmoothStep(0f ,1f, Mathf.InverseLerp(20.1f, 24.75f ,obvalorCamTimer));
            }
        }


        if (animOverrideRotateFrac > 0.0f)
        {
            // When paused, the last cached pose is reapplied so the camera holds still instead of
            // blending.
            if (Time.timeScale == 0.0f)
            {
                Globals.cameraScript.transform.position = _cachedCameraPos;
                Globals.cameraScript.transform.rotation = _cachedCameraRot;
            }
            else
            {
                Globals.cameraScript.transform.position = Vector3.Lerp(Globals.cameraScript.transform.position, cameraPos, animOverrideRotateFrac);
                // Shake is multiplied in after the blend, so it applies at full strength whenever
                // any override is active.
                Globals.cameraScript.transform.rotation = Quaternion.Slerp(Globals.cameraScript.transform.rotation, _dummyCamera.transform.rotation, animOverrideRotateFrac) * shakeRotation;
                _cachedCameraPos = Globals.cameraScript.transform.position;
                _cachedCameraRot = Globals.cameraScript.transform.rotation;
            }
        }
        
        // FOV is rebuilt each frame as the dummy camera's FOV plus the shake offset.
        _compositorParams.fieldOfView = _dummyCamera.fieldOfView + shakeFrac;

        // Once the Animator reaches "Finished", FINISHED is entered, except in trailer mode where
        // the sequence never finishes.
        if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Finished"))
        {
            if (!_trailerMode)
                SetState(State.FINISHED);
        }
        else
        {
            // Until the player can move or the zoom-out starts, the player's position is copied
            // from the dummy each frame.
            if (_state != State.PLAYER_CAN_MOVE && _state != State.TRAILER_ZOOM_OUT)
                Globals.player.transform.position = _dummyPlayerTransform.position;

            if (_state == State.SIGNAL_TRAVEL)
            {
                // Runs after Update, so during SIGNAL_TRAVEL this overrides the 180 degree flip.
                // The z rotation blends from -180 to -153 by the Animator's "PlayerRotateLerp".
                Globals.player.playerAnimation.gameObject.transform.localRotation = Quaternion.Euler(Vector3.Lerp(new Vector3(0f, 0f, -180f), new Vector3(0f, 0f, -153f), _animator.GetFloat("PlayerRotateLerp")));  
            }
            
        }

        _signalPlayerParticles.transform.position = Globals.player.playerAnimation.headTransform.position;

        // Exposure offset is read from the curve at the time since 0.2 s; at 1.2 s the curve is
        // evaluated at 1.0.
        if (_state == State.SIGNAL_TRAVEL && _stateTimer >= _signalHitCliffTime)
        {
            _universe.lightVolume.postExposure = _startPoseExposure + _postExposureCurve.Evaluate(_stateTimer - _signalHitCliffTime);
        }

        // Lights and meshes are paired by index, and each light follows its mesh's enabled flag.
        // _antennaLights needs at least as many entries as _antennaLightMeshes.
        for (int i = 0; i < _antennaLightMeshes.Length; i++)
        {
            _antennaLights[i].enabled = _antennaLightMeshes[i].enabled;
        }

        // When both membrane renderers have the same visibility, the split one is set opposite to
        // the whole one.
        if (_membraneSplitRenderer.enabled == _membraneWholeRenderer.enabled)
        {
            _membraneSplitRenderer.enabled = !_membraneWholeRenderer.enabled;
        }
        // Fixed tiling with a vertical offset that scrolls 0.02 per second of state time and
        // restarts on each state change.
        _membraneMaterialBlock.SetVector("_BaseMap_ST", new Vector4(0.04f, 0.63f, 0f, _stateTimer * 0.02f));

        _membraneWholeRenderer.SetPropertyBlock(_membraneMaterialBlock);
        _membraneSplitRenderer.SetPropertyBlock(_membraneMaterialBlock);
    }


   /// <summary>
   /// Seconds spent in SIGNAL_TRAVEL and PLAYER_CAN_MOVE, used only in obvalor trailer mode.
   /// </summary>
   private float obvalorCamTimer= 0f;


    /// <summary>
    /// Last blended camera pose, reapplied while time is paused.
    /// </summary>
    private Vector3    _cachedCameraPos;
    private Quaternion _cachedCameraRot;
    
    private MaterialPropertyBlock _membraneMaterialBlock;
}
