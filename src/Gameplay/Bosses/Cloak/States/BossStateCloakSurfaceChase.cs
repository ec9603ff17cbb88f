/*
 * Drives the cloak boss's surface-combat behaviour as a nested state machine inside one boss
 * state. OnStateEnter prepares the arena, subscribes to the dash trigger and starts in
 * CreateWalls. Each frame, OnStateUpdate advances whichever state is in _currentState. ChangeState
 * runs the one-time setup for the next state and resets _stateTime. Setup and update share
 * _stateStartPosition, _currentGotoPosition, _moveDelta and _stateTime, so a state's update relies
 * on the values its entry wrote. Control leaves to other boss states on a player grab or after a
 * dive, and _stateVisited records per phase whether this state has already run.
 */
using System;
using CameraShake;
using Gameplay.Bosses.BossStateMachine;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Serialization;

namespace Gameplay.Bosses.Cloak.States
{	
	public class BossStateCloakSurfaceChase : BossStateBase
	{
		/// <summary>
		/// Sub-state of this boss state; Idle until OnStateEnter switches to CreateWalls.
		/// </summary>
		private States _currentState = States.Idle;
		
		/// <summary>
		/// Extra distance added past the player when sizing a normal dash (see ChangeState
		/// Dashing).
		/// </summary>
		public float dashOvershoot = 6f;
		
		public float scaleDownAmount = 1f;
		public float pullZoneInstantiateDelay = 0.1f;

		[SerializeField]
		private float cloakDuration;

		/// <summary>
		/// Per-second velocity carried between states; each state decays it by its own factor per
		/// frame, and Dashing rewrites it as a per-frame step.
		/// </summary>
		private Vector3 _moveDelta;
		private float _stateTime;
		private Vector3 _stateStartPosition;
		private Vector3 _currentGotoPosition;
		private Vector3 _currentPosition;
		
		private BossCloak _bossCloak;

		public CloakBossArenaHandler cloakBossArenaHandler;

		[HeaderAttribute("Aiming")]
		private float _currentAimTime;

		[HeaderAttribute("Normal Dash")]
		[SerializeField]
		private float dashBreak;

		public float dashPrepareDuration;
		
		public BossTrigger dashTrigger;
		
		public CapsuleCollider capsuleCollider;

		public AnimationCurve dashCurve;
		private float _currentDashDuration;
		public float dashSpeed;

		public float dashMaxDistance;
		public float dashMinDistance;

		private Vector3 _dashDirection;
		private Vector3 _dashPosition;
		/// <summary>
		/// Set after a feint so the next DashPrepare runs at 0.4 of its duration and goes straight
		/// to Dashing.
		/// </summary>
		private bool _quickDashPrepare;

		

		/// <summary>
		/// Counts dashes and circle chases in this visit; its parity and multiples of three pick
		/// feints, sucks and orb activation.
		/// </summary>
		private int _stateDashes;

		private float _currentDashPrepareDuration;
		
		private Transform _currentCircleChaseSpot;
		
		[HeaderAttribute("Circle Dash")]
		public float circleDashPrepareDuration;

		public float circleDashRotateSpeed;
		public AnimationCurve circleDashRotateCurve;
		public float circleDashSpeed;
		private float _circleChaseDuration;
		public AnimationCurve circleDashAccelerationCurve;
		public float circleDashDuration;

		[FormerlySerializedAs("hangSpots")]
		public Transform[] circleDashStartSpots;
		
		[HeaderAttribute("Feint")]
		[SerializeField]
		private float dashFeintLength;
		[SerializeField]
		private float dashFeintDuration;
		private Vector3 _feintStartPosition;

		[HeaderAttribute("Suck")] 
		[SerializeField] 
		private float suckDuration;
		
		public CloakBossPullZone _currentPullZone;

		private bool _pullPrefabInstantiated;

		[HeaderAttribute("Create Pillars")]
		private bool _wallsCreated;
		[SerializeField]
		private float createPillarsDuration = 4f;
		[SerializeField]
		public float createWhirlWindDuration = 4f;
		private bool _didRumble;

		[FormerlySerializedAs("createPillarsRumble")]
		public CameraShakeSettingsBase createPillarsShake;

		[HeaderAttribute("Misc")]
		public float getUpDuration;
		
		[SerializeField] 
		private ParticleSystem waterSplashParticles;

		[SerializeField]
		private float underwaterDashDuration;
		[SerializeField]
		private float underwaterDashLength;
		[SerializeField]
		private Collider pillarCollider;

		[SerializeField] 
		private AnimationCurve createWhirlWindPillarRotateCurve;

		[SerializeField] 
		private Transform audioDistanceMeasurePoint;
		private bool isCirclingAudioPlaying = false;

		private AudioParameter paramCirclingDistance;

		/// <summary>
		/// One flag per boss phase (index 0 to 2), set on exit, so a repeat visit skips phase
		/// intros.
		/// </summary>
		private readonly bool[] _stateVisited = new bool[3];
		
		private bool _finalPhase;

		public Transform modelRootTransform;

		/// <summary>
		/// Counts how often Aiming was turned back into Chasing near a broken orb pillar; capped at
		/// 5.
		/// </summary>
		private int _dashPostpones;

		/// <summary>
		/// Range over which whirlwind circling audio fades; distances are clamped to it before
		/// normalising.
		/// </summary>
		private float minAudioDistance = 2.5f;
		private float maxAudioDistance = 26f;

		public CameraShakeSettingsBase shakeDiveDown;
		public CameraShakeSettingsBase shakeDiveUp;
		[HeaderAttribute("Rumble")]
		public RumbleSettings rumbleSuck;
		public RumbleSettings rumbleDash;
		public RumbleSettings rumbleDiveDown;
		public RumbleSettings rumbleDiveUp;
		public RumbleSettings rumbleCreateWalls;
		public RumbleSettings rumbleCreatePillars;
		public RumbleSettings rumbleCircleSpinning;

		private Vector3 _stateStartScale;
		private float _stateStartRotationSpeed;
		private float _currentRotationSpeed;

