using UnityEngine;

/// <summary>
/// Restores the main area.
/// </summary>
public class StateLoader_CloakWorld_14GreenInGreen_02BMainArea : MonoBehaviour
{
    public enum MyState
    {
        inital,
        reachedKeyHive,
        areaComplete,
    }

    public CloakShiftPosition cloakShiftPosition;
    [Space]
    public WarpPoint warpPoint;
    public KeyBarrierCluster keyBarrier1;
    public KeyBarrierCluster keyBarrier2;
    public KeyKiller keyKiller;
    public GameObject liftMoveBackTrigger;

    public void LoadSceneState(MyState myState)
    {
        switch (myState)
        {
            default: break;
            case MyState.reachedKeyHive:
                // The reached state only moves the cloak shift into place, at target 3 of the first
                // route.
                cloakShiftPosition.LoadIntoPosition(secondRoute: false, targetIndex: 3);
                break;
            // The complete state repeats the cloak shift placement done by reachedKeyHive.
            case MyState.areaComplete:
                cloakShiftPosition.LoadIntoPosition(secondRoute: false, targetIndex: 3);

                keyBarrier1.SetLoad_RemovedByKey();
                keyBarrier2.SetLoad_RemovedByKey();
                // The killer object is switched off outright.
                keyKiller.gameObject.SetActive(false);

                // Disables the trigger that would send the lift back.
                liftMoveBackTrigger.SetActive(false);

                break;
        }
    }
}
