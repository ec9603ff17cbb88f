/*
 * Moves a building from its start pose to a target pose once every bullet switch in three groups
 * has been hit. Separately, it plays a staggered scale, blink and spin animation on step renderers
 * once bridge retraction begins. Each switch event bumps a per-group counter, which detaches that
 * group's clamps when full, and a shared counter, which starts the rigidbody move in FixedUpdate
 * when it reaches the total switch count. Retraction starts from a trigger, or when the unlock
 * ability reports clawUp, and then runs through the Retracting and Complete states in Update. The
 * SetLoad methods jump straight to end states and rely on Start having filled _steps, startRot and
 * the other cached values.
 */
using System;
using System.Collections.Generic;
using CameraShake;
using Gameplay;
using UnityEngine;
using Random = UnityEngine.Random;

public class BulletAbilityBuildingMover : MonoBehaviour {
	/// <summary>
	/// Per-renderer animation state; material is a private copy, so emission changes on one step
	/// leave other renderers that shared the original material untouched.
	/// </summary>
	private class Step {
		public Transform transform;

		public Renderer renderer;

		public Material material;

		public Vector3 startPosition;

		public Vector3 direction;

		public bool animationComplete;

		public float animationTime;

		/// <summary>
		/// Seconds after retraction starts before this step animates, assigned in InitSteps by
		/// distance order within its holder.
		/// </summary>
		public float delay;

		/// <summary>
		/// Squared distance from the mean position of its holder's renderers, used only to sort
		/// steps so inner ones start first.
		/// </summary>
		public float sqrDistance;
	}

	private enum State {

		Idle,

		Retracting,

		Complete
	}

	private static readonly int Emission = Shader.PropertyToID("_Emission");

	private static int animDetach = Animator.StringToHash("_Detach");

	public UnlockAbility_Generic unlockAbility_Generic;

	public Transform targetTransform;

	public AnimationCurve moveCurve;

	public BulletSwitch[] bulletSwitches_pair1;

	public BulletSwitch[] bulletSwitches_pair2;

	public BulletSwitch[] bulletSwitches_pair3;

	public BulletAbilityActivator bulletField1;

	public BulletAbilityActivator bulletField2;

	public BulletAbilityActivator bulletField3;

	public Animator[] clampPair1Animators;

	public Animator[] clampPair2Animators;

	public Animator[] clampPair3Animators;

	public Collider upDoor;

	public CameraShakeSettingsImpulse cameraShake;

	public CameraShakeSettingsImpulse cameraShake_impact;

	public CollisionEvents collisionEvents;

	public CollisionEvents collisionEventsExtra;

	public MovingGround movingGround;

	public Transform[] attachments;

	/// <summary>
	/// Seconds of visible motion; it begins after the 1.5 s lead-in that SwitchHit sets with timer
	/// = -1.5.
	/// </summary>
	public float moveTime = 6f;

	[Header("---- Steps ----")]
	public Transform[] stepHolders;

	public Vector3 stepScaleTarget;

	public GameObject[] stepBlockingColliders;

	public AudioSourceController audSunStairs;

	bool hasPlayedAudSunStairs = false;

	[Header("---- Animation ----")]
	[Space]
	[SerializeField]
	private float openDuration = 2f;

	/// <summary>
	/// Average gap between successive step delays; each gap is scaled by a random 0.8–1.25, so with
	/// 0.05 a holder of 10 steps starts its last step roughly 0.45 s (9 gaps) after its first.
	/// </summary>
	[SerializeField]
	[Min(0f)]
	private float animationOffset = .05f;

	[SerializeField]
	private float positionOffset = .1f;

	[SerializeField]
	private AnimationCurve positionCurve = AnimationCurve.Linear(0f, 0f, 1f, 0f);

	[SerializeField]
	private AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	[SerializeField]
	private AnimationCurve scaleWidthCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	[Space]
	[SerializeField]
	private float rotationSpeed = 1f;

	[SerializeField]
	private float rotationKickSpeed = 3f;

	[Header("---- Blink ----")]
	[Space]
	public float blinkDuration = 1.5f;

	public AnimationCurve blinkCurve;

	private List<Step> _steps;

	/// <summary>
	/// Twelve random per-axis rates in [-90, 90], shared round-robin by the steps, so step k always
	/// uses entry k mod 12.
	/// </summary>
	private readonly Vector3[] _randomRotations = new Vector3[12];

	/// <summary>
	/// Per-frame buffer of rotations built from _randomRotations in RotateSteps, reused to avoid
	/// allocating.
	/// </summary>
	private readonly Quaternion[] _deltaRotations = new Quaternion[12];

