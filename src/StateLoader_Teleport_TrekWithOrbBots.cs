/*
 * Restores the trek with two orb bots for four saved points. dysonDoorOpens finishes the key
 * switch, completes the mimic key receiver and starts the door opening. finished and bossDead both
 * ready the boss bridge, activate both bots, attach each bot to its own key hole, disable the
 * third bot path trigger and complete the door. bossDead also tells the bridge that the boss was
 * defeated.
 */
using UnityEngine;


	public class StateLoader_Teleport_TrekWithOrbBots : MonoBehaviour
	{
		/// <summary>
		/// The spawn transforms, blend box and warp point are not read by LoadSceneState.
		/// </summary>
		public Transform playerSpawnPosDysonDoor;
		public CameraBlendBox cameraBlendBoxDysonDoor; //Same as player spawn pos if loading after dyson door has opened

		[Space]
		public Transform playerSpawnPos;
		
		[Space]
		public KeySwitch keySwitch;
		public GaldanexKeyReceiver mimicKeyReceiver;
		public Tel_TwoOrbBotsKeyDoorLogic doorLogic;

		[Space]
		public WarpPoint warpPoint;

		/// <summary>
		/// Bots pair with key holes by number: orbBot1 goes with orbBotKeyHole1 and orbBot2 with
		/// orbBotKeyHole2.
		/// </summary>
		public Gameplay.OrbBot orbBot1;
		public Gameplay.OrbBot orbBot2;
		public OrbRobotKeyHole orbBotKeyHole1;
		public OrbRobotKeyHole orbBotKeyHole2;
		public BossBridgePoweredByOrbs bossBridgePoweredByOrbs;

		public GameObject activateThirdBotPathTrigger;

		public void LoadSceneState(MyState myState)
		{

			switch (myState)
			{
				case MyState.inital:
				{
					//Nothing needs to be set
				}
					break;
				case MyState.dysonDoorOpens:
				{
					this.keySwitch.SetLoad_Finished();
					this.mimicKeyReceiver.LoadCompleted();
					// This only starts the door opening, while the later states call LoadCompleted
					// on the door logic instead.
					this.doorLogic.LoadDoorOpening();
				}
					break;
				case MyState.finished:
				{
					this.bossBridgePoweredByOrbs.SetLoad_AllBotHolesReady();
					
					// The bots are activated before they are attached, so they are active when
					// SetLoad_AttachedToKeyHole runs.
					this.orbBot1.gameObject.SetActive(true);
					this.orbBot2.gameObject.SetActive(true);
					this.orbBot1.SetLoad_AttachedToKeyHole(this.orbBotKeyHole1);
					this.orbBot2.SetLoad_AttachedToKeyHole(this.orbBotKeyHole2);
					this.activateThirdBotPathTrigger.SetActive(false); //Player already activated it
					
					this.doorLogic.LoadCompleted();
				}
					break;
				case MyState.bossDead:
				{
					this.bossBridgePoweredByOrbs.SetLoad_AllBotHolesReady();
					
					this.orbBot1.gameObject.SetActive(true);
					this.orbBot2.gameObject.SetActive(true);
					this.orbBot1.SetLoad_AttachedToKeyHole(this.orbBotKeyHole1);
					this.orbBot2.SetLoad_AttachedToKeyHole(this.orbBotKeyHole2);
					this.activateThirdBotPathTrigger.SetActive(false); //Player already activated it
					
					// This runs after both bots are attached and before the door is completed.
					this.bossBridgePoweredByOrbs.CloakOrTeleportBossDefeated();
					this.doorLogic.LoadCompleted();
				}
					break;
			}
		}
		
		public enum MyState
		{
			inital = 0,
			dysonDoorOpens = 1,
			finished = 2,
			bossDead = 3
		}
	}
