/*
 * Base obstacle that circles an optional orbitTarget on the horizontal plane. Awake records the
 * starting local position and the flat direction and distance from the target. Setup reactivates
 * the object, resets it and turns it by an angle about a centre. UpdateOrbit then advances the
 * direction at a speed scaled by the boss's orbitSpeedFactor; subclasses may override these
 * methods and GoalComplete.
 */
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
	public class SunBossObstacle : MonoBehaviour
	{
		[Header("--- Oribt ---")]
		public Transform orbitTarget;
		public bool faceTarget;
		public float orbitSpeed = 45;

		private Vector3 originalOrbitDirection;
		private Vector3 originalLocalPos;
		private float orbitDistance;
		protected Vector3 orbitDirection;

		protected virtual void Awake()
		{
			originalLocalPos = transform.localPosition;

			// Set origin up stuff
			if (orbitTarget)
			{
				Vector3 vec = transform.position - orbitTarget.position;
				vec.y = 0;
				// The distance ignores height; the orbit keeps the object's current Y.
				orbitDistance = vec.magnitude;
				originalOrbitDirection = vec.normalized;
			}
		}

		// ---------------------------------------------------------------------------------------------------------
		public virtual void Setup(Vector3 center, float offset)
		{
			gameObject.SetActive(true);

			if (orbitTarget)
			{
				// Reset local position to orgin
				transform.localPosition = originalLocalPos;

				// Reset orbit direction
				orbitDirection = originalOrbitDirection;
				if (faceTarget)
					transform.forward = orbitDirection;
			}

			// Runs even without an orbitTarget: both the position about center and the orbit
			// direction turn by offset degrees.
			transform.RotateAround(center, Vector3.up, offset);
			// Built from the original direction rather than the current one, so repeated Setup
			// calls do not add up their offsets.
			orbitDirection = Quaternion.AngleAxis(offset, Vector3.up) * originalOrbitDirection;
		}

		// ---------------------------------------------------------------------------------------------------------
		public virtual void UpdateOrbit()
		{
			if (!orbitTarget)
				return;

			Vector3 targetPos = orbitTarget.position;
			targetPos.y = transform.position.y;
			float orbitSpeed = GetCurrentOrbitSpeed();

			// Speed 45 with a factor of 1 turns the direction 45 degrees per second.
			orbitDirection = Quaternion.AngleAxis(orbitSpeed * Time.deltaTime, Vector3.up) * orbitDirection;
			Vector3 orbitPosition = targetPos + (orbitDirection * orbitDistance);

			transform.position = orbitPosition;

			if (faceTarget)
				transform.forward = -orbitDirection;
		}

		// ---------------------------------------------------------------------------------------------------------
		public virtual bool GoalComplete()
		{
			// Base obstacles report their goal as complete at once.
			return true;
		}

		// ---------------------------------------------------------------------------------------------------------
		public float GetCurrentOrbitSpeed()
		{
			// Needs SunBossArenaHandler.Instance and its boss to be set.
			return orbitSpeed * SunBossArenaHandler.Instance.boss.orbitSpeedFactor;
		}
	}
}
