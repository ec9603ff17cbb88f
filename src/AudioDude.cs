/*
 * Connects player audio events to sound controllers that play at the player. Start points each
 * set-up controller at the player's transform and registers one handler per event that plays or
 * stops its sound; footsteps refresh the player's global speed parameters first. OnDestroy removes
 * the handlers registered on this behaviour from the same events.
 */
using UnityEngine;

public class AudioDude : MonoBehaviour {
    /*********************************************************************/
    /***                         PLAYER VARIABLES                      ***/
    /*********************************************************************/
    [Header("Player Audio Events")]

    public AudioSourceController clampsGrab;
    public AudioSourceController clampsGrab_small;
    public AudioSourceController clampsRetract;
    public AudioSourceController orbDropStart;
    public AudioSourceController orbDrop;
    public AudioSourceController orbGrab;
    public AudioSourceController orbInPlace;
    public AudioSourceController stomp;
    public AudioSourceController footstep;
    public AudioSourceController stoppingFootstep;
    public AudioSourceController wingFlutter;
    public AudioSourceController stompSwoosh;
    public AudioSourceController fastWarpJump;
    public AudioEnvelope footstepEnvelope;

    /// <summary>
    /// Cached from Globals.player in Start and used again in OnDestroy to unsubscribe.
    /// </summary>
    private Player player;

    [Space(10)]
    public AudioPlayerGlobalParameters playerGlobalParams;
    public AudioMaterialSelector materialSelector;

	// Use this for initialization
	void Start () {
        player = Globals.player;

        // Set all the transforms
        SetupASC(clampsGrab);
        SetupASC(clampsGrab_small);
        SetupASC(clampsRetract);

        SetupASC(orbDropStart);
        SetupASC(orbDrop);
        SetupASC(orbGrab);
        SetupASC(orbInPlace);

        SetupASC(stomp);
        SetupASC(footstep);

        SetupASC(wingFlutter);
        SetupASC(stompSwoosh);

        // add event handlers
        player.audioClampsGrab.TryAddHandler ((src, evtId) => { Audio.Play(clampsGrab, this); });
        player.audioClampsGrab_small.TryAddHandler ((src, evtId) => { Audio.Play(clampsGrab_small, this); });
        player.audioClampsRetract.TryAddHandler ((src, evtId) => { Audio.Play(clampsRetract, this); });

        player.audioOrbDropStart.TryAddHandler ((src, evtId) => { Audio.Play(orbDropStart, this); });
        player.audioOrbDrop.TryAddHandler ((src, evtId) => { Audio.Play(orbDrop, this); });
        player.audioOrbGrab.TryAddHandler((src, evtId) => { Audio.Play(orbGrab, this); });
        player.audioOrbInPlace.TryAddHandler ((src, evtId) => { Audio.Play(orbInPlace, this); });

        player.audioStomp.TryAddHandler ((src, evtId) => { Audio.Play(stomp, this); });
        player.audioFootstep.TryAddHandler (HandleFootstep);

        // Hover start and stop share wingFlutter, so the flutter runs for as long as the player
        // hovers.
        player.audioHoverStart.TryAddHandler ((src, evtId) => { Audio.Play(wingFlutter, this); });
        player.audioHoverStop.TryAddHandler ((src, evtId) => { Audio.Stop(wingFlutter, this); });
        player.audioStompSwoosh.TryAddHandler ((src, evtId) => { Audio.Play(stompSwoosh, this); });
    }

    /// <summary>
    /// Makes the controller track the player's transform; it reads Globals.player itself, so it
    /// does not depend on the player having been cached.
    /// </summary>
    void SetupASC(AudioSourceController asc) {
        player = Globals.player;
        asc.transformToFollow = player.transform;
    }

    /// <summary>
    /// Updates the delta speed on the global parameters before the footstep is played, so the value
    /// is current when the sound starts.
    /// </summary>
    private void HandleFootstep (Object source, Object evtId) {
        playerGlobalParams.UpdateDeltaSpeed ();
        Audio.Play (footstep, this);
    }

    /// <summary>
    /// Removes the handlers added in Start; this list of events mirrors Start and must be kept in
    /// step with it.
    /// </summary>
    void OnDestroy () {
        player.audioClampsGrab.RemoveAllHandlersOnBehaviour (this);
        player.audioClampsGrab_small.RemoveAllHandlersOnBehaviour (this);
        player.audioClampsRetract.RemoveAllHandlersOnBehaviour (this);

        player.audioOrbDropStart.RemoveAllHandlersOnBehaviour (this);
        player.audioOrbDrop.RemoveAllHandlersOnBehaviour (this);
        player.audioOrbGrab.RemoveAllHandlersOnBehaviour (this);
        player.audioOrbInPlace.RemoveAllHandlersOnBehaviour (this);

        player.audioStomp.RemoveAllHandlersOnBehaviour (this);
        player.audioFootstep.RemoveAllHandlersOnBehaviour (this);

        player.audioHoverStart.RemoveAllHandlersOnBehaviour (this);
        player.audioHoverStop.RemoveAllHandlersOnBehaviour (this);
        player.audioStompSwoosh.RemoveAllHandlersOnBehaviour (this);
    }
}
