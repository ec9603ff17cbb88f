/*
 * When the player, carrying an orb with the Cloak ability, enters this trigger while the linked
 * bot's orb container holds an orb, the linked bot camera controller is enabled; other colliders,
 * abilities or an empty bot container do nothing.
 */
using Gameplay;
using UnityEngine;

public class OrbBotCameraEnabler : MonoBehaviour
{
    public OrbBot orbBot;
    public OrbBotCameraController orbBotCameraController;

    private void Start()
    {
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider && Globals.player.GetCarriedOrb() != null)
        {
            if (Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Cloak && orbBot.orbContainer.GetOrb() != null)
            {
                orbBotCameraController.Enable();
            }
        }
    }

    private void Update()
    {
    }
}
