/*
 * Drives the player's flight, input, visuals and damage during the sun boss fight as a mini state
 * machine whose nested states share this component's velocity, input and timer fields. Setup must
 * run first: it caches the player's rigidbody, animator, renderers and wing particles, registers
 * every state and parks the machine in InactiveState. InitiateBattle then resets the fight values,
 * freezes normal player control and enters ArriveState. Each Update reads the stick and warp
 * button, runs the current state, then rotates the player and updates the tail, arena bounds and
 * effects. Each FixedUpdate runs the state's physics step, which adds velocity, friction and
 * gravity, then moves the kinematic rigidbody by the summed velocity.
 */
namespace Gameplay.Bosses.Sun
{
	using UnityEngine;
	using Gameplay.StateMachine;
	using System.Collections.Generic;

	public class SunBossPlayerMovement : MiniStateMachine<SunBossPlayerMovement>
	{
		/// <summary>
		/// Gates the debug lines in UpdateInput and OnDrawGizmos, and the whole DrawGUI panel.
		/// </summary>
		public bool showGizmos = false;

		[Space(10f)]
		public float lockOnAlignSpeed = 3f;

		[Space]
		public float gravity = 20f;
		/// <summary>
		/// Extra vertical damping in ApplyFriction, scaled by currentFrictionFactor and 1.25;
		/// DefeatedState also passes it as the plain vertical friction.
		/// </summary>
		public float fallFriction = 2f;
		/// <summary>
		/// Multiplied by the surfaceFrictionCurve value to damp downward speed as the player nears
		/// the surface.
		/// </summary>
		public float surfaceFriction = 1f;

		[Space]
		public float angularSpeed = 1f; // angular movement in degrees
		public float angularSpeedMin = 0.01f; // threshold to clamp anglularSpeed back to zero to avoid delay when changing angular direction
		public float anuglarSpeedMax = 10f;

		/// <summary>
		/// Per-second step that moveInputRaw turns toward the current stick direction when
		/// blendInput is on.
		/// </summary>
		public float blendInputSpeed = 4f;

        [Space]
		public AnimationCurve inputCurve; // changes the value (0 to 1) depending of how far the user pushes the stick
		/// <summary>
		/// Selects the frame UpdateInput uses to turn the stick into a world direction.
		/// </summary>
		public InputSpace inputSpace;
		public enum InputSpace { LockOn, Camera, CameraProjected };
		public AnimationCurve surfaceFrictionCurve; // changes the value (0 to 1) depending on distance to the floor
		[Space]
		public Vector3 eulerOffset;
		[Space]
		public bool blendInput = false; // blends input values between multiple inputs

		[Header("--- Damage ---")]
		public int hitPointsMax = 2;
		public float invincibiltiyDuration = 0.1f;
		/// <summary>
		/// Counts down in Update while burning; -1 marks no active fire, and crossing zero restores
		/// full hit points.
		/// </summary>
		private float fireTimer = -1f;
		/// <summary>
		/// Filled to hitPointsMax by InitiateBattle, lowered by one per DamagePlayer, set to zero
		/// on instant defeat.
		/// </summary>
		private int hitPoints;

		[Header("--- Dash ---")]
		public Transform dashTrailHolder;
		public TrailRenderer dashTrail;
		[ReadOnly]
		public float dashCoolDownTimer;

		public Transform fireHolder;
		public ParticleSystem fireParticles;
		/// <summary>
		/// Full length of the current burn, so DamageAllowed can tell how long ago the fire
		/// started.
		/// </summary>
		private float currentFireDuration;

		public Transform woundedHolder;

		[Header("--- Visuals ---")]
		public float rotationSpeed = 6f;
		public float swayHeight = 0.3f;
		public float swaySpeed = 3f;
		[ReadOnly]
		public float currentSway = 0f;
		[ReadOnly]
		public float wingFractionTarget = 0f;
		private float wingFraction;

		public int tailCount = 16;
		public float tailSegmentDistance = 1.25f;
		/// <summary>
		/// Positions sampled each time the player moves more than tailSegmentDistance from the last
		/// sample; oldest at index 0, capped at tailCount entries.
		/// </summary>
		private List<Vector3> tailHistory = new List<Vector3>();

		private Transform playerTransform;
		private Transform playerRotationTransform;
		private Rigidbody playerRigidbody;
		public Animator playerAnimator;
		/// <summary>
		/// Its z is overwritten every Update with the sway value; the whole vector becomes the
		/// animator's local position.
		/// </summary>
		public Vector3 animatorLocalOffset;
		public Material woundedMaterial;

		private SkinnedMeshRenderer[] playerRenderers;
		/// <summary>
		/// Filled in Setup so ToggleWoundedEffect(false) can put back the materials that
		/// woundedMaterial replaced.
		/// </summary>
		private Material[] originalPlayerMaterials;

		private ParticleSystem[] wingGlowSystems;
		/// <summary>
		/// Captured by ActivateFlying before the rate is raised, and written back by
		/// UnFreezePlayer.
		/// </summary>
		private ParticleSystem.MinMaxCurve wingRateOverTimeOriginal;
		/// <summary>
		/// Start color of the first wing glow system; the wounded tint keeps its alpha and turning
		/// the effect off restores it.
		/// </summary>
		private Color originalWingColors;

		/// <summary>
		/// Velocity state written by the states through the Add and Apply methods and integrated by
		/// ApplyVelocity each FixedUpdate; its y is kept at zero.
		/// </summary>
		private Vector3 velocityHorizontal = new Vector3();
		private Vector3 previousTailPos;
		private float velocityVertical;

