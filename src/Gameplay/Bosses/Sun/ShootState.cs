/*
 * A player state that charges, aims and fires the orb bullet through three sub-states kept in
 * subState. OnEnter always starts Charge. OnFixedUpdate runs the physics half of the current
 * sub-state and then applies friction, while OnUpdate handles facing and the orb visuals. Charge
 * pulls the player toward the activator's hover target and grows the orb. Once the activator is
 * Ready and the orb reaches bulletSizeMax it moves to Aim; releasing the button earlier returns to
 * MoveState. Aim fires on release or timeout, and Shooting returns to MoveState when the recoil
 * has slowed the player. PrepareState must supply the activator before entry.
 */
using UnityEngine;
using Gameplay.StateMachine;

namespace Gameplay.Bosses.Sun
{
	[System.Serializable]
	public class ShootState : MiniStateBase<SunBossPlayerMovement> {
		/// <summary>
		/// Only advances Charge to Aim to Shooting inside one visit; leaving and re-entering
		/// restarts at Charge.
		/// </summary>
		private enum SubState
		{
			Charge = 0,
			Aim,
			Shooting,
		}

		[Space]
		public float frictionHorizontal = 4;
		public float fallFriction = 4;
		[Space]
		public float alignForce = 1f;
		public float alignForceVertical = 1f;
		public Transform bulletCharge;
		public Gameplay.Bullet bullet;
		[Space]
		public float bulletSizeMax = 2.3f;
		public AnimationCurve chargeAlignCurve;
		[Space]
		public float shootRecoil = 25;
		public ParticleSystemForceField particleForceField;
		public AnimationCurve alignForceCurve;

		/// <summary>
		/// Assigned only through PrepareState; OnEnter and OnExit use it without a null check.
		/// </summary>
		private SunBossBulletActivator bulletActivator;

		private float currentBulletScale;
		/// <summary>
		/// Holds grid directions: each component is -1, 0 or 1 after rounding, and it resets to
		/// Vector3.forward at each charge.
		/// </summary>
		private Vector3 currentAimInput;
		private Universe universe;

		/// <summary>
		/// The hover target's position at the previous fixed step, used to turn the target's
		/// movement into follow velocity.
		/// </summary>
		private Vector3 previousHoverTargetPos;
		private float stateTimer;

		[Space]
		public float autoChargeFraction;
		/// <summary>
		/// Zero disables automatic firing during Aim.
		/// </summary>
		public float autoShootTime;
		public bool bossDefends;

		private SubState subState;

        public override void OnInit() {
			bulletCharge.gameObject.SetActive(false);
			universe = Universe.GetUniverseInParent(stateMachine.gameObject);
			// The inspector value is replaced with 3 here, so every later size comparison uses 3.
			bulletSizeMax = 3f;
        }

        public void PrepareState(SunBossBulletActivator bulletActivatorSet) {
			bulletActivator = bulletActivatorSet;
        }

        public override void OnEnter() {
            SetChargeState();
        }

        public override void OnExit() {
			// These resets run on every exit. The charge is cancelled and the activator reset only
			// when leaving before a shot, since SetShootState already moved the activator to
			// cooldown.
			stateMachine.cameraHandler.SetChargeEffectState(SunBossCamera.ChargeEffectState.Fade);
			particleForceField.gravity = 0;
			bulletCharge.gameObject.SetActive(false);

			if (subState != SubState.Shooting) {
				bullet.CancelCharge();
				bulletActivator.SetInsideState();
			}
        }

