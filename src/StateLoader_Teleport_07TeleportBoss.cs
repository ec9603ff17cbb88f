/*
 * When the bossDead state is loaded, every GameObject in teleportBossStuffToTurnOff is
 * deactivated; inital changes nothing.
 */
using UnityEngine;


	public class StateLoader_Teleport_07TeleportBoss : MonoBehaviour
	{
		public GameObject[] teleportBossStuffToTurnOff;

		public void LoadSceneState(MyState myState)
		{
			switch (myState)
			{
				case MyState.bossDead:
					// An empty array leaves nothing to disable.
					for (int i = 0; i < this.teleportBossStuffToTurnOff.Length; i++)
					{
						this.teleportBossStuffToTurnOff[i].SetActive(false);
					}
					break;
			}
		}

		public enum MyState
		{
			inital = 0,
			bossDead = 1
		}
	}
