/*
 * Drives a carried orb that lets the player charge, launch and steer a dash across a boss arena,
 * along with the pushes, crashes, catches and throws that interrupt it. Dash fields registered
 * from outside make the orb ready while the player stands on ground. Holding the warp button then
 * aims, rising in place, and reaching the aim height launches the dash. The nested Dash state
 * machine returns a per-frame displacement that Update adds to the player position, and it calls
 * back into the outer component's private state to clear the button, aim and readiness. LateUpdate
 * then passes the current state to Dash.UpdateAnimations for core color, flare, spin and trails.
 */
using BitCode;
using CameraShake;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Gameplay.Bosses.Bullet
{
	public class BossBulletDashOrb : MonoBehaviour
	{
		/// <summary>
		/// Supplies the arena center, middle zone radius, ground projection and chase boss state
		/// that pushes, crashes and catches read.
		/// </summary>
		public BossBulletLevelHandler levelHandler;
		/// <summary>
		/// Landing on this collider after a dash does not end the jump; Update instead nudges the
		/// player toward the level handler's position until other ground is reached.
		/// </summary>
		public Collider arenaFenceCollider;
		/// <summary>
		/// Set through SetCaughtByBossFoot; while true, a Push cannot trip the player.
		/// </summary>
		public bool _isCaughtByBoss { get; set; }

		/// <summary>
		/// Found in Start on a parent object; comparing it with the player's carried orb decides
		/// whether input, dash movement and pushes run.
		/// </summary>
		private Orb _thisOrb;
		private bool _aiming = false;
		private Vector3 _currentAimDir;
		/// <summary>
		/// Last button state seen by SetButtonDownState; only changes of it start aiming or end a
		/// dash.
		/// </summary>
		private bool _buttonDown = false;
		private bool _dashWasActive;
		private bool _dashing = false;
		/// <summary>
		/// Most recently entered field; FieldWasDestroyed falls back to the newest remaining field
		/// when this one is destroyed.
		/// </summary>
		private BossBulletDashOrbField _lastBulletDashField = null;
		/// <summary>
		/// Target that _centerOrbCurrentScale eases toward each frame; that eased value is passed
		/// to UpdateAnimations as the core scale.
		/// </summary>
		private float _centerOrbTargetScale;
		private float _centerOrbCurrentScale = 0f;
		/// <summary>
		/// Container the orb returns to on Reset and Explode; its attach point also sets the orb's
		/// rotation when the orb is not carried.
		/// </summary>
		public OrbContainer initialOrbContainer;
		public Light light;
		/// <summary>
		/// Its radius and armor flag decide the crash in FixedUpdate; OnDrawGizmos draws the radius
		/// in the editor.
		/// </summary>
		[FormerlySerializedAs("bossIntroCollider")]
		public BossBulletWakeUpTarget wakeUpTarget;

		/// <summary>
		/// Set by Dash.StartAim and Dash.StartAim's follow-up StartDash; while set, Update waits
		/// for the player to touch ground other than the fence before clearing the jumping flag.
		/// </summary>
		private bool playerJumpSet = false;
		/// <summary>
		/// Starts at 1000 so the 0.1 s landing delay in Update has already passed; Dash.StartAim
		/// resets it to zero.
		/// </summary>
		private float timeSincePlayerJumpSet = 1000.0f;
		private float _lightIntensityTarget = 0f;

		public BossBulletDashOrbField LastBulletDashField { get { return _lastBulletDashField; } }

		/// <summary>
		/// These forward to the nested Dash state; IsDashDashReady instead reports this component's
		/// readiness flag.
		/// </summary>
		public bool IsDashing { get { return dash.IsDashing(); } }
		public bool IsCrashing { get { return dash.IsCrashing(); } }
		public bool IsChargingDash { get { return dash.IsChargingDash(); } }
		public bool IsDashDashReady { get { return _isDashReady; } }
		public Vector3 DashDirection { get { return dash.GetDashDirection(); } }
		public Vector3 DashVelocity { get { return dash.GetDashVelocity(); } }
		public bool IsCaught { get { return dash._isCaught; } }
		/// <summary>
		/// Cap for the accumulated push velocity: 12 units per second while grounded, 20 while
		/// airborne.
		/// </summary>
		private float maxPushSpeed { get { return Globals.player.IsOnGround ? 12 : 20; } }
		public bool IsInDashFieldTrigger { get { return _fields.Count > 0; } }

		/// <summary>
		/// Seconds the player has been grounded without a break; any airborne frame resets it.
		/// </summary>
		private float timeGroundOnGround = 0f;
		/// <summary>
		/// Set on landing after a dash jump; the player is unfrozen once grounded for more than 0.2
		/// s or while the warp button is held.
		/// </summary>
		private bool unFreezePlayer = false;
		private MovingGround _movingGround;

		void Start()
		{
			_thisOrb = GetComponentInParent<Orb>();
			_thisOrb.DisableGyroRotation();
			// Dash.Init stores the back reference and caches the flare color, both needed before
			// any other Dash method or UpdateAnimations runs.
			dash.Init(this);
			dash.dashParticles.Stop();
			dash.chargeParticles.Stop();
		}

		[HeaderAttribute("Audio")]
		public AudioSourceController audChargeOrb;
		public AudioSourceController audDashStart;
		public AudioSourceController audDashEnd;
		public AudioSourceController audMetalCageHit;

		public float GetTimeSinceJump()
		{
			return timeSincePlayerJumpSet;
		}

		public Dash dash;
		public ParticleSystem explodeParticles;
		public ParticleSystem dashImpactParticles;
		/// <summary>
		/// True on frames where Update found the dash heading toward a nearby auto-aim target;
		/// GetDashPosition then lets a close target override the stick.
		/// </summary>
		public bool IsForceDashActive()
		{
			return dashForcedActive;
		}

		void Update()
		{
			// After BossIsDefeated, neither Update nor LateUpdate does any work.
			if(_bossIsDefeated)
			{
				return;
			}
			// The light rises toward its target at 150 units per second and falls at 200.
			if(light.intensity < _lightIntensityTarget)
			{
				light.intensity = Mathf.MoveTowards(light.intensity, _lightIntensityTarget, Time.deltaTime * 150);
			} else
			{
				light.intensity = Mathf.MoveTowards(light.intensity, _lightIntensityTarget, Time.deltaTime * 200);
			}

			if(Globals.player.IsOnGround)
			{
				timeGroundOnGround += Time.deltaTime;
			} else
			{
				timeGroundOnGround = 0;
			}

			timeSincePlayerJumpSet += Time.deltaTime;
			// Landing is checked only 0.1 s after StartAim reset the counter, and only while the
			// player reports a ground collider.
			if(playerJumpSet && timeSincePlayerJumpSet > 0.1f && Globals.player.GetCurrentGroundCollider() != null)
			{
				// Any ground other than the fence counts as a landing: the jumping flag is cleared
				// and unfreezing is scheduled below rather than done at once.
				if(Globals.player.GetCurrentGroundCollider() != arenaFenceCollider)
				{
					playerJumpSet = false;
					Globals.player.SetPlayerIsJumping(false);
					unFreezePlayer = true;
                    Globals.player.playerAnimation.PlayLand(0.05f);
				} else if(!dash.IsDashing() && !IsCaught)
				{
                    // On the fence, while not dashing or caught, the player slides horizontally
                    // toward the level handler at one unit per second.
                    Vector3 moveDir = (levelHandler.transform.position - Globals.player.transform.position).normalized.Flattened();
					Globals.player.transform.position += moveDir * Time.deltaTime;
				}
			}

			if(unFreezePlayer)
			{
				if(timeGroundOnGround > 0.2f || PlayerInput.GetWarpButton())
				{
					Globals.player.UnFreeze();
					unFreezePlayer = false;
				}
			}

			// While frozen, everything below is skipped except during a crash, so a crash still
			// moves the player to its target.
			if(_isFrozen && !dash.IsCrashing())
			{
				return;
			}

			// Readiness is recomputed every frame because it also depends on the player being
			// grounded, which field events do not report.
			UpdateActiveState();

			// During a dash, the light target falls from 150 to 0 as progress goes from 0 to 1
			// (from 30 with nintendoSwitchOnlyLightFix), and the core shrinks from 1 to 0.1. At
			// half progress, for example, that gives a target of 75 and a scale of 0.55.
			if(dash.IsDashing())
			{
				if(nintendoSwitchOnlyLightFix)
				{
					_lightIntensityTarget = Mathf.Lerp(30, 0, dash.GetDashProgress());
				} else
				{
					_lightIntensityTarget = Mathf.Lerp(150, 0, dash.GetDashProgress());
				}
				_centerOrbTargetScale = Mathf.Lerp(1, 0.1f, dash.GetDashProgress());

			} else
			{
				_lightIntensityTarget = 30f;
			}

			_centerOrbCurrentScale = Mathf.Lerp(_centerOrbCurrentScale, _centerOrbTargetScale, Time.deltaTime * 10f);


			// Input handling, dash movement and pushes run only while the player carries this orb.
			if(Globals.player.GetCarriedOrb() != _thisOrb)
			{
				return;
			}

			Vector3 inputDir = PlayerInput.GetMoveInput();
			// Keeps the last nonzero stick direction, so letting go of the stick does not zero the
			// aim.
			_currentAimDir = inputDir.magnitude > 0f ? inputDir : _currentAimDir;
			dashForcedActive = false;
			// Forced dash: the target lies within 6 units horizontally and the dot of the unit
			// direction to it with the unit dash velocity exceeds 0.23. The button is then treated
			// as held, so a release cannot end the dash.
			if(dash.CurrentDashState == Dash.DashState.Dashing && dash.autoAimTarget != null)
			{
				Vector3 dirToTarget2d = (dash.autoAimTarget.position - transform.position).Flattened();
				if(dirToTarget2d.sqrMagnitude < 6 * 6)
				{
					if(Vector3.Dot(dirToTarget2d.normalized, dash.GetDashVelocity().normalized) > 0.23f)
					{
						dashForcedActive = true;
					}
				}
			}
			bool buttonDown = PlayerInput.GetWarpButton();

			if(dashForcedActive)
			{
				buttonDown = true;
			}

			// While tripped, button changes are ignored; a press or release made during the trip
			// is acted on only if the state still differs afterwards.
			if(!_isTripPushActive)
			{
				SetButtonDownState(buttonDown);
			}

			// Caught also counts, because PlayerIsCaught does not set the active flag yet the
			// catch movement must keep being applied.
			if(dash.IsActive() || dash._isCaught)
			{
				// GetDashPosition returns this frame's displacement and advances the Dash timer,
				// so each extra call per frame would advance the state twice.
				Globals.player.transform.position += dash.GetDashPosition(_currentAimDir);
				_dashWasActive = true;
			} else
			{
				if(_dashWasActive && !_wasPushed)
				{
					_dashWasActive = false;
				}
			}

			// Pushes are applied after dash movement, so both can move the player in the same
			// frame.
			HandlePush();
		}

		void LateUpdate()
		{
			if(_bossIsDefeated)
			{
				return;
			}
			dash.UpdateAnimations(Globals.player.GetCarriedOrb() == _thisOrb, _centerOrbCurrentScale);
		}

		/// <summary>
		/// Acts only on changes. _buttonDown is stored before EndDash runs, so the
		/// SetButtonDownState(false) call that EndDash makes back into this method returns at once.
		/// </summary>
		private void SetButtonDownState(bool state)
		{
			if(_buttonDown == state)
			{
				return;
			}
			_buttonDown = state;
			if(_buttonDown)
			{
				// A press while not ready does nothing here; SetReady starts aiming later if the
				// button is still down when readiness arrives.
				if(_isDashReady)
				{
					SetAimingState(true);
				}
			} else
			{
				// Releasing mid-dash begins the coasting end; releasing while still aiming ends
				// instantly into Paused with no coast.
				if(dash.IsDashing())
				{
					dash.EndDash();
				} else
				{
					if(dash.IsChargingDash())
					{
						dash.EndDash(true);
					}
				}
				SetAimingState(false);
			}
		}

		/// <summary>
		/// The flag is stored even when not ready. Only entering aiming while ready does work: it
		/// freezes the player and starts Dash.StartAim along the player's look direction.
		/// </summary>
		private void SetAimingState(bool state)
		{
			if(state == _aiming)
			{
				return;
			}
			_aiming = state;
			if(!_isDashReady)
			{
				return;
			}
			if(_aiming)
			{
				Globals.player.Freeze();
				_currentAimDir = Globals.player.GetLookDir();
				dash.StartAim(_currentAimDir);
			}
		}

		/// <summary>
		/// Mirrors the dash into _dashing and starts or ends Dash only on a change.
		/// </summary>
		private void SetDashState(bool state)
		{
			if(_dashing == state)
			{
				return;
			}
			_dashing = state;
			if(_dashing)
			{
				dash.StartDash(_currentAimDir);
			} else
			{
				dash.EndDash();
			}
		}

		/// <summary>
		/// A duplicate field is not added twice, but it still becomes the last field entered.
		/// </summary>
		public void AddDashField(BossBulletDashOrbField field)
		{
			if(!_fields.Contains(field))
			{
				_fields.Add(field);
			}
			UpdateActiveState();
			_lastBulletDashField = field;
		}

		public void RemoveDashField(BossBulletDashOrbField field)
		{
			if(_fields.Contains(field))
			{
				_fields.Remove(field);
			}
			UpdateActiveState();
		}

		/// <summary>
		/// Unlike RemoveDashField, this also moves _lastBulletDashField to the newest remaining
		/// field, or to null if none remain.
		/// </summary>
		public void FieldWasDestroyed(BossBulletDashOrbField field)
		{
			if(_fields.Contains(field))
			{
				_fields.Remove(field);
			}
			if(_lastBulletDashField == field)
			{
				_lastBulletDashField = _fields.Count > 0 ? _fields.Last() : null;
			}
			UpdateActiveState();
		}

		private List<BossBulletDashOrbField> _fields = new List<BossBulletDashOrbField>();


		public void SetFrozen(bool state)
		{
			_isFrozen = state;
		}

		/// <summary>
		/// Ready only when not dashing, grounded and inside at least one field. For example, a
		/// grounded player in two overlapping fields stays ready when one of them is removed.
		/// </summary>
		private void UpdateActiveState()
		{
			if(dash.IsDashing())
			{
				SetReady(false);
				return;
			}
			if(!Globals.player.IsOnGround)
			{
				SetReady(false);
				return;
			}
			SetReady(_fields.Count > 0);
		}

		/// <summary>
		/// On becoming ready, the core returns to full size, the light target to 30, and a held
		/// button starts aiming at once. On losing readiness, the core shrinks to 0.2 only when no
		/// aim or dash is running and the launcher is not driving the feedback.
		/// </summary>
		public void SetReady(bool state)
		{
			if(_isDashReady == state)
			{
				return;
			}

			_isDashReady = state;
			if(_isDashReady)
			{
				_centerOrbTargetScale = 1f;
				_lightIntensityTarget = 30f;
				if(_buttonDown)
				{
					SetAimingState(true);
				}
			} else
			{
				if(!dash.IsChargingDash() && !dash.IsDashing() && !_feedbackControlledFromLauncher)
				{
					_centerOrbTargetScale = 0.2f;
				}
			}
		}

		public void SetDrag(float amount)
		{
			dash.SetDrag(amount);
		}

		private bool _isDashReady = false;
		private bool _isFrozen = false;

		private bool _isTripPushActive = false;
		private bool _wasPushed = false;
		private Vector3 _currentPushVelocity = new Vector3();
		private float _tripTimer;

		/// <summary>
		/// A grounded player hit less than 5 units horizontally from the push center trips, unless
		/// already tripped, aiming, caught by the boss foot or crashing. In every case the velocity
		/// accumulates and is clamped: two pushes of 15 on the ground sum to 30 and clamp to 12.
		/// </summary>
		public void Push(Vector3 pushCenterPos, Vector3 velocity)
		{
			if(Globals.player.IsOnGround && !_isTripPushActive && !dash.IsChargingDash() && !_isCaughtByBoss && !dash.IsCrashing())
			{
				Vector3 toPushCenter = pushCenterPos - Globals.player.transform.position;
				toPushCenter.y = 0;
				if(toPushCenter.sqrMagnitude < 5 * 5)
				{
					StartTripPush();
				}
			}
			_wasPushed = true;
			_currentPushVelocity += velocity;
			_currentPushVelocity = Vector3.ClampMagnitude(_currentPushVelocity, maxPushSpeed);
		}

		/// <summary>
		/// The push velocity decays by 20 units per second. The bound test adds the whole velocity,
		/// one second of travel, to the position and zeroes it if that point leaves the middle zone
		/// radius minus one.
		/// </summary>
		private void HandlePush()
		{
			if(!_wasPushed)
			{
				return;
			}
			_currentPushVelocity = Vector3.MoveTowards(_currentPushVelocity, Vector3.zero, Time.deltaTime * 20f);
			if(_currentPushVelocity.magnitude > 0.1f)
			{
				if(Vector3.Distance(levelHandler.arenaCenterTransform.position, Globals.player.transform.position + _currentPushVelocity) > levelHandler.middleZoneRadius - 1)
				{
					_currentPushVelocity = Vector3.zero;
				}
				Globals.player.transform.position += _currentPushVelocity * Time.deltaTime;
				Globals.player.playerAnimation.transform.rotation = Quaternion.Slerp(Globals.player.playerAnimation.transform.rotation, Quaternion.LookRotation(_currentPushVelocity), Time.deltaTime * 10f);
				return;
			} else
			{
				// The trip timer counts only after the push has decayed. A push of 12 therefore
				// decays for about 0.6 s before the trip's one further second starts.
				if(_isTripPushActive)
				{
					_tripTimer += Time.deltaTime;
				} else
				{
					_wasPushed = false;
				}
			}
			if(_isTripPushActive && _tripTimer >= 1f)
			{
				EndTripPush();
			}
		}

		/// <summary>
		/// While _isTripPushActive is set, Update also skips button handling, until EndTripPush
		/// clears it.
		/// </summary>
		private void StartTripPush()
		{
			_isTripPushActive = true;
			_tripTimer = 0;
			Globals.player.Freeze();
			Globals.player.playerAnimation.SetTripped(true);
		}

		private void EndTripPush()
		{
			Globals.player.UnFreeze();
			_wasPushed = false;
			_isTripPushActive = false;
			Globals.player.playerAnimation.SetTripped(false);
		}

		private void FixedUpdate()
		{
			// wake up boss
			if(Globals.player.GetCarriedOrb() == _thisOrb)
			{
				Vector3 orbPos = transform.position;
				Vector3 targetPos = wakeUpTarget.transform.position;
				if(wakeUpTarget.IsAmorActive && dash.IsActive() && Vector3.Distance(orbPos, targetPos) < wakeUpTarget.radius)
				{
					Vector3 dir = (orbPos - targetPos).normalized;
					Crash(levelHandler.GetPositionOnGround(targetPos + dir * 12), 1);
					Audio.Play(audMetalCageHit, this);
				}
			}
		}

		/// <summary>
		/// Plays the crash animation and, if requested, impact particles at the orb, then hands the
		/// arc to Dash.Crash; a duration of 0 lets Dash.Crash derive it from the distance.
		/// </summary>
		public void Crash(Vector3 crashPosition, float duration = 0, bool showImpact = false)
		{
			Globals.player.playerAnimation.PlayBulletBossDashCrash();
			if(showImpact && dashImpactParticles != null)
			{
				dashImpactParticles.transform.position = transform.position;
				dashImpactParticles.Play();
			}
			dash.Crash(crashPosition, duration);
		}

		public void ArenaWormsThrow(Vector3 throwPosition, float duration = 0)
		{
			dash.ThrowBack(throwPosition, duration);
		}

		/// <summary>
		/// Ending as a reset leaves physics frozen and plays no landing animation. Push, aim and
		/// dash are then cleared, this component is frozen, and the orb goes back to its starting
		/// container.
		/// </summary>
		public void Reset()
		{
			dash.EndDash(true, true);
			_currentPushVelocity = Vector3.zero;
			SetAimingState(false);
			SetDashState(false);
			SetFrozen(true);

			initialOrbContainer.AttachOrb(_thisOrb);
			_thisOrb.SetTransformToFollow(initialOrbContainer.orbAttachPos);
		}

		/// <summary>
		/// Returns the orb, releases the player from both freezes and deactivates this object,
		/// which stops its Update, LateUpdate and FixedUpdate.
		/// </summary>
		public void Explode()
		{
			explodeParticles.Play();
			initialOrbContainer.AttachOrb(_thisOrb);
			_thisOrb.SetTransformToFollow(initialOrbContainer.orbAttachPos);
			Globals.player.RemoveOrb();
			Globals.player.UnFreeze();
			Globals.player.UnFreezePhysics();
			SetFrozen(true);
			gameObject.SetActive(false);
		}

		private bool _feedbackControlledFromLauncher = false;

		public void SetLauncherControlFeedback(bool state)
		{
			_feedbackControlledFromLauncher = state;
		}

		/// <summary>
		/// Charge from 0 to 1 maps the light target to 0 to 30 and sets the core scale directly;
		/// for example, 0.5 gives 15 and 0.5. It also sets the flag that stops SetReady from
		/// shrinking the core.
		/// </summary>
		public void SetDashChargedAmount(float charge)
		{
			_lightIntensityTarget = Mathf.Lerp(0f, 30, charge);
			_feedbackControlledFromLauncher = true;
			_centerOrbTargetScale = charge;
		}

		public void SetChargeParticles(bool state)
		{
			if(state)
			{
				dash.chargeParticles.Play();
			} else
			{
				dash.chargeParticles.Stop();
			}
		}

		public void SetDashParticles(bool state)
		{
			if(state)
			{
				dash.dashParticles.Play();
			} else
			{
				dash.dashParticles.Stop();
			}
		}
		/// <summary>
		/// Selects 30 instead of 150 as the peak light target during a dash.
		/// </summary>
		public bool nintendoSwitchOnlyLightFix;
		private bool dashForcedActive = false;

		public void SetAutoAimTarget(Transform target)
		{
			dash.autoAimTarget = target;
		}

		private void OnDrawGizmos()
		{
			if(wakeUpTarget != null)
			{
				Gizmos.color = Color.cyan;
				Gizmos.DrawWireSphere(wakeUpTarget.transform.position, wakeUpTarget.radius);
			}
		}
		
		/// <summary>
		/// Property and parameter IDs computed once for the property blocks, the trail materials
		/// and the animator blend.
		/// </summary>
		private static readonly int ColorProp = Shader.PropertyToID("_Color");
		private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
		private static readonly int Blend = Animator.StringToHash("Blend");
		private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

		public void SetCaughtByBossFoot(bool state)
		{
			_isCaughtByBoss = state;
		}

		/// <summary>
		/// Serializable so its tuning and references are set in the inspector. All player movement
		/// while aiming, dashing, coasting, crashing, caught or thrown is produced by
		/// GetDashPosition.
		/// </summary>
		[System.Serializable]
		public class Dash
		{
			/// <summary>
			/// ArenaCharge and ArenaLaunch are set only by the methods of the same names; for both,
			/// GetDashPosition returns no movement.
			/// </summary>
			public enum DashState
			{
				ArenaCharge,
				ArenaLaunch,
				Aiming,
				Dashing,
				DashEnded,
				Crashing,
				Paused,
				Caught,
				ThrowBackToArena
			}

			public float dashSpeed;
			private float _timer;
			public float steeringAmount = 1;
			public AnimationCurve dashStartCurve;
			public AnimationCurve dashEndCurve;
			public AnimationCurve dashSpeedCurve;
			public AnimationCurve launchChargeRotCurve;
			public ParticleSystem chargeParticles;
			public ParticleSystem chargeDoneParticles;
			public ParticleSystem dashParticles;

			public float dashDuration;
			private Vector3 _dashDirection;
			/// <summary>
			/// True while the outer Update should apply GetDashPosition; cleared once the coast
			/// passes dashEndDuration or Paused is reached.
			/// </summary>
			private bool _isActive;

			public float dashChargeDuration;

			/// <summary>
			/// Back reference to the outer component; Dash also writes its private fields such as
			/// playerJumpSet.
			/// </summary>
			internal BossBulletDashOrb _bossBulletDashOrb;
            private Vector3 _dashVelocity = Vector3.zero;
			private Vector3 _crashTargetPosition;
            private Vector3 _throwTargetPosition;

            public RumbleSettings rumbleDashStart;
			private float _drag = 0f;

			public Transform autoAimTarget;
			public CameraShakeSettingsBase dashStartShake;
			private float _targetHeight;
			public float dashHeight;
			/// <summary>
			/// Set on a catch and cleared by Crash and ThrowBack; while set, the outer Update keeps
			/// applying movement.
			/// </summary>
			internal bool _isCaught = false;
			/// <summary>
			/// Speed when EndDash ran; the DashEnded coast scales dashEndCurve by it, and it is
			/// zero after an instant end.
			/// </summary>
			private float _dashEndInitialSpeed = 0;

			private MaterialPropertyBlock _coreMaterialBlock;
			private MaterialPropertyBlock _flareMaterialBlock;
			private Color _flareColor;
			private float _flareColorIntensity;

			private float _animTimer = 0;
			private float _animBlend = 0;
			private float _animSpin;
			private float _trailAlpha;

			[FormerlySerializedAs("autoAimAmount"), Range(0, 1)]
			public float dashEndDuration;

			[HeaderAttribute("Visuals")]
			public Animator animator;

			public Transform coreTransform;
			public Renderer coreRenderer;
			public Gradient coreIdleGradient;
			public Gradient coreGrowGradient;
			public Gradient coreFlyGradient;
			public Transform enginePodsTransform;
			public AnimationCurve enginePodsRotCurve;
			public TrailRenderer[] trailRenderers;
			public AnimationCurve flareStrengthCurve;
			public Renderer flareRenderer;

			[HeaderAttribute("Rumble")]
			public RumbleSettings rumbleCatch;
			public RumbleSettings rumbleThrow;

			private DashState _dashState;
			/// <summary>
			/// Compared with _dashState in UpdateAnimations so the animation timer restarts on
			/// every state change.
			/// </summary>
			private DashState _prevDashState = DashState.ArenaCharge;

			public DashState CurrentDashState { get { return _dashState; } }

			public void Init(BossBulletDashOrb bossBulletDashOrb)
			{
				_bossBulletDashOrb = bossBulletDashOrb;
				_dashState = DashState.DashEnded;
				_coreMaterialBlock = new MaterialPropertyBlock();
				_flareMaterialBlock = new MaterialPropertyBlock();
				// The flare's authored color is read once from the shared material; later frames
				// scale it by an intensity through a property block, starting fully clear.
				_flareColor = flareRenderer.sharedMaterial.GetColor(ColorProp);
				_flareColorIntensity = 0f;
				_flareMaterialBlock.SetColor(ColorProp, Color.clear);
				flareRenderer.SetPropertyBlock(_flareMaterialBlock);
			}

			private Vector3 _prevOrbPos;

			/// <summary>
			/// _animTimer counts seconds in the current state and is zeroed on the first frame of a
			/// new state. Each state sets emission color, blend, spin and flare intensity, which
			/// are then written through property blocks.
			/// </summary>
			public void UpdateAnimations(bool isCarryingDashOrb, float coreScale)
			{
				_animTimer += Time.deltaTime;

				var coreColor = Color.white;

				if(_dashState != _prevDashState)
				{
					_animTimer = 0;
				}

				switch(_dashState)
				{
					case DashState.ArenaCharge:
					{
						// Grows over five seconds: at 2.5 s the core is at half scale with its
						// emission multiplied by 2.5. The flare starts only after 2 s and rises
						// 1.2 per second.
						float growProgress = _animTimer / 5;
						coreColor = coreGrowGradient.Evaluate(growProgress) * (1 + growProgress * 3);

						_animBlend = Mathf.MoveTowards(_animBlend, -1, Time.deltaTime * 8);
						_flareColorIntensity = Mathf.Max(0, -2 + _animTimer) * 1.2f;

						var anticipationEmission = chargeParticles.emission;
						anticipationEmission.rateOverTime = Mathf.Lerp(30, 100, growProgress);
						chargeParticles.transform.localScale = Vector3.one * Mathf.Lerp(0.5f, 1.3f, growProgress);

						// Spin speed grows by 100 degrees per second for each second spent in this
						// state.
						_animSpin += 100 * _animTimer * Time.deltaTime;
						_bossBulletDashOrb.transform.rotation = Quaternion.Euler(0, launchChargeRotCurve.Evaluate(_animTimer), 0);
						animator.transform.localRotation = Quaternion.Euler(0, 0, _animSpin);
						coreTransform.localScale = Vector3.one * growProgress;
						break;
					}
					case DashState.Aiming:
					{
						// Progress is time over dashChargeDuration, and flare intensity is twice
						// that, capped at 1.3.
						float chargeProgress = _animTimer / dashChargeDuration;
						coreColor = coreGrowGradient.Evaluate(chargeProgress) * (1 + chargeProgress * 3);
						_animBlend = Mathf.MoveTowards(_animBlend, -1, Time.deltaTime * 8);
						_flareColorIntensity = Mathf.Min(chargeProgress * 2, 1.3f);
						var chargeEmission = chargeParticles.emission;
						chargeEmission.rateOverTime = 200;
						chargeParticles.transform.localScale = Vector3.one;
						break;
					}
					case DashState.ArenaLaunch:
					case DashState.Dashing:
					{
						// The idle gradient cycles ten times a second and blends into the fly
						// gradient over the first second.
						var idleColor = coreIdleGradient.Evaluate(Mathf.Repeat(_animTimer * 10, 1));
						var flyColor = coreFlyGradient.Evaluate(_animTimer / 4);
						coreColor = Color.Lerp(idleColor * 5, flyColor * 3, _animTimer);
						enginePodsTransform.localRotation = Quaternion.Euler(0, 0, enginePodsRotCurve.Evaluate(_animTimer));
						// The blend moves toward 1, but the Clamp01(3 - t) factor drives it to
						// zero between 2 and 3 s. Spin speed climbs from 200 to 400 degrees per
						// second in the first third of a second and fades out between 3 and 4 s.
						_animBlend = Mathf.MoveTowards(_animBlend, 1, Time.deltaTime * 8) * Mathf.Clamp01(3 - _animTimer);
						_animSpin += (200 + (200 * Mathf.Min(1, _animTimer * 3))) * Time.deltaTime * Mathf.Clamp01(4 - _animTimer);
                        // Arena launches double the flare strength.
                        float strengthMultiplier = _dashState == DashState.ArenaLaunch ? 2 : 1;
                        _flareColorIntensity = flareStrengthCurve.Evaluate(_animTimer) * strengthMultiplier;
                        break;
					}
					case DashState.DashEnded:
					{
						var readyColor = coreGrowGradient.Evaluate(Mathf.Repeat(_animTimer * 5, 1));
						// The idle color is tripled while the outer component reports the dash
						// ready.
						var idleColor = coreIdleGradient.Evaluate(Mathf.Repeat(_animTimer * 5, 1)) * (_bossBulletDashOrb.IsDashDashReady ? 3 : 1);
						coreColor = Color.Lerp(readyColor, idleColor, _animTimer);
						_animBlend = Mathf.MoveTowards(_animBlend, 0, Time.deltaTime * 8);
						// Spin winds down to nothing over the first second.
						_animSpin += 200 * Time.deltaTime * Mathf.Clamp01(1 - _animTimer);
						_flareColorIntensity = 0;
						break;
					}
					case DashState.Crashing:
					{
						_animBlend = Mathf.MoveTowards(_animBlend, 0, Time.deltaTime * 8);
						_flareColorIntensity = 0;
						break;
					}
					case DashState.Paused:
					{
						var readyColor = coreIdleGradient.Evaluate(Mathf.Repeat(_animTimer * 5, 1)) * (_bossBulletDashOrb.IsDashDashReady ? 3 : 1);
						coreColor = readyColor;
						_animBlend = Mathf.MoveTowards(_animBlend, 0, Time.deltaTime * 8);
						_flareColorIntensity = 0;
						break;
					}
					case DashState.Caught:
					{
						_animBlend = Mathf.MoveTowards(_animBlend, 0, Time.deltaTime * 8);
						// The flare pulses with sin(5t), its amplitude shrinking linearly to zero
						// at one second.
						_flareColorIntensity = Mathf.Sin(_animTimer * 5) * (1 - _animTimer);
						break;
					}
					case DashState.ThrowBackToArena:
					{
						_animBlend = Mathf.MoveTowards(_animBlend, 0, Time.deltaTime * 8);
						_flareColorIntensity = 0;
						break;
					}
				}
				_coreMaterialBlock.SetColor(EmissionColor, coreColor);
				coreRenderer.SetPropertyBlock(_coreMaterialBlock);
				_flareMaterialBlock.SetColor(ColorProp, _flareColor * _flareColorIntensity);
				flareRenderer.SetPropertyBlock(_flareMaterialBlock);
				animator.SetFloat(Blend, _animBlend);

				// While carried outside ArenaCharge, the orb copies the player animator's
				// rotation. During ArenaLaunch it instead faces its motion since the last frame,
				// which is skipped when deltaTime is zero.
				if(isCarryingDashOrb)
				{
					if(_dashState != DashState.ArenaCharge)
					{
						_bossBulletDashOrb.transform.rotation = Globals.player.playerAnimation.GetAnimator().transform.rotation;
						animator.transform.localRotation = Quaternion.Euler(0, 0, _animSpin);
						coreTransform.localScale = Vector3.one * coreScale;
						if(_dashState == DashState.ArenaLaunch && Time.deltaTime > 0)
						{
							Vector3 direction = _bossBulletDashOrb.transform.position - _prevOrbPos;
							_bossBulletDashOrb.transform.rotation = Quaternion.LookRotation(direction);
						}
					}
				} else
				{
					// When not carried, the orb matches its container's attach point and the core
					// sits at half scale.
					_bossBulletDashOrb.transform.rotation = _bossBulletDashOrb.initialOrbContainer.orbAttachPos.rotation;
					coreTransform.localScale = Vector3.one * 0.5f;
				}

				// Trails fade in at 10 per second during Dashing or ArenaLaunch and out at 2 per
				// second otherwise.
				bool trailTarget = _dashState is DashState.Dashing or DashState.ArenaLaunch;
				_trailAlpha = Mathf.MoveTowards(_trailAlpha, trailTarget ? 1 : 0, Time.deltaTime * (trailTarget ? 10 : 2));
				for(int i = 0; i < trailRenderers.Length; i++)
				{
					trailRenderers[i].material.SetColor(BaseColor, Color.white * _trailAlpha);
				}

				// Stored last so the next call can detect a state change and derive the
				// ArenaLaunch facing.
				_prevDashState = _dashState;
				_prevOrbPos = _bossBulletDashOrb.transform.position;
			}

			/// <summary>
			/// Resets the timer and zeroes velocity with physics frozen, so only GetDashPosition
			/// moves the player. It sets playerJumpSet but does not reset timeSincePlayerJumpSet.
			/// </summary>
			public void StartDash(Vector3 direction)
			{
				_timer = 0;
				_dashDirection = direction;
				_isActive = true;
				dashParticles.Play();
				CameraShakeManager.Shake(dashStartShake);
				_dashState = DashState.Dashing;
				chargeParticles.Stop();
				chargeDoneParticles.Play();
				Globals.player.FreezePhysics();
				_bossBulletDashOrb.playerJumpSet = true;
				Globals.player.SetVelocity(Vector3.zero);
				Globals.player.playerAnimation.PlayBulletBossDash();
				Audio.Play(_bossBulletDashOrb.audDashStart, _bossBulletDashOrb);
				animator.Play("Launch");
				RumbleManager.Rumble(rumbleDashStart, _bossBulletDashOrb.gameObject, false);
			}

			/// <summary>
			/// Aiming ends once the orb has risen dashHeight above its height here. GetDashPosition
			/// lifts it 5 units per second, so a dashHeight of 2 gives 0.4 s of aiming.
			/// </summary>
			public void StartAim(Vector3 direction)
			{
				Audio.Play(_bossBulletDashOrb.audChargeOrb, _bossBulletDashOrb);
				_timer = 0;
				_isActive = true;
				_dashState = DashState.Aiming;
				_dashDirection = direction;
				Globals.player.FreezePhysics();
				chargeParticles.Play();
				_targetHeight = _bossBulletDashOrb.transform.position.y + dashHeight;
				Globals.player.Freeze();
				Globals.player.playerAnimation.PlayBulletBossDashCharge();
				Globals.player.SetPlayerIsJumping(true);
				_bossBulletDashOrb.playerJumpSet = true;
				_bossBulletDashOrb.timeSincePlayerJumpSet = 0;
				animator.Play("Idle");
			}

			private bool _wormAttached;

			/// <summary>
			/// With a worm attached, ending becomes a catch and nothing else here runs. An instant
			/// end goes to Paused with zero velocity, so the recorded coast speed is 0. A normal
			/// end stays in DashEnded and coasts. The trailing calls sync the outer button, dash,
			/// aim and readiness state.
			/// </summary>
			public void EndDash(bool instant = false, bool isReset = false)
			{
				Audio.Play(_bossBulletDashOrb.audDashEnd, _bossBulletDashOrb);
				if(_wormAttached)
				{
					PlayerIsCaught();
					return;
				}
				_timer = 0;
				dashParticles.Stop();
				_dashState = DashState.DashEnded;
				// A reset skips releasing physics, the downward velocity and the facing.
				if(!isReset)
				{
					Globals.player.UnFreezePhysics();
					Globals.player.SetVelocity(Vector3.down * 5.5f);
					Globals.player.SetDesiredLookAt(Globals.player.transform.position + _dashDirection);
				}
				chargeParticles.Stop();
				if(instant)
				{
					_dashState = DashState.Paused;
					_dashVelocity = Vector3.zero;
					_dashDirection = Vector3.zero;
					if(!isReset)
					{
						Globals.player.playerAnimation.PlayLand(0f);
					}
				} else
				{
					Globals.player.playerAnimation.PlayFall(0.35f);
				}
				_dashEndInitialSpeed = _dashVelocity.magnitude;
				_bossBulletDashOrb.SetButtonDownState(false);
				_bossBulletDashOrb.SetDashState(false);
				_bossBulletDashOrb.SetAimingState(false);
				_bossBulletDashOrb.UpdateActiveState();
			}

			/// <summary>
			/// Hooks for an external arena launch sequence; they switch only state and particles.
			/// </summary>
			public void ArenaCharge()
			{
				_dashState = DashState.ArenaCharge;
				chargeParticles.Play();
			}

			public void ArenaLaunch()
			{
				_dashState = DashState.ArenaLaunch;
				chargeParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
				chargeDoneParticles.Play();
			}

			public void ArenaLaunchLanding()
			{
				_dashState = DashState.DashEnded;
			}

            private float _initialPushSpeed = 0;

            private Vector3 cachedCrashVelocity;

            /// <summary>
            /// The catch starts from the current speed. That is the dash velocity normally, or the
            /// horizontal part of the last crash velocity when crashing, since crash movement does
            /// not update _dashVelocity.
            /// </summary>
            private void PlayerIsCaught()
            {
	            Globals.player.FreezePhysics();
	            if(_dashState != DashState.Crashing)
	            {
		            _initialPushSpeed = _dashVelocity.magnitude;
	            } else
	            {
		            _initialPushSpeed = cachedCrashVelocity.Flattened().magnitude;
	            }
	            _dashState = DashState.Caught;
	            _timer = 0;
	            dashParticles.Stop();
	            _isCaught = true;
	            if(rumbleCatch != null)
	            {
		            RumbleManager.Rumble(rumbleCatch, Globals.player.gameObject, false);
	            }
            }

			public void PauseDash()
			{
				_dashState = DashState.Paused;
			}

			/// <summary>
			/// Aiming turns the direction at 25 radians per second; dashing uses steeringAmount.
			/// </summary>
			private float GetCurrentSteeringAmount()
			{
                if(_dashState == DashState.Aiming)
                {
                    return 25;
                }
				return steeringAmount;
			}

			/// <summary>
			/// Advances the state timer and returns the player's displacement for this frame.
			/// Several branches also change state through StartDash, EndDash or PlayerIsCaught.
			/// </summary>
			public Vector3 GetDashPosition(Vector3 inputDirection)
			{
				_timer += Time.deltaTime;
				switch(_dashState)
				{
					case DashState.Aiming:
					{
						// While aiming, the direction follows the stick, stays flat with length at
						// most 1, and the player rises 5 units per second.
						_dashDirection = Vector3.RotateTowards(_dashDirection, inputDirection, Time.deltaTime * GetCurrentSteeringAmount(), Time.deltaTime * GetCurrentSteeringAmount());
						_dashDirection.y = 0;
						_dashDirection = Vector3.ClampMagnitude(_dashDirection, 1);
						RotatePlayer(_dashDirection);
						// At the aim height, the direction snaps to the input direction and is
						// normalized before the dash starts.
						if(_bossBulletDashOrb.transform.position.y >= _targetHeight)
						{
							//Start Dash
							_dashDirection = inputDirection;
							_dashDirection.y = 0;
							_dashDirection = Vector3.ClampMagnitude(_dashDirection, 1);
							RotatePlayer(_dashDirection);
							_dashDirection.Normalize();
							StartDash(_dashDirection);
						}
						return Vector3.up * (5 * Time.deltaTime);
					}
					case DashState.Dashing:
					{
						// During a forced dash, a target closer than 3 units replaces the stick
						// input.
						if(_bossBulletDashOrb.IsForceDashActive() && autoAimTarget != null)
						{
							Vector3 dirToTarget2d = (autoAimTarget.position - _bossBulletDashOrb.transform.position).Flattened();
							if(dirToTarget2d.sqrMagnitude < 3 * 3)
							{
								inputDirection = dirToTarget2d;
							}
						}

						// Input at or below a dot of -0.98 against the current direction is
						// ignored, and steering also needs the stick to be moved.
						if(Vector3.Dot(inputDirection.Flattened().normalized, _dashDirection.Flattened().normalized) > -0.98f) //prevent 180 turns
						{
							if(PlayerInput.GetMoveInput().sqrMagnitude > 0)
							{
								_dashDirection = Vector3.RotateTowards(_dashDirection, inputDirection, Time.deltaTime * GetCurrentSteeringAmount(), Time.deltaTime * GetCurrentSteeringAmount());
							}
						}

						// Aim assist narrows with distance. From 1 to 10 units, the minimum dot
						// for the input rises from 0.1 to 0.825 and for the current direction from
						// 0.35 to 0.825. At 5.5 units these are 0.4625 and 0.5875, and input aimed
						// straight at the target gives a turn factor of 11.5 per second.
						if(autoAimTarget != null && inputDirection.magnitude > 0.1f)
						{
                            Vector3 dirToTarget2d = autoAimTarget.position.Flattened() - Globals.player.transform.position.Flattened();
                            float dot = Vector3.Dot(inputDirection.Flattened().normalized, dirToTarget2d.Flattened().normalized);
                            float dotPrev = Vector3.Dot(_dashDirection.Flattened().normalized, dirToTarget2d.Flattened().normalized);
                            float minDotDist = 1;
                            float maxDotDist = 10;
                            float minDot = Mathf.Lerp(0.1f, 0.825f, Mathf.InverseLerp(minDotDist, maxDotDist, dirToTarget2d.magnitude));
                            float minDotPrev = Mathf.Lerp(0.35f, 0.825f, Mathf.InverseLerp(minDotDist, maxDotDist, dirToTarget2d.magnitude));
                            // The distance is compared with 25, so this range test passes up to 25
                            // units.
                            if(dirToTarget2d.magnitude < 5 * 5 && dot > minDot && dotPrev > minDotPrev)
							{
								float amount = Mathf.Lerp(0.75f, 1, dot) * Mathf.Lerp(19, 4, Mathf.InverseLerp(minDotDist, maxDotDist, dirToTarget2d.magnitude));
								_dashDirection = Vector3.Slerp(_dashDirection, dirToTarget2d.normalized, Time.deltaTime * amount);
							}
						}

						_dashDirection.y = 0;
						// Scaling by 10 then clamping to 1 makes any direction of length 0.1 or
						// more unit length; for example, 0.3 becomes 1.
						_dashDirection *= 10;
						_dashDirection = Vector3.ClampMagnitude(_dashDirection, 1);
						RotatePlayer(_dashDirection);
						dashParticles.transform.LookAt(dashParticles.transform.position - _dashDirection);
						// Speed is dashStartCurve at the elapsed time, times dashSpeedCurve at
						// progress, times dashSpeed, times the drag factor.
						_dashVelocity = _dashDirection * (dashStartCurve.Evaluate(_timer) * dashSpeedCurve.Evaluate(_timer / dashDuration) * dashSpeed * GetScaledDrag());

						if(GetDashProgress() >= 1)
						{
							if(_wormAttached)
							{
								PlayerIsCaught();
							} else
							{
								EndDash();
							}
						}
						return _dashVelocity * Time.deltaTime;
					}
					case DashState.DashEnded:
					{
						RotatePlayer(_dashDirection);
						// The coast stops counting as active after dashEndDuration. Its speed
						// follows dashEndCurve times the speed recorded in EndDash, and the
						// player's own velocity is held at zero.
						if(_timer > dashEndDuration)
						{
							_isActive = false;
						}
						Globals.player.SetVelocity(Vector3.zero);
						_dashVelocity = _dashDirection * (dashEndCurve.Evaluate(_timer) * _dashEndInitialSpeed);
						return _dashVelocity * Time.deltaTime;
					}
					case DashState.Crashing:
					{
						var euler = Globals.player.gfx.transform.localRotation.eulerAngles;
						euler.z += Time.deltaTime * 400f;
						Globals.player.gfx.transform.localRotation = Quaternion.Euler(euler);
						// Spins the player's graphics 400 degrees per second around local z and
						// moves from start to target along a half-sine arc of _crashCurveHeight.
						// The implied velocity is recorded for a possible catch, and once time
						// reaches the duration the crash ends instantly into Paused.
						if((_timer / _crashDuration) >= 1)
						{
							EndDash(true);
							return Vector3.zero;
						} else
						{
							Vector3 result = Vector3.Lerp(_crashStartPosition, _crashTargetPosition, (_timer / _crashDuration));
							result.y += Mathf.Sin(Mathf.Deg2Rad * ((_timer / _crashDuration) * 180)) * _crashCurveHeight;
							cachedCrashVelocity = (result - Globals.player.transform.position) / Time.deltaTime;
							_dashDirection = cachedCrashVelocity.normalized;

							return result - Globals.player.transform.position;
						}
					}
					case DashState.ThrowBackToArena:
					{
						// The throw uses the same line-plus-arc motion as a crash, while the
						// player's facing turns by an eased angle in the random direction chosen
						// in ThrowBack.
						_dashDirection = (_throwTargetPosition - _throwStartPosition).Flattened().normalized;
						if(_timer >= _throwDuration)
						{
							EndDash(true);
							return Vector3.zero;
						} else
						{
							float rot = FEasing.EaseOutCubic(-180, 360, _timer / _throwDuration, 1) * _throwRotationSign;
							RotatePlayer(Quaternion.Euler(0, rot, 0) * _dashDirection);
							Vector3 result = Vector3.Lerp(_throwStartPosition, _throwTargetPosition, (_timer / _throwDuration));
							result.y += Mathf.Sin(Mathf.Deg2Rad * ((_timer / _throwDuration) * 180)) * _throwHeight;
							return result - Globals.player.transform.position;
						}
					}
					case DashState.Paused:
					{
						_isActive = false;
						return Vector3.zero;
					}
					case DashState.Caught:
					{
						// Over 1/0.75, about 1.33 s, the goal direction turns from away from the
						// arena center to toward it. Speed moves from the catch speed to a target
						// between 1 (heading away) and 0.7 times dashSpeed (heading toward the
						// center).
						Vector3 dirToLevelCenter = _bossBulletDashOrb.levelHandler.arenaCenterTransform.position - _bossBulletDashOrb.transform.position;
						dirToLevelCenter.y = 0;
						float interpolationTime = 0.75f;
                        float dot = (Vector3.Dot(dirToLevelCenter.normalized, _dashDirection) + 1) * 0.5f;
                        Vector3 newDir = Vector3.Lerp(dirToLevelCenter.normalized * -1, dirToLevelCenter.normalized, _timer * interpolationTime);
						_dashDirection = Vector3.Lerp(Vector3.RotateTowards(_dashDirection, newDir, Time.deltaTime * 2, Time.deltaTime * 2), newDir, _timer * interpolationTime);
                        float targetSpeed = Mathf.Lerp(1, dashSpeed * 0.7f, dot);
                        _dashVelocity = _dashDirection * Mathf.Lerp(_initialPushSpeed, targetSpeed, _timer * interpolationTime);

                        // Below the aim height the orb is pushed up at ten times the gap; more
                        // than one unit above, it is pushed down by at most 5.
                        if(_bossBulletDashOrb.transform.position.y < _targetHeight)
                        {
	                        float diff = Mathf.Abs(_targetHeight - _bossBulletDashOrb.transform.position.y);
	                        _dashVelocity += Vector3.up * (diff * 10);
                        } else if(_bossBulletDashOrb.transform.position.y > _targetHeight + 1)
                        {
	                        float diff = Mathf.Abs(_targetHeight - _bossBulletDashOrb.transform.position.y);
	                        _dashVelocity -= Vector3.up * (Mathf.Min(diff, 1) * 5);
						}

                        return _dashVelocity * Time.deltaTime;
					}
					case DashState.ArenaCharge:
					case DashState.ArenaLaunch:
					{
						return Vector3.zero;
					}

					default:
					{
						// A value outside the listed states throws.
						throw new System.ComponentModel.WarningException("state not set");
					}
				}
			}

			public Vector3 GetDashVelocity()
			{
				return _dashVelocity;
			}

			public Vector3 GetDashDirection()
			{
				return _dashDirection;
			}

			public bool IsDashing()
			{
				return _dashState == DashState.Dashing;
			}

			public bool IsCrashing()
			{
				return _dashState == DashState.Crashing;
			}

			/// <summary>
			/// Returns -1 outside Dashing; during a dash it is elapsed time over dashDuration, and
			/// the dash ends when it reaches 1.
			/// </summary>
			public float GetDashProgress()
			{
				if(!IsDashing())
				{
					return -1;
				}
				return _timer / dashDuration;
			}

			public bool IsChargingDash()
			{
				return _dashState == DashState.Aiming;
			}

			public bool IsActive()
			{
				return _isActive;
			}

			/// <summary>
			/// Sets only the z angle of the player's graphics to atan2 of the flat direction in
			/// degrees plus 270, so +x gives 270 and +z gives 360.
			/// </summary>
			private void RotatePlayer(Vector3 direction)
			{
				Vector3 prevRot = new Vector3();
				direction.Normalize();
				prevRot.z = Mathf.Atan2(direction.z, direction.x) * Mathf.Rad2Deg + 270.0f;
				Globals.player.gfx.transform.localRotation = Quaternion.Euler(prevRot);
			}
			
			private float _crashDuration;
			private Vector3 _crashStartPosition;

			/// <summary>
			/// Enters Crashing from any state and clears the caught flag. crashTime is distance
			/// over 6 times the frame time, and a duration of 0 uses it. The arc height is 2 plus
			/// any excess of the duration over crashTime: 0.6 units at a 0.01 s frame gives
			/// crashTime 10, so a duration of 1 gives height 2.
			/// </summary>
			public void Crash(Vector3 crashPosition, float duration)
			{
				Globals.player.playerAnimation.PlayBulletBossDashCrash();
				_isActive = true;
				_crashTargetPosition = crashPosition;
				_crashStartPosition = Globals.player.transform.position;
				_isCaught = false;
				float crashTime = ((_crashStartPosition - _crashTargetPosition).magnitude) / (6 * Time.deltaTime);
				_crashDuration = duration;
				if(duration == 0)
				{
					_crashDuration = crashTime;
				}
				_crashCurveHeight = Mathf.Max(0, _crashDuration - crashTime) + 2;
				_dashState = DashState.Crashing;
				_timer = 0;
			}
			
			private float _throwDuration;
			private Vector3 _throwStartPosition;
			private float _throwRotationSign = 1;

			/// <summary>
			/// Uses the same duration and height rules as Crash, adds a random spin direction, and
			/// plays the throw rumble when one is assigned.
			/// </summary>
			public void ThrowBack(Vector3 throwPosition, float duration)
			{
				Globals.player.playerAnimation.PlayBulletBossDashArenaThrow();
				_isActive = true;
				_throwTargetPosition = throwPosition;
				_throwStartPosition = Globals.player.transform.position;
				_isCaught = false;
				float throwTime = ((_throwStartPosition - _throwTargetPosition).magnitude) / (6 * Time.deltaTime);
				_throwDuration = duration;
				_throwRotationSign = Random.Range(0f, 1f) < 0.5f ? -1 : 1;
				if(duration == 0)
				{
					_throwDuration = throwTime;
				}
				_throwHeight = Mathf.Max(0, _throwDuration - throwTime) + 2;
				_dashState = DashState.ThrowBackToArena;
				_timer = 0;
				if(rumbleThrow != null)
				{
					RumbleManager.Rumble(rumbleThrow, Globals.player.gameObject, false);
				}
            }

			private float _crashCurveHeight;
			private float _throwHeight;

			public void SetDrag(float amount)
			{
				_drag = amount;
			}

			/// <summary>
			/// Maps drag 0 to 1 onto a speed factor from 1 to 0; Mathf.Lerp clamps, so drag above 1
			/// gives zero dash speed.
			/// </summary>
			private float GetScaledDrag()
			{
				return Mathf.Lerp(1, 0, _drag);
			}

			/// <summary>
			/// Ignored while the chase boss is throwing the player out.
			/// </summary>
			public void SetCaught()
			{
				if(_bossBulletDashOrb.levelHandler.chaseBoss.IsThrowingOutPlayer)
				{
					return;
				}
				PlayerIsCaught();
				Globals.player.playerAnimation.PlayBulletBossDashCaught();
            }

			/// <summary>
			/// Attaching is refused while the boss throws the player out, but detaching is always
			/// accepted. While attached, ending a dash becomes a catch.
			/// </summary>
			public void SetWormAttached(bool state)
			{
				if(state && _bossBulletDashOrb.levelHandler.chaseBoss.IsThrowingOutPlayer)
				{
					return;
				}
				_wormAttached = state;
			}

			public bool GetWormsAttached()
			{
				return _wormAttached;
			}
		}

		private bool _bossIsDefeated = false;

		/// <summary>
		/// Stops Update and LateUpdate from doing any work; no method here clears the flag.
		/// </summary>
		public void BossIsDefeated()
		{
			_bossIsDefeated = true;
		}
	}
}
