/*
 * Plays a music cue and starts puzzle-solved ducking the first time something enters the trigger
 * after UniverseBridgeOpened has been called. The player must be carrying an orb whose universe is
 * the cloak orb's parent universe.
 */
using UnityEngine;

public class Tel_GreenInGreenPuzzleSolvedMusicTrigger : MonoBehaviour
{
	public GuidReference cloakOrb_ref;

	public AudioSourceController audMusicCue;

	private Orb cloakOrb;

	private bool universeBridgeOpened;

	private bool puzzleSolvedPart1;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	public void UniverseBridgeOpened()
	{
		universeBridgeOpened = true;
	}

	private void Start()
	{
		cloakOrb = cloakOrb_ref.gameObject.GetComponent<Orb>();
	}

	private void OnTriggerEnter(Collider other)
	{
		// Any collider entering counts; nothing happens while the player carries no orb.
		if (universeBridgeOpened && !puzzleSolvedPart1 && Globals.player.GetCarriedOrb() != null && cloakOrb.GetParentUniverse() == Globals.player.GetCarriedOrb().GetUniverse())
		{
			Audio.Play(audMusicCue, this);
			AudioGlobals.instance.StartMusicDuckingPuzzleSolved();
			// Makes the cue one-shot; it cannot replay after this.
			puzzleSolvedPart1 = true;
		}
	}
}
