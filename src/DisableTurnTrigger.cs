using UnityEngine;

public class DisableTurnTrigger : MonoBehaviour
{
	Collider playerColl;

	// Use this for initialization
	void Start ()
	{
		// The player collider is cached once in Start, so the player must exist by then.
		playerColl = Globals.player.collider;
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	void OnTriggerEnter (Collider coll)
	{
		if (coll == playerColl)
		{
			// Turning is disabled on entry and enabled again on exit.
			Globals.player.DisableTurn();
		}
	}
	void OnTriggerExit (Collider coll)
	{
		if (coll == playerColl)
		{
			Globals.player.EnableTurn();
		}
	}
}
