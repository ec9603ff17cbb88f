/*
 * Plays a one-time "puzzle solved" music cue. Before it can play, the player must enter this
 * object's own trigger while a key follows them. Later, the player must enter the separate
 * playSoundTrigger while that key's parent universe is the cloak world. At that moment the player
 * must also carry either the cloak orb, or the transversium orb with the cloak orb placed in the
 * universe it holds. OnTriggerEnter records the key, and the subscribed handler checks the rest.
 * Both flags only ever go from false to true, so each step happens once.
 */
using UnityEngine;

using Gameplay;


public class Teleport_KeyStashedSolvedAudioLogic : MonoBehaviour
{
    public GuidReference cloakOrb_ref;
    public GuidReference transversiumOrb_ref;
    public GuidReference cloakWorldUniverse_ref;
    public GuidReference cloakWorldHintToKeyStashTRigger_ref;

    public WarpPedestal warpPedestalEast;

    public AudioSourceController audMusicCue;

    public CollisionEvents playSoundTrigger;

    private Orb cloakOrb;
    private Orb transversiumOrb;

    private Universe cloakWorldUniverse;
    private Key key;

    private bool musicEventPlayed;
    private bool keyHasBeenUnlockedFromHive;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        cloakWorldUniverse = cloakWorldUniverse_ref.gameObject.GetComponent<Universe>();

        playSoundTrigger.OnTriggerEnterEvent += PlaySoundTrigger_OnTriggerEnterEvent;

        cloakOrb = cloakOrb_ref.gameObject.GetComponent<Orb>();
        transversiumOrb = transversiumOrb_ref.gameObject.GetComponent<Orb>();
    }

    private void PlaySoundTrigger_OnTriggerEnterEvent(Collider coll)
    {
        if (musicEventPlayed)
            return;
        
        // key is assigned only where this flag is set, so this guard keeps key non-null before
        // GetParentUniverse is called on it.
        if (keyHasBeenUnlockedFromHive)
        {
            if (key.GetParentUniverse() == cloakWorldUniverse)
            {
                // The transversium orb counts only when the cloak orb's parent universe is the
                // universe that the transversium orb itself holds.
                if (Globals.player.GetCarriedOrb() == cloakOrb ||
                    (Globals.player.GetCarriedOrb() == transversiumOrb &&
                        cloakOrb.GetParentUniverse() == transversiumOrb.GetUniverse()))
                {
                    Audio.Play(audMusicCue, this);
                    if (AudioGlobals.instance != null) AudioGlobals.instance.StartMusicDuckingPuzzleSolved();
                    // Once set, every later trigger entry returns at the top, so the cue and the
                    // ducking never repeat.
                    musicEventPlayed = true;

                    // The hint trigger that points toward the key stash is switched off once the
                    // cue has played.
                    if (cloakWorldHintToKeyStashTRigger_ref.gameObject != null)
                        cloakWorldHintToKeyStashTRigger_ref.gameObject.SetActive(false);
                }
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the first entry with a following key is recorded, so the stored key never changes
        // afterwards.
        if (keyHasBeenUnlockedFromHive)
            return;

        if (other == Globals.player.collider)
        {
            if (Globals.player.GetKeyFollowingPlayer() != null)
            {
                keyHasBeenUnlockedFromHive = true;
                key = Globals.player.GetKeyFollowingPlayer();
            }
        }
    }
}
