/*
 * While the player is in this trigger, sets the camera's yaw to angleAmount times a smoothstepped
 * fraction. The fraction blends in over blendInTime and out over blendOutTime, and the camera is
 * left alone again once it returns to 0.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class CustomCam_TransCaveFlightAngleLogic : MonoBehaviour
{
	private bool playerInside;
	
	public float blendInTime = 2.0f;
	public float blendOutTime = 4.0f;
	
	public float angleAmount = 5.0f;
	
	private bool isActive;
	
	private float frac;
	
	void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider)
		{
			this.playerInside = true;
			// isActive is set only on entry and is cleared in LateUpdate after the blend out
			// finishes. Leaving the trigger therefore keeps the rotation running until it has
			// eased back to zero.
			this.isActive = true;
		}
	}
	
	private void OnTriggerExit(Collider other)
	{
		if (other == Globals.player.collider)
		{
			this.playerInside = false;
		}
	}

	private void LateUpdate()
	{
		if (!this.isActive)
		{
			return;
		}
		
		if (this.playerInside)
		{
			// Dividing deltaTime by the time makes a full blend take exactly blendInTime seconds.
			this.frac = Mathf.MoveTowards(this.frac, 1.0f, Time.deltaTime / this.blendInTime);
		}
		else
		{
			this.frac = Mathf.MoveTowards(this.frac, 0.0f, Time.deltaTime / this.blendOutTime);
		}
		
		// SmoothStep eases both ends, so the yaw starts and stops changing gently.
		float smoothFrac = Mathf.SmoothStep(0.0f, 1.0f, this.frac);
		
		Vector3 rot = Globals.cameraScript.transform.eulerAngles;
		// Only the yaw is overwritten; pitch and roll come from the camera's current angles.
		rot.y = this.angleAmount*smoothFrac;
		Globals.cameraScript.transform.localRotation = Quaternion.Euler(rot);
		
		if (this.frac <= 0.0f)
		{
			this.isActive = false;
		}
	}
}
