// Stand-in for FIMSpace.FTail TailAnimator2 and FTail_AnimatorBlending: the blend settings are stored; no tail motion.
using UnityEngine;

namespace FIMSpace.FTail
{
	public class TailAnimator2 : MonoBehaviour
	{
		public float TailAnimatorAmount = 1f;
	}

	public class FTail_AnimatorBlending : MonoBehaviour
	{
		public float BlendToOriginal;
		public bool UseCollision;
	}
}
