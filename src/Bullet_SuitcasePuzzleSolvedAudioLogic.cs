/*
 * Plays a music cue and starts puzzle-solved music ducking, once, when the player enters this
 * trigger carrying the transversium orb while none of the listed containers holds an orb.
 */
using UnityEngine;

public class Bullet_SuitcasePuzzleSolvedAudioLogic : MonoBehaviour
{
    public GuidReference transversiumOrb_ref;
    public OrbContainer[] orbContainersToTheLeft;
    public AudioSourceController audMusicCue;


    Orb transversiumOrb;
    bool audioEventFired;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }
    void Start()
    {
        transversiumOrb = transversiumOrb_ref.gameObject.GetComponent<Orb>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (audioEventFired) return;
        if (other == Globals.player.collider)
        {
            if (Globals.player.GetCarriedOrb() == transversiumOrb)
            {
                bool isEmpty = true;
                // An empty container list counts as all empty, so only the carried orb is checked.
                for (int i = 0; i < orbContainersToTheLeft.Length; i++)
                {
                    if (orbContainersToTheLeft[i].GetOrb() != null)
                        isEmpty = false;
                }

                if (isEmpty)
                {
                    Audio.Play(audMusicCue, this);
                    AudioGlobals.instance.StartMusicDuckingPuzzleSolved();



                    audioEventFired = true;
                }
            }
        }
    }

}
