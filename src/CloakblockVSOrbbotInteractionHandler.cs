/*
 * Decides, each frame while both the player and an OrbBot are inside this trigger, whether the
 * bot's orb container allows pick-up and put-down, and whether the linked cloak block has its
 * stomp force-disabled. The trigger callbacks track the player by collider identity. They track
 * the bot by counting its non-trigger colliders, so a bot with several colliders counts as gone
 * only when its last one leaves. When either one leaves, the container flags are re-enabled unless
 * the bot's lid state is true.
 */
using Gameplay;
using UnityEngine;

public class CloakblockVSOrbbotInteractionHandler : MonoBehaviour
{
	public CloakToggleObject cloakBlock;

	private OrbBot orbBot;

	private int botColliderCount;

	private bool botInside;

	private bool playerInside;

	private void Start()
	{
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider) {
			playerInside = true;
			return;
		}
		OrbBot componentInParent = other.GetComponentInParent<OrbBot>();
		// Only solid colliders of a bot count; its trigger colliders are ignored.
		if (!(componentInParent == null) && !other.isTrigger) {
			// A different bot entering restarts the count, so only the latest bot is tracked: with
			// bot A's two colliders inside, bot B entering sets the count to 1 for B.
			if (componentInParent != orbBot) {
				botColliderCount = 0;
			}
			orbBot = componentInParent;
			botColliderCount++;
			botInside = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other == Globals.player.collider) {
			playerInside = false;
			if (orbBot != null && !orbBot.GetLidState()) {
				orbBot.orbContainer.disablePickUp = false;
				orbBot.orbContainer.disablePutDown = false;
			}
		} else {
			OrbBot componentInParent = other.GetComponentInParent<OrbBot>();
			// Counts down only for the tracked bot; if three of its colliders are inside, the
			// third exit brings the count to 0 and releases it.
			if (!(componentInParent == null) && !other.isTrigger && componentInParent == orbBot && --botColliderCount <= 0) {
				if (!orbBot.GetLidState()) {
					orbBot.orbContainer.disablePickUp = false;
					orbBot.orbContainer.disablePutDown = false;
				}
				orbBot = null;
				botInside = false;
				cloakBlock.SetStompForceDisabled(disable: false);
			}
		}
	}

	private void Update()
	{
		if (!botInside || !playerInside || orbBot.GetLidState()) {
			return;
		}
		// Everything starts enabled, so each branch below only sets what it blocks.
		orbBot.orbContainer.disablePickUp = false;
		orbBot.orbContainer.disablePutDown = false;
		cloakBlock.SetStompForceDisabled(disable: false);
		if (Globals.player.IsStomping()) {
			orbBot.orbContainer.disablePickUp = true;
			orbBot.orbContainer.disablePutDown = true;
		} else if (!orbBot.orbContainer.PlayerIsWithinDistance()) {
			orbBot.orbContainer.disablePickUp = true;
			orbBot.orbContainer.disablePutDown = true;
		} else if (cloakBlock.IsLiftingPlayer()) {
			orbBot.orbContainer.disablePickUp = true;
			orbBot.orbContainer.disablePutDown = true;
		} else if (Globals.player.GetStompableCount() > 0 && Globals.player.IsStompableEnabled() && Globals.player.GetCarriedOrb() != null && Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Cloak) {
			if (orbBot.orbContainer.GetOrb()) {
				orbBot.orbContainer.disablePickUp = true;
				orbBot.orbContainer.disablePutDown = true;
			} else if (!orbBot.IsFacingOrbBot()) {
				orbBot.orbContainer.disablePickUp = true;
				orbBot.orbContainer.disablePutDown = true;
			} else {
				cloakBlock.SetStompForceDisabled(disable: true);
			}
		} else {
			orbBot.orbContainer.disablePickUp = false;
			orbBot.orbContainer.disablePutDown = false;
		}
	}
}
