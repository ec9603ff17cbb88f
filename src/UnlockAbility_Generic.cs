/*
 * Runs an ability unlock at a warp pedestal as a timed state machine. PreAbilityUnlock is reached
 * through the global abilityUnlockActive flag or a cheat key. It switches the pedestal off and
 * marks the unlock prepared. OnWarpedOut then starts the claw stage and locks the camera onto a
 * custom target. Update advances stateTimer and steps through clawUp, zoomAndFadeBeforeBam,
 * unlockAbility, clawMovingDown, clawDown and orbPickedUp. Each stage drives lights, post exposure
 * and zoom from the timer and resets it on leaving. Companion components poll GetState, and
 * LoadCompleted skips straight to the finished look.
 */
using UnityEngine;

public class UnlockAbility_Generic : MonoBehaviour
{
	public enum MyState {idle, clawUp, zoomAndFadeBeforeBam, unlockAbility, clawMovingDown, clawDown, orbPickedUp, finished}

	int _Activate = Animator.StringToHash("_Activate");
	int _startClaw = Animator.StringToHash("_StartClaw");
	int _removeClaw = Animator.StringToHash("_RemoveClaw");
	int _removePedestal = Animator.StringToHash("_RemovePedestal");

	public UnlockAbility_TransversiumExternal unlock_TransversiumExternal;
	public UnlockAbility_CloakExternal unlock_cloakExternal;
	public WarpPedestal warpPedestal;
	public WarpPedestalGfx warpPointGfx;
	public Animator clawAnimator;

	public Material ringsOffMaterial;
	public Material platesOffMaterial;

	public Light abilityPointLight;

	public CameraBlendBoxTranslateFromPivot camTransPivot;
	public CameraBlendBoxTranslateFromPivot camTransPivot_extra;

	public Renderer[] renderersToDisableWhenPrepare;
	public Renderer[] renderersToEnableWhenPrepared;


	public GuidReference orbGlobalRef;
	public OrbContainer pedestalOrbContainer;

	public Animator buildingAnimator;

	public Transform cameraCustomTarget;
	public Transform newOrbAttachTransformAtClaw;

	public AnimationCurve zoomOutCurve;

	public float orbLightChargedIntensity = 100;
	public float abilityPointLightExlodeIntensity = 300;
	public float abilityPointLightIntensity = 150;

	public bool keepCameraLockedUntilOrbPickedUp = true;

	public float fadeOutViaPivotXDistance = 65;

	[Space]
	public RumbleSettings rumbleUnlock;

	[Space]
	public AudioSourceController audUnlockStart;

	public UniverseEvent evtUnlock;

	public ParticleSystem vfx_chargeParticles;
	public ParticleSystem vfx_shockwaveParticles;

	[Header("Achievement")]
	public Welbelor.Achievements.AchievementType achievementType = Welbelor.Achievements.AchievementType.None;
	public float achievementDelay = 5F;
	/// <summary>
	/// Keeps TriggerAchievement to a single request per component.
	/// </summary>
	bool _achievementTriggered;
	

	MyState myState;

	Orb orb;

	ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

	Universe universe;

	/// <summary>
	/// Lets the cheat key start the sequence only once.
	/// </summary>
	bool cheatUnlocked;

	void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	public MyState GetState()
	{
		return myState;
	}

	/// <summary>
	/// Seconds spent in the current stage. Update adds to it every frame and each transition zeroes
	/// it. OnWarpedOut sets it to -0.75, so clawUp waits that long first.
	/// </summary>
	float stateTimer;

	bool cameraLockActive;

	/// <summary>
	/// Blend from the player position (0) to the lock position (1) for the custom camera target.
	/// </summary>
	float lockFrac;

	/// <summary>
	/// The animators keep their state when disabled. One external modifier is shared by both camera
	/// pivots, so stage values written to it reach both.
	/// </summary>
	void Start()
	{
		clawAnimator.keepAnimatorStateOnDisable = true;
		buildingAnimator.keepAnimatorStateOnDisable = true;

		orb = orbGlobalRef.gameObject.GetComponentNoAlloc<Orb>();

		Globals.warpManager.warpedOut += OnWarpedOut;

		universe = Universe.GetUniverseInParent(this);
		myState = MyState.idle;


		externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();

		camTransPivot.AddExternalModifier(externalCameraBlendBoxModifier);

		if(camTransPivot_extra)
		{
			camTransPivot_extra.AddExternalModifier(externalCameraBlendBoxModifier);
		}
	}

