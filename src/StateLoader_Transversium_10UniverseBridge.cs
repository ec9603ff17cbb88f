/*
 * Restores the universe bridge area, where doneAndBridgeOrbSwitchRetracted completes the aperture
 * logic. inital and arrivedOnLift, which has no case, change nothing. The spawn point, blend box,
 * warp point and orb container are not read here.
 */
using UnityEngine;


	public class StateLoader_Transversium_10UniverseBridge : MonoBehaviour
	{
		public Transform spawnPoint_universeBridgeArea;
		public CameraBlendBox camBoxAtSpawn;
		
		public WarpPoint bulletDelayWarpPoint;
		
		public ApertureLogic apertureLogic;

		[Space]
		public OrbContainer orbContainerLeft;

		public void LoadSceneState(MyState myState)
		{
			switch (myState)
			{
				case MyState.inital:
				{
					//Nothing is needed to set
				}
					break;
				case MyState.doneAndBridgeOrbSwitchRetracted:
				{
					this.apertureLogic.LoadCompleted();
				}
					break;
			}
		}

		public enum MyState
		{
			inital = 0,
			arrivedOnLift = 1,
			doneAndBridgeOrbSwitchRetracted = 2,
		}
	}
