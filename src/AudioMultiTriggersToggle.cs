using UnityEngine;

public class AudioMultiTriggersToggle : MonoBehaviour
{
  // Public members
  public AudioMultiTriggersZone[] triggerZones;
  public GameObject targetObject;

  void Start()
  {
    Init();
  }

  public void Init()
  {
    // Set the Toggle Controller in each zones
    foreach (AudioMultiTriggersZone zone in triggerZones)
    {
      zone.SetToggleController(this);
    }
  }

  /// <summary>
  /// Activates the target while the player is inside any zone, so overlapping zones do not switch
  /// it off when one is left.
  /// </summary>
  public void ValidateTriggers()
  {
    bool shouldTrigger = false;

    // Check current state of trigger zone
    for (int i = 0; i < triggerZones.Length; ++i)
    {
      if (triggerZones[i].isPlayerInside)
      {
        shouldTrigger = true;
        break;
      }
    }

    // Enable/disable target object depending on result
    targetObject.SetActive(shouldTrigger);
  }
}
