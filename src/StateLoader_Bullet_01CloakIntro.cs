/*
 * Holds the cloak intro's spawn point, camera box and rotating cylinder reference. It has no
 * logic.
 */
using UnityEngine;

public class StateLoader_Bullet_01CloakIntro : MonoBehaviour
{
    public Transform spawnPos;
    public CameraBlendBox cameraBlendBox;

    public Bullet_RotatingCloakCylinder rotatingCloakCylinder;
}
