/*
 * Tracks, in one static list shared by every instance, which of these triggers hold the player
 * collider, so IsInsideBlinkTrigger reports whether the player is inside at least one. Enter skips
 * duplicates, and exit or destruction removes the entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class KeyBlinkTrigger : MonoBehaviour
{
    public static bool IsInsideBlinkTrigger()
    {
        return insideBlinkTriggers.Count > 0 ? true : false;
    }

    void OnDestroy()
    {
        if (insideBlinkTriggers.Contains(this))
            insideBlinkTriggers.Remove(this);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
            if (!insideBlinkTriggers.Contains(this))
                insideBlinkTriggers.Add(this);
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
            insideBlinkTriggers.Remove(this);
    }

    static List<KeyBlinkTrigger> insideBlinkTriggers = new List<KeyBlinkTrigger>(); 
}
