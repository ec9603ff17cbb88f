/*
 * Decides whether a hit destroys the bullet switch, and once it has, sends the warp lift back to
 * station 1. The switch is armed only while the bridge is closed, the left-area containers are
 * empty and the lift is left of this object. The lift is sent back when the player enters a
 * trigger while no orb sits on the lift.
 */
using UnityEngine;

public class Tel_OrbLiftCloseDownLogic : MonoBehaviour
{
	public UniverseBridgeGate universeBridge;
	public OrbContainer[] orbContainersInLeftArea;
	public WarpLift warpLift;
	public OrbContainer orbContainerOnLift;

	public Gameplay.BulletSwitch bulletSwitch;
	public CollisionEvents moveLiftBackTrigger;

	/// <summary>
	/// Once set, whether by LoadFinished or after sending the lift back, it stops all handlers and
	/// Update.
	/// </summary>
	bool finished;

	bool bulletSwitchDestroyed;

	void Start()
	{
		bulletSwitch.switchActivated += BulletSwitch_switchActivated;
		moveLiftBackTrigger.OnTriggerEnterEvent += MoveLiftBackTrigger_OnTriggerEnterEvent;
	}

	public void LoadFinished()
	{
		finished = true;
		bulletSwitch.gameObject.SetActive(false);
	}

	void MoveLiftBackTrigger_OnTriggerEnterEvent(Collider coll)
	{
		if(finished)
			return;
		if(coll == Globals.player.collider)
		{
			// Both conditions are needed, so entering before the switch is destroyed, or with an
			// orb on the lift, does nothing.
			if(bulletSwitchDestroyed && orbContainerOnLift.GetOrb() == null)
			{
				warpLift.MoveBackToStation1();
				finished = true;
			}
		}
	}

	void BulletSwitch_switchActivated()
	{
		if(finished)
			return;
		// This reads the value Update last wrote, so it records destruction only if the switch was
		// armed at hit time.
		if(bulletSwitch.destroyedOnHit)
		{
			bulletSwitchDestroyed = true;
		}
	}
	
	/// <summary>
	/// Returns true when the array is empty.
	/// </summary>
	bool NoOrbsLeftBehind()
	{
		bool orbsLeftBehind = false;
		for(int i = 0 ; i < orbContainersInLeftArea.Length ; i++)
		{
			if(orbContainersInLeftArea[i].GetOrb() != null)
			{
				orbsLeftBehind = true;
				break;
			}
		}
		return !orbsLeftBehind;
	}

	void Update()
	{
		if(finished)
			return;
		// After destruction, Update stops rewriting destroyedOnHit.
		if(!bulletSwitchDestroyed)
		{
			if(universeBridge.IsClosed() && NoOrbsLeftBehind() && warpLift.transform.position.x < transform.position.x)
			{
				bulletSwitch.destroyedOnHit = true;
			}
			else
			{
				bulletSwitch.destroyedOnHit = false;
			}
		}
	}
}
