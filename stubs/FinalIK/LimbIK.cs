// Stand-in for RootMotion.FinalIK LimbIK and IKSolverLimb: the solver keeps its chain, target, bend goal and weights;
// Update does not pose the bones.
using UnityEngine;

namespace RootMotion.FinalIK
{
	public class LimbIK : MonoBehaviour
	{
		public IKSolverLimb solver = new IKSolverLimb();
	}

	public class IKSolverLimb
	{
		public enum BendModifier
		{
			TARGET,
			Goal,
		}

		public class Bone
		{
			public Transform transform;
		}

		public Transform target;
		public Transform bendGoal;
		public BendModifier bendModifier;
		public float IKPositionWeight = 1f;
		public float IKRotationWeight = 1f;
		public Bone bone1 = new Bone(), bone2 = new Bone(), bone3 = new Bone();
		public Transform root;

		public bool SetChain(Transform bone1, Transform bone2, Transform bone3, Transform root)
		{
			this.bone1.transform = bone1;
			this.bone2.transform = bone2;
			this.bone3.transform = bone3;
			this.root = root;
			return true;
		}

		public void SetIKPositionWeight(float weight) => IKPositionWeight = Mathf.Clamp01(weight);
		public void SetIKRotationWeight(float weight) => IKRotationWeight = Mathf.Clamp01(weight);
		public void Update() { }
	}
}
