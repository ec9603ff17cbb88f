/*
 * Forwards enter and exit of the single assigned egg collider to the egg's wall-climb handlers,
 * passing this trigger; every other collider is ignored, and Start and Update have empty bodies.
 */
using UnityEngine;

public class RemoteControlledEggWallClimbTrigger : MonoBehaviour {
    public RemoteControlledOrbEgg   remoteControlledOrbEgg;
    public Collider                 eggCollider;

    public Transform                iAmBottomTriggerAndThisIsBottomTransform;

	void Start () {
		
	}
    
    void OnTriggerEnter(Collider other) {
        if (other == eggCollider) {
            remoteControlledOrbEgg.EnteredWallClimbTrigger(this);
        }
    }

    void OnTriggerExit(Collider other) {
        if (other == eggCollider) {
            remoteControlledOrbEgg.ExitedWallClimbTrigger(this);
        }
    }
    
    void Update () {
		
	}
}
