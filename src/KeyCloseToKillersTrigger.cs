/*
 * Makes a key inside this trigger blink as a warning near killers. Each frame Update finds the
 * squared distance to the nearest listed killer that is ready to alert, or any killer with
 * alwaysBlinkInTrigger set. Blinking starts within alertDistance and stops past a wider margin,
 * and it speeds up as that distance shrinks. Leaving the trigger always stops the blinking and
 * forgets the key.
 */
using UnityEngine;
using System.Collections.Generic;

public class KeyCloseToKillersTrigger : MonoBehaviour
{
    public List<KeyKiller> killers;
    public bool alwaysBlinkInTrigger;

    private bool keyInsideTrigger;

    public float alertDistance = 12F;

    private Key key;
    private void OnTriggerEnter(Collider other)
    {
        Key key = other.GetComponent<Key>();
        if (key != null)
        {
            this.key = key;
            keyInsideTrigger = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        Key key = other.GetComponent<Key>();
        if (key != null)
        {
            key.StopAlertBlinking();
            this.key = null;
            keyInsideTrigger = false;
        }
    }

    private void Update()
    {
        if (key == null) return;

        // Getting the key's closest killer (via squaredMagnitudes)
        float closestKillerSquaredMagnitudeDist = float.MaxValue;
        for (int k_i = 0; k_i < killers.Count; k_i++)
        {
            if (alwaysBlinkInTrigger == true || killers[k_i].ReadyToAlertKey())
            {
                Vector3 vec = (key.transform.position) - (killers[k_i].trigger.transform.position);
                // If too high, set it super high
                if (Mathf.Abs(vec.y) > 2F)
                    vec.y = 100;
                float sqrDist = vec.sqrMagnitude;
                if (sqrDist < closestKillerSquaredMagnitudeDist)
                    closestKillerSquaredMagnitudeDist = sqrDist;
            }
        }

        // With alertDistance 12, blinking starts below 144 squared (12 units) and stops above
        // 182.25 (13.5 units); the gap stops flicker at the edge. With alwaysBlinkInTrigger it
        // never stops here, only on exit.
        if (key.IsAlertBlinking() == false &&
            closestKillerSquaredMagnitudeDist < alertDistance * alertDistance &&
            key.IsFollowingPlayer() &&
            key.GetTimeSinceAmberExplosion() > 1.25F)
        {
            key.StartAlertBlinking();
        }
        else if (alwaysBlinkInTrigger == false && key.IsAlertBlinking() && closestKillerSquaredMagnitudeDist > (alertDistance + 1.5F) * (alertDistance + 1.5F))
        {
            key.StopAlertBlinking();
        }

        if (key.IsAlertBlinking())
        {
            // InverseLerp runs from 196 squared, which is (12 + 2) squared, down to 1. At 196 or
            // farther the scale is 1, and at 1 or nearer it is 2.15. Example: 98.5 gives t = 0.5
            // and a scale of 1.575.
            float speedScale = 1F + 1.15F * Mathf.InverseLerp((alertDistance + 2F) * (alertDistance + 2F), 1F, closestKillerSquaredMagnitudeDist);
            key.SetBlinkingSpeedScale(speedScale);
        }
    }
}
