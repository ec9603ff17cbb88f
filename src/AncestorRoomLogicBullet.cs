/*
 * Runs a timed scripted room sequence as a state machine: idle, awakening, waiting for the orb
 * pickup, opening, and finished. Update advances states on _stateTimer thresholds, plays each
 * scheduled sound once the matching animator bool goes false, and waits for the culling manager to
 * initialise when one exists. LateUpdate blends the main camera toward a dummy transform with
 * curve-driven weights and applies camera shake and field-of-view offsets. LoadOpen skips the
 * sequence and sets the finished layout directly.
 */
using UnityEngine;
using UnityEngine.Playables;

public class AncestorRoomLogicBullet : MonoBehaviour
{
	private enum MyState
	{
		idle,
		awakening,
		waitForPickup,
		opening,
		allFinished
	}

	public Animator ancestorAnimator;

	public Animator roomAnimator;

	public AnimationCurve cameraDrivenByAnimationCurveIn;

	public AnimationCurve cameraDrivenByAnimationCurveOut;

	public Animator roomRingAnimator;

	public Animator bridgeAnimator;

	public Animator clawAnimator;

	public OrbContainer orbContainer;

	[Space]
	public Collider centerCollider;

	public GameObject doorCollider;

	public LookAt lookAt;

	public Transform dummyCameraTransform;

	public PlayableDirector director;

	public CameraShake.CameraShakeAnim cameraShakeAnim;

	[Header("Audio")]
	public AudioSourceController audBulletBossAncestor;

	public UniverseEvent evtAncestorSequenceStart;

	public AudioSourceController audBarrierOpen;

	/// <summary>
	/// Sound requests are set when an animator trigger is set and played in Update once that bool
	/// reads false.
	/// </summary>
	private bool scheduleAudBarrierOpen;

	private bool hasPlayedAudBarrierOpen;

	[Space]
	public AudioSourceController audClawUp;

	private bool scheduleAudClawUp;

	public AudioSourceController audClawDown;

	private bool scheduleAudClawDown;

	[Space]
	public AudioSourceController audBridgeExtend;

	private bool scheduleAudBridgeExtend;

	[Header("Rumble")]
	public RumbleSettings rumbleAwaken;

	public RumbleSettings rumbleOpenDoor;

	private MyState _myState;

	private float _stateTimer;

	private bool _clawLowered;

	private bool _startedAncestorAnim;

	/// <summary>
	/// Camera blend weight. In waitForPickup neither curve is sampled, so the last awakening value
	/// holds.
	/// </summary>
	private float _cameraOverrideFrac;

	/// <summary>
	/// Last blended camera pose, reapplied while time is paused so the camera stays where it was.
	/// </summary>
	private Vector3 _cachedCameraPos;

	private Quaternion _cachedCameraRot;

	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

	private CompositorParams compositorParams;

	private Universe universe;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start()
	{
		universe = Universe.GetUniverseInParent(this);
		roomAnimator.keepAnimatorStateOnDisable = true;
		ancestorAnimator.keepAnimatorStateOnDisable = true;
		clawAnimator.keepAnimatorStateOnDisable = true;
		bridgeAnimator.keepAnimatorStateOnDisable = true;
		roomRingAnimator.keepAnimatorStateOnDisable = true;
		orbContainer.orbPickUpEvent += OnOrbPickedUp;
		orbContainer.disablePickUp = true;
		orbContainer.disablePutDown = true;
		compositorParams = Globals.cameraScript.GetComponent<CompositorParams>();
		// Layers 1 and 2 start with no influence.
		ancestorAnimator.SetLayerWeight(1, 0f);
		ancestorAnimator.SetLayerWeight(2, 0f);
		ancestorAnimator.Play("AncestorDormant");
		roomRingAnimator.Play("Room Closed");
		director.RebuildGraph();
	}

	private void OnOrbPickedUp()
	{
		SetState(MyState.opening);
	}

	public void LoadOpen()
	{
		roomRingAnimator.SetTrigger("_LoadFinished");
		// Jumps straight to the end of the platform-down clip with normalized time 1.
		clawAnimator.Play("04_Platform_DOWN", 0, 1f);
		bridgeAnimator.SetTrigger("_LoadFinished");
		centerCollider.gameObject.SetActive(value: false);
		ancestorAnimator.gameObject.SetActive(value: false);
		doorCollider.SetActive(value: false);
		base.enabled = false;
		_myState = MyState.allFinished;
	}

	private void SetState(MyState newState)
	{
		// Every state starts its thresholds from zero.
		_stateTimer = 0f;
		switch (newState)
		{
		case MyState.awakening:
			director.Play();
			Audio.Play(audBulletBossAncestor, this);
			UniverseEvent.Trigger(evtAncestorSequenceStart, this, "evtAncestorSequenceStart");
			RumbleManager.Rumble(rumbleAwaken, base.gameObject);
			roomAnimator.Play("Awaken");
			clawAnimator.SetTrigger("_StartClaw");
			scheduleAudClawUp = true;
			cameraShakeAnim.time = 0f;
			// Records the current field of view as the base for shake offsets. allFinished
			// restores it.
			cameraShakeAnim.startFov = compositorParams.fieldOfView;
			break;
		case MyState.waitForPickup:
			orbContainer.disablePickUp = false;
			break;
		case MyState.opening:
			roomRingAnimator.SetTrigger("_OpenRoom");
			scheduleAudBarrierOpen = true;
			RumbleManager.Rumble(rumbleOpenDoor, base.gameObject);
			clawAnimator.SetTrigger("_RemovePedestal");
			lookAt.isActive = false;
			centerCollider.enabled = false;
			break;
		case MyState.allFinished:
			compositorParams.fieldOfView = cameraShakeAnim.startFov;
			base.enabled = false;
			break;
		}
		_myState = newState;
	}

