/*
 * Combines two camera adjustments. While the player stands in the charge button trigger, a
 * fraction rises over 2.5 seconds and falls the same way on exit. Shaped by camAnimCurve, it
 * drives an offset and zoom on that button's pivot. Separately, each listed pivot below has its
 * translate offset zeroed while the player is above the border height, and restored to the value
 * saved at Start otherwise.
 */
using UnityEngine;

public class CustomCam_Sun11CameraHelper : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		boxModifier = gameObject.AddComponent <ExternalCameraBlendBoxModifier> ();
		atChargeButtonCAm.AddExternalModifier (boxModifier);
		atChargeButtonTrigger.OnTriggerEnterEvent += AtChargeButtonTrigger_OnTriggerEnterEvent;
		atChargeButtonTrigger.OnTriggerExitEvent += AtChargeButtonTrigger_OnTriggerExitEvent;
		startOffsets = new Vector3[camZonesBelow.Length];
		for (int i = 0; i < camZonesBelow.Length; i++) {
			startOffsets [i] = camZonesBelow [i].translateOffset;
		}
	}

	void AtChargeButtonTrigger_OnTriggerEnterEvent (Collider coll)
	{
		playerAtButton = true;
	}

	void AtChargeButtonTrigger_OnTriggerExitEvent (Collider coll)
	{
		playerAtButton = false;
	}

	bool playerAtButton;

	float atButtonCamFrac;

	// Update is called once per frame
	Vector3[] startOffsets;
	public AnimationCurve camAnimCurve;

	void Update ()
	{
		if (playerAtButton)
			atButtonCamFrac = Mathf.MoveTowards (atButtonCamFrac, 1, Time.deltaTime * .4f);
		else
			atButtonCamFrac = Mathf.MoveTowards (atButtonCamFrac, 0, Time.deltaTime * .4f);
		float amount = camAnimCurve.Evaluate (atButtonCamFrac);
		// Example: a curve value of 0.5 gives an offset of (0.5, 0, 0.5) and a zoom of 0.25.
		boxModifier.externalOffset = new Vector3 (1, 0, 1) * amount;
		boxModifier.externalZoom = .5f * amount;
		if (Globals.player.transform.position.y > zeroBorderWhenAboveThis.position.y) {
			for (int i = 0; i < camZonesBelow.Length; i++) {

				camZonesBelow [i].translateOffset = Vector3.zero;
			}

		} else {
			for (int i = 0; i < camZonesBelow.Length; i++) { 
				camZonesBelow [i].translateOffset = startOffsets [i];
			}

		}
	}

	ExternalCameraBlendBoxModifier boxModifier;
	public CameraBlendBoxTranslateFromPivot[] camZonesBelow;
	public Transform zeroBorderWhenAboveThis;
	public CameraBlendBoxTranslateFromPivot atChargeButtonCAm;
	public CollisionEvents atChargeButtonTrigger;
}
