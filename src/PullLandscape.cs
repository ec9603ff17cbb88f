/*
 * Drives a landscape from a PullTranslater's fraction: vertical scale lerps from 0.001 to 1, wall
 * colliders toggle with hysteresis (on above 0.2, off below 0.15), and upDoor toggles off above
 * 0.99 and back on below 0.985. The gaps keep values near a threshold from flickering. The camera
 * offset is pushed back until the player reaches the pivot's base level, and is then fixed once.
 */
using UnityEngine;

public class PullLandscape : MonoBehaviour
{
	public PullTranslater			pullTranslater;
	public Collider[]				wallColliders;
	public Collider					upDoor;
	public CameraBlendBoxTranslateFromPivot	camTransPivot;
	
	Vector3 startTrans2;
	
	void Start()
	{
		startTrans2 = camTransPivot.translateOffset2;
	}
	
	bool collidersEnabled = false;
	bool extraCamTransDisabled = false;
	void Update()
	{
		if(!collidersEnabled && pullTranslater.GetFrac() > 0.2f)
		{
			collidersEnabled = true;
			for(int i=0; i < wallColliders.Length; i++)
				wallColliders[i].enabled = true;
		}
		else
		if(collidersEnabled && pullTranslater.GetFrac() < 0.15f)
		{
			collidersEnabled = false;
			for(int i=0; i < wallColliders.Length; i++)
				wallColliders[i].enabled = false;
		}
		
		if(pullTranslater.GetFrac() > 0.99f)
			upDoor.enabled = false;
		else
		if(pullTranslater.GetFrac() < 0.985f)
			upDoor.enabled = true;

		transform.localScale = new Vector3(1f, Mathf.Lerp(0.001f, 1f, pullTranslater.GetFrac()), 1f);

		if(!extraCamTransDisabled)
		{
			// The offset moves back linearly with the fraction; e.g. fraction 0.5 gives
			// startTrans2 plus (0, 0, -1.5).
			camTransPivot.translateOffset2 = startTrans2 + new Vector3(0, 0, -3f) * pullTranslater.GetFrac();
			
			if(pullTranslater.GetFrac() > 0.9f)
			{
				Vector3 j = camTransPivot.pivot2.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
				
				// The player's height in pivot2's local space; at or below 0.01 the camera
				// switches once to a fixed forward offset and reduced zoom, and this block then
				// stops running.
				if(j.y <= 0.01f)
				{
					extraCamTransDisabled = true;
					camTransPivot.translateOffset2 = startTrans2 + new Vector3(0f, 0f, 1.5f);
					camTransPivot.zoomOffset2 -= 0.6f;
				}
			}
		}
	}
}