	[Header("Rumble")]
	[Space]
	public RumbleSettings moveRumble;

	public RumbleSettings attachRumble;

	[Header("Audio")]
	public AudioSourceController audClampRelease;

	public AudioSourceController audActivate;

	public AudioSourceController[] audSwitches;

	public UniverseEvent evtActivate;

	private State _state;

	private float _stateTimer;

	private Rigidbody myRigidBody;

	private Vector3 startPos;

	private Quaternion startRot;

	private Vector3[] attachmentOffsets;

	private bool bridgeRetractActivated;

	/// <summary>
	/// Total hits across all groups; the pair handlers also use it to index audSwitches before
	/// SwitchHit increments it, so the first hit plays audSwitches[0] and the array needs one entry
	/// per switch.
	/// </summary>
	private int switchedActivatedCounter;

	private int switchedActivatedCounter_Pair1;

	private int switchedActivatedCounter_Pair2;

	private int switchedActivatedCounter_Pair3;

	private bool isMoving;

	private Vector3 prevPos;

	/// <summary>
	/// Starts negative so the move waits; InverseLerp clamps negative values to 0, keeping the
	/// building at startPos during the lead-in.
	/// </summary>
	private float timer;

	private float bridgeRetractTimer;

	private void Start() {
		for (int i = 0; i < bulletSwitches_pair1.Length; i++) {
			bulletSwitches_pair1[i].switchActivated += OnSwitchesActivatedPair1;
		}
		for (int i = 0; i < bulletSwitches_pair2.Length; i++) {
			bulletSwitches_pair2[i].switchActivated += OnSwitchesActivatedPair2;
		}
		for (int i = 0; i < bulletSwitches_pair3.Length; i++) {
			bulletSwitches_pair3[i].switchActivated += OnSwitchesActivatedPair3;
		}
		myRigidBody = GetComponent<Rigidbody>();
		startPos = base.transform.position;
		startRot = base.transform.rotation;
		attachmentOffsets = new Vector3[attachments.Length];
		int attachmentIndex = 0;
		int attachmentCount = attachments.Length;
		while (attachmentIndex < attachmentCount) {
			attachmentOffsets[attachmentIndex] = attachments[attachmentIndex].position - startPos;
			attachmentIndex++;
		}
		collisionEvents.OnTriggerEnterEvent += CollisionEvents_OnTriggerEnterEvent;
		collisionEventsExtra.OnTriggerEnterEvent += CollisionEvents_OnTriggerEnterEvent;
		int clamp1Index = 0;
		int clamp1Count = clampPair1Animators.Length;
		while (clamp1Index < clamp1Count) {
			// Keeps a detached clamp in its released pose if its object is disabled and
			// re-enabled.
			clampPair1Animators[clamp1Index].keepAnimatorStateOnDisable = true;
			clamp1Index++;
		}
		int clamp2Index = 0;
		int clamp2Count = clampPair2Animators.Length;
		while (clamp2Index < clamp2Count) {
			clampPair2Animators[clamp2Index].keepAnimatorStateOnDisable = true;
			clamp2Index++;
		}
		int clamp3Index = 0;
		int clamp3Count = clampPair3Animators.Length;
		while (clamp3Index < clamp3Count) {
			clampPair3Animators[clamp3Index].keepAnimatorStateOnDisable = true;
			clamp3Index++;
		}
		int colliderIndex = 0;
		int colliderCount = stepBlockingColliders.Length;
		while (colliderIndex < colliderCount) {
			// Blocking colliders stay off until retraction turns them on.
			stepBlockingColliders[colliderIndex].SetActive(false);
			colliderIndex++;
		}
		for (int i = 0; i < _randomRotations.Length; i++) {
			_randomRotations[i] = new Vector3(Random.Range(-90f, 90f), Random.Range(-90f, 90f), Random.Range(-90f, 90f));
		}
		InitSteps();
	}

