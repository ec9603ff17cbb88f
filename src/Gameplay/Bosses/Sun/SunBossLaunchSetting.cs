/*
 * Configuration asset for the launch attack. It hands itself to the boss's launch state, switches
 * to that state, and refuses the attack when the player is above a set height.
 */
using Gameplay.Bosses;
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
	[CreateAssetMenu(fileName = "SunBossLaunchAttack", menuName = "Universe/Sun Boss/Launch Attack", order = 1)]
	public class SunBossLaunchSetting : SunBossAttackBase
	{
		[Header("--- Setup ---")]
		public float chargeDuration = 1.2f;
		public float attackDuration = 3.5f;

		// ---------------------------------------------------------------------------------------------------------
		// State Machine Interfaces --------------------------------------------------------------------------------
		// ---------------------------------------------------------------------------------------------------------

		public AnimationCurve chargeHeightCurve;

		/// <summary>
		/// Setup comes before ChangeState because LaunchState reads these values as soon as it
		/// enters.
		/// </summary>
		public override void EnterAttackState(SunBoss boss)
		{
			boss.launchState.Setup(this);
			boss.ChangeState<LaunchState>();
		}

		// ---------------------------------------------------------------------------------------------------------
		public override bool AttackAllowed(SunBossAttack[] attackHistory, int attackHistoryIndex, float playerHeight)
		{
			// A player height above 2.65 rules this attack out; otherwise the base class decides
			// from the attack history.
			if (playerHeight > 2.65f)
				return false;
			return base.AttackAllowed(attackHistory, attackHistoryIndex, playerHeight);
		}
		// ---------------------------------------------------------------------------------------------------------
	}
}
