/*
 * Turns on an extra light when the player enters one trigger carrying an orb. The light then
 * follows that orb every frame until the player enters the disable trigger.
 */
using UnityEngine;

public class ExtraRefractionPointLightForSymbols : MonoBehaviour
{
    public Light extralight;
    public CollisionEvents triggerEnable;
    public CollisionEvents triggerDisable;

    Orb orb;

    bool lightIsActive;
    void Start()
    {
        triggerEnable.OnTriggerEnterEvent += TriggerEnable_OnTriggerEnterEvent;
        triggerDisable.OnTriggerEnterEvent += TriggerDisable_OnTriggerEnterEvent;
    }

    private void TriggerDisable_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            lightIsActive = false;
            extralight.enabled = false;
        }
    }

    private void TriggerEnable_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            // A player without an orb leaves the light's state unchanged.
            if(Globals.player.GetCarriedOrb() != null)
            {
                lightIsActive = true;
                extralight.enabled = true;
                orb = Globals.player.GetCarriedOrb();
            }
        }
    }

    void Update()
    {
        if (lightIsActive)
        {
            // Follows the orb captured at enable time, even if the player later lets go of it.
            extralight.transform.position = orb.transform.position;
        }
    }
}