	void OnDestroy()
	{
		if(Globals.warpManager)
		{
			Globals.warpManager.warpedOut -= OnWarpedOut;
		}
	}

	/// <summary>
	/// Restores the finished look without playing the sequence. Playing at normalized time 1 jumps
	/// each animator to the end of its state. Companion components get the same call.
	/// </summary>
	public void LoadCompleted()
	{
		for(var i = 0; i < renderersToDisableWhenPrepare.Length; i++)
		{
			renderersToDisableWhenPrepare[i].enabled = false;
		}
		for(var i = 0; i < renderersToEnableWhenPrepared.Length; i++)
		{
			renderersToEnableWhenPrepared[i].enabled = true;
		}




		clawAnimator.Play("New State 2", 0, 1);

		buildingAnimator.Play("hub_activatedIdle", 0, 1);

		warpPointGfx.PreAbilityUnlock();
		warpPointGfx.LoadFinished();
		warpPedestal.disableUse = true;
		warpPedestal.GetOrbContainer().orbAttachPos.position = newOrbAttachTransformAtClaw.position;


		if(unlock_TransversiumExternal)
		{
			unlock_TransversiumExternal.LoadCompleted();
		}

		if(unlock_cloakExternal)
		{
			unlock_cloakExternal.LoadCompleted();
		}

		myState = MyState.finished;
	}


	/// <summary>
	/// Called every frame but works only while the camera follows cameraCustomTarget. Once it is
	/// released, this does nothing.
	/// </summary>
	void UpdateCameraLock()
	{
		//if camera is no longer targeting us, then don't Update
		if(Globals.cameraScript.target != cameraCustomTarget)
		{
			return;
		}




		Vector3 targetPos = orb.transform.position;


		if(!keepCameraLockedUntilOrbPickedUp)
		{
			targetPos = warpPedestal.GetOrbContainer().orbAttachPos.position;
		}



		if(cameraLockActive)
		{
			// At 0.4 per second the lock takes 2.5 s to blend in fully.
			lockFrac = Mathf.MoveTowards(lockFrac, 1, Time.deltaTime * 0.4f);

			Vector3 diff = Globals.player.transform.position - targetPos;
			float dist = diff.magnitude;
			// Player distance maps to 0 at 46 units and 1 at 5 units, so 25.5 units gives 0.5
			// before the curve.
			float distFrac = Mathf.InverseLerp(46, 5, dist);

			distFrac = fadeOutLockCamOverDistanceCurve.Evaluate(distFrac);
			

			if(!keepCameraLockedUntilOrbPickedUp)
			{
				distFrac = 1;
			}


			// The lock point sits at most 65% of the way from the player toward the target.
			Vector3 lockCamPos = Vector3.Lerp(Globals.player.transform.position, targetPos, 0.65f * distFrac);
			cameraCustomTarget.position = Vector3.Lerp(Globals.player.transform.position, lockCamPos, lockFrac);
		}
		else
		{
			float lerpToPlayerSpeed = 1;

			if(!keepCameraLockedUntilOrbPickedUp)
			{
				lerpToPlayerSpeed = 0.3f;
			}

			// Releases over 1 s from full, or about 3.3 s when the lock does not wait for pickup.
			lockFrac = Mathf.MoveTowards(lockFrac, 0, Time.deltaTime * lerpToPlayerSpeed);

			Vector3 lockCamPos = Vector3.Lerp(Globals.player.transform.position, targetPos, 0.65f);
			cameraCustomTarget.position = Vector3.Lerp(Globals.player.transform.position, lockCamPos, lockFrac);

			// Once fully blended back, the camera target is cleared.
			if(lockFrac <= 0)
			{
				Globals.cameraScript.SetCameraTarget(null);
			}
		}
	}

	void UpdateIdle()
	{

	}

	[Space]
	public AnimationCurve fadeOutLockCamOverDistanceCurve;
	const float initialZoomInTarget = -0.5f;
	const float extraZoomTarget = 0.75f;

	bool signalShakePlayed;
	const float zoomOutAtSignalAmount = 0.2f;

