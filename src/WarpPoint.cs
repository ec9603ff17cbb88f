/*
 * Drives a warp platform that the player stands on and stomps to start a warp, and shows its state
 * through materials, a spotlight, particles, animators and audio. Each frame, Update first forces
 * WarpIn or WarpOut whenever the warp manager is warping through this point, then applies any
 * requested state. It turns a stomp by a player standing inside into a delayed StartWarpOut call,
 * optionally after an intro sequence. Every state change calls SetMaterialAndFX, which records the
 * current colours, light intensity and particle speed as start values and the new state's values
 * as targets. UpdateMaterialAndFX then blends between them over fxTransitionDuration, and a hint
 * pulse can be layered on top of that blend. Within a universe only one warp point is current:
 * activating one sets the previous current point to Inactive.
 */
using UnityEngine;

/// <summary>
/// Implements iStompable so the player can keep this platform in its list of stompables, and
/// stomping is allowed only while warping is enabled.
/// </summary>
public class WarpPoint : MonoBehaviour, iStompable
{
	/// <summary>
	/// Unset is the first member, so it is the default value of _state before Start runs;
	/// GetTargetMaterial has no material for it.
	/// </summary>
	public enum State
	{
		Unset,
		Inactive,
		Active,
		Hover,
		WarpIn,
		WarpOut
	}

	[System.Serializable]
	public class StateFloats
	{
		public float inactive;

		public float active;

		public float hover;

		public float warpIn;

		public float warpOut;

		[System.NonSerialized]
		public float currentA;

		[System.NonSerialized]
		public float currentB;

		[System.NonSerialized]
		public float currentValue;

		/// <summary>
		/// Arguments follow the enum order, so the default spotlight values (0, 9000, 12000, 12000,
		/// 12000) give off when Inactive, 9000 when Active and 12000 in all three remaining states.
		/// </summary>
		public StateFloats(float inactive, float active, float hover, float warpIn, float warpOut)
		{
			this.inactive = inactive;
			this.active = active;
			this.hover = hover;
			this.warpIn = warpIn;
			this.warpOut = warpOut;
		}
	}

	[System.Serializable]
	public class MaterialGroup
	{
		public Renderer[] renderers;

		public Material off;

		public Material on;

		public Material onHigh;

		public Material pulse;

		private Material _material;

		public Material material
		{
			get
			{
				// Creates the copy on first access and assigns it to every renderer. Reading the
				// property inside the loop returns the new instance because _material is already
				// set by then.
				if (_material == null)
				{
					_material = new Material(off);
					Renderer[] groupRenderers = renderers;
					for (int i = 0; i < groupRenderers.Length; i++)
					{
						groupRenderers[i].sharedMaterial = material;
					}
				}
				return _material;
			}
		}

		/// <summary>
		/// Hover, WarpIn and WarpOut all use onHigh; Unset yields null.
		/// </summary>
		public Material GetTargetMaterial(State state)
		{
			return state switch
			{
				State.Inactive => off, 
				State.Active => on, 
				State.Hover => onHigh, 
				State.WarpIn => onHigh, 
				State.WarpOut => onHigh, 
				_ => null, 
			};
		}

		/// <summary>
		/// Only the runtime copy is destroyed, and only if it was ever created; the assigned state
		/// materials are left untouched.
		/// </summary>
		public void DestroyMaterial()
		{
			if (_material != null)
			{
				Object.Destroy(_material);
			}
		}
	}

	private static class Anims
	{
		/// <summary>
		/// Full-path state hashes used with Animator.Play and CrossFadeInFixedTime on both
		/// animators.
		/// </summary>
		public static readonly int Active = Animator.StringToHash("Base Layer.Active");

		public static readonly int Inactive = Animator.StringToHash("Base Layer.Inactive");
	}

	private static class Mat
	{
		/// <summary>
		/// Shader property IDs read and written on every group material during blends and pulses.
		/// </summary>
		public static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

		public static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
	}

	public delegate void WarpPointEvent(WarpPoint warpPoint);

	/// <summary>
	/// Hash of the animator float that Update sets each frame to scale the spike animation speed.
	/// </summary>
	private int _speedScale = Animator.StringToHash("speedScale");

	[SerializeField]
	private bool blinkOnLightsOff = true;

	public CollisionEvents trigger;

	/// <summary>
	/// Radius and world offset of the sphere trigger created in InstantiateWarpPointAreaTrigger.
	/// </summary>
	public float warpPointAreaTriggerRadius = 6f;

	public Vector3 warpPointAreaTriggerOffset;

	[Header("Camera Blend Box")]
	[Tooltip("The blend box we want to activate after warping.")]
	public CameraBlendBox customCameraBlendBoxActiveAfterWarp;

	/// <summary>
	/// Start uses this only when the direct blend box reference is null, fetching the
	/// CameraBlendBox from the referenced object.
	/// </summary>
	public GuidReference customCameraBlendBoxActiveAfterWarp_ref;

	[Space]
	public Light spotLight;

	[Space]
	public ParticleSystem[] particles;

	public bool particlesUseUniverseColor;

	public ParticleSystem shockWaveImpactParticleSystem;

	public float zoomAtWarppoint;

	public float angleOffsetAtWarppoint;

	public bool firstWarpIsSlowWarp;

	public bool isBossWarpPoint;

	public WarpOutIntro warpOutIntro;

	[Space]
	public ParticleSystem[] warpInImpactSystems;

	[Space]
	public ParticleSystem[] warpInImpactSystems2;

	/// <summary>
	/// Stays true until the first warp out starts. Together with firstWarpIsSlowWarp and a
	/// warpOutIntro it selects the intro path in Update, and SetNextWarpToSlowWarp sets it back to
	/// true.
	/// </summary>
	private bool _isFirstWarp = true;

	[Space]
	public CollisionEvents remoteActiveWarpPointTrigger;

	[Header("Animation")]
	public Animator warpPointAnimator;

	public Animator spikeAnimator;

	[Header("Renderer/Materials")]
	[Space]
	public MaterialGroup membrane;

