/*
 * When the player's collider enters this trigger, calls ClearAllStompables(0) on the player.
 */
using UnityEngine;

public class ClearAllStompables : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider) Globals.player.ClearAllStompables(0);
    }
}
