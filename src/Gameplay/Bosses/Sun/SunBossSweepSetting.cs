/*
 * An inspector-made asset holding tuning values for the sweep attack, grouped by phase: align,
 * charge, attack and damage. EnterAttackState passes the asset to the boss's sweep state through
 * Setup and then switches the boss to that state. This is the same handoff the spin attack uses,
 * so the state has its settings before it is entered.
 */
using UnityEngine;
using Gameplay.StateMachine;

namespace Gameplay.Bosses.Sun
{
	[CreateAssetMenu(fileName = "SunBossSweepAttack", menuName = "Universe/Sun Boss/Sweep Attack", order = 1)]
	public class SunBossSweepSetting : SunBossAttackBase {
		[Header("--- Align ---")]
		public float alignDuration = 0.5f;
		[Header("--- Charge ---")]
		public float chargeDuration = 1.2f;
		[Header("--- Attack ---")]
		public float sweeperWidth = 1f;
		[Space]
		public float attackDuration = 5f;
		public float attackNearAngle = 30f;
		public float attackSpeedIncreased = 43f;
		public float attackSpeed = 21f;
		[Space]
		public float fastAttackFactor = 0.65f;
		public float fastAttackRotationFactor = 1.25f;
		[Header("--- Damage ---")]
		public float playerImpactForceHorizontal = 40f;
		public float playerImpactForceHorizontalStill = 25f;
		public float playerHorizontalFriction = 2;
		[Space]
		public float playerImpactForceVertical = 15f;
		public float playerImpactVelocityCounterFactor = 0.5f;
		public AnimationCurve sweepAlphaCurve;
		public float playerImpactAngularForce;
		[Space]
		public float stunDuration;
		public float cooldownDuration = 0.3f;
		public AnimationCurve attackDistanceFactorCurve;

		public override void EnterAttackState(SunBoss boss) {
            // Setup must run before ChangeState so the sweep state can read these values.
            boss.sweepState.Setup(this);
			boss.ChangeState<SweepState>();
        }
	}
}
