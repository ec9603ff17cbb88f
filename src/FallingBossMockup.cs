/*
 * Runs a scripted fall as a state machine. IDLE waits until an orb is placed in orbContainer.
 * INTRO opens the gate and enables the pull zone after two seconds. TUNNEL freezes the player and
 * drops them through a recycled stack of tiles while pooled obstacles attack in timed waves. OUTRO
 * lowers the player onto the landing environment and hands control back. _sequenceStateTimer,
 * reset on each state change, drives every curve: Update moves the player, tiles and obstacles,
 * then LateUpdate blends camera field of view, angle and shake.
 */
using UnityEngine;
using System.Collections.Generic;

public class FallingBossMockup : MonoBehaviour
{
	public Transform tile_orig;

	public Transform fallingEnv;

	public RuntimeAnimatorController mockupPlayerAnimController;
	public Animator gateAnimator;

	public FallingMockupPullZone pullZone;

	public CapsuleCollider holeCollider;


	public OrbContainer orbContainer;

	public AnimationCurve fallCurve;

	public AnimationCurve fallOutroDistanceCurve;

	public AnimationCurve cameraTransitionCurve;

	public AnimationCurve cameraTransitionRotationCurve;

	public AnimationCurve cameraOutroTransitionCurve;

	public AnimationCurve cameraOutroTransitionRotationCurve;

	public float maxMovementSpeed;

	public float movementForce;

	public float movementDrag;

	public float leanRight;

	public float leanForward;

	public CameraShake.CameraShakeSettingsBase placeOrbShake;

	public CameraShake.CameraShakeSettingsBase openShake;

	public ParticleSystem suctionParticles;
	public AnimationCurve suctionParticlesEmissionCurve;

	public AnimationCurve camShakeCurve;

	public AnimationCurve camShakeCurveTunnelFadeOut;

	public AnimationCurve camShakeOutroLand;


	public Transform obstacle_orig;

	public float maxFallSpeed = 150f;

	public Transform landingEnvTransform;
	/// <summary>
	/// -1 means the player has not yet been unfrozen in OUTRO; afterwards it holds the state time
	/// at which that happened.
	/// </summary>
	private float outroUnfreezeTime = -1.0f;

	public AnimationCurve landingeEnvCurve;
	public Transform[] landingEnvRings;
	/// <summary>
	/// Next Y for a recycled tile, just below the 40 initial tiles at 0 to -780; each reuse steps
	/// it down by 20.
	/// </summary>
	private int _placeTileY = -800;

	public float leanMultiplier = 1f;

	public Mesh tunnelEndMesh;
	
	private List<Transform> _tiles;

	private Animator _playerAnimator;
	private Camera _camera;

	private Vector3 _movementDelta;
	private Transform _playerTransform;

	private float _tilePos;

	private float _bossStartingY;

	private float _sequenceStateTimer;

	private Quaternion _fallStartRot;

	private Vector3 _outroPlayerStart;
	private float _outroEndY;

	private bool _introHasWaitTimePassed;

	private List<Obstacle> _obstacles;

	private int _obstaclePhase;

	private Transform _lastMovedTile;

	private bool _startedLandAnim;

	/// <summary>
	/// Camera settings snapshot, so TUNNEL can lerp from the default values to the tunnel values
	/// and OUTRO can lerp back.
	/// </summary>
	private class CameraValues
	{
		public float fieldOfView = 30f;

		public float defaultAngle = 90f;

		public float fov_zoomScale = 0.1f;

		public CameraValues(float _fieldOfView, float _defaultAngle, float _fov_zoomScale)
		{
			fieldOfView     = _fieldOfView;
			defaultAngle    = _defaultAngle;
			fov_zoomScale   = _fov_zoomScale;
		}
	}

	private FallingBossMockup.CameraValues defaultCamValues;

	private FallingBossMockup.CameraValues tunnelCamValues;

	private FallingBossMockup.SequenceState _sequenceState;

