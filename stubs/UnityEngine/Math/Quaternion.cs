// Stand-in for UnityEngine.Quaternion: rotations with Unity's conventions (Euler angles in degrees applied Z, then X, then Y;
// left-handed, +Z forward, +Y up). Real math.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

		internal static Quaternion Normalize(Quaternion q) {
			float mag = (float)Math.Sqrt(Dot(q, q));
			if (mag < Mathf.Epsilon) return identity;
			return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
		}

		internal static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

		public static Quaternion Inverse(Quaternion q) {
			float n = Dot(q, q);
			if (n < 1e-20f) return identity;
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		// Degrees of the turn that takes a to b: the rotation a^-1 b turns by 2 atan2(|xyz|, |w|). Turns under a
		// thousandth of a degree are float rounding of one rotation, and count as none.
		public static float Angle(Quaternion a, Quaternion b) {
			Quaternion r = Inverse(a) * b;
			double axis = Math.Sqrt(r.x * r.x + r.y * r.y + r.z * r.z);
			double degrees = 2.0 * Math.Atan2(axis, Math.Abs(r.w)) * (180.0 / Math.PI);
			return degrees < 1e-3 ? 0f : (float)degrees;
		}

		// Axis in any length; angle in degrees.
		public static Quaternion AngleAxis(float angle, Vector3 axis) {
			float mag = axis.magnitude;
			if (mag < Mathf.Epsilon) return identity;
			axis /= mag;
			double half = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin(half);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
		}

		// Euler angles in radians (Z, then X, then Y).
		static Quaternion FromEulerRad(double ex, double ey, double ez) {
			double cx = Math.Cos(ex * 0.5), sx = Math.Sin(ex * 0.5);
			double cy = Math.Cos(ey * 0.5), sy = Math.Sin(ey * 0.5);
			double cz = Math.Cos(ez * 0.5), sz = Math.Sin(ez * 0.5);
			// q = qy * qx * qz
			return new Quaternion(
				(float)(cy * sx * cz + sy * cx * sz),
				(float)(sy * cx * cz - cy * sx * sz),
				(float)(cy * cx * sz - sy * sx * cz),
				(float)(cy * cx * cz + sy * sx * sz));
		}

		public static Quaternion Euler(float x, float y, float z) =>
			FromEulerRad(x * Mathf.Deg2Rad, y * Mathf.Deg2Rad, z * Mathf.Deg2Rad);
		public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);
		public static Quaternion EulerRotation(float x, float y, float z) => FromEulerRad(x, y, z);
		public static Quaternion EulerRotation(Vector3 euler) => FromEulerRad(euler.x, euler.y, euler.z);

		// Degrees, each in [0, 360).
		public Vector3 eulerAngles {
			get {
				Quaternion q = Normalize(this);
				double qx = q.x, qy = q.y, qz = q.z, qw = q.w;
				double m12 = 2 * (qy * qz - qw * qx);
				double ex, ey, ez;
				if (m12 < -0.999999) {
					ex = Math.PI / 2;
					ey = Math.Atan2(-(2 * (qx * qz - qw * qy)), 1 - 2 * (qy * qy + qz * qz));
					ez = 0;
				} else if (m12 > 0.999999) {
					ex = -Math.PI / 2;
					ey = Math.Atan2(-(2 * (qx * qz - qw * qy)), 1 - 2 * (qy * qy + qz * qz));
					ez = 0;
				} else {
					ex = Math.Asin(-m12);
					ey = Math.Atan2(2 * (qx * qz + qw * qy), 1 - 2 * (qx * qx + qy * qy));
					ez = Math.Atan2(2 * (qx * qy + qw * qz), 1 - 2 * (qx * qx + qz * qz));
				}
				return new Vector3(Wrap360(ex), Wrap360(ey), Wrap360(ez));
			}
			set { this = Euler(value); }
		}

		static float Wrap360(double rad) {
			float deg = (float)(rad * (180.0 / Math.PI));
			deg %= 360f;
			if (deg < 0f) deg += 360f;
			if (deg >= 360f) deg -= 360f;
			return deg;
		}

		public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

		/// <summary>
		/// A zero forward gives identity here without any console message, while Unity also logs
		/// that the look rotation viewing vector is zero.
		/// </summary>
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
			if (forward.sqrMagnitude < 1e-12f) return identity;
			Vector3 f = forward.normalized;
			Vector3 r = Vector3.Cross(upwards, f);
			if (r.sqrMagnitude < 1e-12f) {
				// up parallel to forward: turn from +Z straight onto forward
				return FromToRotation(Vector3.forward, f);
			}
			r = r.normalized;
			Vector3 u = Vector3.Cross(f, r);
			return FromBasis(r, u, f);
		}

		// Rotation whose matrix has the given orthonormal columns.
		internal static Quaternion FromBasis(Vector3 c0, Vector3 c1, Vector3 c2) {
			float m00 = c0.x, m10 = c0.y, m20 = c0.z;
			float m01 = c1.x, m11 = c1.y, m21 = c1.z;
			float m02 = c2.x, m12 = c2.y, m22 = c2.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0f) {
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			} else if (m00 > m11 && m00 > m22) {
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			} else if (m11 > m22) {
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			} else {
				float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return Normalize(q);
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection) {
			float fm = fromDirection.magnitude, tm = toDirection.magnitude;
			if (fm < Mathf.Epsilon || tm < Mathf.Epsilon) return identity;
			Vector3 a = fromDirection / fm, b = toDirection / tm;
			float d = Vector3.Dot(a, b);
			if (d < -0.999999f) {
				Vector3 axis = Vector3.Cross(Vector3.right, a);
				if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, a);
				return AngleAxis(180f, axis.normalized);
			}
			Vector3 c = Vector3.Cross(a, b);
			return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));

		internal static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t) {
			if (Dot(a, b) < 0f) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			return Normalize(new Quaternion(
				a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));

		public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t) {
			a = Normalize(a);
			b = Normalize(b);
			double dot = Dot(a, b);
			if (dot < 0) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); dot = -dot; }
			if (dot > 0.9995) return LerpUnclamped(a, b, t);
			double theta = Math.Acos(Math.Min(dot, 1.0));
			double sinTheta = Math.Sin(theta);
			float wa = (float)(Math.Sin((1 - t) * theta) / sinTheta);
			float wb = (float)(Math.Sin(t * theta) / sinTheta);
			return Normalize(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta) {
			float angle = Angle(from, to);
			if (angle == 0f) return to;
			return SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / angle));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator *(Quaternion q, Vector3 v) {
			// v' = v + 2w(u x v) + 2u x (u x v)
			float ux = q.x, uy = q.y, uz = q.z, w = q.w;
			float tx = 2f * (uy * v.z - uz * v.y);
			float ty = 2f * (uz * v.x - ux * v.z);
			float tz = 2f * (ux * v.y - uy * v.x);
			return new Vector3(
				v.x + w * tx + (uy * tz - uz * ty),
				v.y + w * ty + (uz * tx - ux * tz),
				v.z + w * tz + (ux * ty - uy * tx));
		}

		/// <summary>
		/// Each component must match exactly. Unlike Unity, which defines == and != for quaternions
		/// and treats two rotations as equal when their dot product is within a small epsilon of 1,
		/// this stub has no such operators.
		/// </summary>
		public bool Equals(Quaternion other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
		public override bool Equals(object other) => other is Quaternion q && Equals(q);
		public override int GetHashCode() => HashCode.Combine(x, y, z, w);
		public override string ToString() => $"({x:F5}, {y:F5}, {z:F5}, {w:F5})";
	}
}
