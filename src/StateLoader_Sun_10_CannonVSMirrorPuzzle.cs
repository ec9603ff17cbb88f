/*
 * Restores the cannon-versus-mirror puzzle. pedestalOpened opens the warp pedestal and its portal
 * cover, while inital and any other value leave the scene as built; the orb containers and camera
 * box are not read here.
 */
using UnityEngine;

public class StateLoader_Sun_10_CannonVSMirrorPuzzle : MonoBehaviour
{
	public Transform playerSpawnPos;
	public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
    public WarpPortalCover_Sun warpPortalCoverSun;
    public CameraBlendBox cameraBlendBox;

	public OrbContainer orbContainer1;
	public OrbContainer orbContainer2;

	public enum MyState
	{
		inital,
		pedestalOpened
	}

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
			case MyState.inital:
				break;
			default:
				break;
		}
	}
}
