/*
 * Restores the intro bullet delay scene. pedestalOpened and finished both open the pedestal and
 * cover, complete the pillars and hide the bullet switch; finished also finishes the transversium
 * emitter. The orb containers are not read here.
 */
using UnityEngine;

public class StateLoader_Sun_08b_IntroBulletDelay : MonoBehaviour
{
	public Transform playerSpawnPos;
	public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
    public WarpPortalCover_Sun warpPortalCoverSun;
    public SunWorldCloseTransversiumEmitter sunWorldCloseTransversiumEmitter;
	public OrbContainer orbContainer1;
	public OrbContainer orbContainer2;
	public DisappearingPillars disappearingPillars;
	public Gameplay.BulletSwitch bulletSwitch;
	public CameraBlendBox cameraBlendBoxWhenSpawnHere;

	public enum MyState
	{
		inital,
		pedestalOpened,
		finished
	}

	/// <summary>
	/// inital has no case of its own, so it reaches default and leaves the scene unchanged, as does
	/// any value outside MyState.
	/// </summary>
	public void LoadSceneState(MyState myState)
	{
		switch (myState)
		{
			case MyState.pedestalOpened:
				{
					pedestalAnimationLogic.SetLoad_Finished();
                    warpPortalCoverSun.SetLoad_Finished();
                    disappearingPillars.LoadComplete();
                    bulletSwitch.gameObject.SetActive(false);
                }
                break;
			case MyState.finished:
				{
					pedestalAnimationLogic.SetLoad_Finished();
                    warpPortalCoverSun.SetLoad_Finished();
                    sunWorldCloseTransversiumEmitter.LoadFinished();
                    disappearingPillars.LoadComplete();
					bulletSwitch.gameObject.SetActive(false);
                }
				break;
			default:
				break;
		}
	}
}
