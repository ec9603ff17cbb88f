/*
 * Points the camera at a custom target that follows the player once the player enters this
 * trigger, pulling the target's x toward alignTarget by up to 60 percent. Entering any stop
 * trigger clears the active flag. The blend then fades out over about 0.2 seconds, and the camera
 * target is released.
 */
using UnityEngine;

public class CustomCam_EndingStairs : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		for (int i = 0; i < stopTriggers.Length; i++) {
			stopTriggers[i].OnTriggerEnterEvent+=CustomCam_EndingStairs_OnTriggerEnterEvent;
		}
	}
	
	void CustomCam_EndingStairs_OnTriggerEnterEvent (Collider coll)
	{
		if(coll==Globals.player.collider)
			isActive=false;
	}
	public Transform customTarget;
	public Transform alignTarget;
	public Transform blendInTarget_xPivot;
	public float blendDist;
	bool isActive = false;
	public CollisionEvents[] stopTriggers;
	void OnTriggerEnter (Collider other)
	{
		if (other == Globals.player.collider) {
			customTarget.position = Globals.player.transform.position;
			Globals.cameraScript.SetCameraTarget (customTarget);
			isActive = true;
		}
	}
	float isActiveFrac;
	float takeOverFrac;
	void Update ()
	{
		if (isActive)
			isActiveFrac = Mathf.MoveTowards (isActiveFrac, 1, Time.deltaTime * 5);
		else
			isActiveFrac = Mathf.MoveTowards (isActiveFrac, 0, Time.deltaTime * 5);
		if (Globals.player.transform.position.y < blendInTarget_xPivot.position.y) {
			var localX = blendInTarget_xPivot.worldToLocalMatrix.MultiplyPoint (Globals.player.transform.position).x;
			// Example: with blendDist 4 and the player at local x 2, InverseLerp gives 0.5, so at
			// full activity the x pull is 0.6 times 0.5, or 30 percent. While the player is at or
			// above the pivot, the last value is kept.
			takeOverFrac = Mathf.InverseLerp (0, blendDist, localX) * isActiveFrac;
		}
		Vector3 pos;
		pos = Globals.player.transform.position;
		pos.x = Mathf.Lerp (pos.x, alignTarget.position.x, .6f * takeOverFrac);
		customTarget.position = pos;
		// The target is released only if this script still owns it, so a target set by another
		// script is left alone.
		if (!isActive && isActiveFrac <= 0 && Globals.cameraScript.target == customTarget) {
			Globals.cameraScript.SetCameraTarget (null);
		}
	}
}