	/// <summary>
	/// Builds _steps holder by holder: each renderer gets a cloned material, its rest local
	/// position and a random push direction. Delays then grow outward from the holder's centre,
	/// restarting at 0 for every holder, so all holders animate in parallel.
	/// </summary>
	private void InitSteps() {
		_steps = new List<Step>();
		List<Step> holderSteps = new List<Step>();
		foreach (Transform parent in stepHolders) {
			Renderer[] renderers = parent.GetComponentsInChildren<Renderer>();
			Vector3 center = Vector3.zero;
			foreach (Renderer renderer in renderers) {
				Step step = new Step();
				holderSteps.Add(step);
				step.renderer = renderer;
				step.transform = step.renderer.transform;
				step.material = new Material(step.renderer.sharedMaterial);
				step.renderer.sharedMaterial = step.material;
				step.startPosition = step.transform.localPosition;
				step.direction = Random.onUnitSphere;
				center += step.transform.position;
			}
			// Guards against division by zero for a holder with no renderers.
			if (holderSteps.Count > 0) {
				center /= holderSteps.Count;
			}
			foreach (Step step in holderSteps) {
				step.sqrDistance = Vector3.SqrMagnitude(step.transform.position - center);
			}
			holderSteps.Sort((Step x, Step y) => x.sqrDistance.CompareTo(y.sqrDistance));
			float nextDelay = 0f;
			foreach (Step step in holderSteps) {
				step.delay = nextDelay;
				nextDelay += animationOffset * Random.Range(0.8f, 1.25f);
			}
			_steps.AddRange(holderSteps);
			// holderSteps is reused, so clearing it keeps the next holder's centre and delays
			// based on its own steps only.
			holderSteps.Clear();
		}
	}

	/// <summary>
	/// Shared by both trigger sources; the flag makes retraction start at most once, and it
	/// requires the player to carry an orb and have a key following.
	/// </summary>
	private void CollisionEvents_OnTriggerEnterEvent(Collider coll) {
		if (bridgeRetractActivated) {
			return;
		}
		if (coll == Globals.player.collider 
		    && Globals.player.GetKeyFollowingPlayer() != null 
		    && Globals.player.GetCarriedOrb() != null) {
			
			RetractBridge();
		}
	}
	
	private void RetractBridge() {
		SetRetractingState();
	}

	public void SetLoad_Finished() {
		SetLoad_BridgeRetracted();
		base.transform.position = targetTransform.position;
		// Slerp at t = 1 yields startRot turned 30° about Y, the same pose FixedUpdate ends on, so
		// a loaded game matches a played one.
		Quaternion finalRotation = Quaternion.Slerp(startRot, startRot * Quaternion.Euler(0f, 30f, 0f), 1f);
		base.transform.rotation = finalRotation;
		upDoor.enabled = false;
	}

	/// <summary>
	/// Steps snap to stepScaleTarget, but _state stays Idle, so Update neither animates nor spins
	/// them afterwards.
	/// </summary>
	public void SetLoad_BridgeRetracted() {
		bridgeRetractActivated = true;
		int i = 0;
		int colliderCount = stepBlockingColliders.Length;
		while (i < colliderCount) {
			stepBlockingColliders[i].SetActive(true);
			i++;
		}
		bridgeRetractTimer = 1.5f;
		foreach (Step step in _steps) {
			step.transform.localScale = stepScaleTarget;
		}
	}

	private void SwitchHit() {
		switchedActivatedCounter++;
		// Equality rather than >= fires once; with 2+2+2 switches, the sixth hit starts the move.
		if (switchedActivatedCounter == bulletSwitches_pair1.Length + bulletSwitches_pair2.Length+ bulletSwitches_pair3.Length) {
			isMoving = true;
			timer = -1.5f;
			Globals.player.SetForcedCustomMovingGround(movingGround);
			bulletField1.TurnOff();
			bulletField2.TurnOff();
			bulletField3.TurnOff();
			if (moveRumble != null) {
				RumbleManager.Rumble(moveRumble, base.gameObject);
			}
			Audio.Play(audActivate, this);
			UniverseEvent.Trigger(evtActivate, this, "evtActivate");
		}
	}

	private void OnSwitchesActivatedPair1() {
		switchedActivatedCounter_Pair1++;
		// The whole group must be hit before its switches are destroyed and its clamps released;
		// each clamp plays its own release sound.
		if (switchedActivatedCounter_Pair1 == bulletSwitches_pair1.Length) {
			for (int i = 0; i < bulletSwitches_pair1.Length; i++) {
				bulletSwitches_pair1[i].StartDestroy();
			}
			int j = 0;
			int clampCount = clampPair1Animators.Length;
			while (j < clampCount) {
				clampPair1Animators[j].SetTrigger(animDetach);
				Audio.PlayAtTransform(audClampRelease, clampPair1Animators[j].transform, this);
				j++;
			}
		}
		Audio.PlayAtTransform(audSwitches[switchedActivatedCounter], bulletField1.transform, this);
		SwitchHit();
	}	
	
