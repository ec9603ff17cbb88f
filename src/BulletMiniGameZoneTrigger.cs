/*
 * Sets the bullet ability's mini-game-zone flag while the player's collider is inside this
 * trigger, and clears it on exit; other colliders are ignored.
 */
using UnityEngine;

public class BulletMiniGameZoneTrigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            Globals.bulletAbility.SetWithinBulletBulletMiniGameZone(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
        {
            Globals.bulletAbility.SetWithinBulletBulletMiniGameZone(false);
        }
    }
}
