/*
 * Turns this object into a target the player's head can look at. When the player's collider enters
 * or leaves this object's trigger, it registers or unregisters itself with the player's animation
 * component, and it also unregisters when disabled or destroyed. UpdateLookAt takes the head
 * position and flat forward direction, runs the range test, and caches the target position only
 * while the test passes. IsActive and GetLookAtPosition return those cached results, so they
 * reflect the last UpdateLookAt call. The range test checks the attention angle only when the
 * target was out of range on the previous update, so a tracked target may drift wider before it is
 * dropped.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{
	public int priority;

	public bool onlyWhenPlayerIsIdle;

	[Space]
	public float distanceThreshold = -1f;

	public float attentionAngle = -1f;

	public float followBehindDistanceMin = -1f;

	public float followBehindDistanceMax = -1f;

	/// <summary>
	/// Private fields are not serialized, so these two always start at -1 and Awake sets them to
	/// 155 and 0.7.
	/// </summary>
	private float behindConeAngle = -1f;

	private float behindConeDistance = -1f;

	[SerializeField]
	public Transform _transformToLookAt;

	[ReadOnly]
	public bool isActive;

	private bool isInsideRange;

	private bool previouslyInsideRange;

	private Vector3 currentLookAtPosition;

	/// <summary>
	/// A negative field means use the default. For example, a distanceThreshold left at -1 becomes
	/// 16, while a value of 0 set in the inspector stays 0.
	/// </summary>
	private void Awake()
	{
		if (_transformToLookAt == null)
		{
			_transformToLookAt = base.transform;
		}
		if (distanceThreshold < 0f)
		{
			distanceThreshold = 16f;
		}
		if (attentionAngle < 0f)
		{
			attentionAngle = 90f;
		}
		if (followBehindDistanceMin < 0f)
		{
			followBehindDistanceMin = 1.1f;
		}
		if (followBehindDistanceMax < 0f)
		{
			followBehindDistanceMax = 3.5f;
		}
		if (behindConeAngle < 0f)
		{
			behindConeAngle = 155f;
		}
		if (behindConeDistance < 0f)
		{
			behindConeDistance = 0.7f;
		}
		// Awake always sets isActive to true, overriding any inspector value.
		isActive = true;
	}

	private void OnDestroy()
	{
		if (Globals.player != null)
		{
			Globals.player.playerAnimation.RemoveLookAt(this);
		}
	}

	private void OnDisable()
	{
		if (Globals.player != null)
		{
			Globals.player.playerAnimation.RemoveLookAt(this);
		}
	}

	private void OnTriggerEnter(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			Globals.player.playerAnimation.AddLookAt(this);
		}
	}

	private void OnTriggerExit(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			Globals.player.playerAnimation.RemoveLookAt(this);
		}
	}

	public void AddLookAtToPlayerList()
	{
		Globals.player.playerAnimation.AddLookAt(this);
	}

	public void RemoveLookAtFromPlayerList()
	{
		// The bool casts use Unity's existence check, so a destroyed player or animation component
		// is treated as missing.
		if ((bool)Globals.player && (bool)Globals.player.playerAnimation)
		{
			Globals.player.playerAnimation.RemoveLookAt(this);
		}
	}

	public void SetTransformToLookAt(Transform t)
	{
		_transformToLookAt = t;
	}

	public Transform GetTransformToLookAt()
	{
		return _transformToLookAt;
	}

	public bool IsActive()
	{
		// Both flags must hold, and the range flag comes from the last UpdateLookAt call.
		return isActive && isInsideRange;
	}

	public void DeactivateLookAt()
	{
		isActive = false;
	}

	public void ActivateLookAt()
	{
		isActive = true;
	}

	public Vector3 GetLookAtPosition()
	{
		return currentLookAtPosition;
	}

	public void UpdateLookAt(Vector3 headPosition, Vector3 animatorForwardFlat)
	{
		// When the target is inactive, the range test is skipped. Both flags then end up false, so
		// after reactivation the target must pass the attention-angle check again.
		isInsideRange = isActive && IsInsideRange(headPosition, animatorForwardFlat);
		if (isInsideRange)
		{
			// When out of range, the last in-range position is kept rather than cleared.
			currentLookAtPosition = _transformToLookAt.position;
		}
		previouslyInsideRange = isInsideRange;
	}

	public bool IsInsideRange(Vector3 headPosition, Vector3 animatorForwardFlat)
	{
		Vector3 targetPosition = _transformToLookAt.position;
		Vector3 toTarget = targetPosition - headPosition;
		float distance = toTarget.magnitude;
		if (distance > distanceThreshold)
		{
			return false;
		}
		// Behind-tolerance grows with distance, e.g. at 3.5 units t = 0.5, so with the defaults
		// behindTolerance = 1.1 + 0.5·2.4 = 2.3.
		float t = Mathf.InverseLerp(1.5f, 5.5f, distance);
		float behindTolerance = Mathf.Lerp(followBehindDistanceMin, followBehindDistanceMax, t);
		float angleToTarget = Vector3.Angle(animatorForwardFlat, toTarget);
		// The angle limit applies only to a target that is not yet tracked.
		if (!previouslyInsideRange && angleToTarget > attentionAngle)
		{
			return false;
		}
		// A target at or behind the head's flat forward direction stays tracked only while it is
		// close to the side plane. It fails when it is farther than behindTolerance from that plane, or when
		// it is beyond 155 degrees and more than 0.7 from the plane.
		if (Vector3.Dot(toTarget, animatorForwardFlat) <= 0.01f)
		{
			// The small forward offset keeps the projected point just in front of the head's plane
			// rather than on it.
			Vector3 projectedOffset = Vector3.ProjectOnPlane(toTarget, animatorForwardFlat) + animatorForwardFlat * 0.01f;
			Vector3 projectedPoint = headPosition + projectedOffset;
			float planeDistance = Vector3.Distance(targetPosition, projectedPoint);
			if (planeDistance > behindTolerance)
			{
				return false;
			}
			if (angleToTarget > behindConeAngle && planeDistance > behindConeDistance)
			{
				return false;
			}
		}
		return true;
	}
}
