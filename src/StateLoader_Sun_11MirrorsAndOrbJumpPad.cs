/*
 * Restores the mirrors-and-jump-pad scene. Only finishedAndNexTPortalOpen acts, opening the warp
 * pedestal and its portal cover.
 */
using UnityEngine;

public class StateLoader_Sun_11MirrorsAndOrbJumpPad : MonoBehaviour
{
	public CameraBlendBox liftCameraBlendBox;
    	public Ch1HUBMainPedestalAnimationLogic warpPedestalLogic;
    public WarpPortalCover_Sun warpPortalCoverSun;

	public enum MyState
	{
		inital,
		finished,
		finishedAndNexTPortalOpen
	}

	public void LoadSceneState(MyState myState)
	{
		switch (myState)
		{
			case MyState.inital:
				break;
			// finished is handled the same as inital: nothing changes until the state records the
			// next portal as open.
			case MyState.finished:
				break;
			case MyState.finishedAndNexTPortalOpen:
				warpPedestalLogic.SetLoad_Finished();
                warpPortalCoverSun.SetLoad_Finished();
                break;
			default:
				break;
		}
	}
}
