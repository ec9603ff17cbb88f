/*
 * Plays a one-time music cue and puzzle-solved music ducking when the player is inside this
 * trigger, carrying the cloak orb, with the four orbs nested in a chain. Awake defers the
 * component through SceneActivator, and Start resolves the four GUID references to Orb components.
 * Once the cue fires, a flag stops all further checks.
 */
using UnityEngine;

public class Sun_StartSeedSolvedMusicTrigger : MonoBehaviour
{
    public GuidReference cloakOrb_ref;
    public GuidReference teleportOrb_ref;
    public GuidReference bulletOrb_ref;
    public GuidReference transversiumOrb_ref;
    public AudioSourceController audMusicCue;

    private Orb cloakOrb;
    private Orb teleportOrb;
    private Orb bulletOrb;
    private Orb transversiumOrb;
    private bool playerInside;
    private bool starSeedSolvedMusicEventPlayed;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        cloakOrb = cloakOrb_ref.gameObject.GetComponent<Orb>();
        teleportOrb = teleportOrb_ref.gameObject.GetComponent<Orb>();
        bulletOrb = bulletOrb_ref.gameObject.GetComponent<Orb>();
        transversiumOrb = transversiumOrb_ref.gameObject.GetComponent<Orb>();
    }

    void Update()
    {
        if (starSeedSolvedMusicEventPlayed == true)
        {
            return;
        }

        if (playerInside == true && Globals.player.GetCarriedOrb() == cloakOrb)
        {
            // The chain holds when each orb's parent universe is the universe of the orb before
            // it: teleport sits in cloak, bullet in teleport, transversium in bullet.
            if (teleportOrb.GetParentUniverse() == cloakOrb.GetUniverse() && bulletOrb.GetParentUniverse() == teleportOrb.GetUniverse() && transversiumOrb.GetParentUniverse() == bulletOrb.GetUniverse())
            {
                Audio.Play(audMusicCue, this);
                AudioGlobals.instance.StartMusicDuckingPuzzleSolved();
                starSeedSolvedMusicEventPlayed = true;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Only the player's own collider counts.
        if (other == Globals.player.collider)
        {
            playerInside = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
        {
            playerInside = false;
        }
    }
}
