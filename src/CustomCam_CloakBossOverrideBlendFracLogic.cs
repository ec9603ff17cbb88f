/*
 * Sets a blend box's override weight from how far the player has moved along a transform's Z axis.
 * Lingering beyond 17 units raises it to full weight, and during a warp the weight is forced to
 * zero.
 */
using UnityEngine;

public class CustomCam_CloakBossOverrideBlendFracLogic : MonoBehaviour
{
    public CameraBlendBox cameraBlendBox;

    public float fracSpeed = 0.2f;

    public Transform blendTransformZ;

    private float frac;

    private float targetFrac;

    private float timedFrac;

    private void Update()
    {
        float z = blendTransformZ.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).z;
        // Local Z from 0 to 17 maps to a target weight of at most 0.6.
        float b = Mathf.InverseLerp(0f, 17f, z) * 0.6f;
        if (z > 17f)
        {
            // Beyond 17, timedFrac rises to 1 over 5 seconds, and its smoothstep lifts the weight
            // to 1.
            timedFrac = Mathf.MoveTowards(timedFrac, 1f, Time.deltaTime * 0.2f);
        }
        else
        {
            timedFrac = Mathf.MoveTowards(timedFrac, 0f, Time.deltaTime * 0.2f);
        }
        targetFrac = Mathf.MoveTowards(targetFrac, b, Time.deltaTime * fracSpeed);
        // The MoveTowards step followed by a per-frame Lerp gives a doubly smoothed approach.
        frac = Mathf.Lerp(frac, targetFrac, Time.deltaTime * fracSpeed);
        float weight = Mathf.Lerp(frac, 1f, Mathf.SmoothStep(0f, 1f, timedFrac));
        // During a warp the weight drops to 0 at once, and the smoothed values restart from zero;
        // timedFrac keeps its value.
        if (Globals.warpManager.IsWarpActive())
        {
            frac = 0f;
            targetFrac = 0f;
            weight = 0f;
        }
        cameraBlendBox.SetOverrideBlendWeight(weight);
    }
}
