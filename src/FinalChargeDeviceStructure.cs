/*
 * Raises a ring platform with its slopes, edge rings and pillars out of the ground when the player
 * arrives, then drives a center piston upward while the final charge device is charging, ending
 * with the player frozen. A small state machine moves from Hidden to WaitingForPlayer on a trigger
 * entry, to Active on a distance check, and to Complete when the piston reaches the top. Start
 * treats each part's placed scene position as its end point and sinks the part by the platform's
 * offset. Motion runs as closures queued in two lists, one ticked in FixedUpdate and one in
 * Update. Each closure returns true when it has finished and is then dropped.
 */
using System;
using System.Collections.Generic;
using BitCode;
using UnityEngine;
using Gameplay;
using Random = UnityEngine.Random;

public class FinalChargeDeviceStructure : MonoBehaviour
{
	/// <summary>
	/// States only move forward. The trigger moves Hidden to WaitingForPlayer, the distance check
	/// moves it to Active, and the piston reaching its top moves it to Complete.
	/// </summary>
	private enum State { Hidden, WaitingForPlayer, Active, Complete }

	public event Action OnActivate;
	public event Action OnComplete;

	[SerializeField] private CollisionEvents activateTrigger;
	[SerializeField] private FinalChargeDevice finalChargeDevice;

	/// <summary>
	/// This is compared against the DistanceFlat result between this object and the player, and is
	/// checked every physics tick while waiting.
	/// </summary>
	[SerializeField] private float wakeUpDistance = 28f; 
	[Space(5f)]
	[Header("PLATFORM")]
	[Space(10f)]
	[SerializeField] private Rigidbody outerRingPlatform;
	[SerializeField] private Transform platformBeginning;
	public Transform lookOutCamToMoveWhenActivated;
	/// <summary>
	/// This duration is shared by the platform, the slopes, the edge rings and the pillars, so all
	/// of them finish after the same run time once their own delay has passed.
	/// </summary>
	[SerializeField] private float platformRaiseDuration = 4f;
	[SerializeField] private AnimationCurve platformRaiseCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	[Space(5f)]
	[Header("SLOPES")]
	[Space(10f)]
	[SerializeField] private Rigidbody[] slopes;
	/// <summary>
	/// Each slope starts with a negative time of minus a random value up to slopeOffset, minus this
	/// delay. Because frac is clamped to zero, the slope holds at its start until that time climbs
	/// past zero.
	/// </summary>
	[SerializeField, Min(0f)] private float slopeDelay;
	[SerializeField, Min(0f)] private float slopeOffset = .5f;

	[Space(5f)]
	[Header("EDGE RINGS")]
	[Space(10f)]
	[SerializeField] private Rigidbody[] edgeRings;
	[SerializeField, Min(0f)] private float edgeRingDelay;
	[SerializeField, Min(0f)] private float edgeRingOffset = .5f;

	[Space(5f)]
	[Header("EDGE PILLARS")]
	[Space(10f)]
	[SerializeField] private Rigidbody[] edgePillars;
	[SerializeField, Min(0f)] private float edgePillarDelay;
	[SerializeField, Min(0f)] private float edgePillarOffset = .5f;

	[Space(5f)]
	[Header("SHAKE LOOSE PARTS")]
	[Space(10f)]
	[SerializeField, Min(0f)] private float shakeDuration = .5f;
	[SerializeField, Min(0f)] private float shakeAmount = .02f;
	/// <summary>
	/// This value multiplies elapsed seconds inside Mathf.Sin, so it acts in radians per second.
	/// The default of 40 gives about 6.4 oscillations per second.
	/// </summary>
	[SerializeField, Min(0f)] private float shakeFrequency = 40f;

	[Space(5f)]
	[Header("CENTER PISTON")]
	[Space(10f)]
	[SerializeField] private Rigidbody centerPiston;
	[SerializeField] private MovingGround pistonMovingGround;
	[SerializeField] private Collider pistonWallCollider;
	[SerializeField] private Transform pistonBeginning;
	[SerializeField] private float pistonRaiseDuration = 7f;
	[SerializeField] private AnimationCurve pistonRaiseCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	/// <summary>
	/// This is how fast the piston's time velocity ramps toward +1 while charging or toward
	/// -pistonMaxDropSpeed when released. Zero or less makes the change instant.
	/// </summary>
	[SerializeField, Min(0f)] private float pistonAcceleration = 1f;
	/// <summary>
	/// This is the most negative time velocity. With 2, the piston can fall back through its curve
	/// up to twice as fast as it rises.
	/// </summary>
	[SerializeField, Min(0f)] private float pistonMaxDropSpeed = 2f;