		/// <summary>
		/// Blend from 0 to 1 of the extra fall friction; ApplyFriction moves it by 3 per second and
		/// Jump resets it to 0.
		/// </summary>
		private float currentFrictionFactor;
		/// <summary>
		/// Desired facing; UpdatePlayerRotation applies it to the model with a 90 degree tilt about
		/// X.
		/// </summary>
		private Quaternion targetPlayerLookRotation;

		private bool hasMoveInput;
		private Vector3 moveInput;
		/// <summary>
		/// Stick vector before the curve and input space are applied; moveInput holds the resulting
		/// world direction.
		/// </summary>
		private Vector3 moveInputRaw;

		/// <summary>
		/// True from a warp press in Update until the end of the next FixedUpdate, so one fixed
		/// step of state logic sees it.
		/// </summary>
		private bool buttonPressed;
		/// <summary>
		/// Level time of the last warp press, used by GetButtonPressedExtended; -1 means cleared.
		/// </summary>
		private float buttonPressedTime;
		private bool buttonHeld;
		/// <summary>
		/// Set by Jump and cleared by FixedUpdate once jumpTimer passes one second.
		/// </summary>
		private bool isJumping;
		private float jumpTimer;

		[HideInInspector]
		public Vector3 currentLockOnPos;
		[HideInInspector]
		public Vector3 currentSurfacePos;
		[ReadOnly]
		public SunBossJumpTrigger currentJumpTrigger;

		/// <summary>
		/// Highest rigidbody y reached, raised in FixedUpdate; the cheat key sets it back to zero
		/// so it starts tracking again.
		/// </summary>
		public float maxHeight;

		public ArriveState arriveState;
		public MoveState moveState;
		public ShootState shootState;
		public DamageState damageState;
		public DefeatedState defeatedState;
		public DashState dashState;
		public FloatDownState floatDownState;
		public DefeatedFallState defeatedFallState;
		public OrbitState orbitState;
		[HideInInspector]
		public InactiveState inactiveState; // a state that lets us turn off all FixedUpdates and Updates when deactivated

		/// <summary>
		/// Flying is played by FreezePlayer and Idle_Orb is cross-faded in by UnFreezePlayer.
		/// </summary>
		private int _animID_idleOrb = Animator.StringToHash("Idle_Orb");
		private int _animID_flying = Animator.StringToHash("Flying");

		[HideInInspector]
		public SunBossArenaHandler arenaHandler;
		[HideInInspector]
		public SunBossCamera cameraHandler;

		/// <summary>
		/// Blend target from 0 to 1; TeleportEffect moves teleportScale toward it at 7 per second,
		/// squashing the player model and bullet orb.
		/// </summary>
		public float teleportScaleTarget;
		private float teleportScale;

		/// <summary>
		/// Transform passed to Setup; currentLockOnPos follows it and GetAimTarget reads it
		/// directly.
		/// </summary>
		private Transform lockOn;

		/// <summary>
		/// Update, FixedUpdate and LateUpdate return immediately until Setup has set this.
		/// </summary>
		private bool initialized = false;

		/// <summary>
		/// Reads wingGlowSystems[0], so the player's wing glow array needs at least one entry
		/// before this runs.
		/// </summary>
		public void Setup(SunBossArenaHandler arenaHandlerSet, SunBossCamera cameraHandlerSet, Transform playerLockOn)
		{
			arenaHandler = arenaHandlerSet;
			cameraHandler = cameraHandlerSet;

			playerTransform = Globals.player.transform;
			lockOn = playerLockOn;
			playerRotationTransform = Globals.player.playerAnimation.transform;

			playerRigidbody = Globals.player.GetComponent<Rigidbody>();
			playerAnimator = Globals.player.playerAnimation.GetComponentInChildren<Animator>();

			wingGlowSystems = Globals.player.GetComponent<PlayerFx>().wingGlow_systems;
			ParticleSystem wingGlowSystem = wingGlowSystems[0];
			if (wingGlowSystem != null)
			{
				originalWingColors = wingGlowSystem.main.startColor.color;
			}

			dashTrail.time = 0f;
			dashTrail.emitting = false;

			// set up mini state machine
			AddState(inactiveState, this);
			AddState(arriveState, this);
			AddState(moveState, this);
			AddState(shootState, this);
			AddState(damageState, this);
			AddState(defeatedState, this);
			AddState(dashState, this);
			AddState(floatDownState, this);
			AddState(defeatedFallState, this);
			AddState(orbitState, this);


			initialized = true;

			// The surface starts at the lock-on point, so GetSurfaceDistance at first measures
			// height above it.
			currentLockOnPos = lockOn.position;
			currentSurfacePos = currentLockOnPos;

			playerRenderers = Globals.player.playerAnimation.GetComponentsInChildren<SkinnedMeshRenderer>();
			originalPlayerMaterials = new Material[playerRenderers.Length];
			for (int i = 0, count = playerRenderers.Length; i < count - 1; i++) // -1 to exclude bulletOrb
			{
				originalPlayerMaterials[i] = playerRenderers[i].material;
			}

			// InactiveState.OnEnter calls ToggleWoundedEffect, which walks playerRenderers, so
			// this switch comes after the renderers and materials are cached.
			ChangeState<InactiveState>();
		}

