/*
 * Records whether the player's collider is inside this trigger and, on each enter or exit, asks
 * the assigned toggle to recompute its target's active state.
 */
using UnityEngine;

public class AudioMultiTriggersZone : MonoBehaviour
{
  // Publics
  [HideInInspector]
  public bool isPlayerInside = false;

  // Privates
  AudioMultiTriggersToggle toggle;

  void OnTriggerEnter(Collider other)
  {
    if (other == Globals.player.collider)
    {
      isPlayerInside = true;
      toggle.ValidateTriggers();
    }
  }

  void OnTriggerExit(Collider other)
  {
    if (other == Globals.player.collider)
    {
      isPlayerInside = false;
      toggle.ValidateTriggers();
    }
  }

  public void SetToggleController(AudioMultiTriggersToggle toggleController)
  {
    toggle = toggleController;
  }
}
