/*
 * Steers one fish of a swarm toward a target point each frame. The swarm's leader takes its
 * targets from the swarm, and each other fish follows a point scattered around its targetFish. A
 * moving player within 1.75 units, or a call to ForceScare, sends the fish 2 to 3.25 units away
 * from the player, with turning and swimming sped up for a short while. Every new target is bent
 * away from swarm colliders by raycasts. The yaw change of each frame is smoothed into rotToApply,
 * which LateUpdate adds to the tail and subtracts from the head after the animation pose is
 * applied.
 */
using UnityEngine;

public class SmallFish : MonoBehaviour
{
	public float randomRange = 1f;

	public SmallFishSwarm swarm;

	public Transform targetFish;

	public bool canBeScared;

	public Transform tailJoint;

	public Transform headJoint;

	private Vector3 target;

	private Animator animator;

	private float instanceSpeedScale = 1f;

	/// <summary>
	/// Starts large so no scare boost applies at spawn; a scare sets it negative, which lengthens
	/// the boosts.
	/// </summary>
	private float timeSinceScare = 1000f;

	private const float tailAddMultiplier = 10f;

	private Quaternion tailAddRotation;

	private Quaternion tailAddRotation_prev;

	private float rotationY_prev;

	private float rotToApply;

	private float timeSinceNewTarget;

	private bool pause;

	private float isPausedTimer;

	private bool scareNextFrame;

	private static readonly int _SwimFastFrac = Animator.StringToHash("_SwimFastFrac");

	private static readonly int _AnimOffset = Animator.StringToHash("_Offset");

	private RaycastHit _ray_hit;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start()
	{
		animator = GetComponent<Animator>();
		if (swarm.fishLeader == this)
		{
			target = swarm.transform.position;
		}
		else
		{
			target = targetFish.position;
		}
		instanceSpeedScale = Random.Range(0.9f, 1.1f);
		animator.SetFloat(_AnimOffset, Random.Range(0f, 1f));
		animator.keepAnimatorStateOnDisable = true;
	}

	public void ForceScare()
	{
		scareNextFrame = true;
	}

