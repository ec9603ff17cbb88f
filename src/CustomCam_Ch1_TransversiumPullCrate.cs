/*
 * While the player carries an orb, pushes the sibling CameraBlendBox's target offset toward its
 * starting offset plus offsetVector, and eases it back when nothing is carried.
 */
using UnityEngine;

public class CustomCam_Ch1_TransversiumPullCrate : MonoBehaviour
{
    public Vector3 offsetVector;

    private CameraBlendBox blendBox;

    private Vector3 startOffset;

    private float extraOffsetFrac;

    private void Start()
    {
        blendBox = GetComponent<CameraBlendBox>();
        // Captured once so the extra offset is added to a fixed base.
        startOffset = blendBox.targetOffset;
    }

    private void Update()
    {
        // The blend moves only while the player moves: speed 3 or more (squared 9) gives the full
        // rate, and standing still freezes it.
        float t = Mathf.InverseLerp(0f, 9f, Globals.player.GetVelocity().sqrMagnitude);
        if (Globals.player.GetCarriedOrb() != null)
        {
            extraOffsetFrac = Mathf.MoveTowards(extraOffsetFrac, 1f, Time.deltaTime * 0.35f * t);
        }
        else
        {
            extraOffsetFrac = Mathf.MoveTowards(extraOffsetFrac, 0f, Time.deltaTime * 0.5f * t);
        }
        blendBox.targetOffset = startOffset + offsetVector * extraOffsetFrac;
    }
}
