/*
 * Puts the bullet-cannon toggle room in its completed state: finishes the crystal slope, hides the
 * bullet switch, opens the pedestal and portal cover, and completes every turret translater.
 */
using UnityEngine;

public class StateLoader_Sun_06_BulletCannonsHittingToggleRoom : MonoBehaviour
{
	public CameraBlendBox cameraPreSunBoss2;
	public CameraBlendBox arriveCamera;
	public OrbContainer orbContainer;
	public Gameplay.BulletSwitch bulletSwitch;
	public CrystalSlope crystalSlope;
    public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
    public WarpPortalCover_Sun warpPortalCoverSun;
    public OrbTurretTranslater[] turretTranslaters;
	public CustomCam_SunFlyingOrbs customCam_SunFlyingOrbs;
	
	public void LoadComplete()
	{
		crystalSlope.LoadFinished();
		bulletSwitch.gameObject.SetActive(false);
		
		pedestalAnimationLogic.SetLoad_Finished();
		warpPortalCoverSun.SetLoad_Finished();

		// The length is read once into l, and an empty array runs no iterations. Each translater
		// gets false, where the universe-bridge loader passes true.
		for (int i = 0, l = turretTranslaters.Length; i < l; i++)
		{
			turretTranslaters[i].LoadComplete(false);
		}
    }
}
