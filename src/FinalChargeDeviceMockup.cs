/*
 * Runs a scripted reveal of the final charge device as a state machine that FixedUpdate steps each
 * physics tick. It starts Hidden and moves to Idle once the player has entered the activation
 * trigger; Idle shows the device and loads a scene state. When the player comes within the wake-up
 * distance, Raise shakes the camera, moves the platform and stairs rigidbodies along curves, and
 * ramps a zoom value shared by two camera blend pivots. It settles in Ready once both motions
 * finish. Update separately hands the camera to a custom pivot during Raise, and walk speed eases
 * toward a value chosen by whether Raise is current.
 */
using UnityEngine;
using Gameplay;

public class FinalChargeDeviceMockup : MonoBehaviour
{
	private void Start()
	{
		// Only sets a flag; HiddenState polls it on the next physics step, so reveal happens in
		// FixedUpdate rather than inside the trigger callback.
		this.activateTrigger.OnTriggerEnterEvent += this.ActivateTriggerEnter;
		this.SetHiddenState();
		// One modifier instance is shared by both pivots, so the single externalZoom written in
		// RaiseState drives both.
		this.boxModifier = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		this.cameraBlendPivot.AddExternalModifier(this.boxModifier);
		this.cameraBlendPivot2.AddExternalModifier(this.boxModifier);
	}

	private void ActivateTriggerEnter(Collider coll)
	{
		// Other colliders entering the trigger are ignored.
		if (coll == Globals.player.collider)
		{
			this.isActive = true;
		}
	}

	private void SetHiddenState()
	{
		this.finalChargeDevice.gameObject.SetActive(false);
		this.state = FinalChargeDeviceMockup.State.Hidden;
	}

	private void HiddenState()
	{
		if (!this.isActive)
		{
			return;
		}
		this.SetIdleState();
	}

	private void SetIdleState()
	{
		this.finalChargeDevice.gameObject.SetActive(true);
		this.stateLoader.LoadSceneState(StateLoader_Transversium_00BirthCanyon.MyState.slopesCompleted);
		this.stateTimer = 0f;
		this.state = FinalChargeDeviceMockup.State.Idle;
	}

	private void IdleState()
	{
		this.stateTimer += Time.deltaTime;
		if (Vector3Extensions.DistanceFlat(base.transform.position, Globals.player.transform.position) < this.wakeupDistance)
		{
			this.SetRaiseState();
		}
	}

	private void FlagsActiveState()
	{
		float prevStateTimer = this.stateTimer;
		this.stateTimer += Time.deltaTime;
		for (int i = 0; i < this.flagPoles.Length; i++)
		{
			float flagDelay = this.flagPoleDelays[i];
			// Fires each flag exactly once by detecting the step where the timer crosses its
			// delay: with delay 1.0, a step from 0.98 to 1.0 does not fire, the step from 1.0 to
			// 1.02 does. flagPoleDelays must be at least as long as flagPoles.
			if (this.stateTimer > flagDelay && prevStateTimer <= flagDelay)
			{
				this.flagPoles[i].FlagPoleGFX.anim.SetTrigger("_extendFlagpole");
			}
		}
	}

	private void CenterActiveState()
	{
	}

	private void SetRaiseState()
	{
		CameraShake.CameraShakeManager.Shake(this.cameraShake);
		this.stateTimer = 0f;
		this.state = FinalChargeDeviceMockup.State.Raise;
	}

	private void RaiseState()
	{
		this.stateTimer += Time.deltaTime;
		// Zoom rises linearly from 0 to 0.5 over the first 2 seconds of Raise, e.g. 0.25 at 1 s,
		// then stays at 0.5.
		this.boxModifier.externalZoom = 0.5f * Mathf.InverseLerp(0f, 2f, this.stateTimer);
		float t = this.stateTimer / this.platformRaiseDuration;
		float t2 = this.platformRaiseCurve.Evaluate(t);
		Vector3 platformPos = Vector3.Lerp(this.platformLoweredPos.position, this.platformRaisedPos.position, t2);
		this.platform.MovePosition(platformPos);
		// t3 is negative until stairsRaiseDelay has passed, so the curve's value there decides
		// where the stairs sit before they move; with defaults they move from 5 s to 10 s.
		float t3 = (this.stateTimer - this.stairsRaiseDelay) / this.stairsRaiseDuration;
		float t4 = this.stairsRaiseCurve.Evaluate(t3);
		Vector3 stairsPos = Vector3.Lerp(this.stairsLoweredPos.position, this.stairsRaisedPos.position, t4);
		this.stairs.MovePosition(stairsPos);
		// Pins the piston at its lowered position every step while raising.
		this.piston.MovePosition(this.pistonLoweredPos.position);
		// Both motions must have run past their end times; with default values this is just after
		// 10 s.
		if (this.stateTimer > this.platformRaiseDuration && this.stateTimer > this.stairsRaiseDuration + this.stairsRaiseDelay)
		{
			this.SetReadyState();
		}
	}

	private void SetReadyState()
	{
		this.state = FinalChargeDeviceMockup.State.Ready;
	}

