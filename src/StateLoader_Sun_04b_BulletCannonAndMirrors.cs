/*
 * Restores the cannon-and-mirrors scene for a saved MyState; the spawn transforms and cameras are
 * not read here.
 */
using UnityEngine;

public class StateLoader_Sun_04b_BulletCannonAndMirrors : MonoBehaviour
{
	public Transform playerSpawnPos_SunBossAltar;
	public Transform playerSpawnPos_fourMirrors;

	public VerticalOneWayLift verticalOneWayLift;
	public AncestorRoomLogicSunAlter sunBossAlter;
	public Gameplay.BulletSwitch bulletSwitch;
	public DisappearingPillars disappearingPillars;
	public CameraBlendBox cameraPreSunBoss;
	public CameraBlendBox cameraFourMirrors;

	public enum MyState
	{
		inital,
		alterFinished,
		finished
	}

	/// <summary>
	/// alterFinished only finishes the sun boss altar. finished instead sets the lift to its
	/// target, deactivates the bullet switch's GameObject and completes the disappearing pillars,
	/// without calling the altar's LoadFinished.
	/// </summary>
	public void LoadSceneState(MyState myState)
	{
		switch (myState)
		{
			case MyState.inital:
				break;
			case MyState.alterFinished:
				sunBossAlter.LoadFinished();
				break;
			case MyState.finished:
				verticalOneWayLift.SetLoad_SetToTargetPos();
				bulletSwitch.gameObject.SetActive(false);
				disappearingPillars.LoadComplete();
				break;
			default:
				break;
		}
	}
}
