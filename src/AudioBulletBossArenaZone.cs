/*
 * Plays an ambience attenuation snapshot while the player is inside this trigger and the fight has
 * started, and stops it when either condition ends. Trigger enter and exit and
 * SetFightStartedState each update one flag and then call HandleSnapshotState. That method checks
 * isSnapshotActive, so the snapshot is started or stopped only on a real change.
 */
using UnityEngine;
using FMODUnity;

public class AudioBulletBossArenaZone : MonoBehaviour
{
    public AudioSourceController snapshotAmbienceAtten;
    
    private bool isSnapshotActive;

    public bool hasFightStarted;
    private bool playerIsInside;

    /// <summary>
    /// Copies isSnapshotActive whenever it changes, so the current state shows in the inspector.
    /// </summary>
    public bool debugSnapshotState;

    void OnTriggerEnter(Collider other)
    {
        // Only the player's own collider counts; other bodies entering the trigger change nothing.
        if(other == Globals.player.collider)
        {
            playerIsInside = true;
            HandleSnapshotState();
        }

    }

    void OnTriggerExit(Collider other)
    {
        if(other == Globals.player.collider)
        {
            playerIsInside = false;
            HandleSnapshotState();
        }

    }

    public void SetFightStartedState(bool state)
    {
        hasFightStarted = state;
        HandleSnapshotState();
    }

    private void HandleSnapshotState()
    {
        if(hasFightStarted && playerIsInside)
        {
            if(!this.isSnapshotActive)
            {
                Audio.Play(this.snapshotAmbienceAtten, this);
                this.isSnapshotActive = true;
                this.debugSnapshotState = this.isSnapshotActive;
            }
        } else if(this.isSnapshotActive){
            Audio.Stop(this.snapshotAmbienceAtten, this);
            this.isSnapshotActive = false;
            this.debugSnapshotState = this.isSnapshotActive;
        }
    }
}
