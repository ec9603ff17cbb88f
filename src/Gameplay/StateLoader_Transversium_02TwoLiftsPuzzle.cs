/*
 * Restores the two-lifts puzzle. The finished state moves both lifts to their other position, and
 * inital leaves the scene as it is. The two spawn transforms are not read in this class.
 */
using UnityEngine;

namespace Gameplay
{
    public class StateLoader_Transversium_02TwoLiftsPuzzle : MonoBehaviour
    {
        public Transform twoLiftsSpawnPos;
		public Transform puzzleFinished_playerSpawnPos;

		public Lift liftTop;
		public Lift liftBottom;
		
        public void LoadSceneState(MyState myState)
        {
	        switch (myState)
	        {
		        case MyState.inital:
		        {
			        //Nothing is needed to set
		        }
			        break;
		        case MyState.finished:
		        {
			        // Both lifts get the same call, so their order does not change the result.
			        this.liftTop.SetLoad_SetToOtherPos();
			        this.liftBottom.SetLoad_SetToOtherPos();
		        }
			        break;
	        }
        }

        public enum MyState
        {
	        inital = 0,
	        finished = 1
        }
    }
}
