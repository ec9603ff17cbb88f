// Stand-in for UnityEngine.Vector3: a 3D vector with Unity's operators, constants and helpers (real math).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		// Shorter vectors have no direction, and vectors closer than this are equal.
		const float Tiny = 1e-5f;

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }

		// Component 0, 1 or 2 (the physics stand-in walks the axes by number).
		internal float this[int index] {
			get => index == 0 ? x : index == 1 ? y : index == 2 ? z : throw new IndexOutOfRangeException();
			set {
				if (index == 0) x = value;
				else if (index == 1) y = value;
				else if (index == 2) z = value;
				else throw new IndexOutOfRangeException();
			}
		}

		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 one => new Vector3(1f, 1f, 1f);
		public static Vector3 up => new Vector3(0f, 1f, 0f);
		public static Vector3 down => new Vector3(0f, -1f, 0f);
		public static Vector3 left => new Vector3(-1f, 0f, 0f);
		public static Vector3 right => new Vector3(1f, 0f, 0f);
		public static Vector3 forward => new Vector3(0f, 0f, 1f);
		public static Vector3 back => new Vector3(0f, 0f, -1f);

		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public float sqrMagnitude => x * x + y * y + z * z;
		public Vector3 normalized => Normalize(this);

		public void Normalize() { this = Normalize(this); }
		public void Scale(Vector3 scale) { x *= scale.x; y *= scale.y; z *= scale.z; }

		public static Vector3 Normalize(Vector3 value) {
			float mag = Magnitude(value);
			return mag > Tiny ? value / mag : zero;
		}
		public static float Magnitude(Vector3 v) => (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
		public static float SqrMagnitude(Vector3 v) => v.x * v.x + v.y * v.y + v.z * v.z;
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) =>
			new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static float Distance(Vector3 a, Vector3 b) => Magnitude(a - b);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
		public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
		public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) =>
			new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
			Vector3 gap = target - current;
			float dist = gap.magnitude;
			if (dist <= maxDistanceDelta || dist == 0f) return target;
			return current + gap * (maxDistanceDelta / dist);
		}

		// Degrees between the directions, 0 to 180: |a x b| and a . b are |a||b| sin and cos of it (0 for a zero vector).
		public static float Angle(Vector3 from, Vector3 to) =>
			(float)Math.Atan2(Cross(from, to).magnitude, Dot(from, to)) * Mathf.Rad2Deg;

		public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis) {
			float angle = Angle(from, to);
			Vector3 c = Cross(from, to);
			float sign = Math.Sign(Dot(axis, c));
			return sign < 0f ? -angle : angle;
		}

		public static Vector3 ClampMagnitude(Vector3 vector, float maxLength) {
			float sq = vector.sqrMagnitude;
			if (sq > maxLength * maxLength) return vector / (float)Math.Sqrt(sq) * maxLength;
			return vector;
		}

		public static Vector3 Project(Vector3 vector, Vector3 onNormal) {
			float sq = Dot(onNormal, onNormal);
			if (sq < Mathf.Epsilon) return zero;
			return onNormal * (Dot(vector, onNormal) / sq);
		}

		public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal) {
			float sq = Dot(planeNormal, planeNormal);
			if (sq < Mathf.Epsilon) return vector;
			return vector - planeNormal * (Dot(vector, planeNormal) / sq);
		}

		public static Vector3 Reflect(Vector3 inDirection, Vector3 inNormal) =>
			inDirection - 2f * Dot(inNormal, inDirection) * inNormal;

		// Rotates the direction of current towards target by at most maxRadiansDelta, and its length by at most maxMagnitudeDelta.
		public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta) {
			float curMag = current.magnitude, tarMag = target.magnitude;
			if (curMag < Tiny || tarMag < Tiny) return MoveTowards(current, target, maxMagnitudeDelta);
			Vector3 curDir = current / curMag, tarDir = target / tarMag;
			float angle = (float)Math.Acos(Mathf.Clamp(Dot(curDir, tarDir), -1f, 1f));
			float newMag = Mathf.MoveTowards(curMag, tarMag, maxMagnitudeDelta);
			if (angle < 1e-6f) return tarDir * newMag;
			float step = Math.Min(maxRadiansDelta, angle);
			return RotateDir(curDir, tarDir, angle, step) * newMag;
		}

		public static Vector3 Slerp(Vector3 a, Vector3 b, float t) {
			t = Mathf.Clamp01(t);
			float aMag = a.magnitude, bMag = b.magnitude;
			if (aMag < Tiny || bMag < Tiny) return LerpUnclamped(a, b, t);
			Vector3 aDir = a / aMag, bDir = b / bMag;
			float angle = (float)Math.Acos(Mathf.Clamp(Dot(aDir, bDir), -1f, 1f));
			float mag = aMag + (bMag - aMag) * t;
			if (angle < 1e-6f) return LerpUnclamped(aDir, bDir, t).normalized * mag;
			return RotateDir(aDir, bDir, angle, angle * t) * mag;
		}

		// Unit direction `from` turned by `step` radians in the plane towards unit `to` (angle between them given).
		static Vector3 RotateDir(Vector3 from, Vector3 to, float angle, float step) {
			Vector3 axis = Cross(from, to);
			if (axis.sqrMagnitude < 1e-12f) {
				// opposite directions: any perpendicular axis
				axis = Cross(from, Math.Abs(from.x) < 0.9f ? right : up);
			}
			return Quaternion.AngleAxis(step * Mathf.Rad2Deg, axis.normalized) * from;
		}

		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime) =>
			SmoothDamp(current, target, ref currentVelocity, smoothTime, float.PositiveInfinity, Time.deltaTime);
		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed) =>
			SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);
		// Mathf.SmoothDamp's spring on the gap vector.
		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime) {
			// Unlike Unity's SmoothDamp, which approximates the exponential with a cubic, limits
			// the offset to maxSpeed times smoothTime and leaves the velocity unclamped, this stub
			// uses the exact exponential and limits both the step (to maxSpeed times deltaTime)
			// and the velocity (to maxSpeed). On overshoot it zeroes the velocity.
			float w = 2f / Math.Max(smoothTime, 1e-4f);
			Vector3 gap = current - target;
			Vector3 push = (currentVelocity + w * gap) * deltaTime;
			float decay = (float)Math.Exp(-w * deltaTime);
			Vector3 step = (gap + push) * decay - gap;
			currentVelocity = ClampMagnitude((currentVelocity - w * push) * decay, maxSpeed);
			step = ClampMagnitude(step, maxSpeed * deltaTime);
			if (gap.sqrMagnitude > 0f && Dot(gap + step, gap) <= 0f) {
				currentVelocity = zero;
				return target;
			}
			return current + step;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static bool operator ==(Vector3 a, Vector3 b) {
			float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
			return dx * dx + dy * dy + dz * dz < Tiny * Tiny;
		}
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

		public bool Equals(Vector3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
		public override bool Equals(object other) => other is Vector3 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}
}
