/*
 * Sets the first pre-sun-boss lift to opened or completed.
 */
using UnityEngine;

public class StateLoader_Sun_05_PreSunBoss1 : MonoBehaviour
{
	public Transform playerSpawnPos;
	public Transform playerSpawnCompletePos;

	[Space]
	public SunLift sunLift;
	public SunBossJumpButton jumpButton;
	public SunLiftSphere carrier;
	

	public void LoadOpened()
	{
		sunLift.LoadOpened();
	}

	/// <summary>
	/// A null or destroyed orb skips the carrier, because Unity's bool conversion is false for
	/// both; the jump button and lift still complete.
	/// </summary>
	public void LoadCompleted(Orb orb)
	{
		if(orb)
		{
			carrier.LoadComplete(orb);
		}

		jumpButton.LoadCompleted();
		sunLift.LoadCompleted();
	}
}
