/*
 * Runs the hub sequence that unlocks the bullet orb's ability at a warp pedestal: lights, camera
 * and claw animation all follow one state machine and one shared stateTimer. Update starts it
 * through PreAbilityUnlock, when the global unlock flag is set and a bullet orb sits on the
 * pedestal, or through a cheat key. The sequence proper begins in OnWarpedOut, called on the warp
 * manager's event or directly. The states then run clawUp, unlockAbility, clawMovingDown,
 * clawDown, orbPickedUp and finished. Light and camera values captured at the start are the
 * targets the later lerps return to.
 */
using Gameplay.OrbAndAbilities;
using UnityEngine;

public class UnlockBulletAbility : MonoBehaviour
{
	public WarpPedestal warpPedestal;

	public WarpPedestalGfx warpPointGfx;

	public Animator clawAnimator;

	public Material ringsOffMaterial;

	public Material platesOffMaterial;

	public Light abilityPointLight;

	public CameraBlendBoxTranslateFromPivot camTransPivot;

	public Renderer[] renderersToDisableWhenPrepare;

	public Renderer[] renderersToEnableWhenPrepared;

	public GuidReference bulletOrbGlobalRef;

	public OrbContainer pedestalOrbContainer;

	public Animator buildingAnimator;

	public Transform cameraCustomTarget;

	public Transform newOrbAttachTransformAtClaw;

	public AnimationCurve zoomOutCurve;

	public BulletAbilityActivator[] bulletAbilityActivators;

	private Orb bulletOrb;

	private BulletAbility orbBulletAbility;

	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

	/// <summary>
	/// Trigger names are hashed once so each SetTrigger call avoids a string lookup.
	/// </summary>
	private int _Activate = Animator.StringToHash("_Activate");

	private int _startClaw = Animator.StringToHash("_StartClaw");

	private int _removeClaw = Animator.StringToHash("_RemoveClaw");

	private int _removePedestal = Animator.StringToHash("_RemovePedestal");

	private MyState myState;

	private Universe universe;

	private bool cheatUnlocked;

	private float stateTimer;

	private bool cameraLockActive;

	/// <summary>
	/// Weight of the custom camera target's pull away from the player; it follows zoomInFrac while
	/// locked and decays to 0 after release.
	/// </summary>
	private float lockFrac;

	public AnimationCurve fadeOutLockCamOverDistanceCurve;

	private float zoomInFrac;

	private const float initialZoomInTarget = -0.5f;

	private const float extraZoomTarget = 1.5f;

	private float lightVolumeStartExposure;

	private bool cameraShaked;

	public CameraShakeTest cameraShakeTest_unlock;

	public AnimationCurve lightFlashCurve;

	private bool buildingOpened;

	public AnimationCurve zoomInBeforeBAMCurve;

	private bool fadeOutMasterCloakParticles;

	private float fadeOutParticlesTimer;

	public Transform fadeOutAbilityLightTransformXAxis;

	private float orbStartLightIntensity;

	public float orbLightChargedIntensity = 100f;

	private float startExternalZoom;

	private float orbStartLightIntensity_cookieLightDown;

	private float sunlightStartIntensity;

	public float abilityPointLightExlodeIntensity = 400f;

	public float abilityPointLightIntensity = 200f;

	private Color ambientLightStartColor;

	private bool abilityUnlockPrepared;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start()
	{
		bulletOrb = bulletOrbGlobalRef.gameObject.GetComponentNoAlloc<Orb>();
		orbBulletAbility = bulletOrb.orbAbilityComponent.bulletOrbAbility;
		// Paired with the unsubscribe in OnDestroy; the null check there uses Unity's
		// destroyed-object test.
		Globals.warpManager.warpedOut += OnWarpedOut;
		universe = Universe.GetUniverseInParent(this);
		myState = MyState.idle;
		if ((bool)camTransPivot)
		{
			// The zoom modifier exists only when camTransPivot is set, and the claw and unlock
			// states write its externalZoom.
			externalCameraBlendBoxModifier = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
			camTransPivot.AddExternalModifier(externalCameraBlendBoxModifier);
		}
	}