	public CameraShake.CameraShakeSettingsImpulse cameraShake_teleportOrbDissapears;
	public CameraShake.CameraShakeSettingsImpulse cameraShake_signal;
	public CameraShake.CameraShakeSettingsImpulse cameraShake_unlock;

	public AnimationCurve lightFlashCurve;
	public AnimationCurve zoomInBeforeBAMCurve;

	public ParticleSystem extraFxWhenDelayAbilityUnlock;
	public bool isTeleportUnlock = false;

	public Transform fadeOutAbilityLightTransformXAxis;

	public bool fadeOutHalfOfAbiliyLightOverTimeInsteadOfOnlyOverDistance;

	void UpdateClawUp()
	{
		// Holds the stage during the negative start delay set in OnWarpedOut.
		if(stateTimer <= 0)
		{
			return;
		}

		// Charge effects, audio, event and rumble fire on the first frame after that delay.
		if(callDelayedClaw)
		{
			DelayedClawEvents();
			callDelayedClaw = false;
		}

		float f = Mathf.InverseLerp(0.5f, 2.4f, stateTimer);
		orb.GetOrbVisuals().SetVolumeLightUnlockAbilityColorLerpValue(f, Color.black);


		float lightF = Mathf.InverseLerp(0.5f, 2.6f, stateTimer);
		orb.pointLight.intensity = Mathf.Lerp(orbStartLightIntensity, orbLightChargedIntensity, lightF);


		float blurF = Mathf.InverseLerp(0.5f, 2.85f, stateTimer);
		externalCameraBlendBoxModifier.postExposure = Mathf.Lerp(0, -1, blurF);


		float blendF = Mathf.InverseLerp(0, 2.2f, stateTimer);

		blendF = zoomOutCurve.Evaluate(blendF);



		// Between 2.2 s and 2.3 s the camera zooms out to 0.2. That value is carried into the next
		// stage as startExternalZoom.
		float signalF = Mathf.InverseLerp(2.2f, 2.3f, stateTimer);
		if(signalF > 0)
		{
			externalCameraBlendBoxModifier.externalZoom = zoomOutAtSignalAmount * signalF;
		}

		// One-time signal at 2.2 s: a shake and a light spike to 5 times the explode intensity,
		// which is 1500 with the default 300.
		if(!signalShakePlayed && stateTimer > 2.2f)
		{
			signalShakePlayed = true;
			CameraShake.CameraShakeManager.Shake(cameraShake_signal);

			abilityPointLight.intensity = abilityPointLightExlodeIntensity * 5;
		}





		// Before the signal, the light rises with blurF toward twice the explode intensity. After
		// it, the light falls by 2.5 times the explode intensity per second, so 1500 drops to 0 in
		// 2 s.
		if(stateTimer < 2.2f)
		{
			abilityPointLight.intensity = abilityPointLightExlodeIntensity * blurF * 2;
		}
		else
		{
			abilityPointLight.intensity = Mathf.MoveTowards(abilityPointLight.intensity, 0, Time.deltaTime * (abilityPointLightExlodeIntensity * 5) * 0.5f);
		}

		if(stateTimer > 2.85f)
		{
			myState = MyState.zoomAndFadeBeforeBam;
			stateTimer = 0;
			startExternalZoom = zoomOutAtSignalAmount;
		}
	}

	float startExternalZoom;

