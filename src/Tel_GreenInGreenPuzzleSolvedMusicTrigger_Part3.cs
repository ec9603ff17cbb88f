/*
 * Fires a UniverseEvent music cue once after UniverseBridgeOpened, checked in Update while the
 * player is inside the trigger. The cloak orb's parent universe must equal its own universe. The
 * current universe's orb must also have the cloak orb's universe as its parent. Unlike part 2,
 * what the player carries is not checked.
 */
using UnityEngine;

public class Tel_GreenInGreenPuzzleSolvedMusicTrigger_Part3 : MonoBehaviour
{
	public GuidReference cloakOrb_ref;

	public UniverseEvent evtMusicCue;

	private Orb cloakOrb;

	private bool universeBridgeOpened;

	private bool puzzleSolvedPart3;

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
		if (universeBridgeOpened && !puzzleSolvedPart3 && playerInside && cloakOrb.GetParentUniverse() == cloakOrb.GetUniverse() && Globals.warpManager.GetCurrentUniverse().GetOrb().GetParentUniverse() == cloakOrb.GetUniverse())
		{
			UniverseEvent.Trigger(evtMusicCue, this, "evtMusicCue");
			// One-shot: later frames skip the check.
			puzzleSolvedPart3 = true;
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