	private void OnSwitchesActivatedPair2() {
		switchedActivatedCounter_Pair2++;
		if (switchedActivatedCounter_Pair2 == bulletSwitches_pair2.Length) {
			for (int i = 0; i < bulletSwitches_pair2.Length; i++) {
				bulletSwitches_pair2[i].StartDestroy();
			}
			int j = 0;
			int clampCount = clampPair2Animators.Length;
			while (j < clampCount) {
				clampPair2Animators[j].SetTrigger(animDetach);
				Audio.PlayAtTransform(audClampRelease, clampPair2Animators[j].transform, this);
				j++;
			}
		}
		Audio.PlayAtTransform(audSwitches[switchedActivatedCounter], bulletField2.transform, this);
		SwitchHit();
	}	
	
	private void OnSwitchesActivatedPair3() {
		switchedActivatedCounter_Pair3++;
		if (switchedActivatedCounter_Pair3 == bulletSwitches_pair3.Length) {
			for (int i = 0; i < bulletSwitches_pair3.Length; i++) {
				bulletSwitches_pair3[i].StartDestroy();
			}
			int j = 0;
			int clampCount = clampPair3Animators.Length;
			while (j < clampCount) {
				clampPair3Animators[j].SetTrigger(animDetach);
				Audio.PlayAtTransform(audClampRelease, clampPair3Animators[j].transform, this);
				j++;
			}
		}
		Audio.PlayAtTransform(audSwitches[switchedActivatedCounter], bulletField3.transform, this);
		SwitchHit();
	}

	private void FixedUpdate() {
		// Polled every physics step; the flag stops a second retraction once the trigger or this
		// path has started one.
		if (unlockAbility_Generic.GetState() == UnlockAbility_Generic.MyState.clawUp && !bridgeRetractActivated) {
			RetractBridge();
		}
		if (isMoving) {
			float prevTimer = timer;
			timer += Time.fixedDeltaTime;
			// Shakes on the single step where timer crosses zero, i.e. when motion begins after
			// the lead-in.
			if (prevTimer < 0f && timer >= 0f) {
				CameraShakeManager.Shake(cameraShake);
			}
			// Example: moveTime 6 and timer 3 give 0.5 before the curve reshapes it.
			float moveFrac = Mathf.InverseLerp(0f, moveTime, timer);
			moveFrac = moveCurve.Evaluate(moveFrac);
			Vector3 newPosition = Vector3.Lerp(startPos, targetTransform.position, moveFrac);
			myRigidBody.MovePosition(newPosition);
			Quaternion newRotation = Quaternion.Slerp(startRot, startRot * Quaternion.Euler(0f, 30f, 0f), moveFrac);
			myRigidBody.MoveRotation(newRotation);
			// Velocity is the displacement since the previous physics step, given to movingGround
			// for whatever it carries.
			movingGround.velocity = (myRigidBody.transform.position - prevPos) / Time.fixedDeltaTime;
			// Completion requires moveCurve to reach 1 at its end; a curve ending below 1 would
			// keep the move running.
			if (moveFrac >= 1f) {
				isMoving = false;
				Globals.player.SetForcedCustomMovingGround(null);
				if (attachRumble != null) {
					RumbleManager.Rumble(attachRumble, base.gameObject);
				}
				CameraShakeManager.Shake(cameraShake_impact);
				upDoor.enabled = false;
			}
		}
		// Updated every step, even while idle, so the first moving step measures displacement from
		// the real resting position.
		prevPos = myRigidBody.transform.position;
	}
	
	private void Update() {
		_stateTimer += Time.deltaTime;
		switch (_state) {
			case State.Retracting:
				if(!hasPlayedAudSunStairs) {
					// Plays once, at whichever of the first two step holders is nearer the player.
					Audio.PlayAtPos(audSunStairs, ClosestStair(), this);
					hasPlayedAudSunStairs = true;
				}
				// AnimateSteps is the left operand, so it runs every frame; the state completes
				// only when all steps are finished and at least openDuration has passed since
				// retraction began.
				if(AnimateSteps(Vector3.one, stepScaleTarget) && _stateTimer >= openDuration) {
					SetCompleteState();
				}
				
				break;
			
			case State.Complete:
				RotateSteps();
				break;
			
			case State.Idle:
				break;
			
			default:
				throw new ArgumentOutOfRangeException();
		}
	}
	
	private void SetRetractingState() {
		// Zeroing each step's time restarts its animation from the beginning.
		ResetStepsAnimationState();
		
		bridgeRetractActivated = true;
		int i = 0;
		int colliderCount = stepBlockingColliders.Length;
		while (i < colliderCount) {
			stepBlockingColliders[i].SetActive(true);
			i++;
		}
		
		_stateTimer = 0f;
		_state = State.Retracting;
	}
	
