/*
 * Holds two spawn points with their camera boxes. LoadCompleted marks both orb grabber towers
 * complete, the first tower and then the second.
 */
using UnityEngine;

public class StateLoader_RemoteControlledEggAndLift : MonoBehaviour
{
    public Transform playerSpawnPos;
    public Transform playerSpawnPos2;
    public CameraBlendBox cameraBlendPosActiveAtSpawn;
    public CameraBlendBox cameraBlendPosActiveAtSpawn2;
    [Space]
    public OrbGrabberTower orbGrabberTowerFirst;
    public OrbGrabberTower orbGrabberTowerSecond;

    public void LoadCompleted()
    {
        orbGrabberTowerFirst.LoadCompleted();
        orbGrabberTowerSecond.LoadCompleted();
    }
}