	[Space]
	[SerializeField, Min(0f)] private float pistonShakeAmount = .05f;
	[SerializeField, Min(0f)] private float pistonShakeFrequency = 5f;
	[SerializeField, Min(0f)] private float pistonShakeDuration = .7f;

	[Space(5f)]
	[Header("AUDIO")]
	[Space(10f)]
	public AudioSourceController audEmerge;
	public AudioSourceController audPlayerMorph;
	public AudioSourceController audInitiateFromBottom;
	public AudioSourceController audHitBottom;
	public AudioSourceController audDescend;
	[Space]
	public AudioSourceController snapshotEndOfGame;

	[Space(5f)]
	[Header("COLLIDERS")]
	[Space(10f)]
	[SerializeField] private Collider[] collidersToToggle;

	[Space(5f)]
	[Header("CAMERA")]
	[Space(10f)]
	[SerializeField] private CameraShake.CameraShakeSettingsImpulse cameraShake;
	[Space]
	[SerializeField] private CameraBlendBoxTranslateFromPivot cameraBlendPivot1;
	[SerializeField] private CameraBlendBoxTranslateFromPivot cameraBlendPivot2;
	[SerializeField] private Transform customCameraPivot;

	[Space(5f)]
	[Header("PLAYER WALK")]
	[Space(10f)]
	[SerializeField] private PlayerWalkTrigger playerWalkTrigger;
	[SerializeField] private float walkScaleWhenRaising = .3f;
	[SerializeField] private float walkScaleOtherwise = .75f;
	[SerializeField] private LookAt lookAtTrigger;

	[Space(5f)]
	[Header("PARTICLE FX")]
	[Space(10f)]
	[SerializeField] private ParticleSystem[] raisePlatformParticles;
	[SerializeField] private ParticleSystem[] pistonStartParticles;
	[SerializeField, Tooltip("These are triggered when the piston begins moving, and stopped when the piston stops moving.")] private ParticleSystem[] pistonSlideParticles;
	[SerializeField] private ParticleSystem[] pistonRaisedParticles;

	[Space(5f)]
	[Header("RUMBLE")]
	[Space(10f)]
	[SerializeField] private RumbleSettings activateRumble;
	[SerializeField] private RumbleSettings pistonMoveRumble; 
	[SerializeField] private RumbleSettings pistonShakeRumble;

	[Space(5f)]
	[Header("LOAD")]
	[Space(10f)]
	[SerializeField] private StateLoader_Transversium_00BirthCanyon stateLoader;
	[SerializeField]private GuidReference stateLoaderFirstDoor_ref;

	[Space(5f)]
	[Header("CLIFF HARNESS")]
	[Space(10f)]
	[SerializeField] private SuperJumpButton jumpButtonToDisableCliffHarness;
	[SerializeField] private GameObject cliffHarness;

	[Space(5f)]
	[Header("RENDERING")]
	[Space(10f)]
	[SerializeField]public GuidReference lightingVolume;
	public Transform lightingVolumeAnchor;

	/// <summary>
	/// Only FixedUpdate, the trigger handler and LoadTwoLifts read this field.
	/// </summary>
	private State _state;
	/// <summary>
	/// _isRaisingPlatform drives the walk-speed target. _isMovingPiston keeps FixedUpdate from
	/// queuing a second piston animation while one is running.
	/// </summary>
	private bool _isRaisingPlatform, _isMovingPiston;
	private Vector3 _platformStartPosition, _platformEndPosition, _pistonStartPosition, _pistonEndPosition;
	private Vector3[] _slopeStartPositions, _slopeEndPositions;
	private Vector3[] _edgeRingStartPositions, _edgeRingEndPositions;
	private Vector3[] _edgePillarStartPositions, _edgePillarEndPositions;
	/// <summary>
	/// One modifier instance is shared by both blend pivots, so the zoom written by
	/// ZoomCameraAnimation reaches both of them.
	/// </summary>
	private ExternalCameraBlendBoxModifier _blendBoxModifier;
	private bool _useCustomCamera;
	private float _customCameraFrac;
	public Vector3 lightingVolumeOffset;
	private StateLoader_Transversium_01FirstDoor stateLoaderFirstDoor;
	private bool twoLiftsLoaded;

