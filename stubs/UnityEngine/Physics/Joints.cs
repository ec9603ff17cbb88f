// Stand-in for UnityEngine.Joint, SpringJoint and HingeJoint: stored settings only (no joint forces).
namespace UnityEngine
{
	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }
		public Vector3 connectedAnchor { get; set; }
		public bool autoConfigureConnectedAnchor { get; set; } = true;
	}

	public class SpringJoint : Joint
	{
		public float spring { get; set; } = 10f;
		public float damper { get; set; } = 0.2f;
	}

	public class HingeJoint : Joint
	{
	}
}
