/*
 * Plays the music cue and ducking once, on the first frame the player is inside this trigger while
 * no warp is active. Because enter and exit keep playerInside current, a cue held back by a warp
 * still plays when the warp ends, provided the player is still inside.
 */
using UnityEngine;

using Gameplay;


public class Tra_UniverseBridgePuzzleSolvedMusicTrigger : MonoBehaviour
{
    private bool puzzleSolved1Played;
    private bool playerInside;

    public AudioSourceController audMusicCueOne;

    private void OnTriggerEnter(Collider other)
    {
        if (Globals.player.collider == other)
            playerInside = true;
    }

    private void OnTriggerExit(Collider other)
    {
        if (Globals.player.collider == other)
            playerInside = false;
    }

    private void Update()
    {
        if (puzzleSolved1Played)
            return;
        
        if (playerInside && !Globals.warpManager.IsWarpActive())
        {
            Audio.Play(audMusicCueOne, this);
            AudioGlobals.instance.StartMusicDuckingPuzzleSolved();
            puzzleSolved1Played = true;
        }
    }
}
