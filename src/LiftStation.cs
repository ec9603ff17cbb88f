/*
 * Represents one end of a lift: the door collider blocks while solid and lets the lift through as
 * a trigger. Every state change is forwarded to each connected station, which forwards it to its
 * own list.
 */
using System.Collections.Generic;
using UnityEngine;

public class LiftStation : MonoBehaviour {
    public Transform liftPoint;
    public Collider liftDoor;
    public LiftDockAnimBehavior anim;
    public List<LiftStation> connectedStations;

    public bool debugMe;

    public Collider optionColliderToEnableWhenDoorClosed;

    public void SetState(bool doorOpen) {
        // IsDoorOpen reads this same flag, so isTrigger true means open.
        liftDoor.isTrigger = doorOpen;
        anim.SetState(doorOpen);
        for (int i = 0; i < connectedStations.Count; i++) {
            connectedStations[i].SetState(doorOpen);
        }
    }

    public void SetLiftPointFromLift(float liftWidth) {
        // A lift 4 units wide puts the lift point 2 units along the station's right axis.
        liftPoint.position = transform.position + transform.right * (liftWidth * 0.5f);
    }

    public void OpenDoor() {

        liftDoor.isTrigger = true;

        // This optional collider always takes the opposite state to the door.
        if (optionColliderToEnableWhenDoorClosed) {
            optionColliderToEnableWhenDoorClosed.isTrigger = false;
        }

        anim.Close();

        if(connectedStations.Count > 0) {
            for (int i = 0; i < connectedStations.Count; i++) {
                connectedStations[i].OpenDoor();
            }
        }
    }

    public bool IsDoorOpen() {
        return liftDoor.isTrigger;
    }

    public void CloseDoor() {

        liftDoor.isTrigger = false;
        if (optionColliderToEnableWhenDoorClosed) {
            optionColliderToEnableWhenDoorClosed.isTrigger = true;
        }
        anim.Release();

        if (connectedStations.Count > 0) {
            for (int i = 0; i < connectedStations.Count; i++) {
                connectedStations[i].CloseDoor();
            }
        }
    }


}
