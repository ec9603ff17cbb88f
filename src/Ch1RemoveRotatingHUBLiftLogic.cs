/*
 * Sends the rotating HUB lift down for good once the player meets a trigger condition, and manages
 * the lift container's auto-close flag. In key mode the player must enter with a key following.
 * Otherwise they must carry an orb while the lift container has put-down disabled and either hub
 * container holds an orb. After that, Update waits until 0.25 seconds pass or the player moves
 * horizontally toward the lift.
 */
using UnityEngine;

public class Ch1RemoveRotatingHUBLiftLogic : MonoBehaviour
{
	public RotatingLift rotatingLift;
	public OrbContainer hubOrbContainer1, hubOrbContainer2;
	public OrbSwitchForLiftAnimation liftOrbContainerAnimated;
	public CollisionEvents startRotationTrigger;
	public bool useOnlyIfPlayerHasKeyInstead = false;

	bool rotatedAway = false, readyToRotateAway = false;
	float rotateAwayTimer = 0;
	bool autoCloseEnabled;

	void Start()
	{
		startRotationTrigger.OnTriggerEnterEvent += StartRotationTrigger_OnTriggerEnterEvent;
	}

	private void StartRotationTrigger_OnTriggerEnterEvent(Collider coll)
	{
		if (readyToRotateAway || rotatedAway)
		{
			return;
		}
		if (useOnlyIfPlayerHasKeyInstead)
		{
			if (coll == Globals.player.collider)
			{
				if (Globals.player.GetKeyFollowingPlayer() != null)
				{
					readyToRotateAway = true;
				}
			}
		}
		else if (coll == Globals.player.collider && liftOrbContainerAnimated.orbContainer.disablePutDown && Globals.player.GetCarriedOrb())
		{
			if (hubOrbContainer1.GetOrb() != null || hubOrbContainer2.GetOrb() != null)
			{
				readyToRotateAway = true;
			}
		}
	}

	void Update()
	{
		// After the lift has gone down, the auto-close flag is no longer adjusted.
		if(rotatedAway)
		{
			return;
		}
		if (readyToRotateAway && !rotatedAway)
		{
			rotateAwayTimer += Time.deltaTime;

			Vector3 velnorm = Globals.player.GetVelocity();
			velnorm.y = 0;
			velnorm.Normalize();

			Vector3 liftDirFromPlayer = rotatingLift.transform.position - Globals.player.transform.position;
			liftDirFromPlayer.y = 0;
			liftDirFromPlayer.Normalize();

			// A zero horizontal velocity normalizes to zero and gives a dot of 0, so a standing
			// player waits out the 0.25 seconds. Walking straight at the lift gives 1 and fires at
			// once.
			if (rotateAwayTimer > 0.25f || Vector3.Dot(velnorm, liftDirFromPlayer) > 0)
			{
				rotatedAway = true;
				rotatingLift.MoveDown();
				rotatingLift.DisableFutureMoveOrders();
			}
		}
 		
		if (useOnlyIfPlayerHasKeyInstead)
		{
			if (Globals.player.GetKeyFollowingPlayer())
			{
				liftOrbContainerAnimated.SetAutoCloseWhenOrbRemoved(true);
			}
		}
		else
		{
			if (liftOrbContainerAnimated.orbContainer.GetOrb() != null)
			{
				if (hubOrbContainer1.GetOrb() != null || hubOrbContainer2.GetOrb() != null)
				{
					liftOrbContainerAnimated.SetAutoCloseWhenOrbRemoved(true);
				}
			}

			if (liftOrbContainerAnimated.autoCloseWhenOrbRemoved)
			{
				if (hubOrbContainer1.GetOrb() == null && hubOrbContainer2.GetOrb() == null)
				{
					liftOrbContainerAnimated.SetAutoCloseWhenOrbRemoved(false);
				}
			}
		}
	}
}
