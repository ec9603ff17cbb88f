/*
 * Restores the key switch and first warp point section. keyBarrierUp only raises the key barrier
 * cluster. firstWarpPointOpened also finishes the vertical lift and the first warp point logic.
 * dysonDoorOpens finishes those two again and removes the barrier by key instead of raising it. It
 * then finishes the key switch and opens the Dyson door and its custom camera.
 */
using UnityEngine;


	public class StateLoader_Transversium_03KeySwitchAndFirstWarppoint : MonoBehaviour
	{
		public Elevator verticalLift;
		public Ch1FirstWarpPointLogic ch1FirstWarpPointLogic;
		public KeyBarrierCluster keyBarrierCluster;

		[Space]
		public Transform spawnPosFirstWarp;
		public Transform spawnPosDysonDoor;
		public CameraBlendBox cameraBlendBoxDysonDoor;
		
		public KeySwitch keySwitch;
		public KeyDoorBehavior dysonDoor;
		public Ch1FirstKeyDoorCustomCamera ch1FirstKeyDoorCustomCamera;

		/// <summary>
		/// Values that have no case, such as inital, leave the scene unchanged.
		/// </summary>
		public void LoadSceneState(MyState myState)
		{
			switch (myState)
			{
				case MyState.inital:
				{
					//Nothing needs to be set
				}
					break;
				case MyState.keyBarrierUp:
				{
					this.keyBarrierCluster.SetLoad_MovedUp();
				}
					break;
				case MyState.firstWarpPointOpened:
				{
					this.verticalLift.SetLoad_Finished();
					this.ch1FirstWarpPointLogic.SetLoad_Finished();
					this.keyBarrierCluster.SetLoad_MovedUp();
				}
					break;
				case MyState.dysonDoorOpens:
				{
					this.verticalLift.SetLoad_Finished();
					this.ch1FirstWarpPointLogic.SetLoad_Finished();
					this.keyBarrierCluster.SetLoad_RemovedByKey();
					
					this.keySwitch.SetLoad_Finished();
					this.dysonDoor.OpenDoor();
					this.ch1FirstKeyDoorCustomCamera.LoadFinished();
				}
					break;
			}
		}

		/// <summary>
		/// The values run from 0 to 4 in order of progress.
		/// </summary>
		public enum MyState
		{
			inital = 0,
			keyBarrierUp = 1,
			firstWarpPointOpened = 2,
			dysonDoorOpens = 3,
			finished = 4
		}
	}
