/*
 * Opens or completes the third pre-sun-boss lift.
 */
using UnityEngine;

public class StateLoader_Sun_12_PreSunBoss3 : MonoBehaviour
{
	public Transform playerSpawnPos;
	public Transform playerSpawnPos_sunBoss3;
	public Transform playerSpawnCompletePos;

	[Space]
	public SunLift sunLift;
	public SunBossJumpButton jumpButton;

	[Space]
	public SunLiftSphere carrierBulletOrb;
	public SunLiftSphere carrierCloakOrb;
	public SunLiftSphere carrierTransversiumOrb;

	public void SunLiftOpened()
	{
		sunLift.LoadOpened();
	}

	/// <summary>
	/// Unlike the two earlier pre-boss loaders, this one takes no orbs and leaves all three
	/// carriers untouched.
	/// </summary>
	public void LoadCompleted()
	{
		jumpButton.LoadCompleted();
		sunLift.LoadCompleted();		
	}
}
