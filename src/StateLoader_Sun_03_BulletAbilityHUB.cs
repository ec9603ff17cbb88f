/*
 * Rebuilds the bullet-ability hub for a saved MyState by calling load-time setters on the building
 * mover, the pedestal, the portal cover and the ability unlock. The two spawn transforms are not
 * read here.
 */
using UnityEngine;

public class StateLoader_Sun_03_BulletAbilityHUB : MonoBehaviour
{
	public Transform playerSpawnPos_abilityUnlock;
	public Transform playerSpawnPos_firstBulletPuzzle;
	public BulletAbilityBuildingMover bulletAbilityBuildingMover;
	public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
	public WarpPortalCover_Sun warpPortalCoverSun;
	public UnlockAbility_Generic unlockBulletAbility;
	

	public enum MyState
	{
		inital,
		bridgeRetractedAndPortalOpen,
		unlockAbility,
		finished
	}

	/// <summary>
	/// Later states repeat the earlier steps instead of falling through.
	/// bridgeRetractedAndPortalOpen retracts the bridge and opens the pedestal and cover.
	/// unlockAbility adds PreAbilityUnlock(true). finished replaces the retraction with the mover's
	/// SetLoad_Finished, completes the unlock and switches off the bullet fields.
	/// </summary>
	public void LoadSceneState(MyState myState)
	{
		switch (myState)
		{
			case MyState.inital:
				{

				}
				break;
			case MyState.bridgeRetractedAndPortalOpen:
				{
					bulletAbilityBuildingMover.SetLoad_BridgeRetracted();
					pedestalAnimationLogic.SetLoad_Finished();
					warpPortalCoverSun.SetLoad_Finished();
				}
				break;
			case MyState.unlockAbility:
				{
					bulletAbilityBuildingMover.SetLoad_BridgeRetracted();
					pedestalAnimationLogic.SetLoad_Finished();
					warpPortalCoverSun.SetLoad_Finished();
					unlockBulletAbility.PreAbilityUnlock(true);
				}
				break;
			case MyState.finished:
				{
					bulletAbilityBuildingMover.SetLoad_Finished();
					pedestalAnimationLogic.SetLoad_Finished();
					warpPortalCoverSun.SetLoad_Finished();
					unlockBulletAbility.LoadCompleted();

					// All three fields are reached through the mover, so bulletField1 to
					// bulletField3 must be assigned on it for the finished state.
					bulletAbilityBuildingMover.bulletField1.TurnOff();
					bulletAbilityBuildingMover.bulletField2.TurnOff();
					bulletAbilityBuildingMover.bulletField3.TurnOff();
				}
				break;
			default:
				break;
		}
	}
}
