/*
 * Plays a music cue once while the player is inside this trigger and no warp is active. If the
 * player is found inside past this object's z position first, the cue is marked done without
 * playing.
 */
using UnityEngine;

public class Sun_UniverseBridgeSolvedMusicTrigger : MonoBehaviour
{
    public AudioSourceController audMusicCueOne;

    private bool puzzleSolved1Played;
    private bool playerInside;

    void OnTriggerEnter(Collider other)
    {
        if (Globals.player.collider == other)
        {
            playerInside = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (Globals.player.collider == other)
        {
            playerInside = false;
        }
    }

    void Update()
    {
        if (puzzleSolved1Played == true)
        {
            return;
        }

        // Being beyond the trigger's z is treated as having already passed, so the cue is silently
        // skipped for good.
        if (playerInside == true && Globals.player.transform.position.z > transform.position.z)
        {
            puzzleSolved1Played = true;
            return;
        }

        if (playerInside == true && Globals.warpManager.IsWarpActive() == false)
        {
            Audio.Play(audMusicCueOne, this);
            puzzleSolved1Played = true;
        }
    }
}
