/*
 * When the assigned container collider enters this trigger, sets each listed collider's enabled
 * flag to enableThem. If a camera blend box is given, it also replaces that box's target offset
 * and zoom offset.
 */
using UnityEngine;

public class Ch1PullContainerEnableCollidersTrigger : MonoBehaviour
{
	public Collider containerCollider;
	public Collider[] collidersToEnable;
	public bool enableThem = true;
	public CameraBlendBox setNewTargetVectorOnthisCameraBox;
	public Vector3 newTargetVector;
	public float newTargetZoom;

	bool collidersEnabled;
	float timer;

	void OnTriggerEnter(Collider other)
	{
		// Entries during the first second of updates are ignored, and the change applies only
		// once.
		if (collidersEnabled || timer < 1f) { return; }
		if (other == containerCollider)
		{
			for (int i = 0; i < collidersToEnable.Length; i++)
			{
				collidersToEnable[i].enabled = enableThem;
			}
			collidersEnabled = true;
			if(setNewTargetVectorOnthisCameraBox)
			{
				setNewTargetVectorOnthisCameraBox.targetOffset = newTargetVector;
				setNewTargetVectorOnthisCameraBox.targetZoomOffset = newTargetZoom;
			}
		}
	}

	void Update()
	{
		timer += Time.deltaTime;
	}
}