	private void SetCompleteState() {
		_stateTimer = 0f;
		_state = State.Complete;
	}
	
	private void ResetStepsAnimationState() {
		foreach (Step step in _steps) {
			step.animationTime = 0f;
			step.animationComplete = false;
		}
	}
	
	/// <summary>
	/// Advances every step whose delay has passed and returns true only when each has exceeded both
	/// openDuration and blinkDuration; with openDuration 2 and blinkDuration 1.5, a step finishes 2
	/// s after its delay.
	/// </summary>
	private bool AnimateSteps(Vector3 startScale, Vector3 endScale) {
		bool isAllComplete = true;
		
		int index = -1;
		foreach (Step step in _steps) {
			// The index advances before the delay check, so each step keeps the same rotation
			// entry whether or not it is active yet.
			index = (index + 1) % _randomRotations.Length;
			
			if(_stateTimer < step.delay) {
				isAllComplete = false;
				continue;
			}
			
			step.animationTime += Time.deltaTime;
			
			float time = Mathf.Clamp01(step.animationTime / openDuration);
			// Spin rate starts near rotationKickSpeed, shaped by scaleWidthCurve, and blends to
			// rotationSpeed as time reaches 1; it applies before the completion check, so finished
			// steps keep spinning.
			float rotationSpeedModifier = Mathf.LerpUnclamped(0f, rotationKickSpeed, scaleWidthCurve.Evaluate(time));
			step.transform.localRotation = Quaternion.Euler(_randomRotations[index] * (Time.deltaTime * Mathf.Lerp(rotationSpeedModifier, rotationSpeed, time))) * step.transform.localRotation;
			
			if(step.animationComplete) {
				continue;
			}
			
			if(step.animationTime <= openDuration) {
				float factor = scaleCurve.Evaluate(time);
				
				Vector3 position = step.direction * (positionCurve.Evaluate(time) * positionOffset);
				step.transform.localPosition = step.startPosition + position;
				
				// Width (z) follows scaleWidthCurve while x and y follow scaleCurve, so depth and
				// height can ease differently.
				step.transform.localScale = new Vector3(
					Mathf.LerpUnclamped(startScale.x, endScale.x, factor),
					Mathf.LerpUnclamped(startScale.y, endScale.y, factor),
					Mathf.LerpUnclamped(startScale.z, endScale.z, scaleWidthCurve.Evaluate(time))
				);
			}
			
			if(step.animationTime <= blinkDuration) {
				float val = blinkCurve.Evaluate(step.animationTime / blinkDuration);
				// Emission is one minus the blink curve value.
				step.material.SetFloat(Emission, 1f - val);
			}
			
			// Snaps position, scale and emission to exact final values so curve endpoints can't
			// leave residual offsets.
			if(step.animationTime > openDuration && step.animationTime > blinkDuration) {
				step.animationComplete = true;
				step.transform.localPosition = step.startPosition;
				step.transform.localScale = endScale;
				step.material.SetFloat(Emission, 0f);
			} else {
				isAllComplete = false;
			}
		}
		
		return isAllComplete;
	}
	
	/// <summary>
	/// Builds the 12 per-frame rotations once, then applies them round-robin starting at index 0,
	/// matching the assignment AnimateSteps used, so each step keeps spinning about the same axis.
	/// </summary>
	private void RotateSteps() {
		int i = 0;
		for (; i < _deltaRotations.Length; i++) {
			_deltaRotations[i] = Quaternion.Euler(_randomRotations[i] * (rotationSpeed * Time.deltaTime));
		}
		
		i = 0;
		foreach (Step step in _steps) {
			step.transform.localRotation = _deltaRotations[i] * step.transform.localRotation;
			i = (i + 1) % _deltaRotations.Length;
		}
	}

	/// <summary>
	/// Reads only the first two holders, so stepHolders needs at least two; on a tie the second
	/// holder wins.
	/// </summary>
	Vector3 ClosestStair() {
		float distance1 = Vector3.Distance(Globals.player.transform.position, stepHolders[0].position);
		float distance2 = Vector3.Distance(Globals.player.transform.position, stepHolders[1].position);
		Vector3 closeStair;
		if (distance1 < distance2) {
			closeStair = stepHolders[0].position;
		} else {
			closeStair = stepHolders[1].position;
		}
		return closeStair;
	}
}