		/// <summary>
		/// Resets the per-fight values, gives full hit points, faces the player along its current
		/// flat forward, freezes normal player control and starts the arrival state.
		/// </summary>
		public void InitiateBattle()
		{
			currentLockOnPos = lockOn.position;
			currentSurfacePos = currentLockOnPos;

			dashTrail.time = 0f;
			currentSway = 0f;

			buttonPressed = false;
			buttonPressedTime = -1f;

			hitPoints = hitPointsMax;
			buttonHeld = false;
			ToggleWoundedEffect(false);

			Quaternion lookRotation = Quaternion.LookRotation(GetPlayerForwardFlat());
			SetLookRotation(lookRotation);

			// FreezePlayer makes the rigidbody kinematic, which lets ApplyVelocity's MovePosition
			// drive it.
			FreezePlayer();

			ChangeState<ArriveState>();
		}

		/// <summary>
		/// Skipped during arrival as well as while inactive, so no velocity is applied until
		/// ArriveState hands over.
		/// </summary>
		private void FixedUpdate()
		{
			if (!initialized || GetCurrentState() == inactiveState || GetCurrentState() == arriveState)
			{
				return;
			}

			if (arenaHandler.boss.allowExperiments)
			{
				currentLockOnPos = Vector3.MoveTowards(currentLockOnPos, lockOn.position, lockOnAlignSpeed * Time.deltaTime);
			}

			// The call is made only for dashState's aim assist gizmos; its out results are
			// discarded.
			if (dashState.showAimAssistGizmos)
			{
				Vector3 aimAssistDir;
				SunBossPlayerPickup aimAssistPickup;
				dashState.AimAssistCheck(moveInput, out aimAssistDir, out aimAssistPickup);
			}

			// The state's fixed step adds forces first, so ApplyVelocity integrates them in the
			// same step.
			base.FixedUpdate();

			ApplyVelocity();

			if (Cheat.cheatsEnabled)
			{
				if (InControl.InputManager.ActiveDevice.Action3.WasPressed || Input.GetKeyDown(KeyCode.C))
				{
					maxHeight = 0f;
				}
			}

			float playerHeight = GetPlayerPositionFixed().y;
			if (playerHeight > maxHeight)
			{
				maxHeight = playerHeight;
			}

			if (isJumping)
			{
				jumpTimer += Time.deltaTime;
				if (jumpTimer > 1f)
				{
					isJumping = false;
					jumpTimer = 0f;
				}
			}

			// Cleared at the end of the fixed step so a latched press triggers state logic once;
			// when several fixed steps run in one frame, only the first sees it.
			buttonPressed = false;
		}

		/// <summary>
		/// Order matters: teleport scale and input are refreshed before the state runs, and
		/// everything after the state update is skipped during arrival.
		/// </summary>
		public override void Update()
		{
			if (!initialized || GetCurrentState() == inactiveState)
			{
				return;
			}

			TeleportEffect();

			UpdateInput();

			base.Update();

			if (GetCurrentState() == arriveState)
				return;

			UpdatePlayerRotation();

			UpdateDashTail();

			LeaveArenaCheck();

			// wing animation
			wingFraction = Mathf.Lerp(wingFraction, Mathf.Clamp01(wingFractionTarget * 0.8f), 25f * Time.deltaTime);

			// sway
			float swayValue = Mathf.Sin(Time.time * swaySpeed) * swayHeight;
			animatorLocalOffset.z = swayValue * currentSway;
			playerAnimator.transform.localPosition = animatorLocalOffset;

			// The fire and wounded effects sit 0.6 above and 0.2 ahead of the animator.
			Vector3 firePos = playerAnimator.transform.position;
			firePos += playerAnimator.transform.up * 0.6f;
			firePos += playerAnimator.transform.forward * 0.2f;
			fireHolder.position = firePos;
			woundedHolder.position = firePos;

			Vector3 fireDir = playerAnimator.transform.forward.Flattened().normalized;
			// Skips the rotation when the animator faces straight up or down and the flattened
			// forward is zero.
			if (fireDir.sqrMagnitude > 0f)
			{
				fireHolder.rotation = Quaternion.LookRotation(fireDir.normalized, Vector3.up);
			}

			// The -1 sentinel keeps this branch off; when a burn runs out and the player isn't
			// dead, hit points refill and the wounded look and flames stop.
			if (fireTimer > 0f)
			{
				fireTimer -= Time.deltaTime;
				if (fireTimer <= 0f)
				{
					if (!arenaHandler.IsPlayerDead())
					{
						hitPoints = hitPointsMax;
						ToggleWoundedEffect(false);
						fireParticles.Stop();
					}
				}
			}


			// With tailCount 16 and tailSegmentDistance 1.25 the stored samples span roughly 20
			// units behind the player.
			Vector3 tailPos = GetPlayerPosition();
			if (Vector3.Distance(tailPos, previousTailPos) > tailSegmentDistance)
			{
				tailHistory.Add(tailPos);
				previousTailPos = tailPos;
				if (tailHistory.Count > tailCount)
				{
					tailHistory.RemoveAt(0);
				}
			}
		}

		/// <summary>
		/// Runs while the scale hasn't reached its target, and keeps reapplying whenever the target
		/// is 1 or more. At teleportScale 1 the model is scaled to (0, 1, 3) and the orb to (0, 0,
		/// 1); going from 0 to 1 takes about 1/7 second.
		/// </summary>
		private void TeleportEffect()
		{
			if (!Mathf.Approximately(teleportScale, teleportScaleTarget) || teleportScaleTarget >= 1f)
			{
				teleportScale = Mathf.MoveTowards(teleportScale, teleportScaleTarget, 7f * Time.deltaTime);
				Vector3 playerAnimatorTargetScale = Vector3.Lerp(Vector3.one, new Vector3(0f, 1f, 3f), teleportScale);
				Globals.player.playerAnimation.transform.localScale = playerAnimatorTargetScale;

				Vector3 bulletOrbTargetScale = Vector3.Lerp(Vector3.one, new Vector3(0f, 0, 1f), teleportScale);
				Globals.bulletAbility.bulletOrb.transform.localScale = bulletOrbTargetScale;
			}
		}

