/*
 * Plays a music cue once, one second after the player enters this trigger while the transversium
 * orb sits in the referenced orb switch and a key is following the player.
 */
using UnityEngine;

public class Bullet_KeyKillerWarpPuzzleSolvedMusicEvent : MonoBehaviour
{
    public AudioSourceController audMusicCueOne;

    public GuidReference transversiumOrb_ref;
    public GuidReference orbSwitch_ref;
    Orb transversiumOrb;
    OrbSwitch orbSwitch;
    bool eventPlayed;
    bool playEventStarted;
    float timer;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }
    void Start()
    {
        transversiumOrb = transversiumOrb_ref.gameObject.GetComponent<Orb>();
        // If the switch reference doesn't resolve, orbSwitch stays null, both the trigger and
        // Update exit early, and the cue never plays.
        if (orbSwitch_ref.gameObject)
            orbSwitch = orbSwitch_ref.gameObject.GetComponent<OrbSwitch>();
        else
            orbSwitch = null;
    }

    void OnTriggerEnter(Collider other)
    {
        if (eventPlayed || orbSwitch == null) return;

        if (Globals.player.collider == other)
        {
            // The conditions are checked only on entry. Once playEventStarted latches, the cue
            // plays even if the orb or the key changes during the one-second wait.
            if (playEventStarted == false && orbSwitch.GetOrbInSwitch() == transversiumOrb && Globals.player.GetKeyFollowingPlayer() != null)
                playEventStarted = true;
        }
    }

    void Update()
    {
        if (eventPlayed || orbSwitch == null) return;

        if (eventPlayed == false)
        {
            if (playEventStarted)
            {
                timer += Time.deltaTime;
                if (timer > 1)
                {
                    Audio.Play(audMusicCueOne, this);
                    eventPlayed = true;
                }
            }
        }
    }
}
