/*
 * Uses a bullet switch to drive the cloak orb's remote toggle and a point light flash. Start hooks
 * both switch events and resolves the orb after scenes load. If the ability is locked, a hit
 * unlocks it and defers the toggle; otherwise the toggle fires at once and the light is set to
 * full, which Update fades back to zero.
 */
using UnityEngine;

public class ToggleRoomBulletSwitch : MonoBehaviour
{
    public GuidReference cloakOrbRef;
    public Gameplay.BulletSwitch bulletSwitch;
    public Light togglePointLight;

    Orb cloakOrb;
    OrbCloakAbility cloakAbility;

    float lightFrac;
    float lightStartIntensity;

    bool remoteToggleNextFrame;
    int frameCounter;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        bulletSwitch.switchActivated += OnSwitchActivated;
        bulletSwitch.switchActivated_alreadyActive += OnSwitchActivated;

        cloakOrb = cloakOrbRef.gameObject.GetComponentNoAlloc<Orb>();

        cloakAbility = cloakOrb.orbAbilityComponent.cloakOrbAbility;

        lightStartIntensity = togglePointLight.intensity;
    }

    private void OnDestroy()
    {
        if (bulletSwitch)
        {
            bulletSwitch.switchActivated -= OnSwitchActivated;
            bulletSwitch.switchActivated_alreadyActive -= OnSwitchActivated;
        }
    }

    private void OnSwitchActivated()
    {
        if (!cloakOrb.IsAbilityUnlocked())
        {
            cloakOrb.UnlockAbility(true);
            // The toggle is deferred until Update's second counted frame after this, not fired
            // right after unlocking.
            remoteToggleNextFrame = true;
        }
        else
        {
            cloakAbility.RemoteActivateCloakToggle(transform);

            lightFrac = 1f;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (remoteToggleNextFrame)
        {
            frameCounter++;
            if (frameCounter == 2)
            {
                cloakAbility.RemoteActivateCloakToggle(transform);
                remoteToggleNextFrame = false;
            }
        }

        // The flash decays over one second, so intensity is at half 0.5 s after a toggle.
        lightFrac = Mathf.MoveTowards(lightFrac, 0f, Time.deltaTime * 1f);
        togglePointLight.intensity = lightStartIntensity * lightFrac;
    }
}