	/// <summary>
	/// Each entry is a closure that advances one animation by a fixed step and returns true when
	/// done. These run in FixedUpdate, so rigidbody moves stay in physics steps.
	/// </summary>
	private readonly List<Func<bool>> _fixedAnimations = new();
	/// <summary>
	/// These entries are ticked in Update with Time.deltaTime. Only the camera zoom uses this list.
	/// </summary>
	private readonly List<Func<bool>> _animations = new();

	
	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start()
	{
		// The offset is captured once here, and Update then keeps the volume at the same offset
		// from the anchor as the anchor moves.
		if (lightingVolume != null && lightingVolumeAnchor)
		{
			if (lightingVolume.gameObject != null && lightingVolume.gameObject)
			{
				// offset to maintain original position
				lightingVolumeOffset = lightingVolumeAnchor.position - lightingVolume.gameObject.transform.position;
			}
		}
		
		// look at off at start
		lookAtTrigger.DeactivateLookAt();

		// Subscriptions are made here and removed in OnDestroy, so both sources must be assigned
		// or Start throws.
		activateTrigger.OnTriggerEnterEvent += SetWaitingForPlayer;
		jumpButtonToDisableCliffHarness.activated += DisableCliffHarness;

		// The placed scene positions are the raised end poses. diff is the vector from the raised
		// platform down to platformBeginning, and every other part is sunk by that same vector.
		_platformStartPosition = platformBeginning.position;
		_platformEndPosition = outerRingPlatform.transform.position;
		var diff = _platformStartPosition - _platformEndPosition;

		_pistonStartPosition = pistonBeginning.position;
		_pistonEndPosition = centerPiston.transform.position;
		// This puts the piston as far below pistonBeginning as the platform sits below its end.
		// MovePlatformAnimation recomputes the same start point.
		centerPiston.transform.position = _pistonStartPosition + diff;
		pistonWallCollider.enabled = false;

		outerRingPlatform.transform.position = _platformStartPosition;
		pistonMovingGround.SetRigidBody(centerPiston);

		_slopeStartPositions = new Vector3[slopes.Length];
		_slopeEndPositions = new Vector3[slopes.Length];

		for (int i = 0; i < slopes.Length; i++)
		{
			_slopeEndPositions[i] = slopes[i].transform.position;
			_slopeStartPositions[i] = _slopeEndPositions[i] + diff;
			slopes[i].transform.position = _slopeStartPositions[i];
		}

		_edgeRingStartPositions = new Vector3[edgeRings.Length];
		_edgeRingEndPositions = new Vector3[edgeRings.Length];

		for (int i = 0; i < edgeRings.Length; i++)
		{
			_edgeRingEndPositions[i] = edgeRings[i].transform.position;
			// Edge rings start one extra world unit lower than the other parts, so they travel one
			// unit further over the same duration.
			_edgeRingStartPositions[i] = _edgeRingEndPositions[i] + diff + Vector3.down;
			edgeRings[i].transform.position = _edgeRingStartPositions[i];
		}

		_edgePillarStartPositions = new Vector3[edgePillars.Length];
		_edgePillarEndPositions = new Vector3[edgePillars.Length];

		for (int i = 0; i < edgePillars.Length; i++)
		{
			_edgePillarEndPositions[i] = edgePillars[i].transform.position;
			_edgePillarStartPositions[i] = _edgePillarEndPositions[i] + diff;
			edgePillars[i].transform.position = _edgePillarStartPositions[i];
		}

		// These colliders stay off while the structure is hidden and are switched back on in
		// SetActive.
		foreach (var collider in collidersToToggle)
		{
			collider.enabled = false;
		}

		// The modifier is added at runtime so one shared instance can be registered on both
		// pivots.
		_blendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		cameraBlendPivot1.AddExternalModifier(_blendBoxModifier);
		cameraBlendPivot2.AddExternalModifier(_blendBoxModifier);

		SetHidden();
	}