        private void SetChargeState() {
			stateMachine.cameraHandler.SetChargeEffectState(SunBossCamera.ChargeEffectState.Charge);

			stateMachine.wingFractionTarget = 0.35f;

			// Setup Bullet

			currentBulletScale = 0.5f;

			Transform orbTransform = Globals.player.orbCarryTransform;
			if (orbTransform) {
				Vector3 cameraFlatForward = orbTransform.forward.Flattened().normalized;
				// The orb sits ahead of the carry point by half a unit plus half its scale; at
				// scale 0.5 that is 0.75 units.
				Vector3 targetPosition = orbTransform.position + cameraFlatForward*(0.5f+currentBulletScale*0.5f);
				bulletCharge.position = targetPosition;
				bulletCharge.localScale = Vector3.one * currentBulletScale;
				bullet.transform.position = bulletCharge.position;
				bullet.StartCharge(true);
			}

			bulletCharge.gameObject.SetActive(true);

			// Setup Aim

			currentAimInput = Vector3.forward;
			// May replace the forward default at once with the held stick direction.
			UpdateAimInput();

			bulletActivator.SetChargeState();

			// Set Defaults

			if (bulletActivator.orbitTarget) {
				// Seeded so the first follow step sees zero target movement instead of a jump.
				previousHoverTargetPos = bulletActivator.playerHoverTarget.position;
			}

			subState = SubState.Charge;
        }

        private void ChargeStateFixed() {
			UpdateAimInput();

			Vector3 playerPosition = stateMachine.GetPlayerPositionFixed();
			Vector3 positionTarget = bulletActivator.playerHoverTarget.position;

			// Move To Target

			Vector3 offsetH = positionTarget - playerPosition;
			float offsetHDistance = offsetH.magnitude;
			// alignForceCurve maps the gap to a strength, so the pull can vary with distance. The
			// zero checks avoid normalising a zero vector.
			if (offsetHDistance > 0) {
				float facH = alignForceCurve.Evaluate(offsetHDistance);
				stateMachine.AddVelocityHorizontal(offsetH.normalized * facH * alignForce * Time.deltaTime);
			}

			// The vertical gap uses the same curve but its own alignForceVertical factor, and Sign
			// keeps the direction.
			float offsetV = positionTarget.y - playerPosition.y;
			float magV = Mathf.Abs(offsetV);
			if (magV > 0) {
				float facV = alignForceCurve.Evaluate(magV);
				stateMachine.AddVelocityVertical(Mathf.Sign(offsetV) * facV * alignForceVertical * Time.deltaTime);
			}

			// Hover Target

			if (bulletActivator.orbitTarget) {
				Vector3 targetMovement = (positionTarget - previousHoverTargetPos);
				// Adds the hover target's displacement since the last step, times the follow
				// force, so the player keeps pace with a moving target.
				stateMachine.AddVelocityHorizontal(targetMovement * bulletActivator.orbitPlayerFollowForce);
				previousHoverTargetPos = positionTarget;
			}

			// Detect State End

			bool isCharged = bulletActivator.state == SunBossBulletActivator.State.Ready;

			bool autoCharge = autoChargeFraction > 0 && bulletActivator.GetChargeFraction() > autoChargeFraction;
			if (bossDefends && autoCharge) {
				// Repeats every fixed step while the condition holds, unless the boss is already
				// in its defend state.
				if (stateMachine.arenaHandler.boss.GetState() != stateMachine.arenaHandler.boss.defendState) {
					stateMachine.arenaHandler.boss.CancelAttack();
				}
			}

			if (isCharged) {
				// Ready alone is not enough: ChargeState grows the scale in Update, and Aim starts
				// only once it reaches the maximum.
				if (currentBulletScale >= bulletSizeMax) {
					SetAimState();
				}
			}
			else {
				float f = bulletActivator.GetChargeFraction();
				float d = chargeAlignCurve.Evaluate(f);
				// With the curve giving d = 0.5, gravity becomes 0.3 + 0.25 = 0.55.
				particleForceField.gravity = 0.3f+d*0.5f;

				// Cancel

				if (!stateMachine.GetButtonHeld() && !autoCharge) {
					bullet.CancelCharge();
					stateMachine.ChangeState<MoveState>();
				}
			}
        }

