// Stand-in for FIMSpace.FTail TailAnimator2 and FTail_AnimatorBlending: the blend settings are stored; no tail motion.
using UnityEngine;

namespace FIMSpace.FTail
{
	public class TailAnimator2 : MonoBehaviour
	{
		internal TailAnimator2() { } // reached by reflection (AddComponent)

		public float TailAnimatorAmount = 1f;
	}

	public class FTail_AnimatorBlending : MonoBehaviour
	{
		internal FTail_AnimatorBlending() { } // reached by reflection (AddComponent)

		public float BlendToOriginal;
		public bool UseCollision;
	}
}
