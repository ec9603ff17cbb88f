/*
 * Plays a music cue and starts puzzle-solved music ducking the first time the player enters this
 * trigger with the orbs nested in the solved arrangement. Awake defers the component until scenes
 * are loaded, then Start resolves the three orbs, the toggle room and the container from their
 * GUID references.
 */
using UnityEngine;

public class Sun_CannonVsMirrorPuzzleSolvedMusicTrigger : MonoBehaviour
{
    public GuidReference    bulletOrb_ref;
    public GuidReference    transversiumOrb_ref;
    public GuidReference    cloakOrb_ref;
    public GuidReference    toggleRoom_ref;
    public GuidReference    correctOrbContainerInsideTransversiumWorld_ref;
    public WarpPedestal    warpPedestal;
    public AudioSourceController   audMusicCue; 

    Orb                     bulletOrb;
    Orb                     transversiumOrb;
    Orb                     cloakOrb;
    OrbContainer            correctOrbContainerInsideTransversiumWorld;
    ToggleRoomTransformLogic toggleRoom;

    /// <summary>
    /// Set once the cue has played and never cleared, so later entries return at once.
    /// </summary>
    bool puzzleSolvedEventFired = false;


    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        bulletOrb = bulletOrb_ref.gameObject.GetComponent<Orb>();
        transversiumOrb = transversiumOrb_ref.gameObject.GetComponent<Orb>();
        cloakOrb = cloakOrb_ref.gameObject.GetComponent<Orb>();
        toggleRoom = toggleRoom_ref.gameObject.GetComponent<ToggleRoomTransformLogic>();
        correctOrbContainerInsideTransversiumWorld = correctOrbContainerInsideTransversiumWorld_ref.gameObject.GetComponent<OrbContainer>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (puzzleSolvedEventFired)
            return;

        // The chain reads: the player carries the bullet orb, the transversium orb's parent
        // universe is the bullet orb's own universe, and the cloak orb's parent universe is the
        // transversium orb's universe. The warp point must also face east, and the named container
        // inside the transversium world must hold the cloak orb. Any failed test leaves the flag
        // false, so a later entry can still fire.
        if (other == Globals.player.collider &&
            Globals.player.GetCarriedOrb() == bulletOrb &&
            transversiumOrb.GetParentUniverse() == bulletOrb.GetUniverse() &&
            cloakOrb.GetParentUniverse() == transversiumOrb.GetUniverse() &&
            toggleRoom.IsWarpPointToTheEast() &&
            correctOrbContainerInsideTransversiumWorld.GetOrb() == cloakOrb)
            {
                Audio.Play(audMusicCue, this);
                AudioGlobals.instance.StartMusicDuckingPuzzleSolved();
                puzzleSolvedEventFired = true;
            }
    }
}