		private void ChargeState() {
			stateMachine.currentSway = Mathf.Lerp(stateMachine.currentSway, 0, 10 * Time.deltaTime);

			// Aim

			GetAimInfo(out Vector3 aimDirection, out Quaternion lookRotation);
			stateMachine.SetLookRotation(lookRotation);

			// Charge

			if (bulletActivator.state != SunBossBulletActivator.State.Ready) {
				float f = bulletActivator.GetChargeFraction();
				// While charging, the scale runs from 0.5 to 1.25 as the curve goes from 0 to 1.
				currentBulletScale = 0.5f + 0.75f*chargeAlignCurve.Evaluate(f);
			}
			else {
				stateMachine.wingFractionTarget = 1f;
				if (currentBulletScale < bulletSizeMax) {
					// At 12 units per second, growing from 1.25 to 3 takes about 0.15 s; the
					// global charge is stopped the moment the maximum is reached.
					currentBulletScale = Mathf.MoveTowards(currentBulletScale, bulletSizeMax, 12f*Time.deltaTime);
					if (currentBulletScale >= bulletSizeMax) {
						Globals.bulletAbility.StopCharge();
					}
				}
			}
			
			Transform orbTransform = Globals.player.orbCarryTransform;
			if (orbTransform) {
				// Here the orb follows the player's rotated up axis, not the flattened carry
				// forward used when the charge is set up.
				Vector3 cameraFlatForward = stateMachine.GetPlayerRotation() * Vector3.up;
				Vector3 targetPosition = orbTransform.position + cameraFlatForward*(0.5f+currentBulletScale*0.5f);
				bulletCharge.position = targetPosition;
				bulletCharge.localScale = Vector3.one * currentBulletScale;
				bullet.transform.position = bulletCharge.position;
			}
        }

		private void SetAimState() {
			stateTimer = 0;
			subState = SubState.Aim;
		}
		
		private void AimStateFixed() {
			// Counts only fixed steps spent in Aim; SetAimState zeroes it.
			stateTimer += Time.deltaTime;

			UpdateAimInput();

			// Gravity

			Vector3 playerPosition = stateMachine.GetPlayerPositionFixed();
			Vector3 bossPosition = stateMachine.GetAimTarget();
			// Gravity applies only when the activator enables it and the player is more than 2
			// units above the aim target.
			if (bulletActivator.useGravity && playerPosition.y > bossPosition.y+2) {
				stateMachine.ApplyGravity();
			}

			// Target Follow

			if (bulletActivator.orbitTarget) {
				Vector3 previousTargetPos = bulletActivator.playerHoverTarget.position;
				Vector3 targetMovement = (previousTargetPos - previousHoverTargetPos);
				stateMachine.AddVelocityHorizontal(targetMovement * bulletActivator.orbitPlayerFollowForce);
				previousHoverTargetPos = previousTargetPos;
			}

			// Detect State End

			bool autoShoot = autoShootTime > 0 && stateTimer > autoShootTime;
			// Fires on release or on timeout, whichever comes first, using the direction from the
			// current aim input.
			if (!stateMachine.GetButtonHeld() || autoShoot) {
				GetAimInfo(out Vector3 shootDirection, out _);
				SetShootState(shootDirection);
			}
		}

		private void AimState() {
			Transform orbTransform = Globals.player.orbCarryTransform;
			if (orbTransform) {
				Vector3 cameraFlatForward = stateMachine.GetPlayerRotation() * Vector3.up;
				Vector3 targetPosition = orbTransform.position + cameraFlatForward*(0.5f+currentBulletScale*0.5f);
				bulletCharge.position = targetPosition;
				bulletCharge.localScale = Vector3.one * currentBulletScale;
			}
			
			GetAimInfo(out Vector3 aimDirection, out Quaternion lookRotation);
			stateMachine.SetLookRotation(lookRotation);
		}

		// Shoot

		private void SetShootState(Vector3 shootDirection) {
			stateMachine.cameraHandler.SetChargeEffectState(SunBossCamera.ChargeEffectState.Fade);

			Vector3 velocityCurrent = stateMachine.GetVelocityHorizontal();
			// The recoil pushes opposite the shot, 25 units of velocity by default, and
			// ShootinStateFixed later waits for that speed to die down.
			stateMachine.AddVelocityHorizontal(-shootDirection * shootRecoil);
			
			stateMachine.wingFractionTarget = 0;

			// The bullet is snapped onto the orb's last position so it leaves from where the orb
			// was drawn.
			bullet.transform.position = bulletCharge.position;
			bullet.Fire(shootDirection, null, universe);

			bulletCharge.gameObject.SetActive(false);
			
			bulletActivator.SetCooldownState();

			// The activator is set to cooldown before its GameObject is disabled.
			bulletActivator.gameObject.SetActive(false);

			// Disables every entry in the shared powerSpheres list, walking from the end.
			for (int i = SunBossPlayerPickup.powerSpheres.Count-1; i >= 0; i--) {
				SunBossPlayerPickup.powerSpheres[i].gameObject.SetActive(false);
			}

			subState = SubState.Shooting;
        }