		/// <summary>
		/// Runs after the animator has evaluated for the frame, so the forced normalized time sets
		/// the wing pose.
		/// </summary>
		private void LateUpdate()
		{
			if (!initialized || GetCurrentState() == inactiveState)
			{
				return;
			}

			playerAnimator.ForceStateNormalizedTime(wingFraction);
		}

		private void UpdateInput()
		{
			if (blendInput)
			{
				Vector3 moveInputRawTarget = PlayerInput.GetMoveInput();
				// Stick values of 0.1 or less count as zero; others are reduced to a unit
				// direction.
				moveInputRawTarget = moveInputRawTarget.magnitude > 0.1f ? moveInputRawTarget.normalized : Vector3.zero;
				moveInputRaw = Vector3.MoveTowards(moveInputRaw, moveInputRawTarget, blendInputSpeed * Time.deltaTime);
				// The step only turns the direction; rescaling to the target magnitude makes a
				// released stick zero at once.
				moveInputRaw = moveInputRaw.normalized * moveInputRawTarget.magnitude;
			}
			else
			{
				moveInputRaw = PlayerInput.GetMoveInput();
			}


			// The same 0.1 dead zone decides whether any movement direction is produced.
			hasMoveInput = moveInputRaw.magnitude > 0.1f;
			if (hasMoveInput)
			{
				// inputCurve maps stick magnitude to strength while keeping the stick direction.
				Vector3 moveInputEvaluated = moveInputRaw.normalized * inputCurve.Evaluate(moveInputRaw.magnitude);
				Vector3 estimatedPos = GetPlayerPosition();
				Vector3 inputDir = Vector3.zero;

				if (showGizmos)
				{
					Debug.DrawLine(estimatedPos, estimatedPos + Globals.cameraScript.transform.up * 30f, Color.blue);
					Debug.DrawLine(estimatedPos, estimatedPos + Globals.cameraScript.transform.right * 30f, Color.red);
				}

				if (inputSpace == InputSpace.LockOn)
				{
					// Stick z moves toward or away from the lock-on point and x circles it; facing
					// the lock-on along +Z, dirParallel is (1, 0, 0), so positive x moves right.
					Vector3 dirToLockOn = (GetLockOnPosition() - estimatedPos).Flattened().normalized;
					Vector3 dirParallel = -Vector3.Cross(dirToLockOn, Vector3.up).normalized;
					inputDir = (dirToLockOn * moveInputEvaluated.z) + dirParallel * moveInputEvaluated.x;
				}
				else
				{
					Transform camTransform = Globals.cameraScript.transform;
					if (inputSpace == InputSpace.Camera)
					{
						// Camera up, flattened, serves as forward, which suits a camera looking
						// down at the arena; camera right is used unflattened.
						inputDir = camTransform.up.Flattened().normalized * moveInputEvaluated.z + camTransform.right * moveInputEvaluated.x;
					}
					else if (inputSpace == InputSpace.CameraProjected)
					{
						// Casts a ray from the camera through a point one camera-up unit above the
						// player onto the horizontal plane at the player's height; the direction
						// to the hit point is forward. With no hit, inputDir stays zero.
						Vector3 customOrigin = estimatedPos + camTransform.up;
						Vector3 customDirection = (customOrigin - camTransform.position).normalized;
						Vector3 intersection = Vector3.zero;
						if (MathUtils.LinePlaneIntersection(ref intersection, customOrigin, customDirection, Vector3.up, estimatedPos))
						{
							inputDir = (intersection - estimatedPos).normalized * moveInputEvaluated.z + camTransform.right * moveInputEvaluated.x;
						}
					}
				}

				moveInput = inputDir;

				if (showGizmos)
				{
					Debug.DrawLine(estimatedPos, estimatedPos + (moveInput * 30f), Color.cyan);
				}
			}
			else
			{
				moveInput = Vector3.zero;
			}

			// A press is latched here and timestamped so GetButtonPressedExtended can accept it a
			// little later.
			if (PlayerInput.GetWarpButtonPressed())
			{
				buttonPressed = true;
				buttonPressedTime = Time.timeSinceLevelLoad;
			}
			buttonHeld = PlayerInput.GetWarpButton();
		}

		/// <summary>
		/// Runs the dash cool down, shrinks the trail when it's no longer shown and keeps the trail
		/// holder at the animator, facing the flat look direction.
		/// </summary>
		public void UpdateDashTail()
		{
			if (!dashState.IsDashing() && dashCoolDownTimer > 0f)
			{
				dashCoolDownTimer -= Time.deltaTime;
				if (dashCoolDownTimer <= 0f)
				{
					ToggleWingGlow(true);
				}
			}

			// Trail length falls toward zero at 1.75 per second once the tail is hidden and the
			// cool down is at or below 0.1.
			if (!dashState.ShowTail() && dashCoolDownTimer <= 0.1f)
			{
				dashTrail.time = Mathf.MoveTowards(dashTrail.time, 0f, 1.75f * Time.deltaTime);
			}


			dashTrailHolder.transform.position = playerAnimator.transform.position;
			Vector3 forwardDir = Globals.player.GetLookDir().Flattened().normalized;
			if (forwardDir != Vector3.zero)
			{
				dashTrailHolder.transform.forward = forwardDir;
			}
		}