	private void OnDestroy()
	{
		if ((bool)Globals.warpManager)
		{
			Globals.warpManager.warpedOut -= OnWarpedOut;
		}
	}

	private void UpdateCameraLock()
	{
		// Does nothing unless the camera follows cameraCustomTarget, so once the target is cleared
		// below, this method stops acting.
		if (Globals.cameraScript.target != cameraCustomTarget)
		{
			return;
		}
		if (cameraLockActive)
		{
			lockFrac = zoomInFrac;
			float distanceToOrb = (Globals.player.transform.position - bulletOrb.transform.position).magnitude;
			// The bounds are reversed, so the lean grows as the player nears the orb: 46 units
			// gives 0, 5 gives 1 and 25.5 gives 0.5, before the fade curve. The lean target then
			// sits at most 65% of the way toward the orb.
			float leanFrac = Mathf.InverseLerp(46f, 5f, distanceToOrb);
			leanFrac = fadeOutLockCamOverDistanceCurve.Evaluate(leanFrac);
			Vector3 leanTarget = Vector3.Lerp(Globals.player.transform.position, bulletOrb.transform.position, 0.65f * leanFrac);
			cameraCustomTarget.position = Vector3.Lerp(Globals.player.transform.position, leanTarget, lockFrac);
			return;
		}
		// After release the weight falls at 1 per second, so from 1 it takes one second to hand
		// the camera back.
		lockFrac = Mathf.MoveTowards(lockFrac, 0f, Time.deltaTime * 1f);
		Vector3 midPoint = Vector3.Lerp(Globals.player.transform.position, bulletOrb.transform.position, 0.5f);
		cameraCustomTarget.position = Vector3.Lerp(Globals.player.transform.position, midPoint, lockFrac);
		if (lockFrac <= 0f)
		{
			Globals.cameraScript.SetCameraTarget(null);
		}
	}

	private void UpdateIdle()
	{
	}

	private void UpdateClawUp()
	{
		// Volume light rises over 0.5–2.4 s to 0.8, while ambient light halves and the orb light
		// reaches its charged intensity over 0.5–2.6 s.
		float volumeLightFrac = Mathf.InverseLerp(0.5f, 2.4f, stateTimer);
		bulletOrb.GetOrbVisuals().SetVolumeLightUnlockAbilityColorLerpValue(0.8f * volumeLightFrac, Color.black);
		float chargeLightFrac = Mathf.InverseLerp(0.5f, 2.6f, stateTimer);
		universe.sceneAmbientLightColor = Color.Lerp(ambientLightStartColor, ambientLightStartColor * 0.5f, chargeLightFrac);
		bulletOrb.pointLight.intensity = Mathf.Lerp(orbStartLightIntensity, orbLightChargedIntensity, chargeLightFrac);
		float zoomFrac = Mathf.InverseLerp(0f, 2.8f, stateTimer);
		zoomFrac = zoomOutCurve.Evaluate(zoomFrac);
		// Shared with UpdateCameraLock, which uses it as the lock weight during this state.
		zoomInFrac = zoomFrac;
		externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(startExternalZoom, initialZoomInTarget, zoomFrac);
		if (stateTimer > 2.85f)
		{
			myState = MyState.unlockAbility;
			// The unlock timeline starts at 1.35 s, not 0, so its windows below are measured from
			// there and its first stretch (1.35–1.8 s) fades the charged orb lights out.
			stateTimer = 1.35f;
			startExternalZoom = initialZoomInTarget;
			lightVolumeStartExposure = universe.lightVolume.postExposure;
		}
	}