	private void Awake()
	{
		_camera = Globals.cameraScript.GetComponent<Camera>();
		leanRight = 0f;
		leanForward = 0f;
		// Captures the camera's settings at Awake as the values OUTRO returns to.
		defaultCamValues = new FallingBossMockup.CameraValues(_camera.fieldOfView, Globals.cameraScript.defaultAngle, Globals.cameraScript.fov_zoomScale);
		tunnelCamValues = new FallingBossMockup.CameraValues(30f, 90f, 0.1f);
		pullZone.enabled = false;

		// Placing an orb is the only way from IDLE into INTRO.
		orbContainer.orbPutDownEvent += OrbWasPlaced;

		suctionParticles.gameObject.SetActive(false);

		_obstacles = new List<Obstacle>();
		Transform parent = obstacle_orig.parent;

		// Pool size; the fixed waves use indices 0 to 8, so at least nine are needed, and the last
		// two waves spread over the whole pool.
		int count = 10;
		for (int i = 0; i < count; i++)
		{
			Transform obstacleTransform = Object.Instantiate(obstacle_orig, Vector3.zero, Quaternion.identity);
			obstacleTransform.SetParent(parent);
			Obstacle obstacle = new Obstacle(obstacleTransform, maxFallSpeed);
			_obstacles.Add(obstacle);
		}

		obstacle_orig.gameObject.SetActive(false);
		// The last key of the outro curve is the total drop, used to place the landing environment
		// at the player's final height.
		_outroEndY = fallOutroDistanceCurve.keys[fallOutroDistanceCurve.keys.Length - 1].value;

		landingEnvTransform.gameObject.SetActive(false);
	}

	private void Start()
	{
		_playerAnimator = Globals.player.playerAnimation.GetComponentInChildren<Animator>();
		_playerAnimator.runtimeAnimatorController = mockupPlayerAnimController;

		_tiles = new List<Transform>();

		for (int i = 0; i < 40; i++)
		{
			Transform tile = Object.Instantiate(tile_orig, tile_orig.parent);
			_tiles.Add(tile);
			// Tiles stack every 20 units downward with a random yaw in 18-degree steps, from 0 to
			// 342.
			tile.localPosition = new Vector3(0f, i * -20f, 0f);
			tile.localEulerAngles = new Vector3(0f, Random.Range(0, 20) * 18, 0f);
		}

		tile_orig.gameObject.SetActive(false);

		_playerTransform = Globals.player.transform;

		ChangeSequenceState(SequenceState.IDLE);
	}

	private void OrbWasPlaced()
	{
		ChangeSequenceState(SequenceState.INTRO);
	}

	private void ChangeSequenceState(FallingBossMockup.SequenceState newState)
	{
		_sequenceState = newState;
		// Every state reads its curves from this timer, so each entry restarts them at zero.
		_sequenceStateTimer = 0f;
		switch (_sequenceState)
		{
			case SequenceState.TUNNEL:
				// From here this script moves the player directly, with the player's own control
				// and physics frozen; the pull zone is removed.
				Globals.player.Freeze();
				Globals.player.FreezePhysics();
				Object.Destroy(pullZone);
				_playerAnimator.Play("ToFallingBossMockupIdle", _playerAnimator.GetLayerIndex("FallingBoss"));
				// Starting model rotation that PlayerTunnelMoveUpdate slerps to identity along
				// cameraTransitionCurve.
				_fallStartRot = Globals.player.playerAnimation.transform.localRotation;
				return;

			case SequenceState.OUTRO:
			{
				_outroPlayerStart = Globals.player.transform.position;
				landingEnvTransform.localPosition = new Vector3(0f, _outroPlayerStart.y + _outroEndY, 0f);
				landingEnvTransform.gameObject.SetActive(true);
				_fallStartRot = Globals.player.playerAnimation.transform.localRotation;

				// The most recently recycled tile is the lowest one and gets the end mesh; at
				// least one tile must have been recycled during TUNNEL.
				_lastMovedTile.GetComponent<MeshFilter>().mesh = tunnelEndMesh;
				break;
			}
		}

		_sequenceState = newState;
	}

