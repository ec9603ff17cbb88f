/*
 * Spins the object forever at per-axis Euler rates picked at random once between each min and max.
 * Each frame applies a dt-sized slerp step of that rotation to its own stored rotation, which then
 * overwrites localRotation.
 */
using UnityEngine;

public class RdmRotateForever : MonoBehaviour {
	public bool autoStart;

	public float minRotSpeedX;
	public float maxRotSpeedX;
    public float minRotSpeedY;
    public float maxRotSpeedY;
    public float minRotSpeedZ;
    public float maxRotSpeedZ;

	Quaternion rotateAmount;
	Quaternion currentRotation;

	void Awake() {

		currentRotation = transform.localRotation;
		SetRotationAmount();
		if (autoStart == false) {
			// With autoStart off the spin waits until the component is enabled.
			enabled = false;
		}

		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	void SetRotationAmount() {
		Vector3 rotationAmount = Vector3.zero;
		rotationAmount.x = Random.Range(minRotSpeedX, maxRotSpeedX);
		rotationAmount.y = Random.Range(minRotSpeedY, maxRotSpeedY);
		rotationAmount.z = Random.Range(minRotSpeedZ, maxRotSpeedZ);

		this.rotateAmount = Quaternion.Euler(rotationAmount);
	}

	public void Update() {
		// SlerpUnclamped with t = dt applies a dt share of rotateAmount, giving roughly that
		// rotation per second.
		currentRotation = currentRotation * Quaternion.SlerpUnclamped(Quaternion.identity, rotateAmount, Time.deltaTime);
		transform.localRotation = currentRotation;
	}

	/// <summary>
	/// Re-rolls the rates whenever the inspector values change.
	/// </summary>
	void OnValidate() {
		SetRotationAmount();
	}

}
