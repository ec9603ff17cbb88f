/*
 * Runs a lift sequence as a five-state machine: Dormant, Activated, Moving, Separating, Completed.
 * Pressing the pressure plate starts it, and the plate is unsealed only while both orb containers
 * hold their orbs. Update checks the plate seal every frame and drives the per-frame visuals: the
 * camera cutscene, tendril emission through one shared MaterialPropertyBlock, the aperture
 * animators and the pedestal ring fade. FixedUpdate moves the rigidbody and passes its velocity to
 * MovingGround so the player rides along. SetState resets both timers and does one-time entry
 * work, while LoadCompleted sets the finished pose directly; both rely on objects Start creates.
 */
using System;
using System.Collections.Generic;
using Welbelor;
using UnityEngine;

public class WingedLift : MonoBehaviour
{
	private void Start()
	{
		// Keeps each animator's pose when its object is disabled and re-enabled, so opened
		// apertures and the landed lift do not reset.
		this.liftAnimator.keepAnimatorStateOnDisable = true;
		this.liftAperture.keepAnimatorStateOnDisable = true;
		if(cameraAperture)
		{
			this.cameraAperture.keepAnimatorStateOnDisable = true;
		}
		// Starts sealed; Update unseals the plate each frame once both orbs are fully in place.
		this.pressurePlate.SetIsSealedOff(true);
		// This subscription is the only route from Dormant into Activated.
		this.pressurePlate.plateDown += new PressurePlateInteractive.PressurePlateEvents(this.OnPressurePlateDown);
		this._rigidBody = base.GetComponent<Rigidbody>();
		this._movingGround = base.GetComponent<MovingGround>();
		this._movingGround.SetRigidBody(this._rigidBody);
		// Base position for the z offset applied during Activated in FixedUpdate.
		this._startPos = base.transform.position;
		// An empty or null-headed inspector list means the animators come from the
		// AnimatorGroupController behind aperturesRef, and InitApertures runs when that callback
		// fires.
		if (apertures.Count == 0 || apertures[0] == null)
		{
			this.aperturesRef.FetchGameObject(delegate(GameObject obj)
			{
				AnimatorGroupController groupController = obj.GetComponent<AnimatorGroupController>();
				this.apertures = groupController.Animators;
				this.InitApertures(this.apertures);
			});
		}
		else
		{
			InitApertures(apertures);
		}
		this.liftAperture.Play("PillarIdle");
		this._materialPropertyBlock = new MaterialPropertyBlock();
		for (int i = 0; i < this.tendrilRenderers.Length; i++)
		{
			this.tendrilRenderers[i].SetPropertyBlock(this._materialPropertyBlock);
		}
		this._pedestalRingsMaterialPropertyBlock = new MaterialPropertyBlock();
	}

	public void LoadCompleted()
	{
		// Update(0) applies the Landed pose at once; the animator is then disabled so the pose is
		// held.
		this.liftAnimator.Play("Landed");
		this.liftAnimator.Update(0.0f);
		this.liftAnimator.enabled = false;
		// Position 1 is the end of the flight path, where Moving hands over to Separating.
		this._rigidBody.transform.position = this.smoothPath.GetPosition(1f);
		this._hasLanded = true;
		for (int i = 0; i < this.wallColliders.Length; i++)
		{
			this.wallColliders[i].gameObject.SetActive(false);
		}
		this.exitCollider.gameObject.SetActive(false);
		// Gradient time is clamped to 0–1, so 10 gives the final separation colour, the same one
		// Separating reaches after one second, doubled for emission.
		this._materialPropertyBlock.SetColor("_EmissionColor", this.separationGradient.Evaluate(10f) * 2f);
		for (int i = 0; i < this.tendrilRenderers.Length; i++)
		{
			this.tendrilRenderers[i].SetPropertyBlock(this._materialPropertyBlock);
		}
		this.pressurePlate.LoadCompleted();
		this._pedestalRingsMaterialPropertyBlock.SetColor("_EmissionColor", Color.black);
		for (int j = 0; j < this.pedestalRings.Length; j++)
		{
			this.pedestalRings[j].SetPropertyBlock(this._pedestalRingsMaterialPropertyBlock);
		}
		// Assigned directly rather than through SetState, so the Completed entry work in SetState
		// does not run here.
		this._state = WingedLift.State.Completed;
	}