	private void UpdateUnlock()
	{
		float flashFrac = Mathf.InverseLerp(2f, 2.15f, stateTimer);
		float settleFrac = Mathf.InverseLerp(4.5f, 6f, stateTimer);
		// Runs once, at the first frame past 2.1 s: shake, unlock the orb and notify every
		// activator, guarded by cameraShaked.
		if (stateTimer > 2.1f && !cameraShaked)
		{
			cameraShakeTest_unlock.StartShake();
			cameraShaked = true;
			Unlock();
			for (int i = 0; i < bulletAbilityActivators.Length; i++)
			{
				bulletAbilityActivators[i].AbilityUnlockedInHub();
			}
		}
		if (stateTimer < 4.5f)
		{
			// The flash climbs over 2–2.15 s; at 2.075 s flashFrac is 0.5, so the default 400
			// gives 200. Under 2 s the else branch below overrides the orb light set here.
			abilityPointLight.intensity = abilityPointLightExlodeIntensity * flashFrac;
			universe.lightVolume.postExposure = Mathf.Lerp(lightVolumeStartExposure, lightVolumeStartExposure * 2f, flashFrac);
			bulletOrb.pointLight.intensity = Mathf.Lerp(0f, orbLightChargedIntensity, flashFrac);
			Color flashColor = Color.black;
			if (stateTimer >= 2f)
			{
				float flashCurveValue = Mathf.InverseLerp(2f, 3.5f, stateTimer);
				flashCurveValue = lightFlashCurve.Evaluate(flashCurveValue);
				flashColor = 0.3f * Color.white * flashCurveValue;
				bulletOrb.GetOrbVisuals().SetVolumeLightUnlockAbilityColorLerpValue(Mathf.Lerp(0.8f, 0.25f, settleFrac), flashColor);
				float cookieLightFrac = Mathf.InverseLerp(2f, 3.5f, stateTimer);
				bulletOrb.GetOrbVisuals().cookieLightDown.intensity = Mathf.Lerp(0f, orbStartLightIntensity_cookieLightDown, cookieLightFrac);
				// Ambient light goes back from half to its captured start over 2–3.5 s, along with
				// the downward cookie light.
				universe.sceneAmbientLightColor = Color.Lerp(ambientLightStartColor * 0.5f, ambientLightStartColor, cookieLightFrac);
				fadeOutMasterCloakParticles = true;
			}
			else
			{
				bulletOrb.GetOrbVisuals().SetVolumeLightUnlockAbilityColorLerpValue(0.8f * Mathf.InverseLerp(1.8f, 1.35f, stateTimer), Color.black);
				bulletOrb.pointLight.intensity = Mathf.Lerp(orbLightChargedIntensity, 0f, Mathf.InverseLerp(1.35f, 1.8f, stateTimer));
				bulletOrb.GetOrbVisuals().cookieLightDown.intensity = Mathf.Lerp(orbStartLightIntensity_cookieLightDown, 0f, Mathf.InverseLerp(1.35f, 1.8f, stateTimer));
			}
		}
		else
		{
			// From 4.5 to 6 s everything settles: the point light goes from its explode value to
			// its normal value, and exposure and orb light return to their captured starts.
			abilityPointLight.intensity = Mathf.Lerp(abilityPointLightExlodeIntensity, abilityPointLightIntensity, settleFrac);
			bulletOrb.GetOrbVisuals().SetVolumeLightUnlockAbilityColorLerpValue(Mathf.Lerp(0.8f, 0f, settleFrac), Color.black);
			bulletOrb.pointLight.intensity = Mathf.Lerp(orbLightChargedIntensity, orbStartLightIntensity, settleFrac);
			universe.lightVolume.postExposure = Mathf.Lerp(lightVolumeStartExposure * 2f, lightVolumeStartExposure, settleFrac);
		}
		if ((bool)buildingAnimator && !buildingOpened && stateTimer > 2f)
		{
			buildingAnimator.SetTrigger(_Activate);
			buildingOpened = true;
		}
		if (externalCameraBlendBoxModifier.externalZoom < extraZoomTarget)
		{
			// From the 1.35 s entry only the 0.25–1.0 part of this curve plays, pulling zoom
			// toward -0.7; after 2.1 s it eases toward 1.5 at a rate tied to frame time.
			if (stateTimer > 1.25f && stateTimer < 1.65f)
			{
				float t = Mathf.InverseLerp(1.25f, 1.65f, stateTimer);
				t = zoomInBeforeBAMCurve.Evaluate(t);
				externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(startExternalZoom, -0.7f, t);
			}
			else if (stateTimer > 2.1f)
			{
				externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(externalCameraBlendBoxModifier.externalZoom, extraZoomTarget, Time.deltaTime * 50f);
			}
		}
		if (stateTimer > 6f)
		{
			myState = MyState.clawMovingDown;
			// At 6 s the claw is sent away and the timer restarts for the descent.
			clawAnimator.SetTrigger(_removeClaw);
			stateTimer = 0f;
		}
	}

