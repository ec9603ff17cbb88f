/*
 * Temporarily forces the bot's container minimumYDist to 1 while the player is inside this trigger
 * and more than 1.35 units above or below the bot. Otherwise it restores the value captured from
 * the container. Leaving the trigger also restores that value and clears forceMinimumYEqualOne.
 */
using Gameplay;
using UnityEngine;

public class OrbBotForcePickupDistance1Trigger : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider)
		{
			this.playerInsideTrigger = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other == Globals.player.collider)
		{
			this.playerInsideTrigger = false;
			this.orbBot.forceMinimumYEqualOne = false;
			this.orbBot.orbContainer.minimumYDist = this.minimumYDist_start;
		}
	}

	private void Update()
	{
		// The starting value is captured on the first frame the container exists, not in Start,
		// because the container may be assigned later.
		if (!this.initialized && this.orbBot.orbContainer != null)
		{
			this.initialized = true;
			this.minimumYDist_start = this.orbBot.orbContainer.minimumYDist;
		}
		if (this.playerInsideTrigger)
		{
			// For example, a height difference of 2 units forces minimumYDist to 1, and a
			// difference of 1 unit restores the captured value.
			if (Mathf.Abs(Globals.player.transform.position.y - this.orbBot.transform.position.y) > 1.35f)
			{
				this.orbBot.forceMinimumYEqualOne = true;
				this.orbBot.orbContainer.minimumYDist = 1f;
				return;
			}
			this.orbBot.forceMinimumYEqualOne = false;
			this.orbBot.orbContainer.minimumYDist = this.minimumYDist_start;
		}
	}

	public OrbBot orbBot;

	private bool playerInsideTrigger;

	private float minimumYDist_start;

	private bool initialized;
}
