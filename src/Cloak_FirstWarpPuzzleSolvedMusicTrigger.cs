/*
 * Plays a puzzle-solved cue once when the player enters while the transversium orb belongs to a
 * different universe than the current one, then asks AudioGlobals, if present, to duck the music.
 * If the player is already past the trigger in z, it deactivates itself without playing.
 */
using UnityEngine;

public class Cloak_FirstWarpPuzzleSolvedMusicTrigger : MonoBehaviour
{
	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start()
	{
		this.transversiumOrb = this.transversiumOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (this.musicEventPlayed)
		{
			return;
		}
		if (other == Globals.player.collider && this.transversiumOrb.GetParentUniverse() != Globals.warpManager.GetCurrentUniverse())
		{
			// A negative difference means the player's z is greater than the trigger's.
			if (base.transform.position.z - Globals.player.transform.position.z < 0f)
			{
				base.gameObject.SetActive(false);
				return;
			}
			this.musicEventPlayed = true;
			Audio.Play(this.audioSource, this);
			if (AudioGlobals.instance != null)
			{
				AudioGlobals.instance.StartMusicDuckingPuzzleSolved();
			}
		}
	}

	public bool startMusicDuckingEnvelope = true;

	public GuidReference transversiumOrb_ref;

	public AudioSourceController audioSource;

	private Orb transversiumOrb;

	private bool musicEventPlayed;
}
