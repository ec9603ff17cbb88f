/*
 * Restores the green-in-green key hive. All three states act on the key barrier, but differently.
 * inital and finished move it up, and finishedLeftArea removes it by key. Both finished states
 * also finish the hive, complete every stalk and place the amber explosion.
 */
using UnityEngine;

public class StateLoader_CloakWorld_14GreenInGreen_03KeyHive : MonoBehaviour
{
    public enum MyState
    {
        inital,
        finished,
        finishedLeftArea,
    }

    public Transform playerSpawn_greenInGreenKeyHive;
    public Transform playerSpawn_greenInGreenKeyHiveCompleted;
    public KeyBarrierCluster keyBarrier;
    public CameraBlendBox camBoxAtGreenInGreenStarted;
    [Space]
    public KeyHiveWithAmber keyHive;
    public KeyKillerStalk[] keyKillerStalks;
    public KeyAmberExplosion amberExplosion;

    public void LoadSceneState(MyState myState)
    {
        // The amber position is read for every state, including inital and any unmatched value,
        // before the switch chooses a branch.
        Vector3 amberPos = keyHive.GetTargetAmberPos();

        switch(myState)
        {
            default: break;
            case MyState.inital:
                // Even the initial state changes the scene: the barrier starts moved up.
                keyBarrier.SetLoad_MovedUp();
                break;
            case MyState.finished:
                keyBarrier.SetLoad_MovedUp();
                keyHive.SetLoad_Finished();
                for (int i = 0, k = this.keyKillerStalks.Length; i < k; i++)
                {
                    this.keyKillerStalks[i].LoadCompleted(false);
                }
                amberExplosion.LoadCompleted(amberPos);
                break;
            case MyState.finishedLeftArea:
                // This is the only difference from finished. The barrier is removed instead of
                // moved up.
                keyBarrier.SetLoad_RemovedByKey();
                keyHive.SetLoad_Finished();
                for (int i = 0, k = this.keyKillerStalks.Length; i < k; i++)
                {
                    this.keyKillerStalks[i].LoadCompleted(false);
                }
                amberExplosion.LoadCompleted(amberPos);
                break;
        }
    }
}