	private void Update()
	{
		FallingBossMockup.SequenceState sequenceState = _sequenceState;
		switch (sequenceState)
		{
			case SequenceState.INTRO:
				if (!_introHasWaitTimePassed && _sequenceStateTimer >= 2f)
				{
					_introHasWaitTimePassed = true;
					gateAnimator.Play("Open");
					pullZone.enabled = true;
				}
				// TUNNEL starts when the player's 3D distance to this object is under the hole
				// collider's x half-extent.
				if ((Globals.player.transform.position - base.transform.position).magnitude < holeCollider.bounds.extents.x)
				{
					ChangeSequenceState(SequenceState.TUNNEL);
				}

				suctionParticles.gameObject.SetActive(true);
				ParticleSystem.EmissionModule emission = suctionParticles.emission;
				// Emission rate follows the curve over time spent in INTRO.
				emission.rateOverTime = suctionParticlesEmissionCurve.Evaluate(_sequenceStateTimer);
				break;

			case SequenceState.TUNNEL:
				if (_tilePos >= 800f)
				{
					_tilePos = 0f;
				}
				for (int i = 0; i < _tiles.Count; i++)
				{
					Transform tile = _tiles[i];
					// Tiles more than 100 units above the player move to the bottom, so 40 tiles
					// give an endless tunnel.
					if (tile.localPosition.y >= Globals.player.transform.position.y + 100f)
					{
						tile.localPosition = new Vector3(0f, _placeTileY, 0f);

						_lastMovedTile = tile;
						_placeTileY += -20;
					}
				}
				// fallCurve maps time in TUNNEL to downward speed.
				PlayerTunnelMoveUpdate(fallCurve.Evaluate(_sequenceStateTimer), false);
				for (int j = 0; j < _obstacles.Count; j++)
				{
					_obstacles[j].OnUpdate();
				}
				// Waves start at 2, 4, 7, 13 and 21 s; each bumps _obstaclePhase so it fires once,
				// and at most one wave starts per frame.
				if (_obstaclePhase == 0 && _sequenceStateTimer >= 2f)
				{
					_obstaclePhase++;
					for (int k = 0; k < 2; k++)
					{
						// Wave one: obstacles 0 and 1 at 0 and 90 degrees, released 0.5 s apart.
						float startTime = k * 0.5f;
						float startDistance = 700f;
						float attackAngle = k * 90f;
						_obstacles[k].Init(startTime, startDistance, attackAngle);
					}
				}
				else if (_obstaclePhase == 1 && _sequenceStateTimer >= 4f)
				{
					_obstaclePhase++;
					for (int l = 2; l < 5; l++)
					{
						// Wave two: obstacles 2 to 4 at 225, 315 and 405 degrees, with delays 0.5,
						// 0.75 and 1.0 s.
						float startTime = l * 0.25f;
						float startDistance = 700f;
						float attackAngle = l * 90f + 45f;
						_obstacles[l].Init(startTime, startDistance, attackAngle);
					}
				}
				else if (_obstaclePhase == 2 && _sequenceStateTimer >= 7f)
				{
					_obstaclePhase++;
					for (int m = 5; m < 9; m++)
					{
						float startTime = m * 0.15f;
						float startDistance = 700f;
						float attackAngle;
						// Wave three: obstacles 5 and 6 at 450 and 540 degrees; 7 and 8 are offset
						// by 45 to 675 and 765, with delays 0.75 to 1.2 s.
						if (m < 7)
						{
							attackAngle = m * 90f;
						}
						else
						{
							attackAngle = m * 90f + 45f;
						}
						_obstacles[m].Init(startTime, startDistance, attackAngle);
					}
				}
				else if (_obstaclePhase == 3 && _sequenceStateTimer >= 13f)
				{
					_obstaclePhase++;
					for (int n = 0; n < _obstacles.Count; n++)
					{
						// Init puts any obstacle still mid-attack back into WAITING with its timer
						// reset.
						float startTime = n * 0.3f;
						float startDistance = 700f;
						// Even spread over the pool; with ten obstacles that is 36 degrees apart,
						// released every 0.3 s.
						float attackAngle = n * (360f / _obstacles.Count);
						_obstacles[n].Init(startTime, startDistance, attackAngle);
					}
				}
				else if (_obstaclePhase == 4 && _sequenceStateTimer >= 21f)
				{
					_obstaclePhase++;
					for (int idx = 0; idx < _obstacles.Count; idx++)
					{
						float startTime = idx * 0.3f;
						float startDistance = 700f;
						float attackAngle = Random.Range(0f, 360f);
						_obstacles[idx].Init(startTime, startDistance, attackAngle);
					}
				}

				// After 30 s in TUNNEL the outro begins, whatever the obstacles are doing.
				if (_sequenceStateTimer >= 30f)
				{
					ChangeSequenceState(SequenceState.OUTRO);
				}
				break;

			case SequenceState.OUTRO:
				// At 4 s into OUTRO the landing animation crossfades in once, over 0.2 s.
				if (!_startedLandAnim && _sequenceStateTimer >= 4f)
				{
					_startedLandAnim = true;

					_playerAnimator.CrossFadeInFixedTime("FallingBossMockupLand", 0.2f, _playerAnimator.GetLayerIndex("FallingBoss"));
				}
				// For 9 s the player follows the outro path and the rings move. On the first frame
				// after that the player is unfrozen, and from then on the fall layer fades.
				if (_sequenceStateTimer < 9f)
				{
					PlayerTunnelMoveUpdate(0f, true);
					for (int ring = 0; ring < landingEnvRings.Length; ring++)
					{
						float y;
						// Each ring lags the previous one by 0.1 s. Until 6 s plus its lag it
						// follows landingeEnvCurve, then it is placed 1000 higher on the drop
						// curve; for example, ring 2 switches at 6.2 s.
						if (_sequenceStateTimer >= 6f + ring * 0.1f)
						{
							y = 1000f + fallOutroDistanceCurve.Evaluate(_sequenceStateTimer - ring * 0.1f);
						}
						else
						{
							y = landingeEnvCurve.Evaluate(Mathf.Max(0f, _sequenceStateTimer - ring * 0.1f));
						}
						landingEnvRings[ring].localPosition = new Vector3(0f, y, 0f);
					}
				}
				else if (outroUnfreezeTime == -1.0f)
				{
					// Recording the time also stops this branch from running again.
					outroUnfreezeTime = _sequenceStateTimer;

					Globals.player.UnFreeze();
					Globals.player.UnFreezePhysics();
					// Points the player's view 5 units along world +z.
					Globals.player.SetDesiredLookAt(Globals.player.transform.position + new Vector3(0.0f, 0.0f, 5.0f));
				}
				else
				{
					// The layer weight falls from 1 to 0 over about 0.67 s after unfreezing, at
					// 1.5 per second.
					_playerAnimator.SetLayerWeight(_playerAnimator.GetLayerIndex("FallingBoss"), 1f - Mathf.Min((_sequenceStateTimer - outroUnfreezeTime) * 1.5f, 1f));
				}
				break;
		}
		// Advanced after the state logic, including on the frame a state changes, because
		// ChangeSequenceState resets it first.
		_sequenceStateTimer += Time.deltaTime;
	}

