// Stand-in for UnityEngine.Collider, BoxCollider, SphereCollider and CapsuleCollider: primitive shapes placed by the
// transform (world bounds, ray casts), enabled/isTrigger flags and the Rigidbody they belong to.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		internal Collider() { } // only the shapes below derive from it

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		Rigidbody m_Body;
		int m_BodyEpoch = -1, m_BodyVersion, m_BodyTransformId;

		// The Rigidbody on this GameObject or the nearest parent (looked up again when bodies come or go or the
		// hierarchy moves).
		public Rigidbody attachedRigidbody
		{
			get
			{
				Transform self = transform;
				if (m_BodyEpoch == Rigidbody.s_Epoch && m_BodyVersion == self.m_WorldVersion && m_BodyTransformId == self.GetInstanceID() && (m_Body is null || Object.IsAlive(m_Body)))
					return m_Body;
				m_Body = null;
				for (Transform t = self; t != null; t = t.parent) {
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) { m_Body = rb; break; }
				}
				m_BodyEpoch = Rigidbody.s_Epoch;
				m_BodyVersion = self.m_WorldVersion;
				m_BodyTransformId = self.GetInstanceID();
				return m_Body;
			}
		}

		public Bounds bounds
		{
			get
			{
				if (!IsLive) return new Bounds(Vector3.zero, Vector3.zero);
				PhysicsShape s = Shape;
				return new Bounds((s.min + s.max) * 0.5f, s.max - s.min);
			}
		}

		// Casts against this collider only.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			if (!IsLive) return false;
			Vector3 d = ray.direction.normalized;
			if (d == Vector3.zero) return false;
			if (!Shape.Cast(ray.origin, d, 0f, maxDistance, out float dist, out Vector3 p, out Vector3 n, out _)) return false;
			hitInfo = new RaycastHit { point = p, normal = n, distance = dist, m_Collider = this };
			return true;
		}

		// Alive, enabled and on an active GameObject: takes part in queries and contacts.
		internal bool IsLive => Object.IsAlive(this) && enabled && gameObject.activeInHierarchy;

		internal override void OnEngineEnable() => LiveComponents<Collider>.Add(this);
		internal override void OnEngineDisable() => LiveComponents<Collider>.Remove(this);
		internal override void OnEngineDestroy() => LiveComponents<Collider>.Remove(this);

		PhysicsShape m_Shape;
		int m_ShapeVersion, m_ShapeTransformId;
		internal bool m_ShapeDirty = true;

		// The world shape, kept until the transform (or, in a copy, which transform) or the collider's settings change.
		internal ref readonly PhysicsShape Shape
		{
			get
			{
				Transform t = transform;
				if (m_ShapeDirty || m_ShapeVersion != t.m_WorldVersion || m_ShapeTransformId != t.GetInstanceID()) {
					m_Shape = GetShape();
					m_ShapeVersion = t.m_WorldVersion;
					m_ShapeTransformId = t.GetInstanceID();
					m_ShapeDirty = false;
				}
				return ref m_Shape;
			}
		}

		internal virtual PhysicsShape GetShape() => PhysicsShape.Capsule(transform.position, transform.position, 0f);

		// The transform's world matrix as origin, unit axes and the scale along each axis.
		internal static Matrix4x4 Frame(Transform t, out Vector3 ax, out Vector3 ay, out Vector3 az, out Vector3 scale)
		{
			Matrix4x4 m = t.localToWorldMatrix;
			ax = new Vector3(m.m00, m.m10, m.m20);
			ay = new Vector3(m.m01, m.m11, m.m21);
			az = new Vector3(m.m02, m.m12, m.m22);
			scale = new Vector3(ax.magnitude, ay.magnitude, az.magnitude);
			ax = scale.x > 1e-12f ? ax / scale.x : Vector3.right;
			ay = scale.y > 1e-12f ? ay / scale.y : Vector3.up;
			az = scale.z > 1e-12f ? az / scale.z : Vector3.forward;
			return m;
		}
	}

	public class BoxCollider : Collider
	{
		internal BoxCollider() { } // reached by reflection (AddComponent)

		Vector3 m_Center;
		public Vector3 center { get => m_Center; set { m_Center = value; m_ShapeDirty = true; } }
		Vector3 m_Size = Vector3.one;
		public Vector3 size { get => m_Size; set { m_Size = value; m_ShapeDirty = true; } }

		internal override PhysicsShape GetShape()
		{
			Matrix4x4 m = Frame(transform, out Vector3 ax, out Vector3 ay, out Vector3 az, out Vector3 s);
			return PhysicsShape.Box(m.MultiplyPoint3x4(center), ax, ay, az, Vector3.Scale(Abs(size), s) * 0.5f);
		}

		static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
	}

	public class SphereCollider : Collider
	{
		internal SphereCollider() { } // reached by reflection (AddComponent)

		Vector3 m_Center;
		public Vector3 center { get => m_Center; set { m_Center = value; m_ShapeDirty = true; } }
		float m_Radius = 0.5f;
		public float radius { get => m_Radius; set { m_Radius = value; m_ShapeDirty = true; } }

		internal override PhysicsShape GetShape()
		{
			Matrix4x4 m = Frame(transform, out _, out _, out _, out Vector3 s);
			Vector3 c = m.MultiplyPoint3x4(center);
			return PhysicsShape.Capsule(c, c, Math.Abs(radius) * Math.Max(s.x, Math.Max(s.y, s.z)));
		}
	}

	public class CapsuleCollider : Collider
	{
		internal CapsuleCollider() { } // reached by reflection (AddComponent)

		Vector3 m_Center;
		public Vector3 center { get => m_Center; set { m_Center = value; m_ShapeDirty = true; } }
		float m_Radius = 0.5f;
		public float radius { get => m_Radius; set { m_Radius = value; m_ShapeDirty = true; } }
		float m_Height = 2f;
		public float height { get => m_Height; set { m_Height = value; m_ShapeDirty = true; } }
		int m_Direction = 1; // 0 = X, 1 = Y, 2 = Z
		public int direction { get => m_Direction; set { m_Direction = value; m_ShapeDirty = true; } }

		internal override PhysicsShape GetShape()
		{
			Matrix4x4 m = Frame(transform, out Vector3 ax, out Vector3 ay, out Vector3 az, out Vector3 s);
			int axis = Mathf.Clamp(direction, 0, 2);
			float along = s[axis], across = Math.Max(s[(axis + 1) % 3], s[(axis + 2) % 3]);
			float r = Math.Abs(radius) * across;
			float half = Math.Max(0f, Math.Abs(height) * along * 0.5f - r);
			Vector3 dir = axis == 0 ? ax : axis == 1 ? ay : az;
			Vector3 c = m.MultiplyPoint3x4(center);
			return PhysicsShape.Capsule(c - dir * half, c + dir * half, r);
		}
	}
}
