/*
 * One time only: the first frame the player is inside the trigger, hard-sets the camera's offset,
 * zoom and angle and snaps it to the player with no lerp.
 */
using UnityEngine;

public class CameraInitializeBox : MonoBehaviour
{
	public Vector3 targetOffset;

	public float targetZoomOffset;

	public float targetAngleOffset;

	private bool playerInsideTrigger;

	private bool cameraValuesSet;

	private void Start()
	{
	}

	private void OnTriggerEnter(Collider collider)
	{
		if (collider == Globals.player.collider)
		{
			playerInsideTrigger = true;
		}
	}

	private void OnTriggerExit(Collider collider)
	{
		if (collider == Globals.player.collider)
		{
			playerInsideTrigger = false;
		}
	}

	private void Update()
	{
		if (!cameraValuesSet && playerInsideTrigger)
		{
			// Set first so that later frames and re-entries do nothing.
			cameraValuesSet = true;
			Globals.cameraScript.SetTargetOffset(targetOffset, setValueHard: true);
			Globals.cameraScript.SetZoomOffset(targetZoomOffset, setValueHard: true);
			Globals.cameraScript.SetTargetAngleOffset(targetAngleOffset, setValueHard: true);
			// A null target falls back to the player and moves the camera there at once.
			Globals.cameraScript.SetCameraTargetAndNewPosition(null);
		}
	}
}