		/// <summary>
		/// Only checked while the player is less than 0.5 above the lock-on height; past 63.8 units
		/// horizontally a kill-type damage is sent every frame.
		/// </summary>
		private void LeaveArenaCheck()
		{
			Vector3 player = GetPlayerPosition();
			Vector3 lockOn = GetLockOnPosition();
			Vector3 playerLockOnDelta = player - lockOn;
			if (playerLockOnDelta.y < 0.5f)
			{
				playerLockOnDelta.y = 0;
				if (playerLockOnDelta.magnitude > 63.8f) // Horizontal arena boundary check.
				{
					arenaHandler.DamagePlayer(null, Vector3.zero, 20f * 60f, 0.75f, 6f, false, false, 4, SunBossDanger.Type.Kill);
				}
			}
		}

		/// <summary>
		/// Walks back from the player through the samples, newest first, treating each stored gap
		/// as tailSegmentDistance, and returns the point raised 0.5. Before the history is full, or
		/// when the distance runs past the end, it returns the player position. Example: distance
		/// 3, first gap 1 leaves 2, the next segment takes 1.25 leaving 0.75, which is placed along
		/// the following segment.
		/// </summary>
		public Vector3 GetPositionAlongTail(float distance)
		{
			if (tailHistory.Count >= tailCount)
			{
				float currentDistance = distance;

				Vector3 segmentStart = GetPlayerPosition();
				Vector3 segmentEnd = tailHistory[tailHistory.Count - 1];

				currentDistance -= Vector3.Distance(segmentStart, segmentEnd);

				for (int i = tailHistory.Count - 2; i >= 0; i--)
				{
					Vector3 newPos = tailHistory[i];

					if (currentDistance > tailSegmentDistance)
					{
						currentDistance -= tailSegmentDistance;
					}
					else
					{
						Vector3 pos = segmentEnd + (newPos - segmentEnd).normalized * currentDistance;
						pos.y += 0.5f;
						return pos;
					}

					segmentEnd = newPos;
				}
			}

			return GetPlayerPosition();
		}

		/// <summary>
		/// Pulls angularSpeed toward zero by friction degrees per second; UpdatePlayerRotation
		/// snaps it to zero once below angularSpeedMin.
		/// </summary>
		public void ApplyAngularFriction(float friction)
		{
			if (Mathf.Abs(angularSpeed) > 0f)
			{
				angularSpeed += -Mathf.Sign(angularSpeed) * friction * Time.deltaTime;
			}
		}

		public void AddAngularSpeed(float value)
		{
			angularSpeed += value;
		}

		public float GetAngularSpeed()
		{
			return angularSpeed;
		}

		/// <summary>
		/// While spinning, rotates the look rotation about world up and sets the model directly;
		/// otherwise the model slerps toward the look rotation at rotationSpeed. The 90 degree X
		/// tilt maps the model's up onto the look forward, which GetPlayerForwardFlat reads back.
		/// </summary>
		public void UpdatePlayerRotation()
		{
			if (Mathf.Abs(angularSpeed) != 0f)
			{
				if (Mathf.Abs(angularSpeed) > anuglarSpeedMax)
				{
					angularSpeed = anuglarSpeedMax * Mathf.Sign(angularSpeed);
				}

				Quaternion tilt = Quaternion.AngleAxis(angularSpeed * Time.deltaTime, Vector3.up);
				Quaternion lookRot = GetLookRotation();

				Quaternion targetRot = tilt * lookRot;
				SetLookRotation(targetRot);

				Quaternion targetRotPlayer = targetPlayerLookRotation * Quaternion.Euler(90f, 0, 0f);



				playerRotationTransform.rotation = targetRotPlayer;

				if (Mathf.Abs(angularSpeed) < angularSpeedMin)
				{
					angularSpeed = 0;
				}
			}
			else
			{
				Quaternion targetRot = playerRotationTransform.rotation;
				Quaternion targetRotPlayer = targetPlayerLookRotation * Quaternion.Euler(90f, 0, 0f);
				playerRotationTransform.rotation = Quaternion.Slerp(targetRot, targetRotPlayer, rotationSpeed * Time.deltaTime);
			}
		}

		/// <summary>
		/// Clearing the press time here, as in Jump and Shoot, keeps the same press from triggering
		/// again through GetButtonPressedExtended.
		/// </summary>
		public void Dash()
		{
			ClearButtonPressTime();
			ChangeState<DashState>();
		}

		public void Jump()
		{
			isJumping = true;
			jumpTimer = 0f;
			currentFrictionFactor = 0f;
			ClearButtonPressTime();
			// currentJumpTrigger has to be set when this is called.
			currentJumpTrigger.Jump();
		}

		public void Shoot(SunBossBulletActivator bulletActivator)
		{
			shootState.PrepareState(bulletActivator);
			ClearButtonPressTime();
			ChangeState<ShootState>();
		}

		/// <summary>
		/// Swaps every renderer but the last to woundedMaterial and tints the wing glow red at its
		/// original alpha, or restores both.
		/// </summary>
		public void ToggleWoundedEffect(bool value)
		{
			woundedHolder.gameObject.SetActive(value);

			if (value)
			{
				for (int i = 0, count = playerRenderers.Length; i < count - 1; i++)
				{
					playerRenderers[i].material = woundedMaterial;
				}

				for (int i = 0, count = wingGlowSystems.Length; i < count; i++)
				{
					ParticleSystem.MainModule main = wingGlowSystems[i].main;
					Color c = Color.red;
					c.a = originalWingColors.a;
					main.startColor = c;
				}
			}
			else
			{
				for (int i = 0, count = playerRenderers.Length; i < count - 1; i++)
				{
					playerRenderers[i].material = originalPlayerMaterials[i];
				}

				for (int i = 0, count = wingGlowSystems.Length; i < count; i++)
				{
					ParticleSystem.MainModule main = wingGlowSystems[i].main;
					main.startColor = originalWingColors;
				}
			}
		}

