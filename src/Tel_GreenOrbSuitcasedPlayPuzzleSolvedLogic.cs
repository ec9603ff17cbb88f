/*
 * Plays an audio cue once when the player's collider enters while carrying an orb whose universe
 * is the cloak orb's parent universe. Music ducking starts only if the audio globals instance
 * exists.
 */
using UnityEngine;

public class Tel_GreenOrbSuitcasedPlayPuzzleSolvedLogic : MonoBehaviour
{
	public GuidReference cloakOrb_ref;

	public AudioSourceController audioSource;

	private Orb cloakOrb;

	private bool musicEventPlayed;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start()
	{
		cloakOrb = cloakOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
	}

	private void OnTriggerEnter(Collider other)
	{
		// The double negative means the entering collider must be the player's.
		if (!musicEventPlayed && !(other != Globals.player.collider) && Globals.player.GetCarriedOrb() != null && cloakOrb.GetParentUniverse() == Globals.player.GetCarriedOrb().GetUniverse())
		{
			musicEventPlayed = true;
			Audio.Play(audioSource, this);
			if (AudioGlobals.instance != null)
			{
				AudioGlobals.instance.StartMusicDuckingPuzzleSolved();
			}
		}
	}
}
