/*
 * Runs the sweep attack as a small state machine inside this attack state, advanced by OnUpdate:
 * Align levels the boss head, Charge fades the sweeper in along an alpha curve, and Attack spins
 * the head about the vertical axis, striking the player when they cross the sweeper's line. When
 * the attack ends it hands control to IdleState. Setup must run before OnEnter, because every
 * sub-state reads `setting`. OnInit gives the sweeper its own material copy, and the colour the
 * sub-states write into `sweepColor` is pushed to that copy at the end of every OnUpdate.
 * CancelAttack only switches to Cancel; the hand-off to DefendState happens on the next update.
 */
using System;
using BitCode;
using UnityEngine;
using UnityEngine.Rendering;

namespace Gameplay.Bosses.Sun
{
    [Serializable]
    public class SweepState : SunBossAttackState
    {
        /// <summary>
        /// The sweeper serves three roles: its renderer supplies the material cloned in OnInit, its
        /// up axis sets the knockback direction, and its GameObject is passed as the damage source
        /// that the cooldown check compares against.
        /// </summary>
        public Transform sweeper;
        
        /// <summary>
        /// Head rotation captured on entering Align, so the Slerp in AlignState always starts from
        /// the same fixed rotation.
        /// </summary>
        private Quaternion alignRotationStart;
        /// <summary>
        /// Holds -1 or 1 and is compared against GetPlayerSide results. Mathf.Sign returns 1 for
        /// zero, so a zero angle difference gives -1.
        /// </summary>
        private float attackDirection;
        /// <summary>
        /// Rotation speed in degrees per second, eased toward a target speed each attack frame.
        /// </summary>
        private float currentAttackSpeed;
        /// <summary>
        /// The attack's end time. The side checks pull subStateTimer close to this value to shorten
        /// the attack.
        /// </summary>
        private float currentAttackDuration;
        
        private Material sweepMaterialInstance;
        private int baseColorId;
        private int emissionColorId;
        /// <summary>
        /// Written by the sub-states and copied into both the base and emission colours after every
        /// update.
        /// </summary>
        private Color sweepColor;
        
        /// <summary>
        /// Set once the attack timer has been moved near its end, so that shortening happens at
        /// most once per attack.
        /// </summary>
        private bool lowerAttackTimer;
        /// <summary>
        /// The player's side on the previous frame; a difference from the current side means the
        /// player crossed the line.
        /// </summary>
        private float previousPlayerSide;
        /// <summary>
        /// Starts after a successful knockback. While it is above zero it blocks further hits, and
        /// it is cleared early when a different damage dealer becomes the latest.
        /// </summary>
        private float cooldownTimer;
        
        private float subStateTimer;
        private SunBossSweepSetting setting;
        
        private State state;
        private enum State
        {
            Unknown,
            Align,
            Charge,
            Attack,
            Cancel
        }
        
        /// <summary>
        /// Requires a Renderer on the sweeper. Assigning the cloned material keeps per-frame colour
        /// changes off the original shared asset. The property IDs are cached once, and the sweeper
        /// stays hidden until Charge.
        /// </summary>
        public override void OnInit()
        {
            var sweepRenderer = sweeper.GetComponent<Renderer>();
            sweepMaterialInstance = new Material(sweepRenderer.sharedMaterial);
            sweepRenderer.sharedMaterial = sweepMaterialInstance;
            baseColorId = Shader.PropertyToID("_BaseColor");
            emissionColorId = Shader.PropertyToID("_EmissionColor");
            sweeper.gameObject.SetActive(false);
        }

        public void Setup(SunBossSweepSetting attackSetting)
        {
            setting = attackSetting;
        }
        
        public override void OnEnter()
        {
            SetAlignState();
        }

        public override void OnExit()
        {
            // Restores the aggressive visuals that SetAttackState swapped out, and hides the
            // sweeper even when the exit happens during Align or Cancel.
            stateMachine.bossVisualsAggressive.SetActive(true);
            stateMachine.bossVisualsAttack.SetActive(false);
            sweeper.gameObject.SetActive(false);
        }

        private void SetAlignState()
        {
            stateMachine.SetEyeVisuals(stateMachine.eyeWhite);
            stateMachine.SetLookAtStareState();
            alignRotationStart = stateMachine.head.rotation;
            subStateTimer = 0.0f;
            state = State.Align;
        }