	/// <summary>
	/// Applies damped horizontal movement steered toward the hole center. It then moves the player
	/// vertically, by speed in the tunnel or along the outro curve toward the center in the outro.
	/// Finally it sets lean parameters, keeps fallingEnv below the player, and turns the player
	/// model toward identity.
	/// </summary>
	private void PlayerTunnelMoveUpdate(float speed, bool isOutro)
	{
		Vector3 toCenter = base.transform.position - Globals.player.transform.position;
		toCenter.y = 0f;
		Vector3 moveInput = PlayerInput.GetMoveInput();
		// The blend weight rises from 0 to 1 during the tunnel's second second: before that the
		// player is pulled toward the center at 30 per second, after that input takes over. In the
		// outro the weight is 0, so only centering applies.
		moveInput = Vector3.Lerp(toCenter.normalized * Time.deltaTime * 30f, moveInput, isOutro ? 0f : Mathf.Clamp01(_sequenceStateTimer - 1f));
		// Force is added only while below maxMovementSpeed; drag multiplies every frame, so a
		// value under 1 damps motion.
		if (_movementDelta.magnitude < maxMovementSpeed)
		{
			_movementDelta += movementForce * moveInput;
		}
		_movementDelta *= movementDrag;
		Globals.player.transform.position += _movementDelta * Time.deltaTime;
		Vector3 moveDir = _movementDelta.normalized;
		moveDir.y = 0f;
		// The outro overrides the position just integrated: x and z ease to the center over about
		// 3.3 s, and y follows the curve from the outro start point.
		if (isOutro)
		{
			float x = Mathf.SmoothStep(_outroPlayerStart.x, base.transform.position.x, Mathf.Min(_sequenceStateTimer * 0.3f, 1f));
			float y = _outroPlayerStart.y + fallOutroDistanceCurve.Evaluate(_sequenceStateTimer);
			float z = Mathf.SmoothStep(_outroPlayerStart.z, base.transform.position.z, Mathf.Min(_sequenceStateTimer * 0.3f, 1f));
			Globals.player.transform.position = new Vector3(x, y, z);
		}
		else
		{
			Globals.player.transform.position -= new Vector3(0f, speed * Time.deltaTime, 0f);
		}
		float magnitude = _movementDelta.magnitude;
		// Lean from actual velocity, projected on this object's axes and scaled by 0.1, is used
		// only in the outro; the tunnel eases toward raw input at 5 per second.
		float rightAmount = Vector3.Dot(base.transform.right, moveDir) * magnitude * 0.1f;
		float forwardAmount = Vector3.Dot(base.transform.forward, moveDir) * magnitude * 0.1f;
		if (isOutro)
		{
			leanRight = rightAmount * leanMultiplier;
			leanForward = forwardAmount * leanMultiplier;
		}
		else
		{
			leanRight = Mathf.MoveTowards(leanRight, moveInput.x, Time.deltaTime * 5f);
			leanForward = Mathf.MoveTowards(leanForward, moveInput.z, Time.deltaTime * 5f);
		}
		_playerAnimator.SetFloat("_fallingBoss_Right", leanRight);
		_playerAnimator.SetFloat("_fallingBoss_Forward", leanForward);
		if (!isOutro)
		{
			// The fall layer fades in over the first 0.25 s of the tunnel.
			_playerAnimator.SetLayerWeight(_playerAnimator.GetLayerIndex("FallingBoss"), Mathf.Min(_sequenceStateTimer * 4f, 1f));
		}
		// Keeps the falling environment 100 units below the player, so it travels with the fall.
		fallingEnv.position = new Vector3(fallingEnv.position.x, Globals.player.transform.position.y - 100f, fallingEnv.position.z);
		float t = cameraTransitionCurve.Evaluate(_sequenceStateTimer);
		Globals.player.playerAnimation.transform.localRotation = Quaternion.Slerp(_fallStartRot, Quaternion.identity, t);
	}

