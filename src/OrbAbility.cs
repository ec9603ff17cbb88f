/*
 * Holds the unlocked flag for an orb's ability and, on unlock, enables the single ability
 * component that matches the requested type.
 */
using FMODUnity;

using Gameplay.OrbAndAbilities;
using UnityEngine;

#pragma warning disable CS3008
#pragma warning disable CS0414
#pragma warning disable CS0169

public class OrbAbility : MonoBehaviour
{
    public enum OrbAbilityTypes {None = 0, Cloak = 1, Transversium = 2, Hologram = 3, Bullet = 4, Sun = 5};
    public OrbRevealAbility      tranversiumOrbAbility;
    public OrbCloakAbility       cloakOrbAbility;
    public OrbHologramAbility    teleportOrbAbility;
    public BulletAbility         bulletOrbAbility;

    private bool _abilityUnlocked = false;

    public bool IsAbilityUnlocked()
    {
        return _abilityUnlocked;
    }

    public void Unlock(OrbAbilityTypes abilityType, bool cheat)
    {
        // The flag is set before the switch, so None, Sun or any unhandled type still reports
        // unlocked without enabling a component. Cloak and Bullet are enabled by activating their
        // objects; Transversium and Hologram get the cheat flag through their own Unlock.
        _abilityUnlocked = true;

        switch (abilityType)
        {
            case OrbAbilityTypes.Cloak:
                cloakOrbAbility.gameObject.SetActive(true);
                break;
            case OrbAbilityTypes.Transversium:
                tranversiumOrbAbility.Unlock(cheat);
                break;
            case OrbAbilityTypes.Hologram:
                teleportOrbAbility.Unlock(cheat);
                break;
            case OrbAbilityTypes.Bullet:
                bulletOrbAbility.gameObject.SetActive(true);
                bulletOrbAbility.Unlock();
                break;
        }
    }
}