		/// <summary>
		/// True when the planned dash runs past the arena edge, so each dash frame checks for a
		/// player grab.
		/// </summary>
		private bool _wallCollideDash;

		/// <summary>
		/// Circle dash length for the current spin; prepare sets the base value and CircleDashing
		/// adds a distance-scaled bonus.
		/// </summary>
		private float circleDashDuration_toUse;
		private int circleDashCounter;

		/// <summary>
		/// Velocity entering a circle chase, used as the Bezier's second control point so the path
		/// continues the previous motion instead of kinking.
		/// </summary>
		private Vector3 _startMomentum;
		private Vector3 _currentMomentum;

		public Transform[] dashStartPositions;

		public BossCloak BossCloak => _bossCloak;

		// Start is called before the first frame update
		void Start()
		{
			// The pull zone is bound to the arena handler once and starts inactive; states turn it
			// on only while sucking or circle dashing.
			_currentPullZone.Init(cloakBossArenaHandler);
			_currentPullZone.SetActiveState(false);
		}
		
		
		public override void OnStateEnter()
		{
			// Picks the camera for the phase: phase 2 uses the ground-chase cam, the first phase-1
			// visit the intro cam, everything else the ground battle cam.
			_bossCloak = GetComponent<BossCloak>();
			_finalPhase = _bossCloak.bossPhase == 2;
waterSplashParticles.Stop();
			if (_finalPhase)
			{
				_bossCloak.cameraLogic.TransitionToPhase3GroundChaseCam(4);
			}
			else if (_bossCloak.bossPhase == 1 && !_stateVisited[1])
			{
				_bossCloak.cameraLogic.TransitionToPhase2IntroCam(4);
			}
			else
			{
				_bossCloak.cameraLogic.TransitionToGroundBattleCam(3);
			}
			
			
			_moveDelta = Vector3.zero;

			// Bombs from earlier states are switched off so none stay active during surface
			// combat.
			foreach (var bomb in _bossCloak.bossBombs)
			{
				bomb.DeActivate();
			}

			// Paired with the unsubscribe in OnStateExit; without it every re-entry would add
			// another handler and fire impacts several times.
			dashTrigger.onBossTriggerEnter += OnDashImpact;
			
			_stateDashes = 0;
			circleDashCounter = 0;
			
			
			_wallsCreated = false;
			_didRumble = false;
			capsuleCollider.height = 2;
			_currentPullZone.SetActiveState(false);
			
			// Entry always begins by raising the arena walls; the audio setup that follows runs
			// after this setup.
			ChangeState(States.CreateWalls);
			_dashPostpones = 0;
			_bossCloak.audCircling.transformToFollow = modelRootTransform;
			// A fresh parameter handle is made per entry, bound to the circling sound that now
			// follows the model root.
			paramCirclingDistance = new AudioParameter(_bossCloak.audCircling, "circling_distance", this);
		}

		public override void OnStateExit()
		{
			dashTrigger.onBossTriggerEnter -= OnDashImpact;
pillarCollider.enabled = false;
			_bossCloak.cloakBossArenaHandler.HidePillars();
			
			// Marks this phase as done so the next entry in the same phase takes the repeat
			// branches (no intro cam, no whirlwind).
			_stateVisited[_bossCloak.bossPhase] = true;

			
			_currentPullZone.SetActiveState(false);
		}

		private void OnDashImpact(GameObject other)
		{
			// Player contact in any attack state ends in a grab unless the player is invincible;
			// during the first 0.5 s of Aiming every contact is ignored, including breakables.
			if (_currentState == States.Dashing || _currentState == States.Aiming || _currentState == States.Suck || _currentState == States.DashFeint || _currentState == States.DashPrepare || _currentState == States.CircleDashPrepare || _currentState == States.CircleDashing)
			{
				if (_currentState == States.Aiming && _stateTime < 0.5f)
				{
					return;
				}
				else
				{
				if (other.GetComponentInParent<Player>() && !Globals.instance.isPlayerInvincible)
				{
					Audio.Play(_bossCloak.audChargeEnd, _bossCloak);
					_bossCloak.ChangeState<BossStateCloakGrabPlayer>();
					return;
				}
				}
			}
			
			// Breakable arena pieces only react to the body during an actual dash, not during
			// aiming or spinning.
			var breakable = other.GetComponentInParent<CloakBossBreakableBase>();
			if (breakable != null && _currentState == States.Dashing)
			{
				breakable.OnBossImpact();
			}
		}

