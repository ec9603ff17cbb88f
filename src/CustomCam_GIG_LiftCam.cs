/*
 * Offsets the camera pivot left by up to 1.3 units in step with how far the lift has moved from
 * its first path point. The movement is measured against the distance between its first two path
 * points.
 */
using UnityEngine;

public class CustomCam_GIG_LiftCam : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		boxModifier = gameObject.AddComponent <ExternalCameraBlendBoxModifier> ();
		camPivot.AddExternalModifier (boxModifier);
		liftDistance = (lift.smoothPath.GetPosition (0) - lift.smoothPath.GetPosition (1)).magnitude;
	}
	float liftDistance;
	// Update is called once per frame
	void Update ()
	{
		var dPath = (lift.smoothPath.GetPosition (0) - lift.transform.position).magnitude;
		var fraC = Mathf.InverseLerp (0, liftDistance, dPath);
		boxModifier.externalOffset = Vector3.left * 1.3f * fraC;
	}

	public CameraBlendBoxTranslateFromPivot camPivot;
	public WarpLift lift;
	ExternalCameraBlendBoxModifier boxModifier;
}