	private void OnDestroy()
	{
		activateTrigger.OnTriggerEnterEvent -= SetWaitingForPlayer;
		jumpButtonToDisableCliffHarness.activated -= DisableCliffHarness;
	}

	private void DisableCliffHarness()
	{
		cliffHarness.SetActive(false);
	}

	private void FixedUpdate()
	{
		switch (_state)
		{
			case State.WaitingForPlayer:
				WaitingForPlayer();
				break;
			case State.Active:
				// MovePistonAnimation is called on every charging tick, but it returns at once
				// while an earlier piston run is still active.
				if(finalChargeDevice.isCharging)
				{
					MovePistonAnimation();
				}
				break;
			case State.Hidden:
				break;
			case State.Complete:
				break;
		}

		// When an animation finishes it is removed, and i is stepped back so the entry that shifts
		// into slot i is not skipped. An animation queued during this loop is appended and runs in
		// the same tick.
		for (int i = 0; i < _fixedAnimations.Count; i++)
		{
			if (_fixedAnimations[i].Invoke())
			{
				_fixedAnimations.RemoveAt(i);
				i--;
			}
		}
	}

	private void Update()
	{
		for (int i = 0; i < _animations.Count; i++)
		{
			if (_animations[i].Invoke())
			{
				_animations.RemoveAt(i);
				i--;
			}
		}
		
		AdjustPlayerWalk();

		UpdateCustomCamera();

		if (lightingVolume != null && lightingVolumeAnchor)
		{
			var l = lightingVolume.gameObject;
			if (l != null && l)
			{
				lightingVolume.gameObject.transform.position = lightingVolumeAnchor.position - lightingVolumeOffset;
			}
		}
		
		// This runs every frame but does its work at most once, after the structure has left
		// Hidden.
		LoadTwoLifts();

	}

	void LoadTwoLifts()
	{
		if (_state == State.Hidden)
		{
			return;
		}
		
		// The flag makes the scene-state load a one-shot. A missing referenced object keeps this
		// check returning until the object appears.
		if (twoLiftsLoaded || stateLoaderFirstDoor_ref.gameObject == null)
		{
			return;
		}

		// The component is cached on the first call and the method returns, so the beetle check
		// starts on the next frame.
		if (stateLoaderFirstDoor == null)
		{
			stateLoaderFirstDoor = stateLoaderFirstDoor_ref.gameObject.GetComponent<StateLoader_Transversium_01FirstDoor>();
			return;
		}

		// The load waits until the referenced loader's slopeBeetle is active in the hierarchy.
		if (!stateLoaderFirstDoor.slopeBeetle.gameObject.activeInHierarchy)
		{
			return;
		}

		stateLoaderFirstDoor.LoadSceneState(StateLoader_Transversium_01FirstDoor.MyState.beetleJumped);
		twoLiftsLoaded = true;

	}

	/// <summary>
	/// This runs in every state and eases slowWalkScale toward its target. At 0.25 per second,
	/// going from 0.75 to 0.3 takes 1.8 s. Returning at 0.15 per second takes 3 s.
	/// </summary>
	private void AdjustPlayerWalk()
	{
		if (_isRaisingPlatform)
		{
			playerWalkTrigger.slowWalkScale = Mathf.MoveTowards(playerWalkTrigger.slowWalkScale, walkScaleWhenRaising, Time.deltaTime * .25f);
		}
		else
		{
			playerWalkTrigger.slowWalkScale = Mathf.MoveTowards(playerWalkTrigger.slowWalkScale, walkScaleOtherwise, Time.deltaTime * .15f);
		}
	}

