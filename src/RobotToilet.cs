/*
 * Swallows a bot, plays a flush animation and spits the bot out of an exit. A bot entering the
 * trigger is either taken at once with instaFlush or sent to walk here. ReceiveRobot parents it to
 * the holder and either waits for the plate or flushes immediately with autoFlush. A flush
 * triggers the animator and starts a timer; after 4 seconds AnimationDone releases the bot.
 * Release happens once per toilet, after which the holder and trigger object are disabled.
 */
using Gameplay;
using UnityEngine;

public class RobotToilet : MonoBehaviour, IRobotReceiver
{
	public Animator animator;

	public PressurePlateInteractive pressurePlateInteractive;

	public CollisionEvents collisionEvents;

	public Transform robotHolder;

	private OrbBot _transportedRobot;

	private bool _didReceiveRobot;

	private bool _animationDone;

	[DraggablePoint]
	public Vector3 waypointAfterFlush;

	[DraggablePoint]
	public Vector3 flushDestination;

	public Transform toiletExit;

	public float spitOutForce;

	public bool autoFlush;

	public bool instaFlush;

	private int _playHash = Animator.StringToHash("Play");

	/// <summary>
	/// -1 means no flush is running; Update counts only from 0 upward.
	/// </summary>
	private float _timer = -1f;

	private bool _toiletIsActive = true;

	public void Start()
	{
		if (pressurePlateInteractive != null)
		{
			pressurePlateInteractive.plateDown += PressurePlateInteractiveOnPlateDown;
			pressurePlateInteractive.SetIsSealedOff(true);
		}
		collisionEvents.OnTriggerEnterEvent += TriggerForRobotOnOnTriggerForRobotEnterEvent;
	}

	private void PressurePlateInteractiveOnPlateDown()
	{
		animator.SetTrigger(_playHash);
		_timer = 0f;
	}

	private void Update()
	{
		if (!(_timer <= -1f))
		{
			_timer += Time.deltaTime;
			// Fixed 4 second wait before releasing the bot, independent of the animation's length.
			if (_timer > 4f)
			{
				AnimationDone();
			}
		}
	}

	public void ReceiveRobot(OrbBot robot)
	{
		_transportedRobot = robot;
		robot.transform.SetParent(robotHolder);
		robot.transform.position = robotHolder.position;
		if (pressurePlateInteractive != null)
		{
			pressurePlateInteractive.SetIsSealedOff(false);
		}
		if (autoFlush)
		{
			robot.SetActiveState(state: false);
			animator.SetTrigger(_playHash);
			_timer = 0f;
		}
	}

	/// <summary>
	/// Guarded so the release runs once; the flag is never cleared, so the toilet works a single
	/// time.
	/// </summary>
	public void AnimationDone()
	{
		if (!_animationDone)
		{
			_transportedRobot.transform.SetParent(null, worldPositionStays: true);
			_transportedRobot.transform.position = flushDestination;
			robotHolder.gameObject.SetActive(false);
			collisionEvents.transform.gameObject.SetActive(false);
			// Stops the timer so Update does not call this again.
			_timer = -1f;
			_transportedRobot.SetActiveState(state: true);
			_animationDone = true;
			_transportedRobot.transform.SetParent(null, worldPositionStays: true);
			_transportedRobot.SetActiveState(state: true);
			_transportedRobot.JumpPadJump(toiletExit.forward * spitOutForce);
			// The bot ends at the exit point after the launch velocity is applied, so the earlier
			// move to flushDestination does not remain.
			_transportedRobot.transform.position = toiletExit.position;
		}
	}

	public void SetActive(bool state)
	{
		_toiletIsActive = state;
	}

	public Vector3 GetRobotDockPosition()
	{
		return transform.position;
	}

	public Vector3 GetAttachPosition()
	{
		return transform.position;
	}

	private void TriggerForRobotOnOnTriggerForRobotEnterEvent(Collider coll)
	{
		// SetActive only gates this entry check; a bot already inside is unaffected.
		if (!_didReceiveRobot && _toiletIsActive)
		{
			OrbBot componentInParent = coll.GetComponentInParent<OrbBot>();
			if (!(componentInParent == null))
			{
				_didReceiveRobot = true;
				if (instaFlush)
				{
					// instaFlush freezes the body, hides the carried orb and deactivates the bot
					// before taking it directly, skipping the walk to the receiver.
					componentInParent.Rigidbody.isKinematic = true;
					componentInParent.SetNavAgentActive(state: false);
					componentInParent.orbContainer.GetOrb().gameObject.SetActive(false);
					componentInParent.SetDeactivated();
					ReceiveRobot(componentInParent);
				}
				else
				{
					componentInParent.GotoReceiver(this, OrbRobotKeyHole.KeyHoleType.Ground, false);
				}
			}
		}
	}

	[ContextMenu("Move Flush Waypoint Here")]
	private void MoveHere()
	{
		waypointAfterFlush = transform.position;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.DrawCube(waypointAfterFlush, Vector3.one);
	}
}
