/*
 * Pauses the OrbBot camera's fade-in while the player's collider is inside this trigger, and
 * resumes it on exit.
 */
using UnityEngine;

public class OrbBotFreezeFadeInTrigger : MonoBehaviour
{
    public OrbBotCameraController orbBotCameraController;

    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            this.orbBotCameraController.FreezeFadeIn();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
        {
            this.orbBotCameraController.UnFreezeFadeIn();
        }
    }
}