	/// <summary>
	/// Appends cameraAperture so it is last in opening order, then gives every animator a random
	/// Offset in 0–1.
	/// </summary>
	private void InitApertures(List<Animator> apertures)
	{
		if(this.cameraAperture != null)
		{
			apertures.Add(this.cameraAperture);
		}
		// Sized after the append so each aperture, the camera one included, has an open flag at
		// the same index.
		this._apertureActivated = new bool[apertures.Count];
		for (int i = 0; i < apertures.Count; i++)
		{
			this._apertureActivated[i] = false;
			apertures[i].SetFloat("Offset", UnityEngine.Random.Range(0f, 1f));
		}
	}

	/// <summary>
	/// Leaves Dormant: SetState does the entry work, then the start audio, event and rumble play
	/// and the two collider sets swap.
	/// </summary>
	private void OnPressurePlateDown()
	{
		this.SetState(WingedLift.State.Activated);
		Audio.Play(this.audFlySequence, this);
		UniverseEvent.Trigger(this.evtStartFlying, this, "evtStartFlying");
		RumbleManager.Rumble(this.rumbleStart, base.gameObject, false);
		for (int i = 0; i < this.collidersToTurnOffWhenActive.Length; i++)
		{
			this.collidersToTurnOffWhenActive[i].enabled = false;
		}
		this.collidersToTurnOnWhenActive.enabled = true;
	}

	/// <summary>
	/// Both timers restart at zero so each state's curves and thresholds are measured from entry.
	/// </summary>
	private void SetState(WingedLift.State newState)
	{
		this._stateTimer = 0f;
		this._stateTimerFixed = 0f;
		switch (newState)
		{
		// The lift and left enclosure close now; the right enclosure closes 0.15 s later in
		// Update.
		case WingedLift.State.Activated:
			this.liftAnimator.Play(this._animID_close);
			this.orbEnclosureLeft.animator.Play(this._animID_close);
			this.orbEnclosureLeft.wingPair1.animator.Play(this._animID_close);
			this.orbEnclosureLeft.wingPair2.animator.Play(this._animID_close);
			// Locks both orb containers so orbs can be neither taken nor placed during the flight.
			this.orbEnclosureLeft.orbContainer.disablePickUp = true;
			this.orbEnclosureRight.orbContainer.disablePickUp = true;
			this.orbEnclosureLeft.orbContainer.disablePutDown = true;
			this.orbEnclosureRight.orbContainer.disablePutDown = true;
			this.exitCollider.gameObject.SetActive(true);
			// With camera logic paused, Update writes the camera transform directly; the pose
			// stored next is the start of the 3 s blend.
			Globals.cameraScript.PauseCameraLogic();
			Globals.player.SetForcedCustomMovingGround(this._movingGround);
			this._camPosAtActivation = Globals.cameraScript.transform.position;
			this._camRotAtActivation = Globals.cameraScript.transform.rotation;
			this.liftAperture.Play("PillarDeform");
			this.orbEnclosureLeft.DetermineOrbAbility();
			this.orbEnclosureRight.DetermineOrbAbility();
			// Caches the sun Light and its intensity so Activated can fade it to zero over 3 s.
			if (sunLight != null)
			{
				var dum = sunLight.gameObject;
				if(sunLight.gameObject)
				{
					sunLightComponent = sunLight.gameObject.GetComponent<Light>();
					sunLightStartIntensity = sunLightComponent.intensity;
				}
			}
			break;
		case WingedLift.State.Moving:
			if(sunLightComponent)
			{
				sunLightComponent.intensity = 0;
			}
			// Seeds the smoothed look rotation from where Activated left the camera, so Moving
			// starts without a jump.
			this._cutSceneCameraRotation = Globals.cameraScript.transform.rotation;
			break;
		case WingedLift.State.Separating:
			Globals.cameraScript.ResumeCameraLogic();
			// Update waits for the animator to reach "Landed" before releasing the player.
			this.liftAnimator.CrossFadeInFixedTime("Land", 0.25f);
			RumbleManager.Rumble(this.rumbleLand, base.gameObject, false);
			break;
		// Disabling this component stops Update and FixedUpdate, so Completed does no per-frame
		// work.
		case WingedLift.State.Completed:
			for (int i = 0; i < this.allGroundCollidersToDeactiveWhenCompleted.Length; i++)
			{
				this.allGroundCollidersToDeactiveWhenCompleted[i].enabled = false;
			}
			this.liftAnimator.enabled = false;
			base.enabled = false;
			break;
		}
		this._state = newState;
	}