	private void LateUpdate()
	{
		FallingBossMockup.SequenceState sequenceState = _sequenceState;
		switch (sequenceState)
		{
			case SequenceState.INTRO:
				// Adds a random offset inside a sphere whose radius comes from the shake curve.
				_camera.transform.position += Random.insideUnitSphere * camShakeCurve.Evaluate(_sequenceStateTimer);
				break;

			case SequenceState.TUNNEL:
			{
				_camera.transform.position += Random.insideUnitSphere * camShakeCurveTunnelFadeOut.Evaluate(_sequenceStateTimer);
				float t = cameraTransitionCurve.Evaluate(_sequenceStateTimer);
				// FOV and zoom scale share cameraTransitionCurve; the angle uses its own rotation
				// curve.
				_camera.fieldOfView = Mathf.Lerp(defaultCamValues.fieldOfView, tunnelCamValues.fieldOfView, t);
				Globals.cameraScript.defaultAngle = Mathf.Lerp(defaultCamValues.defaultAngle, tunnelCamValues.defaultAngle, cameraTransitionRotationCurve.Evaluate(_sequenceStateTimer));
				Globals.cameraScript.fov_zoomScale = Mathf.Lerp(defaultCamValues.fov_zoomScale, tunnelCamValues.fov_zoomScale, t);
				break;
			}
			case SequenceState.OUTRO:
			{
				float t = cameraOutroTransitionCurve.Evaluate(_sequenceStateTimer);
				_camera.fieldOfView = Mathf.Lerp(tunnelCamValues.fieldOfView, defaultCamValues.fieldOfView, t);
				Globals.cameraScript.defaultAngle = Mathf.Lerp(tunnelCamValues.defaultAngle, defaultCamValues.defaultAngle, cameraOutroTransitionRotationCurve.Evaluate(_sequenceStateTimer));
				Globals.cameraScript.fov_zoomScale = Mathf.Lerp(tunnelCamValues.fov_zoomScale, defaultCamValues.fov_zoomScale, t);

				if (_sequenceStateTimer >= 6f)
				{
					// Landing shake starts at 6 s, with its curve sampled from zero.
					_camera.transform.position += Random.insideUnitSphere * camShakeOutroLand.Evaluate(_sequenceStateTimer - 6f);
				}

				break;
			}
		}

		// With cheats on, holding Left Control slows time to 30%; otherwise the time scale is set
		// to 1 every frame.
		if(Cheat.cheatsEnabled && Input.GetKey(KeyCode.LeftControl))
		{
			Time.timeScale = 0.3f;
		}
		else
		{
			Time.timeScale = 1;
		}
	}