		/// <summary>
		/// Enters DamageState with a fire duration of 0, leaving hitPoints and the wounded look
		/// unchanged.
		/// </summary>
		public void PushPlayer(Vector3 force, float angularForce, float stunDuration, float fireDuration, float customFrictionHorizontal)
		{
			damageState.PrepareState(force, angularForce, stunDuration, 0f, customFrictionHorizontal);
			ClearButtonPressTime();
			ChangeState<DamageState>();
		}

		/// <summary>
		/// The wounded look is shown only when the player is already below full health before the
		/// decrement; with hitPointsMax 2 it appears on the second hit, when hitPoints drops to 0.
		/// </summary>
		public void DamagePlayer(bool instantDefeat, Vector3 force, float angularForce, float stunDuration, float fireDuration, float horizontalFriction)
		{
			if (instantDefeat)
			{
				ToggleWoundedEffect(true);
				hitPoints = 0;
			}
			else
			{
				if (hitPoints < hitPointsMax)
				{
					ToggleWoundedEffect(true);
				}
				hitPoints--;
			}

			damageState.PrepareState(force, angularForce, stunDuration, fireDuration, horizontalFriction);
			ClearButtonPressTime();
			ChangeState<DamageState>();
		}

		/// <summary>
		/// Durations of zero or less are ignored; otherwise the burn restarts from the full
		/// duration.
		/// </summary>
		public void CatchFire(float fireDuration)
		{
			if (fireDuration <= 0f)
			{
				return;
			}

			fireParticles.Play();

			currentFireDuration = fireDuration;
			fireTimer = fireDuration;
		}

		/// <summary>
		/// Each call removes frictionHorizontal times deltaTime of the horizontal speed, for
		/// example 4 at 0.02 s removes 8 percent. Vertical speed gets the blended fall friction,
		/// then frictionVertical, then surface damping, which applies only while falling.
		/// </summary>
		public void ApplyFriction(float frictionHorizontal, float frictionVertical, bool fallFrictionDecreased = false, bool fallFrictionNearSurface = true)
		{
			// friction horizontal
			Vector3 velocityHorizontalChange = -velocityHorizontal * frictionHorizontal;
			velocityHorizontalChange.y = 0f;
			velocityHorizontal += velocityHorizontalChange * Time.deltaTime;

			// fall friction factor
			if (fallFrictionDecreased)
			{
				currentFrictionFactor = Mathf.MoveTowards(currentFrictionFactor, 1f, 3f * Time.deltaTime);
			}
			else
			{
				currentFrictionFactor = Mathf.MoveTowards(currentFrictionFactor, 0f, 3f * Time.deltaTime);
			}
			velocityVertical += -velocityVertical * currentFrictionFactor * fallFriction * 1.25f * Time.deltaTime;

			// friction vertcal
			velocityVertical += -velocityVertical * frictionVertical * Time.deltaTime;

			// ground friction
			if (fallFrictionNearSurface && velocityVertical < 0f)
			{
				float surfaceDist = GetSurfaceDistance();
				float surfContactFactor = surfaceFrictionCurve.Evaluate(surfaceDist);
				velocityVertical += -velocityVertical * surfContactFactor * surfaceFriction * Time.deltaTime;
			}
		}

		public void AddVelocityHorizontal(Vector3 acceleration)
		{
			acceleration.y = 0;
			velocityHorizontal += acceleration;
		}

		public void AddVelocityVertical(float acceleration)
		{
			velocityVertical += acceleration;
		}

		/// <summary>
		/// Uses the transform height above currentSurfacePos, so gravity stops within 0.1 of the
		/// surface.
		/// </summary>
		public void ApplyGravity()
		{
			if (GetSurfaceDistance() > 0.1f)
			{
				velocityVertical += -gravity * Time.deltaTime;
			}
		}

		/// <summary>
		/// Integrates from the rigidbody position rather than the transform, and moves through
		/// MovePosition since the body is kinematic.
		/// </summary>
		public void ApplyVelocity()
		{
			Vector3 pFixed = GetPlayerPositionFixed();

			velocityHorizontal.y = 0f;
			pFixed += velocityHorizontal * Time.deltaTime;
			pFixed.y += velocityVertical * Time.deltaTime;

			playerRigidbody.MovePosition(pFixed);
		}

		public void SetLookRotation(Quaternion lookRotation)
		{
			targetPlayerLookRotation = lookRotation;
		}

		public Quaternion GetLookRotation()
		{
			return targetPlayerLookRotation;
		}

		/// <summary>
		/// Reads the live lockOn transform rather than the smoothed currentLockOnPos, three units
		/// up.
		/// </summary>
		public Vector3 GetAimTarget()
		{
			return lockOn.position + Vector3.up * 3f;
		}

		public Vector3 GetVelocity()
		{
			return velocityHorizontal + (Vector3.up * velocityVertical);
		}

		/// <summary>
		/// Vertical speed is scaled before the new y is added, so a scale of 0 makes
		/// velocityChange.y the new vertical speed; horizontal is purely additive.
		/// </summary>
		public void AddVelocity(Vector3 velocityChange, float verticalVelocityScale = 1f)
		{
			velocityVertical = velocityVertical * verticalVelocityScale + velocityChange.y;
			velocityHorizontal.x += velocityChange.x;
			velocityHorizontal.z += velocityChange.z;
		}

