// Stand-in for RootMotion.FinalIK LimbIK and IKSolverLimb: the solver keeps its chain, target, bend goal and weights;
// Update turns the first two bones of the chain so the third reaches toward the target (by the position weight),
// the middle joint bending to the side of the bend goal (the callers give a goal with either modifier). The end
// bone's own rotation is left as it is (the callers set no rotation weight).
using UnityEngine;

namespace RootMotion.FinalIK
{
	public class LimbIK : MonoBehaviour
	{
		internal LimbIK() { } // reached by reflection (AddComponent)

		public IKSolverLimb solver = new IKSolverLimb();
	}

	public class IKSolverLimb
	{
		internal IKSolverLimb() { }

		public enum BendModifier
		{
			TARGET,
			Goal,
		}

		public class Bone
		{
			internal Bone() { }

			public Transform transform;
		}

		public Transform target;
		public Transform bendGoal;
		public BendModifier bendModifier;
		public float IKPositionWeight = 1f;
		internal float IKRotationWeight = 1f;
		public Bone bone1 = new Bone(), bone3 = new Bone();
		internal Bone bone2 = new Bone();

		public bool SetChain(Transform bone1, Transform bone2, Transform bone3, Transform root)
		{
			this.bone1.transform = bone1;
			this.bone2.transform = bone2;
			this.bone3.transform = bone3;
			return true;
		}

		public void SetIKPositionWeight(float weight) => IKPositionWeight = Mathf.Clamp01(weight);
		public void SetIKRotationWeight(float weight) => IKRotationWeight = Mathf.Clamp01(weight);

		public void Update()
		{
			float weight = Mathf.Clamp01(IKPositionWeight);
			if (weight <= 0f || target == null || bone1.transform == null || bone2.transform == null || bone3.transform == null) return;
			Transform upper = bone1.transform, lower = bone2.transform, end = bone3.transform;
			Vector3 hip = upper.position, knee = lower.position;
			float upperLength = Vector3.Distance(hip, knee), lowerLength = Vector3.Distance(knee, end.position);
			if (upperLength < 1e-5f || lowerLength < 1e-5f) return;

			// The point the end heads for, part way from where it is by the weight; out of reach it stops at full stretch
			// (or full fold) on the line to it.
			Vector3 goal = Vector3.Lerp(end.position, target.position, weight);
			Vector3 toGoal = goal - hip;
			float reach = Mathf.Clamp(toGoal.magnitude, Mathf.Abs(upperLength - lowerLength) + 1e-4f, upperLength + lowerLength - 1e-4f);
			Vector3 along = toGoal.sqrMagnitude > 1e-10f ? toGoal.normalized : (end.position - hip).normalized;

			// The side the knee goes to: toward the bend goal, else where it bends now; across the line to the goal.
			Vector3 side = (bendGoal != null ? bendGoal.position : knee) - hip;
			side -= along * Vector3.Dot(side, along);
			if (side.sqrMagnitude < 1e-10f) side = Vector3.Cross(along, Mathf.Abs(along.y) < 0.9f ? Vector3.up : Vector3.right);
			side.Normalize();

			// The triangle hip - knee - goal with the bone lengths as two sides.
			float cosHip = (upperLength * upperLength + reach * reach - lowerLength * lowerLength) / (2f * upperLength * reach);
			float hipAngle = Mathf.Acos(Mathf.Clamp(cosHip, -1f, 1f));
			Vector3 newKnee = hip + (along * Mathf.Cos(hipAngle) + side * Mathf.Sin(hipAngle)) * upperLength;
			Vector3 newEnd = hip + along * reach;

			upper.rotation = Quaternion.FromToRotation(knee - hip, newKnee - hip) * upper.rotation;
			knee = lower.position;
			lower.rotation = Quaternion.FromToRotation(end.position - knee, newEnd - knee) * lower.rotation;
		}
	}
}
