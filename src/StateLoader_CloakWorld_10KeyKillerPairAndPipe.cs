/*
 * Restores the key-killer pair area. LoadCompleted removes all three barrier clusters: both
 * barriers before the puzzle and the one at the bridge.
 */
using UnityEngine;

public class StateLoader_CloakWorld_10KeyKillerPairAndPipe : MonoBehaviour
{
    public Transform playerSpawnPos;

    public KeyBarrierCluster barrierBeforePuzzleLeft;
    public KeyBarrierCluster barrierBeforePuzzleRight;

    public KeyBarrierCluster barrierAtBridge;


    public void LoadCompleted()
    {
        barrierBeforePuzzleLeft.SetLoad_RemovedByKey();
        barrierBeforePuzzleRight.SetLoad_RemovedByKey();
        barrierAtBridge.SetLoad_RemovedByKey();
    }
}
