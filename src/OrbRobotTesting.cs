/*
 * A test controller. While the left mouse button is held, a raycast from the cursor moves the
 * pointer onto the collider it hits, and the body walks toward the pointer: it is snapped to the
 * ground below, slowed on slopes, partly tilted to the ground normal, and feeds Forward, Right and
 * Speed to the animator. Start adds a FastIKFabric solver to each limb's end joint. LateUpdate
 * runs after the animation, places each limb's target on the ground under the animated foot and
 * solves the IK.
 */
using UnityEngine;

public class OrbRobotTesting : MonoBehaviour
{
	public float moveSpeed = 4f;
	public float accelerationSpeed = 5f;
	public float slopeAlignAmount = 0.5f;

	public Animator animator;
	public Transform pointerTransform;
	private RaycastHit _mouse_hit;
	private RaycastHit _ground_hit;

	public IKLimb[] IKLimbs;

	[System.Serializable]
	public class IKLimb
	{
		public Transform targetTransform;

		public Transform endJointTransform;
		public Transform poleVectorTransform;
		[HideInInspector]
		public FastIKFabric ikScript;
		[HideInInspector]
		public Transform firstJointTransform;
	}

	public AnimationCurve longLegDownDampingCurve;
	public AnimationCurve longLegUpDampingCurve;

	private bool _isMoving;
	private float _acceleration;
	private float _slopeFactor;

	private void Start()
	{
		for (int i = 0; i < IKLimbs.Length; i++)
		{
			IKLimb limb = IKLimbs[i];
			// Takes the end joint's grandparent as the first joint, so each limb is treated as a
			// three-bone chain.
			limb.firstJointTransform = limb.endJointTransform.parent.parent;
			limb.ikScript = limb.endJointTransform.gameObject.AddComponent<FastIKFabric>();
			limb.ikScript.Target = limb.targetTransform;
			limb.ikScript.Pole = limb.poleVectorTransform;
			limb.ikScript.Iterations = 3;
			// Three solver iterations per solve, with a snap-back strength of 0.3.
			limb.ikScript.SnapBackStrength = 0.3f;
		}
	}

	private void Update()
	{
		// Uses the pointer position from before this frame's raycast moves it.
		Vector3 dir = (pointerTransform.position - transform.position).normalized;

		if (Input.GetMouseButton(0))
		{
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out _mouse_hit))
			{
				pointerTransform.position = _mouse_hit.point;
			}
		}

		UpdateMovement(dir, Input.GetMouseButton(0));
	}

	private void UpdateMovement(Vector3 dir, bool isMoving)
	{
		if (isMoving && !_isMoving)
		{
			animator.CrossFadeInFixedTime("Walk", 0.1f);
		}
		else if (!isMoving && _isMoving)
		{
			animator.CrossFadeInFixedTime("ActiveIdle", 0.2f);
		}

		_isMoving = isMoving;

		// Ramps between 0 and 1. With accelerationSpeed 5, it takes 0.2 seconds to reach full
		// speed or to stop.
		_acceleration = Mathf.Clamp01(_acceleration + Time.deltaTime * (isMoving ? accelerationSpeed : -accelerationSpeed));

		Vector3 pos = transform.position;
		Quaternion rot = animator.transform.rotation;

		Ray ray = new Ray();
		// Starting 10 units up means ground as much as 10 units above the body is still found.
		ray.origin = transform.position + Vector3.up * 10f;
		ray.direction = Vector3.down;

		float slopeAngle = 0f;

		dir *= _acceleration;

		if (Physics.Raycast(ray, out _ground_hit))
		{
			pos = new Vector3(pos.x, _ground_hit.point.y, pos.z);
			rot = Quaternion.FromToRotation(Vector3.up, _ground_hit.normal);
			slopeAngle = Vector3.Angle(Vector3.up, _ground_hit.normal);
		}

		// Flat ground gives 1, a 45° slope gives 0 and 90° gives -1. The move multiplier
		// 0.3·factor + 0.7 is then 1.0 on flat ground and 0.7 at 45°.
		_slopeFactor = 1f - (slopeAngle / (45f)) * 1f;
		pos += dir * Time.deltaTime * moveSpeed * (_slopeFactor * 0.3f + 0.7f);
		transform.position = pos;

		// Each frame moves 4% of the way toward a rotation that is slopeAlignAmount of the way
		// from upright to the ground-normal rotation.
		animator.transform.rotation = Quaternion.Lerp(animator.transform.rotation, Quaternion.Lerp(Quaternion.Euler(0, 0, 0), rot, slopeAlignAmount), 0.04f);

		float forward = Vector3.Dot(transform.forward, dir);
		float right = Vector3.Dot(transform.right, dir);

		// On slopes the animation parameters are scaled by between 0.8 (at 45°) and 1 (flat).
		animator.SetFloat("Forward", forward * (_slopeFactor * 0.2f + 0.8f));
		animator.SetFloat("Right", right * (_slopeFactor * 0.2f + 0.8f));
		// Equals 1 at the default moveSpeed of 4.
		animator.SetFloat("Speed", moveSpeed / 4f);
	}

	public void LateUpdate()
	{
		for (int i = 0; i < IKLimbs.Length; i++)
		{
			IKLimb limb = IKLimbs[i];

			// Each target starts at the animated foot position before the ground corrections.
			limb.targetTransform.position = limb.endJointTransform.position;

			Ray ray = new Ray();
			ray.origin = limb.targetTransform.position + Vector3.up * 10f;
			ray.direction = Vector3.down;

			if (Physics.Raycast(ray, out _ground_hit))
			{
				float slopeAngle = Vector3.Angle(Vector3.up, _ground_hit.normal);
				float differenceHeight = _ground_hit.point.y - transform.position.y;

				// The target is pulled toward the body's position along the line to the ground
				// hit. Below the body, the pull is the down curve at the slope angle times the
				// height gap; above it, the pull is the up curve evaluated at slope angle times
				// height gap.
				if (differenceHeight < 0f)
				{
					limb.targetTransform.position -= (_ground_hit.point - transform.position).normalized * longLegDownDampingCurve.Evaluate(Mathf.Abs(slopeAngle)) * Mathf.Abs(differenceHeight);
				}
				else
				{
					limb.targetTransform.position -= (_ground_hit.point - transform.position).normalized * longLegUpDampingCurve.Evaluate(Mathf.Abs(slopeAngle) * Mathf.Abs(differenceHeight));
				}
			}

			ray = new Ray();
			ray.origin = limb.targetTransform.position + Vector3.up * 10f;
			ray.direction = Vector3.down;

			// A second ray snaps the corrected target onto the ground, raised by the foot's height
			// in the animator's local space.
			if (Physics.Raycast(ray, out _ground_hit))
			{
				Vector3 yPos = animator.transform.InverseTransformPoint(limb.endJointTransform.position);
				limb.targetTransform.position = _ground_hit.point + new Vector3(0f, yPos.y, 0f);
			}

			limb.ikScript.ResolveIK();
		}
	}
}
