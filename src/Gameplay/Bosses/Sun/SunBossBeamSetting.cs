/*
 * Beam attack settings asset. Entering the attack hands this asset to the boss's beam state and
 * then switches the boss to that state, so the timing, damage and visual values here are in place
 * before the state runs.
 */
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
    [CreateAssetMenu(fileName = "SunBossBeamAttack", menuName = "Universe/Sun Boss/Beam Attack", order = 1)]
    public class SunBossBeamSetting : SunBossAttackBase
    {
        public int totalAttackCount = 3;
        public float fastAttackFactor = 0.65f;

        [Header("--- Charge ---")]
        public float chargeDuration = 1.2f;
        public float chargeDurationFast = 0.8f;
        [Header("--- Warning ---")]
        public float warningDuration = 0.4f;
        public float earlyDashPenaltyFactor = 1.1f;
        [Header("--- Attack ---")]
        public float attackDuration = 0.75f;
        public float prepareAlignDurationFactor = 0.012f;

        [Header("--- Damage ---")]
        public float playerImpactForce = 15f;
        public float playerImpactAngularForce = 1200f;
        public float stunDuration = 0.75f;
        public float damageCooldownDuration = 1f;

        [Header("--- Setup ---")]
        public Color beamColor;
        public AnimationCurve beamScaleCurve;
        public AnimationCurve beamAlphaCurve;
        public float cooldownDuration;

        /// <summary>
        /// Setup runs before ChangeState, so BeamState already holds this asset when the boss
        /// switches to it.
        /// </summary>
        public override void EnterAttackState(SunBoss boss)
        {
            boss.beamState.Setup(this);
            boss.ChangeState<BeamState>();
        }
    }
}
