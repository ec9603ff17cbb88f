/*
 * Once the player carries an orb within 20 units of this object's height, a modifier on the camera
 * pivot ramps the zoom to 0.9 and the offset to one unit back over 10 seconds. The script then
 * disables itself, leaving those values in place.
 */
using UnityEngine;

public class CustomCam_FirstOrbFlyThingDropOrbZoom : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		boxModifier = gameObject.AddComponent <ExternalCameraBlendBoxModifier> ();
		camPivot.AddExternalModifier (boxModifier);
	}

	float playerHasOrbFrac;
	// Update is called once per frame
	void Update ()
	{
		if (!playerHasOrb && Mathf.Abs (Globals.player.transform.position.y - transform.position.y) < 20 && Globals.player.GetCarriedOrb ()) {
			playerHasOrb = true;
		}
		if (playerHasOrb) {
			playerHasOrbFrac = Mathf.MoveTowards (playerHasOrbFrac, 1, Time.deltaTime * .1f);
			boxModifier.externalZoom = .9f * playerHasOrbFrac;
			boxModifier.externalOffset = Vector3.back * playerHasOrbFrac;
			if (playerHasOrbFrac >= 1) {
				enabled = false;
			}
		}
	}


	public CameraBlendBoxTranslateFromPivot camPivot;
	ExternalCameraBlendBoxModifier boxModifier;
	bool playerHasOrb;

}
