/*
 * Opens or completes the second pre-sun-boss lift and can seat orbs in its carriers.
 */
using UnityEngine;

public class StateLoader_Sun_07_PreSunBoss2 : MonoBehaviour
{
	public Transform playerSpawnPos;
	public Transform playerSpawnCompletePos;

	[Space]
	public SunLift sunLift;
	public SunBossJumpButton jumpButton;
	[Space]
	public SunLiftSphere carrierBulletOrb;
	public SunLiftSphere carrierCloakOrb;


	public void LoadOpened()
	{
		sunLift.LoadOpened();
	}

	/// <summary>
	/// Both orbs default to null and are checked separately, so either carrier can be filled on its
	/// own; the jump button and lift complete in every case.
	/// </summary>
	public void LoadCompleted(Orb bulletOrb = null, Orb cloakOrb = null)
	{
		if (bulletOrb)
		{
			carrierBulletOrb.LoadComplete(bulletOrb);
		}
		if (cloakOrb)
		{
			carrierCloakOrb.LoadComplete(cloakOrb);
		}

		jumpButton.LoadCompleted();
		sunLift.LoadCompleted();
	}
}
