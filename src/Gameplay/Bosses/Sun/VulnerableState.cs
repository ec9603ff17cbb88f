/*
 * Handles the boss being hit and left open. On entry it switches to the defend visuals that match
 * whether calm visuals were showing, adds a spin impulse, calls Damage, and disables SunBossLook.
 * It then returns to IdleState after damageDelay seconds. Every update spins the head about the
 * vertical axis at currentSpinSpeed, pitches it toward the player or by a fixed offset, and copies
 * the result onto the eye. Bullet impacts on any of the three targets request this state. OnExit
 * reverses the visual swap and re-enables SunBossLook.
 */
using System;
using Gameplay;
using Gameplay.StateMachine;
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
    [Serializable]
    public class VulnerableState : MiniStateBase<SunBoss>
    {
        [Space]
        public float vulnerableDuration = 11.0f;
        public bool pitchTowardsPlayer = true;
        
        [Header("--- Spin ---")]
        public float spinImpulse = 375.0f;
        public float spinSpeedMax = 375.0f;

        [Header("--- Damage ---")]
        public float damageDelay = 2.0f;

        [Space]
        public float damageSpinFriction = 0.1f;
        public float damageSpinSpeedMin = 50.0f;
        public float damageSpinImpulse = 500.0f;

        public BulletAbilityBulletTarget bodyCollider;
        public BulletAbilityBulletTarget eyeCollider;
        public BulletAbilityBulletTarget eyeLargeCollider;
        
        public Vector3 offset;
        
        /// <summary>
        /// Degrees per second. OnEnter does not reset it, so each entry adds spinImpulse on top and
        /// AddImpulse clamps the result: 375 + 375 becomes 375 again.
        /// </summary>
        private float currentSpinSpeed = 0.0f;
        
        private float subStateTimer;

        /// <summary>
        /// Remembered at entry so OnExit restores the matching calm or aggressive visuals.
        /// </summary>
        private bool calm;
        
        private State state;
        private enum State
        {
            Unknown,
            Spin,
            Damage
        }
        
        /// <summary>
        /// Subscribed once here. Every bullet hit on the body, eye or large eye target requests
        /// VulnerableState.
        /// </summary>
        public override void OnInit()
        {
            bodyCollider.OnBulletImpact += OnBodyHit;
            eyeCollider.OnBulletImpact += OnEyeHit;
            eyeLargeCollider.OnBulletImpact += OnEyeHit;
        }
        
        public override void OnEnter()
        {
            // Checking the calm-defend visuals as well keeps the calm look when entry happens
            // while those visuals are still active.
            calm = stateMachine.bossVisualsCalm.activeSelf || stateMachine.bossVisualsCalmDefend.activeSelf;
            if (calm)
            {
                stateMachine.bossVisualsCalmDefend.SetActive(true);
            }
            else
            {
                stateMachine.bossVisualsDefend.SetActive(true);
            }
            stateMachine.bossVisualsCalm.SetActive(false);
            stateMachine.bossVisualsAggressive.SetActive(false);
            
            SetDamageState();
        }

        public override void OnExit()
        {
            stateMachine.bossVisualsDefend.SetActive(false);
            stateMachine.bossVisualsCalmDefend.SetActive(false);
            if (calm)
            {
                stateMachine.bossVisualsCalm.SetActive(true);
            }
            else
            {   
                stateMachine.bossVisualsAggressive.SetActive(true);
            }
            
            stateMachine.eye.GetComponent<SunBossLook>().enabled = true;
        }

        private void SetDamageState()
        {
            AddImpulse(spinImpulse);
            stateMachine.SetEyeVisuals(stateMachine.eyeVulnerable);
            stateMachine.SetLookAtStareState();
            stateMachine.eye.GetComponent<SunBossLook>().enabled = false;
            stateMachine.Damage();
            subStateTimer = 0.0f;
            state = State.Damage;
        }
        
        private void DamageState()
        {
            subStateTimer += Time.deltaTime;
            // Decays toward zero only while |speed| is above damageSpinSpeedMin. At 375 with
            // friction 0.1 and 60 fps it loses about 0.6 per frame, and friction alone never takes
            // it below 50.
            if (Mathf.Abs(currentSpinSpeed) > damageSpinSpeedMin)
            {
                currentSpinSpeed += -currentSpinSpeed * damageSpinFriction * Time.deltaTime;
            }

            if (subStateTimer > damageDelay)
            {
                stateMachine.idleState.PrepareState(-1.0f, -1.0f);
                stateMachine.ChangeState<IdleState>();
            }
        }

        private void AddImpulse(float impulse)
        {
            currentSpinSpeed += impulse;
            currentSpinSpeed = Mathf.Clamp(currentSpinSpeed, -spinSpeedMax, spinSpeedMax);
        }
        
        /// <summary>
        /// The spin is pre-multiplied in world space onto a yaw-only rotation. steerOffset is the
        /// inverse of the flat look times the full look, which leaves only the pitch toward the
        /// player. Because fraction is fixed at 1, every Slerp returns its target outright.
        /// </summary>
        public override void OnUpdate(float stateTime)
        {
            if (state == State.Damage)
            {
                DamageState();
            }

            var head = stateMachine.head;
            var spinHeadRotation = Quaternion.LookRotation(head.forward.Flattened().normalized);
            var spinRotation = Quaternion.AngleAxis(currentSpinSpeed * Time.deltaTime, Vector3.up);
            var rotation = spinRotation * spinHeadRotation;
            var fraction = 1.0f;
            if (pitchTowardsPlayer)
            {
                var targetPosition = stateMachine.GetPlayerPosition();
                
                var bossPosition = stateMachine.GetBossPosition();
                var target = (targetPosition - bossPosition).normalized;
                
                var steerTarget = Quaternion.LookRotation(target);
                var steerHeadRotation = Quaternion.LookRotation(target.Flattened().normalized);
                var steerOffset = Quaternion.Inverse(steerHeadRotation) * steerTarget;
                
                rotation *= Quaternion.Slerp(Quaternion.identity, steerOffset, fraction);
            }
            else
            {
                // `offset` is read as Euler angles in degrees.
                rotation *= Quaternion.Slerp(Quaternion.identity, Quaternion.Euler(offset), fraction);
            }
            stateMachine.head.rotation = Quaternion.Slerp(stateMachine.head.rotation, rotation, fraction);
            stateMachine.eye.rotation = stateMachine.head.rotation;
        }
        
        private void OnBodyHit(Gameplay.Bullet obj)
        {
            stateMachine.ChangeState<VulnerableState>();
        }

        private void OnEyeHit(Gameplay.Bullet obj)
        {
            stateMachine.ChangeState<VulnerableState>();
        }

        public Vector2 DrawGUI(Vector2 guiPos)
        {
            // Shows lines only while this is the active state, and the timer line only in Spin.
            if (stateMachine.GetState() == this)
            {
                if (state == State.Spin)
                {
                    guiPos = SunBossArenaHandler.DrawLabel("Vulnerable timer " + subStateTimer + " / " + vulnerableDuration, guiPos);
                }
                guiPos = SunBossArenaHandler.DrawLabel("Spin Speed " + currentSpinSpeed, guiPos);
            }
            return guiPos;
        }
    }
}
