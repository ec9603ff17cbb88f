/*
 * Sets the bullet ancestor room to its completed state by opening the room logic and finishing the
 * timed camera change; the spawn fields are not read here.
 */
using UnityEngine;

public class StateLoader_Sun_01BulletAncestorRoom : MonoBehaviour
{
	public Transform playerSpawnPos;
	public CameraBlendBox playerSpawnCamera;

	public AncestorRoomLogicBullet ancestorRoomLogic;
	public CameraChangeOverTimeTrigger cameraChangeOverTimeTrigger;
	public void LoadCompleted()
	{
		ancestorRoomLogic.LoadOpen();
		cameraChangeOverTimeTrigger.LoadFinished();
	}
}
