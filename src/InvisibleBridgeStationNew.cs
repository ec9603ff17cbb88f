/*
 * Opens or closes a station by swapping objects instead of toggling a trigger. When closed, the
 * door and extra objects are active and the listed colliders are disabled; opening reverses all
 * three. The door opens in FixedUpdate while the player carries an unlocked Transversium orb.
 */
using System.Collections.Generic;
using UnityEngine;

public class InvisibleBridgeStationNew : MonoBehaviour
{
    /// <summary>
    /// The first FixedUpdate forces the closed state, whatever the scene started with.
    /// </summary>
    bool closeDoorFirstUpdate = true;

    public GameObject door;
    public List<GameObject> extraObjectsToEnable;
    public List<Collider> collidersToDisable;


    Orb orbContainingMe;
    bool doorsAreOpen;

    void Start()
    {

    }

    void CloseDoor()
    {
        doorsAreOpen = false;
        door.SetActive(true);
        for (int i = 0; i < extraObjectsToEnable.Count; i++)
        {
            extraObjectsToEnable[i].SetActive(true);
        }

        for (int i = 0; i < collidersToDisable.Count; i++)
        {

            collidersToDisable[i].enabled = false;
        }
    }
    void OpenDoor()
    {
        doorsAreOpen = true;
        door.SetActive(false);
        for (int i = 0; i < extraObjectsToEnable.Count; i++)
        {
            extraObjectsToEnable[i].SetActive(false);
        }

        for (int i = 0; i < collidersToDisable.Count; i++)
        {
            // Despite the list's name, these colliders are enabled only while the doors are open.
            collidersToDisable[i].enabled = true;
        }
    }

    void FixedUpdate()
    {
        if (closeDoorFirstUpdate)
        {
            closeDoorFirstUpdate = false;
            CloseDoor();
        }

        if (orbContainingMe == null)
        {
            Universe myUniverse = Universe.GetUniverseInParent(this);
            orbContainingMe = myUniverse.GetOrb();

        }

        if (doorsAreOpen == false)
        {
            if ((Globals.player.GetCarriedOrb() != null) == true && Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Transversium && Globals.player.GetCarriedOrb().IsAbilityUnlocked() )
            {
                OpenDoor();
                // The return skips the close check for this tick.
                return;
            }
        }

        if (doorsAreOpen == true)
        {
            if ((Globals.player.GetCarriedOrb() == null) == true || Globals.player.GetCarriedOrb().orbAbility != OrbAbility.OrbAbilityTypes.Transversium || Globals.player.GetCarriedOrb().IsAbilityUnlocked() == false)
            {
                CloseDoor();
            }
        }
    }
}
