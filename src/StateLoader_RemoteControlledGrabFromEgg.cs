/*
 * Holds the grab-from-egg area's spawn point, camera boxes and bridge orb container.
 */
using UnityEngine;

public class StateLoader_RemoteControlledGrabFromEgg : MonoBehaviour
{
    public Transform spawnPos;
    public CameraBlendBox cameraBlendBox;
    [Space]
    public CameraBlendBox cameraBlendBoxBuildingWithLift;
    [Space]
    public OrbContainer orbContainerBridge;
}