		public bool IsStunned()
		{
			return GetCurrentState() == damageState;
		}

		public bool IsFireBurning()
		{
			return fireTimer > 0f;
		}

		public int GetHitPoints()
		{
			return hitPoints;
		}

		/// <summary>
		/// True at one hit point, so with hitPointsMax 2 it holds after the first hit.
		/// </summary>
		public bool IsWounded()
		{
			return hitPoints <= 1;
		}

		public bool IsDashing()
		{
			return dashState.IsDashing();
		}

		public float GetJumpTimer()
		{
			return jumpTimer;
		}

		public bool IsJumping()
		{
			return isJumping;
		}

		public bool IsDefeated()
		{
			return GetCurrentState() == defeatedState;
		}

		public float GetVelocityVertical()
		{
			return velocityVertical;
		}

		public Vector3 GetVelocityHorizontal()
		{
			return velocityHorizontal;
		}

		public bool HasMoveInput()
		{
			return hasMoveInput;
		}

		/// <summary>
		/// Writes the aim-assisted direction back into moveInput, so later reads this frame see the
		/// adjusted value.
		/// </summary>
		public Vector3 GetMoveInput()
		{
			moveInput = dashState.ConsiderAimAssist(moveInput);
			return moveInput;
		}

		public Vector3 GetMoveInputRaw()
		{
			return moveInputRaw;
		}

		public bool GetButtonPressed()
		{
			return buttonPressed;
		}

		public void ClearButtonPressTime()
		{
			buttonPressedTime = -1f;
		}

		/// <summary>
		/// After ClearButtonPressTime the time is -1, so the check fails for any default extension
		/// under one second.
		/// </summary>
		public bool GetButtonPressedExtended(float extendDuration = 0.1f)
		{
			return Time.timeSinceLevelLoad < buttonPressedTime + extendDuration;
		}

		public float GetButtonPressedTime()
		{
			return buttonPressedTime;
		}

		public bool GetButtonHeld()
		{
			return buttonHeld;
		}

		public Vector3 GetSurfacePos()
		{
			return currentSurfacePos;
		}

		/// <summary>
		/// Negative when the player is below the surface position.
		/// </summary>
		public float GetSurfaceDistance()
		{
			Vector3 distance = GetPlayerPosition();
			Vector3 lockOnPos = GetSurfacePos();
			return distance.y - lockOnPos.y;
		}

		public float GetDashCoolDownTimer()
		{
			return dashCoolDownTimer;
		}

		/// <summary>
		/// Sets the rigidbody position, unlike SetPlayerPosition, which moves the transform.
		/// </summary>
		public void SetPlayerPositionFixed(Vector3 pos)
		{
			playerRigidbody.position = pos;
		}

		public void SetPlayerPosition(Vector3 pos)
		{
			playerTransform.position = pos;
		}

		public Vector3 GetPlayerPositionFixed()
		{
			return playerRigidbody.position;
		}

		public Vector3 GetPlayerPosition()
		{
			return playerTransform.position;
		}

		public Quaternion GetPlayerRotation()
		{
			return playerRotationTransform.rotation;
		}

		public Vector3 GetPlayerForwardFlat()
		{
			return (GetPlayerRotation() * Vector3.up).Flattened().normalized;
		}

		/// <summary>
		/// Absolute height difference from the lock-on point; IsFlying needs more than 5 and Launch
		/// is ignored above 2.65.
		/// </summary>
		public float GetPlayerHeight()
		{
			Vector3 playerPos = GetPlayerPosition();
			Vector3 lockOnPos = GetLockOnPosition();
			return Mathf.Abs(playerPos.y - lockOnPos.y);
		}

		public Vector3 GetLockOnPosition()
		{
			return currentLockOnPos;
		}

		public float GetBulletChargeFraction()
		{
			return shootState.GetBulletChargeFraction();
		}

		public bool IsFlying()
		{
			return GetPlayerHeight() > 5f;
		}

