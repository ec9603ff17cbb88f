/*
 * Runs a per-frame state machine for a warp pedestal with four states. It stays idle until an orb
 * sits fully in its container, then moves to orbAttached, where ripples play and the warp button
 * can start a charge. Charging raises chargeFrac, steers the custom camera target toward the orb
 * and starts the warp manager's warp-in, and warpingIn lasts until the warp manager reports no
 * active warp. Each frame, Update first moves the camera target and handles stompable registration
 * and unfreezing, then runs the current state's method, then fades camera modifiers, chargeFrac
 * and the charge sound. The pedestal's own trigger sets playerInside, while a wider child sphere
 * built in Start reports the pedestal to the player.
 */
using System;
using UnityEngine;

public class WarpPedestal : MonoBehaviour, iStompable
{
	private enum MyState
	{
		idle,
		orbAttached,
		charging,
		warpingIn
	}

	public float warpPedestalTriggerRadius = 16f;

	public WarpPedestalOcclusion occlusion;

	public AnimationCurve chargeAnimCurve;

	public Transform customCameraTarget;

	[NonSerialized]
	public LookAt lookAt;

	public bool disableUse;

	public bool useFastWarp;

	[Header("Audio")]
	public AudioSourceController chargeSound;

	public AudioSourceController orbOnPedestalSound;

	private AudioParameter chargeFracParam;

	public AudioSourceController warpActivate;

	private bool isChargeSoundPlaying;

	[Space]
	public AudioSourceController[] stripsOnAud;

	public AudioSourceController[] stripsOffAud;

	public bool dontPlayFinalStripAudio;

	[Space(2f)]
	public AudioSourceController pedestalAccessDeniedAud;

	public AudioSourceController pedestalAccessGrantedAud;

	[Space(2f)]
	public UniverseEvent evtCoverOpenNormal;

	public UniverseEvent evtCoverOpenSlow;

	[Space(2f)]
	public AudioSourceController orbAttatchedAud;

	public AudioSourceController orbRemovedAud;

	[Space]
	public RumbleSettings rumbleCharge;

	public RumbleSettings rumbleWarpIn;

	public RumbleSettings rumbleWarpInLanding;

	public RumbleSettings rumbleOpen;

	public RumbleSettings rumbleOpenFast;

	private bool readyToPlayDropped;

	private bool orbAttatchedHasPlayed;

	[Space]
	public bool isOrganicPedestal;

	[Space(15f)]
	public Animator animator;

	/// <summary>
	/// Trigger hashes are computed once per instance, so animator calls need no string lookups.
	/// </summary>
	private int _StepOn = Animator.StringToHash("_StepOn");

	private int _StepOff = Animator.StringToHash("_StepOff");

	private int _LoadFinished = Animator.StringToHash("_LoadFinished");

	public GameObject cover;

	public WarpOutSettings warpOutSettings;

	private CollisionEvents _warpPedestalCollisionEvents;

	private GameObject _warpPedestalAreaTrigger;

	private CameraBlendBox customCameraBlendBoxActiveAfterWarp;

	private CameraBlendBoxTranslateFromPivot cameraBlendBoxTranslateFromPivot;

	/// <summary>
	/// Eases toward 0 while an orb is in place and toward 1 otherwise, at 5 per second, so a full
	/// swing takes 0.2 s.
	/// </summary>
	private float timeSinceOrbOnPedestal = 1f;

	[NonSerialized]
	private OrbContainer orbContainer;

	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

	public bool debugObject;

	[NonSerialized]
	private MyState myState;

	[NonSerialized]
	private Universe universe;

	private Color lastOrbColor;

	/// <summary>
	/// These six flags make each ripple wave fire once per attachment. UpdateIdle clears them,
	/// along with waveTime.
	/// </summary>
	private bool wave0;

	private bool wave1;

	private bool wave2;

	private bool wave3;

	private bool wave4;

	private bool wave5;

	private float waveTime;

	private float chargeFrac;

	/// <summary>
	/// At this chargeFrac the warp-in is started. The switch to warpingIn only happens when
	/// chargeFrac reaches 1.
	/// </summary>
	public float startWarpAtFrac = 0.9f;

