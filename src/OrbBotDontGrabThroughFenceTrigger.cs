/*
 * Blocks picking up the bot's orb, and optionally putting it down, while the player stands inside
 * this trigger too close to the fence or on the other side of it from the bot. Update runs every
 * frame while the player is inside. It compares the player's and the bot's positions on one local
 * axis of the fence and writes the result into the bot's orb container flags. A neighbor trigger
 * can force the block as well. Leaving the trigger clears the flags, and a linked pressure plate
 * can switch the trigger off for good.
 */
using Gameplay;
using UnityEngine;

public class OrbBotDontGrabThroughFenceTrigger : MonoBehaviour
{
    public enum Axis
    {
        xAxis,
        zAxis
    }

    public OrbBot orbBot;
    public Transform fenceTransform;
    /// <summary>
    /// When set, the fence only blocks while the player or the bot holds a Transversium orb.
    /// </summary>
    public bool fenceIsTransversium;
    /// <summary>
    /// Optional second trigger; if the player is inside it and its own test blocks, this trigger
    /// blocks too.
    /// </summary>
    public OrbBotDontGrabThroughFenceTrigger neighborTrigger;
    /// <summary>
    /// Neighbor triggers only answer queries from another trigger and never change the container
    /// flags themselves.
    /// </summary>
    public bool iAmANeighborTRigger;
    public PressurePlateInteractive pressurePlateInteractiveToDisableTrigger;
    /// <summary>
    /// When set, disablePutDown is kept equal to disablePickUp wherever this class writes the
    /// flags.
    /// </summary>
    public bool toggleDisablePutDown;
    public Axis axisToUse = Axis.zAxis;
    private bool playerInsideTrigger;
    /// <summary>
    /// Set once by DisableTrigger and never cleared, so Update stops writing flags from then on.
    /// </summary>
    private bool triggerIsDisabled;

    private void Start()
    {
        // The bool cast is Unity's object existence check; without a plate the trigger stays
        // active permanently.
        if ((bool)pressurePlateInteractiveToDisableTrigger)
        {
            pressurePlateInteractiveToDisableTrigger.plateDown += DisableTrigger;
        }
    }

    public bool IsPlayerInsideTrigger()
    {
        return playerInsideTrigger;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            playerInsideTrigger = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
        {
            playerInsideTrigger = false;
            // Clearing is skipped under the same conditions that stop Update from writing the
            // flags.
            if (!iAmANeighborTRigger && !orbBot.IsInGoToReceiverState() && !orbBot.OrbBotIsAttachedToReceiver())
            {
                orbBot.orbContainer.disablePickUp = false;
                if (toggleDisablePutDown)
                {
                    orbBot.orbContainer.disablePutDown = false;
                }
            }
        }
    }

    public void DisableTrigger()
    {
        // Runs once. If the player is inside, the flags are released now because Update will no
        // longer manage them.
        if (!triggerIsDisabled)
        {
            if (playerInsideTrigger)
            {
                orbBot.orbContainer.disablePickUp = false;
                if (toggleDisablePutDown)
                {
                    orbBot.orbContainer.disablePutDown = false;
                }
            }
            triggerIsDisabled = true;
        }
    }

    public bool ShouldPickupBeDisabled()
    {
        // Positions are taken in the fence's local space, so the sign on the chosen axis shows
        // which side each one is on; z is computed first and replaced for xAxis.
        float playerSide = fenceTransform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).z;
        float botSide = fenceTransform.worldToLocalMatrix.MultiplyPoint(orbBot.transform.position).z;
        if (axisToUse == Axis.xAxis)
        {
            playerSide = fenceTransform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x;
            botSide = fenceTransform.worldToLocalMatrix.MultiplyPoint(orbBot.transform.position).x;
        }
        bool fenceApplies = true;
        if (fenceIsTransversium)
        {
            fenceApplies = (Globals.player.GetCarriedOrb() != null && Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Transversium) || (orbBot.orbContainer.GetOrb() != null && orbBot.orbContainer.GetOrb().orbAbility == OrbAbility.OrbAbilityTypes.Transversium);
        }
        // A fixed 0.33 is divided by the fence's x scale; for example, with localScale.x 1.5 the
        // edge band is 0.22 local units.
        float edgeDistance = 0.33f / fenceTransform.localScale.x;
        // With scale 1: player at 0.1 and bot at 3 blocks (inside the band); player at -2 and bot
        // at 3 blocks (signs differ); player at 2 and bot at 3 allows. Mathf.Sign returns 1 for
        // zero.
        if ((Mathf.Abs(playerSide) < edgeDistance || !(Mathf.Sign(botSide) == Mathf.Sign(playerSide))) && fenceApplies)
        {
            return true;
        }
        return false;
    }

    private void Update()
    {
        // Nothing is written while the player is outside, so the flags keep their last value until
        // OnTriggerExit or DisableTrigger clears them.
        if (!triggerIsDisabled && !iAmANeighborTRigger && !orbBot.IsInGoToReceiverState() && !orbBot.OrbBotIsAttachedToReceiver())
        {
            if (playerInsideTrigger)
            {
                if (ShouldPickupBeDisabled() || (neighborTrigger != null && neighborTrigger.IsPlayerInsideTrigger() && neighborTrigger.ShouldPickupBeDisabled()))
                {
                    orbBot.orbContainer.disablePickUp = true;
                    if (toggleDisablePutDown)
                    {
                        orbBot.orbContainer.disablePutDown = true;
                    }
                }
                else
                {
                    orbBot.orbContainer.disablePickUp = false;
                    if (toggleDisablePutDown)
                    {
                        orbBot.orbContainer.disablePutDown = false;
                    }
                }
            }
        }
    }
}
