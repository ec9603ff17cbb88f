/*
 * Holds the hologram teleport orb and registers itself in Globals when that orb is of the Hologram
 * type. Unlock leaves a ghost at the orb and, unless cheating, releases it and moves it to the
 * origin. Teleport turns the orb's lights off, and Update fades them back to their starting
 * intensities.
 */
using UnityEngine;

public class OrbHologramAbility : MonoBehaviour
{
    public Orb teleportOrb;
    public TeleportOrbGhost teleportGhost;
    private float _orbPointLightStartIntensity;
    private float _cookieLightUpStartIntensity;
    private float _cookieLightDownStartIntensity;
    private bool fadeLightBack;
    private float fadeBackLightTimer;

    void Awake()
    {
        if (teleportOrb.orbAbility == OrbAbility.OrbAbilityTypes.Hologram)
        { Globals.orbHologramAbility = this; }
    }

    void Start()
    {
        // Start intensities are cached so the fade in Update can restore them.
        _orbPointLightStartIntensity = teleportOrb.pointLight.intensity;
        _cookieLightUpStartIntensity = teleportOrb.GetOrbVisuals().cookieLightUp.intensity;
        _cookieLightDownStartIntensity = teleportOrb.GetOrbVisuals().cookieLightDown.intensity;
    }

    public void Unlock(bool cheat)
    {
        if (teleportOrb.GetCurrentOrbContainer() != null)
        {
            teleportGhost.LeaveGhost(teleportOrb.transform.position, true);

            // A cheat unlock leaves the orb in its container and in place. Only the ghost is left
            // behind.
            if (!cheat)
            {
                teleportOrb.GetCurrentOrbContainer().ReleaseOrb();
                teleportOrb.SetCurrentOrbContainer(null);
            }
        }
        else
        {
            teleportGhost.LeaveGhost(teleportOrb.transform.position, true);
        }

        if (!cheat)
        { teleportOrb.transform.position = Vector3.zero; }
    }

    public Orb GetOrb()
    {
        return teleportOrb;
    }

    private void Update()
    {
        if (fadeLightBack)
        {
            fadeBackLightTimer += Time.deltaTime;
            // Stays 0 until 0.6 s, then rises to 1 at 1.3 s. At 0.95 s the lights are at half
            // intensity.
            float value = Mathf.InverseLerp(0.6f, 1.3f, fadeBackLightTimer);

            teleportOrb.GetOrbVisuals().SetVolumeLightColorScaleInOrbSwitch(value);
            teleportOrb.pointLight.intensity = _orbPointLightStartIntensity * value;
            teleportOrb.GetOrbVisuals().cookieLightUp.intensity = _cookieLightUpStartIntensity * value;
            teleportOrb.GetOrbVisuals().cookieLightDown.intensity = _cookieLightDownStartIntensity * value;

            // The fade stops once the lights are fully restored.
            if (value >= 1)
            { fadeLightBack = false; }
        }
    }

    /// <summary>
    /// Leaves a ghost at the old position, turns all orb lights off at once, and starts the
    /// fade-back timer.
    /// </summary>
    public void Teleport()
    {
        teleportGhost.LeaveGhost(teleportOrb.transform.position, false);

        teleportOrb.GetOrbVisuals().SetVolumeLightColorScaleInOrbSwitch(0);
        teleportOrb.pointLight.intensity = 0;
        teleportOrb.GetOrbVisuals().cookieLightUp.intensity = 0;
        teleportOrb.GetOrbVisuals().cookieLightDown.intensity = 0;
        fadeBackLightTimer = 0;
        fadeLightBack = true;
    }
}
