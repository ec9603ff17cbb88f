/*
 * Restores the transporter start area to a saved progress point. The caller passes a MyState
 * value, and LoadSceneState puts the hatches, the camera follower, the transporter and the awake
 * camera into their loaded poses. The states build on each other, so each later case repeats the
 * calls of the earlier ones and adds more. The inital value has no case and changes nothing.
 */
using UnityEngine;

namespace Gameplay
{
	public class StateLoader_Teleport_TransporterStartArea : MonoBehaviour
	{
		/// <summary>
		/// The spawn position and the camera blend box are not read by LoadSceneState.
		/// </summary>
		public Transform spawnPos;

		[Space]
		public CameraBlendBox cameraBlendBoxTransporterStartArea;

		[Space]
		public Transporter transporter;
		public CustomCam_FollowFlyOrbsAfterLift cameraFollow;
		public CustomCam_TransporterAwake customCam_TransporterAwake;

		[Space]
		public OrbContainerHatch containerHatchLeft;
		public OrbContainerHatch containerHatchRight;

		public void LoadSceneState(MyState myState)
		{
			switch (myState)
			{
				case MyState.transporterAreaReached:
				{
					this.cameraFollow.LoadCompleted();
				}
					break;
				case MyState.botAndBridgesComplete:
				{
					//Ths state will only be reached when the container on the left has taken off (renders the left hatch useless)
					this.containerHatchRight.LoadFinished();
					this.cameraFollow.LoadCompleted();
				}
					break;
				case MyState.transporterReady:
				{
					// Both hatches are finished from transporterReady on, while
					// botAndBridgesComplete finishes only the right one.
					this.containerHatchLeft.LoadFinished();
					this.containerHatchRight.LoadFinished();
					this.cameraFollow.LoadCompleted();
				}
					break;
				case MyState.finished:
				{
					this.containerHatchLeft.LoadFinished();
					this.containerHatchRight.LoadFinished();
					this.cameraFollow.LoadCompleted();
					// Only the finished state loads the transporter and the awake camera as
					// finished.
					this.transporter.SetLoad_Finished();
					customCam_TransporterAwake.SetLoad_Finished();
				}
					break;
			}
		}
		
		/// <summary>
		/// The values run from 0 to 4 in the order of progress through the area.
		/// </summary>
		public enum MyState
		{
			inital = 0,
			transporterAreaReached = 1,
			botAndBridgesComplete = 2,
			transporterReady = 3,
			finished = 4,
		}
	}
}
