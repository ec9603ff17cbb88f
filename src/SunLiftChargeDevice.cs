/*
 * Runs the player's interaction with a device through idle, charge, unlock and finished states.
 * Trigger events record whether the player is inside. While inside, holding the warp button
 * charges the device over 1.8 s and freezes the player; releasing it early cancels and lets the
 * charge drain. A full charge fires activated, plays the unlock effects and can trigger a save.
 * Then a camera modifier is moved for a few seconds and eased back. Each frame the three ring
 * emissions are repainted from hover and charge, and LoadFinished jumps straight to the finished
 * look.
 */
using CameraShake;
using Welbelor.Save;
using UnityEngine;

public class SunLiftChargeDevice : MonoBehaviour, iStompable
{
	public CollisionEvents trigger;

	public Transform lookAtAtTarget;

	[Space]
	public Renderer innerRing;

	public Renderer middleRing;

	public Renderer outerRing;

	[Space]
	public CameraShakeSettingsImpulse cameraShake;

	public GuidReference cameraZone_ref;

	[Space]
	public AudioSourceController audCharge;

	public AudioSourceController audChargeCancel;

	public AudioSourceController audActivate;

	[Space]
	public RumbleSettings rumbleCharge;

	public RumbleSettings rumbleUnlock;

	[Space]
	public bool triggerSave;

	public LoadGameStateSystem.GameStates gameState;

	private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

	private const float chargeDuration = 1.8f;

	private float chargeFrac;

	private bool playerInside;

	private float hoverFrac;

	private float stateTimer;

	private bool didUnfreezeDuringUnlock;

	private MyState myState;

	private enum MyState
	{
		idle,
		charge,
		unlock,
		finished
	}

	public event SunLiftChargeDeviceEvent activated;

	public event SunLiftChargeDeviceChangeEvent chargeChanged;