		public override void OnStateUpdate(float globalStateTime)
		{
			
			// Global override: once the player carries an orb more than 4 units above water, after
			// 2 s in this state, the boss dives. States already diving, dashing underwater or
			// rising are excluded, as is a crashing water thruster.
			if (Globals.player.GetCarriedOrb() != null && Globals.player.transform.position.y > BossCloak.ArenaWaterLevel + 4 && globalStateTime > 2 && _currentState != States.Diving && _currentState != States.UnderWaterDash && _currentState != States.GetUp && !_bossCloak.waterThruster.IsCrashing)
			{
				ChangeState(States.Diving);
				Audio.Play(_bossCloak.audSuckStop, _bossCloak);
				Audio.Play(_bossCloak.audSpinStop, _bossCloak);
			}

			// Circling audio belongs only to CreateWhirlwind; leaving it swaps to the
			// post-circling sound once.
			if (isCirclingAudioPlaying && _currentState != States.CreateWhirlwind)
			{
				Audio.Stop(_bossCloak.audCircling, this);
				Audio.Play(_bossCloak.audPostCircling, this);
				isCirclingAudioPlaying = false;
			}

			// Position before this frame's move; Dashing uses it to compute the frame step and to
			// test the arena bound.
			Vector3 startPosition = transform.position;
			
			_stateTime += Time.deltaTime;

			Vector3 rand;
			float distance;
			Vector3 finalPosition;
			
			switch (_currentState)
			{
				case States.Chasing:
				{
					rand = Vector3.Cross((_currentGotoPosition - _stateStartPosition).normalized, Vector3.up);
					distance = Vector3.Distance(_stateStartPosition, _currentGotoPosition);
					// The path is a cubic Bezier whose inner control points are pushed sideways
					// (cross product with up) by the full and half trip length, so the boss arcs
					// toward the target rather than moving straight. A Hermite ease spreads it
					// over 2 s.
					finalPosition = Mathfx.Bezierp(_stateStartPosition,_stateStartPosition + rand * distance ,_currentGotoPosition - rand * (distance * 0.5f) , _currentGotoPosition , Mathfx.Hermite(0, 1, _stateTime / 2f));
					
					// Leftover velocity from the previous state fades by 1% per frame and is added
					// on top of the curve.
					_moveDelta *= 0.99f;
					
					
					transform.position = finalPosition + _moveDelta * Time.deltaTime;;
					
					RotateTowardsPlayer();
					if (_stateTime > 2f)
					{
						// A player farther than 18 units gets an immediate aim and clears the
						// postpone count; nearer, phase 1 sucks on every third dash, e.g.
						// _stateDashes 2 gives (2+1)%3 == 0.
						if (_bossCloak.GetPlayerDistance() > 18)
						{
							_dashPostpones = 0;
							ChangeState(States.Aiming);
						}
						else
						{
							{
								ChangeState((_bossCloak.bossPhase == 1 && (_stateDashes + 1) % 3 == 0) ? States.Suck : States.Aiming);
							}
						}
					}
					break;
				}
				case States.Suck:
				{
					// After a short delay the pull zone turns on, with obstacles not blocking the
					// pull.
					if (_stateTime > pullZoneInstantiateDelay && !_pullPrefabInstantiated)
					{
						_currentPullZone.SetActiveState(true);
						_currentPullZone.objectsObstructPull = false;
					}
					RotateTowardsPlayer();
					// Once suckDuration has passed, the pull stops and the boss prepares a dash.
					if (_stateTime / suckDuration > 1)
					{
						_currentPullZone.SetActiveState(false);
						ChangeState(States.DashPrepare);
						Audio.Play(_bossCloak.audSuckStop, _bossCloak);
					}
					break;
				}
				case States.CircleChasing:
				{
					rand = Vector3.Cross((_currentGotoPosition - _stateStartPosition).normalized, Vector3.up);
					distance = Vector3.Distance(_stateStartPosition, _currentGotoPosition);
					// With no carried momentum (zero vector), it falls back to the same sideways
					// arc as Chasing.
					Vector3 startMomentumPoint = _startMomentum == Vector3.zero ? _stateStartPosition + rand * distance : _stateStartPosition + _startMomentum;
					finalPosition = Mathfx.Bezierp(_stateStartPosition, startMomentumPoint, _currentGotoPosition - rand * (distance * 0.5f), _currentGotoPosition, Mathfx.Hermite(0, 1, _stateTime / _circleChaseDuration));
					// Stores this frame's displacement so a following CircleChasing entry can turn
					// it into start momentum.
					_currentMomentum = finalPosition - transform.position;
					transform.position = finalPosition;

					RotateTowardsPlayer();

					// From 80% of the trip on, if the player has moved so a different spot is now
					// the target, ChangeState re-runs the chase setup toward the new spot.
					if (_stateTime / _circleChaseDuration >= 0.8f && !IsCurrentSpotStillNextToPlayer())
					{
						ChangeState(States.CircleChasing);
					}
					

					// Shrinks the model from full size toward scaleDownAmount over the chase.
					modelRootTransform.localScale = Vector3.Lerp(Vector3.one , Vector3.one * scaleDownAmount, (_stateTime / _circleChaseDuration));
					if (_stateTime / _circleChaseDuration >= 1)
					{
						ChangeState(IsCurrentSpotStillNextToPlayer() ? States.CircleDashPrepare : States.CircleChasing);
					}
					break;
				}
				case States.Cloaking:
				{
					// Multiplied by dashBreak every frame, so the deceleration depends on frame
					// rate.
					_moveDelta *= dashBreak;
					transform.position += _moveDelta * Time.deltaTime;


					if (_finalPhase)
					{
						modelRootTransform.localScale = Vector3.Lerp(_stateStartScale, Vector3.one, _stateTime / cloakDuration);
					}

					// Spin left over from a circle dash winds down linearly to zero over
					// cloakDuration.
					_currentRotationSpeed = Mathf.Lerp(_stateStartRotationSpeed, 0, (_stateTime / cloakDuration));
					_bossCloak.bossModel.transform.Rotate(Vector3.up, _currentRotationSpeed * Time.deltaTime);

					if (_stateTime >= cloakDuration)
					{
						ChangeState(_finalPhase ? States.CircleChasing : States.Chasing);
					}
					break;
				}
				case States.Aiming:
				{
					if (Globals.player.GetCarriedOrb() != null)
					{
						// With an orb carried, the aim time grows by half of elapsed time while
						// the test uses half of it. From 1 s, t > (1 + 0.5t)/2 fires at about t =
						// 0.67 s.
						_currentAimTime += Time.deltaTime * 0.5f;
					}
					_moveDelta *= 0.9f;
					transform.position += _moveDelta * Time.deltaTime;
					RotateTowardsPlayer();

					if (Globals.player.GetCarriedOrb() != null)
					{
						if (_stateTime > _currentAimTime / 2)
						{
							ChangeState(States.DashPrepare);
						}
					}
					
					if (_stateTime > _currentAimTime)
					{
						ChangeState(States.DashPrepare);
					}
					break;
				}
				case States.DashPrepare:
				{
					bool isSuckingOrbPhase0 = false;
					if (Globals.player.GetCarriedOrb() != null)
					{
						// While the player holds an orb, the boss backs away along its facing at
						// 0.25 units per second.
						transform.position -= _bossCloak.bossModel.transform.forward * (Time.deltaTime * 0.25f); 
						var orbPull = _bossCloak.cloakBossArenaHandler.orbContainer.GetComponentInChildren<PullPhysicsOrbSnap>();
						// In phase 0, an orb being pulled holds the dash back entirely for as long
						// as the pull lasts.
						if (_bossCloak.bossPhase == 0 && orbPull != null && orbPull.GetIsPulling())
						{
							isSuckingOrbPhase0 = true;
						}
						else
						{
							// In other phases, pulling stretches the prepare time; when the pull
							// is under 0.1 s from breaking, the prepare time drops to zero so the
							// dash starts at once.
							if (orbPull.GetIsPulling())
							{
								_currentDashPrepareDuration += Time.deltaTime * scaleDownAmount;
							}
							if (orbPull.GetTimeToBreak() < 0.1f && orbPull.GetIsPulling())
							{
								_currentDashPrepareDuration = 0;
							}
						}
					}
					if (_stateTime > _currentDashPrepareDuration && !isSuckingOrbPhase0)
					{
						// The dash heads where the model faces after aiming; _dashPosition is a
						// point that far ahead at the player's distance, which a feint keeps
						// facing.
						_dashDirection = _bossCloak.bossModel.transform.forward;
						_dashPosition = (startPosition.Flattened() +
						                (_dashDirection * _bossCloak.GetPlayerDistance()));
						_feintStartPosition = startPosition;
						if (_quickDashPrepare)
						{
							ChangeState(States.Dashing);
							_quickDashPrepare = false;
						}
						else
						{
							// Every second dash (_stateDashes odd, e.g. 1) becomes a feint, but
							// only within 18 units of the arena centre.
							if ((_stateDashes + 1) % 2 == 0 && _bossCloak.GetArenaCenterDistance() < 18)
							{
								ChangeState(States.DashFeint);
							}
							else
							{
								ChangeState(States.Dashing);
							}
						}
					}

					break;
				}
				case States.CircleDashPrepare:
				{
					if (Globals.player.GetCarriedOrb() != null)
					{
						_currentDashPrepareDuration += Time.deltaTime * 0.25f;
					}
					
					// Full-strength homing keeps the boss on the same radius from the arena anchor
					// as the player while it spins up.
					transform.position += GetCircleDashHomingPosition(1);
					
					_currentRotationSpeed = Mathf.Lerp(0, circleDashRotateSpeed, Mathf.Clamp01(_stateTime / _currentDashPrepareDuration)); 
					_bossCloak.bossModel.transform.Rotate(Vector3.up, _currentRotationSpeed * Time.deltaTime);

					if (_stateTime > _currentDashPrepareDuration)
					{
						ChangeState(States.CircleDashing);
					}
					break; 
				}
				case States.DashFeint:
				{
					// Slides sideways to the feint point, then re-aims at the player and goes into
					// a shortened prepare.
					transform.position = Mathfx.Sinerp(_stateStartPosition , _currentGotoPosition ,(_stateTime / dashFeintDuration));
					_bossCloak.bossModel.transform.localRotation =
						Quaternion.LookRotation((_dashPosition - transform.position.Flattened()).normalized);
					if (_stateTime >= dashFeintDuration)
					{
						_dashDirection = (_bossCloak.GetPlayerPosition2D() - transform.position.Flattened()).normalized;
						Debug.DrawLine(startPosition, _dashDirection * (_bossCloak.GetPlayerDistance()), Color.yellow, 2f);
						_quickDashPrepare = true;
						ChangeState(States.DashPrepare);
					}
					break;
				}
				case States.Dashing:
				{
					if (_stateTime > 0.1f)
					{
					// After 0.1 s, if the next position would lie more than bossArea.size + 4 from
					// the anchor, the dash ends early: grab if the player is right ahead,
					// otherwise bounce back.
					if ((startPosition + _moveDelta - _bossCloak.bossArea.anchor.position).magnitude > _bossCloak.bossArea.size + 4)
					{
						if (DoPlayerInFromCheck())
						{
							return;
						}

						if (Time.deltaTime > 0)
						{
							// Bounce velocity points backwards with magnitude 0.5/deltaTime; after
							// Cloaking's 0.8 and dashBreak factors, the first frame moves 0.4 ×
							// dashBreak units.
							_moveDelta = _moveDelta.normalized * -1 / Time.deltaTime * 0.5f;
						}
						else
						{
							_moveDelta = Vector3.zero;
						}

						Audio.Play(_bossCloak.audChargeEnd, _bossCloak);
						ChangeState(States.Cloaking);
						return;
					}
					}
					// Position follows dashCurve from start to target over _currentDashDuration;
					// _moveDelta keeps the frame step for the bound test and for Cloaking.
					Vector3 faf =
						Vector3.Lerp(_stateStartPosition, _currentGotoPosition, dashCurve.Evaluate((_stateTime / _currentDashDuration)));
					_moveDelta = faf - startPosition; 

					transform.position =
						faf;
					if (_wallCollideDash)
					{
						if (DoPlayerInFromCheck())
						{
							return;
						}
					}
					if (_stateTime > _currentDashDuration)
					{
						
						Audio.Play(_bossCloak.audChargeEnd, _bossCloak);
						ChangeState(States.Cloaking);
					}
					break;
				}
				case States.CircleDashing:
				{
					// The direction perpendicular to the centre direction makes the boss circle
					// the arena anchor.
					rand = Vector3.Cross(_bossCloak.GetArenaCenterDirection(), Vector3.up);
					_dashDirection = rand;

					// Speed and spin both follow curves over the normalised spin time.
					float moveForce = circleDashAccelerationCurve.Evaluate(_stateTime / circleDashDuration_toUse) * circleDashSpeed;
					var magPlayer = (Globals.player.transform.position.DirectionFlat(_bossCloak.bossArea.anchor.position)).Flattened().magnitude;
					var magSelf = (transform.position.DirectionFlat(_bossCloak.bossArea.anchor.position)).Flattened().magnitude;
					
					// Homing with effect 0 adds a zero vector here, so only the tangential move
					// applies.
					transform.position += moveForce * Time.deltaTime * _dashDirection + GetCircleDashHomingPosition(0);
					// Pull strength ramps from 0 (set in prepare) toward 4 at 1 per second.
					_currentPullZone.maxPullForce = Mathf.MoveTowards(_currentPullZone.maxPullForce, 4, Time.deltaTime);

					float rotateForce = circleDashRotateCurve.Evaluate(_stateTime / circleDashDuration_toUse) * circleDashRotateSpeed;

					// Collider height is 4 normally and 10 when boss and player are both farther
					// than 20 or both nearer than 6 from the anchor.
					capsuleCollider.height = 4;
					if (magPlayer > 20 && magSelf > 20)
					{
						capsuleCollider.height = 10;
					}

					if (magPlayer < 6 && magSelf < 6)
					{
						capsuleCollider.height = 10;
					}
					
					
					capsuleCollider.transform.rotation = Quaternion.LookRotation(_bossCloak.GetArenaCenterDirection()) * Quaternion.Euler(0, 90, 90);
					_currentRotationSpeed = rotateForce;
					_bossCloak.bossModel.transform.Rotate(Vector3.up, _currentRotationSpeed * Time.deltaTime);

					if (_stateTime / circleDashDuration_toUse > 1)
					{
						_currentPullZone.SetActiveState(false);
						Audio.Play(_bossCloak.audSpinStop, _bossCloak);
						ChangeState(States.Cloaking); 
					}
					break; 
				}
				case States.GetUp:
				{
					// The boss cloaks partway through rising, at about 59% of getUpDuration.
					if (_stateTime > getUpDuration / 1.7f)
					{
						_bossCloak.SetCloaked(true);
					}
					if (_stateTime >= getUpDuration)
					{
						ChangeState(_finalPhase ? States.CircleChasing : States.Chasing);
					}
					break;
				}
				case States.Diving:
				{
					_moveDelta *= 0.965f;
					transform.position += _moveDelta * Time.deltaTime;
					
					if (_finalPhase)
					{
						modelRootTransform.localScale = Vector3.Lerp(_stateStartScale, Vector3.one, _stateTime);
					}
					// After one second underwater, control passes to the bomb-launching boss
					// state.
					if (_stateTime >= 1)
					{
						_bossCloak.ChangeState<BossStateCloakBombLaunching>();
						waterSplashParticles.Play();
					}
					break;
				}
				case States.UnderWaterDash:
				{
					transform.position =
						Vector3.Lerp(_stateStartPosition, _currentGotoPosition, Mathfx.Hermite(0, 1, _stateTime / underwaterDashDuration));
					
					// Arrival waits until the water thruster is no longer crashing before rising.
					if (_stateTime >= underwaterDashDuration)
					{
						if (!_bossCloak.waterThruster.IsCrashing)
						{
							ChangeState(States.GetUp);
						}
					}

					break;
				}
				case States.CreateWalls:
				{
					// Only on the first phase-1 visit does the boss sink toward the submerged
					// arena anchor over 2 s.
					if (_bossCloak.bossPhase == 1 && !_stateVisited[_bossCloak.bossPhase])
					{
						transform.position = Vector3.Lerp(_stateStartPosition,
							_bossCloak.GetSubmergedPosition(_bossCloak.bossArea.anchor.position), _stateTime / 2f);
					}
					
					if (_stateTime > 1.5f && !_didRumble)
					{
						CameraShakeManager.Shake(createPillarsShake);
						_didRumble = true;
					}
					// At 2 s the arena layout for the current phase is applied once; repeat visits
					// also reactivate that phase's orbs, and phase 1 restarts the arena rotation.
					if (_stateTime > 2f && !_wallsCreated)
					{
						_bossCloak.cloakBossArenaHandler.DeactivateOrbContainer();
						_wallsCreated = true;
						if (_finalPhase)
						{
							_bossCloak.cloakBossArenaHandler.SetArenaPhase(_bossCloak.bossPhase);
						}
						else
						{
							cloakBossArenaHandler.SetArenaPhase(_bossCloak.bossPhase);
							if (_bossCloak.bossPhase == 0)
							{
								cloakBossArenaHandler.ActivateOrbPhase0();
							}
						}
						
						if (_stateVisited[_bossCloak.bossPhase])
						{
							if (_bossCloak.bossPhase == 0)
							{
								cloakBossArenaHandler.ActivateOrbPhase0();
							}

							if (_bossCloak.bossPhase == 1)
							{
								cloakBossArenaHandler.ActivateOrbPhase1();
								if (_stateVisited[_bossCloak.bossPhase])
								{
									cloakBossArenaHandler.GetCurrentPhaseObject().SetArenaIsRotating(true);
								}
							}
							if (_bossCloak.bossPhase == 2)
							{
								cloakBossArenaHandler.ActivateOrbPhase2(2);
							}
						}
					}
					// Next step: the first phase-0 visit chases, the first phase-1 visit builds
					// the whirlwind, every other case dashes underwater.
					if (_stateTime > createPillarsDuration)
					{
						if (_bossCloak.bossPhase == 0 && !_stateVisited[_bossCloak.bossPhase])
						{
							ChangeState(States.Chasing);
						}
						else
						{
							ChangeState(_bossCloak.bossPhase == 1 && !_stateVisited[_bossCloak.bossPhase] ? States.CreateWhirlwind : States.UnderWaterDash);
						}
					}
					break;
				}
				case States.CreateWhirlwind:
				{
					_bossCloak.cloakBossArenaHandler.GetCurrentPhaseObject().SetArenaIsRotating(true);
					// The pillar rotation speed follows a curve over time spent in this state.
					_bossCloak.cloakBossArenaHandler.GetCurrentPhaseObject().SetRotateSpeedFactor(createWhirlWindPillarRotateCurve.Evaluate(_stateTime));
					_bossCloak.SetCloaked(false);

					distance = GetDistanceToAudioMeasurePoint();
					// Distance is clamped to 2.5–26, normalised, then inverted so near is 1; e.g.
					// 7.2 gives (7.2 − 2.5)/23.5 = 0.2, set as 0.8.
					var paramValue = (Mathf.Clamp(distance, minAudioDistance, maxAudioDistance) - minAudioDistance) / (maxAudioDistance - minAudioDistance);
					paramCirclingDistance.Set(paramValue * -1 + 1);
					
					
					if (!isCirclingAudioPlaying)
					{
						Audio.Play(_bossCloak.audCircling, this);
						isCirclingAudioPlaying = true;
					}
					if (_stateTime > createWhirlWindDuration)
					{
						ChangeState(States.Chasing);
					}
					

					
					break;
				}
				case States.Idle:
					break;
				default:
					// Every enum value has a case, so this is reached only with an undefined
					// value.
					throw new ArgumentOutOfRangeException();
			}
		}

