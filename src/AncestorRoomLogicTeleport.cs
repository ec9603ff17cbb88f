/*
 * Runs a scripted ancestor-room sequence as a small state machine, advanced by timers in Update
 * and by callbacks. OpenAncestorRoom moves it from idle to opening. Opening fades the door light
 * and glow by player distance and extends the bridge on a schedule. The player touching the enter
 * trigger starts awakening, a timed cutscene of director, ancestor clip and claw that ends by
 * enabling orb pickup. Picking up the orb blends the camera back, and once the out curve reaches
 * zero the final state stops the particles and disables the component; LateUpdate drives the
 * camera pose and FOV shake throughout, and LoadOpen jumps straight to the finished look.
 */
using System;
using BitCode;
using DG.Tweening;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Playables;
using Rand = UnityEngine.Random;
using UnityEngine.Rendering.Universal;
using static Unity.Mathematics.math;
using CameraShake;


public class AncestorRoomLogicTeleport : MonoBehaviour 
{
	public Animator ancestorAnimator;
	public Animator roomAnimator;
	public AnimationCurve cameraDrivenByAnimationCurveIn;
	public AnimationCurve cameraDrivenByAnimationCurveOut;
	public Animator shellAnimatorLeft;
	public Animator shellAnimatorRight;
	public Animator roomRingAnimator;
	public Animator bridgeAnimator;
	public GameObject bridgeStatic;
	public Animator clawAnimator;
	public Animation doorLightAnimation;
	public Light doorLight;
	public Material glowMaterial;
	public Renderer[] glowRenderers;
	public Transform doorLightFadeStart;
	public Transform doorLightFadeEnd;
	Color doorLightStartColor;
	Color glowMaterialStartColor;
	/// <summary>
	/// Shared emission override that the state code writes and that is pushed to every glow
	/// renderer at the end of each Update, so the material asset itself is not changed; the last
	/// SetColor in a frame wins.
	/// </summary>
	MaterialPropertyBlock glowPropertyBlock;

	public Collider door;
	public Collider doorEndOfBridge;
	public Collider centerCollider;
	public OrbContainer orbContainer;
	public CollisionEvents enterTrigger;
	public LookAt lookAt;
	public Transform dummyCameraTransform;
	public PlayableDirector director;
	public CameraShake.CameraShakeAnim cameraShakeAnim;
	public ParticleSystem[] cellParticleSystems;
	public GameObject cellObject;

	[Space]
	public GameObject rumbleTarget;

	public RumbleSettings rumbleOpen;

	public RumbleSettings rumbleGateClose;

	public RumbleSettings rumbleAwake;

	public RumbleSettings rumbleGateOpen;

	[Space]
	[Header("Audio")]
	public AudioSourceController openAud;
	public AudioSourceController audClawOpen;
	public AudioSourceController audClawDescend;
	public AudioSourceController audClawGrab;

	public AudioSourceController audGateOpen;
	public AudioSourceController audGateClose;

	public AudioSourceController audAncestorSequenceStart;

	public UniverseEvent evtAncestorSequenceStart;

	// STATE

	enum MyState
	{
		idle,
		waitOpen,
		opening,
		awakening,
		waitForPickup,
		waitForCameraReturn,
		allFinished,
	}
	/// <summary>
	/// Changed only through SetState, except in LoadOpen, which writes allFinished directly.
	/// </summary>
	MyState _myState;
	/// <summary>
	/// Seconds since the last SetState; every timed step and both camera curves read it.
	/// </summary>
	float _stateTimer;
	bool _bridgeExtended;
	bool _startedAwaken;
	bool _clawLowered;
	bool _startedAncestorAnim;
	/// <summary>
	/// Camera blend weight from the in or out curve. LateUpdate writes it and Update reads it, so
	/// waitForCameraReturn ends one frame after the out curve reaches zero. It keeps awakening's
	/// last value through waitForPickup.
	/// </summary>
	float _cameraOverrideFrac;
	/// <summary>
	/// Last blended camera pose, reapplied while the game is paused.
	/// </summary>
	Vector3 _cachedCameraPos;
	Quaternion _cachedCameraRot;

	int _open 			= Animator.StringToHash("_Open");
	int _openRoom 		= Animator.StringToHash("_OpenRoom");
	int _loadFinished 	= Animator.StringToHash("_LoadFinished");
	int _extendSlope 	= Animator.StringToHash("_ExtendSlope");
	/// <summary>
	/// State name hash, used with Play(hash, 0, 1) to jump to the end of that clip on layer 0.
	/// </summary>
	int _finishedState 	= Animator.StringToHash("Load Finished");

	ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
	CompositorParams compositorParams;

