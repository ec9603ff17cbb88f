/*
 * Applies one saved MyState to the sun key hive: inital changes nothing, inside raises the key
 * barrier, and finished marks the amber key hive done.
 */
using UnityEngine;

public class StateLoader_Sun_02KeyHive : MonoBehaviour
{
	public Transform playerSpawnPos;
	public CameraBlendBox playerSpawnCamera;
	public KeyHiveWithAmber keyHiveWithAmber;
	public KeyBarrierCluster keyBarrier;
	
	public enum MyState
	{
		inital,
		inside,
		finished
	}

	/// <summary>
	/// The cases are exclusive, so finished does not also raise the barrier.
	/// </summary>
	public void LoadSceneState(MyState myState)
	{
		switch (myState)
		{
			case MyState.inital:
				break;
			case MyState.inside:
				keyBarrier.SetLoad_MovedUp();
				break;
			case MyState.finished:
				keyHiveWithAmber.SetLoad_Finished();
				break;
			default:
				break;
		}
	}
}