		public enum States
		{
			GetUp,
			Idle,
			Cloaking,
			CircleChasing,
			Chasing,
			Aiming,
			Suck,
			CreateWhirlwind,
			DashPrepare,
			DashFeint,
			CircleDashPrepare,
			Dashing,
			CircleDashing,
			Diving,
			UnderWaterDash,
			CreateWalls
			
		}

		/// <summary>
		/// Grabs the player when they are within 2 units of a point one unit ahead of the boss;
		/// returns false while the player is invincible so the dash carries on.
		/// </summary>
		private bool DoPlayerInFromCheck()
		{
			if (Vector3.Distance(transform.position + transform.forward, Globals.player.transform.position) < 2)
			{
				if (Globals.instance.isPlayerInvincible) return false;
				_bossCloak.ChangeState<BossStateCloakGrabPlayer>();
				// The grab state gets an initial bounce velocity only if the switch actually took
				// place.
				if (_bossCloak.GetCurrentState() is BossStateCloakGrabPlayer state)
				{
					state.BounceVelocity();
				}
				return true;
			}

			return false;
		}

		private void RotateTowardsPlayer()
		{
			// Turns the model toward the player on the horizontal plane at up to 100 degrees per
			// second.
			Quaternion wanted = Quaternion.LookRotation(_bossCloak.GetPlayerDirection2D(), Vector3.up);
			Quaternion current = _bossCloak.bossModel.transform.localRotation;
			_bossCloak.bossModel.transform.localRotation = Quaternion.RotateTowards(current, wanted, 100 * Time.deltaTime);
		}
		