        /// <summary>
        /// Slerps from the captured start rotation to a yaw-only rotation built from the head's
        /// flattened forward, which removes pitch and roll. Quaternion.Slerp clamps its fraction to
        /// 1 on the last frame. For example, an alignDuration of 1 with a fastAttackFactor of 0.5
        /// lasts 0.5 s while the player charges a bullet.
        /// </summary>
        private void AlignState()
        {
            subStateTimer += Time.deltaTime;
            var alignDuration = setting.alignDuration;
            if (stateMachine.IsPlayerChargingBullet())
            {
                alignDuration *= setting.fastAttackFactor;
            }
            var timerFraction = subStateTimer / alignDuration;
            
            var head = stateMachine.head;
            var headForward = head.forward.Flattened().normalized;
            var lookRotation = Quaternion.LookRotation(headForward, Vector3.up);
            var alignRotation = Quaternion.Slerp(alignRotationStart, lookRotation, timerFraction);
            head.rotation = alignRotation;
            
            if (subStateTimer > alignDuration)
            {
                SetChargeState();
            }
        }
        
        private void SetChargeState()
        {
            // SetColor runs later in the same update, so the first Charge frame already shows the
            // curve's starting alpha.
            sweeper.gameObject.SetActive(true);
            sweepColor = Color.white;
            sweepColor.a = setting.sweepAlphaCurve.Evaluate(0.0f);
            subStateTimer = 0.0f;
            state = State.Charge;
        }
        
        /// <summary>
        /// The duration is recomputed every frame, so the fraction can jump. At 0.6 s with a
        /// duration of 1 the fraction is 0.6; if the player starts charging with a factor of 0.5,
        /// it becomes 1.2 and the attack starts at once.
        /// </summary>
        private void ChargeState()
        {
            subStateTimer += Time.deltaTime;
            var chargeDuration = setting.chargeDuration;
            if (stateMachine.IsPlayerChargingBullet())
            {
                chargeDuration *= setting.fastAttackFactor;
            }
            var timerFraction = subStateTimer / chargeDuration;
            
            sweepColor.a = setting.sweepAlphaCurve.Evaluate(timerFraction);
            
            if (timerFraction >= 1.0f)
            {
                SetAttackState();
            }
        }

        /// <summary>
        /// The spin sign is opposite to the sign of GetAngleDifference. Seeding previousPlayerSide
        /// with the current side keeps the first attack frame from counting as a crossing.
        /// </summary>
        private void SetAttackState()
        {
            stateMachine.bossVisualsAggressive.SetActive(false);
            stateMachine.bossVisualsAttack.SetActive(true);
            stateMachine.SetEyeVisuals(stateMachine.eyeRed);
            sweepColor = Color.red;
            var angleDifference = stateMachine.GetAngleDifference();
            attackDirection = -Mathf.Sign(angleDifference);
            var playerSide = GetPlayerSide();
            previousPlayerSide = playerSide; 
            currentAttackSpeed = setting.attackSpeed;
            lowerAttackTimer = false;
            subStateTimer = 0.0f;
            cooldownTimer = 0.0f;
            currentAttackDuration = setting.attackDuration;
            state = State.Attack;
        }

