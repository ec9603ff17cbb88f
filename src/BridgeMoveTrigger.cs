/*
 * Opens the linked lift station's door at start. On the player's first entry into this trigger it
 * sends the bridge to its target or back to its start and closes that door, and later entries are
 * ignored.
 */
using UnityEngine;

public class BridgeMoveTrigger : MonoBehaviour {

    public Bridge   bridge;
    public LiftStation liftStation;
    public bool     extendBridge;

    bool    triggered;

    void Start() {
        if(liftStation) {
            liftStation.OpenDoor();
        }
    }

    void OnTriggerEnter(Collider other) {
        if(triggered)
            return;

        if(other == Globals.player.collider) {
            if(extendBridge) {
                bridge.OnMoveToTarget();
            } else {
                bridge.OnMoveToStart();
            }

            if(liftStation) {
                liftStation.CloseDoor();
            }

            triggered = true;
        }
    }
}
