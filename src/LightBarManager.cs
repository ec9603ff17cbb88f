/*
 * Fades the controller light bar to the colour of the selected orb ability. ChangeLightBarColor
 * loads the LightBarColors resource on first use, picks the target colour and records the start
 * and target in HSV. UpdateLightBarColor must then be called each frame: over one second it
 * interpolates hue along the shorter arc, and saturation and value linearly, sending each step to
 * the platform handler. A new change mid-fade starts from the colour last shown.
 */
using UnityEngine;
using Welbelor.Platform;

public class LightBarManager
{
    private AbstractPlatformHandler abstractPlatformHandler;

    private LightBarColors lightBarColors;

    private Color32 currentColor32;
    private Vector3 targetHSV;
    private Vector3 currentHSV;
    private Vector3 startHSV;
    private const float transitionTime = 1f;
    private float elapsedTime;

    private const float angleMultiplier = 360f;

    public LightBarManager(AbstractPlatformHandler _abstractPlatformHandler)
    {
        abstractPlatformHandler = _abstractPlatformHandler;
    }
    
    public void ChangeLightBarColor(OrbAbility.OrbAbilityTypes type)
    {
        if(lightBarColors == null)
        {
            lightBarColors = Resources.Load<LightBarColors>("LightBarColors");
        }

        Color32 targetColor;
        switch (type)
        {
            case OrbAbility.OrbAbilityTypes.Transversium:
                targetColor = lightBarColors.TransversiumColor;
                break;
            case OrbAbility.OrbAbilityTypes.Cloak:
                targetColor = lightBarColors.CloakColor;
                break;
            case OrbAbility.OrbAbilityTypes.Hologram:
                targetColor = lightBarColors.HologramColor;
                break;
            case OrbAbility.OrbAbilityTypes.Bullet:
                targetColor = lightBarColors.BulletColor;
                break;
            case OrbAbility.OrbAbilityTypes.Sun:
                targetColor = lightBarColors.SunColor;
                break;
            default:
                // Any other ability type fades toward a default Color32, with every channel zero.
                targetColor = new Color32();
                break;
        }
		
        TransitionColor(targetColor);
    }

    public void UpdateLightBarColor()
    {
        // Keeps running while elapsedTime is at most 1 s; the frame that pushes it past 1 still
        // sends the final, fully clamped colour.
        if (!(elapsedTime <= transitionTime))
            return;
        
        elapsedTime += Time.deltaTime;
        float t = Mathf.Clamp01(elapsedTime / transitionTime);

        // Hue is stored as 0..1 and scaled to degrees so LerpAngle takes the shorter arc. From 0.9
        // to 0.1 it goes 324° → 360° → 36°, not back through 180°.
        currentHSV.x = WrapAndNormalizeAngle(Mathf.LerpAngle(startHSV.x * angleMultiplier, targetHSV.x * angleMultiplier, t));
        currentHSV.y = Mathf.Lerp(startHSV.y, targetHSV.y, t);
        currentHSV.z = Mathf.Lerp(startHSV.z, targetHSV.z, t);
        currentColor32 = Color.HSVToRGB(currentHSV.x, currentHSV.y, currentHSV.z);
        abstractPlatformHandler.ChangeLightBarColor(currentColor32);
    }

    private static float WrapAndNormalizeAngle(float newAngle)
    {
        // Maps any angle back to 0..1, e.g. -20 becomes 340 and then about 0.944.
        newAngle %= angleMultiplier;

        if (newAngle < 0)
            newAngle += angleMultiplier;
        
        return newAngle / angleMultiplier;
    }

    private void TransitionColor(Color32 targetColor32)
    {
        // Starting from currentColor32 lets an interrupted fade continue from where it is instead
        // of jumping.
        Color.RGBToHSV(currentColor32, out currentHSV.x, out currentHSV.y, out currentHSV.z);
        Color.RGBToHSV(targetColor32, out targetHSV.x, out targetHSV.y, out targetHSV.z);

        startHSV = new Vector3(currentHSV.x, currentHSV.y, currentHSV.z);
        
        elapsedTime = 0;
    }
}
