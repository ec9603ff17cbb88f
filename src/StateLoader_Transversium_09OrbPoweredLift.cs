/*
 * Restores the orb powered lift. liftFinished loads the lift as finished, while
 * liftFinishedAndMovedBack only enables the lift's move-back door collider. Both states hide the
 * bird.
 */
using UnityEngine;


	public class StateLoader_Transversium_09OrbPoweredLift : MonoBehaviour
	{
		public NewMultiOrbLift newMultiOrbLift;
		public GameObject bird;

		public void LoadSceneState(MyState myState)
		{
			switch (myState)
			{
				case MyState.liftFinished:
				{
					this.newMultiOrbLift.LoadFinished();
					this.bird.gameObject.SetActive(false);
				}
					break;
				case MyState.liftFinishedAndMovedBack:
				{
					// This state does not call LoadFinished on the lift; it only sets the
					// collider's enabled flag.
					this.newMultiOrbLift.moveBackColliderDoor.enabled = true;
					this.bird.gameObject.SetActive(false);
				}
					break;
			}
		}
	
		public enum MyState
		{
			inital = 0,
			liftFinished = 1,
			liftFinishedAndMovedBack = 2,
		}
	}