	void UpdateZoomAndFadeBeforeBam()
	{
		//fadeout ability pointlight
		abilityPointLight.intensity = Mathf.MoveTowards(abilityPointLight.intensity, 0, Time.deltaTime * (abilityPointLightExlodeIntensity * 5) * 0.5f);
		
		//fade out cookie ui
		orb.GetOrbVisuals().SetUNLOCKEDVolumeLightFadeOutScale(Mathf.InverseLerp(0.7f, 1.0f, stateTimer));
		// Orb light and downward cookie light fade out between 0.7 s and 1.0 s.
		orb.pointLight.intensity = Mathf.Lerp(orbLightChargedIntensity, 0, Mathf.InverseLerp(0.7f, 1.0f, stateTimer));
		orb.GetOrbVisuals().cookieLightDown.intensity = Mathf.Lerp(orbStartLightIntensity_cookieLightDown, 0, Mathf.InverseLerp(0.7f, 1.0f, stateTimer));

		float blendF = Mathf.InverseLerp(0.6f, 1.10f, stateTimer);

		if(blendF > 0)
		{
			blendF = zoomInBeforeBAMCurve.Evaluate(blendF);

			// The zoom moves from the carried-over 0.2 to -0.25 (in) between 0.6 s and 1.1 s.
			externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(startExternalZoom, -0.25f, blendF);
		}




		// Teleport unlocks wait until 3.45 s, leaving room for the orb unlock at 1.65 s below.
		float bam_time = 1.65f;

		if(isTeleportUnlock)
		{
			bam_time = 3.45f;
		}



		// Teleport unlocks open the ability here at 1.65 s instead of in Unlock. The
		// IsAbilityUnlocked check stops it from repeating.
		if(isTeleportUnlock && !orb.IsAbilityUnlocked() && stateTimer >= 1.65f)
		{
			orb.UnlockAbility(false);

			extraFxWhenDelayAbilityUnlock.Play();

			CameraShake.CameraShakeManager.Shake(cameraShake_teleportOrbDissapears);
		}


		//extra: put this outside holding up claw state, to avoid flashes when doing warp pedestal to warp pedestal jumps
		if(isTeleportUnlock && orb.IsAbilityUnlocked())
		{
			// The reversed bounds make the light fall from full at 1.65 s to 0 at 2.65 s.
			abilityPointLight.intensity = abilityPointLightExlodeIntensity * Mathf.InverseLerp(2.65f, 1.65f, stateTimer);
		}




		//BAM
		if(stateTimer >= bam_time)
		{
			buildingAnimator.SetTrigger("_Activate");
			CameraShake.CameraShakeManager.Shake(cameraShake_unlock);

			Unlock();


			orb.GetOrbVisuals().SetVolumeLightUnlockAbilityColorLerpValue(1, Color.black);

			myState = MyState.unlockAbility;

			stateTimer = 0;
		}
	}

	void UpdateUnlock()
	{
		// The explode light rises in 0.15 s and is only driven this way for the first 0.3 s.
		float f = Mathf.InverseLerp(0.0f, 0.15f, stateTimer);
		if(stateTimer < 0.3f)
		{
			abilityPointLight.intensity = abilityPointLightExlodeIntensity * f;
		}


		orb.pointLight.intensity = Mathf.Lerp(0, orbLightChargedIntensity, f);



		float ff = Mathf.InverseLerp(0, 0.5f, stateTimer);
		// Post exposure flashes to 5 and settles to 1 over half a second.
		externalCameraBlendBoxModifier.postExposure = Mathf.Lerp(5, 1, ff);


		float ffff = Mathf.InverseLerp(2.0f, 3.5f, stateTimer);
		orb.GetOrbVisuals().cookieLightDown.intensity = Mathf.Lerp(0, orbStartLightIntensity_cookieLightDown, ffff);

		if(isTeleportUnlock)
		{
			if(stateTimer >= 0.30f)
			{
				abilityPointLight.intensity = Mathf.Lerp(abilityPointLightExlodeIntensity, 0, Mathf.InverseLerp(0.3f, 1.0f, stateTimer));
			}
		}

		float bamFinishTime = 3.9f;

		if(isTeleportUnlock)
		{
			bamFinishTime = 3.0f;
		}




		// From 2.4 s to the finish time, the lights, volume color and exposure return to their
		// resting values.
		if(stateTimer >= 2.4f)
		{
			float ffffff = Mathf.InverseLerp(2.4f, bamFinishTime, stateTimer);

			if(!isTeleportUnlock)
			{
				abilityPointLight.intensity = Mathf.Lerp(abilityPointLightExlodeIntensity, abilityPointLightIntensity, ffffff);
			}
			orb.GetOrbVisuals().SetVolumeLightUnlockAbilityColorLerpValue(1 - ffffff, Color.black);
			orb.pointLight.intensity = Mathf.Lerp(orbLightChargedIntensity, orbStartLightIntensity, ffffff);
			externalCameraBlendBoxModifier.postExposure = Mathf.Lerp(1, 0, ffffff);
		}


		// Eases toward 1.125 each frame. Lerp clamps t, so at frame times of 20 ms or more it
		// snaps at once.
		externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(externalCameraBlendBoxModifier.externalZoom, 1 + 0.125f, Time.deltaTime * 50);


		if(stateTimer > bamFinishTime)
		{
			myState = MyState.clawMovingDown;

			clawAnimator.SetTrigger(_removeClaw);
			stateTimer = 0;
		}
	}

