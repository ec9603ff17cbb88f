// Stand-in for UnityEngine.Joint, SpringJoint and HingeJoint: stored settings; a SpringJoint pulls its (non-kinematic)
// body toward its connected anchor in each fixed step (spring and damper, rest length zero); hinges apply no forces.
namespace UnityEngine
{
	public class Joint : Component
	{
		internal Joint() { } // only the joints below derive from it

		public Rigidbody connectedBody { get; set; }
		public Vector3 connectedAnchor { get; set; }
		public bool autoConfigureConnectedAnchor { get; set; } = true;
	}

	public class SpringJoint : Joint
	{
		internal SpringJoint() { } // reached by reflection (AddComponent)

		public float spring { get; set; } = 10f;
		public float damper { get; set; } = 0.2f;

		bool m_Configured;

		internal override void OnEngineEnable() => LiveComponents<SpringJoint>.Add(this);
		internal override void OnEngineDisable() => LiveComponents<SpringJoint>.Remove(this);
		internal override void OnEngineDestroy() => LiveComponents<SpringJoint>.Remove(this);

		// Called by the physics step before the bodies move. An auto-configured anchor is where the body was when it
		// first stepped, in the connected body's space (or world space without one).
		internal void Apply()
		{
			var body = GetComponent<Rigidbody>();
			if (body == null || body.isKinematic) return;
			Transform other = connectedBody != null ? connectedBody.transform : null;
			if (autoConfigureConnectedAnchor && !m_Configured) {
				connectedAnchor = other != null ? other.InverseTransformPoint(transform.position) : transform.position;
				m_Configured = true;
			}
			Vector3 target = other != null ? other.TransformPoint(connectedAnchor) : connectedAnchor;
			Vector3 relative = body.velocity - (connectedBody != null ? connectedBody.velocity : Vector3.zero);
			body.AddForce(spring * (target - transform.position) - damper * relative);
		}
	}

	public class HingeJoint : Joint
	{
		internal HingeJoint() { } // reached by reflection (AddComponent)
	}
}