        private void AttackState()
        {
            subStateTimer += Time.deltaTime;
            // For the first 0.3 s nothing happens: no rotation, no damage, and previousPlayerSide
            // is not updated.
            if (subStateTimer < 0.3f)
            {
                return;
            }

            if (cooldownTimer > 0.0f)
            {
                cooldownTimer -= Time.deltaTime;
                if (stateMachine.arenaHandler.GetLatestDamageDealer() != sweeper.gameObject)
                {
                    cooldownTimer = 0.0f;
                }
            }

            // Side checks apply only while the player height is below 11. A side change between
            // frames, including to or from 0, damages the player unless they are behind the head's
            // facing.
            var playerSide = GetPlayerSide();
            var shouldDamagePlayer = false;
            var playerHeight = stateMachine.player.GetPlayerHeight();
            if (playerHeight < 11.0f)
            {
                if (playerSide != previousPlayerSide)
                {
                    if (!GetPlayerOpposit())
                    {
                        shouldDamagePlayer = true;
                    }
                }
                else
                {
                    // Sets the timer rather than subtracting from it. With an attackDuration of 6
                    // the timer jumps to 4.25, leaving 1.75 s; if the timer was already 5, this
                    // moves it back and lengthens the attack.
                    if (playerSide != 0.0f && playerSide != attackDirection && !lowerAttackTimer)
                    {
                        subStateTimer = currentAttackDuration - 1.75f;
                        lowerAttackTimer = true;
                    }
                }
            }

            // Applies at any height. The player must be in the shoot state and not on the
            // attackDirection side, where 0 counts as not on that side. The shared flag means
            // whichever shortening fires first wins.
            if (!lowerAttackTimer && playerSide != attackDirection && stateMachine.player.GetState() == stateMachine.player.shootState)
            {
                subStateTimer = currentAttackDuration - 0.75f;
                lowerAttackTimer = true;
            }
            
            // Flattening the player to boss height means only horizontal distance feeds the
            // distance curve.
            var playerPosition = stateMachine.GetPlayerPosition();
            playerPosition.y = stateMachine.bossTransform.position.y;
            var playerBossDistanceFraction = stateMachine.GetBossDistanceFraction(playerPosition, true);
            var attackDistanceFactor = setting.attackDistanceFactorCurve.Evaluate(playerBossDistanceFraction);
            // Beyond attackNearAngle the speed eases toward attackSpeedIncreased at rate 3;
            // otherwise it eases toward the distance-scaled attackSpeed at rate 1.5. At 60 fps, a
            // rate of 3 closes 5% of the gap per frame.
            if (Mathf.Abs(stateMachine.GetAngleDifference()) > setting.attackNearAngle)
            {
                var speed = setting.attackSpeedIncreased;
                if (stateMachine.IsPlayerChargingBullet())
                {
                    speed *= setting.fastAttackRotationFactor;
                }
                currentAttackSpeed = Mathf.Lerp(currentAttackSpeed, speed, 3.0f * Time.deltaTime);
            }
            else
            {
                var speed = setting.attackSpeed * attackDistanceFactor;
                if (stateMachine.IsPlayerChargingBullet())
                {
                    speed *= setting.fastAttackRotationFactor;
                }
                currentAttackSpeed = Mathf.Lerp(currentAttackSpeed, speed, 1.5f * Time.deltaTime);
            }
            // Post-multiplying turns the head about its local up axis, which matches world up
            // after Align levelled it. For example, 90 deg/s at 60 fps turns 1.5 degrees per
            // frame.
            var attackRotation = stateMachine.head.rotation * 
                                 Quaternion.AngleAxis(currentAttackSpeed * attackDirection * Time.deltaTime, Vector3.up);
            stateMachine.head.rotation = attackRotation;
            
            if (shouldDamagePlayer && cooldownTimer <= 0.0f)
            {
                // For a wounded player the hit has zero impulse and ignores the damage cooldown,
                // and this branch does not start cooldownTimer.
                if (stateMachine.player.IsWounded())
                {
                    var damageResult = stateMachine.arenaHandler.DamagePlayer(sweeper.gameObject, Vector3.zero, setting.playerImpactAngularForce, setting.stunDuration, 6.0f, collisionRequired: false, ignoreCoolDown: true, setting.playerHorizontalFriction, SunBossDanger.Type.Stun);
                }
                else
                {
                    var playerDirection = Vector3.Cross(sweeper.up, Vector3.up).normalized;
                    
                    // Uses last frame's side, because previousPlayerSide is not updated until
                    // after this block. If that side was 0, every sideways term is zero and only
                    // the velocity cancellation and the vertical force remain.
                    var direction = -previousPlayerSide;
                    var impactForce = playerDirection * direction * setting.playerImpactForceHorizontal;
                    
                    var velocity = stateMachine.player.GetVelocityHorizontal();
                    impactForce -= velocity;
                    
                    // Converts speed relative to maxMoveSpeed into a still-player bonus. A ratio
                    // of 0.2 or less gives the full bonus, 0.5 gives half, and 0.8 or more gives
                    // none.
                    var impactSpeed = velocity.magnitude / stateMachine.player.moveState.maxMoveSpeed;
                    impactSpeed = 1.0f - Mathf.InverseLerp(0.2f, 0.8f, impactSpeed);
                    impactForce += playerDirection * direction * impactSpeed * setting.playerImpactForceHorizontalStill;
                    
                    // A negative dot means the player is moving against the push. The counter
                    // factor is |dot|×2, clamped, so a dot of -0.3 gives 0.6 and -0.5 or lower
                    // gives 1. Zero velocity normalises to zero, gives a dot of 0, and skips this
                    // step.
                    var dotFactor = Vector3.Dot(velocity.normalized, playerDirection * direction);
                    if (dotFactor < 0.0f)
                    {
                        var velocityCounterFactor = Mathf.Clamp01(Mathf.Abs(dotFactor) * 2.0f);
                        impactForce += -velocity * velocityCounterFactor * setting.playerImpactVelocityCounterFactor;
                    }
                    
                    // Overwrites y, so the vertical force is always exactly
                    // playerImpactForceVertical.
                    impactForce.y = setting.playerImpactForceVertical;
                    
                    var damageResult = stateMachine.arenaHandler.DamagePlayer(sweeper.gameObject, impactForce, setting.playerImpactAngularForce, setting.stunDuration, 6.0f, collisionRequired: false, ignoreCoolDown: false, setting.playerHorizontalFriction, SunBossDanger.Type.Stun);
                    // The cooldown starts only when DamagePlayer reports a hit.
                    if (damageResult)
                    {
                        cooldownTimer = setting.cooldownDuration;
                    }
                }
            }
            
            // Updated after the damage block, so that block still saw the side from before the
            // crossing.
            previousPlayerSide = playerSide; 
            
            if (subStateTimer > currentAttackDuration)
            {
                // When the timer passes the possibly shortened duration, the attack ends and the
                // boss goes to IdleState.
                stateMachine.idleState.PrepareState(-1.0f, -1.0f);
                stateMachine.ChangeState<IdleState>();
            }
        }
        
