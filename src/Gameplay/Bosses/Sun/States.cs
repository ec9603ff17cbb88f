/*
 * Three serializable mini-states for the sun boss, each driven through OnEnter, OnUpdate and
 * OnExit by a MiniStateBase<SunBoss> machine and reaching shared boss objects through
 * stateMachine. DefeatedState runs its own timed sequence of sub-states: it waits, glides the
 * reward orb to a target along a curve, hands the orb to the arena's carrier while lifting the
 * boss, then lowers the inner damage and hides the boss. DefendState swaps in defend visuals,
 * shakes the boss around its entry position, and returns to Idle once the player leaves its shoot
 * state. IdleState's OnEnter draws its timer from the range last set by PrepareState, which is why
 * DefendState calls PrepareState before changing state.
 */
using UnityEngine;
using Gameplay.StateMachine;
using System.Linq;


namespace Gameplay.Bosses.Sun
{
    //  DEFEAT  //
    [System.Serializable]
    public class DefeatedState : MiniStateBase<SunBoss>
    {
        /// <summary>
        /// Seconds spent in the Defeat sub-state before the orb starts to move.
        /// </summary>
        public float defeatDuration = 2;
        /// <summary>
        /// Seconds the orb travels; the blend curve is sampled at timer divided by this, so with 3
        /// the curve input is 0.5 after 1.5 s.
        /// </summary>
        public float grabOrbDuration = 3;
        public AnimationCurve grabOrbBlendCurve;
        public Transform orbTarget;

        /// <summary>
        /// Captured once when GrabOrb begins, so every frame lerps from the same start and not from
        /// the orb's already moved position.
        /// </summary>
        private Vector3 orbStartPos;

        /// <summary>
        /// Runs Defeat, GrabOrb, Raise, Complete in that order; each Set method resets
        /// subStateTimer and switches, and the matching per-frame method advances it.
        /// </summary>
        private SubState subState = SubState.Defeat;
        private float subStateTimer = 0;

        public enum SubState
        {
	        Unknown,
	        Defeat,
			GrabOrb,
            Raise,
            Complete
        }

        public override void OnEnter()
        {
	        SetDefeatState();
		}

	    private void SetDefeatState()
        {
            stateMachine.SetEyeVisuals(null);
            stateMachine.SetLookAtFollow();
            subStateTimer = 0;
            subState = SubState.Defeat;
        }
        private void DefeatState()
        {
            subStateTimer += Time.deltaTime;

            if (subStateTimer > defeatDuration) SetGrabOrbSubState();
        }

        private void SetGrabOrbSubState()
        {
            orbStartPos = stateMachine.orbContainerReward.transform.position;
            subStateTimer = 0;
            subState = SubState.GrabOrb;
        }
        private void GrabOrbSubState()
        {
            subStateTimer += Time.deltaTime;

            // Progress is not clamped, so on the last frame it can pass 1; the orb is still placed
            // for that frame before Raise takes over.
            float stateTime = subStateTimer / grabOrbDuration;
            float curveTime = grabOrbBlendCurve.Evaluate(stateTime);
            var orbPosition = Vector3.Lerp(orbStartPos, orbTarget.position, curveTime);
            stateMachine.orbContainerReward.transform.position = orbPosition;

            if (stateTime >= 1)
            {
                SetRaiseState();
	        }
        }

        private void SetRaiseState()
        {
            // The carrier is placed on the orb itself from GetOrb rather than on the container,
            // then shown, and only then is the orb attached.
            var orbPosition = stateMachine.orbContainerReward.GetOrb().transform.position;
            var orbCarrier = stateMachine.arenaHandler.GetOrbCarrierHandler();
            orbCarrier.orbCarrier.transform.position = orbPosition;
            orbCarrier.SetAppearState();
            orbCarrier.AttachOrbToCarrier();

			subStateTimer = 0;
            subState = SubState.Raise;
        }
        private void RaiseState()
        {
            subStateTimer += Time.deltaTime;
            // For the first second of Raise the boss holds still.
            if (subStateTimer < 1) return;

            // InverseLerp clamps to 0..1, so speed ramps from 0 at 1 s to 6 units per second at
            // 2.5 s; at 1.75 s fraction is 0.5 and the boss climbs 3 units per second.
            float fraction = Mathf.InverseLerp(1, 2.5f, subStateTimer);
            stateMachine.bossTransform.position += Vector3.up * 6 * fraction * Time.deltaTime;

	        // The climb ends after 6 s: about 4.5 units during the ramp plus 3.5 s at 6 units per
	        // second, roughly 25.5 units in all.
	        if (subStateTimer > 6) SetCompleteState();
        }

