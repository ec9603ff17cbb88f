/*
 * Restores the birth canyon section for a saved point. The intro state switches on the intro
 * sequence object. The slopesCompleted state puts the retracting slope, the pressure plate, its
 * cable and the slope scaler straight into their completed state without replaying them.
 */
using UnityEngine;

namespace Gameplay
{
    public class StateLoader_Transversium_00BirthCanyon : MonoBehaviour
    {
        public GameObject introSequenceLogic;
        public Transform startPos;
        
        [Space]
        public Tra_RetractingSlope retractingSlope;
        
        [Space]
        public PressurePlateInteractive pressurePlate;
        public PressurePlateCable pressurePlateCable;
        public SlopeScaler slopeScaler;
        
        public void LoadSceneState(MyState myState)
        {
           switch (myState)
            {
                case MyState.intro:
                {
                    // The intro case does nothing besides activating the sequence object.
                    this.introSequenceLogic.SetActive(true);
                } 
                    break;
                case MyState.slopesCompleted:
                {
                    this.retractingSlope.LoadCompleted();
                    this.pressurePlate.LoadCompleted();
                    // The cable is switched on together with the plate's completed load, so both
                    // show the solved state.
                    this.pressurePlateCable.CableOn();
                    this.slopeScaler.LoadCompleted();
                }
                    break;
            }
        }

        public enum MyState
        {
            intro = 0,
            slopesCompleted = 1
        }
    }
}
