/*
 * Drives a winged carrier that takes an orb out of a container and flies it along one of two
 * paths, chosen by the orb's ability. It drops the orb into the matching target container once the
 * player stands in that ability's trigger, then sends its two wing pairs away along their own
 * paths. Update runs UpdateAttachedAndFly until the drop starts, then UpdateOrbRelease until the
 * wings finish, and LateUpdate shifts the covers during the drop. Trigger callbacks only set flags
 * that these phases read. A linked second enclosure receives this one's pause fraction, so both
 * slow together while the player lags behind.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WingedLiftOrbEnclosure : MonoBehaviour
{
	/// <summary>
	/// Rig for one wing pair. The two hidden paths are filled in Start, and only when both of the
	/// pair's GUID references resolve.
	/// </summary>
	[Serializable]
	public class WingPair
	{
		public Transform wingPairTransform;

		public Animator animator;

		public Transform coverTransform;

		public Transform rootJointTransform;

		public GuidReference pathRef_Transversium;

		public GuidReference pathRef_Cloak;

		[HideInInspector]
		public SmoothPath path_Transversium;

		[HideInInspector]
		public SmoothPath path_Cloak;
	}

	public LookAt lookAt;

	public Animator animator;

	public WingPair wingPair1;

	public WingPair wingPair2;

	public AnimationCurve wingPairsMoveCurve;

	public ParticleSystem releaseParticles;

	public Transform orbFollowTransform;

	/// <summary>
	/// When set, this enclosure works out pauseFrac itself and pushes it to the other one on every
	/// fly frame.
	/// </summary>
	public WingedLiftOrbEnclosure otherWingedLiftOrbEnclosureToPauseWithMe;

	/// <summary>
	/// Optional. Once the player enters it, pausing is switched off and pauseFrac only eases back
	/// to 0.
	/// </summary>
	public GuidReference stopFlyPauseTrigger;

	/// <summary>
	/// Set by Release, so take-off and release happen once per flight.
	/// </summary>
	[HideInInspector]
	public bool wasReleased;

	[HideInInspector]
	public Orb carriedOrb;

	[Header("Outside of this prefab")]
	public OrbContainer orbContainer;

	public OrbCable orbCable;

	public GuidReference pathRef_Transversium;

	public GuidReference pathRef_Cloak;

	/// <summary>
	/// Seconds of _timer before take-off; fly time is counted from here.
	/// </summary>
	public float releaseTime;

	public GuidReference targetOrbContainerTransversium_Ref;

	public GuidReference targetOrbContainerCloak_Ref;

	public GuidReference enableOrbDropTriggerTransversium_Ref;

	public GuidReference enableOrbDropTriggerCloak_Ref;

	public AnimationCurve flyCurve;

	public Renderer[] wingCombRenderers;

	public Renderer[] coverRenderers;

	public Color transversiumColor;

	public Color cloakColor;

	public Color defaultColor;

	public AnimationCurve introColorCurve;

	public AnimationCurve flyColorCurve;

	public AnimationCurve dropColorCurve;

	/// <summary>
	/// Y angle in degrees at take-off. It is lerped toward 990 (2.75 turns) as the path progresses.
	/// </summary>
	public float releaseFromLiftStartRot;

	/// <summary>
	/// Fly time is multiplied by flySpeedScale and then divided by totalFlyTime before flyCurve. At
	/// the defaults the path takes 25 s.
	/// </summary>
	public float flySpeedScale = 1f;

	public float totalFlyTime = 25f;

	[Space]
	public AudioSourceController flyingAudioEvent;

	public AudioSourceController flyingAudioEventSplitOne;

	public AudioSourceController flyingAudioEventSplitTwo;

	public AudioSourceController dropOrbAudioEvent;

	public AudioSourceController callOutAudioEvent;

	private AudioParameter flySpeedParam;

	private float audioFlySpeed;

	private Vector3 positionLastFrame;

	private float callOutTimer;

	/// <summary>
	/// Created on first use and shared by all cover and wing-comb renderers.
	/// </summary>
	private MaterialPropertyBlock _colorMaterialBlock;

	private Color _assignedColor;

	/// <summary>
	/// Flight clock. Its rate is reduced by pauseFrac, and LoadEndOfPath sets it to 50.
	/// </summary>
	private float _timer;

	private SmoothPath _pathTransversium;

	private SmoothPath _pathCloak;

	private OrbAbility.OrbAbilityTypes _orbAbility;

	/// <summary>
	/// orbDropTimer at the moment the player picked up an orb of this carrier's ability.
	/// </summary>
	private float _wingsStartPathTime;

	private bool _orbWasPickedUp;

	private bool _allDone;

	/// <summary>
	/// Shared by all glow phases. It is reset to 0 at the drop so dropColorCurve starts from its
	/// beginning.
	/// </summary>
	private float _colorTimer;

	/// <summary>
	/// Root joint and wing positions captured at the drop; LateUpdate and UpdateOrbRelease measure
	/// from them.
	/// </summary>
	private Vector3 _rootStartPos1;

	private Vector3 _rootStartPos2;

	private Vector3 _wingReleaseStartPos1;

	private Vector3 _wingReleaseStartPos2;

	private Vector3 _liftReleaseStartPos;

	private OrbContainer targetOrbContainerTransversium;

	private OrbContainer targetOrbContainerCloak;

	private float orbDropTimer;

	private bool orbDropFinished;

	/// <summary>
	/// Once set, Update runs UpdateOrbRelease instead of the fly phase.
	/// </summary>
	private bool orbReleaseActive;

	private bool insideTransversiumTrigger;

	private List<Renderer> _orbContainerRenderers;

	private bool isActive;

	private bool pauseFeatureTerminated;

	private bool insideCloakrigger;

	private bool pauseActive;

	/// <summary>
	/// Ranges from 0 to 1: 0 lets _timer run at full speed and 1 stops it.
	/// </summary>
	private float pauseFrac;

	private void Awake()
	{
		// Animators keep their current state when the object is disabled and re-enabled, instead
		// of resetting.
		animator.keepAnimatorStateOnDisable = true;
		wingPair1.animator.keepAnimatorStateOnDisable = true;
		wingPair2.animator.keepAnimatorStateOnDisable = true;
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start()
	{
		lookAt.DeactivateLookAt();
		// A path stays null if its reference does not resolve, so every ability that is actually
		// flown needs a resolved path.
		if (pathRef_Transversium.gameObject != null)
		{
			_pathTransversium = pathRef_Transversium.gameObject.GetComponentNoAlloc<SmoothPath>();
		}
		if (pathRef_Cloak.gameObject != null)
		{
			_pathCloak = pathRef_Cloak.gameObject.GetComponentNoAlloc<SmoothPath>();
		}
		if (wingPair1.pathRef_Transversium.gameObject != null && wingPair1.pathRef_Cloak.gameObject != null)
		{
			wingPair1.path_Transversium = wingPair1.pathRef_Transversium.gameObject.GetComponentNoAlloc<SmoothPath>();
			wingPair1.path_Cloak = wingPair1.pathRef_Cloak.gameObject.GetComponentNoAlloc<SmoothPath>();
		}
		if (wingPair2.pathRef_Transversium.gameObject != null && wingPair2.pathRef_Cloak.gameObject != null)
		{
			wingPair2.path_Transversium = wingPair2.pathRef_Transversium.gameObject.GetComponentNoAlloc<SmoothPath>();
			wingPair2.path_Cloak = wingPair2.pathRef_Cloak.gameObject.GetComponentNoAlloc<SmoothPath>();
		}
		// These four references are used without a null check, so they must resolve by Start.
		targetOrbContainerTransversium = targetOrbContainerTransversium_Ref.gameObject.GetComponentNoAlloc<OrbContainer>();
		targetOrbContainerCloak = targetOrbContainerCloak_Ref.gameObject.GetComponentNoAlloc<OrbContainer>();
		CollisionEvents transversiumTriggerEvents = enableOrbDropTriggerTransversium_Ref.gameObject.GetComponentNoAlloc<CollisionEvents>();
		CollisionEvents cloakTriggerEvents = enableOrbDropTriggerCloak_Ref.gameObject.GetComponentNoAlloc<CollisionEvents>();
		transversiumTriggerEvents.OnTriggerEnterEvent += CollEventsTransversium_OnTriggerEnterEvent;
		transversiumTriggerEvents.OnTriggerExitEvent += CollEventsTransversium_OnTriggerExitEvent;
		cloakTriggerEvents.OnTriggerEnterEvent += CollEventsCloak_OnTriggerEnterEvent;
		cloakTriggerEvents.OnTriggerExitEvent += CollEventsCloak_OnTriggerExitEvent;
		if (stopFlyPauseTrigger.gameObject)
		{
			stopFlyPauseTrigger.gameObject.GetComponentNoAlloc<CollisionEvents>().OnTriggerEnterEvent += WingedLiftOrbEnclosure_OnTriggerEnterEvent;
		}
		// Release disables these renderers, so the container disappears once the orb is lifted
		// out.
		_orbContainerRenderers = new List<Renderer>();
		Renderer[] componentsInChildren = orbContainer.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			_orbContainerRenderers.Add(componentsInChildren[i]);
		}
		_orbContainerRenderers.Add(orbContainer.GetComponent<Renderer>());
		// Bound to the flying loop. UpdateFlySpeedParam feeds it every frame.
		flySpeedParam = new AudioParameter(flyingAudioEvent, "OrbCarrier_MoveSpeed", this);
	}

	/// <summary>
	/// Jumps straight to the end of the flight. DetermineOrbAbility and Release must run while the
	/// container still holds its orb. The path is then chosen from carriedOrb, which Release sets.
	/// </summary>
	public void LoadEndOfPath()
	{
		orbContainer.disablePickUp = true;
		orbContainer.disablePutDown = true;
		DetermineOrbAbility();
		UpdateGlowColor(1);
		animator.Play("FlyIdle", 0, 0f);
		wingPair1.animator.Play("FlyIdle");
		wingPair2.animator.Play("FlyIdle");
		Release();
		Activate();
		// This puts flight past its end. With releaseTime 10, flySpeedScale 1 and totalFlyTime 25,
		// flyTime is 40 and InverseLerp clamps to 1. If flyCurve ends at 1, the next Update holds
		// the carrier at the path end and checks the drop triggers.
		_timer = 50f;
		SmoothPath smoothPath = ((carriedOrb.orbAbility == OrbAbility.OrbAbilityTypes.Transversium) ? _pathTransversium : _pathCloak);
		base.transform.position = smoothPath.GetPosition(1f);
		base.transform.rotation = Quaternion.Euler(0f, 990f, 0f);
	}

	/// <summary>
	/// Update does nothing until this has been called.
	/// </summary>
	public void Activate()
	{
		isActive = true;
		lookAt.ActivateLookAt();
	}

	public void PlayFlyingAudioLoop()
	{
		Audio.Play(flyingAudioEvent, this);
	}

	private void WingedLiftOrbEnclosure_OnTriggerEnterEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			pauseFeatureTerminated = true;
		}
	}

	/// <summary>
	/// Adds the frame time to _colorTimer and writes one emission color into the shared block.
	/// Phase 0 lerps from the default color by introColorCurve, and any phase above 1 lerps by
	/// dropColorCurve. Phase 1 pulses by flyColorCurve sampled over 0 to 3, with the sample
	/// repeating every second; for example, a _colorTimer of 2.5 samples 1.5.
	/// </summary>
	public void UpdateGlowColor(int phase)
	{
		_colorTimer += Time.deltaTime;
		if (_colorMaterialBlock == null)
		{
			_colorMaterialBlock = new MaterialPropertyBlock();
		}
		if (phase == 0)
		{
			Color introColor = Color.Lerp(defaultColor, _assignedColor * 1.4f, introColorCurve.Evaluate(_colorTimer));
			_colorMaterialBlock.SetColor("_EmissionColor", introColor);
		}
		else if (phase == 1)
		{
			_colorMaterialBlock.SetColor("_EmissionColor", _assignedColor * 1.4f * flyColorCurve.Evaluate(Mathf.Repeat(_colorTimer, 1f) * 3f));
		}
		else
		{
			Color dropColor = Color.Lerp(defaultColor, _assignedColor * 1.4f, dropColorCurve.Evaluate(_colorTimer));
			_colorMaterialBlock.SetColor("_EmissionColor", dropColor);
		}
		for (int i = 0; i < coverRenderers.Length; i++)
		{
			coverRenderers[i].SetPropertyBlock(_colorMaterialBlock);
		}
		for (int j = 0; j < wingCombRenderers.Length; j++)
		{
			// Only material index 1 of each wing comb receives the block.
			wingCombRenderers[j].SetPropertyBlock(_colorMaterialBlock, 1);
		}
	}

	private void CollEventsTransversium_OnTriggerEnterEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			insideTransversiumTrigger = true;
		}
	}

	private void CollEventsTransversium_OnTriggerExitEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			insideTransversiumTrigger = false;
		}
	}

	private void CollEventsCloak_OnTriggerEnterEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			insideCloakrigger = true;
		}
	}

	private void CollEventsCloak_OnTriggerExitEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			insideCloakrigger = false;
		}
	}

	public void DetermineOrbAbility()
	{
		// Needs the container to still hold its orb. Any ability other than Transversium gets
		// cloakColor.
		_orbAbility = orbContainer.GetOrb().orbAbility;
		_assignedColor = ((_orbAbility == OrbAbility.OrbAbilityTypes.Transversium) ? transversiumColor : cloakColor);
	}

	public void SetPauseFrac(float f)
	{
		// Called by the linked enclosure. If this one has its own partner, its fly update
		// recomputes the fraction from this stored value.
		pauseFrac = f;
	}

	private void Release()
	{
		// The orb must be read before ReleaseOrb empties the container.
		orbCable.DisableCable();
		carriedOrb = orbContainer.GetOrb();
		orbContainer.ReleaseOrb();
		for (int i = 0; i < _orbContainerRenderers.Count; i++)
		{
			_orbContainerRenderers[i].enabled = false;
		}
		carriedOrb.SetTransformToFollow(orbFollowTransform);
		// Start point for the blend onto the path in UpdateAttachedAndFly.
		_liftReleaseStartPos = base.transform.position;
		wasReleased = true;
	}

	private void UpdateAttachedAndFly()
	{
		// A pauseFrac of 0.5 halves the clock rate, and 1 freezes it.
		_timer += Time.deltaTime * (1f - pauseFrac);
		if (_timer < releaseTime)
		{
			return;
		}
		// Runs on the first frame past releaseTime; afterwards wasReleased skips it.
		if (!wasReleased)
		{
			animator.Play("TakeOff", 0, 0f);
			wingPair1.animator.CrossFadeInFixedTime("FlyIdle", 2f);
			wingPair2.animator.CrossFadeInFixedTime("FlyIdle", 2f);
			Release();
		}
		if (otherWingedLiftOrbEnclosureToPauseWithMe != null)
		{
			// Pausing starts when the player is more than 13 units behind in z and ends within 10
			// units. The 3-unit gap keeps the state from toggling back and forth.
			if (!pauseActive && _timer > releaseTime && Globals.player.transform.position.z < base.transform.position.z - 13f)
			{
				pauseActive = true;
			}
			else if (pauseActive && Globals.player.transform.position.z > base.transform.position.z - 10f)
			{
				pauseActive = false;
			}
			if (pauseActive && !pauseFeatureTerminated)
			{
				// pauseFrac reaches 1 in about 1 s and falls back at 0.4 per second, which takes
				// 2.5 s from full pause.
				pauseFrac = Mathf.MoveTowards(pauseFrac, 1f, Time.deltaTime);
			}
			else
			{
				pauseFrac = Mathf.MoveTowards(pauseFrac, 0f, Time.deltaTime * 0.4f);
			}
			otherWingedLiftOrbEnclosureToPauseWithMe.SetPauseFrac(pauseFrac);
		}
		float flyTime = (_timer - releaseTime) * flySpeedScale;
		float time = Mathf.InverseLerp(0f, totalFlyTime, flyTime);
		time = flyCurve.Evaluate(time);
		SmoothPath smoothPath = ((carriedOrb.orbAbility == OrbAbility.OrbAbilityTypes.Transversium) ? _pathTransversium : _pathCloak);
		// The raw flyTime is also the Lerp factor, which Lerp clamps. The carrier therefore blends
		// from the release point onto the moving path point over the first scaled second. For
		// example, at flyTime 0.5 it sits halfway between them.
		base.transform.position = Vector3.Lerp(_liftReleaseStartPos, smoothPath.GetPosition(time), flyTime);
		base.transform.rotation = Quaternion.Euler(0f, Mathf.Lerp(releaseFromLiftStartRot, 990f, time), 0f);
		// At the path end the carrier waits until the player is in the trigger for the carried
		// orb's ability.
		if (time >= 1f)
		{
			bool canDropOrb = false;
			if (carriedOrb.orbAbility == OrbAbility.OrbAbilityTypes.Transversium && insideTransversiumTrigger)
			{
				canDropOrb = true;
			}
			if (carriedOrb.orbAbility == OrbAbility.OrbAbilityTypes.Cloak && insideCloakrigger)
			{
				canDropOrb = true;
			}
			// While waiting, a call-out plays every 5 s.
			callOutTimer += Time.deltaTime;
			if (callOutTimer > 5f)
			{
				Audio.Play(callOutAudioEvent, this);
				callOutTimer = 0f;
			}
			if (canDropOrb)
			{
				orbReleaseActive = true;
				// Starting at -0.2 gives a 0.2 s pause before the orb moves. The start positions
				// below feed the wing glide and LateUpdate. The flying loop is swapped for the two
				// split loops.
				orbDropTimer = -0.2f;
				carriedOrb.SetTransformToFollow(null);
				animator.CrossFadeInFixedTime("DropOrb", 0.1f);
				wingPair1.animator.CrossFadeInFixedTime("DropOrb", 0.1f);
				wingPair2.animator.CrossFadeInFixedTime("DropOrb", 0.1f);
				_rootStartPos1 = wingPair1.rootJointTransform.position;
				_rootStartPos2 = wingPair2.rootJointTransform.position;
				_wingReleaseStartPos1 = wingPair1.wingPairTransform.position;
				_wingReleaseStartPos2 = wingPair2.wingPairTransform.position;
				_colorTimer = 0f;
				releaseParticles.Play(withChildren: true);
				Audio.Stop(flyingAudioEvent, this);
				Audio.Play(dropOrbAudioEvent, this);
				Audio.Play(flyingAudioEventSplitOne, this);
				Audio.Play(flyingAudioEventSplitTwo, this);
			}
		}
		// Stays 0 until time 0.95, then ramps to 1; for example, time 0.975 gives 0.5.
		float preDrop = Mathf.InverseLerp(0.95f, 1f, time);
		animator.SetFloat("PreDrop", preDrop);
		wingPair1.animator.SetFloat("PreDrop", preDrop);
		wingPair2.animator.SetFloat("PreDrop", preDrop);
		UpdateGlowColor(1);
		UpdateFlySpeedParam();
	}

	private void UpdateOrbRelease()
	{
		orbDropTimer += Time.deltaTime;
		// Waits out the 0.2 s delay set at the drop.
		if (orbDropTimer < 0f)
		{
			return;
		}
		OrbContainer targetOrbContainer = ((carriedOrb.orbAbility == OrbAbility.OrbAbilityTypes.Transversium) ? targetOrbContainerTransversium : targetOrbContainerCloak);
		if (!orbDropFinished)
		{
			// Speed grows with orbDropTimer: at 1 s it moves 9 units per second.
			carriedOrb.transform.position = Vector3.MoveTowards(carriedOrb.transform.position, targetOrbContainer.orbAttachPos.position, Time.deltaTime * 9f * orbDropTimer);
			lookAt.transform.position = carriedOrb.transform.position;
			// Within 0.01 units (squared 0.0001), the orb snaps to the attach point and is handed
			// to the target container once.
			if ((carriedOrb.transform.position - targetOrbContainer.orbAttachPos.position).sqrMagnitude < 0.0001f)
			{
				orbDropFinished = true;
				carriedOrb.transform.position = targetOrbContainer.orbAttachPos.position;
				targetOrbContainer.AttachOrb(carriedOrb);
			}
		}
		// For the first 2 s the wing pairs glide, with SmoothStep easing, from where they were at
		// the drop to the start of their paths. After that they wait until the player carries an
		// orb of this carrier's ability.
		float moveToPathDuration = 2f;
		if (orbDropTimer < moveToPathDuration)
		{
			SmoothPath wingPath1 = ((carriedOrb.orbAbility == OrbAbility.OrbAbilityTypes.Transversium) ? wingPair1.path_Transversium : wingPair1.path_Cloak);
			SmoothPath wingPath2 = ((carriedOrb.orbAbility == OrbAbility.OrbAbilityTypes.Transversium) ? wingPair2.path_Transversium : wingPair2.path_Cloak);
			wingPair1.wingPairTransform.position = Vector3.Lerp(_wingReleaseStartPos1, wingPath1.GetPosition(0f), Mathf.SmoothStep(0f, 1f, orbDropTimer / moveToPathDuration));
			wingPair2.wingPairTransform.position = Vector3.Lerp(_wingReleaseStartPos2, wingPath2.GetPosition(0f), Mathf.SmoothStep(0f, 1f, orbDropTimer / moveToPathDuration));
		}
		else if (!_orbWasPickedUp && Globals.player.GetCarriedOrb() != null && Globals.player.GetCarriedOrb().orbAbility == _orbAbility)
		{
			_wingsStartPathTime = orbDropTimer;
			_orbWasPickedUp = true;
			lookAt.DeactivateLookAt();
		}
		if (_orbWasPickedUp && orbDropTimer >= moveToPathDuration)
		{
			// The curve is sampled in seconds since pickup. At 1 the wings are hidden, the split
			// loops stop, and _allDone ends all updates.
			float time = wingPairsMoveCurve.Evaluate(orbDropTimer - _wingsStartPathTime);
			SmoothPath wingPath1 = ((carriedOrb.orbAbility == OrbAbility.OrbAbilityTypes.Transversium) ? wingPair1.path_Transversium : wingPair1.path_Cloak);
			SmoothPath wingPath2 = ((carriedOrb.orbAbility == OrbAbility.OrbAbilityTypes.Transversium) ? wingPair2.path_Transversium : wingPair2.path_Cloak);
			wingPair1.wingPairTransform.position = wingPath1.GetPosition(time);
			wingPair2.wingPairTransform.position = wingPath2.GetPosition(time);
			if (time >= 1f)
			{
				Audio.Stop(flyingAudioEventSplitOne, this);
				Audio.Stop(flyingAudioEventSplitTwo, this);
				wingPair1.wingPairTransform.gameObject.SetActive(false);
				wingPair2.wingPairTransform.gameObject.SetActive(false);
				_allDone = true;
			}
		}
		// The two pairs spin in opposite directions, at -44 and +39 degrees per second from ±90
		// degrees.
		wingPair1.wingPairTransform.rotation = Quaternion.Euler(0f, orbDropTimer * -44f - 90f, 0f);
		wingPair2.wingPairTransform.rotation = Quaternion.Euler(0f, orbDropTimer * 39f + 90f, 0f);
		UpdateGlowColor(2);
		UpdateFlySpeedParam();
	}

	private void UpdateFlySpeedParam()
	{
		// For example, moving 0.1 units in a 0.016 s frame gives 0.1 × 0.016 × 1000 = 1.6.
		audioFlySpeed = Vector3.Distance(base.transform.position, positionLastFrame) * Time.deltaTime * 1000f;
		positionLastFrame = base.transform.position;
		flySpeedParam.Set(audioFlySpeed);
	}

	private void Update()
	{
		if (!_allDone && isActive)
		{
			if (!orbReleaseActive)
			{
				UpdateAttachedAndFly();
			}
			else
			{
				UpdateOrbRelease();
			}
		}
	}

	private void LateUpdate()
	{
		// During the drop, each frame adds the root joint's offset from its drop-start position to
		// the cover. This runs in LateUpdate so it uses this frame's animated joint positions.
		if (orbReleaseActive)
		{
			Transform coverTransform = wingPair1.coverTransform;
			coverTransform.position += wingPair1.rootJointTransform.position - _rootStartPos1;
			Transform coverTransform2 = wingPair2.coverTransform;
			coverTransform2.position += wingPair2.rootJointTransform.position - _rootStartPos2;
		}
	}
}
