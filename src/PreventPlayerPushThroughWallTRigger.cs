/*
 * While the player is inside this trigger, keeps them on the positive-x side of positiveXTransform
 * by clamping their local x to zero each frame.
 */
using UnityEngine;

public class PreventPlayerPushThroughWallTRigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            this.playerInside = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
        {
            this.playerInside = false;
        }
    }

    private void Update()
    {
        if (this.playerInside)
        {
            // Only local x is clamped; y and z survive the round trip. For example, a local point
            // (-0.3, 1, 2) becomes (0, 1, 2) before being mapped back to world space.
            Vector3 point = this.positiveXTransform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
            if (point.x < 0f)
            {
                point.x = 0f;
            }
            Globals.player.transform.position = this.positiveXTransform.localToWorldMatrix.MultiplyPoint(point);
        }
    }

    public Transform positiveXTransform;

    private bool playerInside;
}
