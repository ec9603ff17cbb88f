/*
 * Plays a music cue and starts puzzle-solved ducking once, after UniverseBridgeOpened. The check
 * runs in Update while the player is inside and carrying the cloak orb. The current universe's orb
 * must also have the cloak orb's universe as its parent. Enter and exit only track the player's
 * collider, so the cue can fire while the player stands still.
 */
using UnityEngine;

public class Tel_GreenInGreenPuzzleSolvedMusicTrigger_Part2 : MonoBehaviour
{
	public GuidReference cloakOrb_ref;

	public AudioSourceController audMusicCue;

	private Orb cloakOrb;

	private bool universeBridgeOpened;

	private bool puzzleSolvedPart2;

	private bool playerInside;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start()
	{
		cloakOrb = cloakOrb_ref.gameObject.GetComponent<Orb>();
	}

	public void UniverseBridgeOpened()
	{
		universeBridgeOpened = true;
	}

	private void Update()
	{
		if (universeBridgeOpened && !puzzleSolvedPart2 && playerInside && Globals.player.GetCarriedOrb() == cloakOrb && Globals.warpManager.GetCurrentUniverse().GetOrb().GetParentUniverse() == cloakOrb.GetUniverse())
		{
			Audio.Play(audMusicCue, this);
			AudioGlobals.instance.StartMusicDuckingPuzzleSolved();
			// One-shot: later frames skip the check.
			puzzleSolvedPart2 = true;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider)
		{
			playerInside = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other == Globals.player.collider)
		{
			playerInside = false;
		}
	}
}