	private void Update()
	{
		this._stateTimer += Time.deltaTime;
		// The seal and its sounds are handled in every state; the sounds play only on the frame
		// the seal flips.
		bool bothOrbsInPlace = this.orbEnclosureLeft.orbContainer.OrbFullyInPlace() && this.orbEnclosureRight.orbContainer.OrbFullyInPlace();
		if (bothOrbsInPlace && this.pressurePlate.GetIsSealedOff())
		{
			Audio.Play(this.audEnableButton, this);
		}
		else if (!bothOrbsInPlace && !this.pressurePlate.GetIsSealedOff())
		{
			Audio.Play(this.audDisableButton, this);
		}
		this.pressurePlate.SetIsSealedOff(!bothOrbsInPlace);
		WingedLift.State state = this._state;
		// The nested checks work as a switch on state, with Dormant handled in the final else.
		if (state != WingedLift.State.Dormant)
		{
			if (state != WingedLift.State.Activated)
			{
				if (state != WingedLift.State.Moving)
				{
					if (state == WingedLift.State.Separating)
					{
						this.orbEnclosureLeft.Activate();
						this.orbEnclosureRight.Activate();
						this._materialPropertyBlock.SetColor("_EmissionColor", this.separationGradient.Evaluate(this._stateTimer) * 2f);
						for (int i = 0; i < this.tendrilRenderers.Length; i++)
						{
							this.tendrilRenderers[i].SetPropertyBlock(this._materialPropertyBlock);
						}
						// Landing is detected once; then the walls and exit collider drop and the
						// player is released from the forced moving ground.
						if (!this._hasLanded)
						{
							if (this.liftAnimator.GetCurrentAnimatorStateInfo(0).IsName("Landed"))
							{
								this._hasLanded = true;
								for (int i = 0; i < this.wallColliders.Length; i++)
								{
									this.wallColliders[i].gameObject.SetActive(false);
								}
								this.exitCollider.gameObject.SetActive(false);
								Globals.player.SetForcedCustomMovingGround(null);
								this.orbEnclosureLeft.PlayFlyingAudioLoop();
								this.orbEnclosureRight.PlayFlyingAudioLoop();
							}
						}
						// Color.Lerp clamps t, so the rings fade to black over the first second of
						// Separating.
						Color color = Color.Lerp(this._pedestalRingsEmissionStartColor, Color.black, this._stateTimer);
						this._pedestalRingsMaterialPropertyBlock.SetColor("_EmissionColor", color);
						for (int i = 0; i < this.pedestalRings.Length; i++)
						{
							this.pedestalRings[i].SetPropertyBlock(this._pedestalRingsMaterialPropertyBlock);
						}
						// Needs both landing and 5 s: if Landed is reached at 2 s, Completed
						// follows at 5 s; if at 6 s, then at 6 s.
						if (this._hasLanded && this._stateTimer >= 5f)
						{
							this.SetState(WingedLift.State.Completed);
						}
					}
				}
				else
				{
					// The camera follows its own path; t is 0 until 13 s and 1 from 17 s (0.5 at
					// 15 s before the curve), blending back toward the normal camera-logic
					// position.
					Vector3 position = this.smoothPath_Camera.GetPosition(this.pathMoveCurve_Camera.Evaluate(this._stateTimer));
					float t = Mathf.InverseLerp(13f, 17f, this._stateTimer);
					t = this.fadeInCameraCurve.Evaluate(t);
					Globals.cameraScript.transform.position = Vector3.Lerp(position, Globals.cameraScript.GetCurrentCameraLogicWorldPos(), t);
					Vector3 toPlate = (this.pressurePlate.transform.position - Globals.cameraScript.transform.position).normalized;
					// Eases the look rotation toward the plate at a rate of 20 per second, which
					// smooths out jitter along the path.
					this._cutSceneCameraRotation = Quaternion.Slerp(this._cutSceneCameraRotation, Quaternion.LookRotation(toPlate, Vector3.up), Time.deltaTime * 20f);
					Globals.cameraScript.transform.rotation = Quaternion.Slerp(this._cutSceneCameraRotation, Quaternion.Euler(Globals.cameraScript.GetCurrentAngle(), 0f, 0f), t);
					// Emission cycles the flight gradient every second, and the texture offset
					// eases from 0 to -1 over each 7 s cycle.
					this._materialPropertyBlock.SetColor("_EmissionColor", this.flightGradient.Evaluate(Mathf.Repeat(this._stateTimer, 1f)));
					this._materialPropertyBlock.SetVector("_BaseMap_ST", new Vector4(1f, 0.5f, 0f, Mathf.SmoothStep(0f, -1f, Mathf.Repeat(this._stateTimer, 7f) / 7f)));
					for (int i = 0; i < this.tendrilRenderers.Length; i++)
					{
						this.tendrilRenderers[i].SetPropertyBlock(this._materialPropertyBlock);
					}
					// Aperture i opens at i × 0.03 s, so with 10 apertures the last opens at 0.27
					// s; each opens only once.
					for (int i = 0; i < this.apertures.Count; i++)
					{
						if (!this._apertureActivated[i] && this._stateTimer >= i * 0.03f)
						{
							this._apertureActivated[i] = true;
							this.apertures[i].CrossFadeInFixedTime(this._animID_open, 0.2f);
						}
					}
					// The lift's own aperture opens once, at 1 s.
					if (this._stateTimer >= 1f && !this._hasOpenedLiftAperture)
					{
						this._hasOpenedLiftAperture = true;
						this.liftAperture.CrossFadeInFixedTime(this._animID_open, 0.2f);
					}
					this.orbEnclosureLeft.UpdateGlowColor(1);
					this.orbEnclosureRight.UpdateGlowColor(1);
				}
			}
			else
			{
				if (!this._orbEnclosuresClosed && this._stateTimer >= 0.15f)
				{
					this.orbEnclosureRight.animator.Play(this._animID_close);
					this.orbEnclosureRight.wingPair1.animator.Play(this._animID_close);
					this.orbEnclosureRight.wingPair2.animator.Play(this._animID_close);
					this._orbEnclosuresClosed = true;
				}
				// Over 3 s the camera moves from its activation pose to the start of the camera
				// path while turning to face the plate.
				Vector3 cameraPathStartPos = this.smoothPath_Camera.GetPosition(this.pathMoveCurve_Camera.Evaluate(0f));
				float cameraBlend = Mathf.InverseLerp(0f, 3f, this._stateTimer);
				
				if(this.sunLightComponent)
				{
					// The sun fades with a smoothstep: at 1.5 s, InverseLerp gives 0.5, smoothstep
					// gives 0.5, and intensity is half.
					this.sunLightComponent.intensity = sunLightStartIntensity * (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0, 3f, _stateTimer)));
				}
				
				cameraBlend = this.fadeInCameraCurve.Evaluate(cameraBlend);
				Globals.cameraScript.transform.position = Vector3.Lerp(this._camPosAtActivation, cameraPathStartPos, cameraBlend);
				Vector3 toPlate = (this.pressurePlate.transform.position - Globals.cameraScript.transform.position).normalized;
				Globals.cameraScript.transform.rotation = Quaternion.Slerp(this._camRotAtActivation, Quaternion.LookRotation(toPlate, Vector3.up), cameraBlend);
				this._materialPropertyBlock.SetColor("_EmissionColor", this.activationGradient.Evaluate(this._stateTimer / 3f));
				this._materialPropertyBlock.SetVector("_BaseMap_ST", new Vector4(1f, 0.5f, 0f, this.activationScrollCurve.Evaluate(this._stateTimer)));
				for (int i = 0; i < this.tendrilRenderers.Length; i++)
				{
					this.tendrilRenderers[i].SetPropertyBlock(this._materialPropertyBlock);
				}
				this.orbEnclosureLeft.UpdateGlowColor(0);
				this.orbEnclosureRight.UpdateGlowColor(0);
				// Uses the same 3 s span as the camera blend and gradient, so Moving begins when
				// they finish.
				if (this._stateTimer >= 3f)
				{
					this.SetState(WingedLift.State.Moving);
				}
			}
		}
		else if (!this.saveTriggered & bothOrbsInPlace)
		{
			Welbelor.Save.SaveSystem.Instance.TriggerSavePoint(LoadGameStateSystem.GameStates.teleportLandingAreaFinished, false);
			this.saveTriggered = true;
		}
	}

	private void FixedUpdate()
	{
		// Inside FixedUpdate, Time.deltaTime returns the fixed step, so this timer runs in physics
		// time.
		this._stateTimerFixed += Time.deltaTime;
		WingedLift.State state = this._state;
		if (state != WingedLift.State.Activated)
		{
			if (state == WingedLift.State.Moving)
			{
				// The curve maps elapsed physics time to path progress; reaching 1 ends the
				// flight.
				float pathProgress = this.pathMoveCurve.Evaluate(this._stateTimerFixed);
				this._rigidBody.MovePosition(this.smoothPath.GetPosition(pathProgress));
				// Velocity is the position change over one step, which MovingGround uses to carry
				// the player.
				this._movingGround.velocity = (this._rigidBody.transform.position - this._prevPos) / Time.deltaTime;
				if (pathProgress >= 1f)
				{
					this.SetState(WingedLift.State.Separating);
				}
			}
		}
		else
		{
			// Activated only shifts the lift along world z from its start position by the curve
			// value.
			this._rigidBody.MovePosition(this._startPos + new Vector3(0f, 0f, this.activationZCurve.Evaluate(this._stateTimerFixed)));
			this._movingGround.velocity = (this._rigidBody.transform.position - this._prevPos) / Time.deltaTime;
		}
		// Stored every step in every state, so the first velocity in a new state is measured from
		// the real last position.
		this._prevPos = this._rigidBody.transform.position;
	}

	public Animator liftAnimator;

	public PressurePlateInteractive pressurePlate;

	public Collider exitCollider;

	public Collider[] wallColliders;

	public WingedLiftOrbEnclosure orbEnclosureLeft;

	public WingedLiftOrbEnclosure orbEnclosureRight;

	public AnimationCurve fadeInCameraCurve;

	public Renderer[] pedestalRings;

	public GuidReference sunLight;

	[Header("Tendrils")]
	public Renderer[] tendrilRenderers;

	public Gradient activationGradient;

	public Gradient flightGradient;

	public Gradient separationGradient;

	public AnimationCurve activationScrollCurve;

	[Space]
	public Animator liftAperture;

	public Animator cameraAperture;

	public GuidReference aperturesRef;

	/// <summary>
	/// Index order sets the opening delay in Moving; InitApertures may append cameraAperture.
	/// </summary>
	public List<Animator> apertures;

	[Header("Movement")]
	public AnimationCurve activationZCurve;

	public SmoothPath smoothPath;

	public SmoothPath smoothPath_Camera;

	public AnimationCurve pathMoveCurve;

	public AnimationCurve pathMoveCurve_Camera;

	public Transform cameraDummyTransform;

	public float liftYRotation;

	public Collider[] collidersToTurnOffWhenActive;

	public Collider collidersToTurnOnWhenActive;

	public Collider[] allGroundCollidersToDeactiveWhenCompleted;

	[Header("Audio")]
	public AudioSourceController audFlySequence;

	public AudioSourceController audEnableButton;
	public AudioSourceController audDisableButton;

	public UniverseEvent evtStartFlying;

	[Space]
	public RumbleSettings rumbleStart;

	public RumbleSettings rumbleLand;

	private int _animID_close = Animator.StringToHash("Close");

	private int _animID_open = Animator.StringToHash("Open");

	private bool _orbEnclosuresClosed;

	private bool _hasLanded;

	private bool _hasOpenedLiftAperture;

	/// <summary>
	/// Parallel to apertures; a true entry means that animator has already been sent Open.
	/// </summary>
	private bool[] _apertureActivated;
	private bool saveTriggered;
	private Rigidbody _rigidBody;

	private Vector3 _prevPos;

	private MovingGround _movingGround;

	private Vector3 _startPos;

	private Material _newTendrilMaterial;

	private MaterialPropertyBlock _materialPropertyBlock;

	private MaterialPropertyBlock _pedestalRingsMaterialPropertyBlock;

	private Color _pedestalRingsEmissionStartColor;

	private Vector3 _camPosAtActivation;

	private Quaternion _camRotAtActivation;

	private Quaternion _cutSceneCameraRotation;

	private Light sunLightComponent;
	private float sunLightStartIntensity;

	/// <summary>
	/// Defaults to Dormant, the first enum member.
	/// </summary>
	private WingedLift.State _state;

	private float _stateTimer;

	private float _stateTimerFixed;

	private enum State
	{
		Dormant,
		Activated,
		Moving,
		Separating,
		Completed
	}
}