	private void Update()
	{
		Vector3 toTarget = Vector3.Normalize(target - base.transform.position);
		// Yaw in degrees, with 0 facing +z; a target straight along +z gives atan2(-1, 0) = -90°,
		// plus 90 = 0.
		float targetYaw = Mathf.Atan2(0f - toTarget.z, toTarget.x) * 57.29578f + 90f;
		// Adds a ±5° wobble whose phase differs per fish.
		targetYaw += Mathf.Sin(Time.time * instanceSpeedScale + instanceSpeedScale * 20f) * 5f;
		// Turning runs up to 4× faster right after a scare, fading back to normal over one second.
		float scareTurnBoost = 1f + 3f * Mathf.InverseLerp(1f, 0f, timeSinceScare);
		float leaderTurnScale = 1f;
		if (this == swarm.fishLeader)
		{
			// The leader turns at half rate, giving the followers smoother paths.
			leaderTurnScale = 0.5f;
		}
		Quaternion rotation = base.transform.localRotation;
		float y = Mathf.LerpAngle(rotation.eulerAngles.y, targetYaw, Time.deltaTime * scareTurnBoost * leaderTurnScale);
		rotation = Quaternion.Euler(0f, y, 0f);
		base.transform.localRotation = rotation;
		float y2 = rotation.eulerAngles.y;
		tailAddRotation_prev = tailAddRotation;
		// This frame's yaw change, smoothed with the previous value so the tail swings rather than
		// jumps.
		tailAddRotation = Quaternion.Euler(0f, rotationY_prev - y2, 0f);
		tailAddRotation = Quaternion.Slerp(tailAddRotation_prev, tailAddRotation, Time.deltaTime * 15f);
		rotationY_prev = y2;
		rotToApply = tailAddRotation.eulerAngles.y;
		float pauseSpeedScale = 1f;
		if (pause)
		{
			isPausedTimer += Time.deltaTime;
			// While paused, speed drops from 1 to 0.8 over two seconds.
			pauseSpeedScale = 0.8f + 0.2f * Mathf.InverseLerp(2f, 0f, isPausedTimer);
		}
		timeSinceScare += Time.deltaTime;
		// Speed runs up to 3× right after a scare, fading over 1.5 s.
		float scareSpeedBoost = 1f + 2f * Mathf.InverseLerp(1.5f, 0f, timeSinceScare);
		// toTarget is unit length, so this term stays at 1 unless the target sits on the fish.
		float distanceSpeedBoost = 1f + 1f * Mathf.InverseLerp(4f, 16f, toTarget.sqrMagnitude);
		if (this == swarm.fishLeader)
		{
			distanceSpeedBoost = 1f;
		}
		float swimSpeed = pauseSpeedScale * scareSpeedBoost * distanceSpeedBoost;
		animator.SetFloat(_SwimFastFrac, swimSpeed);
		// Heading vector rebuilt from the new yaw; for y = 0 it gives (0, 0, 1).
		float headingRad = (y - 90f) * ((float)System.Math.PI / 180f);
		Vector3 heading = new Vector3(Mathf.Cos(headingRad), 0f, 0f - Mathf.Sin(headingRad));
		Vector3 position = base.transform.position;
		// Moves swimSpeed·deltaTime units along the heading, because Lerp toward position +
		// heading covers that fraction of one unit.
		position = Vector3.Lerp(position, position + heading, Time.deltaTime * swimSpeed);
		base.transform.position = position;
		timeSinceNewTarget += Time.deltaTime;
		// The scare check runs only while the player has nonzero velocity or a forced scare is
		// pending.
		if (canBeScared && ((Globals.player.GetVelocity().sqrMagnitude > 0f) || scareNextFrame))
		{
			Vector3 toPlayer = Globals.player.transform.position - base.transform.position;
			float scareDistance = 1.75f;
			if (timeSinceScare < 0.5f)
			{
				scareDistance = 2.2f;
			}
			if ((toPlayer.sqrMagnitude < scareDistance * scareDistance && timeSinceScare > 0.65f) || scareNextFrame)
			{
				scareNextFrame = false;
				timeSinceScare = Random.Range(-1f, 0.3f);
				pause = false;
				// A negative value delays the next retarget by 0.6 to 1.2 s beyond the usual 0.75
				// s.
				timeSinceNewTarget = Random.Range(-1.2f, -0.6f);
				// Flees 2 to 3.25 units directly away from the player, plus up to 1.75 of random
				// sideways jitter per axis.
				target = base.transform.position - toPlayer.normalized * Random.Range(2f, 3.25f) + new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)) * 1.75f;
				target = AdjustTargetTowardsCollision(target);
			}
		}
		// Retargets only after 0.75 s since the last target, and only when the toTarget test or a
		// pause allows it.
		if (!(timeSinceNewTarget > 0.75f) || !(toTarget.sqrMagnitude < 1f || pause))
		{
			return;
		}
		// A 12.5% chance to pause, which holds for up to about 3 s. A fish that is already paused
		// always resumes at the next retarget.
		if (Random.Range(0f, 1f) > 0.875f && !pause)
		{
			pause = true;
			isPausedTimer = 0f;
			timeSinceNewTarget = Random.Range(-2.2f, 0.2f);
		}
		else
		{
			pause = false;
			timeSinceNewTarget = Random.Range(-0.2f, 0.2f);
		}
		if (this == swarm.fishLeader)
		{
			target = swarm.GetLeaderTargetPosition();
		}
		else
		{
			// Followers aim at a random point within ±randomRange of targetFish on each horizontal
			// axis.
			target = targetFish.position + new Vector3(Random.Range(0f - randomRange, randomRange), 0f, Random.Range(0f - randomRange, randomRange));
		}
		target = AdjustTargetTowardsCollision(target);
	}

	private Vector3 AdjustTargetTowardsCollision(Vector3 targetPoint)
	{
		// Without a colliderParent the target is returned unchanged.
		if (swarm.colliderParent != null)
		{
			Vector3 position = base.transform.position;
			Vector3 toTargetPoint = targetPoint - position;
			Ray ray = default(Ray);
			ray.origin = position;
			ray.direction = toTargetPoint;
			// The ray stops at the target, so colliders beyond it are ignored.
			float magnitude = toTargetPoint.magnitude;
			for (int i = 0; i < swarm.colliders.Length; i++)
			{
				// The first collider in array order that is hit wins, not the nearest one.
				if (swarm.colliders[i].Raycast(ray, out _ray_hit, magnitude))
				{
					// Reflects the travel direction off the surface and places the new target 3
					// units out from the hit point.
					Vector3 bounceDir = Vector3.Reflect(ray.direction, _ray_hit.normal);
					targetPoint = _ray_hit.point + bounceDir * 3f;
					return targetPoint;
				}
			}
		}
		return targetPoint;
	}

	private void LateUpdate()
	{
		// Runs after the Animator has posed the joints, so the offset is added on top of the
		// animation; the smoothed yaw change is scaled by 10.
		float tailYaw = rotToApply * tailAddMultiplier;
		tailJoint.localEulerAngles += new Vector3(0f, tailYaw, 0f);
		headJoint.localEulerAngles -= new Vector3(0f, tailYaw, 0f);
	}
}