	private void Awake()
	{
		myState = MyState.idle;
		trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
		trigger.OnTriggerExitEvent += Trigger_OnTriggerExitEvent;
		innerRing.material.SetColor(EmissionColor, Color.black);
		middleRing.material.SetColor(EmissionColor, Color.black);
		outerRing.material.SetColor(EmissionColor, Color.black);
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start()
	{
		// Camera setup happens only when the reference resolves. Otherwise lookDir stays zero and
		// every camera write below is skipped.
		if ((bool)cameraZone_ref.gameObject)
		{
			externalCameraBlendBoxModifier = cameraZone_ref.gameObject.GetComponent<ExternalCameraBlendBoxModifier>();
			cameraZone_ref.gameObject.GetComponent<CameraBlendBoxTranslateFromPivot>().AddExternalModifier(externalCameraBlendBoxModifier);
			if (lookAtAtTarget != null)
			{
				lookDir = (lookAtAtTarget.position - base.transform.position).normalized;
			}
		}
	}

	public void LoadFinished()
	{
		// Restores the completed state directly, without events, animation, audio or save.
		chargeFrac = 1f;
		UpdateChargeRingsVisuals();
		myState = MyState.finished;
	}

	private void Trigger_OnTriggerEnterEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInside = true;
			Globals.player.AddInsideStompable(this);
		}
	}

	private void Trigger_OnTriggerExitEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInside = false;
			Globals.player.RemoveStompable(this);
		}
	}

	private void UpdateChargeRingsVisuals()
	{
		// Middle ring lights over the first half of the charge, outer over the second. For
		// example, chargeFrac 0.75 gives middle 1 and outer 0.5.
		float middleFrac = Mathf.InverseLerp(0f, 0.5f, chargeFrac);
		float outerFrac = Mathf.InverseLerp(0.5f, 1f, chargeFrac);
		middleRing.material.SetColor(EmissionColor, Color.Lerp(Color.black, Color.white, middleFrac));
		outerRing.material.SetColor(EmissionColor, Color.Lerp(Color.black, Color.white, outerFrac));
	}

	private void UpdateHoverNobs()
	{
		if (!playerInside)
		{
			// At a rate of 10 per second, a full fade in or out takes 0.1 s.
			hoverFrac = Mathf.MoveTowards(hoverFrac, 0f, Time.deltaTime * 10f);
		}
		else if (playerInside)
		{
			hoverFrac = Mathf.MoveTowards(hoverFrac, 1f, Time.deltaTime * 10f);
		}
		// After unlock, the inner ring stays fully lit whether or not the player is inside.
		if (myState == MyState.unlock || myState == MyState.finished)
		{
			hoverFrac = 1f;
		}
		innerRing.material.SetColor(EmissionColor, Color.Lerp(Color.black, Color.white, hoverFrac));
	}

	private void Update()
	{
		stateTimer += Time.deltaTime;
		switch (myState)
		{
		case MyState.idle:
		{
			if (playerInside && PlayerInput.GetWarpButton())
			{
				myState = MyState.charge;
				RumbleManager.Rumble(rumbleCharge, base.gameObject);
				stateTimer = 0f;
				Globals.player.playerAnimation.SetStartWarpCharge();
				Globals.player.Freeze();
				Audio.Play(audCharge, this);
				break;
			}
			// Charge left over from a cancelled attempt drains at 1 per second, faster than it
			// fills.
			SetCharge(Mathf.MoveTowards(chargeFrac, 0f, Time.deltaTime));
			if ((bool)externalCameraBlendBoxModifier)
			{
				// At full charge the camera zooms by -0.35 and shifts 1.5 units toward the look
				// target.
				externalCameraBlendBoxModifier.externalZoom = -0.35f * chargeFrac;
				externalCameraBlendBoxModifier.externalOffset = lookDir * (1.5f * chargeFrac);
			}
			break;
		}
		case MyState.charge:
		{
			// Letting go of the button before the charge is full cancels it; chargeFrac is kept
			// and drains in idle.
			if (!PlayerInput.GetWarpButton())
			{
				myState = MyState.idle;
				stateTimer = 0f;
				Globals.player.playerAnimation.SetStopWarpCharge();
				Globals.player.UnFreeze();
				Audio.Play(audChargeCancel, this);
				RumbleManager.StopRumble(rumbleCharge, base.gameObject);
				break;
			}
			SetCharge(Mathf.MoveTowards(chargeFrac, 1f, Time.deltaTime / chargeDuration));
			if ((bool)externalCameraBlendBoxModifier)
			{
				externalCameraBlendBoxModifier.externalZoom = -0.35f * chargeFrac;
				externalCameraBlendBoxModifier.externalOffset = lookDir * (1.5f * chargeFrac);
			}
			// Leaving the charge state here makes activation, shake and save happen only once.
			if (chargeFrac >= 1f)
			{
				this.activated?.Invoke();
				myState = MyState.unlock;
				stateTimer = 0f;
				Globals.player.playerAnimation.PlayChargeDeviceUnlock();
				Globals.player.playerAnimation.SetStopWarpCharge();
				CameraShakeManager.Shake(cameraShake);
				Audio.Play(audActivate, this);
				RumbleManager.Rumble(rumbleUnlock, base.gameObject);
				RumbleManager.StopRumble(rumbleCharge, base.gameObject);
				if (triggerSave)
				{
					SaveSystem.Instance.TriggerSavePoint(gameState, force: false);
				}
			}
			break;
		}
		case MyState.unlock:
		{
			// The player is released once, 0.5 s into the unlock.
			if (!didUnfreezeDuringUnlock && stateTimer > 0.5f)
			{
				Globals.player.UnFreeze();
				didUnfreezeDuringUnlock = true;
			}
			float liftFrac = Mathf.InverseLerp(0f, 0.25f, stateTimer);
			// The lift ramps in over the first 0.25 s, and the whole offset fades out between 1 s
			// and 6.55 s. At 3.775 s it is half of lookDir*2.5 + up*2.
			float returnFrac = Mathf.InverseLerp(1f, 6.55f, stateTimer);
			if ((bool)externalCameraBlendBoxModifier)
			{
				externalCameraBlendBoxModifier.externalZoom = 0.4f;
				externalCameraBlendBoxModifier.externalOffset = (lookDir * 2.5f + Vector3.up * (2f * liftFrac)) * (1f - returnFrac);
			}
			if (returnFrac >= 1f)
			{
				myState = MyState.finished;
				stateTimer = 0f;
			}
			break;
		}
		case MyState.finished:
		{
			// Past 8 s Update returns before the ring updates, so the rings keep their last
			// colours.
			if (stateTimer > 8f)
			{
				return;
			}
			stateTimer += Time.deltaTime;
			// Zoom eases from 0.4 back to 0 as stateTimer goes from 0 to 6.
			float returnFrac = Mathf.InverseLerp(0f, 6f, stateTimer);
			if ((bool)externalCameraBlendBoxModifier)
			{
				externalCameraBlendBoxModifier.externalZoom = 0.4f * (1f - returnFrac);
			}
			break;
		}
		}
		UpdateHoverNobs();
		UpdateChargeRingsVisuals();
	}

	public bool ShowHover()
	{
		// The hover shows only while the player is inside and the device is idle or charging.
		if (playerInside)
		{
			if (myState != MyState.idle)
			{
				return myState == MyState.charge;
			}
			return true;
		}
		return false;
	}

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

	private void SetCharge(float charge)
	{
		// Update's charge changes go through here, so the player animation and chargeChanged
		// listeners get every value.
		chargeFrac = charge;
		Globals.player.playerAnimation.SetChargeFrac(charge);
		this.chargeChanged?.Invoke(charge);
	}

	private Vector3 lookDir = Vector3.zero;

	public delegate void SunLiftChargeDeviceEvent();

	public delegate void SunLiftChargeDeviceChangeEvent(float charge);
}