	/// <summary>
	/// Extra seconds after the bridge extends at 3.5 s before the door becomes a trigger; with the
	/// default 2, that is 5.5 s into opening.
	/// </summary>
	public float timeToOpenDoor = 2f;

	void Awake()
	{
		// Update toggles the ancestor object with player distance, and keeping animator state
		// means a reactivated object resumes its clip instead of resetting.
		roomAnimator.keepAnimatorStateOnDisable = true;
		ancestorAnimator.keepAnimatorStateOnDisable = true;
		clawAnimator.keepAnimatorStateOnDisable = true;
		bridgeAnimator.keepAnimatorStateOnDisable = true;
		roomRingAnimator.keepAnimatorStateOnDisable = true;
		shellAnimatorLeft.keepAnimatorStateOnDisable = true;
		shellAnimatorRight.keepAnimatorStateOnDisable = true;

		SceneActivator.SleepUntilScenesLoaded(this);
	}

	void Start()
	{
		orbContainer.orbPickUpEvent += OnOrbPickedUp;
		// Pickup stays locked until awakening hands over to waitForPickup.
		orbContainer.disablePickUp = true;
		orbContainer.disablePutDown = true;
		enterTrigger.OnTriggerEnterEvent += OnRoomEnter;
		doorEndOfBridge.enabled = false;
		doorLightStartColor = doorLight.color;
		// Base colours captured here are scaled later: the door light by proximity, the glow by
		// proximity or by awakening time.
		glowMaterialStartColor = glowMaterial.GetColor("_EmissionColor");
		glowPropertyBlock = new MaterialPropertyBlock();
		glowPropertyBlock.SetColor("_EmissionColor", Color.clear);
		compositorParams = Globals.cameraScript.GetComponent<CompositorParams>();

		director.RebuildGraph();
	}

	void OnRoomEnter(Collider coll)
	{
		// Only the player's collider counts. _startedAwaken makes this fire once even if the
		// player re-enters; the guard does not check _myState.
		if(!_startedAwaken && coll == Globals.player.collider)
		{
			SetState(MyState.awakening);
			_startedAwaken = true;
			Audio.Play(audClawGrab, this);
			Audio.Play(audGateClose, this);
			RumbleManager.Rumble(rumbleGateClose, gameObject);
		}
			
	}

	/// <summary>
	/// Subscribed in Start. It switches to waitForCameraReturn from whatever state is current, and
	/// resetting the state timer starts the out curve at 0.
	/// </summary>
	void OnOrbPickedUp()
	{
		roomRingAnimator.SetTrigger("_OpenRoom");
		clawAnimator.SetTrigger("_RemovePedestal");
		lookAt.isActive = false;

		centerCollider.enabled = false;

		Audio.Play(audGateOpen, this);
		RumbleManager.Rumble(rumbleGateOpen, gameObject);

		SetState(MyState.waitForCameraReturn);
	}

	public void OpenAncestorRoom()
	{
		// Only the first call from idle does anything; later calls, or calls after LoadOpen,
		// return early.
		if(_myState != MyState.idle)
		{
			return;
		}

		shellAnimatorLeft.SetTrigger(_open);
		shellAnimatorRight.SetTrigger(_open);
		roomRingAnimator.SetTrigger(_openRoom);
		doorLightAnimation.Play();
		RumbleManager.Rumble(rumbleOpen, rumbleTarget);
		SetState(MyState.opening);
		Audio.Play(openAud, this);
	}

	/// <summary>
	/// Restores the finished room without playing the sequence: shells and claw jump to the end of
	/// their clips, the static bridge replaces the animated one, and the enter trigger is removed
	/// so awakening cannot start.
	/// </summary>
	public void LoadOpen()
	{
		shellAnimatorLeft.Play(_finishedState, 0, 1);
		shellAnimatorRight.Play(_finishedState, 0, 1);
		roomRingAnimator.SetTrigger(_loadFinished);
		
		clawAnimator.Play("04_Platform_DOWN", 0, 1);
		door.isTrigger = true;
		_bridgeExtended = true;

		centerCollider.enabled = false;

		bridgeAnimator.SetTrigger(_loadFinished);
		bridgeAnimator.gameObject.SetActive(false);
		bridgeStatic.SetActive(true);

		enterTrigger.gameObject.SetActive(false);
		// Set directly rather than through SetState, so the allFinished branch (stop particles,
		// restore FOV, disable this component) does not run; Update then keeps the ancestor object
		// inactive.
		_myState = MyState.allFinished;

		ancestorAnimator.gameObject.SetActive(false);

		
	}