        private void SetCompleteState()
        {
            stateMachine.arenaHandler.innerDamage.SetLoweringState();
            stateMachine.bossTransform.gameObject.SetActive(false);
            // No code in this state leaves Complete, and CompleteState does nothing, so the
            // sequence ends here.
            subState = SubState.Complete;
		}

        private void CompleteState()
        {
        }

        /// <summary>
        /// The stateTime argument is ignored; each sub-state keeps its own timer from
        /// Time.deltaTime, and Unknown has no case.
        /// </summary>
        public override void OnUpdate(float stateTime)
        {
            switch (subState)
            {
                case SubState.Defeat:
                    DefeatState();
                    break;

                case SubState.GrabOrb:
                    GrabOrbSubState();
                    break;

                case SubState.Raise:
                    RaiseState();
                    break;

                case SubState.Complete:
                    CompleteState();
                    break;
            }
        }

        public SubState GetSubState()
        {
            return subState;
        }

        public override string ToString()
        {
            // Appends the current sub-state so a printed state name shows how far the defeat
            // sequence has progressed.
            return base.ToString() + " " + subState.ToString();
        }
    }


    //  DEFEND  //
    [System.Serializable]
    public class DefendState : MiniStateBase<SunBoss>
    {
        public float eyeClosedDuration = 2;
        public float eyeOpenDuration = 2;
        public float shakeSize = 0.15f;
        public bool eyeBlink = false;

        /// <summary>
        /// Shake offsets are applied relative to this entry position, and OnExit puts the boss back
        /// on it, so repeated shaking cannot drift the boss.
        /// </summary>
        private Vector3 bossPosOrignal;
        private Vector3 offset;
        /// <summary>
        /// Remembers whether calm visuals were showing on entry so OnExit restores the same family.
        /// </summary>
        private bool calm;

        public override void OnInit()
        {
        }
        public override void OnEnter()
        {
            // Counts as calm if either the calm or the calm-defend visuals are active, so a Defend
            // entered while calm-defend is still showing keeps the calm look.
            calm = stateMachine.bossVisualsCalm.activeSelf || stateMachine.bossVisualsCalmDefend.activeSelf;
            if (calm) stateMachine.bossVisualsCalmDefend.SetActive(true);
            else stateMachine.bossVisualsDefend.SetActive(true);
            stateMachine.bossVisualsCalm.SetActive(false);
            stateMachine.bossVisualsAggressive.SetActive(false);

            bossPosOrignal = stateMachine.bossTransform.position;
			stateMachine.SetLookAtFollow();
        }

        public override void OnExit()
        {
            stateMachine.bossVisualsDefend.SetActive(false);
            stateMachine.bossVisualsCalmDefend.SetActive(false);
            if (calm) stateMachine.bossVisualsCalm.SetActive(true);
            else stateMachine.bossVisualsAggressive.SetActive(true);
            stateMachine.bossTransform.position = bossPosOrignal;
        }

        public override void OnUpdate(float stateTime)
        {
            if (shakeSize > 0)
            {
                // Only x and z are ever assigned, so offset.y stays zero and the shake is a
                // horizontal jitter of up to shakeSize on each axis.
                offset.x = UnityEngine.Random.Range(-shakeSize, shakeSize);
                offset.z = UnityEngine.Random.Range(-shakeSize, shakeSize);
                stateMachine.bossTransform.position = bossPosOrignal + offset;
            }

            if (stateMachine.player.GetState() != stateMachine.player.shootState)
            {
                // PrepareState with no arguments selects the default idle range plus idleIncrease.
                stateMachine.idleState.PrepareState();
                stateMachine.ChangeState<IdleState>();
            }
        }

        public override void OnFixedUpdate(float stateTime)
        {
        }
    }


