/*
 * Restores the second island. Only finished makes a change: it removes the key barrier cluster.
 * The spawn, camera box and warp point are references only.
 */
using UnityEngine;

public class StateLoader_CloakWorld_02SecondIsland : MonoBehaviour
{
    public enum MyState
    {
        inital,
        finished,
    }

    public Transform spawnPos;
    public CameraBlendBox cameraBlendBox;
    [Space]
    public WarpPoint warpPoint;
    public KeyBarrierCluster keyBarrierCluster;

    public void LoadSceneState(MyState myState)
    {
        switch(myState)
        {
            default: break;

            case MyState.finished:
                keyBarrierCluster.SetLoad_RemovedByKey();
                break;
        }
    }
}
