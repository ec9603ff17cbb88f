/*
 * Runs the player's dash as a sub-state of the boss-fight movement state machine. On entry it
 * takes the dash direction from stick input, or without input from the flattened look direction,
 * then a short Prepare phase brakes the player before an Impulse phase fires the burst.
 * OnFixedUpdate does the physics each step: the normal steering and speed cap, gravity and
 * friction first, then the current phase, then a shoot press that can fire a bullet activator or
 * jump, and finally a return to MoveState once prepareDuration plus dashDuration have passed. At
 * the impulse, AimAssistCheck may bend the dash toward an idle pickup, and the stored assist
 * direction and start time are read later by ConsiderAimAssist. OnExit starts the shared dash
 * cooldown that MoveState checks before dashing again.
 */
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
    [System.Serializable]
    public class DashState : StateMachine.MiniStateBase<SunBossPlayerMovement>
    {
        /// <summary>
        /// Phase of the dash: Unknown only until OnInit, Inactive between dashes, Prepare while
        /// braking, and Impulse from the burst until the state is left.
        /// </summary>
        private enum State
        {
            Unknown,
            Inactive,
            Prepare,
            Impulse
        }
        [Space]
        public float dashAmount = 30f;
        [Space]
        public float dashDuration = 0.4f;
        /// <summary>
        /// Written into the state machine's dash cooldown timer on exit; MoveState dashes again
        /// only once that timer is at or below zero.
        /// </summary>
        public float dashCoolDownDuration = 0.5f;
        [Space]
        public float dashExtraDuration = 0.26f;
        public float dashFlyingExtraDuration = 0.32f;
        [Space]
        public float frictionHorizontalDash = 2.2f;
        [Space]
        public float dashJumpDuration = 0.3f;

        [Header("--- Prepare ---")]
        public float frictionHorizontalPrepare = 30f;
        public float frictionHorizontalPrepareDash = 15f;
        [Space]
        public float dashFrictionSpeedLow = 15f;
        public float dashFrictionSpeedHigh = 25f;
        [Space]
        public float frictionVerticalUpwardPrepare = 3f;
        public float frictionVerticalDownwardsPrepare = 3f;
        public float prepareDuration = 0.3f;
        /// <summary>
        /// Scales afterburnerCurve, whose value is added as horizontal velocity on every fixed step
        /// of the impulse.
        /// </summary>
        public float afterburnerFactor = 1f;
        [Header("--- Afterburner ---")]
        public AnimationCurve afterburnerCurve;
        public float dashAmountVertical;

        [Header("--- Aim Assist ---")]
        public float aimAssistDistance = 20f;
        public float maxAssistAngleAdjust = 30f;
        public AnimationCurve aimAssistAngleCurve;
        /// <summary>
        /// Passed to the pickup's position prediction when the impulse fires.
        /// </summary>
        public AnimationCurve impulsePredictionCurve;
        [Space]
        public float aimAssistAirDistance = 25f;
        public AnimationCurve aimAssistAirAngleCurve;
        [Space]
        public AnimationCurve aimAssistVerticalCurve;
        public float aimAssistVerticalFactor = 5f;

        [Space]
        public AnimationCurve aimAssistStickAdjust;

        [Space][SerializeField][ReadOnly]
        private bool isDashing;

        /// <summary>
        /// Assist result kept from the impulse: applyAimAssist redirects the afterburner, and the
        /// direction, target and start time feed ConsiderAimAssist.
        /// </summary>
        private bool applyAimAssist;
        private Vector3 currentAimAssistDirection;
        private SunBossPlayerPickup aimAssistTarget;
        private float aimAssistStartTime;

        public bool showAimAssistGizmos;

        /// <summary>
        /// Time the impulse started, not the time the state was entered; IsDashingExtended measures
        /// from it.
        /// </summary>
        private float dashStartTime;
        /// <summary>
        /// Fixed-step time since Prepare began, spanning both phases, and compared against
        /// prepareDuration plus dashDuration to leave the dash.
        /// </summary>
        private float dashTimer;
        /// <summary>
        /// Time within the current phase, reset at each phase change; it sets the Prepare length
        /// and the position on the afterburner curve.
        /// </summary>
        private float subStateTimer;

        private Vector3 currentDashDirection;

        private State state = State.Unknown;

        public override void OnInit()
        {
            // Moving the assist start 10 seconds into the past makes ConsiderAimAssist sample
            // aimAssistStickAdjust well along its time axis rather than at the start of an assist.
            aimAssistStartTime = -10f;
            SetInactiveState();
        }

        public override void OnEnter()
        {
            aimAssistStartTime = -10f;

            Vector3 dashDirection;
            // Without input the dash goes where the player looks, flattened to the ground plane,
            // and the body turns to face that direction so the visuals match.
            if (stateMachine.HasMoveInput())
            {
                dashDirection = stateMachine.GetMoveInput();
            }
            else
            {
                dashDirection = Globals.player.GetLookDir().Flattened().normalized;
                Quaternion newRotation = Quaternion.LookRotation(dashDirection, Vector3.up);
                stateMachine.SetLookRotation(newRotation);
            }
            // Stored before Prepare so that aim assist can still bend it when the impulse fires.
            currentDashDirection = dashDirection;

            isDashing = true;
            SetPrepareState();
        }

        public override void OnExit()
        {

            stateMachine.dashCoolDownTimer = dashCoolDownDuration;

            SetInactiveState();
        }

        #region Inactive State
        /// <summary>
        /// Clears the dash flags so IsDashing reports false and the afterburner stops using a stale
        /// assist direction.
        /// </summary>
        private void SetInactiveState()
        {
            dashTimer = 0f;
            applyAimAssist = false;
            isDashing = false;
            state = State.Inactive;
        }
        #endregion

        #region Prepare State
        private void SetPrepareState()
        {
            subStateTimer = 0f;
            dashTimer = 0f;
            state = State.Prepare;
        }

        /// <summary>
        /// Brakes the player on each fixed step before the burst. Horizontal friction blends by
        /// current speed: with default values it is 30 at speeds of 15 or below, 15 at 25 or above,
        /// and 22.5 at 20, where InverseLerp gives 0.5. Vertical friction is chosen by whether the
        /// player is falling. Once subStateTimer exceeds prepareDuration the impulse fires.
        /// </summary>
        private void PrepareState()
        {
            subStateTimer += Time.deltaTime;

            float velocityHorizontalMagnitude = stateMachine.GetVelocityHorizontal().magnitude;
            float lerpVelocity = Mathf.InverseLerp(dashFrictionSpeedLow, dashFrictionSpeedHigh, velocityHorizontalMagnitude);
            float frictionHorizontal = Mathf.Lerp(frictionHorizontalPrepare, frictionHorizontalPrepareDash,lerpVelocity);

            bool isFalling = stateMachine.GetVelocityVertical() < 0f;
            float frictionVertical = isFalling ? frictionVerticalDownwardsPrepare : frictionVerticalUpwardPrepare;

            const bool applyFrictionHorizontal = true;
            stateMachine.ApplyFriction(frictionHorizontal, frictionVertical, isFalling, applyFrictionHorizontal);

            if (subStateTimer > prepareDuration)
            {
                SetImpulseState();
            }
        }

        /// <summary>
        /// During the wind-up the body faces the input or movement direction with only half the
        /// usual tilt offset.
        /// </summary>
        private void PrepareVisualState()
        {
            Quaternion rotation = GetNextLookRotation();
            rotation *= Quaternion.Euler(stateMachine.eulerOffset * 0.5f);
            stateMachine.SetLookRotation(rotation);
        }

        #endregion

        #region Impulse State
        /// <summary>
        /// Fires the burst. If AimAssistCheck finds a pickup, its predicted position is the aim
        /// point, unless the predicted movement points more than 120 degrees away from the dash
        /// direction; then the pickup's current position is used. The dash direction turns toward
        /// the aim point by at most maxAssistAngleAdjust degrees, so with 30 a pickup 50 degrees
        /// off bends the dash by only 30 degrees.
        /// </summary>
        private void SetImpulseState()
        {
            // AimAssist
            bool HasAimAssist = AimAssistCheck(currentDashDirection, out var aimAssistDirection, out var assistTarget);
            if (HasAimAssist)
            {
                Vector3 playerPos = stateMachine.GetPlayerPositionFixed();
                Vector3 predictAssistPos = assistTarget.transform.position;
                Vector3 predictedPos = assistTarget.GetPredictedPosition(playerPos, impulsePredictionCurve);

                Vector3 predictedDirection = (predictedPos - predictAssistPos).normalized;
                if(Vector3.Angle(currentDashDirection, predictedDirection) > 120f)
                { 
                    predictedPos = predictAssistPos;
                }

                Vector3 assistDirectionPredicted = (predictedPos - playerPos).normalized;
                currentDashDirection = Vector3.RotateTowards(currentDashDirection, assistDirectionPredicted, Mathf.Deg2Rad* maxAssistAngleAdjust, 99f);

                if (showAimAssistGizmos)
                {
                    Debug.DrawLine(playerPos, playerPos + currentDashDirection * 15f, Color.cyan, 5f);
                    Debug.DrawLine(playerPos, playerPos + assistDirectionPredicted * 15f, Color.magenta, 5f);
                }

                applyAimAssist = true;

                aimAssistStartTime = Time.timeSinceLevelLoad;
                // The unclamped predicted direction is kept, so the afterburner in ImpulseState
                // pushes straight at the target even though the initial burst was limited to the
                // clamped angle.
                currentAimAssistDirection = assistDirectionPredicted;
                aimAssistTarget = assistTarget;
            }

            // Restarts the phase time so the afterburner curve is sampled from 0.
            subStateTimer = 0;

            // Velocity
            Vector3 horizontal = currentDashDirection  * dashAmount;
            // The burst is added on top of the current velocity, not set in its place.
            stateMachine.AddVelocityHorizontal(horizontal);
            stateMachine.AddVelocityVertical(dashAmountVertical);

            // Wings
            stateMachine.ToggleWingGlow(false);

            dashStartTime = Time.timeSinceLevelLoad;
            // The trail turns on here, which is also the point from which ShowTail reports true.
            stateMachine.dashTrail.emitting = true;
            stateMachine.dashTrail.time = 0.5f;
            state = State.Impulse;
        }

        /// <summary>
        /// Each fixed step adds afterburnerFactor times afterburnerCurve at subStateTimer divided
        /// by dashDuration, so the curve runs from 0 to 1 over the dash; with dashDuration 0.4, a
        /// step at 0.1 s samples 0.25. The push is not multiplied by deltaTime, so it is an amount
        /// per step. It goes along the assist direction when assist was applied, otherwise along
        /// the dash direction.
        /// </summary>
        private void ImpulseState()
        {
            subStateTimer += Time.deltaTime;

            float normalizedTime = subStateTimer / dashDuration;
            float impulseStrength = afterburnerFactor * afterburnerCurve.Evaluate(normalizedTime);

            if (applyAimAssist)
            {
                stateMachine.AddVelocityHorizontal(currentAimAssistDirection * impulseStrength);
            }
            else
            {
                stateMachine.AddVelocityHorizontal(currentDashDirection * impulseStrength);
            }

        }

        /// <summary>
        /// Faces the input or velocity with the full tilt offset. Wings open fully at or below the
        /// lock-on height plus 0.5; above that height they open only while rising.
        /// </summary>
        private void ImpulseVisualState()
        {
            Quaternion rotation = GetNextLookRotation();
            rotation *= Quaternion.Euler(stateMachine.eulerOffset);
            stateMachine.SetLookRotation(rotation);

            float velocityVertical = stateMachine.GetVelocityVertical();
            bool isAbovePlayer = stateMachine.GetPlayerPositionFixed().y > stateMachine.GetLockOnPosition().y + 0.5f;
            float targetValue;
            if (isAbovePlayer)
            {
                targetValue = velocityVertical > 0 ? 1 : 0;
            }
            else
            {
                targetValue = 1;
            }
            stateMachine.wingFractionTarget = targetValue;
        }
        #endregion


        /// <summary>
        /// The frame update handles looks only: the phase's facing and wings, cancelling any spin
        /// by adding the negative of the angular speed, and easing sway toward 0.
        /// </summary>
        public override void OnUpdate(float stateTime)
        {
            switch (state)
            {
                case State.Prepare:
                    PrepareVisualState();
                    break;
                case State.Impulse:
                    ImpulseVisualState();
                    break;
            }

            // Stop Rotation
            stateMachine.AddAngularSpeed(-stateMachine.GetAngularSpeed());

            // Sway
            stateMachine.currentSway = Mathf.Lerp(stateMachine.currentSway, 0f, 1f * Time.deltaTime);
        }

        public override void OnFixedUpdate(float stateTime)
        {
            // Check for Jump (for situation where player got new trigger during dash, but not auto progression)
            if (stateTime < dashJumpDuration)
            {
                if (stateMachine.currentJumpTrigger && stateMachine.currentJumpTrigger.state == SunBossJumpTrigger.State.Inside 
                    && stateMachine.currentJumpTrigger.IsJumpReady())
                {
                    stateMachine.Jump();
                }
            }

            // Modified Dash V3
            Vector3 moveInput = stateMachine.GetMoveInput();
            // Same steering and speed cap as MoveState, using MoveState's tuning values read
            // through stateMachine.moveState.
            Vector3 acceleration = moveInput * stateMachine.moveState.acceleration * 100f * Time.deltaTime;
            Vector3 position = stateMachine.GetPlayerPositionFixed();
            float maxSpeedTarget = Mathf.Lerp(stateMachine.moveState.maxMoveSpeedFeather, stateMachine.moveState.maxMoveSpeed, moveInput.magnitude);
            Vector3 velocityHorizontal = stateMachine.GetVelocityHorizontal();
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
                // As in MoveState, only the added push along the current velocity is trimmed, so
                // burst speed above the cap is kept and only friction wears it down.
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
            bool isFalling = stateMachine.GetVelocityVertical() < 0f;

            stateMachine.ApplyFriction(frictionHorizontalDash, stateMachine.fallFriction, isFalling, true);

            // Activators are refreshed before the phase step and before the shoot check, which
            // then asks for the current activator with the same position and input.
            SunBossBulletActivator.UpdateBulletActivators(position, moveInput);

            // The phase step runs after the shared steering, gravity and friction, so during
            // Prepare its friction acts on top of the dash friction in the same step.
            switch (state)
            {
                case State.Prepare:
                    PrepareState();
                    break;
                case State.Impulse:
                    ImpulseState();
                    break;
            }


            // Shoot/Jump during Dash
            bool shootPressed = stateMachine.GetButtonPressedExtended(0.1f);
            // A shoot press prefers an activator the player is inside, then a ready jump trigger;
            // either one leaves the dash at once and skips the timeout check below.
            if (shootPressed)
            {
                SunBossBulletActivator activator = SunBossBulletActivator.GetCurrentBulletActivator(position, moveInput);
                if (activator && activator.state == SunBossBulletActivator.State.Inside)
                {
                    stateMachine.Shoot(activator);
                    return;
                }

                if (stateMachine.currentJumpTrigger && stateMachine.currentJumpTrigger.state == SunBossJumpTrigger.State.Inside 
                    && stateMachine.currentJumpTrigger.IsJumpReady())
                {
                    stateMachine.Jump();
                    return;
                }
            }

            // Go back to Move if dashing ended
            dashTimer += Time.deltaTime;
            // dashTimer covers both phases, so with defaults the dash ends just after 0.3 + 0.4 =
            // 0.7 s of fixed steps.
            if (dashTimer > dashDuration + prepareDuration)
            {
                stateMachine.ChangeState<MoveState>(null);
                return;
            }
        }

        /// <summary>
        /// Scans the static pickup list in order and returns the first idle pickup that is within
        /// 10 units vertically, closer than the ground or air radius, and whose flattened direction
        /// lies inside the distance-dependent cone around moveDirection. The first match wins, not
        /// the closest. The returned direction is the normalized raw offset, so it keeps its
        /// vertical component even though the cone test uses the flattened one. With no match the
        /// outputs are zero and null, and false is returned.
        /// </summary>
        public bool AimAssistCheck(Vector3 moveDirection, out Vector3 result, out SunBossPlayerPickup resultAssistTarget)
        {
            bool hasAssist = false;
            Vector3 aimAssistDirection = Vector3.zero;
            SunBossPlayerPickup assistTarget = null;

            Vector3 playerPos = stateMachine.GetPlayerPositionFixed();
            for (int i = 0, length = SunBossPlayerPickup.powerSpheres.Count; i < length; i++)
            {
                SunBossPlayerPickup pickup = SunBossPlayerPickup.powerSpheres[i];
                if (pickup.GetState() == SunBossPlayerPickup.State.Idle)
                {
                    Vector3 pickupPos = pickup.transform.position;
                    float dist = Vector3.Distance(playerPos, pickupPos);

                    bool onAir = stateMachine.IsFlying();
                    float detectionDistanceThreshold = onAir ? aimAssistAirDistance : aimAssistDistance;
                    bool closeDistance = Mathf.Abs(playerPos.y - pickupPos.y) < 10f && dist < detectionDistanceThreshold;

                    if (closeDistance)
                    {
                        Vector3 lookDir = (pickupPos - playerPos).Flattened();
                        float curAngle = Vector3.Angle(moveDirection, lookDir);

                        float distanceAngleAssist;

                        if (onAir)
                        {
                            distanceAngleAssist = aimAssistAirAngleCurve.Evaluate(dist);
                        }
                        else
                        {
                            distanceAngleAssist = aimAssistAngleCurve.Evaluate(dist);
                        }


                        if (showAimAssistGizmos)
                        {
                            Vector3 a = Quaternion.AngleAxis(distanceAngleAssist, Vector3.up) * lookDir;
                            Vector3 b = Quaternion.AngleAxis(-distanceAngleAssist, Vector3.up) * lookDir;
                            Debug.DrawLine(playerPos, playerPos + a, Color.blue);
                            Debug.DrawLine(playerPos, playerPos + b, Color.blue);
                            Debug.DrawLine(playerPos, pickup.transform.position, Color.green);
                        }

                        if (curAngle < distanceAngleAssist)
                        {
                            if (showAimAssistGizmos)
                            {
                                Debug.DrawLine(playerPos, pickup.transform.position, Color.green);
                            }
                            aimAssistDirection = (pickupPos - playerPos).normalized;
                            assistTarget = pickup;
                            hasAssist = true;
                            break;
                        }
                        else
                        {
                            if (showAimAssistGizmos)
                            {
                                Debug.DrawLine(playerPos, pickup.transform.position, Color.yellow);
                            }
                        }
                    }
                }
            }

            if (showAimAssistGizmos && stateMachine.HasMoveInput())
            {
                Debug.DrawLine(playerPos, playerPos + moveDirection * 15f, Color.magenta);
            }

            result = aimAssistDirection;
            resultAssistTarget = assistTarget;

            return hasAssist;
        }

        /// <summary>
        /// Bends stick input toward the stored assist direction for a while after an assist: the
        /// curve value at seconds since the assist is the blend weight, where 0 gives the assist
        /// direction and 1 gives the input. While flying toward a target that is still idle, it
        /// also adds vertical velocity of height difference × distance curve ×
        /// aimAssistVerticalFactor × deltaTime; a target 4 units higher with curve 0.5, factor 5
        /// and deltaTime 0.02 adds 0.2.
        /// </summary>
        public Vector3 ConsiderAimAssist(Vector3 moveInput)
        {
            Vector3 result = moveInput;
            float timeDiff = Time.timeSinceLevelLoad - aimAssistStartTime;
            float curve = aimAssistStickAdjust.Evaluate(timeDiff);
            if (curve < 1f)
            {
                result = Vector3.Lerp(currentAimAssistDirection, moveInput, curve);

                if (stateMachine.IsFlying())
                {
                    if (aimAssistTarget.GetState() == SunBossPlayerPickup.State.Idle)
                    {
                        Vector3 playerPos = stateMachine.GetPlayerPositionFixed();
                        Vector3 assistPos = aimAssistTarget.transform.position;

                        float dist = Vector3.Distance(assistPos, playerPos);
                        float factor = aimAssistVerticalCurve.Evaluate(dist);
                        float velAssistVertical = (assistPos.y - playerPos.y) * factor * aimAssistVerticalFactor * Time.deltaTime;

                        stateMachine.AddVelocityVertical(velAssistVertical);
                    }
                }
            }
            
            return result;
        }

        public void UpdateAimAssist()
        {
        }

        /// <summary>
        /// Facing rule shared by both phases: the input direction if there is input, else the
        /// flattened velocity when horizontal speed exceeds 4, else the player's flat forward.
        /// </summary>
        private Quaternion GetNextLookRotation()
        {
            Vector3 velocityHorizontal = stateMachine.GetVelocityHorizontal();
            bool hasInput = stateMachine.HasMoveInput();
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
            return rotation;
        }
        public float GetDashTimer()
        {
            return dashTimer;
        }

        /// <summary>
        /// Reports the isDashing flag, which is set on entry and cleared on exit, and reports false
        /// whenever the player is not alive.
        /// </summary>
        public bool IsDashing()
        {
            if (!stateMachine.IsAlive())
            {
                return false;
            }
            return isDashing;
        }

        public bool ShowTail()
        {
            return state == State.Impulse;
        }

        /// <summary>
        /// True from the impulse start until dashDuration plus the ground or flying extra time has
        /// passed: 0.66 s on ground and 0.72 s flying with defaults. It measures level time, so it
        /// stays true for a while after the dash state has ended at 0.4 s past the impulse.
        /// </summary>
        public bool IsDashingExtended()
        {
            if (!stateMachine.IsAlive())
            {
                return false;
            }
            float extendTime = stateMachine.IsFlying() ? dashFlyingExtraDuration : dashExtraDuration;
            return Time.timeSinceLevelLoad < dashStartTime + dashDuration + extendTime;
        }
    }

}
