/*
 * Settles the conflict between stomping a PressurePlateInteractive and picking up or putting down
 * an OrbBot when the player and the bot share this trigger. It tracks the player and one bot,
 * found by its non-trigger collider. Each frame both are inside, it first re-enables pickup,
 * put-down and stomping, then disables exactly one side depending on whether the player is
 * stomping, is in range of the bot, and is facing it. Leaving the trigger restores pickup and
 * put-down, and the bot leaving also restores stomping.
 */
using Gameplay;
using UnityEngine;

public class PressureplateInteractiveVsOrbbotInteractionHandler : MonoBehaviour
{
    private void Start()
    {
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            this.playerInside = true;
            return;
        }
        OrbBot componentInParent = other.GetComponentInParent<OrbBot>();
        if (componentInParent == null)
        {
            return;
        }
        // Trigger colliders of the bot are ignored, so only its solid body marks it as inside.
        if (other.isTrigger)
        {
            return;
        }
        this.orbBot = componentInParent;
        this.botInside = true;
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
        {
            this.playerInside = false;
            // Pickup is re-enabled when the player leaves, but the bot reference stays so that the
            // bot's own exit is still recognised.
            if (this.orbBot != null)
            {
                this.orbBot.orbContainer.disablePickUp = false;
                this.orbBot.orbContainer.disablePutDown = false;
            }
            return;
        }
        // Only a non-trigger collider of the same bot that entered clears the reference, so other
        // bots passing through are ignored.
        if (this.orbBot == null || other.GetComponentInParent<OrbBot>() != this.orbBot)
        {
            return;
        }
        if (other.isTrigger)
        {
            return;
        }
        this.orbBot.orbContainer.disablePickUp = false;
        this.orbBot.orbContainer.disablePutDown = false;
        this.orbBot = null;
        this.botInside = false;
        this.pressurePlateInteractive.SetStompForceDisabled(false);
    }

    private void Update()
    {
        if (this.botInside && this.playerInside)
        {
            // Everything is re-enabled first, so each branch below only has to disable the side
            // that loses this frame.
            this.orbBot.orbContainer.disablePickUp = false;
            this.orbBot.orbContainer.disablePutDown = false;
            this.pressurePlateInteractive.SetStompForceDisabled(false);
            if (Globals.player.IsStomping())
            {
                this.orbBot.orbContainer.disablePickUp = true;
                this.orbBot.orbContainer.disablePutDown = true;
                return;
            }
            if (!this.orbBot.orbContainer.PlayerIsWithinDistance())
            {
                this.orbBot.orbContainer.disablePickUp = true;
                this.orbBot.orbContainer.disablePutDown = true;
                return;
            }
            // When a stompable is available and enabled, facing the bot lets pickup win by
            // disabling the plate's stomp. Not facing it blocks pickup so the stomp can win.
            if (Globals.player.GetStompableCount() > 0 && Globals.player.IsStompableEnabled())
            {
                if (!this.orbBot.IsFacingOrbBot())
                {
                    this.orbBot.orbContainer.disablePickUp = true;
                    this.orbBot.orbContainer.disablePutDown = true;
                    return;
                }
                this.pressurePlateInteractive.SetStompForceDisabled(true);
                return;
            }
            else
            {
                this.orbBot.orbContainer.disablePickUp = false;
                this.orbBot.orbContainer.disablePutDown = false;
            }
        }
    }

    public PressurePlateInteractive pressurePlateInteractive;

    private OrbBot orbBot;

    private bool botInside;

    private bool playerInside;
}