		/// <summary>
		/// Returns a radial step that closes the gap between the player's and the boss's distance
		/// from the anchor. E.g. player at 12, boss at 10, effect 1, dt 0.02 gives 0.04 outward;
		/// effect 0 gives zero.
		/// </summary>
		private Vector3 GetCircleDashHomingPosition(float effect)
		{
			var arenaPosition = _bossCloak.bossArea.anchor.position;
			var playerDistance = Globals.player.transform.position.Flattened() - arenaPosition.Flattened();
			var selfDistance = transform.position.Flattened() - arenaPosition.Flattened();
			var distanceDif = (playerDistance.magnitude - selfDistance.magnitude) * effect;
			var distanceVector = selfDistance.normalized * (distanceDif * Time.deltaTime);

			return distanceVector;
		}

		private bool IsCurrentSpotStillNextToPlayer()
		{
			// True while the spot chosen on entry is still the one GetCircleChaseSpot would pick
			// now.
			return _currentCircleChaseSpot == GetCircleChaseSpot();
		}

		/// <summary>
		/// Finds the start spot nearest the player and returns the next one in the array, wrapping,
		/// e.g. nearest last spot yields index 0.
		/// </summary>
		private Transform GetCircleChaseSpot()
		{
			int closestSpotIndex = 0;
			float closestSpotValue = float.MaxValue;
			for (int i = 0; i < circleDashStartSpots.Length; i++)
			{
				var distance = Vector3.Distance(circleDashStartSpots[i].position, Globals.player.transform.position);
				if (distance < closestSpotValue)
				{
					closestSpotValue = distance;
					closestSpotIndex = i;
				}
			}
			
			return circleDashStartSpots[(int)Mathf.Repeat(closestSpotIndex + 1, circleDashStartSpots.Length)];
		}

