/*
 * Runs a multi-phase arena boss as a state machine. Each nested state is a serialized
 * MiniStateBase registered in Start, and each one moves the boss, drives tiles, animation, rumble
 * and camera shake through the shared arena handler and TeleportBossAnim, then hands control on
 * with ChangeState. The main loop is CircleChase stepping around the ring, breaking into Dash or,
 * in the final phase, SuperDash, and grabbing the player through CaughtPlayer. Bomb orb hits come
 * in through ReceiveBombOrb, are counted in _damageHits and lead through BombOrbImpact and
 * StompChase to EndPhase. A nested PlayerPush, ticked from Update before the states, flies the
 * player along a jump arc.
 */
using System;
using System.Collections.Generic;
using CameraShake;
using Gameplay.StateMachine;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Gameplay.Bosses.Teleport
{
	/// <summary>
	/// The nested state classes read private members such as _damageHits, _isFinalPhase, JumpLerp
	/// and CanCatchPlayer through their stateMachine reference, which C# allows because they are
	/// nested types, so those members act as shared state across all phases.
	/// </summary>
	[RequireComponent(typeof(Renderer))]
	public class BossTeleport : MiniStateMachine<BossTeleport>
	{
		[Header("Arena stuff")]
		public Transform arenaCenter;
		/// <summary>
		/// Every state goes through this handler for tiles, bomb orbs, camera changes and fight
		/// flow, so it must be assigned before Start runs.
		/// </summary>
		public BossTeleportArenaHandler arenaHandler;

		[Header("States")]
		[SerializeField]
		protected Dormant dormant;
		[SerializeField]
		protected WakeUp wakeUp;
		[SerializeField]
		protected Idle idleState;
		[SerializeField]
		protected CircleChase circleState;
		[SerializeField]
		protected Dash dash;
		[SerializeField]
		protected EndPhase endPhase;
		[SerializeField]
		protected CaughtPlayer caughtPlayer;
		[SerializeField]
		protected JumpToCircle jumpToCircle;
		[SerializeField]
		protected WaitInArenaCenter waitInArenaCenter;
		[SerializeField]
		protected BombOrbImpact bombOrbImpact;
		[SerializeField]
		protected DisableTiles disableTiles;
		[SerializeField]
		protected StompChase stompChase;
		[SerializeField]
		protected LastPhase lastPhase;
		[SerializeField]
		protected SuperDash superDash;

		/// <summary>
		/// Written by CircleChase each time the boss steps off a tile, just before it moves onto
		/// the next one.
		/// </summary>
		private BossTeleportArenaTile _lastVisitedTile;
		
		[Header("Jump")]
		[AnimationCurveClamped.ClampedCurve]
		public AnimationCurve jumpHeightCurve;
		[AnimationCurveClamped.ClampedCurve]
		public AnimationCurve jumpMoveCurve;
		
		/// <summary>
		/// Bomb orb hits taken. Each BombOrbImpact entry adds one, RestartBoss clears it and
		/// LastPhase forces it to 4. At three or more, impacts use the longer body-death timing and
		/// StompChase ends in EndPhase instead of returning to the ring.
		/// </summary>
		private int _damageHits;
		/// <summary>
		/// Set by LastPhase or the Phase3 debug start, cleared by RestartBoss. It switches orb
		/// impacts straight to EndPhase, lets CircleChase pick SuperDash instead of Dash, and
		/// changes how tiles are restored.
		/// </summary>
		private bool _isFinalPhase;
		private bool _shieldActive = false;
		/// <summary>
		/// Guards FirstFrame so its work runs only on the first Update that reaches the state
		/// machine.
		/// </summary>
		private bool _didRunFirstFrame = false;

		/// <summary>
		/// Covers both dash states, whereas IsInDashState below matches only the plain Dash.
		/// </summary>
		public bool isDashing => GetCurrentState() is Dash or SuperDash;
		public BossTeleportArenaTile LastVisitedTile => _lastVisitedTile;
		public int DamageHits => _damageHits;
		public bool IsFinalPhase => _isFinalPhase;
		
		public TeleportBossAnim teleportBossAnim;
		
		public ParticleSystem particlesCharge;
		public ParticleSystem particlesTarget;
		public ParticleSystem particlesDisappear;
		private ParticleSystem.EmissionModule _particlesChargeEmission;
		/// <summary>
		/// Once set by SetBossDefeated, Update no longer ticks the state machine and only finishes
		/// a pending player push.
		/// </summary>
		private bool _bossDefeated;

		public bool ShieldActive => _shieldActive;

		public bool IsInStompChaseState()
		{
			return GetCurrentState() is StompChase;
		}

		public bool IsInDamagedState() => GetCurrentState() is BombOrbImpact;
		public bool IsInDashState() => GetCurrentState() is Dash;

		[RuntimeInfo]
		string EditorInfo()
		{
			return GetEditorInfo();
		}

		private void Start()
		{
			// The debug start phase enum is passed to the animation as its integer value.
			teleportBossAnim.Init((int)arenaHandler.debugStartPhase);

			_particlesChargeEmission = particlesCharge.emission;

			// All states must be registered before the first ChangeState, because ChangeState
			// looks them up by type.
			AddState(dormant, this);
			AddState(wakeUp, this);
			AddState(idleState, this);
			AddState(circleState, this);
			AddState(dash, this);
			AddState(endPhase, this);
			AddState(caughtPlayer, this);
			AddState(jumpToCircle, this);
			AddState(waitInArenaCenter, this);
			AddState(disableTiles, this);
			AddState(stompChase, this);
			AddState(bombOrbImpact, this);
			AddState(lastPhase, this);
			AddState(superDash, this);
			
			// Dormant.OnEnter deactivates the boss GameObject, so Update does not run again until
			// WakeUp reactivates it.
			ChangeState<Dormant>();

			// Checked after entering Dormant, so a Phase3 debug start only marks the boss as final
			// phase and leaves the states to be started from outside.
			if (arenaHandler.debugStartPhase == BossTeleportArenaHandler.DebugStartPhases.Phase3)
			{
				_isFinalPhase = true;
			}
		}

		private void FirstFrame()
		{
			// SetShieldActive returns early when the value does not change, so this reaches the
			// animation only if a state turned the shield on during the first tick.
			if (_didRunFirstFrame) return;

			_didRunFirstFrame = true;
			
			SetShieldActive(false);
		}

		private BossTeleportArenaTile GetTile(int index)
		{
			// Wraps the index into the tile array in both directions. With six tiles, index -1
			// becomes 5 and index 7 becomes 1, so callers can add or subtract offsets freely.
			index = (int) Mathf.Repeat(index, arenaHandler.arenaTiles.Length);
			return arenaHandler.arenaTiles[index];
		}

		private Vector3 GetPlayerDirection()
		{
			return Globals.player.transform.position - transform.position;
		}

		private bool IsOppositePlayerField(BossTeleportArenaTile currentTile)
		{
			// Compares the field index of the tile under the player with the given tile. For
			// example, fields 1 and 4 give true and fields 2 and 4 give false.
			var fieldIndex1 = arenaHandler.GetArenaTileAtPosition(Globals.player.transform.position).fieldIndex;
			var fieldIndex2 = currentTile.fieldIndex;

			return Math.Abs(fieldIndex1 - fieldIndex2) == 3;
		}

		public void WakeUpBoss()
		{
			ChangeState<WakeUp>();
		}

		public void SetDormant()
		{
			ChangeState<Dormant>();
		}

		public void RestartBoss()
		{
			// Clears the per-fight progress (scale, hit count, stomp target, final phase) before
			// jumping back onto the ring.
			transform.localScale = Vector3.one;
			_damageHits = 0;
			stompChase.SetStompCount(0);
			_isFinalPhase = false;
			// The callback runs when JumpToCircle finishes. SetDirection has to follow
			// ChangeState<CircleChase>, because CircleChase.OnEnter picks a random direction that
			// would otherwise overwrite it. Longest makes the boss start circling away from the
			// teleport orb.
			ChangeState<JumpToCircle>(onDone: () =>
			{
				ChangeState<CircleChase>();
				circleState.SetDirection(CircleChase.DirectionModes.Longest, arenaHandler.bossTeleportOrb.transform.position);
			});
		}

		public void StartNewPhase(int phase)
		{
			// Any phase value other than 1 or 2 only moves the boss to the arena center and resets
			// its scale, leaving the current state running.
			transform.position = arenaCenter.transform.position;
			transform.localScale = Vector3.one;
			if (phase == 1)
			{
				ChangeState<DisableTiles>();
			}
			if (phase == 2)
			{
				ChangeState<LastPhase>();
			}
		}

		public void WaitInCenter()
		{
			ChangeState<WaitInArenaCenter>();
		}

		private void ResetColor()
		{
			
		}

		private Vector3 JumpLerp(Vector3 start, Vector3 end, float jumpHeight, float t)
		{
			// Shortcut that uses the boss's shared jumpHeightCurve.
			return JumpLerp(start, end, jumpHeightCurve, jumpHeight, t);
		}
		/// <summary>
		/// Moves linearly from start to end and adds a vertical offset of curve(t) times
		/// jumpHeight. Vector3.Lerp clamps t to 0..1. For example, with height 6 and a curve value
		/// of 1 at t = 0.5, the result is the midpoint raised by 6 units.
		/// </summary>
		private Vector3 JumpLerp(Vector3 start, Vector3 end, AnimationCurve curve, float jumpHeight, float t)
		{
			return Vector3.Lerp(start, end, t) + Vector3.up * (curve.Evaluate(t) * jumpHeight);
		}

		private bool CanCatchPlayer()
		{
			// Builds the point on the ray from the arena center toward the boss (flattened) that
			// lies at the player's own distance from the center. Catching then depends on how
			// close the player is to that point, so the player is in danger when standing in the
			// boss's radial line.
			var arenaCenterToBossDirection = teleportBossAnim.transform.position - arenaCenter.position;
			arenaCenterToBossDirection.y = 0f;
			arenaCenterToBossDirection.Normalize();
			var playerToArenaCenter = arenaCenter.position - Globals.player.transform.position;
			playerToArenaCenter.y = 0f;
			var distanceFromCenterToPlayer = playerToArenaCenter.magnitude;
			var relativeBossMirrorPosition = arenaCenter.position + arenaCenterToBossDirection * distanceFromCenterToPlayer;
			relativeBossMirrorPosition.y = Globals.player.transform.position.y;
			// Squared distance is compared below against a squared threshold, so no square root is
			// needed.
			var relativeDistanceToMirror = (relativeBossMirrorPosition - Globals.player.transform.position).sqrMagnitude;

			var currentBossDistance = relativeBossMirrorPosition - teleportBossAnim.transform.position;
			currentBossDistance.y = 0f;
			// The catch radius shrinks as the boss gets farther from that point. At 0 units away
			// it is 5.25. From 5 units on it is 2. At 2.5 units the lerp value is 0.5, giving
			// 3.625.
			var lerpValue = Mathf.InverseLerp(0f, 5f, currentBossDistance.magnitude);
			var safeDistanceSqrt = Mathf.Lerp(5.25f, 2f, lerpValue);

			// No catch is reported while the teleport orb is about to teleport, which leaves the
			// player a window to escape by warping.
			return relativeDistanceToMirror < safeDistanceSqrt * safeDistanceSqrt && arenaHandler.bossTeleportOrb.IsAboutToTeleport == false;
		}
		
		public void ReceiveBombOrb(Vector3 impactDirection, bool tutorialImpact = false)
		{
			bool causedPushBack = false;
			// If the orb hits while the boss is holding the player, the player is thrown onto a
			// neighbouring intact tile when GetDropTile finds one.
			if (GetCurrentState() is CaughtPlayer)
			{
				var dropTile = GetDropTile();
				if (dropTile != null)
				{
					float extrapolateForwardDuration = 2f;
					var currentPosition = transform.position;
					var directionToTile = (dropTile.Position - currentPosition).normalized;
					directionToTile.y = 0f;
					// The throw starts 2 units toward the drop tile and 2 units up from the boss,
					// so the player leaves the boss's arm rather than its center.
					var startPosition = currentPosition + directionToTile * 2f + Vector3.up * 2f;
					// The landing point is jittered by up to 2 units on both the x and z axes
					// around the drop tile center.
					var targetPosition = dropTile.Position + Vector3.left * Random.Range(-extrapolateForwardDuration, extrapolateForwardDuration) + Vector3.forward * Random.Range(-extrapolateForwardDuration, extrapolateForwardDuration);
					// 1.2 s flight, 0.3 s landing stun, arc height 4, with the player spinning in
					// the air.
					_playerPush = new PlayerPush(this, startPosition, targetPosition, 1.2f, 0.3f, 4f, true);
					causedPushBack = true;
				}
			}

			// With the shield up the hit changes nothing except the throw above. Otherwise the
			// impact direction must be set before ChangeState, because BombOrbImpact.OnEnter uses
			// it immediately to pick the knock-back target.
			if (!_shieldActive)
			{
				if (tutorialImpact)
				{
					bombOrbImpact.SetTutorialImpact();
					bombOrbImpact.SetImpactDirection(Vector3.zero);
				}
				else if (causedPushBack && !_isFinalPhase)
				{
					// After a throw outside the final phase, the knock-back uses the negated
					// arena-center direction instead of the orb's impact direction.
					bombOrbImpact.SetImpactDirection(arenaHandler.GetArenaCenterDirection(transform.position) * -1f);
				}
				else
				{
					bombOrbImpact.SetImpactDirection(impactDirection);
				}
				ChangeState<BombOrbImpact>();
			}
		}

		private BossTeleportArenaTile GetDropTile()
		{
			// In the final phase the neighbour is picked only by index: fields above 2 step down
			// by one and the rest step up by one, whether or not that tile is destroyed. Otherwise
			// the +1 neighbour is preferred, then −1, and null is returned when both are
			// destroyed.
			var currentTile = arenaHandler.GetArenaTileAtPosition(transform.position);

			if (_isFinalPhase)
			{
				if (currentTile.fieldIndex > 2)
				{
					return arenaHandler.GetArenaTileFromIndex(currentTile.fieldIndex - 1);
				}
				else
				{
					return arenaHandler.GetArenaTileFromIndex(currentTile.fieldIndex + 1);
				}
			}

			var targetTilePlus = arenaHandler.GetArenaTileFromIndex(currentTile.fieldIndex + 1);
			if (targetTilePlus.IsDestroyed() == false)
			{
				return targetTilePlus;
			}

			var targetTileMinus = arenaHandler.GetArenaTileFromIndex(currentTile.fieldIndex - 1);
			if (targetTileMinus.IsDestroyed() == false)
			{
				return targetTileMinus;
			}
			
			return null;
		}

		public void HandlePlayerDidTeleport()
		{
			// A teleport always ends any push in progress and gives control back to the player.
			CancelPlayerPush();
			float damageDistance = 5f;
			// The player is grabbed after teleporting if they land within 5 units horizontally of
			// the boss, unless the boss is dashing, super-dashing or dormant.
			if (Vector3.Distance(Globals.player.transform.position.Flattened(), transform.position.Flattened()) < damageDistance && 
			    GetCurrentState() is not SuperDash && 
			    GetCurrentState() is not Dash && 
			    GetCurrentState() is not Dormant)
			{
				// in the final phase the player can escape while the boss is in its end phase
				if (!(GetCurrentState() is EndPhase && _isFinalPhase))
				{
					ChangeState<CaughtPlayer>();
				}
			}
		}

		internal void SetShieldActive(bool state)
		{
			// The early return means the shield animation runs only on real on/off changes, so
			// states can call this every frame safely.
			if (_shieldActive == state) return;
			
			_shieldActive = state;
			teleportBossAnim.ShieldSetState(_shieldActive);
		}

		public void BlinkShield()
		{
			teleportBossAnim.ShieldDeflectBomb(arenaHandler.bombOrbPrefab.transform);
		}

		public void AddPlayerPushFromCenter()
		{
			// Assigning a new push replaces the one that Update is ticking.
			_playerPush = new PlayerPush(this);
		}

		public void AddPlayerPush(Vector3 direction, float distance, float height, float duration, float landStunDuration = 0.5f)
		{
			_playerPush = new PlayerPush(this, direction, distance, duration, landStunDuration, height);
		}

		void CancelPlayerPush()
		{
			if (_playerPush == null) return;

			_playerPush.Cancel();
			_playerPush = null;
		}

		public override void Update()
		{
			// The push is ticked before the defeat check, so a push that started before the defeat
			// still finishes.
			if (_playerPush != null)
			{
				_playerPush.Update();
				if (_playerPush.IsDone())
				{
					_playerPush = null;
				}
			}

			if (_bossDefeated)
			{
				// After defeat the component keeps running only until the push completes. Then it
				// disables itself.
				enabled = _playerPush != null;
				return;
			}

			// The state machine ticks first, then FirstFrame, and then the animation gets the
			// position that the states have just set.
			base.Update();
			FirstFrame();
			teleportBossAnim.OnUpdate(transform.position);
		}

		public bool IsDormant()
		{
			return GetCurrentState() is Dormant;
		}

		public bool IsPlayerCaught()
		{
			return GetCurrentState() is CaughtPlayer;
		}

		public void SetBossDefeated()
		{
			_bossDefeated = true;
			// Hides the boss visuals immediately. The component stays enabled only as long as a
			// push still needs ticking.
			teleportBossAnim.gameObject.SetActive(false);
			enabled = _playerPush != null;
		}

		private PlayerPush _playerPush;
		
		/// <summary>
		/// Takes control of the player for one scripted jump: freezes physics, moves the player
		/// along JumpLerp over the flight duration, then holds a landing stun before giving control
		/// back. Update must be called each frame until IsDone returns true.
		/// </summary>
		class PlayerPush
		{
			enum PushState
			{
				Flying,
				Land
			}
			
			/// <summary>
			/// Pushes the player outward from the arena handler's position. The landing stun is
			/// left at 0.
			/// </summary>
			public PlayerPush(BossTeleport boss)
			{
				Globals.player.FreezePhysics();
				Globals.player.playerAnimation.PlayLiftJump(false);
				Globals.player.SetPlayerIsJumping(true);
				
				_boss = boss;
				
				var playerPosition = Globals.player.transform.position;
				var bossPosition = boss.arenaHandler.transform.position;
				
				_startPosition = playerPosition;
				_duration = 1.8f;
				var toPlayerDirection = playerPosition - bossPosition;
				// The landing point is always 13 units from the center along the player's
				// direction. A player 4 units east of center lands 13 units east, which is 9 units
				// farther out.
				_targetPosition = bossPosition + toPlayerDirection.normalized * 13f;
				_height = 2f;
				_currentPushState = PushState.Flying;
				_isDone = false;
			}

			public PlayerPush(BossTeleport boss, Vector3 direction, float distance, float duration, float landStunDuration, float height)
			{
				Globals.player.FreezePhysics();
				Globals.player.playerAnimation.PlayLiftJump(false);
				Globals.player.SetPlayerIsJumping(true);
				
				_boss = boss;
				var playerPosition = Globals.player.transform.position;
				_startPosition = playerPosition;
				_duration = duration;
				// The target is the player's current position moved distance units along the
				// normalized direction. With Vector3.up, as SuperDash uses, the arc goes straight
				// up and back down near the same spot.
				_targetPosition = _startPosition + direction.normalized * distance;
				_height = height;
				_currentPushState = PushState.Flying;
				_isDone = false;
				_landStunDuration = landStunDuration;
			}
			
			/// <summary>
			/// Uses explicit world start and target positions, so the player snaps to startPosition
			/// on the first tick.
			/// </summary>
			public PlayerPush(BossTeleport boss, Vector3 startPosition, Vector3 targetPosition, float duration, float landStunDuration, float height, bool rotateInAir)
			{
				Globals.player.FreezePhysics();
				Globals.player.playerAnimation.PlayLiftJump(false);
				Globals.player.SetPlayerIsJumping(true);
				
				_boss = boss;
				_startPosition = startPosition;
				_duration = duration;
				_targetPosition = targetPosition;
				_height = height;
				_currentPushState = PushState.Flying;
				_isDone = false;
				_landStunDuration = landStunDuration;
				_rotateInAir = rotateInAir;
			}

			internal void Update()
			{
				// Once finished or cancelled, further ticks do nothing.
				if (_isDone) return;
				
				_timer += Time.deltaTime;

				switch (_currentPushState)
				{
					case PushState.Flying:
						if (_rotateInAir)
						{
							Globals.player.gfx.transform.Rotate(Vector3.forward, 500f * Time.deltaTime);
						}
						
						// t grows past 1 on the final frame. Vector3.Lerp clamps, so the
						// horizontal position stops at the target.
						Globals.player.transform.position = _boss.JumpLerp(_startPosition, _targetPosition, _height, _timer / _duration);
						if (_timer > _duration)
						{
							// Landing releases only the jumping animation. The player stays frozen
							// until the stun time also runs out.
							_currentPushState = PushState.Land;
							Land();
						}
						break;
					case PushState.Land:
						// Example: with a 0.25 s flight and a 0.15 s stun, Finish runs on the
						// first tick after 0.4 s.
						if (_timer > _duration + _landStunDuration)
						{
							Finish();
						}
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			internal bool IsDone()
			{
				return _isDone;
			}

			void Land()
			{
				Globals.player.playerAnimation.PlayLiftJumpLand(false);
				Globals.player.SetPlayerIsJumping(false);
			}

			void Finish()
			{
				Globals.player.UnFreeze();
				Globals.player.UnFreezePhysics();
				_isDone = true;
			}

			public void Cancel()
			{
				// Unlike Finish, Cancel also clears the jumping flag, because it can cut the push
				// off mid-flight before Land has run.
				Globals.player.UnFreeze();
				Globals.player.UnFreezePhysics();
				Globals.player.SetPlayerIsJumping(false);
				_isDone = true;
			}

			private Vector3 _startPosition;
			private Vector3 _targetPosition;
			private float _timer;
			private float _duration;
			private BossTeleport _boss;
			private float _height;
			private float _landStunDuration;
			private bool _rotateInAir;
			
			private PushState _currentPushState;

			private bool _isDone;
		}

		[Serializable]
		
		protected class Idle : MiniStateBase<BossTeleport>
		{
			public override void OnInit()
			{
				
			}

			public override void OnEnter()
			{
				
			}

			public override void OnUpdate(float stateTime)
			{
				
			}
		}
		
		/// <summary>
		/// Intro of the final phase. The boss rises in the center, hovers, raises its shield, then
		/// turns the arena into its final layout and jumps back to the ring.
		/// </summary>
		[Serializable]
		protected class LastPhase : MiniStateBase<BossTeleport>
		{
			enum States
			{
				AppearFromCenter,
				Hover
			}

			private States _currentState;

			private Vector3 _hoverPosition;
			private Vector3 _stateStartPosition;
			private Vector3 _stateTargetPosition;

			private float _stateTimer;
			
			[AnimationCurveClamped.ClampedCurve]
			public AnimationCurve jumpCurve;
			public RumbleSettings rumbleCreateShield;

			public override void OnInit()
			{
			}

			public override void OnEnter()
			{
				ChangeState(States.AppearFromCenter);
				stateMachine.teleportBossAnim.PlayPhaseIntro(3);
				// Starting at 4 hits means every later impact already counts as three or more.
				stateMachine._damageHits = 4;
				stateMachine._isFinalPhase = true;
			}

			void ChangeState(States newState)
			{
				_stateStartPosition = transform.position;
				_stateTimer = 0f;
				_currentState = newState;
				switch (newState)
				{
					case States.AppearFromCenter:
						_stateTargetPosition = stateMachine.arenaCenter.position + Vector3.up * 2f;
						break;
					case States.Hover:
						_hoverPosition = transform.position;
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
				}
			}

			public override void OnUpdate(float stateTime)
			{
				_stateTimer += Time.deltaTime;

				switch (_currentState)
				{
					case States.AppearFromCenter:
						if (_stateTimer > 1f)
						{
							ChangeState(States.Hover);
						}
						break;
					case States.Hover:
						// ShieldActive becomes true right after the call, so the rumble and shield
						// activation happen only once.
						if (_stateTimer > 1f && stateMachine.ShieldActive == false)
						{
							RumbleManager.Rumble(rumbleCreateShield, stateMachine.gameObject, false);
							stateMachine.SetShieldActive(true);
						}
						// The bob uses the whole state time rather than the sub-state timer. It
						// moves up to 1 unit above and below the recorded hover position.
						transform.position = _hoverPosition + Vector3.up * Mathf.Sin(stateTime);
						// After 4 s of hovering the final arena is set up and the boss jumps to
						// the ring. Entering JumpToCircle leaves this state on the same frame.
						if (_stateTimer > 4f)
						{
							stateMachine.arenaHandler.SetFinalArena();
							stateMachine.ChangeState<JumpToCircle>(onDone: () =>
							{
								stateMachine.ChangeState<CircleChase>();
							});
						}
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Reaction to a bomb orb hit. The boss is knocked back along the impact direction, tiles
		/// are restored, orb spawning is paused, and the state either ends the phase or starts a
		/// stomp chase sized by the hit count.
		/// </summary>
		[Serializable]
		protected class BombOrbImpact : MiniStateBase<BossTeleport>
		{
			enum State
			{
				RepelDamage,
				Impact,
				ReActivateShield
			}
			
			[AnimationCurveClamped.ClampedCurve]
			public AnimationCurve damageImpactCurve;

			public float impactDuration;
			public float bodyDeathImpactDuration;
			
			private float _currentStateTimer;
			private State _currentState;

			private Vector3 _stateStartPosition;
			private Vector3 _stateTargetPosition;
			private Vector3 _impactDirection;
			private bool _tutorialImpact;

			[AnimationCurveClamped.ClampedCurve]
			public AnimationCurve swallowOrbScaleCurve;
			private float _currentShakeAmount;
			private MaterialPropertyBlock _materialPropertyBlock;
			private Color _initialColor;
			public CameraShakeSettingsBase bombImpactShake;

			public override void OnInit()
			{
				_materialPropertyBlock = new MaterialPropertyBlock();
			}

			public override void OnEnter()
			{
				// The hit is counted on entry, before SetState(Impact) reads the count to choose
				// the knock-back distance.
				stateMachine._damageHits++;
				stateMachine.arenaHandler.StopAllTileWarnings();
				
				stateMachine.arenaHandler.SetBombOrbSpawnPaused(true);

				_tutorialImpact = false;
				
				// The final phase resets every tile. Other phases only undestroy them.
				if (stateMachine._isFinalPhase)
				{
					stateMachine.arenaHandler.ResetAllTiles();
				}
				else
				{
					stateMachine.arenaHandler.UnDestroyAllTiles();
				}

				stateMachine.arenaHandler.bossTeleportOrb.SetTargetVisual(true);
				SetState(State.Impact);
			}

			public override void OnExit()
			{
				// Scale is restored on any exit, since other states may change it.
				stateMachine.transform.localScale = Vector3.one;
				if (stateMachine._isFinalPhase)
				{
					stateMachine.arenaHandler.ResetAllTiles();
					stateMachine.arenaHandler.UnDestroyAllTiles();
				}
			}

			public void SetTutorialImpact()
			{
				_tutorialImpact = true;
			}

			private void SetState(State newState)
			{
				_currentStateTimer = 0f;
				_stateStartPosition = transform.position;
				switch (newState)
				{
					case State.RepelDamage:
						// Backs the boss off 1 unit directly away from the player.
						_stateTargetPosition = _stateStartPosition - stateMachine.GetPlayerDirection().normalized * 1f;
						break;
					case State.Impact:
						_currentShakeAmount = 0f;
						// The first two hits knock the boss 2 units, later hits 3 units. A zero
						// impact direction, as used for tutorial hits, gives no movement.
						if (stateMachine._damageHits < 3)
						{
							_stateTargetPosition = _stateStartPosition + _impactDirection.normalized * 2f;
						}
						else
						{
							_stateTargetPosition = _stateStartPosition + _impactDirection.normalized * 3f;
						}
						stateMachine.teleportBossAnim.PlayImpact(stateMachine._damageHits, _impactDirection);
						break;
					case State.ReActivateShield:
						stateMachine.SetShieldActive(true);
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
				}

				_currentState = newState;
			}

			public override void OnUpdate(float stateTime)
			{
				_currentStateTimer += Time.deltaTime;
				switch (_currentState)
				{
					case State.RepelDamage:
						transform.position = Vector3.Lerp(_stateStartPosition, _stateTargetPosition, damageImpactCurve.Evaluate(_currentStateTimer / 1f));
						if (_currentStateTimer > 2f)
						{
							stateMachine.ChangeState<CircleChase>();
						}
						
						break;
					case State.Impact:
						transform.position = Vector3.Lerp(_stateStartPosition, _stateTargetPosition, damageImpactCurve.Evaluate(_currentStateTimer / impactDuration));
						// Hits three and up wait bodyDeathImpactDuration instead of impactDuration
						// before moving on.
						var duration = stateMachine._damageHits < 3 ? impactDuration : bodyDeathImpactDuration;
						
						if (stateMachine._damageHits >= 3)
						{
							// Shake ramps toward 1 at one unit per second. The colour blend toward
							// white follows swallowOrbScaleCurve over the same duration.
							_currentShakeAmount = Mathf.MoveTowards(_currentShakeAmount, 1f, Time.deltaTime);
							var pc = swallowOrbScaleCurve.Evaluate(_currentStateTimer / duration);
							_materialPropertyBlock.SetColor("_BaseColor", Color.Lerp(_initialColor, Color.white, pc));
						}

						// In the final phase the first update already moves to EndPhase, so the
						// knock-back barely starts.
						if (stateMachine._isFinalPhase)
						{
							stateMachine.ChangeState<EndPhase>();
						}
						else if (_currentStateTimer > duration)
						{
							// A tutorial impact sends the boss back to sleep. Otherwise it stomps
							// once per hit, capped at three: the second hit gives 2 stomps and the
							// fifth gives 3.
							if (_tutorialImpact)
							{
								stateMachine.ChangeState<Dormant>();
							}
							else
							{
								stateMachine.stompChase.SetStompCount(Mathf.Min(3, stateMachine._damageHits));
								stateMachine.ChangeState<StompChase>();
							}
						}
						break;
					case State.ReActivateShield:
						if (_currentStateTimer > 1.5f)
						{
							stateMachine.ChangeState<CircleChase>();
						}
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			public void SetImpactDirection(Vector3 impactDirection)
			{
				// Flattened to the ground plane and normalized. A zero vector stays zero.
				_impactDirection = impactDirection;
				_impactDirection.y = 0f;
				_impactDirection.Normalize();
			}
		}

		/// <summary>
		/// The boss leaps onto the tile under the player repeatedly, destroying each tile it lands
		/// on. Each landing either shoves the player onto an intact neighbour or grabs them.
		/// SetStompCount must be called before entering, since OnEnter does not reset the target.
		/// </summary>
		[Serializable]
		protected class StompChase : MiniStateBase<BossTeleport>
		{
			enum State
			{
				Starting,
				Impact,
				JumpToTile,
				Ending
			}
			private State _currentState;
			private BossTeleportArenaTile _targetTile;
			
			// Jump to tile
			public float jumpDuration;
			[AnimationCurveClamped.ClampedCurve]
			public AnimationCurve jumpCurve;

			// Smash down
			public float impactDuration;
			public AnimationCurve impactCurve;
			public float jumpHeight;
			private Vector3 _startPosition;
			private Vector3 _targetPosition;
			private float _stateTimer;
			public CameraShakeSettingsBase impactShake;
			private int _stompCount;
			private bool _didTelegrafDanger;
			private int _stompCountTarget;
			private Vector3 _targetDirection;

			public float tileDistanceForPush = 6f;

			public RumbleSettings rumbleImpact;
			
			public RumbleSettings rumbleDanger;
			private bool _isDangerRumbling;

			public override void OnEnter()
			{
				ChangeState(State.Starting);
				_stompCount = 0;
				stateMachine.arenaHandler.SetBombOrbSpawnPaused(true);
				stateMachine.arenaHandler.SetBattleCamera();
			}

			/// <summary>
			/// The target is compared after each stomp is counted, so a target of 0 or 1 still
			/// gives exactly one stomp.
			/// </summary>
			public void SetStompCount(int count)
			{
				_stompCountTarget = count;
			}

			public override void OnExit()
			{
				// Orb spawning resumes on exit, and the danger rumble on the last target tile is
				// stopped.
				stateMachine.arenaHandler.SetBombOrbSpawnPaused(false);
				if (_targetTile != null)
				{
					RumbleManager.StopRumble(rumbleDanger, _targetTile.gameObject);
				}
			}

			void ChangeState(State newState)
			{
				_stateTimer = 0f;
				_currentState = newState;

				switch (_currentState)
				{
					case State.Starting:
						
						break;
					case State.Impact:
						// Landing stops the danger rumble, destroys the tile and plays the impact
						// effects before deciding what happens to the player.
						RumbleManager.StopRumble(rumbleDanger, _targetTile.gameObject);
						RumbleManager.Rumble(rumbleImpact, stateMachine.gameObject, false);
						CameraShakeManager.Shake(impactShake);
						_stompCount++;
						_targetTile.SetDestroyed(true);
						_targetTile.PlayBossDestroyParticles();
						stateMachine.teleportBossAnim.PlayStompChaseImpact();
						
						// check if should apply push back to player
						if (stateMachine.arenaHandler.IsPlayerOnTile(_targetTile) == false)
						{
							// player is not on the tile, nothing to push
							break;
						}
						
						// Edge 1 is paired with the +1 neighbour and edge 2 with the −1 neighbour.
						// The player is judged against whichever edge is closer.
						var edgeTile1 = stateMachine.arenaHandler.GetArenaTileFromIndex(_targetTile.fieldIndex + 1);
						var edgeTile2 = stateMachine.arenaHandler.GetArenaTileFromIndex(_targetTile.fieldIndex - 1);

						var playerPosition = Globals.player.transform.position;

						if (_targetTile.GetEdge1Distance(playerPosition) < _targetTile.GetEdge2Distance(playerPosition))
						{
							if (_targetTile.GetEdge1Distance(playerPosition) < tileDistanceForPush)
							{
								if (edgeTile1.IsDestroyed() == false)
								{
									// push player towards edge tile 1
									var edgeDirection = edgeTile1.Position - Globals.player.transform.position;
									edgeDirection.y = 0f;
									// Shoves the player 3 units toward the neighbour tile's center
									// in a quick 0.25 s hop of height 0.4, with a 0.15 s stun. The
									// return skips the grab below.
									stateMachine.AddPlayerPush(edgeDirection, 3f, 0.4f, 0.25f, 0.15f);
									return;
								}
							}
						}
						else
						{
							if (_targetTile.GetEdge2Distance(playerPosition) < tileDistanceForPush)
							{
								if (edgeTile2.IsDestroyed() == false)
								{
									// push player towards edge tile 2
									var edgeDirection = edgeTile2.Position - Globals.player.transform.position;
									edgeDirection.y = 0f;
									stateMachine.AddPlayerPush(edgeDirection, 3f, 0.4f, 0.25f, 0.15f);
									return;
								}
							}
						}
						
						// if dont push player back, means we caught caught player!
						stateMachine.ChangeState<CaughtPlayer>();
						break;
					case State.JumpToTile:
						// The target is chosen once, at takeoff, so a player who moves off that
						// tile during the jump escapes.
						_targetTile = stateMachine.arenaHandler.GetArenaTileAtPosition(Globals.player.transform.position);
						_startPosition = transform.position;
						_targetPosition = _targetTile.transform.position;
						_didTelegrafDanger = false;
						stateMachine.teleportBossAnim.PlayStompChase();
						break;
					case State.Ending:
						
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			public override void OnUpdate(float stateTime)
			{
				_stateTimer += Time.deltaTime;
				
				switch (_currentState)
				{
					case State.Starting:
						if (stateTime > 1)
						{
							ChangeState(State.JumpToTile);
						}
						break;
					case State.JumpToTile:
						// The danger rumble follows whether the player stands on the target tile:
						// it starts when they step on and stops when they step off.
						if (_isDangerRumbling == false && stateMachine.arenaHandler.IsPlayerOnTile(_targetTile))
						{
							_isDangerRumbling = true;
							RumbleManager.Rumble(rumbleDanger, _targetTile.gameObject, false);
						}
						if (_isDangerRumbling && stateMachine.arenaHandler.IsPlayerOnTile(_targetTile) == false)
						{
							_isDangerRumbling = false;
							RumbleManager.StopRumble(rumbleDanger, _targetTile.gameObject);
						}

						_targetDirection = (_targetTile.Position - transform.position).normalized;
						_targetDirection.y = 0f;
						
						// The tile warning appears once 25% of the jump has passed. For example,
						// with a 2 s jump it appears at 0.5 s.
						if ((_stateTimer / jumpDuration) > 0.25f && _didTelegrafDanger == false)
						{
							_targetTile.SetTelegrafDangerState(true, -1f);
							_didTelegrafDanger = true;
						}
						
						transform.position = stateMachine.JumpLerp(_startPosition, _targetPosition, jumpCurve, jumpHeight, _stateTimer / jumpDuration);
						if (_stateTimer > jumpDuration)
						{
							ChangeState(State.Impact);
						}
						break;
					case State.Impact:
						// The impact curve is evaluated in seconds since landing, not as a
						// fraction of impactDuration.
						transform.position = _targetPosition + Vector3.up * (impactCurve.Evaluate(_stateTimer) * jumpHeight);
						if (_stateTimer > impactDuration)
						{
							// The next stomp targets the player's tile again, until the stomp
							// count reaches the target set by BombOrbImpact.
							ChangeState(_stompCount >= _stompCountTarget ? State.Ending : State.JumpToTile);
						}
						break;
					case State.Ending:
						// this is just so visuals have time to go away
						if (_stateTimer > 1)
						{
							// Every tile is restored here, including those destroyed by earlier
							// states.
							foreach (var tile in stateMachine.arenaHandler.arenaTiles)
							{
								tile.SetDestroyed(false);
							}

							// Three or more hits end the phase. Fewer send the boss back to the
							// ring to chase again.
							if (stateMachine._damageHits >= 3)
							{
								stateMachine.ChangeState<EndPhase>();
							}
							else
							{
								stateMachine.ChangeState<JumpToCircle>(onDone: () =>
								{
									stateMachine.ChangeState<CircleChase>();
								});
							}
						}
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		[Serializable]
		protected class Dormant : MiniStateBase<BossTeleport>
		{
			public override void OnInit()
			{
				
			}

			public override void OnEnter()
			{
				// Deactivating the GameObject stops Update, so this state does nothing until
				// WakeUpBoss is called from outside.
				stateMachine.gameObject.SetActive(false);
				stateMachine.teleportBossAnim.PlayDormant();
			}

			public override void OnUpdate(float stateTime)
			{
				
			}
		}

		[Serializable]
		protected class WaitInArenaCenter : MiniStateBase<BossTeleport>
		{
			/// <summary>
			/// Parks the boss at the arena handler position. It stays here until an outside call
			/// changes state.
			/// </summary>
			public override void OnEnter()
			{
				transform.position = stateMachine.arenaHandler.transform.position;
				stateMachine.teleportBossAnim.ResetToArenaCenter();
			}

			public override void OnExit()
			{
				
			}

			public override void OnUpdate(float stateTime)
			{
				
			}
		}

		[Serializable]
		protected class JumpToCircle : MiniStateBase<BossTeleport>
		{
			public float duration;

			private Vector3 _startPosition;
			private Vector3 _targetPosition;

			public override void OnEnter()
			{
				// The landing spot is the tile opposite the player, taken when the state is
				// entered.
				_startPosition = transform.position;
				_targetPosition = stateMachine.arenaHandler.GetTileAtOppositeDirection(Globals.player.transform.position).Position;
			}

			/// <summary>
			/// Must be called after entering, because OnEnter overwrites the target position.
			/// </summary>
			public void SetTargetTile(BossTeleportArenaTile tile)
			{
				_targetPosition = tile.Position;
			}

			public override void OnUpdate(float stateTime)
			{
				// The jump is always 6 units high and lasts duration seconds.
				transform.position = stateMachine.JumpLerp(_startPosition, _targetPosition, 6f, stateTime / duration);
				if (stateTime > duration)
				{
					// OnStateDone is raised on every frame past the duration until the supplied
					// callback changes state. The callers in this class all switch to CircleChase
					// there.
					OnStateDone?.Invoke();
				}
			}
		}

		[Serializable]
		protected class WakeUp : MiniStateBase<BossTeleport>
		{
			[FormerlySerializedAs("rumbleWakeup")]
			public RumbleSettings rumbleInitialWakeup;
			public RumbleSettings rumbleReWakeup;
			public float wakeUpDuration;
			public float reAwakenDuration;
			public float jumpToCenterDuration;
			public Vector3 centerLocalPosition;
			public float tauntDuration;
			public float jumpToCircleDuration;
			[FormerlySerializedAs("landImpactShake")]
			public CameraShakeSettingsBase shakeWakeUp;
			public CameraShakeSettingsBase shakeReWakeUp;
			private float _stateTimer;
			public float tauntWobbleAmount;
			public float tauntWobbleSpeed;

			/// <summary>
			/// Set only in OnInit, so only the first wake-up plays the full intro. Later wake-ups
			/// use the short re-awaken path straight to the ring.
			/// </summary>
			private bool _firstAwaken = true;

			enum WakeUpStates
			{
				WakeUp,
				JumpToCenter,
				Taunt,
			}

			private WakeUpStates _currentWakeUpState;

			private Vector3 _stateStartPosition;
			private Vector3 _stateTargetPosition;

			public override void OnInit()
			{
				_firstAwaken = true;
			}

			public override void OnEnter()
			{
				// Reactivates the GameObject that Dormant hid, so Update runs again.
				stateMachine.gameObject.SetActive(true);
				ChangeState(WakeUpStates.WakeUp);
			}

			public override void OnExit()
			{
				stateMachine.ResetColor();
				// Tells the handler that the boss is awake, whichever path leaves this state.
				stateMachine.arenaHandler.HandleBossWoken();
			}

			void ChangeState(WakeUpStates newState)
			{
				_stateStartPosition = transform.localPosition;
				switch (newState)
				{
					case WakeUpStates.WakeUp:
						// The first awakening uses the wake-up shake and rumble and also breaks
						// the middle of the ring. Re-awakenings use the re-wake settings.
						CameraShakeManager.Shake(_firstAwaken ? shakeWakeUp : shakeReWakeUp);
						if (_firstAwaken)
						{
							stateMachine.arenaHandler.DestroyRingMiddle();
							// A player within 10 units of the arena center is thrown outward by
							// the center push.
							var shouldApplyPush = Vector3.Distance(stateMachine.arenaHandler.transform.position, Globals.player.transform.position) < 10f;
							if (shouldApplyPush)
							{
								stateMachine.AddPlayerPushFromCenter();
							}
						}
						_stateTargetPosition = transform.localPosition + (transform.position - Globals.player.transform.position).normalized * 2.5f;
						RumbleManager.Rumble(_firstAwaken ? rumbleInitialWakeup : rumbleReWakeup, stateMachine.gameObject, false);
						stateMachine.teleportBossAnim.PlayAwaken(_firstAwaken);
						break;
					case WakeUpStates.JumpToCenter:
						_firstAwaken = false;
						stateMachine.ResetColor();
						_stateTargetPosition = centerLocalPosition;
						break;
					case WakeUpStates.Taunt:
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
				}

				_stateTimer = 0f;
				_currentWakeUpState = newState;
			}

			public override void OnUpdate(float stateTime)
			{
				_stateTimer += Time.deltaTime;
				switch (_currentWakeUpState)
				{
					case WakeUpStates.WakeUp:
						// First awakening: WakeUp, then JumpToCenter, then Taunt, then
						// JumpToCircle. A re-awakening goes straight to JumpToCircle after
						// reAwakenDuration.
						if (_firstAwaken)
						{
							if (_stateTimer > wakeUpDuration)
							{
								ChangeState(WakeUpStates.JumpToCenter);
							}
						}
						else
						{
							if (_stateTimer > reAwakenDuration)
							{
								stateMachine.ChangeState<JumpToCircle>(onDone: () => { stateMachine.ChangeState<CircleChase>(); });
							}
						}
						break;
					case WakeUpStates.JumpToCenter:
						if (_stateTimer > jumpToCenterDuration)
						{
							ChangeState(WakeUpStates.Taunt);
						}						
						break;
					case WakeUpStates.Taunt:
						if (_stateTimer > tauntDuration)
						{
							stateMachine.ChangeState<JumpToCircle>(onDone: () => { stateMachine.ChangeState<CircleChase>(); });
						}						
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		[Serializable]
		protected class DisableTiles : MiniStateBase<BossTeleport>
		{
			enum States
			{
				AppearFromCenter,
				DisableTiles,
				JumpToRing,
				JumpStun,
			}

			/// <summary>
			/// Default length of the tile-disable stage. From the second time on, OnEnter uses 3 s
			/// instead.
			/// </summary>
			public float tilesDisabledDuration = 4f;
			public float initialDelayDuration = 0f;
			private float _nextTileWarning = 0f;
			public float tileDangerInterval;
			private BossTeleportArenaTile _initialTile;
			private int _destroyedTilesCount;

			private Vector3 _jumpStartPosition;
			private Vector3 _jumpTargetPosition;
			private float _stateTime;
			public float jumpToCenterDuration;

			private int _destroyTileDistance;
			private float _currentTileDisableDuration;
			public CameraShakeSettingsBase camShakeTilesDisable;
			public RumbleSettings rumbleDisableTiles;
			private States _currentState;

			public override void OnInit()
			{
				
			}

			/// <summary>
			/// Intro of phase 2. The boss appears in the center, turns ever wider rings of tiles
			/// sticky around the player, jumps onto the ring, then peels sticky tiles away before
			/// chasing again.
			/// </summary>
			public override void OnEnter()
			{
				_nextTileWarning = Time.time + initialDelayDuration;
				_initialTile = null;
				_destroyedTilesCount = 0;
				SetState(States.AppearFromCenter);
				stateMachine.arenaHandler.DisableAllChargePickups();
				stateMachine.arenaHandler.ResetAllTiles();
				stateMachine.arenaHandler.SetBombOrbSpawnPaused(true);
				// DidIntroduceBlueFloor is set in OnExit, so only the first run of this phase uses
				// tilesDisabledDuration.
				_currentTileDisableDuration = stateMachine.arenaHandler.DidIntroduceBlueFloor ? 3f : tilesDisabledDuration;
				stateMachine.teleportBossAnim.PlayPhaseIntro(2);
			}

			public override void OnExit()
			{
				stateMachine.arenaHandler.SetBombOrbSpawnPaused(false);
				stateMachine.arenaHandler.SetBlueFloorIntroduced();
			}

			void SetState(States newState)
			{
				_stateTime = 0f;
				switch (newState)
				{
					case States.AppearFromCenter:
						_jumpStartPosition = transform.localPosition;
						_jumpTargetPosition = Vector3.up * 5f;
						break;
					case States.DisableTiles:
						CameraShakeManager.Shake(camShakeTilesDisable);
						RumbleManager.Rumble(rumbleDisableTiles, stateMachine.gameObject, false);
						stateMachine.arenaHandler.SetSlowTilesExtraSlow();
						// This value is in state seconds, because _stateTime is reset on every
						// SetState. It overwrites the Time.time-based value set in OnEnter.
						_nextTileWarning = initialDelayDuration;
						break;
					case States.JumpToRing:
						stateMachine.arenaHandler.SetBattleArena();
						_jumpStartPosition = transform.position;
						_jumpTargetPosition = stateMachine.arenaHandler.GetTileAtOppositeDirection(Globals.player.transform.position).Position;
						break;
					case States.JumpStun:
						_nextTileWarning = 0.2f;
						_initialTile = stateMachine.arenaHandler.GetArenaTileAtPosition(Globals.player.transform.position);
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
				}

				_currentState = newState;
			}

			public override void OnUpdate(float stateTime)
			{
				_stateTime += Time.deltaTime;
				switch (_currentState)
				{
					case States.AppearFromCenter:
						if (_stateTime > jumpToCenterDuration)
						{
							SetState(States.DisableTiles);
						}
						break;
					case States.DisableTiles:
						// Six steps at most: the player's tile first, then tile pairs at distances
						// 1 to 5 on both sides. That is up to 11 sticky calls, and indices can
						// wrap onto the same tile.
						if (_destroyedTilesCount < 6)
						{
							if (_stateTime > _nextTileWarning)
							{
								// The centre is the player's tile when the first warning fires,
								// not when the phase starts.
								if (_initialTile == null)
								{
									_initialTile = stateMachine.arenaHandler.GetArenaTileAtPosition(Globals.player.transform.position);
									_initialTile.SetStickyEnabled(float.PositiveInfinity);
									_destroyedTilesCount++;
									_destroyTileDistance = 1;
								}
								else
								{
									var tile1 = stateMachine.GetTile(_initialTile.fieldIndex + _destroyTileDistance);
									var tile2 = stateMachine.GetTile(_initialTile.fieldIndex - _destroyTileDistance);
									tile1.SetStickyEnabled(float.PositiveInfinity);
									tile2.SetStickyEnabled(float.PositiveInfinity);
									_destroyTileDistance++;
									_destroyedTilesCount++;
								}

								// Steps are spaced tileDangerInterval apart. With a delay of 0 and
								// an interval of 0.5, they fire just after 0, 0.5, 1.0 s, and so
								// on.
								_nextTileWarning += tileDangerInterval;
							}
						}
						// The disable stage ends after a fixed time even if fewer than six steps
						// have fired.
						if (_stateTime >= _currentTileDisableDuration)
						{
							SetState(States.JumpToRing);
						}
						break;
					case States.JumpToRing:
						// t is raw seconds, so the 2-unit-high jump takes exactly 1 s, matching
						// the check below.
						transform.position = stateMachine.JumpLerp(_jumpStartPosition, _jumpTargetPosition, 2f, _stateTime);
						if (_stateTime > 1f)
						{
							SetState(States.JumpStun);
						}
						break;
					case States.JumpStun:
						// Starting from the player's tile, the sticky effect is removed every
						// tileDangerInterval and the cursor moves two fields on. For example, it
						// clears field 3, then field 5.
						if (_stateTime > _nextTileWarning)
						{
							_initialTile.SetStickyDisabled();
							var targetTile = stateMachine.GetTile(_initialTile.fieldIndex + 2);
							_initialTile = targetTile;
							_nextTileWarning += tileDangerInterval;
						}

						if (_stateTime > 2f)
						{
							stateMachine.ChangeState<CircleChase>();
						}
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			void SetTileDanger(BossTeleportArenaTile tile)
			{
				tile.SetTelegrafDangerState(true, 2f);
			}
		}

		[Serializable]
		protected class CaughtPlayer : MiniStateBase<BossTeleport>
		{
			public float duration;

			private Vector3 _grabbedPos;
			private Quaternion _grabbedRot;
			private bool warpStarted = false;
			public RumbleSettings rumblePlayerCaught;

			public override void OnInit()
			{
			}

			/// <summary>
			/// Grab sequence. The player is frozen and pulled onto the boss's arm. After duration
			/// the teleport orb is reset and the warp-out starts, and 0.9 s later the fight is
			/// failed and reset.
			/// </summary>
			public override void OnEnter()
			{
				if (Globals.player.audioMicrophone != null)
				{
					Globals.player.audioMicrophone.ResetListenerPosition(1f);
				}
				
				Globals.player.Freeze();
				Globals.player.FreezePhysics();
				var bossTeleportBombOrb = stateMachine.arenaHandler.GetCurrentBombOrb();
				// The warp camera is skipped while a bomb orb is attacking, so the camera can keep
				// following the orb.
				if (bossTeleportBombOrb == null || bossTeleportBombOrb.IsAttacking == false)
				{
					// only trigger warp cam if there is no bomb around the player
					stateMachine.arenaHandler.cameraHandler.TransitionToWarpCam();
				}
				stateMachine.teleportBossAnim.PlayPlayerGrab();
				_grabbedPos = Globals.player.transform.position;
				_grabbedRot = Globals.player.playerAnimation.transform.rotation;
				Globals.player.playerAnimation.PlayGrabbedByBoss();
				stateMachine.arenaHandler.bossTeleportOrb.SetTargetVisual(false);
				warpStarted = false;
				RumbleManager.Rumble(rumblePlayerCaught, stateMachine.gameObject, false);
			}

			public override void OnUpdate(float stateTime)
			{
				if (warpStarted == false)
				{
					// stateTime × 5 reaches 1 at 0.2 s. After that the player sits on the arm
					// target, which is re-read each frame so it follows the arm's animation.
					Globals.player.transform.position = Vector3.Lerp(_grabbedPos, stateMachine.teleportBossAnim.GetPlayerTargetPosOnArm(), stateTime * 5f);
					Globals.player.playerAnimation.transform.rotation = stateMachine.teleportBossAnim.GetPlayerTargetRotOnArm(_grabbedRot);					
				}
				if (stateTime > duration)
				{
					// warpStarted makes the warp-out calls run only once and stops the arm pull
					// above.
					if (warpStarted == false)
					{
						stateMachine.arenaHandler.bossTeleportOrb.SetIdle();
						stateMachine.arenaHandler.RemoveTeleportOrbFromPlayer();
						stateMachine.arenaHandler.StartWarpOut();
						stateMachine.teleportBossAnim.PlayPlayerRelease();
						warpStarted = true;
					}
				}
				if (stateTime > duration + 0.9f)
				{
					// The failure is reported before the fight is reset.
					stateMachine.arenaHandler.FailBossFight();
					stateMachine.arenaHandler.ResetBossFight();
				}
			}
		}

		[Serializable]
		protected class EndPhase : MiniStateBase<BossTeleport>
		{
			public float duration;
			private Vector3 _startPosition;
			private bool _exploded;
			public RumbleSettings rumbleDeath;

			public override void OnInit()
			{
				
			}

			/// <summary>
			/// HandleBossDamaged is reported on entry, and the death rumble plays only in the final
			/// phase.
			/// </summary>
			public override void OnEnter()
			{
				_exploded = false;
				_startPosition = transform.position;
				stateMachine.arenaHandler.HandleBossDamaged();
				if (stateMachine.IsFinalPhase)
				{
					RumbleManager.Rumble(rumbleDeath, stateMachine.gameObject, false);
				}
				stateMachine.teleportBossAnim.PlayEndPhase();
			}

			public override void OnExit()
			{
				stateMachine.ResetColor();
			}

			public override void OnUpdate(float stateTime)
			{
				// Drifts the boss to the arena center over duration. _exploded keeps
				// HandlePhaseFinished to a single call.
				transform.position = Vector3.Lerp(_startPosition, stateMachine.arenaCenter.position, stateTime / duration);
				if (stateTime > duration && _exploded == false)
				{
					stateMachine.arenaHandler.HandlePhaseFinished();
					_exploded = true;
				}
			}
		}

		[Serializable]
		protected class SuperDash : MiniStateBase<BossTeleport>
		{
			/// <summary>
			/// Target tiles: index 0 is the tile opposite the boss's own position and indices 1 and
			/// 2 are its neighbours. Index 0 is the dash landing tile and the only one that grabs
			/// directly.
			/// </summary>
			private List<BossTeleportArenaTile> _targetTiles = new List<BossTeleportArenaTile>(3);

			enum DashState
			{
				CreateSlowTiles,
				TrackPlayer,
				Charge,
				Dash,
				DashEnd,
				ResetArena
			}

			private float _dashStateTimer;
			public float dashChargeDuration;
			
			private DashState _currentDashState;

			public float dashEndDuration;
			public float dashDuration;
			private Vector3 _targetDirection;
			[AnimationCurveClamped.ClampedCurve]
			public AnimationCurve dashHeightCurve;
			public AnimationCurve impactCurve;
			public CameraShakeSettingsBase dashImpactShake;
			private Vector3 _stateStartPosition;
			public float trackPlayerDuration;
			public float createSlowTilesDuration;
			private bool _didSoftPushPlayer;
			private BossTeleportArenaTile _playerTile;

			public RumbleSettings rumbleDanger;
			public RumbleSettings rumbleCharge;
			public RumbleSettings rumbleDash;
			private bool _isDangerRumbling;
			private Vector3 _targetPos;

			/// <summary>
			/// The list is cleared on entry because CreateSlowTiles appends three tiles each time.
			/// The OnTeleport subscription is paired with the removal in OnExit so that no handler
			/// is left behind.
			/// </summary>
			public override void OnEnter()
			{
				_targetTiles.Clear();
				
				ChangeDashState(DashState.CreateSlowTiles);
				stateMachine.arenaHandler.bossTeleportOrb.OnTeleport += OnTeleport;
				_isDangerRumbling = false;
			}

			/// <summary>
			/// A teleport during Charge starts the dash at once. In other stages it does so only if
			/// a bomb orb is at the boss's position.
			/// </summary>
			void OnTeleport()
			{
				if (_currentDashState == DashState.Charge)
				{
					ChangeDashState(DashState.Dash);
				}
				else
				{
					if (stateMachine.arenaHandler.GetBombOrbAtPosition(transform.position) != null)
					{
						ChangeDashState(DashState.Dash);
					}
				}
			}

			public override void OnExit()
			{
				stateMachine.arenaHandler.bossTeleportOrb.OnTeleport -= OnTeleport;
				RumbleManager.StopRumble(rumbleDanger, stateMachine.gameObject);
			}

			void ChangeDashState(DashState newState)
			{
				_currentDashState = newState;
				_stateStartPosition = transform.position;
				switch (_currentDashState)
				{
					case DashState.CreateSlowTiles:
						// The tiles are chosen once here, from the boss's position when the super
						// dash begins.
						_targetDirection = (Globals.player.transform.position - transform.position).normalized;

						var tile = stateMachine.arenaHandler.GetTileAtOppositeDirection(transform.position);
						_targetTiles.Add(tile);
						_targetTiles.Add(stateMachine.GetTile(tile.fieldIndex + 1));
						_targetTiles.Add(stateMachine.GetTile(tile.fieldIndex - 1));
						
						break;
					case DashState.TrackPlayer:
						_targetDirection = (Globals.player.transform.position - transform.position).normalized;
						break;
					case DashState.Charge:
						// All three target tiles become sticky indefinitely and show the danger
						// warning when the charge starts.
						foreach (var tileStacked in _targetTiles)
						{
							tileStacked.SetStickyEnabled(float.PositiveInfinity);
							tileStacked.SetTelegrafDangerState(true, 2f);
						}

						stateMachine.teleportBossAnim.PlayStompChase();
						break;
					case DashState.Dash:
						stateMachine.SetShieldActive(false);
						break;
					// Landing destroys all three tiles. A player on the center tile is grabbed. A
					// player on a side tile is popped straight up and their tile is remembered so
					// the boss can slide toward them.
					case DashState.DashEnd:
						RumbleManager.Rumble(rumbleDash, stateMachine.gameObject, false);
						// stop orb from spawning
						stateMachine.arenaHandler.SetBombOrbSpawnPaused(true);
						_targetPos = _targetTiles[0].Position;
						for (int i = 0; i < _targetTiles.Count; i++)
						{
							BossTeleportArenaTile tileStacked = _targetTiles[i];
							tileStacked.SetDestroyed(true);
							if (stateMachine.arenaHandler.IsPlayerOnTile(tileStacked))
							{
								_didSoftPushPlayer = false;
								if (i == 0)
								{
									stateMachine.ChangeState<CaughtPlayer>();
								}
								else
								{
									// pushback player from tiles
									var playerPosition = Globals.player.transform.position;
									_playerTile = stateMachine.arenaHandler.GetArenaTileAtPosition(playerPosition);

									// A vertical push: 1 unit up, arc height 3, 1.5 s flight, 0.5
									// s stun.
									stateMachine.AddPlayerPush(Vector3.up, 1f, 3f, 1.5f, 0.5f);
									_didSoftPushPlayer = true;
								}
							}
						}

						stateMachine.teleportBossAnim.PlayStompChaseImpact();
						stateMachine.arenaHandler.OnBossDidSuperDash();
						CameraShakeManager.Shake(dashImpactShake);
						break;
					case DashState.ResetArena:
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				_dashStateTimer = 0f;
			}

			public override void OnUpdate(float stateTime)
			{
				// Keeps the danger rumble in step with whether the player stands on any of the
				// three target tiles.
				void HandleDangerRumble()
				{
					if (IsPlayerOnTargetTiles() && _isDangerRumbling == false)
					{
						RumbleManager.Rumble(rumbleDanger, stateMachine.gameObject, false);
						_isDangerRumbling = true;
					}
					if (IsPlayerOnTargetTiles() == false && _isDangerRumbling)
					{
						RumbleManager.StopRumble(rumbleDanger, stateMachine.gameObject);
						_isDangerRumbling = false;
					}
				}

				bool IsPlayerOnTargetTiles()
				{
					foreach (var targetTile in _targetTiles)
					{
						if (stateMachine.arenaHandler.IsPlayerOnTile(targetTile))
						{
							return true;
						}
					}
					return false;
				}

				_dashStateTimer += Time.deltaTime;
				switch (_currentDashState)
				{
					case DashState.CreateSlowTiles:
						HandleDangerRumble();

						// Each stage before the dash first checks CanCatchPlayer, so walking into
						// the boss's line ends the attack with a grab.
						if (stateMachine.CanCatchPlayer())
						{
							stateMachine.ChangeState<CaughtPlayer>();
							return;
						}

						// The center tile turns sticky after a sixtieth of a second and the side
						// tiles after a twentieth, which staggers the effect over the first
						// frames.
						if (_dashStateTimer > 1f / 60f && _targetTiles[0].IsSticky == false)
						{
							_targetTiles[0].SetStickyEnabled(float.PositiveInfinity);
						}

						if (_dashStateTimer > 1f / 20f && _targetTiles[1].IsSticky == false && _targetTiles[2].IsSticky == false)
						{
							_targetTiles[1].SetStickyEnabled(float.PositiveInfinity);
							_targetTiles[2].SetStickyEnabled(float.PositiveInfinity);
						}
						
						_targetDirection = (_targetTiles[0].Position - transform.position).normalized;
						if (_dashStateTimer > createSlowTilesDuration)
						{
							ChangeDashState(DashState.TrackPlayer);
						}

						break;
					case DashState.TrackPlayer:
						HandleDangerRumble();
						
						if (stateMachine.CanCatchPlayer())
						{
							stateMachine.ChangeState<CaughtPlayer>();
							return;
						}

						// The shield drops after 0.5 s of tracking.
						if (_dashStateTimer > 0.5f && stateMachine._shieldActive)
						{
							stateMachine.SetShieldActive(false);
						}
						
						// The boss slides over 2 s toward a point about 15 units from the arena
						// center on the side away from the player. The distance swings by ±0.5
						// with a sine.
						var playerDirection = stateMachine.GetPlayerDirection().normalized;
						playerDirection.y = 0f;
						var oscillation = Mathf.Sin(_dashStateTimer) * 0.5f;
						var targetPosition = stateMachine.arenaHandler.transform.position + playerDirection * (-15f + oscillation);
						transform.position = Vector3.Lerp(_stateStartPosition, targetPosition, _dashStateTimer / 2f);
						// A player who moves more than 6 units away from the center target tile
						// triggers the charge early. Otherwise the charge waits for
						// trackPlayerDuration.
						if (Vector3.Distance(Globals.player.transform.position, _targetTiles[0].Position) > 6f)
						{
							if (stateMachine._shieldActive)
							{
								stateMachine.SetShieldActive(false);
							}
							ChangeDashState(DashState.Charge);
						}
						else
						{
							if (_dashStateTimer > trackPlayerDuration)
							{
								ChangeDashState(DashState.Charge);
							}
						}
						break;
					case DashState.Charge:
						HandleDangerRumble();

						if (stateMachine.CanCatchPlayer())
						{
							stateMachine.ChangeState<CaughtPlayer>();
							return;
						}

						_targetDirection = stateMachine.GetPlayerDirection().normalized;
						// The boss backs off 2 units from the player and rises 2 units over
						// dashChargeDuration as a wind-up.
						transform.position = Vector3.Lerp(_stateStartPosition, _stateStartPosition - _targetDirection * 2f + Vector3.up * 2f, _dashStateTimer / dashChargeDuration);
						if (_dashStateTimer > dashChargeDuration)
						{
							ChangeDashState(DashState.Dash);
						}
						break;
					case DashState.Dash:
						HandleDangerRumble();
						
						// Leaps from where the charge ended onto the center tile in an arc 7 units
						// high.
						transform.position = stateMachine.JumpLerp(_stateStartPosition, _targetTiles[0].Position, dashHeightCurve, 7f, _dashStateTimer / dashDuration);
						if (_dashStateTimer > dashDuration)
						{
							ChangeDashState(DashState.DashEnd);
						}
						break;
					case DashState.DashEnd:
						RumbleManager.StopRumble(rumbleDanger, stateMachine.gameObject);
						_isDangerRumbling = false;
						// While a side-tile player is still on their tile, the landing point
						// slides from the center tile toward theirs at 0.6 of the gap per second,
						// so it arrives after about 1.67 s.
						if (_didSoftPushPlayer && stateMachine.arenaHandler.IsPlayerOnTile(_playerTile))
						{
							_targetPos = Vector3.Lerp(_targetTiles[0].Position, _playerTile.Position, _dashStateTimer * 0.6f);

							// After 1 s the push is ended. A player still standing on a side tile
							// is then grabbed, unless the teleport orb is about to fire.
							if (_dashStateTimer > 1f)
							{
								stateMachine.CancelPlayerPush();
								if (stateMachine.arenaHandler.bossTeleportOrb.IsAboutToTeleport == false)
								{
									for (int i = 1; i <= 2; i++)
									{
										if (stateMachine.arenaHandler.IsPlayerOnTile(_targetTiles[i]))
										{
											_didSoftPushPlayer = false;
											stateMachine.ChangeState<CaughtPlayer>();
											return;
										}
									}
								}
							}
						}
						// The arena is not reset while a bomb orb is attacking. Assist mode waits
						// 2 more seconds before raising the shield.
						if (_dashStateTimer > dashEndDuration)
						{
							if (stateMachine.arenaHandler.GetCurrentBombOrb() == null ||
								stateMachine.arenaHandler.GetCurrentBombOrb().IsAttacking == false)
							{
								if (stateMachine.arenaHandler.IsAssistMode)
								{
									if (_dashStateTimer > dashEndDuration + 2f)
									{
										stateMachine.SetShieldActive(true);
										ChangeDashState(DashState.ResetArena);
										_didSoftPushPlayer = false;
									}
								}
								else
								{
									stateMachine.SetShieldActive(true);
									ChangeDashState(DashState.ResetArena);
									_didSoftPushPlayer = false;
								}
							}
						}
						// Height comes from impactCurve evaluated in seconds, scaled by 7, over
						// the current landing point.
						transform.position = _targetPos + Vector3.up * (impactCurve.Evaluate(_dashStateTimer) * 7f);
						break;
					case DashState.ResetArena:
						// After 1 s the tiles are reset and the ring chase resumes.
						if (_dashStateTimer > 1f)
						{
							stateMachine.arenaHandler.ResetAllTiles();
							stateMachine.ChangeState<CircleChase>();
						}
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		[Serializable]
		protected class Dash : MiniStateBase<BossTeleport>
		{
			/// <summary>
			/// Timer for the current dash stage. It is reset at the end of each ChangeDashState.
			/// </summary>
			private float _dashStateTimer;
			private bool _telegraphStarted;
			public float dashChargeDuration;

			enum DashState
			{
				Charge,
				Arrive,
			}
			private DashState _currentDashState;
			public float dashEndDuration;
			public float dashDuration;
			public float stompDuration = 0.75f;
			private BossTeleportArenaTile _targetArenaTile;
			private BossTeleportArenaTile _startArenaTile;
			public CameraShakeSettingsBase dashImpactShake;
			public AnimationCurve chargeYCurve;
			public AnimationCurve arriveYCurve;
			
			public AnimationCurve chargeYRotCurve;
			public AnimationCurve arriveYRotCurve;

			[FormerlySerializedAs("rumbleCharge")]
			public RumbleSettings rumbleDanger;
			
			public RumbleSettings rumbleDash;
			private bool _isDangerRumbling;
			
			public override void OnInit()
			{
				stateMachine.particlesCharge.Stop();
				stateMachine.particlesTarget.Stop();
			}

			/// <summary>
			/// The dash goes from the tile under the boss to the tile opposite it. Both tiles are
			/// destroyed on arrival.
			/// </summary>
			public override void OnEnter()
			{
				var currentPosition = transform.position;
				_startArenaTile = stateMachine.arenaHandler.GetArenaTileAtPosition(currentPosition);
				_targetArenaTile = stateMachine.arenaHandler.GetTileAtOppositeDirection(currentPosition);
				ChangeDashState(DashState.Charge);
			}

			public override void OnExit()
			{
				stateMachine.particlesCharge.Stop();
				stateMachine.particlesTarget.Stop();
				// The danger rumble is stopped on the target tile, whichever way this state is
				// left.
				RumbleManager.StopRumble(rumbleDanger, _targetArenaTile.gameObject);
			}

			void ChangeDashState(DashState newState)
			{
				_currentDashState = newState;

				switch (_currentDashState)
				{
					case DashState.Charge:
						_telegraphStarted = false;
						stateMachine.particlesCharge.Play();
						stateMachine.particlesTarget.Play();
						stateMachine.teleportBossAnim.PlayTeleportCharge(dashChargeDuration);
						stateMachine.particlesTarget.transform.position = _targetArenaTile.Position + Vector3.up * 5f;
						break;
					case DashState.Arrive:
						RumbleManager.Rumble(rumbleDash, stateMachine.gameObject, false);
						stateMachine.particlesDisappear.transform.position = stateMachine.teleportBossAnim.transform.position;
						stateMachine.particlesDisappear.Play();
						stateMachine.particlesCharge.Stop();
						stateMachine.particlesTarget.Stop();
						transform.position = _targetArenaTile.Position;
						stateMachine.teleportBossAnim.PlayTeleportArrive();
						_targetArenaTile.SetDestroyed(true);
						_startArenaTile.SetDestroyed(true);
						CameraShakeManager.Shake(dashImpactShake);
						if (stateMachine.arenaHandler.IsPlayerOnTile(_targetArenaTile))
						{
							stateMachine.ChangeState<CaughtPlayer>();
						}
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				_dashStateTimer = 0f;
			}

			public override void OnUpdate(float stateTime)
			{
				_dashStateTimer += Time.deltaTime;
				switch (_currentDashState)
				{
					case DashState.Charge:
						if (_isDangerRumbling == false && stateMachine.arenaHandler.IsPlayerOnTile(_targetArenaTile))
						{
							_isDangerRumbling = true;
							RumbleManager.Rumble(rumbleDanger, _targetArenaTile.gameObject, false);
						}
						if (_isDangerRumbling && stateMachine.arenaHandler.IsPlayerOnTile(_targetArenaTile) == false)
						{
							_isDangerRumbling = false;
							RumbleManager.StopRumble(rumbleDanger, _targetArenaTile.gameObject);
						}
						// The charge length is fixed at 3.75 s. dashChargeDuration is only passed
						// to the charge animation. Mathf.Lerp clamps progress, so the particle
						// values stop at their end values.
						var progress = _dashStateTimer / 3.75f;
						
						var emission = stateMachine.particlesCharge.emission;
						// Example at 1.875 s, where progress is 0.5: charge rate 30, target size
						// 0.6, target radius 2.25 and target rate 40.
						emission.rateOverTime = Mathf.Lerp(10f, 50f, progress);

						transform.position = _startArenaTile.Position + Vector3.up * chargeYCurve.Evaluate(_dashStateTimer);
						var particlesMain = stateMachine.particlesTarget.main;
						particlesMain.startSizeMultiplier = Mathf.Lerp(0.2f, 1f, progress);
						var particlesTargetShape = stateMachine.particlesTarget.shape;
						particlesTargetShape.radius = Mathf.Lerp(0.5f, 4f, progress);
						var particlesTargetEmission = stateMachine.particlesTarget.emission;
						particlesTargetEmission.rateOverTime = Mathf.Lerp(20f, 60f, progress);
						
						// Both tiles start the danger warning once, after 1 s of charging.
						if (_telegraphStarted == false && _dashStateTimer > 1f)
						{
							_telegraphStarted = true;
							_startArenaTile.SetTelegrafDangerState(true, -1);
							_targetArenaTile.SetTelegrafDangerState(true, -1);
						}

						// A player who steps onto the boss's own tile during the charge cancels it
						// and is grabbed.
						if (stateMachine.arenaHandler.IsPlayerOnTile(_startArenaTile))
						{
							stateMachine.teleportBossAnim.PlayTeleportCancel();
							stateMachine.ChangeState<CaughtPlayer>();
						}

						// The spin is added per frame from the curve, scaled by deltaTime × 60, so
						// it is in step with frame rate.
						stateMachine.teleportBossAnim.dashYRot += chargeYRotCurve.Evaluate(_dashStateTimer) * Time.deltaTime * 60;
						
						// While the bomb orb is flying toward the boss, the arrival is held back:
						// the else branch keeps the charge going past 3.75 s until the orb is no
						// longer in that state.
						if (stateMachine.arenaHandler.bombOrbPrefab.CurrentState == BossTeleportBombOrb.States.FlyToBoss)
						{
							stateMachine.teleportBossAnim.TeleportWaitForImpact();
						}
						else if (_dashStateTimer > 3.75f)
						{
							ChangeDashState(DashState.Arrive);
						}
						break;
					case DashState.Arrive:

						transform.position = _targetArenaTile.Position + Vector3.up * arriveYCurve.Evaluate(_dashStateTimer);
						stateMachine.teleportBossAnim.dashYRot += arriveYRotCurve.Evaluate(_dashStateTimer) * Time.deltaTime * 60;
						if (_dashStateTimer > dashEndDuration)
						{
							stateMachine.ChangeState<CircleChase>();
						}

						// A player who moves onto the target tile while the boss is still landing
						// is grabbed.
						if (stateMachine.arenaHandler.IsPlayerOnTile(_targetArenaTile))
						{
							stateMachine.ChangeState<CaughtPlayer>();
						}
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		[Serializable]
		protected class CircleChase : MiniStateBase<BossTeleport>
		{
			private float _currentPositionChangeDuration;
			private int _positionChangeTarget;
			public float changePositionDurationMax;
			public float changePositionDurationMin;
			private int _currentPositionChanges;
			private float _positionChangeTimer;
			private float _easedPlayerVelocityMagnitude;
			private BossTeleportArenaTile _currentTile;
			private BossTeleportArenaTile _nextTile;
			/// <summary>
			/// Step direction along the ring in field indices, either −1 or +1.
			/// </summary>
			private int _currentDirection;

			public float proximityForRumble = 10f;

			public RumbleSettings rumbleProximity;
			public GameObject rumbleObject;

			public enum DirectionModes
			{
				Shortest,
				Longest,
			}
			
			enum States
			{
				SpinUp,
				Chasing,
				ChangeDirection,
				DestroyBomb
			}

			private States _currentState;
			private float _stateTimer;
			public float spinUpDuration;
			private float _currentSpinSpeed;
			private Vector3 _stateStartPosition;
			private Vector3 _stateTargetPosition;
			private float _lastDirectionChange;
			public float changeDirectionDuration;

			private bool _isRumbling;
			private float _rumbleStartTime;

			/// <summary>
			/// Each entry picks a random direction and a target of 3 to 5 steps before a plain dash
			/// is allowed. It also resets the step duration to its maximum and resumes orb
			/// spawning.
			/// </summary>
			public override void OnEnter()
			{
				_currentDirection = Random.Range(0, 2) == 0 ? -1 : 1;
				_currentTile = stateMachine.arenaHandler.GetArenaTileAtPosition(transform.position);
				_currentPositionChangeDuration = changePositionDurationMax;
				_positionChangeTarget = Random.Range(3, 6);
				_positionChangeTimer = 0f;
				_currentPositionChanges = 0;
				_lastDirectionChange = Time.time;
				ChangeState(States.SpinUp);
				stateMachine.arenaHandler.HandleBossStartSpinState();
				stateMachine.arenaHandler.SetBombOrbSpawnPaused(false);
				stateMachine.arenaHandler.SetBattleCamera();
			}

			/// <summary>
			/// The sign of the dot product tells which side of the boss's radial line the target
			/// lies on. Shortest steps toward that side and Longest away from it.
			/// </summary>
			public void SetDirection(DirectionModes directionMode, Vector3 avoidTarget)
			{
				// Setting the last change 4 s ahead blocks random direction changes for 6 s,
				// because ShouldChangeDirection waits 2 s after this time.
				_lastDirectionChange = Time.time + 4f;
				var arenaCenterDirection = stateMachine.arenaHandler.GetArenaCenterDirection(transform.position).normalized;
				var arenaToTargetDirection = avoidTarget - stateMachine.arenaHandler.transform.position;
				var cross = Vector3.Cross(arenaCenterDirection, Vector3.up);
				var approachingDirection = Vector3.Dot(cross, arenaToTargetDirection.normalized);
				approachingDirection = approachingDirection > 0f ? 1 : -1;
				
				switch (directionMode)
				{
					case DirectionModes.Shortest:
						_currentDirection = (int) approachingDirection;
						break;
					case DirectionModes.Longest:
						_currentDirection = (int) approachingDirection * -1;
						break;
				}
			}

			void ChangeState(States newState)
			{
				switch (newState)
				{
					case States.SpinUp:
						_currentSpinSpeed = 0;
						_stateStartPosition = transform.position;
						_stateTargetPosition = _currentTile.Position;
						stateMachine.teleportBossAnim.SawStart();
						break;
					case States.Chasing:
						_nextTile = stateMachine.GetTile(_currentTile.fieldIndex + _currentDirection);
						break;
					// Reversing also resets the step duration to its maximum, so the chase slows
					// down again after every turn.
					case States.ChangeDirection:
						_lastDirectionChange = Time.time;
						_currentDirection *= -1;
						_nextTile = stateMachine.GetTile(_currentTile.fieldIndex + _currentDirection);
						_currentPositionChangeDuration = changePositionDurationMax;
						break;
					case States.DestroyBomb:
						_nextTile.SetTelegrafDangerState(true, -1f);
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
				}

				_currentState = newState;
				_stateTimer = 0f;
			}

			bool IsPlayerMoving()
			{
				return _easedPlayerVelocityMagnitude > 0.5f;
			}

			public override void OnExit()
			{
				stateMachine.teleportBossAnim.SawStop();
				RumbleManager.StopRumble(rumbleProximity, rumbleObject);
			}

			float PlayerDistance()
			{
				return Vector3.Distance(transform.position.Flattened(), Globals.player.transform.position.Flattened());
			}

			public override void OnUpdate(float stateTime)
			{
				// With cheats on, releasing D counts as a bomb orb hit from the right.
				if (Cheat.cheatsEnabled)
				{
					if (Input.GetKeyUp(KeyCode.D))
					{
						stateMachine.ReceiveBombOrb(Vector3.right);
						return;
					}
				}

				// The proximity rumble starts when the horizontal distance drops below
				// proximityForRumble and stops when it rises above it.
				if (_isRumbling == false)
				{
					if (PlayerDistance() < proximityForRumble)
					{
						RumbleManager.Rumble(rumbleProximity, rumbleObject, false);
						_isRumbling = true;
						_rumbleStartTime = Time.time;
					}
				}
				else
				{
					if (PlayerDistance() > proximityForRumble)
					{
						RumbleManager.StopRumble(rumbleProximity, rumbleObject);
						_isRumbling = false;
					}
				}

				if (_isRumbling)
				{
					if (Time.time > _rumbleStartTime + 3f)
					{
						RumbleManager.Rumble(rumbleProximity, rumbleObject, false);
					}
					// The rumble source sits above the player at a height equal to their distance
					// from the boss, clamped to the range. With a range of 10 and a distance of 4,
					// it is 4 units up.
					rumbleObject.transform.position = Globals.player.transform.position + Vector3.up * (Mathf.InverseLerp(0f, proximityForRumble, PlayerDistance()) * proximityForRumble);
				}

				var currentPositionOffset = Vector3.zero;
				
				_stateTimer += Time.deltaTime;
				switch (_currentState)
				{
					case States.SpinUp:
						// Spin speed ramps from 10 to 50 while the boss settles onto the center of
						// its current tile.
						_currentSpinSpeed = Mathf.Lerp(10f, 50f, _stateTimer / spinUpDuration);
						transform.position = Vector3.Lerp(_stateStartPosition, _stateTargetPosition + currentPositionOffset, (_stateTimer / spinUpDuration));
						if (_stateTimer > spinUpDuration)
						{
							ChangeState(States.Chasing);
						}
						break;
					case States.DestroyBomb:
						transform.position = stateMachine.JumpLerp(_currentTile.Position, _nextTile.Position,
							4f, _stateTimer / _currentPositionChangeDuration);
						if (_stateTimer > _currentPositionChangeDuration)
						{
							_currentTile = _nextTile;
							_nextTile.SetDestroyed(true);
							ChangeState(States.Chasing);
						}
						break;
					case States.Chasing:
						// Each step gets faster by one second per second of chasing until it
						// reaches the minimum. For example, from 1.0 to 0.4 takes 0.6 s.
						_currentPositionChangeDuration =
							Mathf.MoveTowards(_currentPositionChangeDuration, changePositionDurationMin, Time.deltaTime);
						
						// The eased player speed follows the real speed at 1 unit per second, and
						// three times as fast when the player has almost stopped.
						_easedPlayerVelocityMagnitude = Mathf.MoveTowards(_easedPlayerVelocityMagnitude,
							Globals.player.GetVelocity().magnitude,
							Time.deltaTime * (Globals.player.GetVelocity().magnitude < 0.2f ? 3 : 1));
						if (stateMachine.CanCatchPlayer())
						{
							stateMachine.ChangeState<CaughtPlayer>();
							return;
						}
						_positionChangeTimer += Time.deltaTime;
						// Moves linearly from the current tile to the next one. When the step
						// completes, the boss snaps onto the new tile before deciding its next
						// move.
						transform.position = Vector3.Lerp(_currentTile.Position, _nextTile.Position + currentPositionOffset, _positionChangeTimer / _currentPositionChangeDuration);
						if (_positionChangeTimer > _currentPositionChangeDuration)
						{
							_positionChangeTimer = 0f;
							_currentPositionChanges++;
							stateMachine._lastVisitedTile = _currentTile;
							_currentTile = _nextTile;
							transform.position = _currentTile.Position + currentPositionOffset;

							// In the final phase, after 6 s of chasing, reaching the field three
							// indices from the player's starts a super dash, provided there is no
							// bomb orb or it is idle.
							if (stateMachine._isFinalPhase && stateTime > 6f && stateMachine.IsOppositePlayerField(_currentTile))
							{
								var bombOrb = stateMachine.arenaHandler.GetCurrentBombOrb();
								if (bombOrb == null)
								{
									stateMachine.ChangeState<SuperDash>();
									return;
								}
								if (bombOrb.CurrentState == BossTeleportBombOrb.States.Idle)
								{
									stateMachine.ChangeState<SuperDash>();
									return;
								}
							}
							
							// Outside the final phase a plain dash needs the random step count, at
							// least 2 s in the state, the opposite field, and no bomb orb at the
							// boss's position.
							if (stateMachine._isFinalPhase == false && _currentPositionChanges >= _positionChangeTarget && stateTime > 2f && stateMachine.IsOppositePlayerField(_currentTile))
							{
								var bomborb = stateMachine.arenaHandler.GetBombOrbAtPosition(transform.position);
								if (bomborb == null)
								{
									stateMachine.ChangeState<Dash>();
									return;
								}
							}
							
							if (ShouldChangeDirection())
							{
								ChangeState(States.ChangeDirection);
							}
							else
							{
								_nextTile = stateMachine.GetTile(_currentTile.fieldIndex + _currentDirection);
							}
						}
						break;
					// Pauses on the current tile for changeDirectionDuration, then resumes
					// stepping the other way.
					case States.ChangeDirection:
						if (_stateTimer > changeDirectionDuration)
						{
							ChangeState(States.Chasing);
						}
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			/// <summary>
			/// Returns true only when the 1-in-4 roll hits, at least 2 s have passed since the last
			/// change, and the player is at least three field indices away.
			/// </summary>
			bool ShouldChangeDirection()
			{
				if (Random.Range(0, 4) != 0)
					return false;

				if (Time.time < _lastDirectionChange + 2f)
					return false;

				// Example: boss on field 5 and player on field 1 give a distance of 4, so a turn
				// is allowed. A distance of 2 always keeps the current direction.
				var playerArenaTileDistance = GetPlayerDistanceInTiles();
				if (Mathf.Abs(playerArenaTileDistance) < 3)
				{
					if (Mathf.Sign(playerArenaTileDistance) == _currentDirection)
					{
						return false;
					}
				}

				if (Mathf.Abs(playerArenaTileDistance) < 3)
					return false;
				
				return true;
			}

			/// <summary>
			/// Signed difference between the boss's field index and the player's, without wrapping
			/// around the ring.
			/// </summary>
			int GetPlayerDistanceInTiles()
			{
				var playerTile = stateMachine.arenaHandler.GetArenaTileAtPosition(Globals.player.transform.position);
				return _currentTile.fieldIndex - playerTile.fieldIndex;
			}
		}
	}
}
