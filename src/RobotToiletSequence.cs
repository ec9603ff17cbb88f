/*
 * Carries a bot through a chain of pipe segments and ejects it at the end or where the chain
 * breaks. A bot entering the trigger is sent here; ReceiveRobot either waits for the plate or
 * flushes at once. Flush plays the first segment, and each segment's onDone calls AnimationDone,
 * which decides whether to continue to the next segment or spit the bot out. A spit-out point
 * within 0.5 of a linked sequence's first segment passes the bot on to that sequence instead of
 * launching it.
 */
using Gameplay;
using UnityEngine;

public class RobotToiletSequence : MonoBehaviour, IRobotReceiver
{
	public PressurePlateInteractive pressurePlateInteractive;

	public CollisionEvents collisionEvents;

	private OrbBot _transportedRobot;

	private bool _didReceiveRobot;

	private int _currentPathIndex;

	public RobotToiletPathSegment[] pathSegments;

	public Transform robotDockTransform;

	public float spitOutVelocity = 10f;

	public RobotToiletSequence[] linkedToiletSequences;

	public void Start()
	{
		if (pressurePlateInteractive != null)
		{
			pressurePlateInteractive.plateDown += Flush;
			pressurePlateInteractive.SetIsSealedOff(true);
		}
		collisionEvents.OnTriggerEnterEvent += TriggerForRobotOnOnTriggerForRobotEnterEvent;
		RobotToiletPathSegment[] array = pathSegments;
		foreach (RobotToiletPathSegment robotToiletPathSegment in array)
		{
			// All segments start connected; stretched segments overwrite this each frame from
			// their pull fraction.
			robotToiletPathSegment.SetExitConnected(state: true);
		}
	}

	private void Flush()
	{
		_currentPathIndex = 0;
		pathSegments[_currentPathIndex].Play(_transportedRobot);
		pathSegments[_currentPathIndex].onDone = AnimationDone;
	}

	public void ReceiveRobot(OrbBot robot)
	{
		_transportedRobot = robot;
		if (pressurePlateInteractive != null)
		{
			pressurePlateInteractive.SetIsSealedOff(false);
			// The plate is forced unlocked so the player can start the flush once a bot is docked.
			pressurePlateInteractive.Unlock(forceUnlock: true);
		}
		else
		{
			Flush();
		}
	}

	public void AnimationDone()
	{
		// Past the last segment the bot is ejected at that segment's exit, moving along its
		// forward direction.
		if (_currentPathIndex >= pathSegments.Length - 1)
		{
			SpitOutRobot(pathSegments[_currentPathIndex].exitTransform.position, pathSegments[_currentPathIndex].exitTransform.forward * spitOutVelocity, didFinish: true);
		}
		else if (Vector3.Distance(pathSegments[_currentPathIndex].exitTransform.position, pathSegments[_currentPathIndex + 1].transform.position) > 0.5f)
		{
			SpitOutRobot(pathSegments[_currentPathIndex].exitTransform.position, pathSegments[_currentPathIndex].exitTransform.forward * spitOutVelocity, didFinish: true);
		}
		else if (pathSegments[_currentPathIndex].ExitConnected)
		{
			_currentPathIndex++;
			if (_currentPathIndex > pathSegments.Length - 1)
			{
				SpitOutRobot(pathSegments[_currentPathIndex - 1].exitTransform.position, pathSegments[_currentPathIndex - 1].exitTransform.forward * spitOutVelocity, didFinish: true);
			}
			else
			{
				pathSegments[_currentPathIndex].Play(_transportedRobot);
				pathSegments[_currentPathIndex].onDone = AnimationDone;
			}
		}
		else
		{
			// Unhooked so a later finish of this segment cannot start another spit-out.
			pathSegments[_currentPathIndex].onDone = null;
			SpitOutRobot(pathSegments[_currentPathIndex].exitTransform.position, pathSegments[_currentPathIndex].exitTransform.forward * spitOutVelocity, didFinish: false);
		}
	}

	private void SpitOutRobot(Vector3 position, Vector3 velocity, bool didFinish)
	{
		if (linkedToiletSequences.Length != 0)
		{
			RobotToiletSequence[] array = linkedToiletSequences;
			foreach (RobotToiletSequence robotToiletSequence in array)
			{
				// Handing the bot to a linked sequence restarts its own dock flow, which flushes
				// at once when that sequence has no plate.
				if (Vector3.Distance(position, robotToiletSequence.pathSegments[0].transform.position) < 0.5f)
				{
					robotToiletSequence.ReceiveRobot(_transportedRobot);
					_didReceiveRobot = false;
					return;
				}
			}
		}
		_transportedRobot.transform.SetParent(null, worldPositionStays: true);
		_transportedRobot.SetActiveState(state: true);
		// The jump is started before the bot is moved to the exit point.
		_transportedRobot.JumpPadJump(velocity);
		_transportedRobot.transform.position = position;
		// The orb hidden by instaFlush elsewhere is shown again only if the bot still holds one.
		if (_transportedRobot.orbContainer.GetOrb() != null)
		{
			_transportedRobot.orbContainer.GetOrb().gameObject.SetActive(true);
		}
		_didReceiveRobot = false;
	}

	public void SetActive(bool state)
	{
	}

	public Vector3 GetRobotDockPosition()
	{
		if (robotDockTransform == null)
		{
			// Falls back to the first segment's origin when no dock transform is assigned; both
			// getters need at least one segment.
			return pathSegments[0].transform.position;
		}
		return robotDockTransform.position;
	}

	public Vector3 GetAttachPosition()
	{
		return pathSegments[0].transform.position;
	}

	private void TriggerForRobotOnOnTriggerForRobotEnterEvent(Collider coll)
	{
		// One bot at a time; the flag is cleared in SpitOutRobot.
		if (!_didReceiveRobot)
		{
			OrbBot componentInParent = coll.GetComponentInParent<OrbBot>();
			if (!(componentInParent == null))
			{
				_didReceiveRobot = true;
				componentInParent.GotoReceiver(this, OrbRobotKeyHole.KeyHoleType.Ground, false);
			}
		}
	}
}
