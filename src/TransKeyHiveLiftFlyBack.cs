/*
 * Locks the lift's pressure plate when the player enters this trigger with a key following.
 * Entering moveBackTrigger while the plate is locked then sends the lift to its other target,
 * once. If that has happened, disabling this component also hides the lift.
 */
using UnityEngine;

using Gameplay;


public class TransKeyHiveLiftFlyBack : MonoBehaviour
{
    public Lift lift;
    public CollisionEvents moveBackTrigger;

    private bool movedBack;

    void Start()
    {
        moveBackTrigger.OnTriggerEnterEvent += MoveBackTrigger_OnTriggerEnterEvent;
    }

    private void OnDisable()
    {
        if (movedBack && lift != null)
            lift.gameObject.SetActive(false);
    }

    private void MoveBackTrigger_OnTriggerEnterEvent(Collider coll)
    {
        if (movedBack)
            return;

        if (coll == Globals.player.collider)
        {
            // The lift goes back only after OnTriggerEnter has locked the plate.
            if (lift.pressurePlateInteractive.stayLocked)
            {
                lift.GoToOtherTarget();
                movedBack = true;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            if (Globals.player.GetKeyFollowingPlayer() != null)
            {
                lift.pressurePlateInteractive.stayLocked = true;
            }
        }
    }
}