	/// <summary>
	/// Runs the entry actions for newState before storing it, and zeroes _stateTimer so each
	/// state's timings count from its own start.
	/// </summary>
	void SetState(MyState newState)
	{
		_stateTimer = 0f;

		switch(newState)
		{
		case MyState.awakening:
			roomRingAnimator.Play("Room Close Anim");
			director.Play();
			roomAnimator.Play("Awaken");
			RumbleManager.Rumble(rumbleAwake, gameObject);
			clawAnimator.SetTrigger("_StartClaw");
			doorEndOfBridge.enabled = true;

			// camera FOV shake
			cameraShakeAnim.time = 0;
			// The current FOV becomes the base that LateUpdate adds shake to and that allFinished
			// restores.
			cameraShakeAnim.startFov = compositorParams.fieldOfView;

			// cell fx
			for(int i = 0; i < cellParticleSystems.Length; i++)
			{
				cellParticleSystems[i].Play(true);
			}

			Audio.Play(audAncestorSequenceStart, this);
			UniverseEvent.Trigger(evtAncestorSequenceStart, this, "evtAncestorSequenceStart");
			
			break;

		case MyState.waitForPickup:
			orbContainer.disablePickUp = false;
			doorEndOfBridge.enabled = false;

			glowPropertyBlock.SetColor("_EmissionColor", Color.clear); // clear object color to make way for actual color to fade in
			break;

		case MyState.allFinished:
			for(int i = 0; i < cellParticleSystems.Length; i++)
			{
				cellParticleSystems[i].Stop(true);
			}
			compositorParams.fieldOfView = cameraShakeAnim.startFov;

			glowPropertyBlock.SetColor("_EmissionColor", Color.clear);
			ancestorAnimator.gameObject.SetActive(false);
			// With the component disabled, Update and LateUpdate stop, so nothing drives the
			// camera or glow anymore.
			this.enabled = false;
			break;

		}

		_myState = newState;
	}

	void Update()
	{
		_stateTimer += Time.deltaTime;

		// SWITCH

		switch(_myState)
		{
		case MyState.idle:
			{
				glowPropertyBlock.SetColor("_EmissionColor", Color.clear);
				break;
			}
		case MyState.opening:
			{
				float doorLightFrac = Mathf.InverseLerp(0f, 2.6f, _stateTimer);
				float doorBright = Mathf.InverseLerp(0f, 8f, _stateTimer);

				// proximityFrac is 1 with the player at doorLightFadeStart's z and 0 at
				// doorLightFadeEnd's z, smoothed. At halfway, InverseLerp gives 0.5 and SmoothStep
				// gives 0.5, so the door light and the glow are both at half.
				float proximityFrac = Mathf.SmoothStep(0f, 1f, 
					Mathf.InverseLerp(doorLightFadeEnd.position.z, doorLightFadeStart.position.z, Globals.player.transform.position.z));
				doorLight.color = doorLightStartColor * proximityFrac;

				glowPropertyBlock.SetColor("_EmissionColor", glowMaterialStartColor * (1f - proximityFrac));

				// stream of light from bridge
				if(externalCameraBlendBoxModifier)
				{
					// doorBright ramps from 0 to 1 over the first 8 s, tilting the angle to -4 and
					// pushing the offset one unit forward.
					externalCameraBlendBoxModifier.externalAngle = -4 * doorBright;
					externalCameraBlendBoxModifier.externalOffset = Vector3.forward * doorBright;
				}

				// Opening timeline with the default timeToOpenDoor of 2: the bridge extends at 3.5
				// s, the door becomes passable at 5.5 s, and the static bridge replaces the
				// animated one at 5.8 s. Each step is guarded so it runs once.
				if(!_bridgeExtended && _stateTimer > 3.5f)
				{
					bridgeAnimator.SetTrigger(_extendSlope);
					_bridgeExtended = true;
				}

				if(!door.isTrigger && _stateTimer > 3.5f + timeToOpenDoor)
				{
					door.isTrigger = true;
				}

				if(!bridgeStatic.activeSelf && _stateTimer > 3.5f + timeToOpenDoor + 0.3f)
				{
					bridgeAnimator.gameObject.SetActive(false);
					bridgeStatic.SetActive(true);
				}
				break;
			}
		case MyState.awakening:
			{
				// Awakening schedule in seconds: ancestor clip at 2, cell hidden at 13.33, claw
				// removed with sounds at 23.
				if(!_startedAncestorAnim && _stateTimer >= 2f)
				{
					ancestorAnimator.Play("AncestorIntroAwaken");
					_startedAncestorAnim = true;
				}

				if(cellObject.activeSelf && _stateTimer >= 13.33f)
				{
					cellObject.SetActive(false);
					
				}

				if(!_clawLowered && _stateTimer >= 23f)
				{
					clawAnimator.SetTrigger("_RemoveClaw");
					_clawLowered = true;
					Audio.Play(audClawOpen, this);
					Audio.Play(audClawDescend, this);
				}

				// make glowing things come back on door
				glowPropertyBlock.SetColor("_EmissionColor", glowMaterialStartColor * Mathf.SmoothStep(0f, 1f, 1f - Mathf.InverseLerp(5f, 20f, _stateTimer)));

				// The glow written above stays full until 5 s and falls to zero by 20 s; at 12.5
				// s, InverseLerp gives 0.5 and SmoothStep keeps 0.5. Leaving at 23.7 s comes after
				// the 23 s claw step, so that step always runs first.
				if(_stateTimer >= 23.7f)
				{
					SetState(MyState.waitForPickup);
				}
				break;
			}
		case MyState.waitForPickup:
			// Keeps emission cleared while waiting, replacing awakening's last value.
			glowPropertyBlock.SetColor("_EmissionColor", Color.clear);
			break;

		case MyState.waitForCameraReturn:
			// This is the out-curve value from the previous LateUpdate.
			if(_cameraOverrideFrac <= 0f)
			{
				SetState(MyState.allFinished);
			}
			break;
		}

		foreach(Renderer r in glowRenderers)
		{
            r.SetPropertyBlock(glowPropertyBlock);
		}

		// The ancestor object is shown only mid-sequence, and only while the player's local z
		// relative to this object is at least -23.
		bool shouldBeActive = true;
		if(_myState == MyState.idle || _myState == MyState.allFinished)
		{
			shouldBeActive = false;
		}
		else 
		{
			// animator is big - save performance
			if(transform.InverseTransformPoint(Globals.player.transform.position).z < -23f)
			{
				shouldBeActive = false;
			}
			
		}

		if(ancestorAnimator.gameObject.activeSelf != shouldBeActive)
		{
			ancestorAnimator.gameObject.SetActive(shouldBeActive);
		}
	}

