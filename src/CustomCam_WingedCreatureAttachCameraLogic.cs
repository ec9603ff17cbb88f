/*
 * Leans the camera toward a winged creature. StartCustomCam makes customCamTarget the camera
 * target. LateUpdate then ramps a blend in at 0.52 per second while active and out at 0.1 per
 * second after StopCustomCam, releasing the target once the blend reaches 0. StartCustomCam must
 * run first, because LateUpdate reads the creature it stores.
 */
using UnityEngine;
using Gameplay;

public class CustomCam_WingedCreatureAttachCameraLogic : MonoBehaviour
{

	public Transform customCamTarget;
	private OrbBotWingedCreature _orbBotWingedCreature;

	private bool customCamActive = false;

	private float customCamFrac = 0f;
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	public void StartCustomCam(OrbBotWingedCreature orbBotWingedCreature)
	{
		_orbBotWingedCreature = orbBotWingedCreature;
		
		
		customCamTarget.position = Globals.player.transform.position;
		Globals.cameraScript.SetCameraTarget(customCamTarget);
		customCamActive = true;
	}

	public void StopCustomCam()
	{
		customCamActive = false;
	}

	// Update is called once per frame
	void LateUpdate ()
	{
		if (customCamActive)
			customCamFrac = Mathf.MoveTowards(customCamFrac, 1f, Time.deltaTime * 0.52f);
		else
		{
			if (customCamFrac > 0f)
				customCamFrac = Mathf.MoveTowards(customCamFrac, 0f, Time.deltaTime * 0.1f);
		}
		
		
		if (Globals.cameraScript.target == customCamTarget)
		{
			Vector3 dirToTarget = _orbBotWingedCreature.transform.position - Globals.player.transform.position;
			dirToTarget.y = 0f;
			
			// 0 within 2 units of horizontal distance and 1 at 16 or more; at 9 units the lean is
			// 5.5 times the blend.
			float distanceFrac = Mathf.InverseLerp(2f, 16f, dirToTarget.magnitude);
			
			customCamTarget.position = Globals.player.transform.position + dirToTarget.normalized * 11f * distanceFrac * customCamFrac;
			
			if (customCamFrac <= 0f)
				Globals.cameraScript.SetCameraTarget(null);
		}
	}
}
