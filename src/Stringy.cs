/*
 * Bends a chain of bones along a quadratic Bezier between transforms a and b, whose middle control
 * point moves like a damped spring pulled to the midpoint and sagging under gravity. OnEnable
 * resets that point to the midpoint, and LateUpdate skips all work while the a-to-b distance stays
 * the same.
 */
using UnityEngine;
using Unity.Mathematics;

public class Stringy : MonoBehaviour
{
	public Vector3 up = new Vector3(0, 1, 0);
	public Vector3 gravity = new Vector3(0, -1, 0);
	public float gravityTaper = 2;
	public float scaleA = 1;
	public float scaleB = 1;
	public float stretchiness = 2f;
	public Transform[] bones;
	public Transform a;
	public float marginA;
	public Transform b;
	public float marginB;
	public float bounciness = 0.25f;
	public float stiffness = 0.1f;

	float closeDistanceStart = 0.2f; // start stiffening when close
	float closeDistanceEnd = 0.7f; // end stiffening when close

	/// <summary>
	/// -1 never equals a real distance, so the first LateUpdate after enabling always runs.
	/// </summary>
	float previousDistanceAToB = -1;

	Vector3 bezPos, bezVel;

	private void OnEnable()
	{
		bezPos = (a.position + b.position) / 2;
		bezVel = Vector3.zero;
		previousDistanceAToB = -1;
	}

	private void LateUpdate()
	{
		float currentDistanceAToB = Vector3.Distance(a.position, b.position);
		if (Mathf.Abs(currentDistanceAToB - previousDistanceAToB) < Mathf.Epsilon)
			return;

		previousDistanceAToB = currentDistanceAToB;

		// 0 at distance 0.7 + marginB or more and 1 at 0.2 + marginB or less; marginB 0 and
		// distance 0.45 gives 0.5, so stiffness lands halfway to 1.
		float stiffnessModifier = Mathf.InverseLerp(closeDistanceEnd + this.marginB, closeDistanceStart + this.marginB, currentDistanceAToB);
		float currentStiffness = Mathf.Lerp(stiffness, 1f, stiffnessModifier);

		// Old velocity decays by exp(-stiffness), a spring pulls toward the midpoint scaled by
		// bounciness, and gravity weakens as gravityTaper to the power of minus the distance.
		bezVel = bezVel * Mathf.Exp(-currentStiffness) + ((a.position + b.position) / 2 - bezPos) * bounciness + gravity * Mathf.Pow(gravityTaper, -currentDistanceAToB);
		// Caps the control point's movement per frame at bounciness.
		bezVel = Vector3.ClampMagnitude(bezVel, bounciness);
		bezPos += bezVel;

		// take tension (stiffness) into account
		bezPos = Vector3.ClampMagnitude(bezPos - (a.position + b.position) / 2, bounciness / currentStiffness) + (a.position + b.position) / 2;

		// offset ends by margins
		Vector3 marginA = a.position + (bezPos - a.position).normalized * this.marginA;
		Vector3 marginB = b.position + (bezPos - b.position).normalized * this.marginB;

		for (int i = 0; i < bones.Length; i++)
		{
			float t = i / (bones.Length - 1f);
			// Quadratic Bezier (1-t)^2 A + 2t(1-t) P + t^2 B, written relative to control point P.
			bones[i].position = bezPos + (1 - t) * (1 - t) * (marginA - bezPos) + t * t * (marginB - bezPos);
			// Derivative of that curve; it sets the bone's facing and, scaled by 0.2, its length
			// scale.
			Vector3 vel = 2 * (1 - t) * (bezPos - marginA) + 2 * t * (marginB - bezPos);
			bones[i].rotation = Quaternion.LookRotation(vel, up) * Quaternion.Euler(-90, 0, 0);
			// The exponent (t-1)t is 0 at both ends and lowest mid-chain, so with stretchiness
			// above 1 the middle thins as the ends part.
			float stretch = Mathf.Pow(stretchiness, (t - 1) * t * Vector3.Distance(marginA, marginB));
			bones[i].localScale = Vector3.Lerp(new Vector3(scaleA * stretch, .2f*vel.magnitude, scaleA * stretch), new Vector3(scaleB * stretch, .2f* vel.magnitude, scaleB * stretch), t);
		}	
	}
}
