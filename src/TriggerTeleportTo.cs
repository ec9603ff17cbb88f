/*
 * Moves objectToTeleport to target's position the first time the player's collider enters the
 * linked CollisionEvents trigger, and ignores every later entry because teleportDone stays set.
 */
using UnityEngine;

public class TriggerTeleportTo : MonoBehaviour {

	public Transform objectToTeleport;
    public Transform target;

    public CollisionEvents trigger;
    
    private bool teleportDone;

    void Start () {
        trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
	}

    private void Trigger_OnTriggerEnterEvent(Collider coll)
    {
        if (teleportDone == false)
		{
			if (coll == Globals.player.collider)
			{
				objectToTeleport.position = target.position;				
				teleportDone = true;

			}
		}
    }
	
}