	public float cameraTakeOverDist = 12f;

	private Vector3 playerPosAtChargeStart;

	public AnimationCurve chargeTakeCamCurve;

	private float timeSinceWarpOut = 100f;

	private bool customCameraLogicEnabled = true;

	private float timeSinceChargeStart;

	private float timeSinceChargeStop;

	/// <summary>
	/// Above this fraction the charge carries on after the button is released. It is also the top
	/// of the 0..1 range sent to the camera.
	/// </summary>
	private const float forceWarpAtFrac = 0.8f;

	private bool warpStarted;

	private const float fadeOutAngleAndZoomFrac = 1f;

	private bool forcedChargedWarp;

	public bool trailerMode;

	private float externalZoomWhenChargeCancelled;

	private float externalAngleWhenChargeCancelled;

	/// <summary>
	/// Reset to 0 while any warp is active. It counts up only while the player's speed is under 5
	/// (squared 25), and is pushed to 1000 whenever the player is outside.
	/// </summary>
	private float timeSinceWarp_hoverRelated = 1000f;

	private float timeSinceCharge = 1000f;

	private bool playerInside;

	private float timer;

	private float flyFrac;

	private bool cameraTargetGrabbed;

	public AnimationCurve takeOverCamCurve;

	private bool isStepOn;

	/// <summary>
	/// Seconds the warp button has been held; drops to 0 on the first frame it is up.
	/// </summary>
	private float timeHoldingWarpButtonDown;

	private void Awake()
	{
		// Fetched in Awake so that Start and every Update can rely on it.
		// keepAnimatorStateOnDisable keeps the step animation state when the object is disabled.
		orbContainer = GetComponent<OrbContainer>();
		if ((bool)animator)
		{
			animator.keepAnimatorStateOnDisable = true;
		}
	}

	private void Start()
	{
		// The universe must be found before AddPedestal registers this pedestal. The blend box
		// modifier is only created when the after-warp blend box has a translate-from-pivot
		// component. Otherwise externalCameraBlendBoxModifier stays null, and every angle and zoom
		// step below is skipped.
		universe = Universe.GetUniverseInParent(this);
		lookAt.DeactivateLookAt();
		customCameraBlendBoxActiveAfterWarp = warpOutSettings.customCameraBlendBoxActiveAfterWarp;
		if ((bool)customCameraBlendBoxActiveAfterWarp)
		{
			cameraBlendBoxTranslateFromPivot = customCameraBlendBoxActiveAfterWarp.GetComponentNoAlloc<CameraBlendBoxTranslateFromPivot>();
			if (cameraBlendBoxTranslateFromPivot != null)
			{
				externalCameraBlendBoxModifier = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
				cameraBlendBoxTranslateFromPivot.AddExternalModifier(externalCameraBlendBoxModifier);
			}
		}
		myState = MyState.idle;
		universe.AddPedestal(this);
		InstantiateWarpPedestalAreaTrigger();
		// Links the "charge_frac" parameter of chargeSound; Update writes chargeFrac into it while
		// that sound plays.
		chargeFracParam = new AudioParameter(chargeSound, "charge_frac", this);
	}

	private void OnDestroy()
	{
		// The null check covers a pedestal destroyed before Start ran. The unsubscribes match the
		// subscriptions made in InstantiateWarpPedestalAreaTrigger.
		if (universe != null)
		{
			universe.RemovePedestal(this);
		}
		if (_warpPedestalCollisionEvents != null)
		{
			_warpPedestalCollisionEvents.OnTriggerEnterEvent -= OnWarpPedestalTriggerEnter;
			_warpPedestalCollisionEvents.OnTriggerExitEvent -= OnWarpPedestalTriggerExit;
		}
	}

	public CameraBlendBox GetCustomCameraBlendBox()
	{
		return customCameraBlendBoxActiveAfterWarp;
	}

	public OrbContainer GetOrbContainer()
	{
		return orbContainer;
	}

	private void UpdateChargeColor()
	{
		bool isWarpActive = Globals.warpManager.IsWarpActive();
	}

