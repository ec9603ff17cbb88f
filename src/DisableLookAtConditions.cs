/*
 * Turns off a LookAt when a linked pressure plate goes down or a bullet switch fires. It also does
 * so, while the player is inside an area trigger and the LookAt is active, when the player's
 * carried orb or key matches an enabled flag.
 */
using UnityEngine;
using Gameplay;

public class DisableLookAtConditions : MonoBehaviour
{
	public LookAt lookAt;
	public CollisionEvents areaTrigger;
	public bool disableIfOrbCarried;
	public bool disableIfOrbNOTCarried;
	public bool disableIfKeyCarried;
	public PressurePlateInteractive disableIfButtonPressed;
	public BulletSwitch disableIfBulletSwitchHit;

	bool playerInsideArea;

	// Use this for initialization
	void Start ()
	{
		// areaTrigger is required, because these subscriptions have no null check, unlike the
		// optional plate and switch below.
		areaTrigger.OnTriggerEnterEvent += AreaTrigger_OnTriggerEnterEvent;
		areaTrigger.OnTriggerExitEvent += AreaTrigger_OnTriggerExitEvent;

		if (disableIfButtonPressed)
		{
			disableIfButtonPressed.plateDown += DisableIfButtonPressed_plateDown;
		}
		if (disableIfBulletSwitchHit)
		{
			disableIfBulletSwitchHit.switchActivated += DisableIfBulletSwitchHit_switchActivated;
		}
	}

	void DisableIfBulletSwitchHit_switchActivated()
	{
		lookAt.DeactivateLookAt();
	}

	void DisableIfButtonPressed_plateDown()
	{
		lookAt.DeactivateLookAt();
	}

	void AreaTrigger_OnTriggerEnterEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInsideArea = true;
		}
	}
	void AreaTrigger_OnTriggerExitEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInsideArea = false;
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// The flags are checked every frame the player is inside, so picking up or dropping an orb
		// or key there deactivates the LookAt at once.
		if (playerInsideArea && lookAt.isActive)
		{
			if (disableIfOrbCarried && Globals.player.GetCarriedOrb() != null)
			{
					lookAt.DeactivateLookAt();
			}
			// With both orb flags set, the LookAt is deactivated whatever the orb state.
			if (disableIfOrbNOTCarried && Globals.player.GetCarriedOrb() == null)
			{
					lookAt.DeactivateLookAt();
			}
			if (disableIfKeyCarried && Globals.player.GetKeyFollowingPlayer() != null)
			{
				lookAt.DeactivateLookAt();
			}
		}
	}
}
