// Stand-in for UnityEngine.Plane: the plane dot(normal, p) + distance = 0 with Unity's queries.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Plane
	{
		[SerializeField] Vector3 m_Normal;
		[SerializeField] float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) {
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}
		public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }
		public Plane(Vector3 a, Vector3 b, Vector3 c) {
			m_Normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
			m_Distance = -Vector3.Dot(m_Normal, a);
		}

		internal Vector3 normal => m_Normal;
		internal float distance => m_Distance;

		// enter: distance along the ray to the plane; false when parallel or behind (enter then negative, or 0 if parallel).
		public bool Raycast(Ray ray, out float enter) {
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Math.Abs(vdot) < Mathf.Epsilon) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}

		public override string ToString() => $"(normal:{m_Normal}, distance:{m_Distance:F2})";
	}
}
