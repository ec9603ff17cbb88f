/*
 * While the player carrying a key is inside this trigger, the key's custom_colorFadeScale follows
 * the player's position along the trigger's local x axis: 1 at x -0.5, targetLightScaleValue at x
 * +0.5. On exit it snaps to whichever end the player was nearer.
 */
using UnityEngine;

public class KeyScaleLightIntensityTrigger : MonoBehaviour
{
    public float targetLightScaleValue = 0.25f;
    
    private bool triggerIsActive;
    private Key triggeredKey;
    private float prevFracSet;

    void Start()
    {
    }

    void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider && Globals.player.GetKeyFollowingPlayer() != null)
        {
            triggerIsActive = true;
            triggeredKey = Globals.player.GetKeyFollowingPlayer();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider && triggerIsActive)
        {
            triggerIsActive = false;

            if (prevFracSet > 0.5f)
            {
                triggeredKey.custom_colorFadeScale = targetLightScaleValue;
            }
            else
            {
                triggeredKey.custom_colorFadeScale = 1.0f;
            }
        }
    }

    void Update()
    {
        if (triggerIsActive)
        {
            Vector3 localPos = transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
            // In local units, x 0 gives frac 0.5, halfway between 1 and the target.
            float frac = Mathf.InverseLerp(-0.5f, 0.5f, localPos.x);
            triggeredKey.custom_colorFadeScale = Mathf.Lerp(1.0f, targetLightScaleValue, frac);

            prevFracSet = frac;
        }
    }
}
