/*
 * Each frame, writes the sibling CameraBlendBox's target offset and zoom from the player's
 * position relative to this object and to a zoom pivot.
 */
using UnityEngine;

public class CustomCam_Ch1_BirthArea : MonoBehaviour
{
    public Transform zoomInPivot;

    private CameraBlendBox cameraBox;

    private void Start()
    {
        cameraBox = GetComponent<CameraBlendBox>();
    }

    private void Update()
    {
        float offsetX = 0f;
        float offsetZ = 0f;
        if (Globals.player.transform.position.x < base.transform.position.x)
        {
            // Left of this object, the X offset grows without bound at 0.4 per unit; to the right
            // it is capped at 16 units, so it reaches at most -2.4.
            offsetX = Mathf.Abs(Globals.player.transform.position.x - base.transform.position.x) * 0.4f;
        }
        else
        {
            offsetX = 0f - Mathf.Min(16f, Mathf.Abs(Globals.player.transform.position.x - base.transform.position.x)) * 0.15f;
        }
        if (Globals.player.transform.position.z > base.transform.position.z)
        {
            // The Z offset points back toward this object's Z at 0.15 per unit; the branch below
            // uses 0.25 when the player's Z is at or below it.
            offsetZ = (0f - (Globals.player.transform.position.z - base.transform.position.z)) * 0.15f;
        }
        else
        {
            offsetZ = (0f - (Globals.player.transform.position.z - base.transform.position.z)) * 0.25f;
        }
        Vector3 localPlayerPos = zoomInPivot.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
        // Pivot local X from -30 to 0 maps to 0..1. At 1, the X offset vanishes, the Z offset
        // halves and zoom moves from -0.25 to -0.4.
        float pivotFrac = Mathf.InverseLerp(-30f, 0f, localPlayerPos.x);
        cameraBox.targetOffset = new Vector3(offsetX * (1f - pivotFrac), 0f, offsetZ * (1f - pivotFrac * 0.5f));
        cameraBox.targetZoomOffset = Mathf.Lerp(-0.25f, -0.4f, pivotFrac);
    }
}
