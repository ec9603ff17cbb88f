/*
 * Restores the universe bridge puzzle for a saved MyState. Each case calls load-time setters on
 * its own set of components.
 */
using UnityEngine;

public class StateLoader_Sun_08_UniverseBridgePuzzle : MonoBehaviour
{
	public Transform spawnPointWhenBarrierOpened;
	public CameraBlendBox camBoxAtSpawn;
	public SunWorldCloseTransversiumEmitter sunWorldCloseTransversiumEmitter;
	public CameraBlendBox cameraSunBoss2Complete;
    public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
    public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic2;
    public WarpPortalCover_Sun warpPortalCoverSun;
    public WarpPortalCover_Sun warpPortalCoverSun2;
	public CrystalSlope crystalSlope;
	public Gameplay.BulletSwitch bulletSwitch;
	public OrbTurret orbTurret;
	public OrbTurretTranslater orbTurretTranslater;
    public PressurePlateInteractive pressurePlateInteractive;
	public DisappearingPillars disappearingPillars;
	public CustomCam_SunFlyingOrbs customCam_SunFlyingOrbs;

	public enum MyState
	{
		inital,
		warpPedestalOpened,
		finalBarrierOpened,
		finished
	}

	/// <summary>
	/// The cases do not build on one another. warpPedestalOpened opens only the first pedestal and
	/// cover. finalBarrierOpened opens both pairs, finishes the slope, plate and pillars, hides the
	/// bullet switch and completes the translater with true. finished only finishes the
	/// transversium emitter and repeats none of the barrier steps.
	/// </summary>
	public void LoadSceneState(MyState myState)
	{
		switch (myState)
		{
			case MyState.inital:
				break;
			case MyState.warpPedestalOpened:
				pedestalAnimationLogic.SetLoad_Finished();
                warpPortalCoverSun.SetLoad_Finished();
				break;
			case MyState.finalBarrierOpened:
				pedestalAnimationLogic.SetLoad_Finished();
                pedestalAnimationLogic2.SetLoad_Finished();
                warpPortalCoverSun.SetLoad_Finished();
                warpPortalCoverSun2.SetLoad_Finished();
				crystalSlope.LoadFinished();
				bulletSwitch.gameObject.SetActive(false);
				pressurePlateInteractive.LoadCompleted();
				disappearingPillars.LoadComplete();
				orbTurretTranslater.LoadComplete(true);
				break;
			case MyState.finished:
				sunWorldCloseTransversiumEmitter.LoadFinished();
				break;
			default:
				break;
		}
	}
}