	/// <summary>
	/// Pooled attacker: INACTIVE until Init, WAITING for its start delay, FLYING for 2 s after
	/// being placed below the player, then ATTACKING, which turns it to the target yaw over 0.83 s.
	/// </summary>
	class Obstacle
	{
		private enum ObstacleState
		{
			INACTIVE,
			WAITING,
			FLYING,
			ATTACKING
		}

		private Transform _parentTransform;
		private float _maxFallSpeed;
		private float _startingY;
		private Animator _animator;
		private float _sequenceOffset;
		private float _waitTimer;
		private float _startTime;
		private FallingBossMockup.Obstacle.ObstacleState _obstacleState;
		private float _stateTimer;
		private float _attackTargetRot;
		private const float COPY_ATTACK_ATTACH_TIME = 0.83f;

		public Obstacle(Transform topTransform, float maxFallSpeed)
		{
			_parentTransform = topTransform;
			_maxFallSpeed = maxFallSpeed;
			_animator = topTransform.GetComponentInChildren<Animator>();
			// Gives each instance a random value in 0 to 1 for the animator's offset parameter.
			_animator.SetFloat("offset", Random.Range(0f, 1f));
			ChangeObstacleState(ObstacleState.INACTIVE);
		}

		public void Init(float startTime, float startDistance, float attackAngle)
		{
			_startTime = startTime;
			_attackTargetRot = attackAngle;
			// Stored negative, so FLYING places the obstacle startDistance below the player.
			_startingY = -startDistance;
			ChangeObstacleState(ObstacleState.WAITING);
		}

		public void OnUpdate()
		{
			switch (_obstacleState)
			{
				case ObstacleState.WAITING:
					if (_stateTimer >= _startTime)
					{
						ChangeObstacleState(ObstacleState.FLYING);
					}
					break;

				case ObstacleState.FLYING:
					if (_stateTimer >= 2f)
					{
						ChangeObstacleState(ObstacleState.ATTACKING);
					}
					break;

				case ObstacleState.ATTACKING:
					// Below 0.83 s the yaw eases from 0 to the target; after that the last angle
					// set stays in place.
					if (!(_stateTimer >= COPY_ATTACK_ATTACH_TIME))
					{
						float angle = Mathf.SmoothStep(0f, _attackTargetRot, (_stateTimer + _sequenceOffset) / COPY_ATTACK_ATTACH_TIME);
						_parentTransform.localEulerAngles = new Vector3(0f, angle, 0f);
					}
					break;
			}
			_stateTimer += Time.deltaTime;
		}

		private void ChangeObstacleState(FallingBossMockup.Obstacle.ObstacleState newState)
		{
			_obstacleState = newState;
			_stateTimer = 0f;
			switch (_obstacleState)
			{
				case ObstacleState.FLYING:
					// The height is taken from the player at launch; this class does not move the
					// obstacle vertically after that.
					_parentTransform.localPosition = new Vector3(0f, Globals.player.transform.position.y + _startingY, 0f);
					_animator.Play("Idle");
					break;

				case ObstacleState.ATTACKING:
					_animator.Play("CopyAttack");
					break;
			}
			_obstacleState = newState;
		}
	}

	private enum SequenceState
	{
		IDLE,
		INTRO,
		TUNNEL,
		OUTRO
	}
}
