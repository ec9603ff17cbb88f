/*
 * Handles normal player movement in the boss fight and is the state the dash returns to. The frame
 * update sets facing, the wing-open target and sway. The fixed update accelerates by stick input
 * under a speed cap, applies gravity and friction, refreshes the bullet activators, and turns a
 * shoot press into a shot, a jump or a dash. DashState reads acceleration, maxMoveSpeed and
 * maxMoveSpeedFeather through stateMachine.moveState.
 */
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
    [System.Serializable]
    public class MoveState : StateMachine.MiniStateBase<SunBossPlayerMovement>
    {
        /// <summary>
        /// Scaled by 100 and deltaTime on each fixed step: at full input and a 0.02 s step this
        /// adds 1.6 speed.
        /// </summary>
        public float acceleration = .8f;
        public float maxMoveSpeed = 14f;
        /// <summary>
        /// Cap used with no input; it blends up to maxMoveSpeed as input magnitude rises, so half
        /// input caps at 9.5.
        /// </summary>
        public float maxMoveSpeedFeather = 5f;
        [Space]
        public float frictionHorizontalDynamic = 0.5f;
        public float frictionHorizontal = 4f;


        public override void OnEnter()
        {
            Globals.bulletAbility.StopCharge();
        }

        public override void OnUpdate(float stateTime)
        {
            Vector3 velocityHorizontal = stateMachine.GetVelocityHorizontal();
            float velocityVertical = stateMachine.GetVelocityVertical();
            bool hasInput = stateMachine.HasMoveInput();
            // Facing: the input direction plus the tilt offset, else the flattened velocity above
            // speed 4, else the flat forward.
            Quaternion rotation = Quaternion.LookRotation(stateMachine.GetPlayerForwardFlat());
            if (hasInput)
            {
                rotation = Quaternion.LookRotation(stateMachine.GetMoveInput(), Vector3.up);
            }
            else if (velocityHorizontal.magnitude > 4f)
            {
                Vector3 flatVelocity = velocityHorizontal.Flattened().normalized;
                if (flatVelocity != Vector3.zero)
                {
                    rotation = Quaternion.LookRotation(flatVelocity, Vector3.up);
                }
            }
            if (hasInput)
            {
                rotation *= Quaternion.Euler(stateMachine.eulerOffset);
            }
            stateMachine.SetLookRotation(rotation);

            float dashCoolDownTimer = stateMachine.GetDashCoolDownTimer();

            // Change Wings if in Air
            float targetValue;
            // Wing target: more than 0.5 above the lock-on height, wings open only while rising;
            // otherwise they open fully when moving with the dash on cooldown, to 0.35 when just
            // moving, and close when idle.
            bool isAbovePlayer = stateMachine.GetPlayerPositionFixed().y > stateMachine.GetLockOnPosition().y + 0.5f;
            if (isAbovePlayer)
            {
                targetValue = velocityVertical > 0 ? 1 : 0;
            }
            else
            {
                if (dashCoolDownTimer > 0f && hasInput)
                {
                    targetValue = 1;
                }
                else if(hasInput)
                {
                    targetValue = 0.35f;
                }
                else
                {
                    targetValue = 0;
                }
            }

            stateMachine.wingFractionTarget = targetValue;

            // Stop Rotation
            stateMachine.AddAngularSpeed(-stateMachine.GetAngularSpeed());
            // Sway builds only when standing still near the ground with little vertical speed; any
            // input, vertical speed above 2 or surface distance above 2 fades it out.
            if (hasInput || Mathf.Abs(velocityVertical) > 2f || stateMachine.GetSurfaceDistance() > 2f)
            {
                stateMachine.currentSway = Mathf.Lerp(stateMachine.currentSway, 0f, 1f * Time.deltaTime);
            }
            else
            {
                stateMachine.currentSway = Mathf.Lerp(stateMachine.currentSway, 1f, 4f * Time.deltaTime);
            }

        }

        public override void OnFixedUpdate(float stateTime)
        {

            Vector3 moveInput = stateMachine.GetMoveInput();

            Vector3 acceleration = moveInput * this.acceleration * 100f * Time.deltaTime;
            Vector3 position = stateMachine.GetPlayerPositionFixed();

            float maxSpeedTarget = Mathf.Lerp(maxMoveSpeedFeather, maxMoveSpeed, moveInput.magnitude);
            Vector3 velocityHorizontal = stateMachine.GetVelocityHorizontal();
            // Zero input normalizes to a zero vector and gives a dot of 0, so the cap branch is
            // skipped.
            float acceleDot = Vector3.Dot(acceleration.normalized, velocityHorizontal.normalized);
            if (stateMachine.showGizmos)
            {
                Debug.DrawLine(position, position + velocityHorizontal.normalized * maxSpeedTarget, Color.black);
            }
            if (acceleDot > 0f)
            {
                if (stateMachine.showGizmos)
                {
                    Debug.DrawLine(position, position + acceleration / Time.deltaTime, Color.green);
                }

                Vector3 accelerationProject = Vector3.Project(acceleration, velocityHorizontal.normalized);
                float velocityMagnitude = velocityHorizontal.magnitude;
                float accelerationMagnitude = accelerationProject.magnitude;
                // Only the part of the push along the velocity is trimmed, never by more than its
                // own size, so sideways steering still works. Example: with cap 14, speed 13 and
                // an along-velocity push of 2, the overshoot is 1, so 1 is removed and speed
                // reaches 14; at speed 20 the whole along part is removed, but the existing speed
                // is not reduced.
                if (velocityMagnitude + accelerationMagnitude > maxSpeedTarget)
                {
                    float overShootAbs = (velocityMagnitude + accelerationMagnitude) - maxSpeedTarget;
                    Vector3 compensation = -accelerationProject.normalized * overShootAbs;
                    compensation = Vector3.ClampMagnitude(compensation, accelerationMagnitude);
                    acceleration += compensation;
                    if (stateMachine.showGizmos)
                    {
                        Debug.DrawLine(position, position + compensation, Color.red);
                        Debug.DrawLine(position, position + acceleration, Color.red);
                    }
                }
            }
            else
            {
                if (stateMachine.showGizmos)
                {
                    Debug.DrawLine(position, position + acceleration / Time.deltaTime, Color.blue);
                }
            }
            stateMachine.AddVelocityHorizontal(acceleration);
            stateMachine.ApplyGravity();
            bool hasInput = stateMachine.HasMoveInput();
            float frictionHorizontal = hasInput ? frictionHorizontalDynamic : this.frictionHorizontal;
            bool isFalling = stateMachine.GetVelocityVertical() < 0f;
            bool ignoreFriction = false;
            // While falling near an activator or a ready jump trigger, true is passed as
            // ApplyFriction's third argument, the flag this method calls ignoreFriction.
            if (isFalling)
            {
                var bulletActivator = SunBossBulletActivator.GetCurrentBulletActivator(position, moveInput);
                var jumpTrigger = stateMachine.currentJumpTrigger;
                if (bulletActivator || (jumpTrigger && jumpTrigger.state == SunBossJumpTrigger.State.Inside && jumpTrigger.IsJumpReady()))
                {
                    ignoreFriction = true;
                }
            }

            stateMachine.ApplyFriction(frictionHorizontal, stateMachine.fallFriction, ignoreFriction, true);
            SunBossBulletActivator.UpdateBulletActivators(position, moveInput);

            // Priority on a shoot press: a shot through an activator the player is inside, then a
            // ready jump, then a dash if the cooldown has run out; each one returns at once.
            bool hasShot = stateMachine.GetButtonPressedExtended(0.1f);
            if (hasShot)
            {
                SunBossBulletActivator activator = SunBossBulletActivator.GetCurrentBulletActivator(position, moveInput);
                if (activator && activator.state == SunBossBulletActivator.State.Inside)
                {
                    stateMachine.Shoot(activator);
                    return;
                }

                if (stateMachine.currentJumpTrigger && stateMachine.currentJumpTrigger.state == SunBossJumpTrigger.State.Inside && stateMachine.currentJumpTrigger.IsJumpReady())
                {
                    stateMachine.Jump();
                    return;
                }

                if (stateMachine.GetDashCoolDownTimer() <= 0f)
                {
                    stateMachine.Dash();
                    return;
                }
            }
        }


    }

}
