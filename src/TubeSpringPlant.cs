/*
 * Turns this transform to face target, with Vector3.right as up, skipping frames while the
 * target's Rigidbody sleeps.
 */
using UnityEngine;

public class TubeSpringPlant : MonoBehaviour
{
	public Transform target;

	private Rigidbody targetRigidbody;

	void Awake()
	{
		targetRigidbody = target.GetComponent<Rigidbody>();
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	// Update is called once per frame
	void Update()
	{
		if (targetRigidbody.IsSleeping())
			return;

        transform.LookAt(target, Vector3.right);
	}
}
