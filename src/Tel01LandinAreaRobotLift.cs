/*
 * Drives a lever-operated lift that carries the orb robot, and ties the lift's sounds and blocking
 * colliders to the lever position. A trigger records whether the robot is standing on the lift.
 * While the lever's pull fraction is strictly between its ends, the robot is handed the lift
 * transform through SetTransformMoving. Once the fraction reaches either end, the robot is
 * released to idle. Every frame also plays a one-shot impact sound near each end and runs a
 * looping move sound scaled by lever speed. It also switches each side's player collider and nav
 * mesh obstacle according to which end the lever sits at.
 */
using BitCode;
using Gameplay;
using UnityEngine;
using UnityEngine.AI;

public class Tel01LandinAreaRobotLift : MonoBehaviour
{
	/// <summary>
	/// Lever speed that maps to 1 when audio parameters are normalised.
	/// </summary>
	private readonly float maxSpeed = 16f;

	public PullRotater pullRotater;

	public NavMeshObstacle navMeshObstacleRight;

	public NavMeshObstacle navMeshObstacleLeft;

	public OrbBot orbBot;

	public Vector3 platformOffset;

	[Header("Triggers")]
	public CollisionEvents robotOnLiftTrigger;

	/// <summary>
	/// Changed by the trigger callbacks only when the collider belongs to an OrbBot.
	/// </summary>
	private bool _robotOnLift;

	/// <summary>
	/// True while the robot is attached to the lift, so SetTransformMoving and SetIdle each run
	/// once per trip instead of every frame.
	/// </summary>
	private bool _transformMoving;

	[Header("Waypoints")]
	public Transform robotWaitTarget;

	public Transform liftTransform;

	public Transform towardsBotHoleWaypoint;

	public Transform botHoleWaypoint;

	public Transform waypointAtFence;

	[Header("PlayerColliders")]
	public Collider playerColliderLeft;

	public Collider playerColliderRight;

	[Header("Audio")]
	public AudioSourceController platformMoveAud;

	private AudioParameter moveSpeedParam;

	private bool platformMoveAudIsPlaying;

	[Space]
	public AudioSourceController impactAud;

	private AudioParameter impactSpeedParam;

	private bool impactAudPlayed;

	[Range(0f, 0.1f)]
	public float impactAudioFrac;

	[Space]
	public AudioMove pullAudioMove;

	private void Start()
	{
		robotOnLiftTrigger.OnTriggerEnterEvent += OnRobotOnLiftTriggerEnter;
		robotOnLiftTrigger.OnTriggerExitEvent += RobotOnLiftTriggerExit;
		// Starting obstacle states. Afterwards, Update changes each side's obstacle only on the
		// frame its player collider flips.
		navMeshObstacleRight.enabled = true;
		navMeshObstacleLeft.enabled = false;
		moveSpeedParam = new AudioParameter(platformMoveAud, "filtered_speed", this);
		impactSpeedParam = new AudioParameter(impactAud, "speed", this);
	}

	private void SetWaypoint(Transform waypoint)
	{
		orbBot.customFollowTransform = waypoint;
	}

	private void OnRobotOnLiftTriggerEnter(Collider coll)
	{
		if (!(coll.transform.GetComponentInParent<OrbBot>() == null))
		{
			_robotOnLift = true;
		}
	}

	private void RobotOnLiftTriggerExit(Collider coll)
	{
		if (!(coll.transform.GetComponentInParent<OrbBot>() == null))
		{
			_robotOnLift = false;
		}
	}

	private float NormalizedSpeedParam()
	{
		// Example: a speed of 8 gives 8/16 = 0.5, and any speed above 16 clamps to 1.
		return Mathf.Clamp(pullAudioMove.GetCurrentSpeed(), 0f, maxSpeed) / maxSpeed;
	}

	private void Update()
	{
		// The 0.001 and 0.999 bounds mean the robot attaches only after the lever has actually
		// left an end stop.
		if (_robotOnLift && !_transformMoving && pullRotater.GetPullFracValue() > 0.001f && pullRotater.GetPullFracValue() < 0.999f)
		{
			orbBot.SetTransformMoving(liftTransform, platformOffset);
			_transformMoving = true;
		}
		// Release needs the fraction at exactly 0 or 1, so a lever paused mid-travel keeps the
		// robot attached.
		if (_transformMoving && _robotOnLift && (pullRotater.GetPullFracValue() >= 1f || pullRotater.GetPullFracValue() <= 0f))
		{
			SetWaypoint(null);
			orbBot.SetIdle();
			_transformMoving = false;
		}
		// With impactAudioFrac 0.05, the impact plays once when the fraction goes below 0.05 or
		// above 0.95. It re-arms only after the fraction returns into 0.05 to 0.95.
		if (pullRotater.GetPullFracValue() < impactAudioFrac || pullRotater.GetPullFracValue() > 1f - impactAudioFrac)
		{
			if (!impactAudPlayed)
			{
				impactSpeedParam.Set(NormalizedSpeedParam());
				Audio.Play(impactAud, this);
				impactAudPlayed = true;
			}
		}
		else
		{
			impactAudPlayed = false;
		}
		// The loop starts on the first frame with movement and gets a fresh speed value every
		// moving frame. It stops on the first frame the speed is 0.001 or less.
		if (pullAudioMove.GetCurrentSpeed() > 0.001f)
		{
			if (!platformMoveAudIsPlaying)
			{
				Audio.Play(platformMoveAud, this);
				moveSpeedParam.Set(NormalizedSpeedParam());
				platformMoveAudIsPlaying = true;
			}
			else
			{
				moveSpeedParam.Set(NormalizedSpeedParam());
			}
		}
		else if (platformMoveAudIsPlaying)
		{
			Audio.Stop(platformMoveAud, this);
			platformMoveAudIsPlaying = false;
		}
		// The left collider and obstacle are off only while the lever is fully at 1, and the right
		// ones only while it is fully at 0. The enabled checks make each switch happen once per
		// crossing.
		if (playerColliderLeft.enabled && pullRotater.GetPullFracValue() >= 1f)
		{
			navMeshObstacleLeft.enabled = false;
			playerColliderLeft.enabled = false;
		}
		else if (!playerColliderLeft.enabled && pullRotater.GetPullFracValue() < 1f)
		{
			navMeshObstacleLeft.enabled = true;
			playerColliderLeft.enabled = true;
		}
		if (playerColliderRight.enabled && pullRotater.GetPullFracValue() <= 0f)
		{
			navMeshObstacleRight.enabled = false;
			playerColliderRight.enabled = false;
		}
		else if (!playerColliderRight.enabled && pullRotater.GetPullFracValue() > 0f)
		{
			navMeshObstacleRight.enabled = true;
			playerColliderRight.enabled = true;
		}
	}
}
