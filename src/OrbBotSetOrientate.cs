/*
 * Arms when the player enters while jumping and carrying an orb. On the first frame after that
 * when the player no longer carries an orb, it orients the bot and disables the container's pickup
 * for just over 1 s. Leaving the trigger disarms it.
 */
using Gameplay;
using UnityEngine;

public class OrbBotSetOrientate : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider && Globals.player.PlayerIsJumping && Globals.player.GetCarriedOrb() != null)
		{
			this.insideTrigger = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other == Globals.player.collider)
		{
			this.insideTrigger = false;
		}
	}

	private void Update()
	{
		if (this.orbBotPickUpDisabled)
		{
			this.orbBotPickUpTimer += Time.deltaTime;
			// The comparison is strictly greater than 1, so pickup returns on the first frame
			// after a full second.
			if (this.orbBotPickUpTimer > 1f)
			{
				this.orbBot.orbContainer.disablePickUp = false;
				this.orbBotPickUpDisabled = false;
			}
		}
		if (this.insideTrigger && Globals.player.GetCarriedOrb() == null)
		{
			this.orbBot.SetOrientate(true);
			this.insideTrigger = false;
			this.orbBotPickUpDisabled = true;
			this.orbBotPickUpTimer = 0f;
			this.orbBot.orbContainer.disablePickUp = true;
		}
	}

	public OrbBot orbBot;

	private bool insideTrigger;

	private bool orbBotPickUpDisabled;

	private float orbBotPickUpTimer;
}