	private void UpdateCustomCamera()
	{
		if (!_useCustomCamera)
		{
			return;
		}

		// The fraction ramps from 0 to 1 over three seconds, so the pivot drifts gradually from
		// the player toward the device.
		_customCameraFrac = Mathf.MoveTowards(_customCameraFrac, 1f, Time.deltaTime / 3f);

		var playerPos = Globals.player.transform.position;
		var targetPos = finalChargeDevice.transform.position;
		var diff = targetPos - playerPos;

		// The target is limited to 40 units from the player along the same direction.
		if (diff.magnitude > 40f)
		{
			targetPos = Globals.player.transform.position + (diff.normalized * 40f);
		}

		// The target is also limited to 15 units ahead in z. For example, if the device is 100
		// units ahead along z, it is first cut to 40, then to 15, so at full fraction the pivot
		// sits 0.4 × 15 = 6 units ahead.
		if (targetPos.z - playerPos.z > 15f)
		{
			targetPos.z = playerPos.z + 15f;
		}

		customCameraPivot.position = Vector3.Lerp(playerPos, targetPos, .4f * _customCameraFrac);
	}

	private void SetHidden()
	{
		finalChargeDevice.gameObject.SetActive(false);
		Globals.player.RemoveStompable(finalChargeDevice);
		_state = State.Hidden;
	}

	/// <summary>
	/// Only the player's collider entering while Hidden counts. Later entries and other colliders
	/// are ignored.
	/// </summary>
	private void SetWaitingForPlayer(Collider coll)
	{
		if (coll == Globals.player.collider && _state == State.Hidden)
		{
			lookAtTrigger.gameObject.SetActive(true);
			stateLoader.LoadSceneState(StateLoader_Transversium_00BirthCanyon.MyState.slopesCompleted);
			_state = State.WaitingForPlayer;
		}
	}

	private void WaitingForPlayer()
	{
		// Once SetActive changes the state, this method is no longer called, so the camera
		// translate and the activation each happen once.
		if (Vector3Extensions.DistanceFlat(transform.position, Globals.player.transform.position) < this.wakeUpDistance)
		{
			lookOutCamToMoveWhenActivated.Translate(Vector3.right * 100f, Space.World);	
			SetActive();
		}
	}

	/// <summary>
	/// This queues all raise animations and the zoom before anything moves, hands the camera to the
	/// custom pivot, and shows the device. The state becomes Active only after OnActivate has run.
	/// </summary>
	private void SetActive()
	{
		MovePlatformAnimation();
		MoveSlopesAnimation();
		MoveEdgeRingsAnimation();
		MoveEdgePillarsAnimation();
		ZoomCameraAnimation();

		if (activateRumble != null)
		{
			RumbleManager.Rumble(activateRumble, gameObject);
		}

		// The custom pivot starts at the player so the camera target does not jump.
		// UpdateCustomCamera then pulls it toward the device.
		CameraShake.CameraShakeManager.Shake(cameraShake);

		_useCustomCamera = true;
		customCameraPivot.position = Globals.player.transform.position;
		Globals.cameraScript.SetCameraTarget(customCameraPivot);

		finalChargeDevice.gameObject.SetActive(true);

		foreach (var collider in collidersToToggle)
		{
			collider.enabled = true;
		}

		foreach (var particles in raisePlatformParticles)
		{
			particles.Play(true);
		}

		if (lightingVolume != null)
		{
			var l = lightingVolume.gameObject;
			if (l != null && l)
			{
				lightingVolume.gameObject.SetActive(true);
			}	
		}
		
		OnActivate?.Invoke();		

		_state = State.Active;
	}

	/// <summary>
	/// This stops the charge loop, freezes the player, its physics and input, and sets the state to
	/// Complete so FixedUpdate stops starting piston runs. OnComplete fires last.
	/// </summary>
	private void SetComplete()
	{
		foreach (var particles in pistonRaisedParticles)
		{
			particles.Play(true);
		}

		Audio.Play(audPlayerMorph, this);
		Audio.Play(snapshotEndOfGame, this);
		Audio.Stop(finalChargeDevice.audChargeLoop, finalChargeDevice);
		Globals.player.RemoveStompable(finalChargeDevice);
		Globals.player.Freeze();
		Globals.player.FreezePhysics();
		PlayerInput.inputFrozen = true;

		_state = State.Complete;

		OnComplete?.Invoke();
	}