	public MaterialGroup insideFloor;

	public MaterialGroup spikes;

	public MaterialGroup glowPlate;

	public MaterialGroup bolts;

	[Header("FX")]
	public float fxTransitionDuration = 0.2f;

	[Space]
	public AnimationCurve materialTransitionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	[Min(0f)]
	public float spotLightIntensityMultiplier = 1f;

	public StateFloats spotLightIntensity = new StateFloats(0f, 9000f, 12000f, 12000f, 12000f);

	public AnimationCurve spotLightTransitionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	public AnimationCurve spotLightHoverCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);

	public StateFloats particleSpeed = new StateFloats(1f, 1f, 3f, 8f, 8f);

	public AnimationCurve particleTransitionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	[Space]
	public AnimationCurve pulseCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 1f);

	public float pulseDuration = 3f;

	[Min(0f)]
	public float pulseBoltsDelay = 0.1f;

	public AnimationCurve pulseBoltsCurve = AnimationCurve.Constant(0f, 1f, 1f);

	[Min(1f)]
	public float pulseSpotlightIntensity = 2f;

	[Min(1f)]
	public float pulseSpotlightRange = 1f;

	public Color pulseSpotlightColor = Color.white;

	[Header("Universe Audio Events")]
	public UniverseEvent evtWarpPointEnabled;

	public UniverseEvent evtWarpPointDisabled;

	public UniverseEvent audioOn;

	public UniverseEvent audioOff;

	public UniverseEvent audioImpact;

	public AudioSourceController audActivate;

	public AudioSourceController audSlowWarp;

	public AudioSourceController audBlink;

	private bool hasAudBlinkPlayed;

	[Header("Land Audio")]
	public bool isInWater;

	[Header("Properties")]
	public State initialState = State.Inactive;

	public float playerAtCenterYOffset = 0.45f;

	public float minimumFracToSpawnParticles = 0.4f;

	public float minimumFracToSpawnParticles2 = 0.4f;

	[Space]
	public RumbleSettings rumbleWarpOut;

	[Header("Reflection")]
	public GameObject reflection;

	private AudioGlobalEvents _globalEvents;

	private Universe _universe;

	private Orb _orbContainingMe;

	/// <summary>
	/// Starts at 1000 so it reads as long ago. ShowHover returns false while it is under 1.5
	/// seconds.
	/// </summary>
	private float _timeSinceWarpHoverRelated = 1000f;

	/// <summary>
	/// Starts at 100 so scene start does not count as a recent warp for the 0.5 second checks.
	/// </summary>
	private float _timeSinceWarp = 100f;

	private CollisionEvents _warpPointCollisionEvents;

	private GameObject _warpPointAreaTrigger;

	[Space]
	public WarpPointEvent warpInParticlesPlayEvent;

	private AudioMaterial _audioMaterial;

	private State _state;

	private State _previousState;

	private bool _warpPointActive;

	/// <summary>
	/// Counts time since the stomp was latched; a warp out begins only once it passes 0.05 seconds.
	/// </summary>
	private float _startWarpOutTimer;

	private bool _startWarpOut;

	private bool _playerInside;

	private bool _warpInParticlesActivated;

	private bool _warpInParticlesActivated2;

	private bool _isWarp;

	/// <summary>
	/// Set by ActivateWarpPoint when the point was inactive or warping in. While it is set and the
	/// state is Hover, requests to leave Hover other than warps are held back if _fxTransition is
	/// not null, and the first-hover light curve and the particle external-force fade are used.
	/// </summary>
	private bool _isFirstHoverAfterInactive;

	/// <summary>
	/// The requested state. SetState stores it even when the request is held back, so UpdateState
	/// can apply it on a later frame.
	/// </summary>
	private State _targetState;

	private Coroutine _fxTransition;

	private Color _universeColor;

	private WarpPoint previousWarpPoint;

	/// <summary>
	/// While true, UpdateMaterialAndFX advances the blend each frame; it is cleared once the timer
	/// reaches fxTransitionDuration.
	/// </summary>
	private bool _setMaterialAndFX;

	private float _materialAndFXTimer;

	private MaterialGroup[] _materialGroupList;

	/// <summary>
	/// Parallel to _materialGroupList: the A arrays hold the colours at the start of a blend and
	/// the B arrays hold the target state's colours.
	/// </summary>
	private Color[] _baseA;

	private Color[] _baseB;

	private Color[] _emissionA;

	private Color[] _emissionB;

	/// <summary>
	/// Particle main modules act as handles to their systems, so writes through these cached copies
	/// change the systems themselves.
	/// </summary>
	private ParticleSystem.MainModule[] _particleModules;

	/// <summary>
	/// Spotlight range and colour captured in Awake, used as the resting values the hint pulse
	/// blends away from.
	/// </summary>
	private float _spotlightRange;

	private Color _spotlightColor;

	private bool _isPulse;

	private float _pulseTimer;

	/// <summary>
	/// Set on the frame warp-in begins; when warp-in ends, the impact effects play once and the
	/// flag clears.
	/// </summary>
	private bool playShockwaveParticlesEndOfWarp;

	/// <summary>
	/// Arm the two impact particle sets when warp-in begins, so each set can fire once later in the
	/// same warp.
	/// </summary>
	private bool playWarpInParticles1;

	private bool playWarpInParticles2;

	public bool setWarpPointZoomToCameraZoomEveryFrame;

	private bool _warpingEnabled = true;

	private float spikesSpeedScale = 1f;

	/// <summary>
	/// True only while a warp-in is active and the target universe's current warp point is this
	/// one. A null target universe compares null with this and gives false.
	/// </summary>
	private bool isWarpIn
	{
		get
		{
			if (Globals.warpManager.IsWarpINActive())
			{
				return Globals.warpManager.GetWarpTargetUniverse()?.GetCurrentWarpPoint() == this;
			}
			return false;
		}
	}

	/// <summary>
	/// Same test as isWarpIn, applied to warp-out.
	/// </summary>
	private bool isWarpOut
	{
		get
		{
			if (Globals.warpManager.IsWarpOUTActive())
			{
				return Globals.warpManager.GetWarpTargetUniverse()?.GetCurrentWarpPoint() == this;
			}
			return false;
		}
	}

	/// <summary>
	/// Caches the components and values the rest of the code relies on. trigger, both animators,
	/// spotLight and particles must be assigned, because they are used here without null checks.
	/// </summary>
	private void Awake()
	{
		_audioMaterial = trigger.GetComponent<AudioMaterial>();
		if ((bool)remoteActiveWarpPointTrigger)
		{
			remoteActiveWarpPointTrigger.OnTriggerEnterEvent += RemoteActiveWarpPointTrigger_OnTriggerEnterEvent;
		}
		if (ObjectUtils.HasObjectValue(reflection))
		{
			// Moves the reflection under its culling parent; it is left where it is if no culling
			// parent is found.
			Transform cullingParentTransform = CullingManager.GetCullingParentTransform(reflection.transform);
			if (ObjectUtils.HasObjectValue(cullingParentTransform))
			{
				reflection.transform.parent = cullingParentTransform;
				MirrorReflection mirrorReflection = reflection.GetComponent<MirrorReflection>();
				if ((bool)mirrorReflection)
				{
					mirrorReflection.isWarpPlatform = true;
					mirrorReflection.ToggleOnLoad();
				}
			}
		}
		// Keeps each animator's current state when its object is disabled, so a re-enabled
		// platform does not fall back to its default animation.
		warpPointAnimator.keepAnimatorStateOnDisable = true;
		spikeAnimator.keepAnimatorStateOnDisable = true;
		// Fixes the group order; the colour arrays below are indexed with the same positions.
		_materialGroupList = new MaterialGroup[5] { membrane, insideFloor, spikes, glowPlate, bolts };
		_baseA = new Color[_materialGroupList.Length];
		_baseB = new Color[_materialGroupList.Length];
		_emissionA = new Color[_materialGroupList.Length];
		_emissionB = new Color[_materialGroupList.Length];
		_spotlightRange = spotLight.range;
		_spotlightColor = spotLight.color;
		// Captures one main module per particle system, in the same order as particles.
		_particleModules = new ParticleSystem.MainModule[particles.Length];
		for (int i = 0; i < particles.Length; i++)
		{
			_particleModules[i] = particles[i].main;
		}
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	/// <summary>
	/// Lets a separate trigger make this the current warp point. Unless the player is already
	/// inside the main trigger, ActivateWarpPoint then chooses Active rather than Hover.
	/// </summary>
	private void RemoteActiveWarpPointTrigger_OnTriggerEnterEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			ActivateWarpPoint(initialWarpPointActivation: false);
		}
	}

	public Universe GetUniverse()
	{
		return _universe;
	}

	/// <summary>
	/// Resolves the universe and then its orb on first call, and returns null if no universe is
	/// found in the parents.
	/// </summary>
	public Orb GetOrbContaingMe()
	{
		if (_orbContainingMe == null)
		{
			if (_universe == null)
			{
				_universe = Universe.GetUniverseInParent(this);
			}
			if (_universe != null)
			{
				_orbContainingMe = _universe.GetOrb();
			}
		}
		return _orbContainingMe;
	}

	private void Start()
	{
		// The universe must be resolved before GetOrb and AddWarpPoint below, which are called on
		// it without null checks.
		if (_universe == null)
		{
			_universe = Universe.GetUniverseInParent(this);
		}
		if (customCameraBlendBoxActiveAfterWarp == null && customCameraBlendBoxActiveAfterWarp_ref.gameObject != null)
		{
			customCameraBlendBoxActiveAfterWarp = customCameraBlendBoxActiveAfterWarp_ref.gameObject.GetComponentNoAlloc<CameraBlendBox>();
		}
		_orbContainingMe = _universe.GetOrb();
		InstantiateWarpPointAreaTrigger();
		trigger.OnTriggerEnterEvent += OnTriggerEnter;
		trigger.OnTriggerExitEvent += OnTriggerExit;
		_universe.AddWarpPoint(this);
		// The audio material and the enabled or disabled event reflect _warpingEnabled, which may
		// already be false if DisableCanWarp ran before Start.
		if (_audioMaterial != null)
		{
			_audioMaterial.materialEnabled = _warpingEnabled;
		}
		if (_warpingEnabled)
		{
			UniverseEvent.Trigger(evtWarpPointEnabled, this, nameof(evtWarpPointEnabled));
		}
		else
		{
			UniverseEvent.Trigger(evtWarpPointDisabled, this, nameof(evtWarpPointDisabled));
		}
		if (AudioGlobals.instance != null)
		{
			_globalEvents = AudioGlobals.instance.GetComponent<AudioGlobalEvents>();
		}
		// Only boss warp points listen for the warp manager's warpedOut event. OnWarpedOut removes
		// the listener after its first real use, and OnDestroy removes it otherwise.
		if (isBossWarpPoint)
		{
			Globals.warpManager.warpedOut += OnWarpedOut;
		}
		// _state is still Unset here, so this always runs the setter for initialState. The forced
		// call that follows snaps the visuals instead of blending, because its timer starts at the
		// full duration.
		SetState(initialState);
		SetMaterialAndFX(forceImmediate: true);
		if ((bool)warpOutIntro)
		{
			warpOutIntro.MyInit(customCameraBlendBoxActiveAfterWarp);
		}
	}

	private void OnDestroy()
	{
		// Checks that the warp manager still exists before unsubscribing, since it may already be
		// destroyed when the scene tears down.
		if (isBossWarpPoint && (bool)Globals.warpManager)
		{
			Globals.warpManager.warpedOut -= OnWarpedOut;
		}
		membrane.DestroyMaterial();
		insideFloor.DestroyMaterial();
		spikes.DestroyMaterial();
		glowPlate.DestroyMaterial();
		bolts.DestroyMaterial();
		if (_universe != null)
		{
			_universe.RemoveWarpPoint(this);
		}
		if (_warpPointCollisionEvents != null)
		{
			_warpPointCollisionEvents.OnTriggerEnterEvent -= OnWarpPointTriggerEnter;
			_warpPointCollisionEvents.OnTriggerExitEvent -= OnWarpPointTriggerExit;
		}
	}

	/// <summary>
	/// Watches isWarpIn for edges. The start of warp-in arms the effects, and the shockwave, impact
	/// sound and warpInParticlesPlayEvent fire on the first frame after warp-in ends. Stop followed
	/// by Play restarts the shockwave from the beginning.
	/// </summary>
	private void UpdateWarpINParticlesAndEvents()
	{
		if (!playShockwaveParticlesEndOfWarp && isWarpIn)
		{
			playShockwaveParticlesEndOfWarp = true;
		}
		else if (playShockwaveParticlesEndOfWarp && !isWarpIn)
		{
			playShockwaveParticlesEndOfWarp = false;
			if ((bool)shockWaveImpactParticleSystem)
			{
				shockWaveImpactParticleSystem.Stop();
				shockWaveImpactParticleSystem.Play();
			}
			if ((bool)_globalEvents)
			{
				if (isInWater)
				{
					_globalEvents.PlayGlobalEvent(GlobalEventActions.Event.WarpPointImpactWater, base.transform);
				}
				else
				{
					_globalEvents.PlayGlobalEvent(GlobalEventActions.Event.WarpPointImpact, base.transform);
				}
			}
			if (audioImpact != null)
			{
				UniverseEvent.Trigger(audioImpact, this);
			}
			if (warpInParticlesPlayEvent != null)
			{
				warpInParticlesPlayEvent(this);
			}
		}
		if (!playWarpInParticles1 && isWarpIn)
		{
			playWarpInParticles1 = true;
		}
		else if (playWarpInParticles1 && !_warpInParticlesActivated && (!isWarpIn || Globals.warpManager.GetWarpFrac() > minimumFracToSpawnParticles))
		{
			playWarpInParticles1 = false;
			_warpInParticlesActivated = true;
			for (int i = 0; i < warpInImpactSystems.Length; i++)
			{
				warpInImpactSystems[i].Play();
			}
		}
		if (!playWarpInParticles2 && isWarpIn)
		{
			playWarpInParticles2 = true;
		}
		else if (playWarpInParticles2 && !_warpInParticlesActivated2 && (!isWarpIn || Globals.warpManager.GetWarpFrac() > minimumFracToSpawnParticles2))
		{
			playWarpInParticles2 = false;
			_warpInParticlesActivated2 = true;
			for (int j = 0; j < warpInImpactSystems2.Length; j++)
			{
				warpInImpactSystems2[j].Play();
			}
		}
		// The per-warp guards reset only while no warp is active, so the next warp can fire both
		// impact sets again.
		if (!Globals.warpManager.IsWarpActive())
		{
			_warpInParticlesActivated = false;
			_warpInParticlesActivated2 = false;
		}
	}

	private void Update()
	{
		// When this flag is set, zoomAtWarppoint follows the blend box's zoom offset every frame.
		if (setWarpPointZoomToCameraZoomEveryFrame && customCameraBlendBoxActiveAfterWarp != null)
		{
			zoomAtWarppoint = customCameraBlendBoxActiveAfterWarp.targetZoomOffset;
		}
		// Warp states are applied first. UpdateWarpState sets _isWarp, which makes UpdateState
		// skip ordinary state requests during a warp.
		UpdateWarpState();
		UpdateState();
		if (_state == State.Hover)
		{
			// Spike speed heads toward 3 at 20 per second while hovering, so it goes from 1 to 3
			// in 0.1 s; it returns to 1 at 3 per second, so the same change back takes about 0.67
			// s.
			spikesSpeedScale = Mathf.MoveTowards(spikesSpeedScale, 3f, Time.deltaTime * 20f);
		}
		else
		{
			spikesSpeedScale = Mathf.MoveTowards(spikesSpeedScale, 1f, Time.deltaTime * 3f);
		}
		spikeAnimator.SetFloat(_speedScale, spikesSpeedScale);
		UpdateWarpINParticlesAndEvents();
		// Both timers stay at zero during a warp. Afterwards the hover timer advances only while
		// the player moves slower than 5 units per second, because sqrMagnitude is compared with
		// 25.
		if (Globals.warpManager.IsWarpActive())
		{
			_timeSinceWarp = 0f;
			_timeSinceWarpHoverRelated = 0f;
		}
		else
		{
			_timeSinceWarp += Time.deltaTime;
			if (Globals.player.GetVelocity().sqrMagnitude < 25f)
			{
				_timeSinceWarpHoverRelated += Time.deltaTime;
			}
		}
		// More than 0.5 s after a warp, any state other than Hover pushes the hover timer to 1000,
		// which ends ShowHover's 1.5 s hold at once. For example, a player who steps off 0.6 s
		// after landing can get the hover display back straight away.
		if (_timeSinceWarp > 0.5f && _state != State.Hover)
		{
			_timeSinceWarpHoverRelated = 1000f;
		}
		if (_orbContainingMe == null)
		{
			_orbContainingMe = _universe.GetOrb();
		}
		// A stomp by a player inside latches the warp start and restarts the delay on every frame
		// the stomp stays active.
		if (_playerInside && _warpingEnabled && Globals.player.GetStompEventActive())
		{
			_startWarpOut = true;
			_startWarpOutTimer = 0f;
		}
		if (_startWarpOut)
		{
			// The intro is used only for the first warp and only when slow warp is set and an
			// intro exists. The intro starts once; after it finishes, the same 0.05 s delay runs
			// before the warp out.
			bool warpWithIntro = _isFirstWarp && firstWarpIsSlowWarp && (bool)warpOutIntro;
			if (warpWithIntro)
			{
				if (!warpOutIntro.IsFinished())
				{
					if (!warpOutIntro.hasStarted)
					{
						Audio.Play(audSlowWarp, this);
						warpOutIntro.StartSequence();
					}
				}
				else
				{
					_startWarpOutTimer += Time.deltaTime;
					if (_startWarpOutTimer > 0.05f)
					{
						Globals.warpManager.StartWarpOut(this, warpWithIntro);
						SetState(State.WarpOut);
						_startWarpOut = false;
						_isFirstWarp = false;
						if ((bool)warpOutIntro)
						{
							warpOutIntro.Reset();
						}
					}
				}
			}
			else
			{
				// Normal path: the warp out starts once the stomp latch is more than 0.05 s old.
				// SetState(WarpOut) follows immediately so the platform switches state on that
				// same frame.
				_startWarpOutTimer += Time.deltaTime;
				if (_startWarpOutTimer > 0.05f)
				{
					Globals.warpManager.StartWarpOut(this);
					SetState(State.WarpOut);
					_startWarpOut = false;
					_isFirstWarp = false;
					if ((bool)warpOutIntro)
					{
						warpOutIntro.Reset();
					}
				}
			}
		}
		// The hint pulse runs after the state blend, so while a pulse is running its colours and
		// light values override the blend for that frame.
		UpdateMaterialAndFX();
		UpdateHintPulse();
		// audioOff fires on the frame the state leaves Hover, which is why _previousState is
		// updated only after this check.
		if (_previousState == State.Hover && _state != State.Hover)
		{
			UniverseEvent.Trigger(audioOff, this);
		}
		_previousState = _state;
		WarpToSelfFix();
	}

	/// <summary>
	/// Takes the colour of the parent universe's orb, that is, the universe one level above the orb
	/// that contains this point. The previous colour is kept if either the orb or the parent
	/// universe is missing.
	/// </summary>
	private void UpdateUniverseColor()
	{
		if (!(_orbContainingMe == null))
		{
			Universe parentUniverse = _orbContainingMe.GetParentUniverse();
			if (parentUniverse != null)
			{
				_universeColor = parentUniverse.GetOrb().color;
			}
		}
	}

	/// <summary>
	/// The request is stored before any early return, so a request that is held back is still
	/// applied later by UpdateState. WarpIn and WarpOut bypass the first-hover hold.
	/// </summary>
	private void SetState(State state)
	{
		_targetState = state;
		if (_state == _targetState)
		{
			return;
		}
		UpdateUniverseColor();
		switch (state)
		{
		case State.WarpIn:
			SetWarpIn();
			return;
		case State.WarpOut:
			SetWarpOut();
			return;
		}
		if (_state == State.Hover && _isFirstHoverAfterInactive && _fxTransition != null)
		{
			return;
		}
		switch (state)
		{
		case State.Inactive:
			SetInactive();
			break;
		case State.Active:
			SetActive();
			break;
		case State.Hover:
			SetHover();
			break;
		}
	}

	/// <summary>
	/// The activation animations play only when the point goes from inactive to active, while the
	/// particles are played on every call. The call also makes this the universe's current warp
	/// point.
	/// </summary>
	private void SetWarpPointActive()
	{
		if (!_warpPointActive)
		{
			warpPointAnimator.Play(Anims.Active);
			spikeAnimator.Play(Anims.Active);
		}
		ParticleSystem[] particleSystems = particles;
		foreach (ParticleSystem particleSystem in particleSystems)
		{
			particleSystem.Play();
		}
		_universe.SetCurrentWarpPoint(this);
		_warpPointActive = true;
	}

	/// <summary>
	/// StopEmitting lets particles already emitted finish their lifetime. _state is assigned before
	/// SetMaterialAndFX, which reads it to choose the target values.
	/// </summary>
	private void SetInactive()
	{
		if (_warpPointActive)
		{
			warpPointAnimator.Play(Anims.Inactive);
			spikeAnimator.CrossFadeInFixedTime(Anims.Inactive, 0.2f);
		}
		ParticleSystem[] particleSystems = particles;
		for (int i = 0; i < particleSystems.Length; i++)
		{
			particleSystems[i].Stop(withChildren: false, ParticleSystemStopBehavior.StopEmitting);
		}
		_warpPointActive = false;
		_state = State.Inactive;
		SetMaterialAndFX();
	}

	/// <summary>
	/// _state must be set before SetMaterialAndFX, which builds its targets from _state.
	/// </summary>
	private void SetActive()
	{
		SetWarpPointActive();
		_state = State.Active;
		SetMaterialAndFX();
	}

	private void SetHover()
	{
		SetWarpPointActive();
		// audioOn fires each time Hover is entered; the matching audioOff is sent from Update when
		// Hover is left.
		UniverseEvent.Trigger(audioOn, this);
		_state = State.Hover;
		SetMaterialAndFX();
	}

	private void SetWarpIn()
	{
		_state = State.WarpIn;
		SetMaterialAndFX();
	}

	private void SetWarpOut()
	{
		// Warp out is the only transition that also triggers rumble.
		RumbleManager.Rumble(rumbleWarpOut, base.gameObject);
		_state = State.WarpOut;
		SetMaterialAndFX();
	}

	/// <summary>
	/// Makes this the universe's current warp point and switches the previous one to Inactive. A
	/// boss warp point remembers the previous one so OnWarpedOut can reactivate it.
	/// </summary>
	public void ActivateWarpPoint(bool initialWarpPointActivation = true)
	{
		if (_universe == null)
		{
			_universe = Universe.GetUniverseInParent(this);
		}
		WarpPoint currentWarpPoint = _universe.GetCurrentWarpPoint();
		if (currentWarpPoint != this && currentWarpPoint != null)
		{
			if (isBossWarpPoint)
			{
				previousWarpPoint = currentWarpPoint;
			}
			currentWarpPoint.SetState(State.Inactive);
		}
		// Coming from WarpIn or from inactive counts as the first hover. The activation sound
		// plays only after frame 10, more than 0.5 s after a warp and with the player inside.
		if (_state == State.WarpIn || !_warpPointActive)
		{
			_isFirstHoverAfterInactive = true;
			if (Time.frameCount > 10 && _timeSinceWarp > 0.5f && _playerInside)
			{
				Audio.Play(audActivate, this);
			}
		}
		else
		{
			_isFirstHoverAfterInactive = false;
		}
		// Hover needs both warping enabled and the player inside; otherwise the point is only
		// Active.
		if (_warpingEnabled && _playerInside)
		{
			SetState(State.Hover);
		}
		else
		{
			SetState(State.Active);
		}
	}

	/// <summary>
	/// Puts this point back in the player's inside stompables when the player is inside, within
	/// 2.75 flat units, no warp is active, the state is still WarpOut and the point is missing from
	/// the list. It also requires that the universe's orb equal the orb of that orb's parent
	/// universe.
	/// </summary>
	private void WarpToSelfFix()
	{
		if (_playerInside && !Globals.warpManager.IsWarpActive() && _state == State.WarpOut && !Globals.player.IsStompableOnList(this) && base.transform.position.DistanceFlat(Globals.player.transform.position) < 2.75f && (bool)_universe && (bool)_universe.GetOrb() && _universe.GetOrb() == _universe.GetOrb().GetParentUniverse().GetOrb())
		{
			Globals.player.AddInsideStompable(this);
		}
	}

	/// <summary>
	/// The player is always registered as inside, even when warping is disabled; activation happens
	/// only when warping is enabled.
	/// </summary>
	private void OnTriggerEnter(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			_playerInside = true;
			Globals.player.AddInsideStompable(this);
			if (_warpingEnabled)
			{
				ActivateWarpPoint(initialWarpPointActivation: false);
			}
		}
	}

	/// <summary>
	/// Drops back from Hover to Active only if the point was active, so an inactive point stays
	/// Inactive.
	/// </summary>
	private void OnTriggerExit(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			_playerInside = false;
			Globals.player.RemoveStompable(this);
			if (_warpPointActive)
			{
				SetState(State.Active);
			}
		}
	}

	private void OnWarpPointTriggerEnter(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			Globals.player.SetPlayerInsideWarpPointArea(this);
		}
	}

	private void OnWarpPointTriggerExit(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			Globals.player.SetPlayerOutsideWarpPointArea(this);
		}
	}

	/// <summary>
	/// Creates the sphere trigger only once. Position and scale are set before parenting, and
	/// assigning the parent keeps the world pose, so the offset is applied in world space.
	/// </summary>
	private void InstantiateWarpPointAreaTrigger()
	{
		if (!(_warpPointAreaTrigger != null))
		{
			_warpPointAreaTrigger = new GameObject("WarpPointAreaTrigger");
			_warpPointAreaTrigger.transform.position = base.transform.position + warpPointAreaTriggerOffset;
			_warpPointAreaTrigger.transform.localScale = trigger.transform.localScale;
			_warpPointAreaTrigger.transform.parent = base.transform;
			SphereCollider sphereCollider = _warpPointAreaTrigger.AddComponent<SphereCollider>();
			sphereCollider.isTrigger = true;
			sphereCollider.radius = warpPointAreaTriggerRadius;
			_warpPointCollisionEvents = _warpPointAreaTrigger.AddComponent<CollisionEvents>();
			_warpPointCollisionEvents.OnTriggerEnterEvent += OnWarpPointTriggerEnter;
			_warpPointCollisionEvents.OnTriggerExitEvent += OnWarpPointTriggerExit;
		}
	}

	/// <summary>
	/// Acts only on an active boss warp point. It reactivates the remembered previous point, then
	/// stops listening, so the handler does its work once.
	/// </summary>
	private void OnWarpedOut()
	{
		if (isBossWarpPoint && _warpPointActive)
		{
			if (previousWarpPoint != null)
			{
				previousWarpPoint.ActivateWarpPoint(initialWarpPointActivation: true);
			}
			Globals.warpManager.warpedOut -= OnWarpedOut;
		}
	}

	/// <summary>
	/// Sets only the flag. It does not register the point with the player and does not activate it.
	/// </summary>
	public void SetForcePlayerInside()
	{
		_playerInside = true;
	}

	/// <summary>
	/// The disabled event fires only on the change from enabled to disabled, but the point is
	/// always forced to Inactive.
	/// </summary>
	public void DisableCanWarp()
	{
		if (_warpingEnabled)
		{
			UniverseEvent.Trigger(evtWarpPointDisabled, this, nameof(evtWarpPointDisabled));
		}
		_warpingEnabled = false;
		if (_audioMaterial != null)
		{
			_audioMaterial.materialEnabled = false;
		}
		SetState(State.Inactive);
	}

	/// <summary>
	/// Does nothing when warping is already enabled. Otherwise it sends the enabled event and
	/// reactivates the point if the player is already inside.
	/// </summary>
	public void EnableCanWarp()
	{
		if (_warpingEnabled)
		{
			return;
		}
		if (!_warpingEnabled)
		{
			UniverseEvent.Trigger(evtWarpPointEnabled, this, nameof(evtWarpPointEnabled));
		}
		_warpingEnabled = true;
		if (_audioMaterial != null)
		{
			_audioMaterial.materialEnabled = true;
		}
		if (_playerInside)
		{
			ActivateWarpPoint(initialWarpPointActivation: false);
		}
	}

	public bool IsWarpingEnabled()
	{
		return _warpingEnabled;
	}

	public bool IsFirstWarp()
	{
		return _isFirstWarp;
	}

	public bool IsPlayerInside()
	{
		return _playerInside;
	}

	/// <summary>
	/// Returns false while warping is disabled or within 1.5 s on the hover timer that Update
	/// maintains.
	/// </summary>
	public bool ShowHover()
	{
		if (!_warpingEnabled)
		{
			return false;
		}
		if (_timeSinceWarpHoverRelated < 1.5f)
		{
			return false;
		}
		return true;
	}

	public bool IsStompEnabled()
	{
		return _warpingEnabled;
	}

	public bool AlwaysAllowForwardJumpingStomp()
	{
		return false;
	}

	public PlayerAnimation.StompType GetStompType()
	{
		return PlayerAnimation.StompType.standard;
	}

	public void IStartedAStomp()
	{
	}

	/// <summary>
	/// Applies _targetState when it differs from _state. This is skipped during warps, and the same
	/// first-hover hold as in SetState applies.
	/// </summary>
	private void UpdateState()
	{
		if (_isWarp)
		{
			return;
		}
		if (_targetState != _state)
		{
			if (_targetState != State.WarpIn && _targetState != State.WarpOut && _state == State.Hover && _isFirstHoverAfterInactive && _fxTransition != null)
			{
				return;
			}
			switch (_targetState)
			{
			case State.Inactive:
				SetInactive();
				break;
			case State.Active:
				SetActive();
				break;
			case State.Hover:
				SetHover();
				break;
			case State.WarpIn:
				SetWarpIn();
				break;
			case State.WarpOut:
				SetWarpOut();
				break;
			}
		}
	}

	/// <summary>
	/// _isWarp is set before calling SetState and is cleared only when neither warp direction
	/// involves this point.
	/// </summary>
	private void UpdateWarpState()
	{
		_isWarp = true;
		if (isWarpIn)
		{
			SetState(State.WarpIn);
		}
		else if (isWarpOut)
		{
			SetState(State.WarpOut);
		}
		else
		{
			_isWarp = false;
		}
	}

	public void SetNextWarpToSlowWarp()
	{
		firstWarpIsSlowWarp = true;
		_isFirstWarp = true;
	}

	/// <summary>
	/// Records the start values for a blend toward the current _state. The timer starts at 0 for a
	/// normal blend, or at the full duration when forced or when the object is inactive in the
	/// hierarchy, because Update does not run there to advance it.
	/// </summary>
	private void SetMaterialAndFX(bool forceImmediate = false)
	{
		_setMaterialAndFX = true;
		_materialAndFXTimer = ((forceImmediate || !base.gameObject.activeInHierarchy) ? fxTransitionDuration : 0f);
		for (int i = 0; i < _materialGroupList.Length; i++)
		{
			// A colours come from the live runtime material, so a blend that is interrupted
			// continues from the colour shown on screen.
			_baseA[i] = _materialGroupList[i].material.GetColor(Mat.BaseColor);
			_baseB[i] = _materialGroupList[i].GetTargetMaterial(_state).GetColor(Mat.BaseColor);
			_emissionA[i] = _materialGroupList[i].material.GetColor(Mat.EmissionColor);
			_emissionB[i] = _materialGroupList[i].GetTargetMaterial(_state).GetColor(Mat.EmissionColor);
		}
		StateFloats intensityFloats = spotLightIntensity;
		float startIntensity;
		spotLightIntensity.currentA = (startIntensity = spotLight.intensity);
		intensityFloats.currentValue = startIntensity;
		// Particle start colours are spread from 0.04 below to 0.04 above the universe colour's
		// hue, keeping its saturation at full value.
		if (particlesUseUniverseColor)
		{
			Color.RGBToHSV(_universeColor, out var H, out var S, out var _);
			Color emissionColour = Color.HSVToRGB(H + 0.04f, S, 1f);
			Color emissionColour2 = Color.HSVToRGB(H - 0.04f, S, 1f);
			for (int j = 0; j < _particleModules.Length; j++)
			{
				_particleModules[j].startColor = new ParticleSystem.MinMaxGradient(emissionColour, emissionColour2);
			}
		}
		if (_particleModules.Length != 0)
		{
			StateFloats speedFloats = particleSpeed;
			float startSpeed;
			// The starting speed is read from the first module only, and the blend then writes one
			// shared speed to all modules.
			particleSpeed.currentA = (startSpeed = _particleModules[0].simulationSpeed);
			speedFloats.currentValue = startSpeed;
		}
		switch (_state)
		{
		case State.Inactive:
			spotLightIntensity.currentB = spotLightIntensity.inactive;
			particleSpeed.currentB = particleSpeed.inactive;
			break;
		case State.Active:
			spotLightIntensity.currentB = spotLightIntensity.active;
			particleSpeed.currentB = particleSpeed.active;
			break;
		case State.Hover:
			spotLightIntensity.currentB = spotLightIntensity.hover;
			particleSpeed.currentB = particleSpeed.hover;
			break;
		case State.WarpIn:
			spotLightIntensity.currentB = spotLightIntensity.warpIn;
			particleSpeed.currentB = particleSpeed.warpIn;
			break;
		case State.WarpOut:
			spotLightIntensity.currentB = spotLightIntensity.warpOut;
			particleSpeed.currentB = particleSpeed.warpOut;
			break;
		// Unset and any other value target zero light and zero particle speed.
		default:
			spotLightIntensity.currentB = 0f;
			particleSpeed.currentB = 0f;
			break;
		}
		// The multiplier scales only the target; the start value is already the light's real
		// intensity.
		spotLightIntensity.currentB *= spotLightIntensityMultiplier;
		// The light stays on during the blend if either end is above zero. For example, Inactive
		// to Active with a multiplier of 1 blends from 0 to 9000, so it is enabled.
		spotLight.enabled = spotLightIntensity.currentA + spotLightIntensity.currentB > 0f;
		// Applies the starting frame at once without advancing the timer; a forced call finishes
		// here because t is already 1.
		UpdateMaterialAndFX(incrementTimer: false);
	}

	private void UpdateMaterialAndFX(bool incrementTimer = true)
	{
		if (!_setMaterialAndFX)
		{
			return;
		}
		if (incrementTimer)
		{
			_materialAndFXTimer += Time.deltaTime;
		}
		// t is the blend fraction capped at 1; for example, with a 0.2 s duration and 0.05 s
		// elapsed, t is 0.25. Unclamped lerps let curves that overshoot 0 to 1 overshoot the
		// colours too.
		float t = Mathf.Min(1f, _materialAndFXTimer / fxTransitionDuration);
		float t2 = materialTransitionCurve.Evaluate(t);
		for (int i = 0; i < _materialGroupList.Length; i++)
		{
			_materialGroupList[i].material.SetColor(Mat.BaseColor, Color.LerpUnclamped(_baseA[i], _baseB[i], t2));
			_materialGroupList[i].material.SetColor(Mat.EmissionColor, Color.LerpUnclamped(_emissionA[i], _emissionB[i], t2));
		}
		float intensityFrac;
		// During the first hover, once the light is at or above the Active level, the hover curve
		// shapes the intensity instead of the transition curve.
		if (_state == State.Hover && _isFirstHoverAfterInactive && spotLight.intensity >= spotLightIntensity.active)
		{
			intensityFrac = spotLightHoverCurve.Evaluate(t);
		}
		else
		{
			intensityFrac = spotLightTransitionCurve.Evaluate(t);
		}
		spotLightIntensity.currentValue = Mathf.LerpUnclamped(spotLightIntensity.currentA, spotLightIntensity.currentB, intensityFrac);
		spotLight.intensity = spotLightIntensity.currentValue;
		float t3 = particleTransitionCurve.Evaluate(t);
		for (int j = 0; j < _particleModules.Length; j++)
		{
			particleSpeed.currentValue = Mathf.LerpUnclamped(particleSpeed.currentA, particleSpeed.currentB, t3);
			_particleModules[j].simulationSpeed = particleSpeed.currentValue;
		}
		// During the first hover, the particles' external forces fade from full strength to zero
		// over the blend.
		if (_state == State.Hover && _isFirstHoverAfterInactive)
		{
			ParticleSystem[] particleSystems = particles;
			foreach (ParticleSystem particleSystem in particleSystems)
			{
				ParticleSystem.ExternalForcesModule externalForces = particleSystem.externalForces;
				externalForces.multiplier = 1f - t;
			}
		}
		// At the end, the light is disabled if its intensity settled at zero, and blending stops
		// until the next SetMaterialAndFX.
		if (_materialAndFXTimer >= fxTransitionDuration)
		{
			spotLight.enabled = spotLight.intensity > 0f;
			_setMaterialAndFX = false;
		}
	}

	/// <summary>
	/// Only starts the pulse; UpdateHintPulse advances it and ends it.
	/// </summary>
	public void StartHintPulse()
	{
		_isPulse = true;
	}

	private void UpdateHintPulse()
	{
		// Blends a group from its state's target colours toward its pulse material by the curve
		// value at time divided by pulseDuration, clamped to 0 to 1. Negative time, as the bolts
		// have during their delay, clamps to 0.
		void SetColorEmission(MaterialGroup group, float time, AnimationCurve curve, bool playAudio)
		{
			float t2 = Mathf.Clamp01(time / pulseDuration);
			float t3 = curve.Evaluate(t2);
			Color targetBase = group.GetTargetMaterial(_state).GetColor(Mat.BaseColor);
			Color pulseBase = group.pulse.GetColor(Mat.BaseColor);
			Color blendedBase = Color.LerpUnclamped(targetBase, pulseBase, t3);
			group.material.SetColor(Mat.BaseColor, blendedBase);
			Color targetEmission = group.GetTargetMaterial(_state).GetColor(Mat.EmissionColor);
			Color pulseEmission = group.pulse.GetColor(Mat.EmissionColor);
			Color blendedEmission = Color.LerpUnclamped(targetEmission, pulseEmission, t3);
			group.material.SetColor(Mat.EmissionColor, blendedEmission);
			if (!playAudio)
			{
				return;
			}
			// Only the bolts call can play the blink sound. With blinkOnLightsOff it plays when
			// the curve rises above 0.5 and re-arms below 0.5; otherwise it plays when the curve
			// falls below 0.5 and re-arms above it.
			if (blinkOnLightsOff)
			{
				if (!hasAudBlinkPlayed)
				{
					if (t3 > 0.5f)
					{
						Audio.Play(audBlink, this);
						hasAudBlinkPlayed = true;
					}
				}
				else if (t3 < 0.5f)
				{
					hasAudBlinkPlayed = false;
				}
			}
			else if (!hasAudBlinkPlayed)
			{
				if (t3 < 0.5f)
				{
					Audio.Play(audBlink, this);
					hasAudBlinkPlayed = true;
				}
			}
			else if (t3 > 0.5f)
			{
				hasAudBlinkPlayed = false;
			}
		}
		if (_isPulse)
		{
			_pulseTimer += Time.deltaTime;
			SetColorEmission(membrane, _pulseTimer, pulseCurve, playAudio: false);
			SetColorEmission(insideFloor, _pulseTimer, pulseCurve, playAudio: false);
			SetColorEmission(spikes, _pulseTimer, pulseCurve, playAudio: false);
			SetColorEmission(glowPlate, _pulseTimer, pulseCurve, playAudio: false);
			// Bolts lag the other groups by pulseBoltsDelay. With a 3 s duration and a 0.1 s
			// delay, at 1.5 s the bolts evaluate 1.4 / 3, about 0.47.
			SetColorEmission(bolts, _pulseTimer - pulseBoltsDelay, pulseBoltsCurve, playAudio: true);
			float t = Mathf.Clamp01(_pulseTimer / pulseDuration);
			float t2 = pulseCurve.Evaluate(t);
			// Intensity and range scale by factors of at least 1 from the current blended
			// intensity and the range captured in Awake.
			spotLight.intensity = Mathf.LerpUnclamped(spotLightIntensity.currentValue, spotLightIntensity.currentValue * pulseSpotlightIntensity, t2);
			spotLight.range = Mathf.LerpUnclamped(_spotlightRange, _spotlightRange * pulseSpotlightRange, t2);
			spotLight.color = Color.LerpUnclamped(_spotlightColor, pulseSpotlightColor, t2);
			// The pulse ends when the delayed bolts finish; with the values above, that is at 3.1
			// s.
			if (_pulseTimer - pulseBoltsDelay >= pulseDuration)
			{
				_pulseTimer = 0f;
				_isPulse = false;
			}
		}
	}

	private void OnDrawGizmos()
	{
	}
}
