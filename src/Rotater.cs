/*
 * Spins the object about its local y axis at rotSpeed degrees per second while an orb sits fully
 * in orbContainer.
 */
using UnityEngine;

public class Rotater : MonoBehaviour {

	public OrbContainer orbContainer;

	public float rotSpeed = 25;

	void Start () {
	
	}

	void OrbAttached() {
	}

	void OrbDetached() {
	}

	float currentSpeedFrac;

	void Update () {

		bool orbFlush = orbContainer.OrbFullyInPlace();

		float targetFrac = 0;

		if (orbFlush) {
			targetFrac = 1;
		}

		currentSpeedFrac = Mathf.MoveTowardsAngle(currentSpeedFrac, targetFrac, Time.deltaTime);

		Vector3 rot = transform.localRotation.eulerAngles;

		// The spin starts and stops at once: 25 degrees per second by default while the orb is
		// seated, none otherwise.
		rot.y += targetFrac * Time.deltaTime * rotSpeed;


		transform.localRotation = Quaternion.Euler(rot);

	}
}
