/*
 * Restores the transversium boss arena. bossDefeated turns the boss bridge off through
 * SetBridgeActive, switches off the boss culling trigger and hides the bomb beetle's GameObject.
 * initial leaves the arena untouched.
 */
using UnityEngine;


	public class StateLoader_TransversiumBossArena : MonoBehaviour
	{
		public BossBridgePoweredByOrbs bossBridge;
		public GameObject bossCullingTrigger;
		public BombBeetle bombBeetle;

		public void LoadSceneState(MyState myState)
		{
			switch (myState)
			{
				case MyState.initial:
				{
					//Nothing is needed to set						
				}
					break;
				case MyState.bossDefeated:
				{
					this.bossBridge.SetBridgeActive(false, true);
					this.bossCullingTrigger.SetActive(false);
					this.bombBeetle.gameObject.SetActive(false);
				}
					break;
			}
		}

		public enum MyState
		{
			initial = 0,
			bossDefeated = 1,
		}
	}
