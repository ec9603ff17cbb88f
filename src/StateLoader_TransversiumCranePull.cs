/*
 * Restores the crane pull section. dronesTookOff hides the take-off drones folder and the culling
 * trigger named for enabling them, marks the pull crane finished and closes the iris door. inital
 * changes nothing.
 */
using UnityEngine;


	public class StateLoader_TransversiumCranePull : MonoBehaviour
	{
		public GameObject dronesTakingOffFolder;
		public IrisDoorBehavior irisDoorBehavior;
		public PullCrane pullCrane;
		public GameObject cullingTriggerEnableDrones;

		public void LoadSceneState(MyState myState)
		{
			switch (myState)
			{
				case MyState.inital:
				{
					//Nothing needs to be set
				}
					break;
				case MyState.dronesTookOff:
				{
					this.dronesTakingOffFolder.SetActive(false);
					this.cullingTriggerEnableDrones.SetActive(false);
					this.pullCrane.SetLoad_Finished();
					this.irisDoorBehavior.SetLoad_Closed();
				}
					break;
			}
		}

		public enum MyState
		{
			inital = 0,
			dronesTookOff = 1,
		}
	}