	private void MovePlatformAnimation()
	{
		float time = 0f;

		_isRaisingPlatform = true;
		lookAtTrigger.ActivateLookAt();

		// pistonStart equals _pistonStartPosition plus diff, and pistonEnd equals pistonStart
		// minus diff, which is pistonBeginning. The piston therefore rides up with the platform
		// and lands where MovePistonAnimation starts from.
		var pistonOffset = _pistonStartPosition - _platformEndPosition;
		var pistonStart = _platformStartPosition + pistonOffset;
		var pistonEnd = pistonStart + (_platformEndPosition - _platformStartPosition);

		outerRingPlatform.transform.position = _platformStartPosition;
		centerPiston.transform.position = pistonStart;

		Audio.Play(audEmerge, this);

		bool Animate()
		{
			time += Time.fixedDeltaTime;

			var frac = Mathf.Clamp01(time / platformRaiseDuration);
			var weight = platformRaiseCurve.Evaluate(frac);

			outerRingPlatform.MovePosition(Vector3.LerpUnclamped(_platformStartPosition, _platformEndPosition, weight));
			centerPiston.MovePosition(Vector3.LerpUnclamped(pistonStart, pistonEnd, weight));

			// The final tick snaps both bodies to their exact end poses, in case the curve's value
			// at 1 is not exactly 1.
			if (time >= platformRaiseDuration)
			{
				_isRaisingPlatform = false;
				outerRingPlatform.MovePosition(_platformEndPosition);
				centerPiston.MovePosition(pistonEnd);
				return true;
			}

			return false;
		}

		_fixedAnimations.Add(Animate);
	}

	private void MoveSlopesAnimation()
	{
		float[] times = new float[slopes.Length];

		for (int i = 0; i < times.Length; i++)
		{
			times[i] = -Random.Range(0f, slopeOffset) - slopeDelay;
		}

		for (int i = 0; i < slopes.Length; i++)
		{
			slopes[i].transform.position = _slopeStartPositions[i];
		}

		// Each slope stops advancing once its time reaches the duration. Because of the continue,
		// its shake is queued exactly once. An empty array returns true on the first tick.
		bool Animate()
		{
			bool allComplete = true;
			
			for (int i = 0; i < slopes.Length; i++)
			{
				if (times[i] >= platformRaiseDuration)
				{
					continue;
				}
				
				times[i] += Time.fixedDeltaTime;
				var frac = Mathf.Clamp01(times[i] / platformRaiseDuration);
				var weight = platformRaiseCurve.Evaluate(frac);

				slopes[i].MovePosition(Vector3.LerpUnclamped(_slopeStartPositions[i], _slopeEndPositions[i], weight));

				// A slope that is still waiting behind a negative delay also keeps this animation
				// alive.
				if (times[i] < platformRaiseDuration)
				{
					allComplete = false;
				}
				else
				{
					ShakeRigidbodyAnimation(slopes[i]);
				}
			}

			return allComplete;
		}

		_fixedAnimations.Add(Animate);
	}

	private void MoveEdgeRingsAnimation()
	{
		float[] times = new float[edgeRings.Length];

		for (int i = 0; i < times.Length; i++)
		{
			times[i] = -Random.Range(0f, edgeRingOffset) - edgeRingDelay;
		}

		for (int i = 0; i < edgeRings.Length; i++)
		{
			edgeRings[i].transform.position = _edgeRingStartPositions[i];
		}

		// This follows the same scheme as the slopes: staggered negative start times, a clamped
		// curve, and one shake per ring on arrival.
		bool Animate()
		{
			bool allComplete = true;

			for (int i = 0; i < edgeRings.Length; i++)
			{
				if (times[i] >= platformRaiseDuration)
				{
					continue;
				}
				
				times[i] += Time.fixedDeltaTime;
				var frac = Mathf.Clamp01(times[i] / platformRaiseDuration);
				var weight = platformRaiseCurve.Evaluate(frac);

				edgeRings[i].MovePosition(Vector3.LerpUnclamped(_edgeRingStartPositions[i], _edgeRingEndPositions[i], weight));

				if (times[i] < platformRaiseDuration)
				{
					allComplete = false;
				}
				else
				{
					ShakeRigidbodyAnimation(edgeRings[i]);
				}
			}

			return allComplete;
		}

		_fixedAnimations.Add(Animate);
	}

