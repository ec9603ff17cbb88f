/*
 * When the player enters this trigger, it either clears the fixed zoom on PlayerRunSpeedModifier
 * or sets it to fixedZoomLevel. The setting lasts until another such trigger clears it or a warp
 * begins.
 */
using UnityEngine;

public class SetFixedRunSpeedTrigger : MonoBehaviour
{
    /// <summary>
    /// PlayerRunSpeedModifier reads this as 0 to 3 for faster running and 0 to -1.5 for slower
    /// running.
    /// </summary>
    public float fixedZoomLevel = 0.0f;

    public bool clearFixedSpeed;

    void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            if (clearFixedSpeed)
            {
                Globals.playerRunSpeedModifier.ClearFixedZoom();
            }
            else
            {
                Globals.playerRunSpeedModifier.SetFixedZoom(fixedZoomLevel);
            }
            
        }
    }
}