        private void SetCancelState()
        {
            state = State.Cancel;
        }

        /// <summary>
        /// Runs on each update while in Cancel and requests DefendState through arenaHandler.boss
        /// rather than through stateMachine.
        /// </summary>
        private void CancelState()
        {
            stateMachine.arenaHandler.boss.ChangeState<DefendState>();
        }
        
        /// <summary>
        /// The colour is pushed every frame in every sub-state, including Unknown before OnEnter.
        /// </summary>
        public override void OnUpdate(float stateTime)
        {
            switch (state)
            {
                case State.Align:
                    AlignState();
                    break;
                case State.Charge:
                    ChargeState();
                    break;
                case State.Attack:
                    AttackState();
                    break;
                case State.Cancel:
                    CancelState();
                    break;
            }
            sweepMaterialInstance.SetColor(baseColorId, sweepColor);
            sweepMaterialInstance.SetColor(emissionColorId, sweepColor);
        }

        /// <summary>
        /// True only when the player lies behind the plane of the head's horizontal facing. The
        /// direction to the player is not flattened, and a dot of exactly 0 counts as not opposite.
        /// </summary>
        private bool GetPlayerOpposit()
        {
            var bossPosition = stateMachine.GetBossPosition();
            var directionToPlayer = (stateMachine.GetPlayerPosition() - bossPosition).normalized;
            var flippedHeadDir = stateMachine.head.forward.Flattened().normalized;
            var dot = Vector3.Dot(directionToPlayer, flippedHeadDir);
            return dot < 0.0f;
        }
        
        /// <summary>
        /// Projects the player onto the horizontal axis perpendicular to the head's facing and
        /// compares the result with endpoints at ±sweeperWidth. With a width of 10: a projection of
        /// 12 gives signs (+,+) and returns -1; 3 gives (-,+) and returns 0; -15 gives (-,-) and
        /// returns 1. Mathf.Sign(0) is 1, so a projection of exactly 10 returns -1.
        /// </summary>
        private float GetPlayerSide()
        {
            var bossPosition = stateMachine.GetBossPosition();
        
            var flippedHeadDir = stateMachine.head.forward.Flattened();
            flippedHeadDir = Vector3.Cross(flippedHeadDir.normalized, Vector3.up);
            
            Vector3 sweepLineLeftDir = flippedHeadDir.normalized;
            Vector3 sweepLineLeftEndPoint = bossPosition + sweepLineLeftDir * setting.sweeperWidth;
            Vector3 sweepLineRightEndPoint = bossPosition + sweepLineLeftDir * -1.0f * setting.sweeperWidth;
            
            var playerPosition = stateMachine.GetPlayerPosition();
            var leftSign = Mathf.Sign(Vector3.Dot(playerPosition - sweepLineLeftEndPoint, sweepLineLeftDir));
            var rightSign = Mathf.Sign(Vector3.Dot(playerPosition - sweepLineRightEndPoint, sweepLineLeftDir));
            
            if (leftSign > 0.0f && rightSign > 0.0f)
            {
                return -1.0f;
            }
            
            if (leftSign < 0.0f && rightSign < 0.0f)
            {
                return 1.0f;
            }
            
            return 0.0f;
        }
        
        public override void CancelAttack()
        {
            SetCancelState();
        }
    }
}
