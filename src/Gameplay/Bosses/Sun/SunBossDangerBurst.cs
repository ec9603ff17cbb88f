/*
 * A self-looping burst hazard: after a fixed 2 s wait it shows a warning for warningDuration,
 * raises dangerVisuals linearly from the down pivot to the up pivot over raiseDuration, holds them
 * for activeDuration, lowers them over lowerDuration and starts again. Every Set method resets the
 * shared subStateTimer before switching state.
 */
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
	public class SunBossDangerBurst : MonoBehaviour
	{
		public Transform dangerDownPivot;
		public Transform dangerUpPivot;
		public Transform dangerVisuals;

		[Space]
		public GameObject dangerWarning;

		[Space]
		public float warningDuration = 2;
		public float raiseDuration = 0.3f;
		public float activeDuration = 0.3f;
		public float lowerDuration = 0.3f;

		private State state;
		private float subStateTimer;

		private void Start()
		{
			dangerWarning.SetActive(false);
			SetInactiveState();
		}

		private void SetInactiveState()
		{
			subStateTimer = 0;
			dangerVisuals.position = dangerDownPivot.position;
			state = State.Inactive;
		}

		private void InactiveState()
		{
			subStateTimer += Time.deltaTime;
			// This 2 s pause between bursts is fixed and does not come from any field.
			if (subStateTimer > 2) SetWarningState();
		}

		private void SetWarningState()
		{
			subStateTimer = 0;
			dangerWarning.SetActive(true);
			state = State.Warning;
		}

		private void WarningState()
		{
			subStateTimer += Time.deltaTime;
			if (subStateTimer > warningDuration) SetDangerState();
		}

		private void SetDangerState()
		{
			subStateTimer = 0;
			dangerWarning.SetActive(false);
			state = State.Danger;
		}

		private void DangerState()
		{
			subStateTimer += Time.deltaTime;

			// A duration of zero or less snaps the visuals into place instead of dividing by it.
			if (raiseDuration <= 0) dangerVisuals.position = dangerUpPivot.position;
			else
			{
				float stateTime = subStateTimer / raiseDuration;
				// Lerp clamps its input, so the visuals stay at the top for the active hold; with
				// the defaults they are up at 0.3 s and start lowering at 0.6 s.
				dangerVisuals.position = Vector3.Lerp(dangerDownPivot.position, dangerUpPivot.position, stateTime);
			}

			if (subStateTimer >= raiseDuration + activeDuration) SetLowerState();
		}

		private void SetLowerState()
		{
			subStateTimer = 0;
			state = State.Lower;
		}

		private void LowerState()
		{
			subStateTimer += Time.deltaTime;

			if (lowerDuration <= 0) dangerVisuals.position = dangerDownPivot.position;
			else
			{
				float stateTime = subStateTimer / lowerDuration;
				dangerVisuals.position = Vector3.Lerp(dangerUpPivot.position, dangerDownPivot.position, stateTime);
			}

			if (subStateTimer >= lowerDuration) SetInactiveState();
		}

		private void Update()
		{
			switch (state)
			{
				case State.Inactive:
					InactiveState();
					break;
				case State.Warning:
					WarningState();
					break;
				case State.Danger:
					DangerState();
					break;
				case State.Lower:
					LowerState();
					break;
			}
		}

		/// <summary>
		/// Unknown has no case in Update; Start moves the burst to Inactive.
		/// </summary>
		private enum State
		{
			Unknown,
			Inactive,
			Warning,
			Danger,
			Lower,
		}
	}
}