	private void UpdateClawnMovingDown()
	{
		if (stateTimer > 0.85f)
		{
			// Pickup is re-enabled 0.85 s into the descent, and the state moves on at 1.25 s.
			warpPedestal.GetOrbContainer().disablePickUp = false;
		}
		if (stateTimer > 1.25f)
		{
			myState = MyState.clawDown;
		}
	}

	private void UpdateClawDown()
	{
		// Only the bullet orb counts; picking it up releases the camera lock, fixes both zoom
		// offsets and hands back volume light control.
		if (Globals.player.GetCarriedOrb() == bulletOrb)
		{
			myState = MyState.orbPickedUp;
			stateTimer = 0f;
			camTransPivot.zoomOffset = -0.5f;
			camTransPivot.zoomOffset2 = -0.5f;
			cameraLockActive = false;
			Globals.orbRevealAbility.DisableVolumeLightControl(false);
		}
	}

	private void UpdateOrbPickedUp()
	{
		Vector3 localPlayerPos = fadeOutAbilityLightTransformXAxis.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
		// Uses the player's x in the given transform's local frame: 0 or less keeps full light, 65
		// turns it off, and 32.5 gives half (100 with the default 200).
		float fadeFrac = Mathf.InverseLerp(0f, 65f, localPlayerPos.x);
		abilityPointLight.intensity = abilityPointLightIntensity * (1f - fadeFrac);
		if (fadeFrac >= 1f)
		{
			myState = MyState.finished;
		}
	}

	private void FadeOutMasterParticles()
	{
		fadeOutParticlesTimer += Time.deltaTime;
		// With fadeFrac at 1 after 7.5 s the flag is cleared; the value is only used as this end check.
		float fadeFrac = Mathf.InverseLerp(1.5f, 7.5f, fadeOutParticlesTimer);
		if (fadeFrac >= 1f)
		{
			fadeOutMasterCloakParticles = false;
		}
	}

	private void Update()
	{
		stateTimer += Time.deltaTime;
		// The cheat fires at most once per component and needs a bullet orb in
		// pedestalOrbContainer; true makes the sequence start without waiting for a warp.
		if (Cheat.cheatsEnabled && !cheatUnlocked && Input.GetKeyDown(KeyCode.U) && (bool)pedestalOrbContainer.GetOrb() && pedestalOrbContainer.GetOrb().orbAbility == OrbAbility.OrbAbilityTypes.Bullet)
		{
			cheatUnlocked = true;
			PreAbilityUnlock(true);
		}
		// States run before the camera lock so that lock reads this frame's zoomInFrac; finished
		// matches no case and does nothing.
		switch (myState)
		{
		case MyState.idle:
			UpdateIdle();
			break;
		case MyState.clawUp:
			UpdateClawUp();
			break;
		case MyState.unlockAbility:
			UpdateUnlock();
			break;
		case MyState.clawMovingDown:
			UpdateClawnMovingDown();
			break;
		case MyState.clawDown:
			UpdateClawDown();
			break;
		case MyState.orbPickedUp:
			UpdateOrbPickedUp();
			break;
		}
		if (fadeOutMasterCloakParticles)
		{
			FadeOutMasterParticles();
		}
		UpdateCameraLock();
		// The orb of the current universe must belong to this universe and the pedestal must hold
		// a bullet orb; clearing the global flag keeps this from firing again.
		if (Globals.abilityUnlockActive && Globals.warpManager.GetCurrentUniverse().GetOrb().GetParentUniverse() == universe && warpPedestal.GetOrbContainer().GetOrb() != null && warpPedestal.GetOrbContainer().GetOrb().orbAbility == OrbAbility.OrbAbilityTypes.Bullet)
		{
			PreAbilityUnlock(false);
			Globals.abilityUnlockActive = false;
		}
	}