	private void MoveEdgePillarsAnimation()
	{
		float[] times = new float[edgePillars.Length];

		for (int i = 0; i < times.Length; i++)
		{
			times[i] = -Random.Range(0f, edgePillarOffset) - edgePillarDelay;
		}

		for (int i = 0; i < edgePillars.Length; i++)
		{
			edgePillars[i].transform.position = _edgePillarStartPositions[i];
		}

		// This follows the same scheme as the slopes and rings, applied to the pillars.
		bool Animate()
		{
			bool allComplete = true;

			for (int i = 0; i < edgePillars.Length; i++)
			{
				if (times[i] >= platformRaiseDuration)
				{
					continue;
				}
				
				times[i] += Time.fixedDeltaTime;
				var frac = Mathf.Clamp01(times[i] / platformRaiseDuration);
				var weight = platformRaiseCurve.Evaluate(frac);

				edgePillars[i].MovePosition(Vector3.LerpUnclamped(_edgePillarStartPositions[i], _edgePillarEndPositions[i], weight));

				if (times[i] < platformRaiseDuration)
				{
					allComplete = false;
				}
				else
				{
					ShakeRigidbodyAnimation(edgePillars[i]);
				}
			}

			return allComplete;
		}

		_fixedAnimations.Add(Animate);
	}

	private void MovePistonAnimation()
	{
		if (_isMovingPiston)
		{
			return;
		}

		// time is curve time along pistonRaiseDuration and moves by timeVelocity, which can be
		// negative. warmUp counts charging time before the piston moves.
		float time = 0f;
		float warmUp = 0f;
		float timeVelocity = 0f;
		bool isRumbling = false;

		_isMovingPiston = true;
		pistonWallCollider.enabled = true;
		Globals.player.SetForcedCustomMovingGround(pistonMovingGround);

		foreach (var particle in pistonStartParticles)
		{
			particle.Play(true);
		}

		foreach (var particle in pistonSlideParticles)
		{
			particle.Play(true);
		}
		
		Audio.Play(audInitiateFromBottom, this);

		// While charging, timeVelocity climbs toward 1. While released, it falls toward
		// -pistonMaxDropSpeed. The run ends when time returns to 0 or reaches the duration, so a
		// fresh run always starts from the bottom.
		bool Animate()
		{
			// stall briefly at start
			if (warmUp < .15f)
			{
				if (finalChargeDevice.isCharging)
				{
					warmUp += Time.fixedDeltaTime;
					return false;
				}
				
				// player let go: curious, but who cares? flush it all I guess...
				_isMovingPiston = false;
				// During warm-up time is still 0, so this always disables the wall collider.
				pistonWallCollider.enabled = time > 0f;
				pistonMovingGround.velocity = Vector3.zero;
				Globals.player.SetForcedCustomMovingGround(null);

				foreach (var particle in pistonSlideParticles)
				{
					particle.Stop(true, ParticleSystemStopBehavior.StopEmitting);
				}
				
				return true;
			}

			if (finalChargeDevice.isCharging)
			{
				// With an acceleration of 1, the piston reaches full speed one second after
				// warm-up. At full speed it covers pistonRaiseDuration in that many seconds.
				timeVelocity = pistonAcceleration <= 0f ? 1f : Mathf.Min(1f, timeVelocity + pistonAcceleration * Time.fixedDeltaTime);
				if (!isRumbling)
				{
					if (pistonMoveRumble != null)
					{
						RumbleManager.Rumble(pistonMoveRumble, centerPiston.gameObject);
					}
					
					isRumbling = true;
				}
			}
			else
			{
				timeVelocity = pistonAcceleration <= 0f ? -pistonMaxDropSpeed : Mathf.Max(-pistonMaxDropSpeed, timeVelocity - pistonAcceleration * Time.fixedDeltaTime);
				if (isRumbling)
				{
					if (pistonMoveRumble != null)
					{
						RumbleManager.StopRumble(pistonMoveRumble, centerPiston.gameObject);
					}
					
					isRumbling = false;
				}

				if (!audDescend.isPlaying())
				{
					Audio.Play(audDescend, this);
				}
			}
			
			// For example, with a 7 s duration, releasing at the top with a drop speed of 2 brings
			// the piston down in roughly 3.5 s plus the ramp time.
			time += Time.fixedDeltaTime * timeVelocity;
			var frac = Mathf.Clamp01(time / pistonRaiseDuration);
			var weight = pistonRaiseCurve.Evaluate(frac);
			centerPiston.MovePosition(Vector3.LerpUnclamped(_pistonStartPosition, _pistonEndPosition, weight));
			pistonMovingGround.velocity = centerPiston.velocity;
			// The device charge follows the linear time fraction, not the curve weight, so it
			// reads 0.5 at half the duration whatever the curve shape is.
			finalChargeDevice.SetCharge(frac);

			if (time <= 0f)
			{
				Audio.Play(audHitBottom, this);
			}
			
			if (time <= 0f || time >= pistonRaiseDuration)
			{
				_isMovingPiston = false;
				// The wall collider stays on only when the run ended at the top. After a drop to
				// the bottom it is turned off.
				pistonWallCollider.enabled = time > 0f;
				pistonMovingGround.velocity = Vector3.zero;
				Globals.player.SetForcedCustomMovingGround(null);
				// The settle shake is queued at either end, and it is queued before SetComplete
				// runs.
				PistonShakeAnimation();

				foreach (var particle in pistonSlideParticles)
				{
					particle.Stop(true, ParticleSystemStopBehavior.StopEmitting);
				}

				if (time >= pistonRaiseDuration)
				{
					SetComplete();
				}

				if (pistonMoveRumble != null)
				{
					RumbleManager.StopRumble(pistonMoveRumble, centerPiston.gameObject);
				}
					
				isRumbling = false;

				Audio.Stop(audDescend, this);
				return true;
			}

			return false;
		}

		_fixedAnimations.Add(Animate);
	}

