/*
 * Drives a second ancestor-room sequence with one-shot flags and two timers instead of a state
 * enum. Once the player comes within 20 units of the orb container in this universe, timer steps
 * through the claw, director, ancestor awakening and finally orb pickup. Picking up the orb starts
 * orbPickedUpTimer, which opens the gate, extends the slope and removes the door collider.
 * UpdateAlterGlobalsLights darkens the sun and boosts the orb light while the sequence runs, then
 * eases them back over six seconds after pickup. LateUpdate scales the boss light, positions the
 * drones from the ancestor animator and, in trailer mode, blends the camera toward a dummy
 * transform; LoadCompleted sets every flag to jump to the end.
 */
using CameraShake;
using UnityEngine;
using UnityEngine.Playables;

public class AncestorRoomLogicTransversium : MonoBehaviour
{
	public bool trailerMode = false;
	public CameraBlendBoxTranslateFromPivot blendBoxPivotTranslate;
	public AnimationCurve cameraZoomOutCurve;
	public AnimationCurve cameraDrivenByAnimationCurveIn;
	public AnimationCurve cameraDrivenByAnimationCurveOut;
	public float targetZoomOffset = 0;

	public OrbContainer orbContainer;
	public Animator roomAnimator;
	public Animator slopeAnimator;
	public Animator ancestorAnimator;
	public Cloakify ancestorCloakify;
	public Animator particleFxAnimator;
	public OrbLightRadiusTrigger orbLightRadiusTrigger;
	public Transform camLockPivot;
	public LookAt lookAt;
	public Animator clawAnimator;

	int _OpenRoom 			= Animator.StringToHash("_OpenRoom");
	int _ExtendSlope 		= Animator.StringToHash("_ExtendSlope");
	int _startClaw 			= Animator.StringToHash("_StartClaw");
	int _removeClaw 		= Animator.StringToHash("_RemoveClaw");
	int _removePedestal 	= Animator.StringToHash("_RemovePedestal");

	public UniverseEvent evtDissolve, evtClawOpen, evtClawDescend, evtClawGrab, evtGateOpen;
	public UniverseEvent evtBridgeExtend;
	/// <summary>
	/// Set when the slope trigger is sent; Update fires evtBridgeExtend once the slope animator's
	/// _ExtendSlope parameter reads false again.
	/// </summary>
	bool scheduleEvtBridgeExtend;

	public CameraShakeSettingsBase awakenShake;
	public RumbleSettings rumbleAwaken;
	public RumbleSettings rumbleOpenDoor;

	public GameObject doorCollider;

	public Transform dummyCameraTransform;

	public PlayableDirector director;

	public Animator[] droneAnimators;
	/// <summary>
	/// Fixed at 12 slots, and Start fills one per droneAnimators entry, so that array can hold at
	/// most 12 entries.
	/// </summary>
	Drone[] _drones = new Drone[12];

	public Transform[] droneAnimTransforms;
	public Transform[] droneAttachTransforms;
	/// <summary>
	/// Per-drone runtime data. State 0 means not yet detached, 1 is set once its Attach_ float on
	/// the ancestor animator is positive, and 2 places the drone at its attach transform in
	/// LateUpdate.
	/// </summary>
	class Drone
	{
		public Animator animator;
		public int detachParam;
		public int state;
		public Cloakify cloakify;
		public Vector3 attachPos;
		public Quaternion attachRot;
	}

	/// <summary>
	/// Created and registered with blendBoxPivotTranslate in Start; it carries the post-exposure
	/// and camera-offset changes.
	/// </summary>
	ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

	Vector3 _cachedCameraPos;
	Quaternion _cachedCameraRot;

	Universe universe;

	//STATE
	public float postExposure = -2f;
	/// <summary>
	/// postExposure is the darkest exposure used while the light change is active, and the orb
	/// light intensity is multiplied by scaleUpOrbLightFactor at the same time.
	/// </summary>
	public float scaleUpOrbLightFactor = 4;
	float orbLightStartIntensity;
	float orbLightStartRadius;

