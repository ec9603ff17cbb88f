/*
 * Restores the universe bridge area of the teleport level for one of five saved points. Each later
 * state repeats the splitting lift calls, then adds the pedestal, the tissue scaler, the barrier
 * cluster and the bridge gate. At finished it also adds the second barrier, the key camera trigger
 * and the orb lift close-down. The first barrier cluster is only moved up while the bridge
 * sequence runs, and it is removed by key at finished.
 */
using UnityEngine;


	public class StateLoader_Teleport_08UniverseBridge : MonoBehaviour
	{
		/// <summary>
		/// The spawn points, blend boxes, warp point and orbContainerAtBulletField are not read by
		/// LoadSceneState.
		/// </summary>
		public Transform playerSpawnPos_splitterLiftDone;
		public Transform playerSpawnPos;

		public CameraBlendBox camBlendBoxAtPlayerSpawn_splitterLift;
		public CameraBlendBox camBlendBoxAtPlayerSpawn;

		public UniverseBridgeGate universeBridgeGate;

		public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
		public Tel_portalTissueScaler tissueScaler;
		public KeyBarrierCluster barrierCluster;
		
		public OrbContainer orbContainerAtBulletField;

		public Tel_SplittingLift splittingLift;
		/// <summary>
		/// Each segment is loaded finished one by one after the lift itself; an empty array skips
		/// that step.
		/// </summary>
		public Tel_SplittingLift_segment[] splittingLiftSegments;

		public WarpPoint warpPoint;

		public KeyBarrierCluster secondKeyBarrierCluster;
		public CameraChangeOverTimeTrigger cameraChangeOverTimeTrigger_playerWithKey;

		public Tel_OrbLiftCloseDownLogic tel_OrbLiftCloseDownLogic;
		
		public void LoadSceneState(MyState myState)
		{
			switch (myState)
			{
				case MyState.inital:
				{
					//Nothing needs to be set
				}
					break;
				case MyState.splitterLanded:
				{
					this.splittingLift.LoadFinished();
					for (int i = 0; i <this.splittingLiftSegments.Length; i++)
					{
						this.splittingLiftSegments[i].LoadFinished();	
					}
				}
					break;
				// warpPedestalOpened sets the pedestal, the tissue and the barrier first, then
				// repeats the splitterLanded work.
				case MyState.warpPedestalOpened:
				{
					this.pedestalAnimationLogic.SetLoad_Finished();
					this.tissueScaler.LoadFinished();
					this.barrierCluster.SetLoad_MovedUp();
					
					this.splittingLift.LoadFinished();
					for (int i = 0; i <this.splittingLiftSegments.Length; i++)
					{
						this.splittingLiftSegments[i].LoadFinished();	
					}
				}
					break;
				// This case does the same as warpPedestalOpened and opens the bridge gate last.
				case MyState.universeBridgeOpen:
				{
					this.pedestalAnimationLogic.SetLoad_Finished();
					this.tissueScaler.LoadFinished();
					this.barrierCluster.SetLoad_MovedUp();
					this.splittingLift.LoadFinished();
					for (int i = 0; i <this.splittingLiftSegments.Length; i++)
					{
						this.splittingLiftSegments[i].LoadFinished();	
					}

					this.universeBridgeGate.SetLoad_Opened();
				}
					break;
				// finished uses SetLoad_RemovedByKey instead of SetLoad_MovedUp for the first
				// barrier cluster. It also closes the gate with SetLoad_FinishedAndClosed rather
				// than opening it.
				case MyState.finished:
				{
					this.pedestalAnimationLogic.SetLoad_Finished();
					this.tissueScaler.LoadFinished();
					this.barrierCluster.SetLoad_RemovedByKey();
					this.secondKeyBarrierCluster.SetLoad_RemovedByKey();
					this.splittingLift.LoadFinished();
					for (int i = 0; i <this.splittingLiftSegments.Length; i++)
					{
						this.splittingLiftSegments[i].LoadFinished();	
					}
					this.universeBridgeGate.SetLoad_FinishedAndClosed();
					this.cameraChangeOverTimeTrigger_playerWithKey.LoadFinished();
					this.tel_OrbLiftCloseDownLogic.LoadFinished();
				}
					break;	
			}
		}

		private bool firstUpdate = true;
		
		/// <summary>
		/// The values run from 0 to 4 in the order of progress that the cases build on.
		/// </summary>
		public enum MyState
		{
			inital = 0,
			splitterLanded = 1,
			warpPedestalOpened = 2,
			universeBridgeOpen = 3,
			finished = 4,
		}
	}