		private Vector3 GetChasePosition()
		{
			var playerPosition = Globals.player.transform.position.Flattened();

			// The scan starts at a random index and wraps through every spot once, taking the
			// first spot 5–15 units from the player and over 5 from the boss. The fallback is a
			// separate random draw.
			var randomPositionIndex = Random.Range(0, dashStartPositions.Length);
			var result = dashStartPositions[Random.Range(0, dashStartPositions.Length)].position; 
			for (int i = randomPositionIndex; i < dashStartPositions.Length + randomPositionIndex; i++)
			{
				var listIndex = (int)Mathf.Repeat(i, dashStartPositions.Length);
				var possibleResult = dashStartPositions[listIndex].position;
				if ((playerPosition - possibleResult).magnitude < 15f && (playerPosition - possibleResult).magnitude > 5f)
				{
					
					if (Vector3.Distance(_bossCloak.transform.position, possibleResult) > 5)
					{
						result = possibleResult;
						break;
					}
				}
			}
			
			return result;
		}

		private void ChangeState(States newState)
		{
			// Suck and spinning rumbles stop on every transition; states that want them restart
			// them below.
			RumbleManager.StopRumble(rumbleSuck, this.gameObject);
			RumbleManager.StopRumble(rumbleCircleSpinning, this.gameObject);
			var startPosition = transform.position;
			switch (newState)
			{
				case States.Cloaking:
				{
					
					_moveDelta *= 0.8f;
					pillarCollider.enabled = false;
					_bossCloak.SetCloaked(true);

					_stateStartScale = modelRootTransform.localScale;
					_stateStartRotationSpeed = _currentRotationSpeed;
					
					break;
				}
				case States.Chasing:
				{
					capsuleCollider.height = 2;
					if (_finalPhase)
					{
						_bossCloak.cameraLogic.TransitionToPhase3GroundChaseCam(4);
					}
					else
					{
						_bossCloak.cameraLogic.TransitionToGroundBattleCam(4);
					}

					pillarCollider.enabled = false;
					
					_currentGotoPosition = GetChasePosition();
					_stateStartPosition = transform.position;
					
					// Targets under 3 units away skip chasing: the aim/suck choice is made at once
					// and the recursive call sets the state, hence the early return.
					if (Vector3.Distance(_currentGotoPosition, _stateStartPosition) < 3f)
					{
						ChangeState((_bossCloak.bossPhase == 1 && (_stateDashes + 1) % 3 == 0) ? States.Suck : States.Aiming);
						return;
					}
					if (_bossCloak.bossPhase == 1 && _stateDashes > 0)
					{
						cloakBossArenaHandler.ActivateOrbPhase1();
					}
					_bossCloak.SetCloaked(true);
					break;
				}
				case States.Suck:
				{
					RumbleManager.Rumble(rumbleSuck, this.gameObject);
					_bossCloak.SetCloaked(false);
					_pullPrefabInstantiated = false;
					_bossCloak.cloakBossAnimInterface.PlayVortex();
					Audio.Play(_bossCloak.audSuck, _bossCloak);
					break;
				}
				case States.CircleChasing:
				{
					capsuleCollider.height = 6;
					pillarCollider.enabled = false;
					_currentCircleChaseSpot = GetCircleChaseSpot();
					
					_currentGotoPosition = _bossCloak.GetPositionOnWaterSurface(_currentCircleChaseSpot.position);
					_moveDelta = Vector3.zero;
					
					var circleSpotDistance = (_currentGotoPosition - transform.position).magnitude;
					// Chase duration is 0.1 s per unit, e.g. 30 units gives 3 s; the floor keeps
					// the curve parameter from dividing by zero.
					_circleChaseDuration = Mathf.Max(circleSpotDistance * 0.1f, 0.01f);
					// Momentum per second comes from the last frame's step; unscaled time is used
					// when game time is paused.
					if (Time.deltaTime > 0)
					{
						_startMomentum = _currentMomentum / Time.deltaTime;
					}
					else
					{
						_startMomentum = _currentMomentum / Time.unscaledDeltaTime;
					}
					
					if (_bossCloak.bossPhase == 2 && _stateDashes > 0)
					{
						cloakBossArenaHandler.ActivateOrbPhase2(0.5f);
					}
					
					_stateStartPosition = transform.position;
					_stateDashes++;
					break;
				}
				
				case States.Aiming:
				{
					// In phase 0, aiming near a broken orb pillar (under 5 units) is postponed
					// with another chase, at most 5 times, which also bounds the Chasing/Aiming
					// recursion.
					if (_bossCloak.bossPhase == 0 && _bossCloak.cloakBossArenaHandler.CurrentOrbPillar.IsBroken)
					{
						var distanceToEdge = (_bossCloak.cloakBossArenaHandler.CurrentOrbPillar.transform.position.Flattened() - transform.position.Flattened()).magnitude;
						if (distanceToEdge < 5 && _dashPostpones < 5)
						{
							_dashPostpones++;
							ChangeState(States.Chasing);
							return;
						}
					}
					
					_dashPostpones = 0;
					pillarCollider.enabled = true;
					_currentAimTime = 1f;
					_bossCloak.SetCloaked(false);
					
					
					break;
				}
				case States.DashPrepare:
				{
					pillarCollider.enabled = true;
					
					
					_moveDelta = Vector3.zero;
					_bossCloak.SetCloaked(false);
					
					_moveDelta = Vector3.zero;
					_currentDashPrepareDuration = dashPrepareDuration;
					
					
					if (!_quickDashPrepare)
					{
					_bossCloak.cloakBossAnimInterface.PlayDashPrepare();
					}

					if (_quickDashPrepare)
					{
						// After a feint the wind-up is 40% of dashPrepareDuration and plays no
						// prepare animation.
						_currentDashPrepareDuration *= 			0.4f;
						
					}
					break;
				}
				case States.DashFeint:
				{
					_bossCloak.SetCloaked(true);
					_stateStartPosition = transform.position;


					// Feint target is dashFeintLength sideways from the player direction; if that
					// lands beyond bossArea.size + 2, the opposite side is used with the other
					// strafe animation.
					_currentGotoPosition = _feintStartPosition + (Vector3.Cross(_bossCloak.GetPlayerDirection2D(), Vector3.up) * dashFeintLength);
					if ((_currentGotoPosition - _bossCloak.bossArea.anchor.position).magnitude > _bossCloak.bossArea.size + 2)
					{
						_currentGotoPosition = _feintStartPosition + (Vector3.Cross(_bossCloak.GetPlayerDirection2D(), Vector3.up) * (dashFeintLength * -1));
						_bossCloak.cloakBossAnimInterface.PlayDashStrafeRight();
					}
					else
					{
						_bossCloak.cloakBossAnimInterface.PlayDashStrafeLeft();
					}
					
					break;
				}
				case States.Dashing:
				{
					RumbleManager.Rumble(rumbleDash, this.gameObject);
					pillarCollider.enabled = true;
					_bossCloak.SetCloaked(false);
					
					_stateStartPosition = startPosition;
					// Dash length is the player distance plus overshoot, clamped to the min and
					// max; e.g. 10 + 6 = 16 with limits 8 and 20 stays 16.
					var distance = Mathf.Min(Mathf.Max(_bossCloak.GetPlayerDistance() + dashOvershoot, dashMinDistance), dashMaxDistance);
					_currentGotoPosition = _bossCloak.GetPositionOnWaterSurface(startPosition + (_dashDirection * distance));
					
					_moveDelta = Vector3.zero;
					
					_stateDashes++;
					_bossCloak.SetCloaked(false);
					_bossCloak.cloakBossAnimInterface.PlayDash();
					
					_wallCollideDash = false;
					// Marks dashes that run more than 2 units past the arena edge so each dash
					// frame checks for a grab.
					if (distance > _bossCloak.bossArea.DistanceToEdge(startPosition, _dashDirection.normalized) + 2)
					{
						_wallCollideDash = true;
					}
					
					// Duration scales with length, e.g. 16 / 32 = 0.5 s; the 0.01 floor protects
					// the division in Dashing.
					_currentDashDuration = Mathf.Max(distance / dashSpeed, 0.01f);
					break;
				}
				case States.GetUp:
				{
					RumbleManager.Rumble(rumbleDiveUp, this.gameObject);
					CameraShakeManager.Shake(shakeDiveUp);
					_stateStartPosition = transform.position;
					// Rises at the water surface above its position, shifted by the boss velocity,
					// with the splash placed there.
					_currentGotoPosition = _bossCloak.GetPositionOnWaterSurface(startPosition) + _bossCloak.BossVelocity;
					waterSplashParticles.transform.position = _currentGotoPosition;
					waterSplashParticles.Play();
					_bossCloak.SetCloaked(false);
					_bossCloak.cloakBossAnimInterface.PlayAscend();
					break;
				}
				case States.Diving:
				{
					
					RumbleManager.Rumble(rumbleDiveDown, this.gameObject);
					CameraShakeManager.Shake(shakeDiveDown);
					_bossCloak.SetCloaked(false);
					_stateStartPosition = transform.position;
					_currentGotoPosition = _stateStartPosition;
					
					
					_bossCloak.cloakBossAnimInterface.PlayDive();
					_stateStartScale = modelRootTransform.localScale;
					
					_bossCloak.cameraLogic.TransitionToAirBattleCam(3.5f, 0);
					break;
				}
				case States.UnderWaterDash:
				{
					// A player farther than underwaterDashLength makes the boss rise in place
					// instead.
					if (_bossCloak.GetPlayerDistance() > underwaterDashLength)
					{
						ChangeState(States.GetUp);
						return;
					}
					
					// Surfaces 16 units past the player on the side facing away from the anchor.
					var direction = (_bossCloak.bossArea.anchor.position - _bossCloak.GetPlayerPosition2D()).normalized;
					
					_stateStartPosition = transform.position;
					_currentGotoPosition = _bossCloak.GetSubmergedPosition(_bossCloak.GetPlayerPosition2D() + (direction * 16));
					_bossCloak.SetCloaked(false);
					
					break;
				}
				case States.CreateWalls:
				{
					RumbleManager.Rumble(rumbleCreateWalls, this.gameObject);
					_currentGotoPosition = _bossCloak.GetSubmergedPosition(transform.position);
					
					_stateStartPosition = startPosition;
					// Only phase 1 cloaks while the walls rise.
					if (_bossCloak.bossPhase != 1)
					{
						break;
					}
					_bossCloak.SetCloaked(true);
					break;
				}
				case States.CircleDashing:
				{
					RumbleManager.Rumble(rumbleCircleSpinning, this.gameObject);
					circleDashCounter++;
					var dist = _bossCloak.GetArenaCenterDistance();
					
					// Spins get longer farther from the centre: dist 15 gives t = 0.5, and a third
					// spin (randAmount 2) adds 1 s to circleDashDuration.
					float t = Mathf.InverseLerp(8f, 22f, dist);
					float randAmount = 0f;
					if (circleDashCounter > 3)
					{
						randAmount = 3.2f;
					}
					else if (circleDashCounter > 2)
					{
						randAmount = 2.0f;
					}
					else if (circleDashCounter > 1)
					{
						randAmount = 1.0f;
					}
					circleDashDuration_toUse = circleDashDuration + (randAmount * t);
					
					_dashDirection = _bossCloak.GetPlayerDirection2D();
					pillarCollider.enabled = true;
					_bossCloak.SetCloaked(false);
					
					
					_stateDashes++;
					break;
				}
				case States.CircleDashPrepare:
				{
					circleDashDuration_toUse = circleDashDuration;
					// The pull zone stays active through prepare and the base spin time, starting
					// at zero force that CircleDashing ramps up.
					_currentPullZone.activeDuration = circleDashDuration_toUse + circleDashPrepareDuration;
					_currentPullZone.maxPullForce = 0;
					_currentPullZone.SetActiveState(true);
					_currentPullZone.objectsObstructPull = true;
					_moveDelta = Vector3.zero;
					_bossCloak.SetCloaked(false);
					
					
					_currentDashPrepareDuration = circleDashPrepareDuration;
					
					
					_bossCloak.cloakBossAnimInterface.PlayShuriken();
					
					Audio.Play(_bossCloak.audSpinStart, _bossCloak);

					// Clearing momentum means a later CircleChasing starts with the default arc.
					_currentMomentum = Vector3.zero;
					break;
				}
				case States.CreateWhirlwind:
				{
					RumbleManager.Rumble(rumbleCreatePillars, this.gameObject);

					// Whirlwind starts submerged at the anchor facing 180 degrees, with the splash
					// 4 units above the surface.
					_stateStartPosition = _bossCloak.GetSubmergedPosition(_bossCloak.bossArea.anchor.position);
					transform.position = _stateStartPosition;
					_currentGotoPosition = _bossCloak.GetPositionOnWaterSurface(_stateStartPosition) + Vector3.up * 4f;
					_bossCloak.bossModel.transform.localRotation = Quaternion.Euler(0, 180, 0);
					
					waterSplashParticles.transform.position = _currentGotoPosition;
					waterSplashParticles.Play();
					
					_bossCloak.SetCloaked(true);
					_bossCloak.cloakBossAnimInterface.PlayPhase2Intro();
					break;
				}
				case States.Idle:
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
			}
			// Reset last so the update starts the state at time 0; redirecting cases returned
			// early so this does not overwrite their target state.
			_stateTime = 0;
			_currentState = newState;
		}

		public States GetCurrentState()
		{
			return _currentState;
		}

		/// <summary>
		/// Distance from the model root to the audio point; CreateWhirlwind maps it to the circling
		/// parameter.
		/// </summary>
		public float GetDistanceToAudioMeasurePoint()
		{
			return (Vector3.Distance(modelRootTransform.position, audioDistanceMeasurePoint.position));
		}
	}
}
