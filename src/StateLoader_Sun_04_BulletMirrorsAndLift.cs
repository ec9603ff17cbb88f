/*
 * Restores the mirrors-and-lift scene. Only the finished state acts, snapping the one-way lift to
 * its target position; the two camera boxes are not read here.
 */
using UnityEngine;

public class StateLoader_Sun_04_BulletMirrorsAndLift : MonoBehaviour
{
	public VerticalOneWayLift verticalOneWayLift;
	public CameraBlendBox camAtFirstBulletPuzzle;
	public CameraBlendBox cameraBox_AltarSpawn;

	public enum MyState
	{
		inital,
		finished
	}

	public void LoadSceneState(MyState myState)
	{
		switch (myState)
		{
			case MyState.inital:
				break;
			case MyState.finished:
				verticalOneWayLift.SetLoad_SetToTargetPos();
				break;
			default:
				break;
		}
	}
}