	private void ReadyState()
	{
	}

	private void FixedUpdate()
	{
		switch (this.state)
		{
		case FinalChargeDeviceMockup.State.Hidden:
			this.HiddenState();
			break;
		case FinalChargeDeviceMockup.State.Idle:
			this.IdleState();
			break;
		case FinalChargeDeviceMockup.State.FlagsActive:
			this.FlagsActiveState();
			break;
		case FinalChargeDeviceMockup.State.CenterActive:
			this.CenterActiveState();
			break;
		case FinalChargeDeviceMockup.State.Raise:
			this.RaiseState();
			break;
		case FinalChargeDeviceMockup.State.Ready:
			this.ReadyState();
			break;
		}
		if (this.state == FinalChargeDeviceMockup.State.Raise)
		{
			// At 0.25 per second, easing from 0.75 down to 0.4 takes 1.4 s; returning afterwards
			// runs at 0.15 per second, about 2.3 s.
			this.playerWalkTrigger.slowWalkScale = Mathf.MoveTowards(this.playerWalkTrigger.slowWalkScale, this.slowWalkScaleWhenRaising, Time.deltaTime * 0.25f);
			return;
		}
		this.playerWalkTrigger.slowWalkScale = Mathf.MoveTowards(this.playerWalkTrigger.slowWalkScale, this.slowWalkScaleOtherwise, Time.deltaTime * 0.15f);
	}

	private void Update()
	{
		// The pivot is placed on the player before becoming the camera target, so the handover
		// starts with no jump; customCamActive is not cleared anywhere in this class.
		if (!this.customCamActive && this.state == FinalChargeDeviceMockup.State.Raise)
		{
			this.customCamActive = true;
			this.customCamPivot.transform.position = Globals.player.transform.position;
			Globals.cameraScript.SetCameraTarget(this.customCamPivot);
		}
		if (this.customCamActive)
		{
			// Reaches 1 after about 3 s, when the pivot sits 40% of the way from the player to the
			// look point.
			this.customCamFrac = Mathf.MoveTowards(this.customCamFrac, 1f, Time.deltaTime * 0.33f);
			Vector3 lookPoint = this.finalChargeDevice.transform.position;
			Vector3 playerToDevice = this.finalChargeDevice.transform.position - Globals.player.transform.position;
			// Caps the look point at 40 units from the player and no more than 15 units ahead
			// along z, so a distant device cannot drag the camera far off.
			if (playerToDevice.magnitude > 40f)
			{
				lookPoint = Globals.player.transform.position + playerToDevice.normalized * 40f;
			}
			if (lookPoint.z - Globals.player.transform.position.z > 15f)
			{
				lookPoint.z = Globals.player.transform.position.z + 15f;
			}
			this.customCamPivot.transform.position = Vector3.Lerp(Globals.player.transform.position, lookPoint, 0.4f * this.customCamFrac);
		}
	}

	public bool isActive;

	public FinalChargeDevice finalChargeDevice;

	public CollisionEvents activateTrigger;

	public StateLoader_Transversium_00BirthCanyon stateLoader;

	public float wakeupDistance = 17f;

	[Header("---- Flag ----")]
	public KeyHiveFlagPole[] flagPoles;

	public float[] flagPoleDelays;

	[Header("---- Platform ----")]
	public Rigidbody platform;

	public Transform platformLoweredPos;

	public Transform platformRaisedPos;

	public AnimationCurve platformRaiseCurve;

	[Space]
	public float platformRaiseDuration = 5f;

	[Space]
	public CameraShake.CameraShakeSettingsImpulse cameraShake;

	[Header("---- Stairs ----")]
	public Rigidbody stairs;

	public Transform stairsLoweredPos;

	public Transform stairsRaisedPos;

	public AnimationCurve stairsRaiseCurve;

	[Space]
	public float stairsRaiseDelay = 5f;

	public float stairsRaiseDuration = 5f;

	[Header("---- Piston ----")]
	public Rigidbody piston;

	public Transform pistonLoweredPos;

	public Transform pistonRaisedPos;

	public float pistonSmoothTime = 5f;

	public float pistonMaxSpeed = 99f;

	[Space]
	private Vector3 pistonVelocity;

	private FinalChargeDeviceMockup.State state;

	private float stateTimer;

	public PlayerWalkTrigger playerWalkTrigger;

	public float slowWalkScaleWhenRaising = 0.4f;

	public float slowWalkScaleOtherwise = 0.75f;

	private bool customCamActive;

	private float customCamFrac;

	public CameraBlendBoxTranslateFromPivot cameraBlendPivot;

	public CameraBlendBoxTranslateFromPivot cameraBlendPivot2;

	private ExternalCameraBlendBoxModifier boxModifier;

	public Transform customCamPivot;

	/// <summary>
	/// Unknown is the default value, but Start sets Hidden before the first physics step.
	/// </summary>
	private enum State
	{
		Unknown,
		Hidden,
		Idle,
		FlagsActive,
		CenterActive,
		Raise,
		Ready,
		Done
	}
}