	void UpdateClawnMovingDown()
	{
		// The orb becomes pickable at 0.85 s, before the stage ends at 1.25 s.
		if(stateTimer > 0.85f)
		{
			warpPedestal.GetOrbContainer().disablePickUp = false;
		}

		if(stateTimer > 1.25f)
		{
			myState = MyState.clawDown;

			TriggerAchievement();
		}
	}

	void UpdateClawDown()
	{
		// Without the pickup lock this passes at once. Either way, the camera lock begins its
		// release.
		if(!keepCameraLockedUntilOrbPickedUp || Globals.player.GetCarriedOrb() == orb)
		{
			myState = MyState.orbPickedUp;
			stateTimer = 0;

			cameraLockActive = false;
		}
	}

	void UpdateOrbPickedUp()
	{
		// Player position in the local space of the fade transform. Only its X is used.
		Vector3 worldToLocal = fadeOutAbilityLightTransformXAxis.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);

		// With the default 65, a local X of 32.5 gives 0.5, so the ability light is at half.
		float testF = Mathf.InverseLerp(0, fadeOutViaPivotXDistance, worldToLocal.x);

		if(fadeOutHalfOfAbiliyLightOverTimeInsteadOfOnlyOverDistance)
		{
			// Here 15% comes from distance and 85% from 6 s of time. Reaching 1 needs both the
			// full distance and the full time.
			testF = (testF * 0.15f) + 0.85f * Mathf.InverseLerp(0, 6, stateTimer);
		}


		if(!isTeleportUnlock)
		{
			abilityPointLight.intensity = abilityPointLightIntensity * (1 - testF);
		}


