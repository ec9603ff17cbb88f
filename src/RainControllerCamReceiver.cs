/*
 * Adds the RainController's ExternalCameraBlendBoxModifier to the CameraBlendBoxTranslateFromPivot
 * on this GameObject. Awake first calls SceneActivator.SleepUntilScenesLoaded, and Start does
 * nothing when no controller exists.
 */
using UnityEngine;

public class RainControllerCamReceiver : MonoBehaviour
{
    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    void Start ()
    {
        if(RainController.instance == null) { return; }
        // If this GameObject has no CameraBlendBoxTranslateFromPivot, the next call throws.
        CameraBlendBoxTranslateFromPivot box = GetComponent<CameraBlendBoxTranslateFromPivot>();
        box.AddExternalModifier(RainController.instance.GetExternalCameraBlendBoxModifier());
	}
}
