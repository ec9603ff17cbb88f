/*
 * Restores the second hub to one of four progress states. The states are cumulative. Every state
 * after inital first reapplies the cloak-orb-fetched layout: pedestal finished, occlusion spot
 * hidden, rotating lift parked at its lower target with the upper station door closed. The two
 * ability states then differ only in the unlock call. abilityUnlocked calls
 * PreAbilityUnlock(true), and abilityUnlockedComplete calls LoadCompleted.
 */
using UnityEngine;



public class StateLoader_Bullet_2ndHub : MonoBehaviour
{

    public enum MyState
    {
        inital,
        cloakOrbFetched,
        abilityUnlocked,
        abilityUnlockedComplete,
    }

    public Transform playerSpawnPos;

    public Transform playerSpawnPos_AtPortal;

    public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
    public RotatingLift rotatingLift;

    public UnlockAbility_Generic unlockCloakAbility;

    public GameObject occlusionSpot;

    /// <summary>
    /// The lift is placed directly at targetDown's position and rotation with no animation. Then
    /// the upper station's door is closed.
    /// </summary>
    private void SetCloakOrbFetched()
    {
        pedestalAnimationLogic.SetLoad_Finished();

        occlusionSpot.SetActive(false);

        rotatingLift.transform.position = rotatingLift.targetDown.position;
        rotatingLift.transform.rotation = rotatingLift.targetDown.rotation;
        rotatingLift.liftStationUp.CloseDoor();
    }

    public void LoadSceneState(MyState myState)
    {
        switch(myState)
        {
            // inital reaches only this default branch, which leaves the scene untouched.
            default: break;

            case MyState.cloakOrbFetched:
                SetCloakOrbFetched();
                break;

            case MyState.abilityUnlocked:

                SetCloakOrbFetched();

                // This stops at the pre-unlock step. The complete state below calls LoadCompleted
                // instead of this.
                unlockCloakAbility.PreAbilityUnlock(true);

                break;

            case MyState.abilityUnlockedComplete:

                SetCloakOrbFetched();
                unlockCloakAbility.LoadCompleted();

                break;
        }
        
    }

}
