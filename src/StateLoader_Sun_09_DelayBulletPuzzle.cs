/*
 * Restores the delay bullet puzzle. pedestalOpened opens the pedestal and portal cover, and
 * finished does the same and also finishes the transversium emitter.
 */
using UnityEngine;

public class StateLoader_Sun_09_DelayBulletPuzzle : MonoBehaviour
{
	public Transform playerSpawnPos;
	public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
    public WarpPortalCover_Sun warpPortalCoverSun;
    public SunWorldCloseTransversiumEmitter sunWorldCloseTransversiumEmitter;
	public OrbContainer orbContainer1;
	public OrbContainer orbContainer2;
	public CameraBlendBox cameraBlendBoxWhenSpawnHere;

	public enum MyState
	{
		inital,
		pedestalOpened,
		finished
	}

	/// <summary>
	/// inital has no case and falls to default, changing nothing. The orb containers and camera box
	/// are not used in this method.
	/// </summary>
	public void LoadSceneState(MyState myState)
	{
		switch (myState)
		{
			case MyState.pedestalOpened:
				{
					pedestalAnimationLogic.SetLoad_Finished();
                    warpPortalCoverSun.SetLoad_Finished();
                }
                break;
			case MyState.finished:
				{
					pedestalAnimationLogic.SetLoad_Finished();
                    warpPortalCoverSun.SetLoad_Finished();
                    sunWorldCloseTransversiumEmitter.LoadFinished();
				}
				break;
			default:
				break;
		}
	}
}
