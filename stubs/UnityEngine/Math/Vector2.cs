// Stand-in for UnityEngine.Vector2: a 2D vector with Unity's operators, constants and helpers (real math).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		// Shorter vectors have no direction, and vectors closer than this are equal.
		const float Tiny = 1e-5f;

		public float x;
		public float y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero => new Vector2(0f, 0f);
		public static Vector2 one => new Vector2(1f, 1f);
		public static Vector2 up => new Vector2(0f, 1f);
		public static Vector2 down => new Vector2(0f, -1f);
		public static Vector2 left => new Vector2(-1f, 0f);
		public static Vector2 right => new Vector2(1f, 0f);

		public float magnitude => (float)Math.Sqrt(x * x + y * y);
		public float sqrMagnitude => x * x + y * y;
		public Vector2 normalized { get { Vector2 v = this; v.Normalize(); return v; } }

		public void Normalize() {
			float mag = magnitude;
			this = mag > Tiny ? this * (1f / mag) : zero;
		}

		public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) {
			t = Mathf.Clamp01(t);
			return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
		}

		// Degrees between the directions, 0 to 180, from the sine (cross) and cosine (dot) parts (0 for a zero vector).
		public static float Angle(Vector2 from, Vector2 to) =>
			(float)Math.Atan2(Math.Abs(from.x * to.y - from.y * to.x), Dot(from, to)) * Mathf.Rad2Deg;

		public static float SignedAngle(Vector2 from, Vector2 to) {
			float angle = Angle(from, to);
			float sign = Math.Sign(from.x * to.y - from.y * to.x);
			return sign < 0f ? -angle : angle;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);

		/// <summary>
		/// Exact comparison, as in Unity, but this stub defines no == or != for Vector2. Unity's
		/// operators count vectors within a tiny distance as equal.
		/// </summary>
		public bool Equals(Vector2 other) => x.Equals(other.x) && y.Equals(other.y);
		public override bool Equals(object other) => other is Vector2 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y);
		public override string ToString() => $"({x:F2}, {y:F2})";
	}
}