	bool orbPickedUp = false;
	/// <summary>
	/// timer counts from -0.8 once the player enters; orbPickedUpTimer counts from pickup;
	/// cameraBlendTimer feeds the camera curves and restarts at pickup.
	/// </summary>
	float timer;
	float cameraBlendTimer;
	float orbPickedUpTimer;
	bool openRoom;
	bool slopeExtended;
	bool playerEnteredRoom;
	bool ancestorAwoken;
	bool clawMovingDown;
	bool clawUpStarted;

	bool lightManipulationActive;
	float orbLightTriggerStartValue;

	public Light bossOnlyLight;

	Orb orb;
	bool lightManipulationFinished = false;

	//SUN
	float startSunLightIntensity;

	public Collider centerCollider;

	/// <summary>
	/// Only trailer mode sets this; without it, LateUpdate returns before the camera code.
	/// </summary>
	bool cameModeActivated = false;

	void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	} 
	
    void Start()
    {
        roomAnimator.keepAnimatorStateOnDisable = true;
        slopeAnimator.keepAnimatorStateOnDisable = true;
        ancestorAnimator.keepAnimatorStateOnDisable = true;
		particleFxAnimator.keepAnimatorStateOnDisable = true;
        clawAnimator.keepAnimatorStateOnDisable = true;

        orbContainer.orbPickUpEvent += OnOrbPickedUp;
		universe = Universe.GetUniverseInParent(this);

		orbContainer.disablePickUp = true;
		orbContainer.disablePutDown = true;

		for(int i = 0; i < droneAnimators.Length; i++)
		{
			_drones[i] = new Drone();

			Animator a = droneAnimators[i];
			a.keepAnimatorStateOnDisable = true;
			_drones[i].animator = a;
			// Each drone reads a float named Attach_ plus its index from the ancestor animator;
			// index 3, for example, uses Attach_3.
			_drones[i].detachParam = Animator.StringToHash("Attach_" + i.ToString());
			_drones[i].state = 0;
			_drones[i].cloakify = a.GetComponent<Cloakify>();
		}

        externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        blendBoxPivotTranslate.AddExternalModifier(externalCameraBlendBoxModifier);

		director.RebuildGraph();
    }

	/// <summary>
	/// Jumps to the finished room. Setting every one-shot flag stops Update's steps from firing,
	/// and timers far past their last thresholds (60 and 30 s) put both pivot lerps at their end
	/// values. lightManipulationFinished leaves the sun and orb light untouched.
	/// </summary>
	public void LoadCompleted()
	{
		orbPickedUp = true;
		openRoom = true;
		slopeExtended = true;
		playerEnteredRoom = true;
		ancestorAwoken = true;
		clawMovingDown = true; 
		clawUpStarted = true;
		lightManipulationFinished = true;

		clawAnimator.Play("04_Platform_DOWN", 0, 1);
		centerCollider.enabled = false;

		roomAnimator.SetTrigger("_LoadFinished");
		slopeAnimator.Play("extended Idle");

		ancestorAnimator.gameObject.SetActive(false);
		for(int i = 0, c = droneAnimators.Length; i < c; i++)
		{
			droneAnimators[i].gameObject.SetActive(false);
		}

		doorCollider.SetActive(false);

		timer = 60f;
		orbPickedUpTimer = 30f;
        
	}

    /// <summary>
    /// Pickup is only possible after 21.7 s. Resetting cameraBlendTimer starts the out curve from
    /// zero.
    /// </summary>
    void OnOrbPickedUp()
    {
		orbPickedUp = true;
		centerCollider.enabled = false;

		lookAt.isActive = false;

		clawAnimator.SetTrigger(_removePedestal);

		cameraBlendTimer = 0;
    }

	/// <summary>
	/// Runs every Update until finished: activation happens once, the state holds until pickup,
	/// then a 6 s fade follows.
	/// </summary>
	void UpdateAlterGlobalsLights()
	{
		if(lightManipulationFinished) { return; }

		//try to activate 
		if(!lightManipulationActive)
		{
            // Starts when the player enters the room, or when this container's orb is being warped
            // out while still sitting in it.
            if (playerEnteredRoom || (Globals.warpManager.IsWarpOUTActive() 
				&& Globals.warpManager.GetOrbBeingWarped() == orbContainer.GetOrb()
				&& Globals.warpManager.GetOrbBeingWarped().GetCurrentOrbContainer() == orbContainer))
            {
				lightManipulationActive = true;
				orb = orbContainer.GetOrb();
				// Start values are cached once here; the fade after pickup interpolates back
				// toward them.
				orbLightStartIntensity = orb.pointLight.intensity;
				orbLightStartRadius = orb.pointLight.range;

				//camera
				externalCameraBlendBoxModifier.postExposure = postExposure;

				//orb
				orb.pointLight.intensity = orbLightStartIntensity * scaleUpOrbLightFactor;
				orb.pointLight.range = 30f;
				orb.GetOrbVisuals()
					.SetVolumeLightUnlockAbilityColorLerpValue(0.1f, Color.white);

				//sun
				startSunLightIntensity = universe.sunLight.intensity;
				universe.sunLight.intensity = 0;

				//boss ambient mist intensity
				if(orbLightRadiusTrigger)
				{
					orbLightTriggerStartValue = orbLightRadiusTrigger.targetIntensity;
				}
            }
		}

		if(lightManipulationActive)
		{
			// Before pickup, reapply the colour value each frame and skip the fade.
			if(!orbPickedUp)
			{
				orb.GetOrbVisuals()
					.SetVolumeLightUnlockAbilityColorLerpValue(0.1f, Color.white);
				return; 
			}

			// Eases back over 6 s of orbPickedUpTimer. At 3 s, backToNormalFrac is 0.5, so
			// exposure is half of postExposure, the range is halfway between its start and 30, and
			// the sun is at half its start intensity.
			float backToNormalFrac = 1 - Mathf.InverseLerp(0f, 6f, orbPickedUpTimer);

			//camera
			externalCameraBlendBoxModifier.postExposure = (postExposure * backToNormalFrac);

			//orb
			orb.pointLight.intensity = Mathf.Lerp(65f, orbLightStartIntensity * scaleUpOrbLightFactor, backToNormalFrac);
			// Intensity ends at 65 rather than its cached start value, while the range returns to
			// orbLightStartRadius.
			orb.pointLight.range = Mathf.Lerp(orbLightStartRadius, 30f, backToNormalFrac);
			orb.GetOrbVisuals()
				.SetVolumeLightUnlockAbilityColorLerpValue(0.1f * backToNormalFrac, Color.white);

			//sun
			universe.sunLight.intensity = Mathf.Lerp(startSunLightIntensity, 0f, backToNormalFrac);

			//boss ambient mist intensity
			float bossMistIntensityFrac = Mathf.InverseLerp(0f, 6f, orbPickedUpTimer);
			if(orbLightRadiusTrigger)
			{
				// The mist target falls from its cached value to 20% of it over the same 6 s.
				orbLightRadiusTrigger.targetIntensity = orbLightTriggerStartValue * Mathf.Lerp(1f, 0.2f, bossMistIntensityFrac);
			}

			// At 6 s the fraction reaches 0, and the routine stops for good.
			if(backToNormalFrac <= 0)
			{
				lightManipulationActive = false;
				lightManipulationFinished = true;
			}
			
		}

	}

    void Update()
    {
		// Nothing runs while a culling manager exists and reports it is not yet initialised.
		if(Globals.cullingManager != null && !Globals.cullingManager.IsInitializedIfActive) { return; }

		UpdateAlterGlobalsLights();

		// The parameter reads true until the slope animator consumes the trigger, so the event
		// fires on the first frame it reads false.
		if(scheduleEvtBridgeExtend && !slopeAnimator.GetBool(_ExtendSlope))
        {
			UniverseEvent.Trigger(evtBridgeExtend, this, "evtBridgeExtend");
			scheduleEvtBridgeExtend = false;
		}


		if((Globals.warpManager.GetCurrentUniverse() == universe)
			 && !playerEnteredRoom)
		{
			// Squared-distance check: the player is within 20 units.
			if((orbContainer.transform.position - Globals.player.transform.position).sqrMagnitude < 20 * 20)
			{
				playerEnteredRoom = true;
				// Starting at -0.8 delays the claw start (timer > 0) by 0.8 s.
				timer = -0.8f;

				if(trailerMode)
				{
					camLockPivot.position = orbContainer.GetOrb().transform.position;
					Globals.cameraScript.SetCameraTarget(camLockPivot);
					cameModeActivated = true;
					externalCameraBlendBoxModifier.externalOffset = new Vector3(-0.5f, -2f, -0.5f);
				}
			}
		}

		// From 4 to 6 s, the pivot moves from the orb attach point to 75% of the way to the
		// player; at 5 s it is at 37.5%. After pickup, the block below overwrites it later in the
		// same frame.
		if(timer > 4f)
        {
			float lerp = Mathf.InverseLerp(4f, 6f, timer);
			camLockPivot.position = Vector3.Lerp(orbContainer.orbAttachPos.transform.position, Globals.player.transform.position, Mathf.Lerp(0,0.75f,lerp));
        }

		if(playerEnteredRoom)
		{
			timer += Time.deltaTime;

			// Schedule on timer: claw and director just after 0, ancestor awakening at 2, claw
			// removal at 21, pickup enabled at 21.7.
			if(!clawUpStarted && timer > 0f)
            {
				clawAnimator.SetTrigger(_startClaw);
				clawUpStarted = true;

				director.Play();

				particleFxAnimator.Play("Awaken");

				UniverseEvent.Trigger(evtClawGrab, this, "evtClawGrab");
				
			}
			if(!ancestorAwoken && timer >= 2f)
            {
				ancestorAwoken = true;
				ancestorAnimator.SetTrigger("_Awaken");
				RumbleManager.Rumble(rumbleAwaken, gameObject);

				UniverseEvent.Trigger(evtDissolve, this, "evtDissolve");
			}

			if (!clawMovingDown && timer >= 21f) //wait to actually have the fortress sphere glow particle fx
            {
				clawAnimator.SetTrigger(_removeClaw);
				clawMovingDown = true;

				UniverseEvent.Trigger(evtClawDescend, this, "evtDescend");
			}

			// disablePickUp also serves as the run-once flag here.
			if(orbContainer.disablePickUp && timer > 21.7f) // stop before sound glitches out
            {
				orbContainer.disablePickUp = false;
				UniverseEvent.Trigger(evtClawOpen, this, "evtOpenClaw");
				
            }
			

		}

		if (orbPickedUp)
		{
			orbPickedUpTimer += Time.deltaTime;

			// InverseLerp gives 1 at pickup and 0 from 2.5 s on, and the curve reshapes it. The
			// pivot sits at that value times 0.66 of the way from the player to the orb attach
			// point.
			float lerp = Mathf.InverseLerp(2.5f, 0f, orbPickedUpTimer);
			 lerp = cameraZoomOutCurve.Evaluate(lerp);
			camLockPivot.position = 
				Vector3.Lerp(Globals.player.transform.position, orbContainer.orbAttachPos.position, lerp * 0.66f);

			// After pickup, the gate opens on the first frame, the slope extends after 2.6 s, and
			// the door collider goes after 3.15 s.
			if(!openRoom && orbPickedUpTimer > 0f)
            {
				openRoom = true;
				roomAnimator.SetTrigger(_OpenRoom);
				RumbleManager.Rumble(rumbleOpenDoor, gameObject);
				UniverseEvent.Trigger(evtGateOpen, this, "evtGateOpen");
			}
			if(!slopeExtended && orbPickedUpTimer > 2.6f)
            {
				slopeExtended = true;
				slopeAnimator.SetTrigger(_ExtendSlope);
				scheduleEvtBridgeExtend = true;
            }

			if(orbPickedUpTimer > 3.15f && doorCollider.activeSelf)
            {
				doorCollider.SetActive(false);
            }

		}
		
    }

    void LateUpdate()
    {
		// The factor is 1 at exposure 0 and 8 at full postExposure; it multiplies the light's
		// current intensity every frame.
		bossOnlyLight.intensity *= 
			1 + 
			7 * Mathf.InverseLerp(0, postExposure, externalCameraBlendBoxModifier.postExposure);

		//swap anims
		int i, c;
		// A drone moves to state 1 once its Attach_ float is positive; nothing here returns it to
		// 0.
		for(i = 0; i < droneAnimators.Length; i++)
		{
			//if we haven't attached this drone yet, and the anim time is at a level that we are detaching this drone in the timeline
			if((_drones[i].state == 0) && (ancestorAnimator.GetFloat(_drones[i].detachParam) > 0f))
            {
				_drones[i].state = 1;
            }
		}

		// States 0 and 1 copy the animated transform; state 2 copies the attach transform.
		for(i = 0, c = droneAnimators.Length; i < c; i++)
		{
			switch(_drones[i].state)
			{
				case 0:
				case 1:
				{
					droneAnimators[i].transform.position = droneAnimTransforms[i].position;
					droneAnimators[i].transform.rotation = droneAnimTransforms[i].rotation;
					break;
				}
				//move and rotate drone into cloakify pose
				case 2:
				{
					droneAnimators[i].transform.position = droneAttachTransforms[i].position;
					droneAnimators[i].transform.rotation = droneAttachTransforms[i].rotation;
					break;
				}

			}
		}


		// DRIVE CAMERA

		if(cameModeActivated == false) { return; }

		float cameraOverrideFrac = 0;
		// Before pickup, the in curve advances at half speed. After pickup, the out curve runs at
		// full speed, and the camera target and offset are reset every frame.
		if(clawUpStarted)
		{
			if(orbPickedUp)
			{
				cameraBlendTimer += Time.deltaTime;
				cameraOverrideFrac = cameraDrivenByAnimationCurveOut.Evaluate(cameraBlendTimer);

				// reset camera
				externalCameraBlendBoxModifier.externalOffset = Vector3.zero;
                Globals.cameraScript.SetCameraTarget(null);
            }
			else 
			{
				cameraBlendTimer += Time.deltaTime * 0.5f;
				cameraOverrideFrac = cameraDrivenByAnimationCurveIn.Evaluate(cameraBlendTimer);
			}
		}

		if(cameraOverrideFrac > 0)
		{
			// While paused, the cached pose is reapplied and the rest of the blend is skipped.
			if(Time.timeScale == 0f)
			{
				Globals.cameraScript.transform.position = _cachedCameraPos;
				Globals.cameraScript.transform.rotation = _cachedCameraRot;
				return;
				
			}

            Vector3 tweenTarget = dummyCameraTransform.position;
            tweenTarget.x = Mathf.Lerp(tweenTarget.x, Globals.cameraScript.transform.position.x, 0.075f); // override drift in x because we are no longer rotated at this moment

            // Same per-frame weighted blend toward the dummy transform as the other room, but
            // without shake.
            Globals.cameraScript.transform.position = Vector3.Lerp(Globals.cameraScript.transform.position, tweenTarget, cameraOverrideFrac);
            Globals.cameraScript.transform.rotation = Quaternion.Slerp(Globals.cameraScript.transform.rotation, dummyCameraTransform.rotation, cameraOverrideFrac);

			_cachedCameraPos = Globals.cameraScript.transform.position;
			_cachedCameraRot = Globals.cameraScript.transform.rotation;
        }
	}
}
