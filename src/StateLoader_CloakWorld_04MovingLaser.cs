/*
 * Restores the moving-laser area. LoadCompleted removes the barrier cluster, marks the key switch
 * finished and opens the door.
 */
using UnityEngine;

public class StateLoader_CloakWorld_04MovingLaser : MonoBehaviour
{
    public Transform spawnPos;
    public CameraBlendBox cameraBlendBox;
    [Space]
    public WarpPoint warpPoint;
    public KeyBarrierCluster keyBarrierCluster;
    public KeySwitch keySwitch;
    public KeyDoorBehavior dysonDoor;

    public void LoadCompleted()
    {
        keyBarrierCluster.SetLoad_RemovedByKey();
        keySwitch.SetLoad_Finished();
        dysonDoor.OpenDoor();
    }
}
