/*
 * Slows the player's stick input while they are inside this trigger, more the further they go
 * along the trigger's local z axis, and optionally less the further they are from a pivot. On exit
 * the slow scale is either kept or reset to full speed.
 */
using UnityEngine;

public class PlayerWalkTrigger : MonoBehaviour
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
        // With allowExit off, playerInside is never cleared, so Update keeps scaling input every
        // frame after the player leaves.
        if (!this.allowExit)
        {
            return;
        }
        if (other == Globals.player.collider)
        {
            this.playerInside = false;
            Vector3 vec = base.transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
            // This is the same 0..1 depth as in UpdateSlowWalkLogic. Leaving past 0.9 keeps the
            // slow scale; leaving anywhere else restores full speed.
            float depth = Mathf.InverseLerp(-0.5f, 0.5f, vec.z);
            if (depth > 0.9f)
            {
                Globals.player.SetStickScale(this.slowWalkScale);
                return;
            }
            Globals.player.SetStickScale(1f);
        }
    }

    private void UpdateSlowWalkLogic()
    {
        Vector3 vec = base.transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
        // A local z of -0.5 maps to 0 and 0.5 maps to 1. For example, z = 0 gives 0.5, which with
        // slowWalkScale 0.4 sets the scale to 0.7.
        float slowFactor = Mathf.InverseLerp(-0.5f, 0.5f, vec.z);
        if (this.useDistanceToThisPivot)
        {
            float pivotDistance = (Globals.player.transform.position - this.useDistanceToThisPivot.position).magnitude;
            // The bounds are passed in reverse so that nearer means stronger. With the defaults 12
            // and 32, a distance of 22 halves the factor and 32 or more cancels it.
            slowFactor *= Mathf.InverseLerp(this.maxDistance, this.minDistance, pivotDistance);
        }
        Globals.player.SetStickScale(Mathf.Lerp(1f, this.slowWalkScale, slowFactor));
    }

    private void Update()
    {
        if (this.playerInside)
        {
            this.UpdateSlowWalkLogic();
        }
    }

    public bool allowExit;

    public Transform useDistanceToThisPivot;

    public float slowWalkScale = 0.4f;

    public float minDistance = 12f;

    public float maxDistance = 32f;

    private bool playerInside;
}
