/*
 * Lets the player steer a movable hole through robot grass by pulling a physics orb, and makes
 * bots that enter it follow it. Each frame, grass patches containing the hole hide their small
 * patches near it, and other patches are restored. While the player carries the pull orb, a
 * waypoint is placed ahead of the hole along the pull direction, and the hole itself moves once
 * the pull force reaches a minimum. Bots entering the trigger are redirected to that waypoint and
 * get their earlier follow target back when they leave.
 */
using Gameplay;
using UnityEngine;

public class RobotGrassControllableHole : MonoBehaviour
{
	public PullPhysicsOrb pullPhysicsOrb;

	public float moveSpeed;

	public float minimumPullForce;

	public Transform holeWaypoint;

	public float waypointMoveAheadAmount = 1f;

	public RobotGrassPatch[] robotGrassPatches;

	public float cullDistance = 3f;

	private Transform _previousFollowTransform;

	private OrbBot _currentBot;

	public Transform[] waypoints;

	private void Update()
	{
		RobotGrassPatch[] robotGrassPatches = this.robotGrassPatches;
		foreach (RobotGrassPatch robotGrassPatch in robotGrassPatches)
		{
			if (robotGrassPatch.bounds.Contains(transform.position))
			{
				robotGrassPatch.CullSmallPatches(transform.position, cullDistance);
			}
			else
			{
				robotGrassPatch.ActivateAllPatches();
			}
		}
		// Steering happens only while the carried orb is this puller's orb.
		if (!(Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb))
		{
			return;
		}
		// The waypoint leads the hole by pull force times waypointMoveAheadAmount, so bots follow
		// a point that grows farther ahead under a stronger pull.
		holeWaypoint.localPosition = pullPhysicsOrb.GetPullDirection() * (pullPhysicsOrb.GetPullbackForce() * waypointMoveAheadAmount);
		if (!(pullPhysicsOrb.GetPullbackForce() < minimumPullForce))
		{
			transform.position += pullPhysicsOrb.GetPullDirection() * (pullPhysicsOrb.GetPullbackForce() * (Time.deltaTime * moveSpeed));
		}
	}

	/// <summary>
	/// Starts from the first waypoint and switches to any waypoint with a lower z that is still
	/// more than 1 unit ahead of the hole in z; if the first waypoint is behind the hole, none can
	/// qualify and it is returned. An empty array throws on the first index.
	/// </summary>
	private Vector3 GetCurrentGotoPosition()
	{
		Transform target = waypoints[0];
		Transform[] array = waypoints;
		foreach (Transform waypoint in array)
		{
			if (waypoint.position.z < target.position.z && transform.position.z + 1f < waypoint.position.z)
			{
				target = waypoint;
			}
		}
		return target.position;
	}

	private void OnTriggerEnter(Collider other)
	{
		OrbBot componentInParent = other.GetComponentInParent<OrbBot>();
		if (!(componentInParent == null))
		{
			_currentBot = componentInParent;
			// Only the first custom follow target seen is stored, so later bots do not overwrite
			// it.
			if (_previousFollowTransform == null && componentInParent.customFollowTransform != null)
			{
				_previousFollowTransform = componentInParent.customFollowTransform;
			}
			componentInParent.customFollowTransform = holeWaypoint;
			componentInParent.SetFollowSpeed(6f, 8f);
			componentInParent.trackMinimumThreshold = 0.25f;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		OrbBot componentInParent = other.GetComponentInParent<OrbBot>();
		if (componentInParent == null)
		{
			return;
		}
		// Restores the bot that is leaving.
		componentInParent.customFollowTransform = _previousFollowTransform;
		componentInParent.SetFollowSpeed(3f, 8f);
		componentInParent.trackMinimumThreshold = 3f;
		if (_currentBot == componentInParent)
		{
			_currentBot = null;
		}
	}
}
