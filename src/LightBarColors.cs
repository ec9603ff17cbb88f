using UnityEngine;

/// <summary>
/// The controller light bar colour for each orb ability, loaded from Resources "LightBarColors".
/// </summary>
public class LightBarColors : ScriptableObject
{
    public Color TransversiumColor;
    public Color CloakColor;
    public Color HologramColor;
    public Color BulletColor;
    public Color SunColor;
}