        private void ShootinStateFixed() {
			Vector3 velocity = stateMachine.GetVelocityHorizontal();
			float speed = velocity.magnitude;
			// Leaves once horizontal speed drops below 2, or below 7 while the stick is held.
			bool recoiled = speed < 2;
			bool followJoystick = stateMachine.HasMoveInput();
			if (recoiled || (followJoystick && speed < 7)) {
				stateMachine.ChangeState<MoveState>();
			}
		}

        public override void OnUpdate(float stateTime) {
            switch (subState) {
				case SubState.Charge:
					ChargeState();
					break;
				case SubState.Aim:
					AimState();
					break;
				case SubState.Shooting:
					// Do Nothing
					break;
            }
        }

        public override void OnFixedUpdate(float stateTime) {
			switch (subState) {
				case SubState.Charge:
					ChargeStateFixed();
					break;
				case SubState.Aim:
					AimStateFixed();
					break;
				case SubState.Shooting:
					ShootinStateFixed();
					break;
            }

            // Friction runs every fixed step, whatever the sub-state.
            stateMachine.ApplyFriction(frictionHorizontal, fallFriction, false, true);
        }

		private void UpdateAimInput() {
			// Without input, or when aiming is disallowed, the previous aim direction is kept.
			if (!stateMachine.HasMoveInput() || !bulletActivator.allowAiming) {
				return;
			}

			Vector3 input = stateMachine.GetMoveInputRaw();
			
			// Round

			float roundedInputX = Mathf.Round(input.x);
			float roundedInputZ = Mathf.Round(input.z);

			if ((Mathf.Abs(roundedInputX) > 0) || (Mathf.Abs(roundedInputZ) > 0)) {
				currentAimInput = new Vector3(roundedInputX, 0, roundedInputZ);
			}
		}

		private void GetAimInfo(out Vector3 aimDirection, out Quaternion lookRotation) {
			// Basis Directions

			Vector3 playerPosition = stateMachine.GetPlayerPosition();
			Vector3 forward = (stateMachine.GetAimTarget() - playerPosition).normalized;
			// With the aim target straight ahead along +Z, forward is (0,0,1), underLeft comes out
			// as (1,0,0) and flatLeft as (0,1,0).
			Vector3 underLeft = -Vector3.Cross(forward, Vector3.up).normalized;
			Vector3 flatLeft = Vector3.Cross(forward, underLeft).normalized;

			// Aim input (1, 0, 1) on that basis gives about (0.707, 0, 0.707).
			aimDirection = (forward*currentAimInput.z + underLeft*currentAimInput.x).normalized;
			
			if (stateMachine.showGizmos) {
				Debug.DrawLine(playerPosition, playerPosition + forward, Color.blue);
				Debug.DrawLine(playerPosition, playerPosition + underLeft, Color.red);
				Debug.DrawLine(playerPosition, playerPosition + flatLeft, Color.green);

				Debug.DrawLine(playerPosition, playerPosition + aimDirection*10, Color.magenta);
			}

			// flatLeft is the up vector, so the player's facing stays square to the basis.
			lookRotation = Quaternion.LookRotation(aimDirection, flatLeft);
		}

        // Getters / Setters

        public void BossTokeDamage() {
			// The null check lets this run even if PrepareState never supplied an activator.
			if (bulletActivator) {
				bulletActivator.Deactivate();
			}
		}

        public float GetBulletChargeFraction() {
			// Returns 0 when this state isn't active, the live fraction during Charge, and 1 in
			// Aim or Shooting.
			if (stateMachine.GetState() != this) {
				return 0;
			}

			switch (subState) {
				case SubState.Charge:
					return bulletActivator.GetChargeFraction();
				default:
					return 1;
			}
        }

        public override string ToString() {
            return base.ToString() +" "+subState.ToString();
        }
	}
}
