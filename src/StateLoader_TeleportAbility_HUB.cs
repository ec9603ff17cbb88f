/*
 * Restores the teleport ability hub. pedestalOpened finishes the pedestal and parks the rotating
 * lift at its lower target with the upper station door closed. abilityUnlocked repeats those steps
 * and then calls the teleport unlock with PreAbilityUnlock(true). This is the same pattern the
 * second hub uses for the cloak ability.
 */
using UnityEngine;

public class StateLoader_TeleportAbility_HUB : MonoBehaviour
{
    public enum MyState
    {
        inital,
        pedestalOpened,
        abilityUnlocked,
    }

    public Transform playerSpawnPos;
    public Transform playerSpawnPos_abilityunlock;

    public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
    public UnlockAbility_Generic unlockTeleportAbility;

    public RotatingLift rotatingLift;

    public void LoadSceneState(MyState myState)
    {
        switch (myState)
        {
            default: break;

            case MyState.pedestalOpened:
                pedestalAnimationLogic.SetLoad_Finished();
                // The lift is placed directly at targetDown's position and rotation with no
                // motion. Then the upper door is closed.
                rotatingLift.transform.position = rotatingLift.targetDown.position;
                rotatingLift.transform.rotation = rotatingLift.targetDown.rotation;
                rotatingLift.liftStationUp.CloseDoor();
                break;

            case MyState.abilityUnlocked:
                pedestalAnimationLogic.SetLoad_Finished();
                rotatingLift.transform.position = rotatingLift.targetDown.position;
                rotatingLift.transform.rotation = rotatingLift.targetDown.rotation;
                rotatingLift.liftStationUp.CloseDoor();

                // Only the pre-unlock step runs. No complete state is handled here.
                unlockTeleportAbility.PreAbilityUnlock(true);
                break;
        }

    }
}
