/*
 * Spins the object on the chosen axes at rotationSpeed degrees per second, in local or world
 * space. It starts at once with autoStart or when the linked key is picked up.
 */
using UnityEngine;

public class RotateForever : MonoBehaviour {
	public bool autoStart;

	public float rotationSpeed = 10;
	public bool rotateAroundX;
	public bool rotateAroundY;
	public bool rotateAroundZ;
	public Space space=Space.Self;

	public Key startWhenThisKeyPickedUp;

	bool isActive;

	void Awake() {
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}


	void Start() {
		if (autoStart) {
			isActive = true;
		}

		if (startWhenThisKeyPickedUp) {
			// A key pickup activates the spin even when autoStart is off.
			startWhenThisKeyPickedUp.keyPickedUp += OnKeyPickedUp;
		}
	}

	void OnKeyPickedUp() {
		isActive = true;
	}

	void Update() {

		if (isActive == false) {
			return;
		}

		Vector3 rot;

		if (space == Space.Self) {

			Quaternion quat = transform.localRotation;

			// Euler angles are read back and rebuilt each frame, so each enabled axis gains
			// rotationSpeed × dt degrees.
			rot = quat.eulerAngles;
			if (rotateAroundX) {
				rot.x += Time.deltaTime * rotationSpeed;
			}
			if (rotateAroundY) {
				rot.y += Time.deltaTime * rotationSpeed;
			}
			if (rotateAroundZ) {
				rot.z += Time.deltaTime * rotationSpeed;
			}

			transform.localRotation = Quaternion.Euler(rot);
			return;
		}


		// World-space path: same as above but on transform.rotation, so parent rotation doesn't
		// alter the axes.
		Quaternion quatB = transform.rotation;
		Vector3 rotB = quatB.eulerAngles;

		if (rotateAroundX) {
			rotB.x += Time.deltaTime * rotationSpeed;
		}
		if (rotateAroundY) {
			rotB.y += Time.deltaTime * rotationSpeed;
		}
		if (rotateAroundZ) {
			rotB.z += Time.deltaTime * rotationSpeed;
		}

		transform.rotation = Quaternion.Euler(rotB);
	}
}
