/*
 * Restores the cliff towers area. pedestalOpen only finishes the pedestal animation. finished does
 * the same, then removes the key barrier and opens the key killer. The orb container and warp
 * point are references only.
 */
using UnityEngine;

public class StateLoader_CloakWorld_14GreenInGreen_02CliffTowers : MonoBehaviour
{
    public enum MyState
    {
        inital,
        pedestalOpen,
        finished,
    }

    public Transform playerSpawnPos;
    public CameraBlendBox playerSpawnCameraBox;
    [Space]
    public WarpPoint warpPoint;
    public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
    public KeyBarrierCluster keyBarrier;
    public KeyKiller keyKiller;
    [Space]
    public OrbContainer orbContainerNorth;



    public void LoadSceneState(MyState myState)
    {
        switch(myState)
        {
            default: break;
            case MyState.pedestalOpen:
                pedestalAnimationLogic.SetLoad_Finished();
                break;

            // finished repeats the pedestal step so it can be loaded directly, without
            // pedestalOpen having run first.
            case MyState.finished:
                pedestalAnimationLogic.SetLoad_Finished();
                keyBarrier.SetLoad_RemovedByKey();
                keyKiller.SetLoad_Open();
                break;
        }


    }
}
