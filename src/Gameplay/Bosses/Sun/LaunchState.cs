/*
 * Drives the sun boss launch attack as a small sub-state machine. Setup stores the tuning asset.
 * OnEnter starts a charge that lifts a marker between two target transforms along a curve and
 * drags the boss with it by the same displacement. The attack phase then snaps the boss back,
 * swaps its visuals and calls LaunchEverything, and after attackDuration it hands over to idle.
 * CancelAttack instead sends the next update to the defend state. Setup must run before OnEnter,
 * since every phase reads setting.
 */
using Gameplay.Bosses;
using System;
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
	[Serializable]
	public class LaunchState : SunBossAttackState
	{
		public Transform launchVisuals;
		public Transform launchDownTarget;
		public Transform launchUpTarget;

		/// <summary>
		/// Tuning asset given by Setup before the state is entered; the durations and the height
		/// curve are read from it every frame.
		/// </summary>
		private SunBossLaunchSetting setting;

		private float subStateTimer;
		private State state;

		/// <summary>
		/// Boss position captured when the charge starts; the attack phase and OnExit both put the
		/// boss back here.
		/// </summary>
		private Vector3 bossPosOrignal = new Vector3();
		/// <summary>
		/// Total movement of the launch marker since the charge started, added onto bossPosOrignal
		/// so the boss follows the marker.
		/// </summary>
		private Vector3 offset = new Vector3();
		/// <summary>
		/// Marker position from the previous frame, used to get this frame's movement.
		/// </summary>
		private Vector3 previousPos = new Vector3();

		private enum State
		{
			Unknown,
			Charge,
			Attack,
			Cancel
		}

		// ---------------------------------------------------------------------------------------------------------
		public override void OnInit()
		{
			// The launch marker stays hidden until a charge begins.
			launchVisuals.gameObject.SetActive(false);
		}

		// ---------------------------------------------------------------------------------------------------------
		public void Setup(SunBossLaunchSetting attackSetting)
		{
			setting = attackSetting;
		}

		// ---------------------------------------------------------------------------------------------------------
		// State Machine Interfaces --------------------------------------------------------------------------------
		// ---------------------------------------------------------------------------------------------------------

		public override void OnEnter()
		{
			SetChargeState();
		}

		// ---------------------------------------------------------------------------------------------------------
		public override void OnExit()
		{
			// Restores the pre-charge position even when the state is left mid-charge.
			stateMachine.bossTransform.position = bossPosOrignal;
			stateMachine.bossVisualsAggressive.SetActive(true);
			stateMachine.bossVisualsAttack.SetActive(false);
			launchVisuals.gameObject.SetActive(false);
		}

		// ---------------------------------------------------------------------------------------------------------
		private void SetChargeState()
		{
			// Recaptured on every entry, so each charge starts from wherever the boss is at that
			// moment.
			bossPosOrignal = stateMachine.bossTransform.position;
			offset = Vector3.zero;

			// Visuals
			Vector3 launchPos = launchDownTarget.position;
			// Seeding previousPos with the start position makes the first frame's movement
			// relative to the down target, not to a stale value from an earlier run.
			previousPos = launchPos;
			launchVisuals.position = launchPos;
			launchVisuals.gameObject.SetActive(true);
			// ------------

			subStateTimer = 0;
			state = State.Charge;
		}

		// ---------------------------------------------------------------------------------------------------------
		private void ChargeState()
		{
			subStateTimer += Time.deltaTime;
			// Normalised charge progress: with chargeDuration 1.2 and 0.6 s elapsed this is 0.5.
			// The curve turns it into a blend between the down and up targets, which Vector3.Lerp
			// clamps to 0..1.
			float time = subStateTimer / setting.chargeDuration;
			float chargeHeight = setting.chargeHeightCurve.Evaluate(time);

			Vector3 launchPos = Vector3.Lerp(launchDownTarget.position, launchUpTarget.position, chargeHeight);
			launchVisuals.position = launchPos;

			// Adds only this frame's movement, so the boss keeps its own distance from the marker.
			// If the marker rises 0.3 this frame, the boss rises 0.3 too.
			offset = offset + (launchPos - previousPos);
			Vector3 bossTargetPosition = bossPosOrignal + offset;
			stateMachine.bossTransform.position = bossTargetPosition;
			previousPos = launchPos;

			// Time is not clamped, so the last charge frame can run slightly past 1 before the
			// switch.
			if (time >= 1f)
				SetAttackState();
		}

		// ---------------------------------------------------------------------------------------------------------
		private void SetAttackState()
		{
			// At the moment the launch fires, the boss snaps back to its pre-charge position.
			stateMachine.bossTransform.position = bossPosOrignal;
			stateMachine.bossVisualsAggressive.SetActive(false);
			stateMachine.bossVisualsAttack.SetActive(true);

			subStateTimer = 0;
			stateMachine.LaunchEverything();
			state = State.Attack;
		}

		// ---------------------------------------------------------------------------------------------------------
		private void AttackState()
		{
			subStateTimer += Time.deltaTime;

			// Strictly greater than, so idle begins on the first frame past attackDuration.
			if (subStateTimer > setting.attackDuration)
			{
				// Idle is prepared with -1, -1 before switching, as in the other attack states
				// here.
				stateMachine.idleState.PrepareState(-1, -1);
				stateMachine.ChangeState<IdleState>();
			}
		}

		// ---------------------------------------------------------------------------------------------------------
		private void SetCancelState()
		{
			// Only records the cancel; the switch to the defend state happens on the next
			// OnUpdate.
			state = State.Cancel;
		}

		// ---------------------------------------------------------------------------------------------------------
		private void CancelState()
		{
			stateMachine.arenaHandler.boss.ChangeState<DefendState>();
		}

		// ---------------------------------------------------------------------------------------------------------
		public override void OnUpdate(float stateTime)
		{
			// Unknown has no case, so updates do nothing until OnEnter sets Charge.
			switch (state)
			{
				case State.Charge: ChargeState(); break;
				case State.Attack: AttackState(); break;
				case State.Cancel: CancelState(); break;
			}
		}

		// ---------------------------------------------------------------------------------------------------------
		public override void CancelAttack()
		{
			SetCancelState();
		}

		// ---------------------------------------------------------------------------------------------------------
		public override string ToString()
		{
			// Appends the current sub-state name to the base text.
			return base.ToString() + " " + state.ToString();
		}
		// ---------------------------------------------------------------------------------------------------------
	}
}