		if(testF >= 1)
		{
			myState = MyState.finished;
		}
	}

	void Update()
	{
		// Runs before dispatch, so every stage sees this frame's time.
		stateTimer += Time.deltaTime;

		// Cheat start: needs an orb on the pedestal and the idle state. It skips waiting for a
		// warp.
		if(Cheat.cheatsEnabled && !cheatUnlocked && Input.GetKeyDown(KeyCode.U) && pedestalOrbContainer.GetOrb() && myState == MyState.idle)
		{
			cheatUnlocked = true;

			
			if(prepareUnlockCameraLogic_forTesting)
			{
				prepareUnlockCameraLogic_forTesting.ActivateUnlockCamLogic(true);
			}


			PreAbilityUnlock(true);
		}

		switch(myState)
		{
			case MyState.idle:			UpdateIdle();				break;
			case MyState.clawUp:		UpdateClawUp();				break;
			case MyState.zoomAndFadeBeforeBam:		UpdateZoomAndFadeBeforeBam();		break;
			case MyState.unlockAbility:	UpdateUnlock();				break;
			case MyState.clawMovingDown:	UpdateClawnMovingDown();	break;
			case MyState.clawDown:		UpdateClawDown();			break;
			case MyState.orbPickedUp:	UpdateOrbPickedUp();		break;
		}

		UpdateCameraLock();


		// Normal start. Clearing the global flag lets only one pedestal consume it.
		if(Globals.abilityUnlockActive && Globals.warpManager.GetCurrentUniverse().GetOrb().GetParentUniverse() == universe && warpPedestal.GetOrbContainer().GetOrb() != null)
		{
			PreAbilityUnlock(false);
			Globals.abilityUnlockActive = false;
		}
	}

	void DelayedClawEvents()
	{
		vfx_chargeParticles.transform.position = orb.transform.position;
		vfx_chargeParticles.Play();

		Audio.Play(audUnlockStart, this);

		UniverseEvent.Trigger(evtUnlock, this, "evtUnlock");

		RumbleManager.Rumble(rumbleUnlock, gameObject, false);
	}

	bool callDelayedClaw;

	void OnWarpedOut()
	{
		// Only the prepared pedestal in the current universe reacts. Clearing
		// abilityUnlockPrepared makes the start one-time.
		if(abilityUnlockPrepared && Globals.warpManager.GetCurrentUniverse() == universe)
		{
			callDelayedClaw = true;

			myState = MyState.clawUp;
			stateTimer = -0.75f;

			// Each start raises the pedestal's warp-out ground distance by this fixed step.
			warpPedestal.GetComponentNoAlloc<WarpOutSettings>().customYDistanceToGround += 0.05813f;

			clawAnimator.SetTrigger(_startClaw);

			abilityUnlockPrepared = false;

			cameraLockActive = true;

			cameraCustomTarget.position = Globals.player.transform.position;
			Globals.cameraScript.SetCameraTarget(cameraCustomTarget);

			startExternalZoom = externalCameraBlendBoxModifier.externalZoom;

			// These captured intensities are the resting values that later stages fade from and
			// back to.
			orbStartLightIntensity = orb.pointLight.intensity;
			orbStartLightIntensity_cookieLightDown = orb.GetOrbVisuals().cookieLightDown.intensity;
		}
	}

	float orbStartLightIntensity;
	float orbStartLightIntensity_cookieLightDown;

	bool abilityUnlockPrepared;

	public PrepareUnlockCameraLogic prepareUnlockCameraLogic_forTesting;

	/// <summary>
	/// Switches the pedestal off and blocks its use and pickup. Without mirrorParent, its rings and
	/// plates get off materials and are flattened to 0.01 in Z.
	/// </summary>
	public void PreAbilityUnlock(bool skipWaitForWarp)
	{
		abilityUnlockPrepared = true;
		warpPointGfx.PreAbilityUnlock();

		if(!warpPointGfx.mirrorParent)
		{
			warpPointGfx.enabled = false;

			for(var i = 0; i < warpPointGfx.rings.Count; i++)
			{
				warpPointGfx.rings[i].sharedMaterial = ringsOffMaterial;
				warpPointGfx.rings[i].transform.localScale = new Vector3(1, 1, 0.01f);
			}
			for(var i = 0; i < warpPointGfx.plates.Count; i++)
			{
				warpPointGfx.plates[i].sharedMaterial = platesOffMaterial;
				warpPointGfx.plates[i].transform.localScale = new Vector3(1, 1, 0.01f);
			}
		}


		for(var i = 0; i < renderersToDisableWhenPrepare.Length; i++)
		{
			renderersToDisableWhenPrepare[i].enabled = false;
		}
		for(var i = 0; i < renderersToEnableWhenPrepared.Length; i++)
		{
			renderersToEnableWhenPrepared[i].enabled = true;
		}



		warpPedestal.GetOrbContainer().disablePickUp = true;
		warpPedestal.disableUse = true;

		externalCameraBlendBoxModifier.externalOffset = new Vector3(0, 0, 1);

		if(skipWaitForWarp)
		{
			// The universe check in OnWarpedOut still applies here.
			OnWarpedOut();
		}
	}

	void LateUpdate()
	{
		// During the sequence, the light and charge particles follow the orb. Teleport unlocks
		// leave the light in place.
		if(myState != MyState.idle && myState != MyState.finished && orb != null)
		{
			if(!isTeleportUnlock)
			{
				abilityPointLight.transform.position = orb.transform.position;
			}
			vfx_chargeParticles.transform.position = orb.transform.position;
		}

		// The pedestal's attach point follows the claw once prepared and while the sequence runs.
		if(myState != MyState.idle || abilityUnlockPrepared)
		{
			warpPedestal.GetOrbContainer().orbAttachPos.position = newOrbAttachTransformAtClaw.position;
		}
	}

	void Unlock()
	{
		vfx_shockwaveParticles.Play();

		// Teleport unlocks already opened the ability in the previous stage.
		if(!isTeleportUnlock)
		{
			orb.UnlockAbility(false);
		}
	}

	void TriggerAchievement()
	{
		if(_achievementTriggered || achievementType == Welbelor.Achievements.AchievementType.None)
			return;

		// A config value above 0 is used as an index into the values of BossAchievementDelayValue,
		// and that value replaces achievementDelay. At 0, the inspector delay is kept.
		int delayConfig = Globals.instance.config.GetValue(GameConfig.Options.BossAchvDelay);
		if(delayConfig > 0)
		{
			int optionValue = (int)GameConfig.BossAchievementDelayValue.GetValues(typeof(GameConfig.BossAchievementDelayValue)).GetValue(delayConfig);
			achievementDelay = optionValue; 
		}		

		Globals.instance.achievementsManager.UnlockAchievementDelayed(achievementType, achievementDelay);
		_achievementTriggered = true;
	}
}
