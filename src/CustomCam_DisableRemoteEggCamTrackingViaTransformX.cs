/*
 * As the player walks along a transform's X axis, halves the remote egg's camera tracking by
 * scaling both tracking values from their starting values.
 */
using UnityEngine;

public class CustomCam_DisableRemoteEggCamTrackingViaTransformX : MonoBehaviour
{
    public Transform fadeOutTrackingTransformX;

    public RemoteControlledOrbEggNew remoteControlledOrbEgg;

    public float fadeOutDistance = 8f;

    private float startTrackScale;

    private float startTrackScale_zscale;

    private void Start()
    {
        startTrackScale = remoteControlledOrbEgg.cameraTrackScale;
        startTrackScale_zscale = remoteControlledOrbEgg.cameraTrackExtraScaleZ;
    }

    private void Update()
    {
        float x = fadeOutTrackingTransformX.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x;
        // Local X of 0 or less keeps full tracking, and fadeOutDistance or more leaves half; with
        // the default of 8, X of 4 gives 75%.
        float trackFrac = 1f - Mathf.InverseLerp(0f, fadeOutDistance, x);
        remoteControlledOrbEgg.cameraTrackScale = startTrackScale * (0.5f + 0.5f * trackFrac);
        remoteControlledOrbEgg.cameraTrackExtraScaleZ = startTrackScale_zscale * (0.5f + 0.5f * trackFrac);
    }
}