		public bool IsAlive()
		{
			if (GetState() == defeatedState || GetState() == defeatedFallState || GetState() == inactiveState)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Damage is refused during the first invincibiltiyDuration seconds of a burn and while in
		/// DamageState; for example a 3 second burn at 2.95 remaining has 0.05 elapsed, under 0.1.
		/// </summary>
		public bool DamageAllowed()
		{
			if (fireTimer > 0f)
			{
				if (currentFireDuration - fireTimer < invincibiltiyDuration)
				{
					return false;
				}
			}

			if (GetCurrentState() == damageState)
			{
				return false;
			}

			return true;
		}

		public MiniStateBase<SunBossPlayerMovement> GetState()
		{
			return GetCurrentState();
		}

		/// <summary>
		/// Entering this state removes the wounded look; the machine rests here before a fight and
		/// after a respawn.
		/// </summary>
		[System.Serializable]
		public class InactiveState : MiniStateBase<SunBossPlayerMovement>
		{
			public override void OnEnter()
			{
				stateMachine.ToggleWoundedEffect(false);
			}
		}

		/// <summary>
		/// Folds the wings, faces the player straight down, then damps sway and spin each frame and
		/// applies horizontal friction, fall friction and gravity each fixed step.
		/// </summary>
		[System.Serializable]
		public class DefeatedState : MiniStateBase<SunBossPlayerMovement>
		{
			public float frictionHorizontal = 4f;
			public float angularFriction = 800f;

			public override void OnEnter()
			{
				stateMachine.wingFractionTarget = 0f;

				Quaternion lookRotation = Quaternion.LookRotation(Vector3.down, Vector3.up);
				stateMachine.SetLookRotation(lookRotation);
			}

			public override void OnUpdate(float stateTime)
			{
				stateMachine.currentSway = Mathf.Lerp(stateMachine.currentSway, 0f, 10f * Time.deltaTime);

				stateMachine.ApplyAngularFriction(angularFriction);
			}

			public override void OnFixedUpdate(float stateTime)
			{
				stateMachine.ApplyFriction(frictionHorizontal, stateMachine.fallFriction);
				stateMachine.ApplyGravity();
			}
		}

		/// <summary>
		/// Turning off also clears live particles so the glow vanishes at once.
		/// </summary>
		public void ToggleWingGlow(bool value)
		{
			if (value)
			{
				for (int i = 0, count = wingGlowSystems.Length; i < count; i++)
				{
					wingGlowSystems[i].Play();
				}
			}
			else
			{
				for (int i = 0, count = wingGlowSystems.Length; i < count; i++)
				{
					ParticleSystem ps = wingGlowSystems[i];
					ps.Stop();
					ps.Clear();
				}
			}
		}

		/// <summary>
		/// Ignored above 2.65 height; a shooting player is dropped back to MoveState before the
		/// force is added.
		/// </summary>
		public void Launch(Vector3 force)
		{
			if (GetPlayerHeight() > 2.65f)
			{
				return;
			}

			if (GetCurrentState() == shootState)
			{
				ClearButtonPressTime();
				ChangeState<MoveState>();
			}
			AddVelocity(force);
		}

		/// <summary>
		/// Returns control to the normal player at the respawn point and parks the machine in
		/// InactiveState.
		/// </summary>
		public void Respawn(Transform playerRespawn)
		{
			SetPlayerPosition(playerRespawn.position);
			playerRotationTransform.forward = playerRespawn.forward;
			UnFreezePlayer();

			ChangeState<InactiveState>();
		}

		/// <summary>
		/// Hands the player over to this component: disables normal animation, plays Flying,
		/// freezes the player and makes the rigidbody kinematic.
		/// </summary>
		public void FreezePlayer()
		{
			Globals.player.playerAnimation.enabled = false;
			playerAnimator.Play(_animID_flying);

			Globals.player.Freeze();
			Globals.player.FreezePhysics();

			playerRigidbody.isKinematic = true;
		}

		/// <summary>
		/// Velocities are zeroed before the rigidbody stops being kinematic, so no leftover motion
		/// carries into normal play.
		/// </summary>
		public void UnFreezePlayer()
		{
			dashTrail.time = 0f;
			dashTrail.emitting = false;

			fireParticles.Stop();
			fireTimer = -1f;

			Globals.player.playerAnimation.enabled = true;
			playerAnimator.CrossFadeInFixedTime(_animID_idleOrb, 0.2f);

			if (wingGlowSystems != null)
			{
				for (int i = 0, count = wingGlowSystems.Length; i < count; i++)
				{
					ParticleSystem ps = wingGlowSystems[i];
					ParticleSystem.EmissionModule emi = ps.emission;
					emi.rateOverTime = wingRateOverTimeOriginal;
					ps.Stop();
				}
			}

			Globals.player.UnFreeze();
			Globals.player.UnFreezePhysics();

			playerRigidbody.velocity = Vector3.zero;
			playerRigidbody.angularVelocity = Vector3.zero;
			playerRigidbody.isKinematic = false;
		}

		/// <summary>
		/// Stores each system's emission rate in the one shared field before raising it to 375, so
		/// UnFreezePlayer can restore it.
		/// </summary>
		public void ActivateFlying()
		{
			if (wingGlowSystems != null)
			{
				for (int i = 0, count = wingGlowSystems.Length; i < count; i++)
				{
					ParticleSystem ps = wingGlowSystems[i];
					ParticleSystem.EmissionModule emi = ps.emission;
					wingRateOverTimeOriginal = emi.rateOverTime;
					emi.rateOverTime = 375f;
					ps.Play();
				}
			}
		}

		/// <summary>
		/// Draws the horizontal velocity as a yellow line from the rigidbody position.
		/// </summary>
		private void OnDrawGizmos()
		{
			if (!showGizmos || !Application.isPlaying)
			{
				return;
			}

			Vector3 playerPosFixed = GetPlayerPositionFixed();

			Debug.DrawLine(playerPosFixed, playerPosFixed + velocityHorizontal, Color.yellow);
		}

		/// <summary>
		/// Each DrawLabel returns the next position, so the labels stack and the final position
		/// goes back to the caller.
		/// </summary>
		public Vector2 DrawGUI(Vector2 guiPos)
		{
			if (!showGizmos)
			{
				return guiPos;
			}

			guiPos = SunBossArenaHandler.DrawLabel("---- Sun Boss Player Movement ----", guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("State " + GetCurrentState()?.ToString(), guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("Player Speed " + velocityHorizontal.magnitude, guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("Input " + hasMoveInput, guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("Dashing " + dashState.IsDashing(), guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("Dashing Extended " + dashState.IsDashingExtended(), guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("Dash Cool Down " + dashCoolDownTimer, guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("Charge " + GetBulletChargeFraction(), guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("Sway Fraction " + currentSway, guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("Hit Points " + hitPoints, guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("Height " + GetPlayerHeight(), guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("Damage Allowed " + DamageAllowed(), guiPos);

			return guiPos;
		}
	}
}
