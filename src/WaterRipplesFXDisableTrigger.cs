/*
 * Adds and removes one count on the global ripple effect's disable counter when the player's
 * collider enters and leaves, so overlapping triggers nest.
 */
using UnityEngine;

public class WaterRipplesFXDisableTrigger : MonoBehaviour
{
	private bool playerInside;

	private void Start()
	{
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider)
		{
			playerInside = true;
			Globals.waterRipplesFx.AddInsideDisableTrigger();
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other == Globals.player.collider)
		{
			playerInside = false;
			Globals.waterRipplesFx.RemoveInsideDisableTrigger();
		}
	}
}