	void LateUpdate()
	{
		// DRIVE CAMERA
		if(_myState == MyState.awakening)
		{
			// Both curves are sampled on time in the current state, so each starts from 0 when its
			// state begins.
			_cameraOverrideFrac = cameraDrivenByAnimationCurveIn.Evaluate(_stateTimer);
		}
		else if(_myState == MyState.waitForCameraReturn)
		{
			_cameraOverrideFrac = cameraDrivenByAnimationCurveOut.Evaluate(_stateTimer);
		}

		// Shake and FOV run in all three camera states. In waitForPickup, the frac left from
		// awakening keeps holding the camera.
		if(_myState == MyState.awakening 
			|| _myState == MyState.waitForPickup || _myState == MyState.waitForCameraReturn)
		{
            
			// shake

			Quaternion shakeRotation = Quaternion.identity;
			float shakeFovOffset = 0f;
			if(cameraShakeAnim != null)
			{
				cameraShakeAnim.time += Time.deltaTime;
				shakeRotation = Quaternion.Euler(cameraShakeAnim.GetRotationValues(cameraShakeAnim.time));
				shakeFovOffset = cameraShakeAnim.GetFovValues(cameraShakeAnim.time);
			}

			if(_cameraOverrideFrac > 0)
			{
				// While paused, reapply the last blended pose so the camera stays still.
				if(Time.timeScale == 0f)
				{
					Globals.cameraScript.transform.position = _cachedCameraPos;
					Globals.cameraScript.transform.rotation = _cachedCameraRot;
				}
				else 
				{
                    Vector3 tweenTarget = dummyCameraTransform.position;
                    tweenTarget.x = Mathf.Lerp(tweenTarget.x, Globals.cameraScript.transform.position.x, 0.075f); // override drift in x because we are no longer rotated at this moment

					// Frac is a per-frame weight: at 1 the camera snaps to the target, at 0.5 it
					// closes half the gap every frame. Shake rotation is applied after the slerp.
					Globals.cameraScript.transform.position = Vector3.Lerp(Globals.cameraScript.transform.position, tweenTarget, _cameraOverrideFrac);
					Globals.cameraScript.transform.rotation = Quaternion.Slerp(Globals.cameraScript.transform.rotation, dummyCameraTransform.rotation, _cameraOverrideFrac) * shakeRotation;
					
					_cachedCameraPos = Globals.cameraScript.transform.position;
					_cachedCameraRot = Globals.cameraScript.transform.rotation;
				}


			}

			// FOV is written in these states even when frac is 0, as the captured base plus the
			// shake offset.
			compositorParams.fieldOfView = cameraShakeAnim.startFov + shakeFovOffset;
		}
	}
}
