/*
 * Drives the zoom on two camera pivots through modifiers added at Start. Entering the first
 * trigger sets both zooms to -1. Entering the second starts a zoom-out only if that zoom is still
 * -1, so the first trigger must have been passed. Update then eases both zooms back to 0, and once
 * done the terminated flag stops the triggers and Update for good.
 */
using UnityEngine;

public class CustomCam_FirstHUBZoomOut : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		externalCameraBlendBoxModifier = gameObject.AddComponent <ExternalCameraBlendBoxModifier> ();
		camPivot.AddExternalModifier (externalCameraBlendBoxModifier);
		externalCameraBlendBoxModifier_prev = gameObject.AddComponent <ExternalCameraBlendBoxModifier> ();
		camPivot_prev.AddExternalModifier (externalCameraBlendBoxModifier_prev);
		setToZoomedInTrigger.OnTriggerEnterEvent += SetToZoomedInTrigger_OnTriggerEnterEvent;
		slowlyZoomOUTTrigger.OnTriggerEnterEvent += SlowlyZoomOUTTrigger_OnTriggerEnterEvent;

	}

	void SlowlyZoomOUTTrigger_OnTriggerEnterEvent (Collider coll)
	{
		if (terminated)
			return;
		if (coll == Globals.player.collider) {
			if (externalCameraBlendBoxModifier.externalZoom == -1) {
				zoomOutActive = true;
			}
		}
	}

	void SetToZoomedInTrigger_OnTriggerEnterEvent (Collider coll)
	{
		if (terminated)
			return;
		if (coll == Globals.player.collider) {
			externalCameraBlendBoxModifier.externalZoom = -1;
			externalCameraBlendBoxModifier_prev.externalZoom = -1;

		}
	}

	float zoomTimer;
	bool zoomOutActive;
	bool terminated;
	// Update is called once per frame
	void Update ()
	{
		if (terminated)
			return;
		if (zoomOutActive) {
			zoomTimer += Time.deltaTime;
			// The zoom holds for the first 2 seconds, then eases from -1 to 0 by 5.5 seconds. For
			// example, at 3.75 seconds InverseLerp gives 0.5, SmoothStep keeps 0.5, and the zoom
			// is -0.5.
			var amount = Mathf.SmoothStep (0, 1, Mathf.InverseLerp (2, 5.5f, zoomTimer));
			externalCameraBlendBoxModifier.externalZoom = -1 + 1 * amount;
			externalCameraBlendBoxModifier_prev.externalZoom = -1 + 1 * amount;

			if (amount >= 1) {
				terminated = true;
			}
		}
	}

	public CameraBlendBoxTranslateFromPivot camPivot;
	public CameraBlendBoxTranslateFromPivot camPivot_prev;
	public CollisionEvents setToZoomedInTrigger;
	public CollisionEvents slowlyZoomOUTTrigger;
	ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
	ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier_prev;
}
