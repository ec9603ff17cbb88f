/*
 * Slides a path segment's exit along its local x axis from a pull translator's fraction and marks
 * the exit connected only when nearly retracted.
 */
using Gameplay;
using UnityEngine;

public class RobotToiletPathSegmentStretched : MonoBehaviour
{
	public PullTranslater pullTranslater;

	public RobotToiletPathSegment previousPathSegment;

	public RobotToiletPathSegment thisPathSegment;

	public float stretchLength = 5f;

	public bool reverse;

	private void Update()
	{
		// Fraction 0 puts the exit at stretchLength, fraction 1 at 1, e.g. stretchLength 5 and
		// fraction 0.05 give x = 4.8.
		thisPathSegment.exitTransform.localPosition = Vector3.Lerp(Vector3.right * stretchLength, Vector3.right, GetFrac());
		// Connected only below fraction 0.1, which is the end where the exit sits near
		// stretchLength.
		thisPathSegment.SetExitConnected(GetFrac() < 0.1f);
	}

	private float GetFrac()
	{
		if (reverse)
		{
			return 1f - pullTranslater.GetFrac();
		}
		return pullTranslater.GetFrac();
	}
}
