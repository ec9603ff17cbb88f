/*
 * Lowers the orb egg's extra z tracking scale from its starting value toward 0.5 as the player
 * moves along the reference transform's local x from 0 to scaleDownDistance. For example, at x 4
 * of 8 the scale sits halfway.
 */
using UnityEngine;

public class CustomCam_OrbEggCameraHelper : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		startZTracking = remoteControlledOrbEgg.cameraTrackExtraZScale;
	}

	public float scaleDownDistance = 8;
	float startZTracking;
	// Update is called once per frame
	void Update ()
	{
		float posX = scaleDownZTrackingViaXAxis.worldToLocalMatrix.MultiplyPoint (Globals.player.transform.position).x;
		float fracZChange = Mathf.InverseLerp (0, scaleDownDistance, posX);
		remoteControlledOrbEgg.cameraTrackExtraZScale = Mathf.Lerp (startZTracking, 0.5f, fracZChange);
	}

	public RemoteControlledOrbEgg remoteControlledOrbEgg;
	public Transform scaleDownZTrackingViaXAxis;

}
