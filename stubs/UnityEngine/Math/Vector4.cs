// Stand-in for UnityEngine.Vector4: a 4D vector with Unity's operators, helpers and conversions to/from Vector2/3 (real math).
using System;

namespace UnityEngine
{
	/// <summary>
	/// A serializable four-float value type with component-wise arithmetic, dot product, clamped
	/// and unclamped interpolation and a step-toward helper; Vector2 and Vector3 convert to and
	/// from it implicitly, padding the missing components with zero and dropping the extra ones.
	/// </summary>
	[Serializable]
	public struct Vector4 : IEquatable<Vector4>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public Vector4(float x, float y, float z) { this.x = x; this.y = y; this.z = z; w = 0f; }
		public Vector4(float x, float y) { this.x = x; this.y = y; z = 0f; w = 0f; }

		public static Vector4 zero => new Vector4(0f, 0f, 0f, 0f);
		public static Vector4 one => new Vector4(1f, 1f, 1f, 1f);

		public static float Dot(Vector4 a, Vector4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		public static Vector4 Lerp(Vector4 a, Vector4 b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
		public static Vector4 LerpUnclamped(Vector4 a, Vector4 b, float t) =>
			new Vector4(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);

		// One step of at most maxDistanceDelta along the straight line to target, landing on it when that close.
		public static Vector4 MoveTowards(Vector4 current, Vector4 target, float maxDistanceDelta) {
			Vector4 gap = target - current;
			float dist = (float)Math.Sqrt(Dot(gap, gap));
			if (dist <= maxDistanceDelta || dist == 0f) return target;
			return current + gap * (maxDistanceDelta / dist);
		}

		public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
		public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
		public static Vector4 operator *(Vector4 a, float d) => new Vector4(a.x * d, a.y * d, a.z * d, a.w * d);
		public static Vector4 operator *(float d, Vector4 a) => new Vector4(a.x * d, a.y * d, a.z * d, a.w * d);
		public static Vector4 operator /(Vector4 a, float d) => new Vector4(a.x / d, a.y / d, a.z / d, a.w / d);

		public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0f);
		public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
		public static implicit operator Vector4(Vector2 v) => new Vector4(v.x, v.y, 0f, 0f);
		public static implicit operator Vector2(Vector4 v) => new Vector2(v.x, v.y);

		public bool Equals(Vector4 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
		public override bool Equals(object other) => other is Vector4 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y, z, w);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2}, {w:F2})";
	}
}
