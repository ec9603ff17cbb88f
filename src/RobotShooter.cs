/*
 * Loads a bot and fires it with a jump when its pressure plate goes down. The first bot to enter
 * the trigger is sent to this receiver; ReceiveRobot stores it, turns off its navigation and
 * unseals the plate. Pressing the plate launches the bot along shootAim rotated by the shooter's
 * world yaw and seals the plate again. Once the bot has left its jumping state, the shooter
 * accepts a new bot. An optional pull rotator turns the shooter within aimRange.
 */
using Gameplay;
using UnityEngine;

public class RobotShooter : MonoBehaviour, IRobotReceiver
{
	private OrbBot _loadedRobot;

	public PressurePlateInteractive pressurePlateInteractive;

	private bool _didReceiveRobot;

	public Vector3 shootAim;

	public CollisionEvents collisionEvents;

	public Transform robotSpot;

	private bool _didShoot;

	private float _shootTime;

	public PullRotater pullRotator;

	public float aimRange;

	private Vector3 startRotEuler;

	private void Start()
	{
		startRotEuler = transform.localEulerAngles;
		collisionEvents.OnTriggerEnterEvent += TriggerForRobotOnOnTriggerForRobotEnterEvent;
		pressurePlateInteractive.plateDown += PressurePlateInteractiveOnPlateDown;
		pressurePlateInteractive.SetIsSealedOff(true);
	}

	private void TriggerForRobotOnOnTriggerForRobotEnterEvent(Collider coll)
	{
		// Only one bot is claimed until a shot has completed.
		if (_didReceiveRobot)
		{
			return;
		}
		OrbBot componentInParent = coll.GetComponentInParent<OrbBot>();
		if (!(componentInParent == null))
		{
			componentInParent.GotoReceiver(this, OrbRobotKeyHole.KeyHoleType.Ground, false);
			_didReceiveRobot = true;
		}
	}

	private void PressurePlateInteractiveOnPlateDown()
	{
		// The plate is unsealed only after ReceiveRobot, so a loaded bot is expected here.
		_loadedRobot.JumpPadJump(Quaternion.Euler(0f, transform.eulerAngles.y, 0f) * shootAim);
		_loadedRobot.enabled = true;
		_loadedRobot.SetGFXActive(state: true);
		pressurePlateInteractive.SetIsSealedOff(true);
		_didShoot = true;
		_shootTime = Time.time;
	}

	private void Update()
	{
		// Resets only after the launched bot stops jumping, so another bot cannot be loaded
		// mid-flight.
		if (_didShoot && !_loadedRobot.IsInJumpingState())
		{
			_loadedRobot = null;
			_didShoot = false;
			_didReceiveRobot = false;
		}
		if (pullRotator != null)
		{
			// The aim yaw is the placed rotation plus aimRange times the pull fraction.
			transform.localRotation = Quaternion.Euler(new Vector3(startRotEuler.x, startRotEuler.y + aimRange * pullRotator.GetPullFracValue(), startRotEuler.z));
		}
	}

	public void ReceiveRobot(OrbBot robot)
	{
		_loadedRobot = robot;
		_loadedRobot.SetNavAgentActive(state: false);
		pressurePlateInteractive.SetIsSealedOff(false);
	}

	public Vector3 GetRobotDockPosition()
	{
		return robotSpot.position;
	}

	public Vector3 GetAttachPosition()
	{
		return robotSpot.position;
	}
}
