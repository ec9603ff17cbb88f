using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shares one modifier across all pivots, so every zone gets the same offset and zoom.
/// </summary>
public class CustomCam_SunFlyingOrbs : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		boxModifier = gameObject.AddComponent <ExternalCameraBlendBoxModifier> ();
		foreach (var camPivot in camPivots) {
			camPivot.AddExternalModifier (boxModifier);
		}
		trigger_active.OnTriggerEnterEvent += Trigger_active_OnTriggerEnterEvent;
	}

	void Trigger_active_OnTriggerEnterEvent (Collider coll)
	{
				if (coll == Globals.player.collider) {
						camModeActive = true;
				}
	}


	bool camModeActive;

	public List<CameraBlendBoxTranslateFromPivot> camPivots;
	public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
	public float lookNorthAmount, lookRightAmount, zoomAmount;
	float frac;

	/// <summary>
	/// Lets other code start the camera mode without the trigger.
	/// </summary>
	public void SetCamModeActive ()
	{
		camModeActive = true;
	}

	// Update is called once per frame
	void Update ()
	{
		if (camModeActive) {
			if (pedestalAnimationLogic.myState == Ch1HUBMainPedestalAnimationLogic.MyState.finished) {
				// Snaps to full while the pedestal is finished, then fades over 5 seconds
				// once it leaves that state.
				frac = 1;
			} else {

				frac = Mathf.MoveTowards (frac, 0, Time.deltaTime * .2f);
			}
			boxModifier.externalOffset = Vector3.forward * lookNorthAmount * frac + Vector3.right * lookRightAmount * frac;
			boxModifier.externalZoom = zoomAmount * frac;   
		}
	}

	ExternalCameraBlendBoxModifier boxModifier;
	public CollisionEvents trigger_active;
}
