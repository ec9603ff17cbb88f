/*
 * Holds the orb grabbers area's spawn point, camera box, orb container and lift. It has no logic.
 */
using UnityEngine;

public class StateLoader_RemoteControlledEggAndOrbGrabbers : MonoBehaviour
{
    public Transform spawnPos;
    public CameraBlendBox cameraBlendBox;
    [Space]
    public OrbContainer orbContainer;
    [Space]
    public Lift lift;
}
