using UnityEngine;

[CreateAssetMenu(fileName = "New Rumble", menuName = "Universe/Rumble", order = 100)]
public class RumbleSettings : ScriptableObject {
	// Modes
	public bool useCurve;
	public bool normalizedCurve = false;
	public AnimationCurve heavyCurve;
	public AnimationCurve lightCurve;

	// Simple intensity values if not using anim curves
	public float duration = 1.0f;
	public float heavy = 0.5f;
	public float light = 0.5f;

	// Distance Thresholds
	public bool useDistance = false;
	public float innerThreshold = 2.0f; // player at or closer than this threshold and the result will be 1.0
	public float outerThreshold = 15.0f; // the result will be 0.0 when the distance is equal to or greater than this threshold

	public float innerFraction = 1.0f;
	public float outerFraction = 0.0f;

	public float GetDuration(GameObject owner) {
		// Simple values and normalized curves use the fixed duration. Otherwise the duration is
		// the later of the two curves' last key times.
		if (!useCurve || normalizedCurve) {
			return duration;
		}

		// Both curves empty gives duration 0, so the rumble ends after its first update.
		if (heavyCurve.length <= 0 && lightCurve.length <= 0) {
			return 0;
		}

		float maxTime = 0;
		if (heavyCurve.length > 0) {
			maxTime = heavyCurve.keys[heavyCurve.length - 1].time;
		}
		if (lightCurve.length > 0) {
			maxTime = Mathf.Max(maxTime, lightCurve.keys[lightCurve.length - 1].time);
		}
		return maxTime;
	}

	public float GetDistanceFraction(Vector3 playerPos, GameObject owner) {
		if (!useDistance) {
			return 1.0f;
		}

		float dst = Vector3.Distance(playerPos, owner.transform.position);
		// InverseLerp clamps to 0..1, and sqrt makes falloff steepest near innerThreshold. Example
		// with the defaults: 8.5 units away gives weight 0.5, sqrt 0.707, fraction 0.293.
		float weight = Mathf.InverseLerp(innerThreshold, outerThreshold, dst);
		return Mathf.Lerp(innerFraction, outerFraction, Mathf.Sqrt(weight));
	}

	public float GetHeavyIntensity(float timer) {
		return GetIntensity(timer, heavy, heavyCurve);
	}

	public float GetLightIntensity(float timer) {
		return GetIntensity(timer, light, lightCurve);
	}

	float GetIntensity(float timer, float value, AnimationCurve curve) {
		if (!useCurve) {
			return value;
		}

		if (curve.length <= 0) {
			return 0;
		}

		// normalized? ie input all curves as 0-1
		if (normalizedCurve) {
			// Maps the timer onto 0..1 across duration. A timer of 0.5 with duration 2 samples the
			// curve at 0.25.
			float normalizedTime = timer / duration;
			return curve.Evaluate(normalizedTime);
		} else {
			return curve.Evaluate(timer);
		}
	}
}
