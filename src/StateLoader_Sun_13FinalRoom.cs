/*
 * Restores the final room for a saved MyState. Every state after inital opens the warp pedestal
 * and portal cover, and the two star seed states also set the star seed machine and finish the key
 * switch.
 */
using UnityEngine;

public class StateLoader_Sun_13FinalRoom : MonoBehaviour
{
	public Transform playerSpawnPos_starSeedPuzzle;
	public CameraBlendBox camBoxAtStarSeed;

	[Space]	
	public Transform playerSpawnPos_starSeedPuzzleSolved;
	public CameraBlendBox camBoxSolved;

	[Space]	
	public CameraBlendBox camBoxArriving;
    public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
    public WarpPortalCover_Sun warpPortalCoverSun;
    public OrbContainer orbContainer;
	public Sun_StarSeedMachine sun_StarSeedMachine;
	public KeySwitch keySwitch;
	public CustomCam_SunFlyingOrbs customCam_SunFlyingOrbs;

	public enum MyState
	{
		inital,
		warpPedestalOpened,
		starSeedReady,
		starSeedSolved
	}

	/// <summary>
	/// starSeedReady and starSeedSolved differ only in which star seed machine setter runs;
	/// keySwitch.SetLoad_Finished runs in both. The spawn transforms and camera boxes are not read
	/// in this method.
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
			case MyState.starSeedReady:
				pedestalAnimationLogic.SetLoad_Finished();
                warpPortalCoverSun.SetLoad_Finished();
                sun_StarSeedMachine.SetLoad_StarSeedReady();
				keySwitch.SetLoad_Finished();
				break;
			case MyState.starSeedSolved:
				pedestalAnimationLogic.SetLoad_Finished();
                warpPortalCoverSun.SetLoad_Finished();
                sun_StarSeedMachine.SetLoad_StarSeedSolved();
				keySwitch.SetLoad_Finished();
				break;
			default:
				break;
		}
	}
}