	private void PistonShakeAnimation()
	{
		float time = 0f;

		Globals.player.SetForcedCustomMovingGround(pistonMovingGround);

		// This is whichever end the piston stopped at, not only the lower one. The shake dips
		// below that point and then settles back.
		var bottom = centerPiston.position;

		if (pistonShakeRumble != null)
		{
			RumbleManager.Rumble(pistonShakeRumble, centerPiston.gameObject);
		}
		
		bool Animate()
		{
			time += Time.fixedDeltaTime;
			var frac = Mathf.Clamp01(time / pistonShakeDuration);
			// The dip follows a sine wave whose amplitude shrinks linearly to zero. With 0.05 and
			// halfway through, the peak is 0.025.
			var it = Mathf.Sin(time * pistonShakeFrequency) * pistonShakeAmount * (1f - frac);

			centerPiston.MovePosition(bottom + Vector3.down * it);
			pistonMovingGround.velocity = centerPiston.velocity;

			if (time >= pistonShakeDuration)
			{
				centerPiston.MovePosition(bottom);
				Globals.player.SetForcedCustomMovingGround(null);
				pistonMovingGround.velocity = Vector3.zero;
				return true;
			}

			return false;
		}

		_fixedAnimations.Add(Animate);
	}

	/// <summary>
	/// The rest position is captured when this is called. Each oscillation moves the body only
	/// downward from there, decays to zero, and finally snaps back to the exact position.
	/// </summary>
	private void ShakeRigidbodyAnimation(Rigidbody rb)
	{
		float time = 0f;
		var pos = rb.position;

		bool Animate()
		{
			time += Time.fixedDeltaTime;
			var frac = Mathf.Clamp01(time / shakeDuration);
			var it = Mathf.Sin(time * shakeFrequency) * shakeAmount * (1f - frac);

			rb.MovePosition(pos + Vector3.down * it);

			if (time >= shakeDuration)
			{
				rb.MovePosition(pos);
				return true;
			}

			return false;
		}

		_fixedAnimations.Add(Animate);
	}

	private void ZoomCameraAnimation()
	{
		float time = 0f;

		bool Animate()
		{
			time += Time.deltaTime;
			// The zoom ramps linearly from 0 to 0.5 over two seconds and then holds at 0.5, since
			// InverseLerp clamps.
			_blendBoxModifier.externalZoom = .5f * Mathf.InverseLerp(0f, 2f, time);
			return time >= 2f;
		}

		_animations.Add(Animate);
	}

	/// <summary>
	/// This skips the trigger and the distance check and runs SetActive from whatever state is
	/// current.
	/// </summary>
	public void DebugSetActive()
	{
		SetActive();
	}
}
