/*
 * Restores the teleport-orb ancestor room to one of four cumulative states. plantIslandReached
 * removes the upper key barrier. bridgeRetractad adds retracting the bridge and disabling its
 * trigger. finished adds the remaining steps: the key killer is opened and its mover is stopped at
 * target 2, the first-puzzle key-killer group is swapped for the late-game group, and the key
 * switch, ancestor room, charge-jump rotater and pillars door are all set to their done states.
 */
using UnityEngine;

public class StateLoader_CloakWorld_TeleportOrbAncestorRoom : MonoBehaviour
{
    public enum MyState
    {
        inital,
        plantIslandReached,
        bridgeRetractad,
        finished,
    }

    public Transform spawnPos;
    public CameraBlendBox cameraBlendBox;
    [Space]
    public KeyBarrierCluster keyBarrierAbove;
    public WarpPoint warpPoint;
    public ExtendingBridge extendingBridge;
    public GameObject bridgeTrigger;
    public KeyKiller keyKiller;
    public KeyKillerMover keyKillerMover;
    public KeySwitch keySwitch;
    public AncestorRoomLogicTeleport ancestorRoomLogic;
    public ChargeJumpButtonEnableRotater chargeJumpButtonEnableRotater;
    public ScrollingPillarsDoor scrollingPillarsDoor;
    public GameObject firstPuzzleKeyKillerParent;
    public GameObject lateGameKeyKillerParent;
  

    public void LoadSceneState(MyState myState)
    {
        switch(myState)
        {
            default: break;
            case MyState.plantIslandReached:
                keyBarrierAbove.SetLoad_RemovedByKey();
                break;
            case MyState.bridgeRetractad:
                keyBarrierAbove.SetLoad_RemovedByKey();
                // Passing false puts the bridge in its non-extended position.
                extendingBridge.SetBridgePos(false);
                // The trigger is turned off together with the bridge retraction, so nothing is
                // left to operate it.
                bridgeTrigger.SetActive(false);
                break;
            case MyState.finished:
                keyBarrierAbove.SetLoad_RemovedByKey();
                extendingBridge.SetBridgePos(false);
                bridgeTrigger.SetActive(false);
                keyKiller.OpenKiller();
                keyKillerMover.SetLoad_StopAtTarget2();
                // The first-puzzle key killers are hidden and the late-game set is shown. The two
                // groups are never both active after this state.
                firstPuzzleKeyKillerParent.SetActive(false);
                lateGameKeyKillerParent.SetActive(true);
                keySwitch.SetLoad_Finished();
                ancestorRoomLogic.LoadOpen();
                chargeJumpButtonEnableRotater.LoadFinished();
                scrollingPillarsDoor.SetLoad_LoadDownAndDone();
                break;

        }
    }
}