    //  IDLE  //
    [System.Serializable]
    public class IdleState : MiniStateBase<SunBoss>
    {
        /// <summary>
        /// Default random idle range in seconds, used whenever PrepareState receives a value of
        /// zero or less.
        /// </summary>
        public float defaultIdleDurationMin = 3;
        public float defaultIdleDurationMax = 5;
        [Space]
        public float idleIncreaseAmount = 0;
        public float idleIncreaseMax = 0;
        [HideInInspector]
        public float idleIncrease = 0;

        private float idleDurationMin;
        private float idleDurationMax;
        private float idleTimer;
        /// <summary>
        /// Lets the charge extension below apply only once per Idle entry.
        /// </summary>
        private bool allowExtraTime;

        /// <summary>
        /// Any argument of zero or less falls back to the default; for example, PrepareState(1)
        /// with idleIncrease 0.5 gives a range of 1.5 to 5.5 s.
        /// </summary>
        public void PrepareState(float idleDurationMinSet = -1, float idleDurationMaxSet = -1)
        {
            idleDurationMin = idleDurationMinSet > 0 ? idleDurationMinSet : defaultIdleDurationMin;
            idleDurationMax = idleDurationMaxSet > 0 ? idleDurationMaxSet : defaultIdleDurationMax;

            idleDurationMin += idleIncrease;
            idleDurationMax += idleIncrease;
        }

        public override void OnEnter()
        {
            stateMachine.SetEyeVisuals(stateMachine.eyePupil);

            idleTimer = Random.Range(idleDurationMin, idleDurationMax);

            stateMachine.SetLookAtFollow();

            allowExtraTime = true;
        }
        public override void OnUpdate(float stateTime)
        {
            // While the player is dead or arriving, the timer is frozen and the boss does not
            // descend.
            if (stateMachine.arenaHandler.IsPlayerDead()) return;
            if (stateMachine.player.GetState() == stateMachine.player.arriveState) return;

            var bossEyePos = stateMachine.bossTransform.position;
            float bossDownPosY = stateMachine.bossDownPos.position.y;
            // The boss first sinks at 40 units per second and snaps to bossDownPos height; the
            // countdown starts only once it is there, so 20 units above takes 0.5 s.
            if (bossEyePos.y > bossDownPosY)
            {
                bossEyePos.y -= 40 * Time.deltaTime;
                if (bossEyePos.y <= bossDownPosY) bossEyePos.y = bossDownPosY;
                stateMachine.bossTransform.position = bossEyePos;
                return;
            }

            idleTimer -= Time.deltaTime;
            // When the player's charge passes the boss threshold, the timer is raised to at least
            // extraTime; with threshold 0.6 and afterChargeDuration 1 that is 0.4 × 1.5 + 1 = 1.6
            // s. It never shortens the timer.
            if (allowExtraTime && stateMachine.arenaHandler.player.GetBulletChargeFraction() > stateMachine.playerChargeFraction)
            {
                const float chargeDurationFactor = 1.5f;
                float extraTime = (1 - stateMachine.playerChargeFraction) * chargeDurationFactor + stateMachine.afterChargeDuration;
                if (idleTimer < extraTime) idleTimer = extraTime;
                allowExtraTime = false;
            }

            if (idleTimer < 0)
            {
                // Once the timer has expired, the boss keeps waiting frame after frame while the
                // angle difference exceeds 45 in magnitude, and picks a move only after that.
                if (Mathf.Abs(stateMachine.GetAngleDifference()) > 45) return;
                stateMachine.PickNextMoveNew();
                var activator = SunBossBulletActivator.GetUnlockedBulletActivator();
                if (activator)
                {
	                Vector3 playerPos = stateMachine.GetPlayerPosition();
	                // Distance is measured on the flattened horizontal plane.
	                var playerToActivatorFlat = (activator.transform.position - playerPos).Flattened();
	                float distanceToActivator = playerToActivatorFlat.magnitude;
	                if (distanceToActivator < 45)
	                {
		                idleIncrease += idleIncreaseAmount;
		                idleIncrease = Mathf.Min(idleIncrease, idleIncreaseMax);
	                }
				}
            }
        }

        public Vector2 DrawGUI(Vector2 guiPos)
        {
            // Prints only while Idle is the active state, and returns the advanced GUI position
            // for the next label.
            if (stateMachine.GetState() == this) guiPos = SunBossArenaHandler.DrawLabel("Idle timer " + idleTimer, guiPos);
	        return guiPos;
        }
    }
}
