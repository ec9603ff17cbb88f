/*
 * Restores the suitcase warp puzzles for three saved points, and each state includes the work of
 * the one before it. keyHiveReached finishes the first pedestal and closes the emitters.
 * keyHiveFinished also finishes the key hive and loads the amber explosion as completed at the
 * hive's target position. dysonDoorOpens adds the second pedestal, the second tissue scaler, both
 * key barriers removed by key and the key killer opened.
 */
using UnityEngine;


	public class StateLoader_Teleport_SuitcaseWarpPuzzles : MonoBehaviour
	{
		public Transform playerSpawnPos;

		[Space]
		public Transform playerSpawnPosKeyHive;
		public CameraBlendBox cameraBlendBoxKeyHive;
		
		[Space]
		public Transform playerSpawnPosKeyHiveFinished;
		public CameraBlendBox cameraBlendBoxKeyHiveFinished;

		[Space]
		public WarpPoint warpPoint;
		public WarpPoint warpPointTop;
		
		[Space]
		public Ch1HUBMainPedestalAnimationLogic warpPedestalLogicFirst;
		public Ch1HUBMainPedestalAnimationLogic warpPedestalLogicSecond;
		public Tel_portalTissueScaler tissueScalerSecond;
		public Tel_CloseTransversiumEmittersAtSuitcase tel_CloseTransversiumEmittersAtSuitcase;

		[Space]
		public KeyHiveWithAmber keyHive;
		public KeyAmberExplosion amberExplosion;

		[Space]
		public KeyBarrierCluster keyBarrierFirst;
		public KeyBarrierCluster keyBarrierSecond;
		public KeyKiller keyKiller;

		public void LoadSceneState(MyState myState)
		{
			// The amber target position is read before the switch for every state. So keyHive must
			// be assigned even for keyHiveReached, which does not use the position.
			Vector3 targetAmberPos = this.keyHive.GetTargetAmberPos();

			switch (myState)
			{
				case MyState.keyHiveReached:
				{
					this.warpPedestalLogicFirst.SetLoad_Finished();
					this.tel_CloseTransversiumEmittersAtSuitcase.LoadFinished();
				}
					break;
				case MyState.keyHiveFinished:
				{
					// targetAmberPos was already read before SetLoad_Finished runs here.
					this.keyHive.SetLoad_Finished();
					this.amberExplosion.LoadCompleted(targetAmberPos);
					this.warpPedestalLogicFirst.SetLoad_Finished();
					this.tel_CloseTransversiumEmittersAtSuitcase.LoadFinished();
				}
					break;
				case MyState.dysonDoorOpens:
				{
					this.keyHive.SetLoad_Finished();
					this.amberExplosion.LoadCompleted(targetAmberPos);
					this.warpPedestalLogicFirst.SetLoad_Finished();
					this.tel_CloseTransversiumEmittersAtSuitcase.LoadFinished();
					this.warpPedestalLogicSecond.SetLoad_Finished();
					this.tissueScalerSecond.LoadFinished();
					this.keyBarrierFirst.SetLoad_RemovedByKey();
					this.keyBarrierSecond.SetLoad_RemovedByKey();
					this.keyKiller.SetLoad_Open();
				}
					break;
			}
		}
		
		/// <summary>
		/// There are no explicit numbers, so keyHiveReached is 0, keyHiveFinished is 1 and
		/// dysonDoorOpens is 2.
		/// </summary>
		public enum MyState
		{
			keyHiveReached,
			keyHiveFinished,
			dysonDoorOpens,
		}
	}
