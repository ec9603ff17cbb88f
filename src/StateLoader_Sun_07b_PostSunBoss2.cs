/*
 * For the second sun boss arena, bossDefeated puts the arena handler straight into its complete
 * state, and inital leaves the scene as built.
 */
using Gameplay.Bosses.Sun;
using UnityEngine;

public class StateLoader_Sun_07b_PostSunBoss2 : MonoBehaviour
{
	public Transform playerSpawnPos;
	public SunBossArenaHandler arenaHandler;
	

	public enum MyState
	{
		inital,
		bossDefeated
	}

	public void LoadSceneState(MyState myState)
	{
		switch (myState)
		{
			case MyState.inital:
				break;
			case MyState.bossDefeated:
				arenaHandler.SetCompleteStateDirectly();
				break;
			default:
				break;
		}
	}
}