	private void OnWarpedOut()
	{
		// Starts only after PreAbilityUnlock and only when the current universe is this one;
		// clearing the flag keeps later warps from restarting it.
		if (abilityUnlockPrepared && Globals.warpManager.GetCurrentUniverse() == universe)
		{
			myState = MyState.clawUp;
			clawAnimator.SetTrigger(_startClaw);
			abilityUnlockPrepared = false;
			stateTimer = 0f;
			cameraLockActive = true;
			// The custom target starts at the player, so the camera starts out centred on the
			// player rather than on the target's old spot.
			cameraCustomTarget.position = Globals.player.transform.position;
			Globals.cameraScript.SetCameraTarget(cameraCustomTarget);
			startExternalZoom = externalCameraBlendBoxModifier.externalZoom;
			orbStartLightIntensity = bulletOrb.pointLight.intensity;
			orbStartLightIntensity_cookieLightDown = bulletOrb.GetOrbVisuals().cookieLightDown.intensity;
			sunlightStartIntensity = universe.sunLight.intensity;
			ambientLightStartColor = universe.sceneAmbientLightColor;
		}
	}

	public void PreAbilityUnlock(bool skipWaitForWarp)
	{
		abilityUnlockPrepared = true;
		warpPointGfx.PreAbilityUnlock();
		// Translate works in the pivot's own space here, moving it 12 units along its local back
		// axis.
		camTransPivot.transform.Translate(Vector3.back * 12f);
		// When the gfx is not mirrored, it is switched off and every ring and plate gets its off
		// material and a local z scale of 0.01.
		if (!warpPointGfx.mirrorParent)
		{
			warpPointGfx.enabled = false;
			for (int i = 0; i < warpPointGfx.rings.Count; i++)
			{
				warpPointGfx.rings[i].sharedMaterial = ringsOffMaterial;
				warpPointGfx.rings[i].transform.localScale = new Vector3(1f, 1f, 0.01f);
			}
			for (int j = 0; j < warpPointGfx.plates.Count; j++)
			{
				warpPointGfx.plates[j].sharedMaterial = platesOffMaterial;
				warpPointGfx.plates[j].transform.localScale = new Vector3(1f, 1f, 0.01f);
			}
		}
		for (int k = 0; k < renderersToDisableWhenPrepare.Length; k++)
		{
			renderersToDisableWhenPrepare[k].enabled = false;
		}
		for (int l = 0; l < renderersToEnableWhenPrepared.Length; l++)
		{
			renderersToEnableWhenPrepared[l].enabled = true;
		}
		// The pedestal stays locked until the claw descent re-enables pickup at 0.85 s.
		warpPedestal.GetOrbContainer().disablePickUp = true;
		warpPedestal.disableUse = true;
		if (skipWaitForWarp)
		{
			OnWarpedOut();
		}
	}

	private void LateUpdate()
	{
		// Runs after the frame's animation, so the light and the pedestal's attach point follow
		// the animated claw and orb positions of this frame.
		if (myState != MyState.idle && myState != MyState.finished && bulletOrb != null)
		{
			abilityPointLight.transform.position = bulletOrb.transform.position;
		}
		if (myState != MyState.idle)
		{
			warpPedestal.GetOrbContainer().orbAttachPos.position = newOrbAttachTransformAtClaw.position;
		}
	}

	private void Unlock()
	{
		bulletOrb.UnlockAbility(false);
	}

	private enum MyState
	{
		idle,
		clawUp,
		unlockAbility,
		clawMovingDown,
		clawDown,
		orbPickedUp,
		finished
	}
}
