/*
 * Moves the target to the player's position each frame while the player is inside this object's
 * trigger.
 */
using UnityEngine;

public class FollowPlayerTrigger : MonoBehaviour
{
    public Transform target;

    private bool playerInside;

    /// <summary>
    /// Clearing the flag on disable keeps a re-enabled component from following on a stale value.
    /// </summary>
    private void OnDisable()
    {
        playerInside = false;
    }

    void OnTriggerEnter(Collider collider)
    {
        if (collider == Globals.player.collider)
        {
            playerInside = true;
        }
    }

    void OnTriggerExit(Collider collider)
    {
        if (collider == Globals.player.collider)
        {
            playerInside = false;
        }
    }

    void Update()
    {
        if (playerInside)
        {
            target.position = Globals.player.transform.position;
        }
    }
}
