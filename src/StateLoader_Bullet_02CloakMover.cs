/*
 * Holds the spawn point and camera box for the cloak mover area. It has no logic.
 */
using UnityEngine;



public class StateLoader_Bullet_02CloakMover : MonoBehaviour
{
    public Transform spawnPos;
    public CameraBlendBox cameraBlendBox;
}
