/*
 * Restores the orb bot and cloak section. BridgeComplete activates the ability adjust trigger.
 * CloakComplete attaches the orb bot to the key hole passed in by the caller and completes the
 * pipe entrance.
 */
using Gameplay;
using UnityEngine;


	public class StateLoader_Teleport_04OrbBotAndCloak : MonoBehaviour
	{
		public Transform spawnPos;
		public CameraBlendBox cameraBlendBox;
		public OrbRevealAbilityAdjustTrigger abilityAdjustTrigger;
		
		[Space]
		public OrbBot orbBot;

		[Space]
		public PipeEntrance pipeEntrance;

		/// <summary>
		/// orbBotKeyHole is used only for CloakComplete, and that branch does not call LoadActive
		/// on the trigger.
		/// </summary>
		public void LoadSceneState(State state, OrbRobotKeyHole orbBotKeyHole)
		{
			if(state == State.BridgeComplete)
			{
				this.abilityAdjustTrigger.LoadActive();
			}
			else if(state == State.CloakComplete)
			{
				this.orbBot.SetLoad_AttachedToKeyHole(orbBotKeyHole);
				this.pipeEntrance.LoadCompleted();
			}
		}
		
		public enum State
		{
			BridgeComplete = 0,
			CloakComplete = 1
		}
	}
