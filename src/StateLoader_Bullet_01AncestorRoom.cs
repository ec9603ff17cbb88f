/*
 * Holds inspector references for the ancestor room: an inner spawn point, a trenches camera box,
 * the room logic and its camera. It has no behaviour.
 */
using UnityEngine;

public class StateLoader_Bullet_01AncestorRoom : MonoBehaviour
{
    public Transform playerSpawnPosInsideRoom;
    public CameraBlendBox cameraAtTrenchesSpawnPoint;
    public AncestorRoomLogicTransversium ancestorRoomLogic;
    public CustomCam_TransversiumAncestorRoomZoomOut ancestorRoomCamera;
}
