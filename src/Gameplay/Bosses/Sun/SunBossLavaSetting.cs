/*
 * Configuration asset holding the lava attack's timings, blink tuning, movement speeds and damage
 * settings, which LavaState reads every frame. Entering the attack hands this asset to the boss's
 * lava state before switching to it.
 */
using Gameplay.Bosses;
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
	[CreateAssetMenu(fileName = "SunBossLavaAttack", menuName = "Universe/Sun Boss/Lava Attack", order = 1)]
	public class SunBossLavaSetting : SunBossAttackBase
	{
		[Header("--- Charge ---")]
		public float chargeDuration = 1f;
		public AnimationCurve lavaAlphaCurve;

		[Header("--- Warning ---")]
		public float warningDuration = 5.5f;
		public float blinkDurationMin;
		public float blinkDurationMax = 0.5f;
		public float blinkPauseMin;
		public float blinkPauseMax = 1f;
		public AnimationCurve lavaWarningCurve;
		[Space] public float jumpWarningSubtraction = 1;
		/// <summary>
		/// A jump moves the warning forward by jumpWarningSubtraction seconds but leaves at least
		/// jumpWarningDurationMin. Within twice that time of the end, a jump ends the warning at
		/// once.
		/// </summary>
		public float jumpWarningDurationMin = 0.2f;

		[Header("--- Attack ---")]
		public float lavaRaiseAmount = 4;
		public float lavaRaiseSpeed = 0.85f;
		public float lavaLowerSpeed = 1.75f;
		public float lavaActiveDuration = 3.5f;
		[Space] public float playerImpactAngularForce = 1000;
		public float playerUpwardsForce = 0f;
		public SunBossDanger.Type damageType;
		[Space] public float lavaRotateSpeed = 1.25f;

		// ---------------------------------------------------------------------------------------------------------
		// State Machine Interfaces --------------------------------------------------------------------------------
		// ---------------------------------------------------------------------------------------------------------

		public override void EnterAttackState(SunBoss boss)
		{
			// Setup precedes ChangeState so LavaState has its settings when its OnEnter runs.
			boss.lavaState.Setup(this);
			boss.ChangeState<LavaState>();
		}
	}
}
