/*
 * Plays a music cue and starts puzzle-solved music ducking the first time the player enters this
 * trigger with the puzzle in its solved layout. In that layout the cannon container holds any orb,
 * the cloak orb sits in the chosen container, and the toggle room's warp point faces west. Awake
 * defers the component until scenes are loaded, then Start resolves the orb, container and room
 * from their GUID references.
 */
using UnityEngine;

public class Sun_BulletDelayIntroPuzzleSolvedMusicTrigger : MonoBehaviour
{
    public OrbContainer     cannonContainer;
    public GuidReference    cloakOrb_ref;
    public GuidReference    correctOrbContainer_ref;
    public GuidReference    toggleRoom_ref;
    public AudioSourceController   audMusicCue; 

    Orb                     cloakOrb;
    ToggleRoomTransformLogic  toggleRoom;
    OrbContainer            correctOrbContainer;

    /// <summary>
    /// Set after the cue plays and never cleared, so the cue fires at most once.
    /// </summary>
    bool puzzleSolvedMusicPlayed = false;


    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        cloakOrb = cloakOrb_ref.gameObject.GetComponent<Orb>();
        correctOrbContainer = correctOrbContainer_ref.gameObject.GetComponent<OrbContainer>();
        toggleRoom = toggleRoom_ref.gameObject.GetComponent<ToggleRoomTransformLogic>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (puzzleSolvedMusicPlayed)
            return;

        // The conditions are tested left to right, so a collider that is not the player's stops at
        // the first test.
        if (other == Globals.player.collider &&
            cannonContainer.GetOrb() != null &&
            cloakOrb.GetCurrentOrbContainer() == correctOrbContainer &&
            toggleRoom.IsWarpPointToTheWest())
        {
            Audio.Play(audMusicCue, this);
            AudioGlobals.instance.StartMusicDuckingPuzzleSolved();
            puzzleSolvedMusicPlayed = true;
        }
    }
}
