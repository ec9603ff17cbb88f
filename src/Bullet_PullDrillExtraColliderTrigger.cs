/*
 * Enables an invisible collider when the player enters carrying an orb. It is disabled whenever
 * the player leaves, whether or not an orb is carried.
 */
using UnityEngine;

public class Bullet_PullDrillExtraColliderTrigger : MonoBehaviour
{
    public Collider theInvisibleCollider;

    void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            if (Globals.player.GetCarriedOrb() != null)
                theInvisibleCollider.enabled = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
            theInvisibleCollider.enabled = false;
    }
}
