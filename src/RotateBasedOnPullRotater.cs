/*
 * Turns this object from its starting local rotation toward targetRotation as the linked
 * PullRotater's fraction goes from 0 to 1.
 */
using UnityEngine;

public class RotateBasedOnPullRotater : MonoBehaviour {
	
	public PullRotater pullRotater;
	
	public Vector3 targetRotation;


	private Vector3 startRotation;


	void Start() {
		startRotation = transform.localRotation.eulerAngles;
	}

	void Update() {
		float fracValue = pullRotater.GetPullFracValue();
		// LerpAngle takes the shorter way around 360 on each axis.
		transform.localRotation = Quaternion.Euler(
			Mathf.LerpAngle(startRotation.x, targetRotation.x, fracValue),
			Mathf.LerpAngle(startRotation.y, targetRotation.y, fracValue),
			Mathf.LerpAngle(startRotation.z, targetRotation.z, fracValue));

	}
}