	private void UpdateIdle()
	{
		// Moves to orbAttached once an orb is present and fully in place. The sound is skipped
		// during the first 2 s after waking up, so orbs already seated at load stay silent.
		if (orbContainer.GetOrb() != null && orbContainer.OrbFullyInPlace())
		{
			myState = MyState.orbAttached;
			lookAt.ActivateLookAt();
			if (SceneActivator.timeSinceWakingUp > 2f)
			{
				Audio.Play(orbOnPedestalSound, this);
			}
		}
		// Cleared every idle frame, so the next attachment replays the whole ripple sequence.
		wave0 = (wave1 = (wave2 = (wave3 = (wave4 = (wave5 = false)))));
		waveTime = 0f;
	}

	public bool IsPlayerInside()
	{
		return playerInside;
	}

	private void UpdateOrbAttached()
	{
		if (orbContainer.GetOrb() == null || !orbContainer.OrbFullyInPlace())
		{
			myState = MyState.idle;
			lookAt.DeactivateLookAt();
		}
		else
		{
			// Six waves fire at fixed times after attachment (0, 0.1643, 0.2346, 0.3124, 0.4457
			// and 0.5134 s), each offset randomly by up to 0.25 on every axis. waveTime is 0 on
			// the first attached frame and only grows after these checks, so wave0 fires on the
			// second frame.
			if (waveTime > 0f && !wave0)
			{
				WarpPlatformRipples.AddWave(base.transform.position + new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f)));
				wave0 = true;
			}
			if (waveTime > 0.1643 && !wave1)
			{
				WarpPlatformRipples.AddWave(base.transform.position + new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f)));
				wave1 = true;
			}
			if (waveTime > 0.2346f && !wave2)
			{
				WarpPlatformRipples.AddWave(base.transform.position + new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f)));
				wave2 = true;
			}
			if (waveTime > 0.3124f && !wave3)
			{
				WarpPlatformRipples.AddWave(base.transform.position + new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f)));
				wave3 = true;
			}
			if (waveTime > 0.4457f && !wave4)
			{
				WarpPlatformRipples.AddWave(base.transform.position + new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f)));
				wave4 = true;
			}
			if (waveTime > 0.5134f && !wave5)
			{
				WarpPlatformRipples.AddWave(base.transform.position + new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f)));
				wave5 = true;
			}
			waveTime += Time.deltaTime;
			// The player is frozen as soon as the button is pressed inside. The charge itself
			// starts only when the button has been held over 0.2 s, or the player is not within
			// the container's distance, and the orb belongs to a universe other than the dummy
			// one. A forced warp skips all of this. A 0.1 s tap therefore freezes the player, and
			// Update unfreezes them once the button is up.
			if (playerInside && ((PlayerInput.GetWarpButton() && !Globals.warpManager.IsWarpActive() && !disableUse) || forcedChargedWarp))
			{
				Globals.player.Freeze();
				if (forcedChargedWarp || ((timeHoldingWarpButtonDown > 0.2f || !orbContainer.PlayerIsWithinDistance()) && orbContainer.GetOrb() != null && orbContainer.OrbFullyInPlace() && orbContainer.GetOrb().GetUniverse() != Globals.instance.dummyUniverse))
				{
					Globals.player.playerAnimation.SetStartWarpCharge();
					myState = MyState.charging;
					timeSinceChargeStart = 0f;
					Globals.cameraScript.SetIsWarpCharging(value: true);
					Globals.player.Freeze();
					// The current camera target becomes the starting point of the lerp toward the
					// orb. chargeFrac is not reset, so a quick restart resumes from the partly
					// decayed value.
					playerPosAtChargeStart = customCameraTarget.position;
					chargeFrac = Mathf.Max(chargeFrac, 0f);
					Audio.Play(warpActivate, this);
					RumbleManager.Rumble(rumbleCharge, base.gameObject);
				}
			}
		}
	}

	private void UpdateWarpingIn()
	{
		// Waits for the warp manager to finish. It then unfreezes the player, returns to idle and
		// swaps the charge-in rumble for the landing rumble.
		if (!Globals.warpManager.IsWarpActive())
		{
			Globals.player.UnFreeze();
			myState = MyState.idle;
			RumbleManager.StopRumble(rumbleWarpIn, base.gameObject);
			RumbleManager.Rumble(rumbleWarpInLanding, base.gameObject);
		}
	}

	public bool IsCharging()
	{
		// True only after 0.2 s in the charging state. Update uses it to start the charge sound
		// and to stop chargeFrac from decaying.
		if (myState == MyState.charging)
		{
			return timeSinceChargeStart >= 0.2f;
		}
		return false;
	}

	public void ForceChargeWarp()
	{
		// Makes UpdateOrbAttached begin charging without the button, and keeps UpdateCharging
		// running until chargeFrac reaches 1, where the flag is cleared.
		forcedChargedWarp = true;
	}

	private void UpdateCharging()
	{
		// Removing the orb mid-charge cancels straight to idle. The current modifier angle and
		// zoom are saved so Update can fade them back to 0 at a rate equal to their size, which
		// takes about one second.
		if (orbContainer.GetOrb() == null || !orbContainer.OrbFullyInPlace())
		{
			Globals.cameraScript.SetChargeFrac(0f);
			Globals.player.playerAnimation.SetStopWarpCharge();
			RumbleManager.StopRumble(rumbleCharge, base.gameObject);
			myState = MyState.idle;
			Globals.player.UnFreeze();
			Globals.cameraScript.SetIsWarpCharging(value: false);
			if ((bool)externalCameraBlendBoxModifier)
			{
				externalZoomWhenChargeCancelled = externalCameraBlendBoxModifier.externalZoom;
				externalAngleWhenChargeCancelled = externalCameraBlendBoxModifier.externalAngle;
			}
			return;
		}
		timeSinceChargeStart += Time.deltaTime;
		// The charge continues while the button is held, above forceWarpAtFrac, during the first
		// 0.55 s, after the warp has started, or when forced. A short tap therefore still charges
		// for 0.55 s.
		if (PlayerInput.GetWarpButton() || chargeFrac > forceWarpAtFrac || timeSinceChargeStart < 0.55f || warpStarted || forcedChargedWarp)
		{
			timeSinceChargeStop = 0f;
			// The camera fraction maps chargeFrac 0..0.8 onto 0..1, so chargeFrac 0.4 gives 0.5
			// before chargeTakeCamCurve reshapes it. The orb's charge instead remaps the curved
			// chargeFrac from 0.3..1.
			float camChargeFrac = Mathf.InverseLerp(0f, forceWarpAtFrac, chargeFrac);
			Globals.cameraScript.SetChargeFrac(camChargeFrac);
			orbContainer.GetOrb().SetCharge(Mathf.InverseLerp(0.3f, 1f, chargeAnimCurve.Evaluate(chargeFrac)));
			camChargeFrac = chargeTakeCamCurve.Evaluate(camChargeFrac);
			float maxCamMoveFrac = 0.66f;
			if (useFastWarp)
			{
				maxCamMoveFrac = 0.8f;
			}
			// The camera target moves from the start point toward the orb, covering at most 66% of
			// the way, or 80% for a fast warp.
			Vector3 cameraTargetPos = Vector3.Lerp(playerPosAtChargeStart, orbContainer.GetOrb().transform.position, camChargeFrac * maxCamMoveFrac);
			customCameraTarget.position = cameraTargetPos;
			if ((bool)externalCameraBlendBoxModifier)
			{
				// Angle and zoom are set to cancel the after-warp blend box's offsets in
				// proportion to the camera fraction, so at full camera charge they are fully
				// negated.
				externalCameraBlendBoxModifier.externalAngle = (0f - customCameraBlendBoxActiveAfterWarp.targetAngleOffset) * camChargeFrac * fadeOutAngleAndZoomFrac;
				externalCameraBlendBoxModifier.externalZoom = (0f - customCameraBlendBoxActiveAfterWarp.targetZoomOffset) * camChargeFrac * fadeOutAngleAndZoomFrac;
			}
			if (!Globals.player.IsFrozen())
			{
				Globals.player.Freeze();
			}
			if (!trailerMode)
			{
				Vector3 toPlayer = Globals.player.transform.position - orbContainer.transform.position;
				toPlayer.y = 0f;
				float magnitude = toPlayer.magnitude;
				// The rate scale falls from 1 at 1.5 units or less of flat distance to 0.9 at 5 or
				// more. At 0.71 per second, a charge from 0 to 1 takes about 1.41 s near the orb
				// and 1.56 s far away. Trailer mode uses 0.61 × 1.55, about 0.95 per second.
				float chargeRateScale = Mathf.Lerp(1f, 0.9f, Mathf.InverseLerp(1.5f, 5f, magnitude));
				if (!useFastWarp)
				{
					chargeFrac = Mathf.MoveTowards(chargeFrac, 1f, Time.deltaTime * 0.71f * chargeRateScale);
				}
				else
				{
					chargeFrac = Mathf.MoveTowards(chargeFrac, 1f, Time.deltaTime * 0.71f * chargeRateScale);
				}
			}
			else
			{
				chargeFrac = Mathf.MoveTowards(chargeFrac, 1f, Time.deltaTime * 0.61f * 1.55f);
			}
			// Re-applied every charging frame, so the stun never lapses while charging.
			Globals.player.Stun(0.1f);
			Globals.player.playerAnimation.SetChargeFrac(Mathf.InverseLerp(0.3f, 1f, chargeFrac));
			// Runs once, when chargeFrac first reaches startWarpAtFrac (0.9 by default).
			// warpStarted keeps the charge going after release until chargeFrac hits 1, where the
			// state becomes warpingIn and the flag clears.
			if (!warpStarted && chargeFrac >= startWarpAtFrac)
			{
				warpStarted = true;
				Globals.cameraScript.SetChargeFrac(0f);
				Globals.cameraScript.PauseCameraLogic();
				Globals.player.playerAnimation.transform.localPosition = Vector3.back * 0f;
				Globals.warpManager.NewWarpIsFast = useFastWarp;
				Globals.warpManager.StartWarpIn(orbContainer.GetOrb());
				Globals.player.playerAnimation.SetWarpTrigger();
				if (AudioGlobals.instance != null)
				{
					Audio.Play(AudioGlobals.instance.playerAudio.fastWarpJump, this);
				}
				Globals.cameraScript.SetIsWarpCharging(value: false);
			}
			if (chargeFrac >= 1f)
			{
				if (forcedChargedWarp)
				{
					forcedChargedWarp = false;
				}
				RumbleManager.StopRumble(rumbleCharge, base.gameObject);
				RumbleManager.Rumble(rumbleWarpIn, base.gameObject);
				myState = MyState.warpingIn;
				warpStarted = false;
				if ((bool)externalCameraBlendBoxModifier)
				{
					externalCameraBlendBoxModifier.externalAngle = 0f;
					externalCameraBlendBoxModifier.externalZoom = 0f;
				}
			}
			return;
		}
		// This branch is reached only with the button up, chargeFrac at most 0.8, and
		// timeSinceChargeStart at least 0.55. Since that already exceeds 0.15, the cancel back to
		// orbAttached runs on the first such frame, saving the modifier values for Update's fade.
		timeSinceChargeStop += Time.deltaTime;
		if (timeSinceChargeStop > 0.15f || timeSinceChargeStart > 0.15f)
		{
			if ((bool)externalCameraBlendBoxModifier)
			{
				externalZoomWhenChargeCancelled = externalCameraBlendBoxModifier.externalZoom;
				externalAngleWhenChargeCancelled = externalCameraBlendBoxModifier.externalAngle;
			}
			Globals.player.playerAnimation.SetStopWarpCharge();
			Globals.cameraScript.SetChargeFrac(0f);
			RumbleManager.StopRumble(rumbleCharge, base.gameObject);
			myState = MyState.orbAttached;
			Globals.player.UnFreeze();
			Globals.cameraScript.SetIsWarpCharging(value: false);
		}
		timeSinceChargeStart = 0f;
	}

	private void OnTriggerEnter(Collider coll)
	{
		// playerInside comes from the pedestal's own trigger. It gates charging, stomp
		// registration, step animations and unfreezing.
		if (coll == Globals.player.collider)
		{
			playerInside = true;
		}
	}

	private void OnTriggerExit(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInside = false;
		}
	}

	private void OnWarpPedestalTriggerEnter(Collider coll)
	{
		// The wider area sphere tells the player which pedestal they are near. Leaving it passes
		// null.
		if (coll == Globals.player.collider)
		{
			Globals.player.SetPlayerInsideWarpPedestalArea(this);
		}
	}

	private void OnWarpPedestalTriggerExit(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			Globals.player.SetPlayerInsideWarpPedestalArea(null);
		}
	}

	public void StartAfterWarpOutFocus()
	{
		timeSinceWarpOut = 0f;
	}

	public bool GetCameraTargetGrabbed()
	{
		return cameraTargetGrabbed;
	}

	public void SetCustomCameraLogicEnabled(bool b)
	{
		customCameraLogicEnabled = b;
	}

	private void UpdateCustomCameraTarget()
	{
		// Releases the camera target while use or custom camera logic is off, and takes it back if
		// it is still grabbed once both are on again.
		if ((disableUse || !customCameraLogicEnabled) && Globals.cameraScript.target == customCameraTarget)
		{
			Globals.cameraScript.SetCameraTarget(null);
		}
		if (cameraTargetGrabbed && Globals.cameraScript.target != customCameraTarget && !disableUse && customCameraLogicEnabled)
		{
			Globals.cameraScript.SetCameraTarget(customCameraTarget);
		}
		// Flattened so height differences don't count. Distances are compared squared, so the
		// default 12 becomes 144.
		Vector3 toPedestal = base.transform.position - Globals.player.transform.position;
		toPedestal.y = 0f;
		float sqrMagnitude = toPedestal.sqrMagnitude;
		// The grab is dropped during warp-in. It is taken when the player comes within
		// cameraTakeOverDist, and dropped again once they are at or beyond it.
		if (cameraTargetGrabbed && Globals.warpManager.IsWarpINActive())
		{
			if (Globals.cameraScript.target == customCameraTarget)
			{
				Globals.cameraScript.SetCameraTarget(null);
			}
			cameraTargetGrabbed = false;
		}
		else if (!cameraTargetGrabbed && sqrMagnitude < cameraTakeOverDist * cameraTakeOverDist && !Globals.warpManager.IsWarpINActive())
		{
			// The target starts at the player so the camera does not jump when it is taken over.
			customCameraTarget.position = Globals.player.transform.position;
			if (!disableUse && customCameraLogicEnabled)
			{
				Globals.cameraScript.SetCameraTarget(customCameraTarget);
			}
			cameraTargetGrabbed = true;
		}
		else if (cameraTargetGrabbed && sqrMagnitude >= cameraTakeOverDist * cameraTakeOverDist)
		{
			if (Globals.cameraScript.target == customCameraTarget)
			{
				Globals.cameraScript.SetCameraTarget(null);
			}
			cameraTargetGrabbed = false;
		}
		float maxShiftFrac = 0.35f;
		if (cameraTargetGrabbed)
		{
			float distance = toPedestal.magnitude;
			// The target shifts from the player toward the pedestal by up to 35% of the offset. t
			// runs from 0 at the takeover distance to 1 at 1.5 units. For example, 6.75 units with
			// the default 12 gives t = 0.5 before takeOverCamCurve.
			float t = Mathf.InverseLerp(cameraTakeOverDist, 1.5f, distance);
			t = takeOverCamCurve.Evaluate(t);
			customCameraTarget.position = Globals.player.transform.position + toPedestal * t * maxShiftFrac;
		}
	}

	private void UpdateStepAnimations()
	{
		if (!animator)
		{
			return;
		}
		// isStepOn ensures each trigger fires once per transition instead of every frame.
		if (!isStepOn && orbContainer.OrbFullyInPlace() && playerInside && !disableUse)
		{
			isStepOn = true;
			animator.SetTrigger(_StepOn);
		}
		else if (isStepOn && (!orbContainer.OrbFullyInPlace() || !playerInside || disableUse))
		{
			isStepOn = false;
			animator.SetTrigger(_StepOff);
		}
	}

	public bool ShowHover()
	{
		return !disableUse;
	}

	/// <summary>
	/// Stomping is reported as disabled, even though Update still adds the pedestal to the player's
	/// inside stompable list.
	/// </summary>
	public bool IsStompEnabled()
	{
		return false;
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

	private void Update()
	{
		UpdateCustomCameraTarget();
		if (Globals.warpManager.IsWarpActive())
		{
			timeSinceWarp_hoverRelated = 0f;
		}
		else if (Globals.player.GetVelocity().sqrMagnitude < 25f)
		{
			timeSinceWarp_hoverRelated += Time.deltaTime;
		}
		if (!playerInside)
		{
			timeSinceWarp_hoverRelated = 1000f;
		}
		if (myState == MyState.charging)
		{
			timeSinceCharge = 0f;
		}
		else
		{
			timeSinceCharge += Time.deltaTime;
		}
		// The pedestal is added when the player is inside, more than 1.25 s have passed since a
		// warp, more than 1 s since a charge, the orb is in place and use is enabled. It is
		// removed when the player leaves, either timer drops below its threshold, or the orb
		// leaves.
		if (playerInside && !Globals.player.IsStompableOnList(this) && timeSinceWarp_hoverRelated > 1.25f && timeSinceCharge > 1f && orbContainer.OrbFullyInPlace() && !disableUse)
		{
			Globals.player.AddInsideStompable(this);
		}
		else if (Globals.player.IsStompableOnList(this) && (!playerInside || timeSinceWarp_hoverRelated < 1.25f || timeSinceCharge < 1f || !orbContainer.OrbFullyInPlace()))
		{
			Globals.player.RemoveStompable(this);
		}
		timer += Time.deltaTime;
		if (PlayerInput.GetWarpButton())
		{
			timeHoldingWarpButtonDown += Time.deltaTime;
		}
		else
		{
			timeHoldingWarpButtonDown = 0f;
		}
		// Releases the freeze left by a short press in UpdateOrbAttached once the button is up,
		// followed by a brief stun. Charging and warping states keep their own freeze.
		if (playerInside && myState != MyState.warpingIn && myState != MyState.charging && Globals.player.IsFrozen() && !PlayerInput.GetWarpButton())
		{
			Globals.player.UnFreeze();
			Globals.player.Stun(0.15f);
		}
		switch (myState)
		{
		case MyState.idle:
			UpdateIdle();
			break;
		case MyState.orbAttached:
			UpdateOrbAttached();
			break;
		case MyState.charging:
			UpdateCharging();
			break;
		case MyState.warpingIn:
			UpdateWarpingIn();
			break;
		}
		// Outside charging, angle and zoom fade to 0 at a rate equal to their saved size, so each
		// takes about one second. Frames with zero deltaTime are skipped.
		if (myState != MyState.charging && (bool)externalCameraBlendBoxModifier && Time.deltaTime > 0f)
		{
			externalCameraBlendBoxModifier.externalAngle = Mathf.MoveTowards(externalCameraBlendBoxModifier.externalAngle, 0f, Time.deltaTime * Mathf.Abs(externalAngleWhenChargeCancelled));
			externalCameraBlendBoxModifier.externalZoom = Mathf.MoveTowards(externalCameraBlendBoxModifier.externalZoom, 0f, Time.deltaTime * Mathf.Abs(externalZoomWhenChargeCancelled));
		}
		UpdateStepAnimations();
		if (orbContainer.GetOrb() != null && orbContainer.OrbFullyInPlace())
		{
			timeSinceOrbOnPedestal = Mathf.MoveTowards(timeSinceOrbOnPedestal, 0f, Time.deltaTime * 5f);
			lastOrbColor = orbContainer.GetOrb().GetUniverse().floorMaterial.color;
		}
		else
		{
			timeSinceOrbOnPedestal = Mathf.MoveTowards(timeSinceOrbOnPedestal, 1f, Time.deltaTime * 5f);
		}
		UpdateChargeColor();
		// chargeFrac drops by 1 per second when not charging, but holds during warp-in so the
		// rings stay lit.
		if (!IsCharging() && !Globals.warpManager.IsWarpINActive())
		{
			chargeFrac = Mathf.MoveTowards(chargeFrac, 0f, Time.deltaTime * 1f);
		}
		if (IsCharging())
		{
			// The sound starts with its parameter already set. It stops on warpingIn, or once the
			// decaying chargeFrac falls below 0.001, so it tails off after release.
			if (!isChargeSoundPlaying)
			{
				chargeFracParam.Set(chargeFrac);
				Audio.Play(chargeSound, this);
				isChargeSoundPlaying = true;
			}
			else
			{
				chargeFracParam.Set(chargeFrac);
			}
		}
		if (isChargeSoundPlaying)
		{
			chargeFracParam.Set(chargeFrac);
		}
		if (isChargeSoundPlaying)
		{
			if (myState == MyState.warpingIn)
			{
				Audio.Stop(chargeSound, this);
				isChargeSoundPlaying = false;
			}
			else if (!(chargeFrac >= 0.001f))
			{
				Audio.Stop(chargeSound, this);
				isChargeSoundPlaying = false;
			}
		}
		if (orbContainer.GetOrb() != null)
		{
			// The attach and remove sounds play once per change in orb presence, and wait while
			// the animator's matching step bool is set.
			if (!orbAttatchedHasPlayed && (!animator || !animator.GetBool(_StepOn)))
			{
				Audio.Play(orbAttatchedAud, this);
				orbAttatchedHasPlayed = true;
			}
		}
		else if (orbAttatchedHasPlayed && (!animator || !animator.GetBool(_StepOff)))
		{
			Audio.Play(orbRemovedAud, this);
			orbAttatchedHasPlayed = false;
		}
	}

	public void PlayStripsOnAudio(int index)
	{
		// index selects a source in stripsOnAud. Organic pedestals play no strip audio.
		if (!isOrganicPedestal)
		{
			Audio.Play(stripsOnAud[index], this);
		}
	}

	public void PlayStripsOffAudio(int index)
	{
		// Stops the matching stripsOnAud source, but only if it is still playing.
		if (!isOrganicPedestal && stripsOnAud[index].isPlaying())
		{
			Audio.Stop(stripsOnAud[index], this);
		}
	}

	public void PlayPedestalAccessDeniedAudio()
	{
		Audio.Play(pedestalAccessDeniedAud, this);
	}

	public void PlayOpeningAudio(bool isSlow = false)
	{
		// The access-granted sound is skipped for organic pedestals. isSlow chooses which
		// cover-open universe event fires.
		if (!isOrganicPedestal)
		{
			Audio.Play(pedestalAccessGrantedAud, this);
		}
		if (isSlow)
		{
			UniverseEvent.Trigger(evtCoverOpenSlow, this, "evtCoverOpenSlow");
		}
		else
		{
			UniverseEvent.Trigger(evtCoverOpenNormal, this, "evtCoverOpenNormal");
		}
	}

	public float GetChargeFrac()
	{
		return chargeFrac;
	}

	private void InstantiateWarpPedestalAreaTrigger()
	{
		// The guard stops the area trigger from being built twice. The child sphere uses
		// warpPedestalTriggerRadius (16 by default), and its events are unsubscribed in OnDestroy.
		if (!(_warpPedestalAreaTrigger != null))
		{
			_warpPedestalAreaTrigger = new GameObject("WarpPedestalAreaTrigger");
			_warpPedestalAreaTrigger.transform.position = base.transform.position;
			_warpPedestalAreaTrigger.transform.localScale = base.transform.localScale;
			_warpPedestalAreaTrigger.transform.parent = base.transform;
			SphereCollider sphereCollider = _warpPedestalAreaTrigger.AddComponent<SphereCollider>();
			sphereCollider.isTrigger = true;
			sphereCollider.radius = warpPedestalTriggerRadius;
			_warpPedestalCollisionEvents = _warpPedestalAreaTrigger.AddComponent<CollisionEvents>();
			_warpPedestalCollisionEvents.OnTriggerEnterEvent += OnWarpPedestalTriggerEnter;
			_warpPedestalCollisionEvents.OnTriggerExitEvent += OnWarpPedestalTriggerExit;
		}
	}

	private void OnDrawGizmos()
	{
	}
}
