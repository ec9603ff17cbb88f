/*
 * Restores the key hive area for four saved points. reached moves the lift to its other position
 * and raises the barrier cluster. keyPuzzleSolved also finishes the hive and loads the amber
 * explosion at the hive's target position. liftMovedBack closes the door of the lift's target1,
 * deactivates the lift and removes the barrier by key.
 */
using UnityEngine;


	public class StateLoader_TransversiumKeyHive : MonoBehaviour
	{
		public Transform spawnPosKeyHiveFinished;
		public CameraBlendBox cameraBlendBoxKeyHiveFinished;

		[Space]
		public Lift lift;

		public KeyHiveWithAmber keyHive;
		public KeyAmberExplosion amberExplosion;
		public KeyBarrierCluster keyBarrierCluster;

		public void LoadSceneState(MyState myState)
		{
			switch (myState)
			{
				case MyState.inital:
				{
					//Nothing needs to be set
				}
					break;
				case MyState.reached:
				{
					this.lift.SetLoad_SetToOtherPos();

					this.keyBarrierCluster.SetLoad_MovedUp();
				}
					break;
				case MyState.keyPuzzleSolved:
				{
					this.lift.SetLoad_SetToOtherPos();
					this.keyHive.SetLoad_Finished();
					// The amber target position is read after the hive is set finished and is then
					// passed to the explosion.
					Vector3 amberPos = this.keyHive.GetTargetAmberPos();
					this.amberExplosion.LoadCompleted(amberPos);
					
					this.keyBarrierCluster.SetLoad_MovedUp();
				}
					break;
				// liftMovedBack calls neither the hive nor the explosion, and the lift's door is
				// closed before the lift object is deactivated.
				case MyState.liftMovedBack:
				{
					this.lift.target1.CloseDoor();
					this.lift.gameObject.SetActive(false);
					this.keyBarrierCluster.SetLoad_RemovedByKey();
				}
					break;
					
			}
		}

		public enum MyState
		{
			inital = 0,
			reached = 1,
			keyPuzzleSolved = 2,
			liftMovedBack = 3
		}
	}
