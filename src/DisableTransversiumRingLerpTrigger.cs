/*
 * When the player enters, turns off the orb reveal ability's lerp, or turns it on if enableInstead
 * is set.
 */
using UnityEngine;

public class DisableTransversiumRingLerpTrigger : MonoBehaviour
{
    public bool enableInstead;

    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            if(!enableInstead)
                Globals.orbRevealAbility.DisableLerp();
            else
                Globals.orbRevealAbility.EnableLerp();
        }
    }
}
