using UnityEngine;

/// <summary>
/// Restores the first hub area to a saved progress stage; each later stage reapplies the earlier
/// finished steps.
/// </summary>
public class StateLoader_1stHUB : MonoBehaviour
{
    public enum MyState
    {
        inital,
        keyArea,            // swoosh window complete, standing on top of the elevator
        keyAreaFinished,    // went inside key area, keyBarrier is gone, decorative pedestalAnimationLogic down
        abilityUnlocked,    // went to ability pedestal and interacted with it
        abilityUnlockedComplete,    // portal created completed. Dialog ended
    }
    
    public Transform playerSpawnPos_arriving; // spawn on top of elevator
    public Transform playerSpawnPos_atPortal;
    public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
    public UnlockAbility_Generic unlockAbilityLogic;
    public RotatingLift rotatingLift;
    public KeyBarrierCluster keyBarrier;
    
    void SetKeyAreaFinished()
    {
        pedestalAnimationLogic.SetLoad_Finished();
        rotatingLift.transform.position = rotatingLift.targetDown.position;
        rotatingLift.transform.rotation = rotatingLift.targetDown.rotation;
        rotatingLift.liftStationUp.CloseDoor();
    }
	
	public void LoadSceneState(MyState myState) {
		
        // The initial state needs no changes because the scene is authored in that state.
        switch (myState) {
            case MyState.keyArea:
                keyBarrier.SetLoad_MovedUp();
                rotatingLift.LoadCompleted();
                break;
            case MyState.keyAreaFinished:
                SetKeyAreaFinished();
                break;
            case MyState.abilityUnlocked:
            {
                SetKeyAreaFinished();
                unlockAbilityLogic.PreAbilityUnlock(true);
                break;
            }
            case MyState.abilityUnlockedComplete:
            {
                SetKeyAreaFinished();
                unlockAbilityLogic.LoadCompleted();
                break;
            }
        }
    }
}
