/*
 * Moves a path piece five units along its forward axis as a pull translator changes, shaping the
 * motion with a curve, and pins the path end at a fixed point.
 */
using AnimationCurveClamped;
using Gameplay;
using UnityEngine;

public class RobotToiletPathStretcher : MonoBehaviour
{
	public PullTranslater pullTranslater;

	public Transform pathEnd;

	private Vector3 _startPosition;

	public bool reverse;

	public bool moveExit;

	[ClampedCurve]
	public AnimationCurve moveCurve;

	private void Start()
	{
		_startPosition = transform.position;
	}

	private void Update()
	{
		if (moveExit)
		{
			// With moveExit, fraction 0 maps to the start and a curve value of 1 to five units
			// ahead; the path end stays at the far point.
			transform.position = Vector3.Lerp(_startPosition, _startPosition + transform.forward * 5f, moveCurve.Evaluate(GetFrac()));
			pathEnd.transform.position = _startPosition + transform.forward * 5f;
		}
		else
		{
			// Without moveExit the direction is inverted, so a curve value of 1 returns to the
			// start, where the path end is pinned.
			transform.position = Vector3.Lerp(_startPosition + transform.forward * 5f, _startPosition, moveCurve.Evaluate(GetFrac()));
			pathEnd.position = _startPosition;
		}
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
