/*
 * The first time the player enters the trigger without carrying an orb, the camera follows a
 * custom target placed between the player and the orb grabber. The target eases out to 35 percent
 * of that distance in one second and holds. It eases back between 7 and 10 seconds, after which
 * the camera is released and the script is disabled.
 */
using UnityEngine;

public class CustomCam_OrbGrabbersFly : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
			trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
	}



	void Trigger_OnTriggerEnterEvent (Collider coll)
	{
		if (camActivated)
			return;
		if (coll == Globals.player.collider) {
			if (Globals.player.GetCarriedOrb () == null) {
				camActivated = true;
				customCamTarget.position = Globals.player.transform.position;
				Globals.cameraScript.SetCameraTarget (customCamTarget);
			}
		}


	}

	float camFrac;
	bool camActivated;
	float timer;
	// Update is called once per frame
	void Update ()
	{
		if (camActivated) {
			timer += Time.deltaTime;
			camFrac = Mathf.MoveTowards (camFrac, 1, Time.deltaTime);
			Vector3 delta = orbGrabberTransform.position - Globals.player.transform.position;
			float enterFrac = Mathf.InverseLerp (0, 1, timer);
			float exitFrac = Mathf.InverseLerp (7, 10, timer);
			customCamTarget.position = Globals.player.transform.position + delta * .35f * enterFrac * (1 - exitFrac);
			if (exitFrac >= 1) {
				Globals.cameraScript.SetCameraTarget (null);
				enabled = false;
			}
		}


	}

	public Transform orbGrabberTransform;
	public CollisionEvents trigger;
	public Transform customCamTarget;
}