	private void Update()
	{
		if (!(Globals.cullingManager != null) || Globals.cullingManager.IsInitializedIfActive)
		{
			_stateTimer += Time.deltaTime;
			if (scheduleAudBarrierOpen && !hasPlayedAudBarrierOpen && !roomAnimator.GetBool("_OpenRoom"))
			{
				Audio.Play(audBarrierOpen, this);
				scheduleAudBarrierOpen = false;
				hasPlayedAudBarrierOpen = true;
			}
			if (scheduleAudClawUp && !clawAnimator.GetBool("_StartClaw"))
			{
				Audio.Play(audClawUp, this);
				scheduleAudClawUp = false;
			}
			if (scheduleAudClawDown && !clawAnimator.GetBool("_RemoveClaw"))
			{
				Audio.Play(audClawDown, this);
				scheduleAudClawDown = false;
			}
			if (scheduleAudBridgeExtend && !bridgeAnimator.GetBool("_ExtendSlope"))
			{
				Audio.Play(audBridgeExtend, this);
				scheduleAudBridgeExtend = false;
			}
			switch (_myState)
			{
			case MyState.idle:
				// Starts once the player is in this object's universe and within 20 units of the
				// orb container, with 400 being 20 squared.
				if (Globals.warpManager.GetCurrentUniverse() == universe && (orbContainer.transform.position - Globals.player.transform.position).sqrMagnitude < 400f)
				{
					SetState(MyState.awakening);
				}
				break;
			case MyState.awakening:
				if (!_startedAncestorAnim && _stateTimer >= 2f)
				{
					ancestorAnimator.Play("AncestorAwaken");
					_startedAncestorAnim = true;
				}
				// At 23 s the claw lowers, and 0.7 s later the orb becomes pickable.
				if (!_clawLowered && _stateTimer >= 23f)
				{
					clawAnimator.SetTrigger("_RemoveClaw");
					scheduleAudClawDown = true;
					_clawLowered = true;
				}
				if (_stateTimer >= 23.7f)
				{
					SetState(MyState.waitForPickup);
				}
				break;
			case MyState.opening:
				// Between 2.6 s and 3.15 s this trigger and its sound request are set again every
				// frame. At 3.15 s the door collider goes away and the component disables itself.
				if (_stateTimer >= 2.6f)
				{
					bridgeAnimator.SetTrigger("_ExtendSlope");
					scheduleAudBridgeExtend = true;
				}
				if (_stateTimer >= 3.15f)
				{
					doorCollider.SetActive(value: false);
					SetState(MyState.allFinished);
				}
				break;
			}
		}
	}

	private void LateUpdate()
	{
		if (_myState == MyState.awakening)
		{
			// The curves take elapsed seconds in the state, not a normalized value.
			_cameraOverrideFrac = cameraDrivenByAnimationCurveIn.Evaluate(_stateTimer);
		}
		else if (_myState == MyState.opening)
		{
			_cameraOverrideFrac = cameraDrivenByAnimationCurveOut.Evaluate(_stateTimer);
		}
		if (_myState != MyState.awakening && _myState != MyState.waitForPickup && _myState != MyState.opening)
		{
			return;
		}
		Quaternion shakeRotation = Quaternion.identity;
		float fovShake = 0f;
		if (cameraShakeAnim != null)
		{
			cameraShakeAnim.time += Time.deltaTime;
			shakeRotation = Quaternion.Euler(cameraShakeAnim.GetRotationValues(cameraShakeAnim.time));
			fovShake = cameraShakeAnim.GetFovValues(cameraShakeAnim.time);
		}
		if (_cameraOverrideFrac > 0f)
		{
			// With time scale 0 the camera is held at the cached pose, so camera movement from
			// elsewhere does not show while paused.
			if (Time.timeScale == 0f)
			{
				Globals.cameraScript.transform.position = _cachedCameraPos;
				Globals.cameraScript.transform.rotation = _cachedCameraRot;
			}
			else
			{
				Vector3 targetCameraPos = dummyCameraTransform.position;
				// Target X moves 7.5% toward the camera's current X, so the blend still follows
				// the camera sideways a little.
				targetCameraPos.x = Mathf.Lerp(targetCameraPos.x, Globals.cameraScript.transform.position.x, 0.075f);
				// A weight of 1 puts the camera on the target pose, and 0.5 puts it halfway
				// between the two.
				Globals.cameraScript.transform.position = Vector3.Lerp(Globals.cameraScript.transform.position, targetCameraPos, _cameraOverrideFrac);
				Globals.cameraScript.transform.rotation = Quaternion.Slerp(Globals.cameraScript.transform.rotation, dummyCameraTransform.rotation, _cameraOverrideFrac) * shakeRotation;
				_cachedCameraPos = Globals.cameraScript.transform.position;
				_cachedCameraRot = Globals.cameraScript.transform.rotation;
			}
		}
		// The shake offset is added to the base field of view stored at awakening, so offsets do
		// not build up from frame to frame.
		compositorParams.fieldOfView = cameraShakeAnim.startFov + fovShake;
	}
}
