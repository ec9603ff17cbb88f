/*
 * Runs a lift puzzle sequence as a state machine. A charge device opens it, placed orbs reveal a
 * bullet switch, and shooting that switch lifts the player inside spinning rings. Each stage's
 * switches must then be hit before a fly timer runs out: a miss drops the player back to the open
 * state, and clearing every stage starts a boss shooting exchange followed by a carrier animation
 * that sends the spheres back out. The nested state classes share the outer component's fields
 * (stage index, orb progress, recharge flag, ring transforms) and change state only through
 * SetState, which enters the new state once the old one's Exit has marked it complete and
 * otherwise queues it for Update. Update runs orb status, the state's Update, ring whitening and
 * audio envelopes, and LateUpdate animates rings and orbit positions before the state's
 * LateUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Gameplay;
using Gameplay.OrbAndAbilities;

/// <summary>
/// Order 1 makes this component's Update and LateUpdate run after scripts left at the default order
/// 0.
/// </summary>
[DefaultExecutionOrder(1)]
public class SunLift : MonoBehaviour
{
	/// <summary>
	/// Its OnEnableObjects event is subscribed in OnEnable, and LoadOpened forwards to it; the
	/// separate plateau field below receives charge values and the Open call.
	/// </summary>
	public BulletLiftPlateau bulletLiftPlateau;
	public SunLiftChargeDevice chargeDevice;

	[Header("BULLET ACTIVATOR")]
	[Space]
	public BulletAbilityActivator bulletActivator;
	/// <summary>
	/// Scaled with the shrinking ring scale during flight and set back to one when the rings reset
	/// after a fall.
	/// </summary>
	public Transform bulletActivatorParticlesAura;

	[Header("ORBS")]
	[Space]
	public SunLiftSphere playerSphereCarrier;
	[Space]
	public OrbGroup[] orbGroups;
	/// <summary>
	/// Links one orb container to an orbit target and an ending sphere; orb and particleTrail are
	/// filled in by StartOrbTransition when the orbs leave their containers.
	/// </summary>
	[Serializable]
	public class OrbGroup
	{
		public OrbContainer container;
		public Transform orbitTarget;
		public SunLiftSphere sphereCarrier;
		[ReadOnly]
		public Orb orb;
		[ReadOnly]
		public ParticleSystem particleTrail;
	}

	[Space]
	public Transform orbRing;
	[Header("PLAYER")]
	[Space]
	public float playerRotateSpeed = 20.0f;
	/// <summary>
	/// Radius of the circle on which UpdateOrbs places the orbit targets.
	/// </summary>
	public float orbRingRadius = 7.5f;
	public float orbOrbitSpeed = 2f;
	[Space]
	public float orbTransitionDuration = 4f;
	/// <summary>
	/// Maps transition time to both the position blend and the swirl angle, so with this default
	/// the orbs ease out and in over one full turn.
	/// </summary>
	public AnimationCurve orbTransitionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	/// <summary>
	/// Drives orb scale from 1 down to 0.3 as _orbProgress goes from 0 to 1.
	/// </summary>
	public AnimationCurve orbScaleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	/// <summary>
	/// Shared by every orb of the matching graphics style; two orbs of one style get the same
	/// particle system.
	/// </summary>
	public ParticleSystem cloakOrbParticleTrail;
	public ParticleSystem transversiumOrbParticleTrail;

	[Space]
	[Min(0f)]
	public float targetsRevealDelay = 0.5f;
	[Header("BULLET SWITCHES")]
	[Space]
	public BulletSwitch bulletSwitch;
	/// <summary>
	/// Only subscribed when there are no orb groups, to reveal the switch as soon as the player
	/// enters.
	/// </summary>
	public CollisionEvents bulletSwitchTrigger;

	[Header("RINGS")]
	[Space]
	[FormerlySerializedAs("ring")] public Transform parentRing;
	/// <summary>
	/// Driven by the hashed Idle, Fly, Start and Stop states defined below.
	/// </summary>
	public Animator ringAnimator;
	[Space]
	public Material ringOpaqueMaterial;
	public Material ringTransparentMaterial;
	public Material ringBlurMaterial;
	[Space]
	public Ring[] rings;
	/// <summary>
	/// Per-ring animation state: weight ramps toward 1 while shouldSpin is set and back toward 0
	/// otherwise, and that weight drives spin speed, tumble, emission flicker and the blur copy's
	/// opacity.
	/// </summary>
	[Serializable]
	public class Ring
	{
		[HideInInspector]
		public string name;
		public Transform transform;
		public Transform blurTransform;
		public ParticleSystem particles;
		[Header("Appearance")]
		[SerializeField]
		[Range(0f, 1f)]
		float minRingAlpha = 0.25f;
		[ColorUsage(true, true)]
		[SerializeField]
		Color emissionColor = Color.white;
		/// <summary>
		/// Read from the opaque copy in Setup; emission falls back to this colour whenever the
		/// amount is zero.
		/// </summary>
		Color _defaultEmissionColor;
		[Header("Spin around Y")]
		public float spinSpeed;

		/// <summary>
		/// Accumulated spin in degrees around the local Y axis.
		/// </summary>
		float _spinAmount;

		public float acceleration = 1f;
		public float deceleration = 1f;
		[NonSerialized]
		public bool shouldSpin;
		[NonSerialized]
		public bool shouldDisappear;

		[Header("Overall Rotation")]
		public float rotationFactor;
		public Vector3 rotationSpeed;

		/// <summary>
		/// Accumulated tumble rotation; AddRotationOffset and Update both multiply into it, and
		/// Reset clears it.
		/// </summary>
		Quaternion _rotationOffset = Quaternion.identity;

		Material _opaqueMaterial;
		Material _transparentMaterial;
		Material _blurMaterial;

		List<Renderer> _renderers = new List<Renderer>();
		List<Renderer> _blurRenderers = new List<Renderer>();

		public bool disableOnGround;
		public Renderer[] fragments;

		/// <summary>
		/// Second Perlin coordinate picked in Setup so each ring flickers on its own pattern.
		/// </summary>
		float _randomSeed;

		public Vector3 initialPosition { get; private set; }
		public Quaternion initialRotation { get; private set; }
		public Vector3 initialScale { get; private set; }
		/// <summary>
		/// Stays within 0 to 1 through Clamp01; read by FallState to decide when every ring has
		/// settled.
		/// </summary>
		public float weight { get; private set; }


		static readonly int ColorProp = Shader.PropertyToID("_BaseColor");
		static readonly int EmissionProp = Shader.PropertyToID("_EmissionColor");

		/// <summary>
		/// Called from SunLift.LateUpdate once per frame; Setup must have run first because it
		/// creates the materials used here.
		/// </summary>
		public void Update()
		{
			// An idle ring at weight zero is skipped entirely, leaving its pose and materials as
			// they are.
			if (!shouldSpin && weight == 0f)
			{
				return;
			}

			if (shouldSpin && weight < 1f)
			{
				// With acceleration 1 the weight gains one per second, so it reaches 1 after one
				// second of spinning.
				weight = Mathf.Clamp01(weight + acceleration * Time.deltaTime);
			}
			else if (!shouldSpin && weight > 0f)
			{
				weight = Mathf.Clamp01(weight - deceleration * Time.deltaTime);
			}

			// Tumble speed scales with weight, so the tumble slows to a stop together with the
			// spin.
			_rotationOffset *= Quaternion.Euler(rotationSpeed * (weight * rotationFactor * Time.deltaTime));

			_spinAmount += spinSpeed * weight * Time.deltaTime;
			// The Y spin is applied in the ring's own frame first and the accumulated tumble
			// offset on top of it.
			transform.localRotation = _rotationOffset * Quaternion.AngleAxis(_spinAmount, Vector3.up);

			UpdateBlurTransform();

			// The square root makes emission rise faster than the weight: weight 0.25 gives
			// emission amount 0.5.
			SetEmission(Mathf.Pow(weight, 0.5f));
			SetBlurOpacity(weight);
		}

		/// <summary>
		/// Captures the pose later restored by Reset and gives the ring its own material copies;
		/// _renderers[0] is read by SetBlurOpacity, so the ring transform needs at least one
		/// renderer.
		/// </summary>
		public void Setup(Material opaque, Material transparent, Material blur)
		{
			initialPosition = transform.localPosition;
			initialRotation = transform.localRotation;
			initialScale = transform.localScale;

			_opaqueMaterial = new Material(opaque);
			_transparentMaterial = new Material(transparent);
			_blurMaterial = new Material(blur);
			_defaultEmissionColor = _opaqueMaterial.GetColor(EmissionProp);

			// The true argument includes renderers on inactive children.
			_renderers.AddRange(transform.GetComponentsInChildren<Renderer>(true));
			_blurRenderers.AddRange(blurTransform.GetComponentsInChildren<Renderer>(true));
			foreach (Renderer r in _renderers)
			{
				r.sharedMaterial = _opaqueMaterial;
			}

			foreach (Renderer r in _blurRenderers)
			{
				r.sharedMaterial = _blurMaterial;
			}

			// Fragments share the opaque copy but are not in _renderers, so they never switch to
			// the transparent material.
			foreach (Renderer r in fragments)
			{
				r.sharedMaterial = _opaqueMaterial;
			}

			SetEmission(0f);
			SetBlurOpacity(0f);

			_randomSeed = UnityEngine.Random.Range(0f, 10f);
		}

		/// <summary>
		/// Sets base and emission to a grey of the given level, 0 black and 1 white; the emission
		/// part lasts only until the next SetEmission call.
		/// </summary>
		public void SetActiveColor(float progress)
		{
			Color c = new Color(progress, progress, progress, 1f);
			_opaqueMaterial.SetColor(ColorProp, c);
			_opaqueMaterial.SetColor(EmissionProp, c);
		}

		/// <summary>
		/// Each colour channel is scaled by its own Perlin sample mapped to 0.5 to 2.5, for example
		/// noise 0.5 gives 1.5 times, then blended from the default emission by amount.
		/// </summary>
		void SetEmission(float amount)
		{
			Color emission = emissionColor;
			if (amount > 0f)
			{
				// Halving time slows the flicker; the 10 and 20 offsets below keep the three
				// channels from moving together.
				float t = Time.time * 0.5f;
				emission.r *= Mathf.PerlinNoise(t, _randomSeed) * 2f + 0.5f;
				emission.g *= Mathf.PerlinNoise(t + 10f, _randomSeed) * 2f + 0.5f;
				emission.b *= Mathf.PerlinNoise(t + 20f, _randomSeed) * 2f + 0.5f;
				emission = Color.Lerp(_defaultEmissionColor, emission, amount);
			}
			else
			{
				emission = _defaultEmissionColor;
			}
			_opaqueMaterial.SetColor(EmissionProp, emission);
			_blurMaterial.SetColor(EmissionProp, emission);
		}

		/// <summary>
		/// Shows the blur copy and swaps the ring body between opaque and transparent materials
		/// according to the blur opacity and shouldDisappear.
		/// </summary>
		void SetBlurOpacity(float opacity)
		{
			GameObject go = blurTransform.gameObject;
			if (opacity <= 0f && go.activeSelf)
			{
				go.SetActive(false);
			}
			else if (!go.activeSelf)
			{
				go.SetActive(true);
			}

			if (opacity > 0f | shouldDisappear)
			{
				Color opaque = _transparentMaterial.GetColor(ColorProp);
				// Outside disappearing, alpha is 1 minus opacity but never below minRingAlpha, so
				// opacity 0.9 with the default gives 0.25.
				opaque.a = shouldDisappear ? opacity : Mathf.Max(minRingAlpha, 1f - opacity);
				_transparentMaterial.SetColor(ColorProp, opaque);
				// Checking only the first renderer avoids reassigning every renderer each frame,
				// which relies on all of them being swapped together.
				if (_renderers[0].sharedMaterial != _transparentMaterial)
				{
					foreach (Renderer r in _renderers)
					{
						r.sharedMaterial = _transparentMaterial;
					}
				}
			}
			else if (_renderers[0].sharedMaterial != _opaqueMaterial)
			{
				foreach (Renderer r in _renderers)
				{
					r.sharedMaterial = _opaqueMaterial;
				}
			}

			// The blur copy's alpha tracks the opacity one to one.
			Color blur = _blurMaterial.GetColor(ColorProp);
			blur.a = opacity;
			_blurMaterial.SetColor(ColorProp, blur);
		}

		/// <summary>
		/// Places the blur copy on the ring's world position and rotation and copies its local
		/// scale.
		/// </summary>
		void UpdateBlurTransform()
		{
			blurTransform.SetPositionAndRotation(transform.position, transform.rotation);
			blurTransform.localScale = transform.localScale;
		}

		/// <summary>
		/// Restores the pose captured in Setup and clears spin and tumble, but leaves weight alone;
		/// FallState calls this only after every weight has reached zero.
		/// </summary>
		public void Reset()
		{
			_rotationOffset = Quaternion.identity;
			_spinAmount = 0f;
			shouldDisappear = false;

			transform.localPosition = initialPosition;
			transform.localRotation = initialRotation;
			transform.localScale = initialScale;

			UpdateBlurTransform();

			SetEmission(0f);
			SetBlurOpacity(0f);
		}

		/// <summary>
		/// Destroys the per-ring material copies made in Setup; called from SunLift.OnDestroy.
		/// </summary>
		public void Cleanup()
		{
			if (_opaqueMaterial != null)
			{
				UnityEngine.Object.Destroy(_opaqueMaterial);
			}

			if (_transparentMaterial != null)
			{
				UnityEngine.Object.Destroy(_transparentMaterial);
			}
			if (_blurMaterial != null)
			{
				UnityEngine.Object.Destroy(_blurMaterial);
			}
		}

		/// <summary>
		/// Lets TakeoffState add extra tumble on top of what Update accumulates.
		/// </summary>
		public void AddRotationOffset(Quaternion r)
		{
			_rotationOffset *= r;
		}

		/// <summary>
		/// Raises weight at four times the acceleration whatever shouldSpin is; FlyState calls it
		/// every frame while recharging.
		/// </summary>
		public void Recharge()
		{
			weight = Mathf.Clamp01(weight + (acceleration * 4f * Time.deltaTime));
		}
	}

	[Header("CARRIER")]
	[Space]
	public Transform carrierTarget;
	public Animator carrier;
	public Transform carrierOrb;
	public ParticleSystem carrierParticles;
	public GameObject carrierOrbTube;
	public Transform carrierSphere;
	[Space]
	public AnimationCurve carrierYCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	public AnimationCurve carrierXZCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	/// <summary>
	/// With this default the curve is zero for the first half of a release, so a released sphere
	/// holds still for one second before moving.
	/// </summary>
	public AnimationCurve carrierOrbReleaseCurve = AnimationCurve.EaseInOut(0.5f, 0f, 1f, 1f);
	/// <summary>
	/// Drives the orbs' shrink from 0.3 to 0 while the carrier absorbs them.
	/// </summary>
	public AnimationCurve orbScaleOutCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	[Space]
	public float carrierDelay = 3f;
	/// <summary>
	/// The carrier and player travel to this height above carrierTarget.
	/// </summary>
	public float dropHeight = 5f;
	/// <summary>
	/// Frame numbers in the carrier's Transport clip, compared against the frame HandleCarrier
	/// computes from the clip's own frame rate.
	/// </summary>
	[Space]
	const int
		frameToBeginTransport = 9,
		frameToAbsorbOrbs = 16,
		frameToHideOrbLight = 166,
		frameToEndTransport = 176,
		frameToDropPlayer = 276,
		frameToFireParticles = 276;
	[Space]
	const int frameToReleaseOrbs = 176;
	const int frameDelayBetweenOrbs = 6;
	[Space]
	const int frameDurationToHideRing = 10;

	static int ringAnimIdle = Animator.StringToHash("Idle");
	static int ringAnimFly = Animator.StringToHash("Fly");
	static int ringAnimStart = Animator.StringToHash("Start");
	static int ringAnimStop = Animator.StringToHash("Stop");

	/// <summary>
	/// Hashes for the carrier animator's two clips used in the progress state.
	/// </summary>
	static class BulletLiftCarrierAnim
	{
		public static readonly int TransportStart = Animator.StringToHash("TransportStart");
		public static readonly int Transport = Animator.StringToHash("Transport");
	}

	[Header("OPEN")]
	[Space]
	public BulletLiftPlateau plateau;
	public GameObject floorCircuit;
	[Space]
	public Collider[] enableCollidersOnOpen;
	public Collider[] disableCollidersOnOpen;

	[Header("TAKEOFF")]
	[Space]
	public Transform takeoffTarget;
	/// <summary>
	/// Seconds after the open state begins before the collider sets are swapped.
	/// </summary>
	public float delayColliderToggle = 2.1f;
	/// <summary>
	/// Seconds the takeoff lerps take; its curves are evaluated on timer divided by this.
	/// </summary>
	public float takeoffDuration = 4f;
	public AnimationCurve takeoffCurve;
	public AnimationCurve playerTakeoffCurve;
	public AnimationCurve shrinkCurve;

	[Header("FLY")]
	[Space]
	public float flyDuration = 10f;
	public float orbRotateSpeed = 5f;
	/// <summary>
	/// Applied to the bullet activator for takeoff and flight, then set back to 1 in FlyState.Exit.
	/// </summary>
	public float particleOrbitalSpeedFactor = 2f;

	[Space]
	public float shrinkDuration = 1.5f;
	[Space]
	public AnimationCurve riseCurve;
	public AnimationCurve playerRiseCurve;

	/// <summary>
	/// Rings sit one unit above every position the player is moved to.
	/// </summary>
	readonly Vector3 _offsetFromPlayer = Vector3.up;

	[Header("PROGRESS")]
	[Space]
	[FormerlySerializedAs("sunLiftBoss")]
	public SunLiftBoss sunLiftBossPath;

	[SerializeField]
	SunLiftBullet sunLiftBullet;

	[Space]
	[SerializeField]
	Transform sunBossCameraTarget;

	/// <summary>
	/// During the defeated state the camera stays on the boss view until the state has lasted this
	/// long.
	/// </summary>
	[SerializeField]
	float sunBossCameraHoldTime;

	[SerializeField]
	float sunBossFieldOfView = 20f;

	/// <summary>
	/// Seconds for the camera blend to go fully in; the out duration below sets the way back.
	/// </summary>
	[SerializeField]
	float sunBossCameraTransitionInDuration = 6f;
	[SerializeField]
	float sunBossCameraTransitionOutDuration = 6f;

	[SerializeField]
	AnimationCurve sunBossCameraPositionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	[SerializeField]
	AnimationCurve sunBossCameraRotationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	[Space]
	[SerializeField]
	float sunBossFirstBulletZoom = -3f;
	[SerializeField]
	Vector3 sunBossFirstBulletOffset = new Vector3(-7f, -5f, 0f);
	[SerializeField]
	AnimationCurve sunBossFirstBulletCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	/// <summary>
	/// Seconds the defeated state lasts before the ending begins.
	/// </summary>
	[SerializeField]
	float sunBossPostHitDelay;

	[Space]
	public SunLiftStage[] stages;

	[SerializeField]
	bool ignoreLastSwitchEnvelope = true;
	
	/// <summary>
	/// One set of switches to hit during flight, with its own rise, timing and shield; switch hits
	/// are remembered by GameObject instance ID, so they survive the stage being hidden and
	/// revealed again.
	/// </summary>
	[Serializable]
	public class SunLiftStage
	{
		public BulletSwitch[] targets;
		/// <summary>
		/// Built in Start, one per target, and kept so OnDestroy can remove exactly the same
		/// delegate instances.
		/// </summary>
		public BulletSwitch.BulletSwitchEvent[] delegates;

		/// <summary>
		/// Set true only by SaveSwitchState and false by Reset, so switches already hit come back
		/// lit after a restore.
		/// </summary>
		Dictionary<int, bool> _switchState = new Dictionary<int, bool>();

		/// <summary>
		/// Heights add up across stages: with 3, 4 and 5, stage 2 flies at takeoffTarget height
		/// plus 12.
		/// </summary>
		public float riseHeight;
		[Min(0f)]
		public float riseDuration = 1f;
		[Space]
		[Min(0f)]
		public float initialWarmUpTime;

		[Min(0f)]
		public float slowdownDuration = 6f;

		[Min(0f)]
		public float bulletSwitchRevealDelay;

		[Space]
		public SunLiftTargetMovement targetMovement;
		public SunLiftShieldBehaviour shield;

		/// <summary>
		/// When set, RevealStage shows only as many switches as have been unlocked by hits so far.
		/// </summary>
		public bool onlyAutoRevealFirstSwitch;

		[NonSerialized]
		public int switchesRevealed;
		[NonSerialized]
		public bool isHidden = true;

		public void SaveSwitchState(BulletSwitch target)
		{
			_switchState[target.gameObject.GetInstanceID()] = true;
		}

		/// <summary>
		/// A switch never recorded reads as off.
		/// </summary>
		public bool GetSwitchOn(BulletSwitch target)
		{
			return _switchState.ContainsKey(target.gameObject.GetInstanceID()) && _switchState[target.gameObject.GetInstanceID()];
		}

		/// <summary>
		/// Called for every stage on takeoff so each flight starts with all switches off, hidden
		/// and with target movement reverted.
		/// </summary>
		public void Reset()
		{
			switchesRevealed = 1;

			for (int i = 0, count = targets.Length; i < count; i++)
			{
				BulletSwitch target = targets[i];
				_switchState[target.gameObject.GetInstanceID()] = false;
			}

			Hide();

			//revert any target movement status
			if (targetMovement)
			{
				targetMovement.Reset();
			}
		}

		/// <summary>
		/// Advances target movement and lets one more switch be revealed when only the first is
		/// auto-revealed.
		/// </summary>
		public void SwitchActivated()
		{
			if (targetMovement)
			{
				targetMovement.SwitchActivated();
			}

			switchesRevealed++;
		}

		/// <summary>
		/// Hides every target and the shield, and marks the stage so RevealStage will run for it
		/// again.
		/// </summary>
		public void Hide()
		{
			for (int i = 0, count = targets.Length; i < count; i++)
			{
				targets[i].Hide();
			}

			if (shield != null)
			{
				shield.Hide();
			}

			isHidden = true;
		}
	}

	#region Audio

	[Header("RUMBLE")]
	[Space]
	[SerializeField]
	RumbleSettings takeOffRumble;
	[SerializeField]
	RumbleSettings fallRumble;
	[SerializeField]
	RumbleSettings playerLandRumble;
	[SerializeField]
	RumbleSettings playerLandLightRumble;

	[Header("AUDIO SWITCH MINI GAME")]
	public AudioSourceController audFlyingLoop;
	/// <summary>
	/// Created at the end of Start; Update feeds it the running envelope values.
	/// </summary>
	private AudioParameter paramFlyingAmp;
	[FormerlySerializedAs("audFlyingAmpEnvelope")] public AudioEnv audTakeoffAmpEnvelope;
	public AudioEnv audNextStageAmpEnvelope;
	[Space]
	public AudioSourceController audBulletShoot;
	[Space]
	public AudioSourceController audSwitchHit01;
	public AudioSourceController audSwitchHit02;
	public AudioSourceController audSwitchHit03;
	public AudioSourceController audSwitchHitStageComplete;
	[Space]
	public AudioSourceController audSwitchRotateQuick;
	/// <summary>
	/// Remembers whether normal switch audio has been disallowed so the bullet ability is told only
	/// when this changes.
	/// </summary>
	private bool isNormalSwitchAudioMuted;
	[Space]
	public AudioSourceController audShield;
	[Space]
	public AudioSourceController audSwitchesFailed;
	public AudioSourceController audPlayerLand;
	public AudioSourceController audPlayerLandTop;

	[Header("AUDIO PRE BOSS FIGHT")]
	public AudioSourceController audSwitchesComplete;
	public AudioSourceController audMergeToCannon;

	[Header("AUDIO ORB CARRIER")]
	public AudioSourceController audCarrierAssemble;
	public AudioSourceController audOrbCarrierSequence;

	/// <summary>
	/// While set, Update forces the player's wing override weight to zero every frame; takeoff and
	/// fall set it, progress and complete clear it.
	/// </summary>
	bool _disableWings;

	#endregion
	
	#region Progression to Part 2 Effects

	/// <summary>
	/// Target light intensities and fog alphas: lights A, B and C belong to stages 0, 1 and 2, and
	/// D to the boss defeat.
	/// </summary>
	public float lightABCIntensity;
	public float lightDIntensity;
	public float fogABCAlpha;
	public float fogDAlpha;
	public float highlightAlpha;
	public float shadowAlpha;

	public Light lightA;
	public Light lightB;
	public Light lightC;
	public Light lightD;

	public FogVolume fogA;
	public FogVolume fogB;
	public FogVolume fogC;
	public FogVolume fogD;

	public FogVolume highlight;
	public FogVolume shadow;

	#endregion
	
	/// <summary>
	/// Created once in Start and compared by reference against _currentState to tell which state is
	/// running.
	/// </summary>
	ClosedState closedState;
	OpenState openState;
	TakeoffState takeoffState;
	FlyState flyState;
	FallState fallState;
	ProgressState progressState;
	CompleteState completeState;

	#region State Machine
	
	/// <summary>
	/// Each state is entered once per activation, updated from SunLift's Update and LateUpdate, and
	/// left through Exit, which reports completion through isComplete.
	/// </summary>
	interface IState
	{
		bool isComplete { get; }
		
		void Enter();
		void Update();
		void LateUpdate();
		void Exit();
	}

	/// <summary>
	/// Reported by GetAudioState so outside audio code can follow the sequence.
	/// </summary>
	public enum AudioState
	{
		Unknown,
		Open,
		Stage1,
		Stage2,
		Stage3,
		Falling,
		Tennis,
		Completed,
		Closed
	}

	/// <summary>
	/// Despite the field name this is a first-in first-out queue of states requested while the
	/// current one had not completed.
	/// </summary>
	private Queue<IState> _stateStack = new Queue<IState>();
	private IState _currentState;
	private Vector3 _sphereCoverInitialScale;
	/// <summary>
	/// Holds the last facing angle, so the player keeps facing that way when there is no input.
	/// </summary>
	private float _targetEulerZ;
	/// <summary>
	/// Goes from 0 to 1 during the orb transition and stays at 1 after it, scaling orb opacity, orb
	/// size and orbit speed.
	/// </summary>
	private float _orbProgress;
	private float _currentOrbRotateSpeed;
	/// <summary>
	/// One shared angle in radians that all orbit targets are offset from.
	/// </summary>
	private float _currentOrbAngle;
	private bool _orbTransitionStarted;
	private bool _orbTransitionComplete;
	private Material _orbRingMaterialInstance;

	private bool _didTakeOff;
	/// <summary>
	/// False only until the first flight, which reveals targets with a delay and stagger; later
	/// entries reveal them at once.
	/// </summary>
	private bool targetRevealed;
	/// <summary>
	/// Parent ring world position captured in Start; takeoff starts from it and the fall returns
	/// the rings to it.
	/// </summary>
	private Vector3 _ringInitialPos;
	private Vector3 _ringInitialScale;
	private Vector3 _playerFallLookDirection;

	private bool _isMovingCarrier;
	/// <summary>
	/// Set by switch hits and by re-entering flight; FlyState then winds the fly timer back and
	/// refills ring weights.
	/// </summary>
	private bool _isRecharging;
	/// <summary>
	/// Previous frame's result, kept so UpdateOrbStatus can react to the change.
	/// </summary>
	private bool _allOrbsOn;
	private int _orbsInPlace;
	/// <summary>
	/// Moves at 3 per second, so a full change between colour and white takes a third of a second.
	/// </summary>
	private float _ringWhiteProgress;
	private const float _ringWhiteChangeSpeed = 3f;
	
	int stageIndex;
	SunLiftStage currentStage;

	/// <summary>
	/// Index 0 carries the player's orb and index i the orb of orbGroups[i - 1].
	/// </summary>
	SunLiftCarrierOrbTube[] _orbTubes;

	/// <summary>
	/// Initial state: hides the lift's open-state objects, sets the colliders to the closed
	/// arrangement and passes charge values to the plateau while it lasts.
	/// </summary>
	class ClosedState : IState
	{
		readonly SunLift _sunLift;

		public bool isComplete { get; private set; }

		public ClosedState(SunLift sunLift)
		{
			_sunLift = sunLift;
		}

		public void Enter()
		{
			isComplete = false;

			_sunLift.parentRing.gameObject.SetActive(false);
			_sunLift.floorCircuit.SetActive(false);
			foreach (OrbGroup g in _sunLift.orbGroups)
			{
				g.container.gameObject.SetActive(false);
			}

			foreach (Collider c in _sunLift.enableCollidersOnOpen)
			{
				c.enabled = false;
			}
			foreach (Collider c in _sunLift.disableCollidersOnOpen)
			{
				c.enabled = true;
			}

			// Subscribed on Enter and removed in Exit so charge reaches the plateau only while
			// closed.
			_sunLift.chargeDevice.chargeChanged += OnChargeChange;
		}

		public void Update() {}

		public void LateUpdate() {}

		public void Exit()
		{
			_sunLift.chargeDevice.chargeChanged -= OnChargeChange;
			// Shows zero charge on the plateau once the lift leaves the closed state.
			OnChargeChange(0f);

			isComplete = true;
		}

		void OnChargeChange(float charge)
		{
			if (_sunLift.plateau)
			{
				_sunLift.plateau.SetCharge(charge);
			}
		}
	}

	void OnEnable()
	{
		bulletLiftPlateau.OnEnableObjects += OnEnableObjects;
		Globals.bulletAbility.bulletFired += OnAudioBulletFired;
	}

	/// <summary>
	/// The global bullet ability may already be gone when this runs, hence its check; the plateau
	/// reference is used directly.
	/// </summary>
	private void OnDisable()
	{
		bulletLiftPlateau.OnEnableObjects -= OnEnableObjects;
		if (Globals.bulletAbility != null)
		{
			Globals.bulletAbility.bulletFired -= OnAudioBulletFired;
		}
	}

	/// <summary>
	/// During takeoff, flight and fall, plays the shot sound, adds the quick-rotate sound when the
	/// revealed stage's target movement reports bullet-fired mode, and disallows normal switch
	/// audio once; any shot in another state allows it again.
	/// </summary>
	public void OnAudioBulletFired()
	{
		if (_currentState == takeoffState || _currentState == flyState || _currentState == fallState) // PART OF THE MINIGAME
		{
			Audio.Play(audBulletShoot, this);
			// currentStage.targetMovement is used directly here, so every stage needs one
			// assigned.
			if (currentStage.targetMovement.IsBulletFiredMode() && !currentStage.isHidden)
			{
				Audio.Play(audSwitchRotateQuick, this);
			}
			if (!isNormalSwitchAudioMuted)
			{
				Globals.bulletAbility.SetSwitchAudioPlayAllowance(false);
				isNormalSwitchAudioMuted = true;
			}
		}
		else if (isNormalSwitchAudioMuted)
		{
			Globals.bulletAbility.SetSwitchAudioPlayAllowance(true);
			isNormalSwitchAudioMuted = false;
		}
	}
	
	#endregion
	
	//Shooting state enable objects
	public void OnEnableObjects()
	{
		// Raised by the plateau; shows the open-state objects and stops the ring animation unless
		// it is already idle.
		parentRing.gameObject.SetActive(true);
		floorCircuit.SetActive(true);
		foreach (OrbGroup g in orbGroups)
		{
			g.container.gameObject.SetActive(true);
		}
		SetRingSpinAll(false);
		if (ringAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != ringAnimIdle)
		{
			ringAnimator.Play(ringAnimStop);
		}
		
		//turn on bullet ability for spline example with no orbs
		if (orbGroups.Length == 0 || _allOrbsOn)
		{
			// With no orb groups there is nothing to place, so the activator is turned on straight
			// away.
			bulletActivator.TurnOn(true);
		}
	}

	void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	/// <summary>
	/// The states are built first because the switch handlers and SetState below refer to them.
	/// </summary>
	void Start()
	{
		closedState = new ClosedState(this);
		openState = new OpenState(this);
		takeoffState = new TakeoffState(this);
		flyState = new FlyState(this);
		fallState = new FallState(this);
		progressState = new ProgressState(this);
		completeState = new CompleteState(this);

		chargeDevice.activated += OnDeviceCharged;
		// The bullet switch starts takeoff only from the open state and is ignored at other times.
		bulletSwitch.switchActivated += () =>
		{
			if (_currentState == openState)
			{
				SetState(takeoffState);
			}
		};

		// With no stages the component is disabled before any stage delegate, ring or tube is set
		// up and before any state is entered.
		if (stages.Length == 0)
		{
			enabled = false;
			return;
		}
		
		SetStage(0);
		for (int i = 0, count = stages.Length; i < count; i++)
		{
			var stage = stages[i];
			// switchTarget is declared inside the loop, so each delegate captures its own switch
			// and reports that one.
			stage.delegates = new BulletSwitch.BulletSwitchEvent[stage.targets.Length];
			for (int j = 0, c = stage.targets.Length; j < c; j++)
			{
				var switchTarget = stage.targets[j];
				stage.delegates[j] = () =>
				{
					CheckSwitchActivated(switchTarget);
				};
				switchTarget.switchActivated += stage.delegates[j];
			}
		}

		_ringInitialPos = parentRing.position;
		_ringInitialScale = parentRing.localScale;
		foreach (Ring r in rings)
		{
			r.Setup(ringOpaqueMaterial, ringTransparentMaterial, ringBlurMaterial);
			r.SetActiveColor(0f);
			// Rings flagged disableOnGround stay hidden until takeoff.
			r.transform.gameObject.SetActive(!r.disableOnGround);
		}

		bulletActivator.TurnOff();

		carrier.gameObject.SetActive(false);
		sunLiftBullet.bulletCanonForm.gameObject.SetActive(false);

		// One tube more than there are orb groups, for the player's orb.
		_orbTubes = new SunLiftCarrierOrbTube[orbGroups.Length + 1];
		for (int i = 0; i < _orbTubes.Length; i++)
		{
			_orbTubes[i] = Instantiate(carrierOrbTube).GetComponent<SunLiftCarrierOrbTube>();
			_orbTubes[i].transform.SetParent(carrier.transform, false);

			// Aims each tube at its sphere's first path point seen from above carrierTarget: a
			// point along world +X gives a signed angle of 90 and a local yaw of -90, pitched by
			// -45 and placed 3.8 units out.
			Vector3 dir = (i == 0 ? playerSphereCarrier : orbGroups[i - 1].sphereCarrier).firstPath.path.transforms[0].position - carrierTarget.position;
			dir.y = 0;
			float angle = Vector3.SignedAngle(Vector3.forward, dir, Vector3.up);
			Quaternion localRotation = Quaternion.Euler(-45, -angle, 0);
			_orbTubes[i].transform.localRotation = localRotation;
			_orbTubes[i].transform.localPosition = localRotation * Vector3.forward * 3.8f;

			_orbTubes[i].gameObject.SetActive(false);
		}

		// Reveal bullet activation switch early if player is already close and there are no orbs to place
		if (orbGroups.Length == 0)
		{
			bulletSwitchTrigger.OnTriggerEnterEvent += RevealBulletSwitch;
			
			// Removes itself after the first reveal, so the switch is revealed once per session.
			void RevealBulletSwitch(Collider coll)
			{
				// Entries while the lift is still closed are ignored.
				if (coll == Globals.player.collider && _currentState != closedState)
				{
					bulletSwitch.Reveal();
					bulletSwitchTrigger.OnTriggerEnterEvent -= RevealBulletSwitch;
				}
			}
		}

		SetState(closedState);
		if (audFlyingLoop)
		{
			audFlyingLoop.followPlayer = true;
		}

		if (audPlayerLand)
		{
			audPlayerLand.followPlayer = true;
		}

		if (audMergeToCannon)
		{
			audMergeToCannon.followPlayer = true;
		}
		
		paramFlyingAmp = new AudioParameter(audFlyingLoop, "intensity", this);
	}

	#region Interface Methods
	
	/// <summary>
	/// Entry point for a saved completed lift: hides the boss path and jumps to the complete state.
	/// </summary>
	public void LoadCompleted()
	{
		sunLiftBossPath.gameObject.SetActive(false);
		SetState(completeState);
	}

	/// <summary>
	/// Entry point for a saved opened lift: unlike a live opening, the colliders are swapped at
	/// once instead of after delayColliderToggle.
	/// </summary>
	public void LoadOpened()
	{
		SetState(openState);
		OnEnableObjects();
		foreach (Collider c in enableCollidersOnOpen)
		{
			c.enabled = true;
		}
		foreach (Collider c in disableCollidersOnOpen)
		{
			c.enabled = false;
		}

		bulletLiftPlateau.LoadOpened();
		chargeDevice.LoadFinished();
	}

	#endregion

	void OnDeviceCharged()
	{
		SetState(openState);
	}

	/// <summary>
	/// Handler for every stage switch. Audio is played before SwitchActivated increments
	/// switchesRevealed, so it reflects the count before this hit.
	/// </summary>
	void CheckSwitchActivated(BulletSwitch bulletSwitch)
	{
		if (bulletSwitch != null)
		{
			PlaySwitchHitAudio(bulletSwitch, currentStage);
			currentStage.SaveSwitchState(bulletSwitch);
			currentStage.SwitchActivated();
		}
		// A hit while falling resumes flight; FlyState.Enter runs first, then Restore lifts the
		// player back to the stage height.
		if (_currentState == fallState)
		{
			SetState(flyState);
			flyState.Restore();
		}

		// This also runs right after the restore above, since flyState is then current.
		if (_currentState == flyState)
		{
			_isRecharging = true;
		}
	}

	/// <summary>
	/// Picks the sound from the number of hits before this one: with three targets, hits one and
	/// two play hit01 and hit02 and the third plays stage complete; with five, hits four plays
	/// nothing and five plays stage complete.
	/// </summary>
	private void PlaySwitchHitAudio(BulletSwitch currentSwitch, SunLiftStage currentStage)
	{
		if (currentStage.switchesRevealed == currentStage.targets.Length)
		{
			Audio.PlayAtTransform(audSwitchHitStageComplete, currentSwitch.transform, this); // PART OF THE MINIGAME
			if (ignoreLastSwitchEnvelope)
			{
				// stages.Last() is a Linq call; only the final stage skips the envelope here.
				if (currentStage != stages.Last() && !audNextStageAmpEnvelope.IsRunning())
				{
					audNextStageAmpEnvelope.StartEnvelope(); // PART OF THE MINIGAME
				}
				return;
			}
			
			if (!audNextStageAmpEnvelope.IsRunning())
			{
				audNextStageAmpEnvelope.StartEnvelope(); // PART OF THE MINIGAME
			}
			return;
		}

		switch (currentStage.switchesRevealed)
		{
			case 1:
				Audio.PlayAtTransform(audSwitchHit01, currentSwitch.transform, this);
				break;
			case 2:
				Audio.PlayAtTransform(audSwitchHit02, currentSwitch.transform, this);
				break;
			case 3:
				Audio.PlayAtTransform(audSwitchHit03, currentSwitch.transform, this);
				break;
			default:
				return;
		}
	}
	#region Private Methods

	void Update()
	{
		UpdateOrbStatus();
		
		//animate the orb ring
		float y = Mathf.Sin(Time.timeSinceLevelLoad * 0.75f);
		// The orb ring rocks between -10 and +10 degrees of yaw on a 60 degree tilt, turned toward
		// that at most 30 degrees per second.
		Quaternion targetRotation = Quaternion.Euler(0f, y * 10f, 60f);
		orbRing.rotation = Quaternion.RotateTowards(orbRing.rotation, targetRotation, 30f * Time.deltaTime);

		// A state that reports completion is replaced by the next queued one, or cleared when the
		// queue is empty.
		if (_currentState != null && _currentState.isComplete)
		{
			if (_stateStack.Count > 0)
			{
				_currentState = _stateStack.Dequeue();
				_currentState.Update();
			}
			else
			{
				_currentState = null;
			}
		}
		if (_currentState != null)
		{
			_currentState.Update();
		}
		
		//Grow rings brighter in white on all orbs in or all orbs out
		var setRingBackToColor = false;

		// The rings whiten while all orbs are placed and return to colour otherwise, updating only
		// while the progress is moving.
		if (_allOrbsOn && _ringWhiteProgress < 1f)
		{
			_ringWhiteProgress = Mathf.Min(1f, _ringWhiteProgress + _ringWhiteChangeSpeed * Time.deltaTime);
			setRingBackToColor = true;
		}
		else if(!_allOrbsOn && _ringWhiteProgress > 0f)
		{
			_ringWhiteProgress = Mathf.Max(0f, _ringWhiteProgress - _ringWhiteChangeSpeed * Time.deltaTime);
			setRingBackToColor = true;
		}

		if (setRingBackToColor)
		{
			foreach (Ring r in rings)
			{
				r.SetActiveColor(_ringWhiteProgress);
			}
		}
		//Turn bullet ability on/off in idle based on if all orbs are ON/OFF
		if (!_didTakeOff)
		{
			// Before the first takeoff the bullet activator simply follows whether all orbs are
			// placed.
			if (_allOrbsOn && bulletActivator.state == BulletAbilityActivator.State.TurnedOff)
			{
				bulletActivator.TurnOn(true);
			}
			else if (!_allOrbsOn && bulletActivator.state != BulletAbilityActivator.State.TurnedOff)
			{
				bulletActivator.TurnOff();
			}
		}
		// If both envelopes run in the same frame, the next-stage value is set last and wins.
		if (audTakeoffAmpEnvelope.IsRunning())
		{
			paramFlyingAmp.Set(audTakeoffAmpEnvelope.EvaluateEnvelope()); // PART OF THE MINIGAME
		}
		if (audNextStageAmpEnvelope.IsRunning())
		{
			paramFlyingAmp.Set(audNextStageAmpEnvelope.EvaluateEnvelope()); // PART OF THE MINIGAME
		}

		if (_disableWings)
		{
			Globals.player.playerAnimation.SetWingsOverrideWeight(0f);
		}
	}

	void LateUpdate()
	{
		// Rings and orbs animate after all Updates, so positions set by the states this frame are
		// used.
		UpdateRings();
		UpdateOrbs();
		
		if (_currentState != null)
		{
			_currentState.LateUpdate();
		}
	}

	void OnValidate()
	{
		// Editor-only naming of the array entries after their transforms.
		foreach (Ring ring in rings)
		{
			ring.name = ring.transform != null ? ring.transform.name : "(None)";
		}
	}

	/// <summary>
	/// Counts containers whose orb is fully in place; with no orb groups the count 0 equals the
	/// length, so _allOrbsOn is true but the switch is left to the trigger in Start.
	/// </summary>
	void UpdateOrbStatus()
	{
		_orbsInPlace = 0;
		foreach (OrbGroup orbGroup in orbGroups)
		{
			if (orbGroup.container.OrbFullyInPlace())
			{
				_orbsInPlace++;
			}
		}
		bool allOrbsOnNow = _orbsInPlace == orbGroups.Length;

		if (orbGroups.Length != 0)
		{
			// Reveals the switch on the frame the last orb arrives.
			if (!_allOrbsOn & allOrbsOnNow)
			{
				bulletSwitch.Reveal();
			}
			else if (_allOrbsOn && !allOrbsOnNow && !_orbTransitionStarted)
			{
				// Hides it again when an orb is removed, except once the transition has released
				// the orbs on purpose.
				bulletSwitch.Hide();
			}
		}
		
		_allOrbsOn = allOrbsOnNow;
	}

	void UpdateRings()
	{
		foreach (Ring r in rings)
		{
			r.Update();
		}
	}

	/// <summary>
	/// Skipped while the carrier moves, so ProgressState owns orb positions then.
	/// </summary>
	void UpdateOrbs()
	{
		if (_isMovingCarrier)
			return;
		
		var dir = Vector3.zero;
		// frac is the orb count divided by 360 and is compared with the angle between neighbouring
		// orb directions below.
		float frac = orbGroups.Length / 360f;
		for (var i = 0; i < orbGroups.Length; i++)
		{
			var o = orbGroups[i].orb;
			if (o == null)
				continue;

			o.GetOrbGraphicsController().opaque = _orbProgress;
			// With the default linear curve, an orb is full size at progress 0 and 0.3 at progress
			// 1.
			o.SetScale(Mathf.Lerp(1f, 0.3f, orbScaleCurve.Evaluate(_orbProgress)));

			if (orbGroups.Length > 1) // Make spread out evenly around ring
			{
				var targetDir = (o.transform.position - orbRing.position)
					.normalized;
				if (i > 0)
				{
					// For each orb after the first, the signed angle between its direction and the
					// previous orb's is compared with frac; above a 0.5 difference its orbit
					// target is turned about the ring, scaled by _orbProgress and 0.35 per second.
					var signedAngle = Vector3.SignedAngle(targetDir, dir, orbRing.up);
					var diff = (frac - Mathf.Abs(signedAngle)) * Mathf.Sign(signedAngle);
					if (diff > 0.5f)
					{
						orbGroups[i].orbitTarget.RotateAround(orbRing.position,
							orbRing.up, _orbProgress * diff * 0.35f * Time.deltaTime);
					}
				}

				dir = targetDir;
			}

			// The shared angle advances inside the loop, once for each orb present, and is divided
			// by two pi.
			_currentOrbAngle += _orbProgress * _currentOrbRotateSpeed * orbOrbitSpeed * Time.deltaTime / (Mathf.PI * 2);
			// Orbs are spaced evenly: three orbs sit at 0, 2.09 and 4.19 radians plus the shared
			// angle.
			var angle = (i * Mathf.PI * 2 / orbGroups.Length) + _currentOrbAngle;
			var p = new Vector3(Mathf.Cos(angle) * orbRingRadius, 0f, Mathf.Sin(angle) * orbRingRadius);
			orbGroups[i].orbitTarget.localPosition = p;
		}
	}
	
	/// <summary>
	/// Runs once per session: takes each orb out of its container, records where it started and
	/// picks a trail by graphics style; every container must hold an orb here.
	/// </summary>
	void StartOrbTransition()
	{
		if (_orbTransitionStarted) return;
		_orbTransitionStarted = true;
		
		var startPos = new Vector3[orbGroups.Length];
		for (var i = 0; i < orbGroups.Length; i++)
		{
			var orbContainer = orbGroups[i].container;
			startPos[i] = orbContainer.orbAttachPos.position;
			var orb = orbContainer.GetOrb();
			orb.TurnOffCollider(false);
			orb.SetTransformToFollow(null);
			orbContainer.ReleaseOrb();
			orbGroups[i].orb = orb;
			switch (orb.gfxStyle)
			{
				case Orb.GfxStyles.Transversium:
					orbGroups[i].particleTrail = transversiumOrbParticleTrail;
					break;
				case Orb.GfxStyles.Cloak:
					orbGroups[i].particleTrail = cloakOrbParticleTrail;
					break;
				default:
					break;
			}
		}

		StartCoroutine(Routine());
		StartCoroutine(LowerOrbContainersRoutine());

		// Each frame lerps every orb from its recorded start toward its orbit target's current
		// position and swirls it about the orb ring; with duration 4 at two seconds t is 0.5 and
		// the default curve gives 0.5, halfway and turned -180 degrees.
		IEnumerator Routine()
		{
			var endTime = Time.time + orbTransitionDuration;

			while (true)
			{
				var finalTransition = Time.time > endTime;
				// The last pass is forced to exactly 1, so the orbs land on their targets even if
				// a frame overshoots the end time.
				var t = finalTransition ? 1f : 1f - (endTime - Time.time) / orbTransitionDuration;
				
				for (int i = 0; i < orbGroups.Length; i++)
				{
					float f = orbTransitionCurve.Evaluate(t);
					orbGroups[i].orb.transform.position =
						Vector3.Lerp(startPos[i], orbGroups[i].orbitTarget.position, f);
					orbGroups[i].orb.transform.RotateAround(orbRing.transform.position, Vector3.up,
						f * -360f);
				}

				_orbProgress = t;

				if (finalTransition)
				{
					break;
				}

				yield return null;
			}

			for (int i = 0; i < orbGroups.Length; i++)
			{
				// From here the orbs follow their orbit targets and UpdateOrbs keeps the targets
				// circling.
				orbGroups[i].orb.SetTransformToFollow(orbGroups[i].orbitTarget);
			}

			_orbTransitionComplete = true;
		}
		
		// Lowers the empty containers 0.5 units per second for 5 seconds, 2.5 units in total.
		IEnumerator LowerOrbContainersRoutine()
		{
			var endTime = Time.time + 5f;

			while (Time.time < endTime)
			{
				for (int i = 0, count = orbGroups.Length; i < count; i++)
				{
					orbGroups[i].container.transform.position += Vector3.down * (0.5f * Time.deltaTime);
				}
				yield return null;
			}
		}
	}

	/// <summary>
	/// Does nothing for a stage already shown; the shield sound starts at once even though the
	/// shield appears only after the delay.
	/// </summary>
	void RevealStage(SunLiftStage stage, float delay, float offset)
	{
		if (!stage.isHidden)
		{
			return;
		}

		if (stage.shield != null)
		{
			if(audShield)
			{
				audShield.transformToFollow = stage.shield.transform;
			}
			Audio.Play(audShield, this);
		}

		StartCoroutine(Routine());

		// Waits, shows target movement and shield, waits bulletSwitchRevealDelay, then reveals
		// targets one by one with their saved on/off state and offset seconds between them.
		IEnumerator Routine()
		{
			if (delay > 0f)
			{
				yield return new WaitForSeconds(delay);
			}

			stage.targetMovement.gameObject.SetActive(true);
			if (stage.shield != null)
			{
				stage.shield.gameObject.SetActive(true);
				stage.shield.Reveal();
			}
			if (stage.bulletSwitchRevealDelay > 0f)
			{
				yield return new WaitForSeconds(stage.bulletSwitchRevealDelay);
			}

			// One wait object is reused for every stagger step.
			WaitForSeconds wait = offset > 0f ? new WaitForSeconds(offset) : null;
			for (int i = 0; i < stage.targets.Length; i++)
			{
				var target = stage.targets[i];
				bool state = stage.GetSwitchOn(target);
				target.transform.localScale = Vector3.one;
				target.Reveal(state);
				// With switchesRevealed 1 only index 0 is revealed; after two hits it is 3 and
				// indices 0 to 2 appear.
				if (stage.onlyAutoRevealFirstSwitch && i >= stage.switchesRevealed - 1)
				{
					break;
				}
				if (offset > 0f)
				{
					yield return wait;				
				}
			}

			// The stage counts as hidden until the whole routine has finished.
			stage.isHidden = false;
		}
	}

	void SetStage(int index)
	{
		stageIndex = index;
		currentStage = stages[index];
	}

	/// <summary>
	/// Faces the aim direction while aiming, otherwise the move input, turning the player's
	/// animation about its local Z.
	/// </summary>
	void UpdatePlayerRotation()
	{
		Vector3 input;
		if (Globals.bulletAbility.IsAiming)
		{
			Vector3 bulletHitMarker = Globals.bulletAbility.aimMarker.transform.position;
			Vector3 bulletOriginPos = Globals.bulletAbility.bulletOrb.transform.position;
			input = bulletHitMarker - bulletOriginPos;
		}
		else
		{
			input = PlayerInput.GetMoveInput();
		}
		
		if (input.magnitude > 0f)
		{
			input.Normalize();
			// The angle is measured about the down axis; zero input leaves the previous target in
			// place.
			_targetEulerZ = Vector3.SignedAngle(Vector3.forward, input, Vector3.down);
		}

		float f = Globals.player.playerAnimation.transform.localRotation.eulerAngles.z;
		Vector3 euler = Vector3.zero;
		euler.z = Mathf.LerpAngle(f, _targetEulerZ, playerRotateSpeed * Time.deltaTime);
		Globals.player.playerAnimation.transform.localRotation = Quaternion.Euler(euler);
	}
	
	/// <summary>
	/// Releases ring materials and removes the exact delegates added in Start.
	/// </summary>
	void OnDestroy()
	{
		foreach (Ring r in rings)
		{
			r.Cleanup();
		}

		chargeDevice.activated -= OnDeviceCharged;

		foreach (SunLiftStage stage in stages)
		{
			if (stage.delegates == null || stage.targets == null)
			{
				continue;
			}

			// Min keeps the loop within both arrays if their lengths differ.
			for (int i = 0; i < Math.Min(stage.targets.Length, stage.delegates.Length); i++)
			{
				stage.targets[i].switchActivated -= stage.delegates[i];
			}
		}
	}

	/// <summary>
	/// With no current state the new one is entered directly; otherwise the current one exits and
	/// is replaced only if Exit marked it complete, else the new one waits in the queue.
	/// </summary>
	void SetState(IState state)
	{
		if (_currentState == null)
		{
			_currentState = state;
			_currentState.Enter();
		}
		else
		{
			_currentState.Exit();
			if (_currentState.isComplete)
			{
				_currentState = state;
				_currentState.Enter();
			}
			else
			{
				_stateStack.Enqueue(state);
			}
		}
	}

	void SetRingSpinAll(bool enable)
	{
		foreach (Ring ring in rings)
		{
			ring.shouldSpin = enable;
		}
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Maps the current state to an audio state; takeoff, flight, complete and no state fall
	/// through to the stage number, with stage 3 and beyond giving Unknown.
	/// </summary>
	public AudioState GetAudioState()
	{
		var audioState = AudioState.Unknown;
		
		if (_currentState == closedState)
		{
			audioState = AudioState.Closed;
		}
		else if (_currentState == fallState)
		{
			audioState = AudioState.Falling;
		}
		else if (_currentState == openState)
		{
			audioState = AudioState.Open;
		}
		else if (_currentState == progressState)
		{
			switch (progressState.GetState())
			{
				// A sleeping progress state keeps Unknown.
				case ProgressState.State.Sleeping:
					break;
				case ProgressState.State.Starting:
				case ProgressState.State.ChargingShot:
				case ProgressState.State.IsShooting:
				case ProgressState.State.PlayerDied:
					audioState = AudioState.Tennis;
					break;
				case ProgressState.State.IsDefeated:
				case ProgressState.State.Ending:
					audioState = AudioState.Completed;
					break;
			}
		}
		else
		{
			switch (stageIndex)
			{
				case 0:
					audioState = AudioState.Stage1;
					break;
				case 1:
					audioState = AudioState.Stage2;
					break;
				case 2:
					audioState = AudioState.Stage3;
					break;
				default:
					audioState = AudioState.Unknown;
					break;
			}
		}

		return audioState;
	}

	public SunLiftBullet GetBullet()
	{
		return sunLiftBullet;
	}

	#endregion

	/// <summary>
	/// Opens the plateau and, delayColliderToggle seconds in, swaps the collider sets; Exit swaps
	/// them right away if that moment has not come yet.
	/// </summary>
	class OpenState : IState
	{
		readonly SunLift _sunLift;
		float _timer;
		bool _didToggleColliders;

		public bool isComplete { get; private set; }

		public OpenState(SunLift sunLift)
		{
			_sunLift = sunLift;
		}

		public void Enter()
		{
			isComplete = false;

			_timer = 0f;
			_didToggleColliders = false;

			_sunLift.plateau.Open();
			
			// After a fall, or with no orbs to place, the activator is turned on straight away.
			if (_sunLift._didTakeOff || _sunLift.orbGroups.Length == 0)
			{
				_sunLift.bulletActivator.TurnOn(true);
			}

			Globals.player.playerAnimation.isSunLiftBullet = false;
		}

		public void Update()
		{
			_timer += Time.deltaTime;

			// True only on the frame the timer crosses the delay: with 2.1, a step from 2.08 to
			// 2.11 triggers it.
			if (_timer - Time.deltaTime < _sunLift.delayColliderToggle && _timer >= _sunLift.delayColliderToggle)
			{
				ToggleColliders();
			}
		}

		public void LateUpdate() {}

		public void Exit()
		{
			ToggleColliders();
			
			isComplete = true;
		}

		void ToggleColliders()
		{
			// Keeps the swap from running twice between the timed call and Exit.
			if (_didToggleColliders)
			{
				return;
			}

			_didToggleColliders = true;
			foreach (Collider c in _sunLift.enableCollidersOnOpen)
			{
				c.enabled = true;
			}
			foreach (Collider c in _sunLift.disableCollidersOnOpen)
			{
				c.enabled = false;
			}
		}
	}

	/// <summary>
	/// Lifts the player and rings to takeoffTarget over takeoffDuration, starts the orb transition,
	/// then unlocks the bullet switch and hands over to flight.
	/// </summary>
	class TakeoffState : IState
	{
		readonly SunLift _sunLift;
		float _timer;

		Vector3 _playerStartPosition;
		bool _playerIsFlying;

		public bool isComplete { get; private set; }

		public TakeoffState(SunLift sunLift)
		{
			_sunLift = sunLift;
		}

		public void Enter()
		{
			isComplete = false;

			_timer = 0f;
			_sunLift._didTakeOff = true;

			_sunLift.bulletActivator.TurnOn(false);
			
			Audio.Play(_sunLift.audFlyingLoop, _sunLift); // PART OF THE MINIGAME
			if (!_sunLift.audTakeoffAmpEnvelope.IsRunning())
			{
				_sunLift.audTakeoffAmpEnvelope.StartEnvelope();
			}

			// Every takeoff, including one after a fall, starts from stage 0 with all switches off
			// and hidden.
			for (int i = 0, count = _sunLift.stages.Length; i < count; i++)
			{
				_sunLift.stages[i].Reset();
			}
			_sunLift.SetStage(0);
			
			Globals.player.Freeze();
			Globals.player.FreezePhysics();
			Globals.player.playerAnimation.GetAnimator().SetFloat("_speed", 0f);
			Globals.player.playerAnimation.PlayBulletLiftTakeoff();
			_playerIsFlying = false;

			PlayerInput.inputFrozen = true;
			Globals.player.SetPlayerIsJumping(true);
			_playerStartPosition = Globals.player.transform.position;

			// Cleared so UpdateOrbs drives the orbit targets again.
			_sunLift._isMovingCarrier = false;
			_sunLift._targetEulerZ = Globals.player.playerAnimation.transform.localRotation.eulerAngles.z;
			_sunLift._currentOrbRotateSpeed = _sunLift.orbRotateSpeed;

			_sunLift.SetRingSpinAll(true);
			AnimatorStateInfo ringAnimInfo = _sunLift.ringAnimator.GetCurrentAnimatorStateInfo(0);
			if (ringAnimInfo.shortNameHash != ringAnimFly)
			{
				// The start animation is skipped when the rings are already in Fly.
				_sunLift.ringAnimator.Play(ringAnimStart);
			}
			_sunLift.StartOrbTransition();

			_sunLift.bulletActivator.orbitalSpeedFactor = _sunLift.particleOrbitalSpeedFactor;

			foreach (Ring i in _sunLift.rings)
			{
				if (i.disableOnGround)
				{
					i.transform.gameObject.SetActive(true);
				}
			}
			
			// orbGroup.orb is filled by StartOrbTransition just above, so that call has to come
			// first.
			foreach (OrbGroup orbGroup in _sunLift.orbGroups)
			{
				orbGroup.orb.TurnOffCollider(false);
				if (orbGroup.particleTrail != null)
				{
					orbGroup.particleTrail.Play(true);
				}
			}

			if (_sunLift.sunLiftBossPath)
			{
				_sunLift.sunLiftBossPath.Takeoff();
			}
			
			_sunLift._isMovingCarrier = false;
			
			if (_sunLift.takeOffRumble != null)
			{
				RumbleManager.Rumble(_sunLift.takeOffRumble, _sunLift.gameObject);
			}
			_sunLift._disableWings = true;
		}

		public void Update()
		{
			_timer += Time.deltaTime;

			var done = false;
			if (_timer >= _sunLift.takeoffDuration)
			{
				_timer = _sunLift.takeoffDuration;
				done = true;
			}

			var takeoffTarget = _sunLift.takeoffTarget.position;
			// Despite its name, rotation holds the ring's world position for this frame, lerped
			// from the ground position to one unit above takeoffTarget.
			var rotation = Vector3.Lerp(_sunLift._ringInitialPos, takeoffTarget + _sunLift._offsetFromPlayer,
				_sunLift.takeoffCurve.Evaluate(_timer / _sunLift.takeoffDuration));

			var playerT = _sunLift.playerTakeoffCurve.Evaluate(_timer / _sunLift.takeoffDuration);
			// LerpUnclamped lets the player curve overshoot the target and settle back.
			Globals.player.transform.position = Vector3.LerpUnclamped(_playerStartPosition, takeoffTarget, playerT);
			Globals.player.SetVelocity(Vector3.zero);

			// Input and the fly-in animation start once the player curve passes 0.95.
			if (!_playerIsFlying && playerT > 0.95f)
			{
				PlayerInput.inputFrozen = false;
				Globals.player.playerAnimation.isSunLiftBullet = true;
				Globals.player.playerAnimation.PlayBulletLiftFlyIn();
				_playerIsFlying = true;
			}

			if (!PlayerInput.inputFrozen)
			{
				_sunLift.UpdatePlayerRotation();
			}

			_sunLift.parentRing.position = rotation;
			// The orb ring is carried along only until the orbs follow their own targets.
			if (!_sunLift._orbTransitionComplete)
			{
				_sunLift.orbRing.position = rotation;
			}

			// Switching here still lets the rest of this Update run for the frame.
			if (done)
			{
				_sunLift.bulletSwitch.UnlockSwitch();
				_sunLift.SetState(_sunLift.flyState);
			}

			// Extra tumble fades linearly over takeoff, half strength at half the duration and ten
			// times the rotation factor.
			float diminish = 1f - _timer / _sunLift.takeoffDuration;
			foreach (Ring r in _sunLift.rings)
			{
				r.AddRotationOffset(Quaternion.Euler(r.rotationSpeed *
					(r.rotationFactor * 10f * diminish * Time.deltaTime)));
			}

			foreach(OrbGroup g in _sunLift.orbGroups)
			{
				if (g.particleTrail != null)
				{
					g.particleTrail.transform.position = g.orb.transform.position;
				}
			}
			
			// Lighting is driven only when all ten light and fog references are set; otherwise the
			// rest of the update is skipped.
			if (!_sunLift.lightA || !_sunLift.lightB || !_sunLift.lightC || !_sunLift.lightD || !_sunLift.fogA || !_sunLift.fogB || !_sunLift.fogC || !_sunLift.fogD || !_sunLift.highlight || !_sunLift.shadow)
			{
				return;
			}
			
			_sunLift.lightA.intensity = playerT * _sunLift.lightABCIntensity;
			_sunLift.lightB.intensity = 0f;
			_sunLift.lightC.intensity = 0f;
			_sunLift.lightD.intensity = 0f;
		}

		public void LateUpdate() {}

		public void Exit()
		{
			isComplete = true;
		}
	}

	/// <summary>
	/// One stage of flight, entered anew for every stage and after a fall restore. The player rises
	/// to the stage height, then _flyTimer counts up from minus the warm-up; each hit winds it
	/// back, and half a second past flyDuration the player falls.
	/// </summary>
	class FlyState : IState
	{
		readonly SunLift _sunLift;

		float _stateTimer;
		float _flyTimer;

		Vector3 flyPosStart;
		Vector3 ringRecoverPos;
		bool _restore;
		bool _wasRising;
		bool _wasRisingTrails;

		public bool isComplete { get; private set; }

		public FlyState(SunLift sunLift)
		{
			_sunLift = sunLift;
		}

		public void Enter()
		{
			isComplete = false;

			_restore = false;
			_wasRising = false;
			_wasRisingTrails = false;

			// The first flight reveals with a delay and a 0.25 second stagger; later entries
			// reveal at once and start a recharge.
			if (!_sunLift.targetRevealed)
			{
				_sunLift.RevealStage(_sunLift.currentStage, _sunLift.targetsRevealDelay, 0.25f);
				_sunLift.targetRevealed = true;	
			}
			else
			{
				_sunLift._isRecharging = true;
				_sunLift.RevealStage(_sunLift.currentStage, 0f, 0f);
			}
			
			flyPosStart = Globals.player.transform.position;

			Globals.player.Freeze();
			Globals.player.FreezePhysics();
			Globals.player.SetPlayerIsJumping(true);
			PlayerInput.inputFrozen = false;

			Globals.player.playerAnimation.GetAnimator().SetFloat("_speed", 0f);
			var currentState = Globals.player.playerAnimation.GetAnimator().GetCurrentAnimatorStateInfo(0);
			if (currentState.shortNameHash != PlayerAnimation.BulletLiftAnim.FlyIn ||
			    currentState.shortNameHash != PlayerAnimation.BulletLiftAnim.Fly)
			{
				Globals.player.playerAnimation.PlayBulletLiftFly();
			}

			Globals.player.playerAnimation.isSunLiftBullet = true;

			if (_sunLift.sunLiftBossPath)
			{
				_sunLift.sunLiftBossPath.NextShootStage();
			}
			
			_stateTimer = 0f;
			// With a warm-up of 2 and flyDuration 10, the player falls after 12.5 seconds with no
			// hits.
			_flyTimer = -_sunLift.currentStage.initialWarmUpTime;
			foreach (OrbGroup orbGroup in _sunLift.orbGroups)
			{
				orbGroup.orb.TurnOffCollider(false);
				if (orbGroup.particleTrail != null)
				{
					orbGroup.particleTrail.Play(true);
				}
			}
		}

		/// <summary>
		/// Called right after Enter when a hit ends a fall: the timer is set to flyDuration so the
		/// recharge winds it back, and _restore lifts the player from where they were.
		/// </summary>
		public void Restore()
		{
			_sunLift._isRecharging = true;
			_flyTimer = _sunLift.flyDuration;
			_restore = true;
			if (_sunLift.sunLiftBossPath)
			{
				_sunLift.sunLiftBossPath.GoToStage(_sunLift.stageIndex + 1);
			}

			Audio.Play(_sunLift.audFlyingLoop, _sunLift); // PART OF THE MINIGAME
			if (!_sunLift.audNextStageAmpEnvelope.IsRunning())
			{
				_sunLift.audNextStageAmpEnvelope.StartEnvelope(); // PART OF THE MINIGAME
			}
		}

		public void Update()
		{
			var pastStateTimer = _stateTimer;
			_stateTimer += Time.deltaTime;
			
			// The stage rises for riseDuration seconds after entry; the XOR below plays the rise
			// or fly-in animation only on the frame this changes.
			var rising = _stateTimer < _sunLift.currentStage.riseDuration;
			
			if (rising ^ _wasRising)
			{
				_wasRising = rising;

				if (rising)
				{
					Globals.player.playerAnimation.PlayBulletLiftRise();
				}
				else
				{
					Globals.player.playerAnimation.PlayBulletLiftFlyIn();
				}
			}

			if (rising)
			{
				var origin = _sunLift.takeoffTarget.position;

				// Adds the rise heights of every stage up to the current one.
				for (int i = 0; i <= _sunLift.stageIndex; i++)
				{
					origin.y += _sunLift.stages[i].riseHeight;
				}

				var takeoffTarget = origin;
				
				var playerStart = flyPosStart;
				var t = _sunLift.playerRiseCurve.Evaluate(_stateTimer / _sunLift.currentStage.riseDuration);
				Globals.player.transform.position = Vector3.LerpUnclamped(playerStart, takeoffTarget, t);
				Globals.player.SetVelocity(Vector3.zero);

				// Rings follow the player's lerp one unit higher, on their own curve.
				var ringStart = playerStart + _sunLift._offsetFromPlayer;
				var ringTarget = takeoffTarget + _sunLift._offsetFromPlayer;
				var t2 = _sunLift.riseCurve.Evaluate(_stateTimer / _sunLift.currentStage.riseDuration);
				var pos = Vector3.LerpUnclamped(ringStart, ringTarget, t2);

				_sunLift.orbRing.position = pos;
				_sunLift.parentRing.position = pos;
				ringRecoverPos = pos;

				// During the rise the previous stage's light fades out as the current one fades in
				// with the player curve.
				if (_sunLift.lightA && _sunLift.lightB && _sunLift.lightC && _sunLift.lightD && _sunLift.fogA && _sunLift.fogB && _sunLift.fogC && _sunLift.fogD && _sunLift.highlight && _sunLift.shadow)
				{
					switch (_sunLift.stageIndex)
					{
						case 0:
							_sunLift.lightA.intensity = t * _sunLift.lightABCIntensity;
							_sunLift.lightB.intensity = 0f;
							_sunLift.lightC.intensity = 0f;
							_sunLift.lightD.intensity = 0f;
							break;
						case 1:
							_sunLift.lightA.intensity = (1f - t) * _sunLift.lightABCIntensity;
							_sunLift.lightB.intensity = t * _sunLift.lightABCIntensity;
							_sunLift.lightC.intensity = 0f;
							_sunLift.lightD.intensity = 0f;
							break;
						case 2:
							_sunLift.lightA.intensity = 0f;
							_sunLift.lightB.intensity = (1f - t) * _sunLift.lightABCIntensity;
							_sunLift.lightC.intensity = t * _sunLift.lightABCIntensity;
							_sunLift.lightD.intensity = 0f;
							break;
					}
				}
			}
			else
			{
				if (_sunLift.lightA && _sunLift.lightB && _sunLift.lightC && _sunLift.lightD && _sunLift.fogA && _sunLift.fogB && _sunLift.fogC && _sunLift.fogD && _sunLift.highlight && _sunLift.shadow)
				{
					switch (_sunLift.stageIndex)
					{
						case 0:
							_sunLift.lightA.intensity = _sunLift.lightABCIntensity;
							_sunLift.lightB.intensity = 0f;
							_sunLift.lightC.intensity = 0f;
							_sunLift.lightD.intensity = 0f;
							break;
						case 1:
							_sunLift.lightA.intensity = 0f;
							_sunLift.lightB.intensity = _sunLift.lightABCIntensity;
							_sunLift.lightC.intensity = 0f;
							_sunLift.lightD.intensity = 0f;
							break;
						case 2:
							_sunLift.lightA.intensity = 0f;
							_sunLift.lightB.intensity = 0f;
							_sunLift.lightC.intensity = _sunLift.lightABCIntensity;
							_sunLift.lightD.intensity = 0f;
							break;
					}
				}
			}

			// Orb trails stop emitting during the rise and start again once it ends.
			if (rising ^ _wasRisingTrails)
			{
				var transV = _sunLift.transversiumOrbParticleTrail.emission;
				var cloak = _sunLift.cloakOrbParticleTrail.emission;
				if (rising && _sunLift.stageIndex < _sunLift.stages.Length)
				{
					transV.enabled = false;
					cloak.enabled = false;
				}
				else
				{
					transV.enabled = true;
					cloak.enabled = true;
				}

				_wasRisingTrails = rising;
			}

			// takeoffCurve is evaluated on raw seconds here, so the restore lasts as long as the
			// curve's own time range.
			if (_restore)
			{
				var takeoffTarget = _sunLift.takeoffTarget.position;

				for (int i = 0; i <= _sunLift.stageIndex; i++)
				{
					takeoffTarget.y += _sunLift.stages[i].riseHeight;
				}

				var t = _sunLift.takeoffCurve.Evaluate(_stateTimer);
				Globals.player.transform.position =
					Vector3.Lerp(flyPosStart, takeoffTarget, t);
				Globals.player.SetVelocity(Vector3.zero);

				var ringStart = flyPosStart + _sunLift._offsetFromPlayer;
				var ringTarget = takeoffTarget + _sunLift._offsetFromPlayer;
				var pos = Vector3.Lerp(ringStart, ringTarget, t);
				
				_sunLift.orbRing.position = pos;
				_sunLift.parentRing.position = pos;
				ringRecoverPos = pos;
						
				if (t >= 1)
				{
					_restore = false;
				}
			}
			
			// Half a second into a stage after the first, the previous stage is hidden and its
			// shield sound stopped, once.
			if (_sunLift.stageIndex > 0 && pastStateTimer < 0.5f && _stateTimer >= 0.5f)
			{
				var previousStage = _sunLift.stages[_sunLift.stageIndex - 1];
				if (previousStage.shield != null)
				{
					Audio.Stop(_sunLift.audShield, _sunLift);
				}
				previousStage.Hide();
			}

			// While recharging, the timer drops 10 per second down to flyDuration minus
			// slowdownDuration: from 9 with 10 and 6 it reaches 4 in half a second.
			if (_sunLift._isRecharging)
			{
				// A ring still near its ground position is moved to the last flight position.
				if (Vector3.Distance(_sunLift.parentRing.position, _sunLift._ringInitialPos) < 1f)
				{
					_sunLift.parentRing.position = ringRecoverPos;
				}
				
				_flyTimer -= 10f * Time.deltaTime;
				foreach (Ring r in _sunLift.rings)
				{
					r.Recharge();
				}

				var min = _sunLift.flyDuration - _sunLift.currentStage.slowdownDuration;

				if (_flyTimer <= min)
				{
					_flyTimer = min;
					// The recharge ends only once the timer is clamped and the rise is over.
					if (_stateTimer > _sunLift.currentStage.riseDuration)
					{
						_sunLift._isRecharging = false;
					}
				}
			}
			else
			{
				_flyTimer += Time.deltaTime;
			}


			_sunLift.UpdatePlayerRotation();

			// Zero until the timer reaches flyDuration minus shrinkDuration: with 10 and 1.5, a
			// timer of 9.25 gives 0.5; past flyDuration it goes above 1.
			var shrinkT = Mathf.Max(0f, _flyTimer - _sunLift.flyDuration + _sunLift.shrinkDuration) /
			              _sunLift.shrinkDuration;
			var scale = _sunLift._ringInitialScale;
			scale *= _sunLift.shrinkCurve.Evaluate(shrinkT);

			// Rings drop out in order: ring i keeps spinning while rptF is at most i plus 0.99, so
			// with four rings and shrinkT 0.5 rings 0 and 1 stop and 2 and 3 spin.
			var rptF = shrinkT * _sunLift.rings.Length;

			for (int i = 0; i < _sunLift.rings.Length; i++)
			{
				if (1f - Mathf.Clamp01(rptF - i - 0.99f) >= 1f)
				{
					_sunLift.rings[i].shouldSpin = true;
					_sunLift.rings[i].shouldDisappear = false;
					continue;
				}

				// A ring that just stopped bursts its particles once and starts fading out.
				if (_sunLift.rings[i].shouldSpin)
				{
					_sunLift.rings[i].particles.transform.SetPositionAndRotation(_sunLift.rings[i].transform.position,
						_sunLift.rings[i].transform.rotation);
					_sunLift.rings[i].particles.Play();
					_sunLift.rings[i].shouldDisappear = true;
				}
			
				_sunLift.rings[i].shouldSpin = false;
			}

			// The shrink scale computed above is applied only to the activator aura.
			if (_sunLift.bulletActivatorParticlesAura != null)
			{
				_sunLift.bulletActivatorParticlesAura.localScale = scale;
			}

			var speedFrac = Mathf.InverseLerp(_sunLift.flyDuration - _sunLift.currentStage.slowdownDuration,
				_sunLift.flyDuration,
				_flyTimer);
			_sunLift._currentOrbRotateSpeed =
				Mathf.Lerp(_sunLift.orbRotateSpeed, _sunLift.orbRotateSpeed, speedFrac);

			// The stage is done when every target switch reports on.
			var done = true;
			foreach (BulletSwitch t in _sunLift.currentStage.targets)
			{
				if (!t.IsSwitchOn())
				{
					done = false;
					break;
				}
			}

			if (done)
			{
				// A further stage re-enters flight through SetState, which exits and re-enters
				// this same state.
				if (_sunLift.stageIndex < _sunLift.stages.Length - 1)
				{
					_sunLift.SetStage(_sunLift.stageIndex + 1);
					_sunLift.SetState(_sunLift.flyState);
				}
				else if (!_restore)
				{
					_sunLift.SetState(_sunLift.progressState);
					Audio.Stop(_sunLift.audShield, _sunLift); // PART OF THE MINIGAME
					Audio.Play(_sunLift.audSwitchesComplete, _sunLift);
				}
			}
			
			// Half a second of grace past flyDuration before the fall begins.
			if (_flyTimer >= _sunLift.flyDuration + 0.5f)
			{
				if (_sunLift.bulletActivator.state == BulletAbilityActivator.State.Inside)
				{
					ringRecoverPos = _sunLift.parentRing.position;
				}
				_sunLift.SetState(_sunLift.fallState);
				Audio.Play(_sunLift.audSwitchesFailed, _sunLift); // PART OF THE MINIGAME
			}
			foreach(OrbGroup g in _sunLift.orbGroups)
			{
				if (g.particleTrail != null)
				{
					g.particleTrail.transform.position = g.orb.transform.position;
				}
			}
		}

		public void LateUpdate() {}

		public void Exit()
		{
			_sunLift.bulletActivator.orbitalSpeedFactor = 1f;

			foreach (OrbGroup orbGroup in _sunLift.orbGroups)
			{
				orbGroup.orb.TurnOnCollider();
			}

			isComplete = true;
		}
	}

	/// <summary>
	/// Throws the player up, hides the stage after 1.25 seconds, dims its light, and 0.3 seconds
	/// after landing returns to the open state; the rings follow the player until every ring weight
	/// has decayed, then reset to the ground.
	/// </summary>
	class FallState : IState
	{
		readonly SunLift _sunLift;

		float _stateTimer;

		bool _hasHiddenStage;
		bool _hasResetRings;
		bool _isStunned;
		bool _isGrounded;
		float _groundedTime;
		int stageFallenFrom;

		public bool isComplete { get; private set; }

		public bool isGrounded => _isGrounded;

		public FallState(SunLift sunLift)
		{
			_sunLift = sunLift;
		}

		public void Enter()
		{
			isComplete = false;

			_hasHiddenStage = false;
			_hasResetRings = false;

			_isStunned = true;
			_isGrounded = false;
			// Infinity keeps the stun check false until the landing sets a real time.
			_groundedTime = float.PositiveInfinity;
			_stateTimer = 0f;
			stageFallenFrom = _sunLift.stageIndex;

			_sunLift._playerFallLookDirection = Globals.player.playerAnimation.transform.up.Flattened();

			Globals.player.UnFreeze();
			Globals.player.UnFreezePhysics();
			Globals.player.playerAnimation.PlayFallSunLift();
			// The upward launch at 12 units per second begins the fall.
			Globals.player.SetVelocity(Vector3.up * 12f);
			
			Audio.Stop(_sunLift.audFlyingLoop, _sunLift); // PART OF THE MINIGAME
			Audio.Play(_sunLift.sunLiftBossPath.audSwellLow, _sunLift.sunLiftBossPath); // PART OF THE MINIGAME

			//Keep player from receiving input while bullet is hitting objects
			if (!Globals.bulletAbility.IsAiming)
			{
				PlayerInput.inputFrozen = true;
			}

			// Spin is switched off so ring weights decelerate toward zero, which the ring reset
			// below waits for.
			_sunLift.SetRingSpinAll(false);
			if (_sunLift.ringAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != ringAnimIdle)
			{
				_sunLift.ringAnimator.CrossFadeInFixedTime(ringAnimStop, 0.2f);
			}

			if (_sunLift.sunLiftBossPath)
			{
				_sunLift.sunLiftBossPath.Reset(0);
			}
			
			foreach (OrbGroup orbGroup in _sunLift.orbGroups)
			{
				orbGroup.orb.TurnOffCollider(false);
			}
			
			if (_sunLift.fallRumble != null)
			{
				RumbleManager.Rumble(_sunLift.fallRumble, _sunLift.gameObject);
			}
			_sunLift._disableWings = true;
		}

		public void Update()
		{
			_stateTimer += Time.deltaTime;

			Globals.player.SetDesiredLookAt(Globals.player.transform.position + _sunLift._playerFallLookDirection);

			// After 1.25 seconds any aimed charge is cancelled and the stage is hidden once.
			if (_stateTimer > 1.25f)
			{
				if (Globals.bulletAbility.IsAiming)
				{
					Globals.bulletAbility.CancelCharge();
				}
				
				if (!_hasHiddenStage)
				{
					PlayerInput.inputFrozen = true;
					_sunLift.currentStage.Hide();
					_hasHiddenStage = true;
				}
			}
			
			//If bullet is cancelled, hide puzzle after delay
			if (!_hasHiddenStage && _stateTimer > 1.75f)
			{
				PlayerInput.inputFrozen = true;
				_sunLift.currentStage.Hide();
				_hasHiddenStage = true;
			}
			
			if (_sunLift.lightA && _sunLift.lightB && _sunLift.lightC && _sunLift.lightD && _sunLift.fogA && _sunLift.fogB && _sunLift.fogC && _sunLift.fogD && _sunLift.highlight && _sunLift.shadow)
			{
				switch (stageFallenFrom)
				{
					case 0:
						// InverseLerp from 3 to 1.25 gives full light up to 1.25 seconds and none
						// from 3 seconds; at 2.125 seconds it is half.
						_sunLift.lightA.intensity = _sunLift.lightABCIntensity * Mathf.InverseLerp(3f, 1.25f, _stateTimer);
						_sunLift.lightB.intensity = 0f;
						_sunLift.lightC.intensity = 0f;
						_sunLift.lightD.intensity = 0f;
						break;
					case 1:
						_sunLift.lightA.intensity = 0f;
						_sunLift.lightB.intensity = _sunLift.lightABCIntensity * Mathf.InverseLerp(3f, 1.25f, _stateTimer);
						_sunLift.lightC.intensity = 0f;
						_sunLift.lightD.intensity = 0f;
						break;
					case 2:
						_sunLift.lightA.intensity = 0f;
						_sunLift.lightB.intensity = 0f;
						_sunLift.lightC.intensity = _sunLift.lightABCIntensity * Mathf.InverseLerp(3f, 1.25f, _stateTimer);
						_sunLift.lightD.intensity = 0f;
						break;
				}
			}
			
			// The first frame with a ground collider counts as the landing.
			if (!_isGrounded && Globals.player.GetCurrentGroundCollider() != null)
			{
				Globals.player.playerAnimation.PlayLandSunLift();
				Globals.player.SetPlayerIsJumping(false);
				_isGrounded = true;
				_groundedTime = Time.time;
				
				if (_sunLift.playerLandRumble != null)
				{
					RumbleManager.Rumble(_sunLift.playerLandRumble, Globals.player.gameObject);
				}
				Audio.Play(_sunLift.audPlayerLand, _sunLift);  // PART OF THE MINIGAME

				if (_sunLift.lightA && _sunLift.lightB && _sunLift.lightC && _sunLift.lightD && _sunLift.fogA && _sunLift.fogB && _sunLift.fogC && _sunLift.fogD && _sunLift.highlight && _sunLift.shadow)
				{
					_sunLift.lightA.intensity = 0f;
					_sunLift.lightB.intensity = 0f;
					_sunLift.lightC.intensity = 0f;
					_sunLift.lightD.intensity = 0f;
				}
			}

			// Input returns 0.3 seconds after landing and the open state begins.
			if (_isGrounded && _isStunned && _groundedTime + 0.3f < Time.time)
			{
				PlayerInput.inputFrozen = false;
				_isStunned = false;
				_sunLift.SetState(_sunLift.openState);
			}

			//reset ring to the bullet before the force reset
			if (!_hasResetRings)
			{
				// Until the reset, the rings stay one unit above the player's animation.
				_sunLift.parentRing.position = Globals.player.playerAnimation.transform.position + _sunLift._offsetFromPlayer;
			}

			// The reset waits until the player is not aiming and every ring weight is zero, since
			// Ring.Reset leaves weight unchanged.
			if (!Globals.bulletAbility.IsAiming && !_hasResetRings)
			{
				bool allWeightsZero = true;
				foreach (Ring r in _sunLift.rings)
				{
					if (r.weight > 0f)
					{
						allWeightsZero = false;
						break;
					}
				}

				if (allWeightsZero)
				{
					_sunLift.parentRing.position = _sunLift._ringInitialPos;
					_sunLift.parentRing.localScale = Vector3.one;
					if (_sunLift.bulletActivatorParticlesAura != null)
					{
						_sunLift.bulletActivatorParticlesAura.localScale = Vector3.one;
					}

					foreach (Ring r in _sunLift.rings)
					{
						r.Reset();
					}

					foreach (Ring r in _sunLift.rings)
					{
						if (r.disableOnGround)
						{
							r.transform.gameObject.SetActive(false);
						}
					}
					_hasResetRings = true;
				}
			}
		}

		public void LateUpdate()
		{
		}

		public void Exit()
		{
			// Puts the orb ring back at the takeoff height so the orbs circle there again.
			_sunLift.orbRing.position = _sunLift.takeoffTarget.position + _sunLift._offsetFromPlayer;
			foreach (OrbGroup orbGroup in _sunLift.orbGroups)
			{
				orbGroup.orb.TurnOnCollider();
			}

			isComplete = true;
		}
	}

	/// <summary>
	/// Boss exchange and ending. After carrierDelay the carrier appears and absorbs the orbs; when
	/// its start clip finishes the player becomes a cannon that charges and shoots; bullet events
	/// move between shooting, hit, defeat and death; defeat leads to the Transport clip, which
	/// HandleCarrier drives until the complete state.
	/// </summary>
	class ProgressState : IState
	{
		public enum State
		{
			Sleeping,
			Starting,
			ChargingShot,
			IsShooting,
			IsDefeated,
			PlayerDied,
			Ending
		}

		readonly SunLift _sunLift;

		float _timer;
		float _stateTime;
		int _previousCarrierAnimationFrame;
		Vector3 _startPos;
		Orb _playerOrb;
		Vector3 _bulletScale;
		CompositorParams _compositor;
		float _initialFieldOfView;

		bool _hideBlackSphere;
		float _blackSphereScale;

		bool _playerHasLanded = false;

		State _state;

		/// <summary>
		/// Every assignment restarts _stateTime, even to the same value, so OnPlayerHit setting
		/// ChargingShot again restarts its 3 and 5 second timings.
		/// </summary>
		State state
		{
			get => _state;
			set
			{
				_stateTime = 0f;
				_state = value;
			}
		}

		/// <summary>
		/// Seconds a released sphere takes to reach its path.
		/// </summary>
		const float releaseDuration = 2f;
		/// <summary>
		/// 0 is the normal camera and 1 the boss camera view.
		/// </summary>
		float _cameraBlend = 0f;
		float _cameraBlendBulletOverride;
		Vector3 _initialOrbRingScale;
		/// <summary>
		/// Makes the end lighting snap happen only once.
		/// </summary>
		bool hasDoneEndPop;

		public bool isComplete { get; private set; }

		public ProgressState(SunLift sunLift)
		{
			_sunLift = sunLift;
		}

		public State GetState()
		{
			return _state;
		}

		public void Enter()
		{
			isComplete = false;

			_timer = 0f;
			state = State.Sleeping;
			_previousCarrierAnimationFrame = 0;

			_cameraBlend = 0f;
			_blackSphereScale = 1f;
			_initialOrbRingScale = _sunLift.orbRing.localScale;

			_playerHasLanded = false;

			_sunLift.bulletActivator.TurnOff();
			_sunLift.bulletActivator.enabled = false;
			
			// The player must be carrying an orb here; it is used without a check.
			_playerOrb = Globals.player.GetCarriedOrb();
			_playerOrb.TurnOffCollider(true);
			_startPos = Globals.player.transform.position;

			Globals.player.Freeze();
			Globals.player.FreezePhysics();
			Globals.player.SetVelocity(Vector3.zero);
			
			PlayerInput.inputFrozen = true;

			Globals.player.playerAnimation.isSunLiftBullet = false;

			// At progress 0 with the default curves this puts the carrier on the player's
			// position.
			MoveCarrierAndPlayer(0, 0f);
			Audio.Play(_sunLift.audCarrierAssemble, _sunLift);

			foreach(BulletSwitch switchTarget in _sunLift.currentStage.targets)
			{
				// Switch targets morph toward the carrier and lose their colliders so bullets no
				// longer hit them.
				switchTarget.SetMorphToBlackMass(_sunLift.carrier.transform, _sunLift.currentStage.targetMovement);
				foreach(Collider c in switchTarget.GetComponentsInChildren<Collider>())
				{
					c.enabled = false;
				}
			}

			if (_sunLift.currentStage.shield != null)
			{
				_sunLift.currentStage.shield.Hide();
			}

			_sunLift.sunLiftBullet.gameObject.SetActive(true);
			// These subscriptions connect bullet outcomes to the state changes below and are
			// removed in Exit.
			_sunLift.sunLiftBullet.OnPlayerDeflect += OnDeflectBulletAtPlayer;
			_sunLift.sunLiftBullet.OnPlayerDeflectFail += OnDeflectBulletAtPlayerFail;
			_sunLift.sunLiftBullet.OnPlayerHit += OnPlayerHit;
			_sunLift.sunLiftBullet.OnPlayerDie += OnPlayerDie;
			_sunLift.sunLiftBullet.OnSunBossDeflect += OnDeflectBulletAtSunBoss;
			_sunLift.sunLiftBullet.OnSunBossDefeated += OnSunBossDefeated;

			if (_sunLift.sunLiftBossPath)
			{
				_sunLift.sunLiftBossPath.NextStage();
			}

			foreach (OrbGroup orbGroup in _sunLift.orbGroups)
			{
				orbGroup.orb.TurnOffCollider(false);
			}

			// The initial field of view is kept so BlendCamera can ease between it and the boss
			// value.
			_compositor = Globals.cameraScript.GetComponent<CompositorParams>();
			_initialFieldOfView = _compositor.fieldOfView;

			_sunLift._disableWings = false;
		}

		public void Update()
		{
			// True only on the frame the timer passes the given time.
			bool DidPassTime(float time)
			{
				return (_timer - Time.deltaTime < time) && _timer >= time;
			}

			_timer += Time.deltaTime;
			_stateTime += Time.deltaTime;
			// stateTime is last frame's state time, so the checks below fire once as _stateTime
			// crosses a mark.
			var stateTime = _stateTime - Time.deltaTime;

			if (DidPassTime(_sunLift.carrierDelay))
			{
				_sunLift.carrier.gameObject.SetActive(true);
				_sunLift.carrier.Play(BulletLiftCarrierAnim.TransportStart, 0);
				// Updating by zero applies the first pose of the clip at once.
				_sunLift.carrier.Update(0f);
				state = State.Starting;
				Audio.Stop(_sunLift.audFlyingLoop, _sunLift); // PART OF THE MINIGAME
				Audio.Play(_sunLift.audMergeToCannon, _sunLift);
				foreach (OrbGroup orbGroup in _sunLift.orbGroups)
				{
					orbGroup.orb.SetTransformToFollow(null);
				}
				foreach (Ring r in _sunLift.rings)
				{
					r.particles.transform.SetPositionAndRotation(r.transform.position, r.transform.rotation);
					r.particles.Play();
					r.shouldSpin = false;
					r.shouldDisappear = true;
				}
				// Stops UpdateOrbs so the absorption below positions the orbs.
				_sunLift._isMovingCarrier = true;
			}

			// 0.3 seconds after the carrier appears, the player is held still and their orb
			// follows the carrier orb.
			if (DidPassTime(_sunLift.carrierDelay + 0.3f))
			{
				Globals.player.Freeze();
				Globals.player.FreezePhysics();
				Globals.player.SetVelocity(Vector3.zero);
				Globals.player.SetDesiredLookAt(Globals.player.transform.position + Vector3.forward);
				_playerOrb.SetTransformToFollow(_sunLift.carrierOrb);
			}

			// Absorption lasts 16/30, about 0.53 seconds, with seconds turned into frames at 30
			// per second; 0.25 seconds in is frame 7.5.
			if (_timer >= _sunLift.carrierDelay && _timer < _sunLift.carrierDelay + frameToAbsorbOrbs / 30f)
			{
				AbsorbOrbs((_timer - _sunLift.carrierDelay) * 30f);
			}

			// Once absorption ends, orbs ride on the carrier at a tiny size, fully transparent and
			// without light.
			if (DidPassTime(_sunLift.carrierDelay + frameToAbsorbOrbs / 30f))
			{
				if (_playerOrb != null)
				{
					_playerOrb.GetOrbVisuals().SetVolumeLightActive(false, .1f);
				}
				foreach (OrbGroup orbGroup in _sunLift.orbGroups)
				{
					orbGroup.orb.SetTransformToFollow(_sunLift.carrier.transform);
					orbGroup.orb.SetScaleMultiplier(0.001f);
					orbGroup.orb.SetScale(0.001f);
					orbGroup.orb.GetOrbGraphicsController().opaque = 0f;
					orbGroup.orb.GetOrbVisuals().SetVolumeLightActive(false, .1f);
					if (orbGroup.particleTrail != null)
					{
						orbGroup.particleTrail.Stop(true, ParticleSystemStopBehavior.StopEmitting);
					}
				}
			}

			if (state == State.Starting)
			{
				AnimatorStateInfo stateInfo = _sunLift.carrier.GetCurrentAnimatorStateInfo(0);
				// normalizedTime at 1 means the start clip has played through once.
				if (stateInfo.shortNameHash == BulletLiftCarrierAnim.TransportStart && stateInfo.normalizedTime >= 1f)
				{
					Globals.player.Freeze();
					Globals.player.FreezePhysics();
					Globals.player.SetPlayerIsJumping(true);
					Globals.player.SetVelocity(Vector3.zero);
					PlayerInput.inputFrozen = true;
					Globals.player.playerAnimation.GetAnimator().gameObject.SetActive(false);
					Globals.player.RemoveOrb();
					_sunLift.sunLiftBullet.Restart();
					_sunLift.sunLiftBullet.bulletCanonForm.Reveal();
					_hideBlackSphere = true;

					_playerOrb.SetTransformToFollow(_sunLift.sunLiftBullet.bulletCanonForm.orbTransform);
					state = State.ChargingShot;
				}
			}

			if (state == State.ChargingShot)
			{
				// Three seconds into charging, a two second charge starts; input returns at five
				// seconds, and only then can the warp button shoot.
				if (stateTime < 3f && _stateTime >= 3f)
				{
					_sunLift.sunLiftBullet.chargeDuration = 2f;
					_sunLift.sunLiftBullet.StartCharge();
				}

				if (stateTime < 5f && _stateTime >= 5f)
				{
					PlayerInput.inputFrozen = false;
				}

				if (_stateTime >= 5f && PlayerInput.GetWarpButtonPressed())
				{
					_sunLift.sunLiftBullet.Shoot();
					_sunLift.sunLiftBossPath.StartBulletBeam();
					state = State.IsShooting;
				}
			}
			
			if (state == State.IsShooting)
			{
				float width = _sunLift.sunLiftBossPath.GetBeamWidth();
				if (_sunLift.sunLiftBullet.isMovingTowardsSunBoss)
				{
					if (width < 1f)
					{
						// Beam width moves at 2 per second, to 1 while the bullet heads for the
						// boss and to 0.5 otherwise, a quarter second for the full change.
						width = Mathf.MoveTowards(width, 1f, Time.deltaTime / 0.5f);
						_sunLift.sunLiftBossPath.SetBeamWidth(width);
					}
				}
				else
				{
					if (width > 0.5f)
					{
						width = Mathf.MoveTowards(width, 0.5f, Time.deltaTime / 0.5f);
						_sunLift.sunLiftBossPath.SetBeamWidth(width);
					}
				}
			}
			
			//Sun boss hit and animation complete
			if (state == State.IsDefeated && _stateTime > _sunLift.sunBossPostHitDelay)
			{
				// After the post-hit delay the cannon hides and the ending begins.
				_sunLift.sunLiftBullet.bulletCanonForm.Hide();
				_hideBlackSphere = false;
				state = State.Ending;
				Audio.Play(_sunLift.audOrbCarrierSequence, _sunLift); // PART OF THE MINIGAME
			}

			if (state == State.PlayerDied)
			{
				// The orb ring scale eases back by a factor of 10 per second.
				_sunLift.orbRing.localScale = Vector3.Lerp(_sunLift.orbRing.localScale, _initialOrbRingScale, 10f * Time.deltaTime);

				// The player returns only after BlendCamera has brought the camera fully back.
				if (_cameraBlend <= 0f)
				{
					Globals.player.PickUpOrb(_playerOrb);
					_playerOrb.SetTransformToFollow(Globals.player.orbCarryTransform);
					Globals.player.UnFreeze();
					Globals.player.UnFreezePhysics();
					Globals.player.SetPlayerIsJumping(true);
					Globals.player.playerAnimation.GetAnimator().gameObject.SetActive(true);
					PlayerInput.inputFrozen = true;
					_sunLift.SetState(_sunLift.fallState);
				}
			}
			
			// Transport starts 1.5 seconds into the ending, with the player's orb back on the
			// carrier orb.
			if (state == State.Ending && stateTime < 1.5f && _stateTime >= 1.5f)
			{
				_playerOrb.SetTransformToFollow(_sunLift.carrierOrb);
				_sunLift.sunLiftBullet.bulletCanonForm.gameObject.SetActive(false);
				_sunLift.carrier.Play(BulletLiftCarrierAnim.Transport);
			}

			// Cleared every Update; MoveOrbs in LateUpdate sets it for finished tubes, so it holds
			// only between LateUpdate and the next Update.
			foreach (SunLiftCarrierOrbTube tubes in _sunLift._orbTubes)
			{
				tubes.isComplete = false;
			}
		}

		public void LateUpdate()
		{
			// The camera runs in LateUpdate so its pose is set after other Updates have moved
			// things.
			BlendCamera();
			HandleCarrierSphere();
			
			if (state == State.Ending)
			{
				HandleCarrier();
			}

			// Trails follow what an orb is attached to when it has one, otherwise the orb itself.
			foreach (OrbGroup g in _sunLift.orbGroups)
			{
				if (g.particleTrail != null)
				{
					if (g.orb.transformToFollow)
					{
						g.particleTrail.transform.position = g.orb.transformToFollow.position;
					}
					else
					{
						g.particleTrail.transform.position = g.orb.transform.position;
					}
				}
			}
		}

		/// <summary>
		/// Removes bullet handlers, hides the carrier and gives all orbs their colliders, light and
		/// scale back.
		/// </summary>
		public void Exit()
		{
			_sunLift.sunLiftBullet.OnPlayerDeflect -= OnDeflectBulletAtPlayer;
			_sunLift.sunLiftBullet.OnPlayerDeflectFail -= OnDeflectBulletAtPlayerFail;
			_sunLift.sunLiftBullet.OnSunBossDeflect -= OnDeflectBulletAtSunBoss;
			_sunLift.sunLiftBullet.OnSunBossDefeated -= OnSunBossDefeated;
			_sunLift.sunLiftBullet.OnPlayerDie -= OnPlayerDie;
			_sunLift.sunLiftBullet.gameObject.SetActive(false);
			
			_sunLift.carrier.gameObject.SetActive(false);
			_sunLift.orbRing.localScale = _initialOrbRingScale;

			if (_playerOrb != null)
			{
				_playerOrb.GetOrbVisuals().SetVolumeLightActive(true, 0.25f);
				_playerOrb.TurnOnCollider();
			}
			foreach (OrbGroup orbGroup in _sunLift.orbGroups)
			{
				orbGroup.orb.TurnOnCollider();
				orbGroup.orb.SetScaleMultiplier(1f);
				orbGroup.orb.GetOrbVisuals().SetVolumeLightActive(true, 0.25f);
			}

			isComplete = true;
		}

		void OnDeflectBulletAtPlayer()
		{
			_sunLift.sunLiftBossPath.StartBulletImpact();
		}

		void OnDeflectBulletAtPlayerFail()
		{
		
		}

		void OnDeflectBulletAtSunBoss()
		{
			// Passes the boss hit count and the hit goal so the boss path can show progress.
			_sunLift.sunLiftBossPath.DeflectBullet(
				_sunLift.sunLiftBullet.sunBossHitCount,
				_sunLift.sunLiftBullet.GetHitGoal());
		}

		void OnSunBossDefeated()
		{
			_sunLift.sunLiftBossPath.NextStage();
			_sunLift.sunLiftBossPath.StopBulletBeam();
			PlayerInput.inputFrozen = true;
			state = State.IsDefeated;
		}

		void OnPlayerHit()
		{
			_sunLift.sunLiftBossPath.StopBulletBeam();
			state = State.ChargingShot;
		}

		void OnPlayerDie()
		{
			_sunLift.sunLiftBossPath.StopBulletBeam();
			_sunLift.sunLiftBullet.bulletCanonForm.Hide();
			state = State.PlayerDied;
		}

		/// <summary>
		/// Blends the camera in over sunBossCameraTransitionInDuration while charging or shooting,
		/// so 6 gives 0.5 after 3 seconds, and back out after defeat (after the hold time), death
		/// or ending; lighting follows the blend.
		/// </summary>
		void BlendCamera()
		{
			if (state == State.ChargingShot || state == State.IsShooting)
			{
				if(_cameraBlend < 1f)
				{
					_cameraBlend = Mathf.Min(1f, _cameraBlend + Time.deltaTime / _sunLift.sunBossCameraTransitionInDuration);
				}
			}
			else if (_cameraBlend > 0f)
			{
				if (state == State.IsDefeated)
				{
					if (_stateTime >= _sunLift.sunBossCameraHoldTime)
					{
						_cameraBlend = Mathf.Max(0f, _cameraBlend - Time.deltaTime / _sunLift.sunBossCameraTransitionOutDuration);
					}
				}
				else if (state == State.PlayerDied || state == State.Ending)
				{
					_cameraBlend = Mathf.Max(0f, _cameraBlend - Time.deltaTime / _sunLift.sunBossCameraTransitionOutDuration);
				}
			}

			if (_sunLift.lightA && _sunLift.lightB && _sunLift.lightC && _sunLift.lightD && _sunLift.fogA && _sunLift.fogB && _sunLift.fogC && _sunLift.fogD && _sunLift.highlight && _sunLift.shadow)
			{
				if (state == State.IsDefeated)
				{
					// Light D and its fog come back as the blend falls from 1 to 0.25: a blend of
					// 0.625 gives 0.5 and smoothstep keeps 0.5.
					var cameraBlend = Mathf.InverseLerp(0.25f, 1f, _cameraBlend);

					_sunLift.lightA.intensity = 0f;
					_sunLift.lightB.intensity = 0f;
					_sunLift.lightC.intensity = 0f;
					_sunLift.lightD.intensity = _sunLift.lightDIntensity * Mathf.SmoothStep(0f, 1f, 1f - cameraBlend);
					
					_sunLift.fogA.color.a = 0f;
					_sunLift.fogB.color.a = 0f;
					_sunLift.fogC.color.a = 0f;
					_sunLift.fogD.color.a = _sunLift.fogDAlpha * Mathf.SmoothStep(0f, 1f, 1f - cameraBlend);
					
					_sunLift.highlight.color.a = _sunLift.highlightAlpha * Mathf.SmoothStep(0f, 1f, cameraBlend);
					_sunLift.shadow.color.a = _sunLift.shadowAlpha * Mathf.SmoothStep(0f, 1f, cameraBlend);
				}
				else if (state == State.PlayerDied || state == State.Ending)
				{
					if (!hasDoneEndPop)
					{
						_sunLift.lightA.intensity = 0f;
						_sunLift.lightB.intensity = 0f;
						_sunLift.lightC.intensity = 0f;
						_sunLift.lightD.intensity = _sunLift.lightDIntensity;
					
						_sunLift.fogA.color.a = 0f;
						_sunLift.fogB.color.a = 0f;
						_sunLift.fogC.color.a = 0f;
						_sunLift.fogD.color.a = _sunLift.fogDAlpha;

						_sunLift.highlight.color.a = 0f;
						_sunLift.shadow.color.a = 0f;
						hasDoneEndPop = true;
					}
				}
				else
				{
					// Before defeat, light C and the stage fogs fade out and highlight and shadow
					// fade in as the camera moves to the boss.
					_sunLift.lightA.intensity = 0f;
					_sunLift.lightB.intensity = 0f;
					_sunLift.lightC.intensity = _sunLift.lightABCIntensity * Mathf.SmoothStep(0f, 1f, 1f - _cameraBlend);
					_sunLift.lightD.intensity = 0f;
					
					_sunLift.fogA.color.a = _sunLift.fogABCAlpha * Mathf.SmoothStep(0f, 1f, 1f - _cameraBlend);
					_sunLift.fogB.color.a = _sunLift.fogABCAlpha * Mathf.SmoothStep(0f, 1f, 1f - _cameraBlend);
					_sunLift.fogC.color.a = _sunLift.fogABCAlpha * Mathf.SmoothStep(0f, 1f, 1f - _cameraBlend);
					_sunLift.fogD.color.a = 0f;
					
					_sunLift.highlight.color.a = _sunLift.highlightAlpha * Mathf.SmoothStep(0f, 1f, _cameraBlend);
					_sunLift.shadow.color.a = _sunLift.shadowAlpha * Mathf.SmoothStep(0f, 1f, _cameraBlend);
					
					
				}
			}
			// With the blend at zero the camera is left to its normal control.
			if (_cameraBlend <= 0f)
			{
				return;
			}

			var camTransform = Globals.cameraScript.transform;

			var pos = _sunLift.sunBossCameraTarget.position;
			var rot = _sunLift.sunBossCameraTarget.rotation;
			var fov = _sunLift.sunBossFieldOfView;

			// After the first boss hit, while the returned bullet flies at the player, the
			// override follows the bullet's progress; otherwise it decays at 0.25 per second.
			if (_sunLift.sunLiftBullet.sunBossHitCount == 1 && _sunLift.sunLiftBullet.isMovingTowardsPlayer &&
			    _sunLift.sunLiftBullet.isBulletActive)
			{
				_cameraBlendBulletOverride = _sunLift.sunLiftBullet.bulletProgress;
			}
			else
			{
				_cameraBlendBulletOverride = Mathf.MoveTowards(_cameraBlendBulletOverride, 0f, Time.deltaTime / 4f);
			}

			if (_cameraBlendBulletOverride > 0f)
			{
				var value = _sunLift.sunBossFirstBulletCurve.Evaluate(_cameraBlendBulletOverride);

				var transform = Globals.cameraScript.transform;
				var offset = transform.right * _sunLift.sunBossFirstBulletOffset.x +
				             transform.up * _sunLift.sunBossFirstBulletOffset.y +
				             transform.forward * _sunLift.sunBossFirstBulletOffset.z;

				pos = Vector3.Lerp(pos, pos + offset,
					value);
				fov = Mathf.Lerp(fov, fov + _sunLift.sunBossFirstBulletZoom, value);
			}

			// Each frame moves a share of the way from the current pose, set by the curve of the
			// blend, so at a curve value of 1 the camera sits on the target.
			camTransform.position = Vector3.Lerp(camTransform.position, pos,
				_sunLift.sunBossCameraPositionCurve.Evaluate(_cameraBlend));
			camTransform.rotation = Quaternion.Slerp(camTransform.rotation, rot,
				_sunLift.sunBossCameraRotationCurve.Evaluate(_cameraBlend));

			// Field of view eases from the initial value toward the boss value by the blend.
			_compositor.fieldOfView = FEasing.EaseInOutCubic(_initialFieldOfView, fov, _cameraBlend, 1f);

			// The pose was just overwritten, so active shakes are added back on top from the
			// manager's list.
			var shakeContainerList = CameraShake.CameraShakeManager.GetShakes();
			if (shakeContainerList.Count == 0)
			{
				return;
			}

			var rotation = camTransform.localRotation.eulerAngles;
			var fieldOfView = _compositor.fieldOfView;

			// Walking backward lets finished shakes be removed from the list without skipping
			// entries.
			for (int i = shakeContainerList.Count - 1; i >= 0; i--)
			{
				CameraShake.CameraShakeManager.ShakeContainer container = shakeContainerList[i];
				if (container.shakeSettingsSettings.GetIsDone(container.time))
				{
					shakeContainerList.Remove(container);
					if (shakeContainerList.Count == 0)
					{
						Globals.cameraScript.transform.localRotation = Quaternion.Euler(rotation);
					}
				}
				else
				{
					rotation += container.shakeSettingsSettings.GetRotationValues(container.time) *
					            container.GetFadeOutValue();
					fieldOfView += container.shakeSettingsSettings.GetFovValues(container.time) *
					               container.GetFadeOutValue();
				}
			}

			Globals.cameraScript.transform.localRotation = Quaternion.Euler(rotation);
			_compositor.fieldOfView = fieldOfView;
		}

		/// <summary>
		/// Turns the Transport clip's normalized time into a frame number, for example 0.5 of a 10
		/// second clip at 30 fps is frame 150, and drives carrier, orbs, events, landing and
		/// completion from it.
		/// </summary>
		void HandleCarrier()
		{
			AnimatorStateInfo stateInfo = _sunLift.carrier.GetCurrentAnimatorStateInfo(0);

			if (stateInfo.shortNameHash != BulletLiftCarrierAnim.Transport)
			{
				return;
			}

			AnimatorClipInfo[] clipInfo = _sunLift.carrier.GetCurrentAnimatorClipInfo(0);
			var animationTime = stateInfo.normalizedTime;
			var frameRate = clipInfo[0].clip.frameRate;
			var exactCurrentFrame = animationTime * stateInfo.length * frameRate;
			var currentFrame = Mathf.FloorToInt(exactCurrentFrame);

			// Travel spans frames 9 to 176, so frame 92.5 gives a progress of 0.5.
			var moveProgress = Mathf.Clamp01((exactCurrentFrame - frameToBeginTransport) /
			                                 (frameToEndTransport - frameToBeginTransport));

			int frameRingsHidden = frameDurationToHideRing + _sunLift.rings.Length * 2;

			MoveCarrierAndPlayer(currentFrame, moveProgress);
			MoveOrbs();
			CheckAnimationEvents(currentFrame, frameRingsHidden);

			// The landing counts only from the particle frame onward and while the player touches
			// ground.
			if (!_playerHasLanded && currentFrame >= frameToFireParticles && Globals.player.GetCurrentGroundCollider() != null)
			{
				_playerHasLanded = true;
				Globals.player.playerAnimation.PlayLandSunLift();
				Globals.player.SetPlayerIsJumping(false);
				PlayerInput.inputFrozen = false;
				
				if (_sunLift.playerLandLightRumble != null)
				{
					RumbleManager.Rumble(_sunLift.playerLandLightRumble, Globals.player.gameObject);
				}
				Audio.Play(_sunLift.audPlayerLandTop, _sunLift);  // PART OF THE MINIGAME
			}

			// Completion needs the landing, the clip finished, and every tube released for
			// more than releaseDuration seconds. It is checked every frame after the landing.
			if (_playerHasLanded && animationTime >= 1f)
			{
				var finished = _sunLift._orbTubes.All(x => x.timeSinceRelease > releaseDuration);
				if (finished)
				{
					_sunLift.SetState(_sunLift.completeState);
				}
			}

			// Kept so each event below fires only on the frame it is crossed.
			_previousCarrierAnimationFrame = currentFrame;
		}

		void CheckAnimationEvents(int frame, int frameRingsHidden)
		{
			// Whether the carrier animation has just reached the given frame
			bool AnimationEventAt(int targetFrame)
			{
				return frame >= targetFrame && _previousCarrierAnimationFrame < targetFrame;
			}

			// The orb ring is shrunk almost to nothing once the ring-hiding frame passes.
			if (AnimationEventAt(frameRingsHidden))
			{
				_sunLift.orbRing.localScale = Vector3.one * 0.001f;
			}
			if (AnimationEventAt(frameToBeginTransport))
			{
				_sunLift.orbRing.gameObject.SetActive(false);
				_playerOrb.GetOrbVisuals().SetVolumeLightActive(true, 0.25f);
			}

			if (AnimationEventAt(frameToHideOrbLight))
			{
				_playerOrb.GetOrbVisuals().SetVolumeLightActive(false, 0.25f);
			}
			
			// At the release frame the player model returns and the orbs get their normal scale
			// multiplier back.
			if (AnimationEventAt(frameToReleaseOrbs))
			{
				Globals.player.playerAnimation.GetAnimator().gameObject.SetActive(true);
				foreach (OrbGroup g in _sunLift.orbGroups)
				{
					g.orb.SetScaleMultiplier(1f);
				}
			}
			// Each tube is shown in turn, frameDelayBetweenOrbs apart.
			for (int i = 0; i < _sunLift._orbTubes.Length; i++)
			{
				if (AnimationEventAt(frameToReleaseOrbs + frameDelayBetweenOrbs * i))
				{
					_sunLift._orbTubes[i].gameObject.SetActive(true);
				}
			}
			
			// From this frame MoveCarrierAndPlayer stops placing the player, who falls under
			// physics.
			if (AnimationEventAt(frameToDropPlayer))
			{
				Globals.player.UnFreeze();
				Globals.player.UnFreezePhysics();
				Globals.player.playerAnimation.PlayFallSunLift();
				Globals.player.SetVelocity(Vector3.zero);
				_playerOrb.GetOrbVisuals().SetVolumeLightActive(true, 0.25f);
				foreach (OrbGroup orbGroup in _sunLift.orbGroups)
				{
					orbGroup.orb.GetOrbVisuals().SetVolumeLightActive(true, 0.25f);
				}
			}
			if (AnimationEventAt(frameToFireParticles))
			{
				_sunLift.carrierParticles.transform.position = _sunLift.carrier.transform.position;
				_sunLift.carrierParticles.Play();
			}
		}

		/// <summary>
		/// Pulls each orb into a point half a unit above the carrier as exactFrame goes from 0 to
		/// 16.
		/// </summary>
		void AbsorbOrbs(float exactFrame)
		{
			var container = _sunLift.carrier.transform;

			if (exactFrame >= frameToAbsorbOrbs)
			{
				return;
			}

			foreach (OrbGroup orbGroup in _sunLift.orbGroups)
			{
				// The blend uses t to the fourth power, so orbs barely move early on (t 0.5 gives
				// 0.0625) and rush in near the end; each frame blends from the orb's current spot.
				var t = exactFrame / frameToAbsorbOrbs;
				var orbTransform = orbGroup.orb.transform;
				var current = container.position;
				var currentOrbPos = orbGroup.orb.transformToFollow
					? orbGroup.orb.transformToFollow.position
					: orbTransform.position;

				var currentOrbScale = 0.3f;

				var value = t;
				currentOrbPos = Vector3.Lerp(currentOrbPos, container.position + new Vector3(0f, 0.5f, 0f),
					Mathf.Pow(value, 4f));
				// Scale shrinks from 0.3 toward 0 along orbScaleOutCurve.
				currentOrbScale = Mathf.Lerp(currentOrbScale, 0f, _sunLift.orbScaleOutCurve.Evaluate(value));

				orbTransform.position = currentOrbPos;
				// The swirl around the carrier speeds up as t grows.
				orbTransform.RotateAround(current, Vector3.up, Time.deltaTime * -360 * t);
				orbGroup.orb.SetScale(currentOrbScale);
			}
		}

		/// <summary>
		/// Moves the carrier from the progress start position toward carrierTarget raised by
		/// dropHeight, with height and horizontal progress on separate curves.
		/// </summary>
		void MoveCarrierAndPlayer(int frame, float moveProgress)
		{
			Vector3 target = _sunLift.carrierTarget.position;

			float heightProgress = _sunLift.carrierYCurve.Evaluate(moveProgress);
			float xzProgress = _sunLift.carrierXZCurve.Evaluate(moveProgress);
			// LerpUnclamped lets the curves overshoot the target.
			Vector3 pos = new Vector3(
				Mathf.LerpUnclamped(_startPos.x, target.x, xzProgress),
				Mathf.LerpUnclamped(_startPos.y, target.y + _sunLift.dropHeight, heightProgress),
				Mathf.LerpUnclamped(_startPos.z, target.z, xzProgress));

			// The player rides with the carrier only before the drop frame.
			if (frame < frameToDropPlayer)
			{
				Globals.player.transform.position = pos;
				Globals.player.SetVelocity(Vector3.zero);
			}

			_sunLift.carrier.transform.position = pos;
		}

		/// <summary>
		/// For each shown tube, hands its orb to the matching sphere when the tube reports it,
		/// holds the sphere on the tube, then after release moves it to its path's first point over
		/// releaseDuration and sets it idle.
		/// </summary>
		void MoveOrbs()
		{
			for (int i = 0; i < _sunLift._orbTubes.Length; i++)
			{
				if (_sunLift._orbTubes[i].gameObject.activeSelf)
				{
					SunLiftSphere s = i == 0 ? 
						_sunLift.playerSphereCarrier : 
						_sunLift.orbGroups[i - 1].sphereCarrier;
					
					// The appear call happens once, since afterwards the sphere is in the appear
					// or path-follow state.
					if (_sunLift._orbTubes[i].IsAppearOrb() &&
					    s.currentState != SunLiftSphere.State.Appear &&
					    s.currentState != SunLiftSphere.State.PathFollow)
					{
						Orb f = i == 0 ? _playerOrb : _sunLift.orbGroups[i - 1].orb;
						s.SetAppearState(_sunLift._orbTubes[i].sphere.position, f);
					}

					if (_sunLift._orbTubes[i].IsReleased())
					{
						if (_sunLift._orbTubes[i].timeSinceRelease < releaseDuration)
						{
							var t = _sunLift._orbTubes[i].timeSinceRelease / releaseDuration;
							float curveProgress = _sunLift.carrierOrbReleaseCurve.Evaluate(t);
							Vector3 start = _sunLift._orbTubes[i].spherePosition;
							Vector3 target = s.firstPath.path.transforms[0].position;
							s.transform.position = Vector3.Lerp(start, target, curveProgress);
						}
						else
						{
							// At the end of the release the sphere lands on its path and the tube
							// is marked complete and hidden.
							s.transform.position = s.firstPath.path.transforms[0].position;
							_sunLift._orbTubes[i].isComplete = true;
							
							_sunLift._orbTubes[i].gameObject.SetActive(false);
							s.SetIdleState();
						}
					}
					else
					{
						s.transform.position = _sunLift._orbTubes[i].sphere.transform.position;
					}
				}
			}
		}

		/// <summary>
		/// The black sphere shrinks toward 0.001 at 1 per second while hidden and grows back at
		/// 1/1.5 per second; that factor, a plus or minus 5 percent wobble and a 180 degree per
		/// second spin are applied to its current transform.
		/// </summary>
		void HandleCarrierSphere()
		{
			Vector3 scale = _sunLift.carrierSphere.localScale;
			_blackSphereScale = _hideBlackSphere
				? Mathf.MoveTowards(_blackSphereScale, 0.001f, Time.deltaTime)
				: Mathf.MoveTowards(_blackSphereScale, 1f, Time.deltaTime / 1.5f);

			// The 0.75 power makes the sphere shrink more slowly than the factor at first: a
			// factor of 0.5 gives about 0.59.
			scale *= Mathf.Pow(_blackSphereScale, 0.75f);
			scale = new Vector3(
				scale.x * (Mathf.Sin(Time.time * 1.39f) * 0.05f + 1f),
				scale.y * (Mathf.Sin(Time.time * 1.51f) * 0.05f + 1f),
				scale.z * (Mathf.Sin(Time.time * 1.73f) * 0.05f + 1f));
			_sunLift.carrierSphere.localScale = scale;
			_sunLift.carrierSphere.localRotation = Quaternion.Euler(0f, 180f * Time.time, 0f);
		}
	}

	/// <summary>
	/// Final state: hides both rings, stops their spin, gives orbs their normal scale and lets the
	/// wings animate again.
	/// </summary>
	class CompleteState : IState
	{
		readonly SunLift _sunLift;

		public bool isComplete { get; private set; }

		public CompleteState(SunLift sunLift)
		{
			_sunLift = sunLift;
		}

		public void Enter()
		{
			isComplete = false;

			_sunLift.parentRing.gameObject.SetActive(false);
			_sunLift.orbRing.gameObject.SetActive(false);
			
			_sunLift.SetRingSpinAll(false);

			foreach (OrbGroup orbGroup in _sunLift.orbGroups)
			{
				if (orbGroup.orb)
				{
					orbGroup.orb.SetScaleMultiplier(1f);
					orbGroup.orb.SetScale(1f);
				}
			}

			// The stop animation plays only when the rings are still in Fly.
			if (_sunLift.ringAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == ringAnimFly)
			{
				_sunLift.ringAnimator.CrossFadeInFixedTime(ringAnimStop, 0.2f);
			}

			_sunLift._disableWings = false;
		}

		public void Update()
		{
		}

		public void LateUpdate()
		{
		}

		public void Exit()
		{
			isComplete = true;
		}
	}
}
