// Stand-in for Unity.Mathematics.float3: a vector of 3 floats with component-wise operators, the swizzles the scripts use,
// and conversions from scalars and the other vector types, and to and from UnityEngine.Vector3.
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct float3 : IEquatable<float3>, IFormattable
	{
		public float x;
		public float y;
		public float z;

		public static readonly float3 zero;

		public float3(float x, float2 yz) { this.x = x; this.y = yz.x; this.z = yz.y; }
		public float3(float2 xy, float z) { this.x = xy.x; this.y = xy.y; this.z = z; }
		public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public float3(float v) { x = v; y = v; z = v; }
		public float3(float3 v) { x = v.x; y = v.y; z = v.z; }
		public float3(int3 v) { x = (float)v.x; y = (float)v.y; z = (float)v.z; }

		public float this[int index] {
			get {
				switch (index) {
					case 0: return x;
					case 1: return y;
					case 2: return z;
					default: throw new ArgumentException("index must be between[0...2]");
				}
			}
			set {
				switch (index) {
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					default: throw new ArgumentException("index must be between[0...2]");
				}
			}
		}

		public float2 xy { get => new float2(x, y); set { x = value.x; y = value.y; } }
		public float2 xz { get => new float2(x, z); set { x = value.x; z = value.y; } }
		public float2 yz { get => new float2(y, z); set { y = value.x; z = value.y; } }
		public float2 yx { get => new float2(y, x); set { y = value.x; x = value.y; } }
		public float2 zx { get => new float2(z, x); set { z = value.x; x = value.y; } }
		public float2 zy { get => new float2(z, y); set { z = value.x; y = value.y; } }
		public float3 xyz { get => new float3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
		public float3 xzy { get => new float3(x, z, y); set { x = value.x; z = value.y; y = value.z; } }

		public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static float3 operator +(float3 a, float b) => new float3(a.x + b, a.y + b, a.z + b);
		public static float3 operator +(float a, float3 b) => new float3(a + b.x, a + b.y, a + b.z);
		public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static float3 operator -(float3 a, float b) => new float3(a.x - b, a.y - b, a.z - b);
		public static float3 operator -(float a, float3 b) => new float3(a - b.x, a - b.y, a - b.z);
		public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
		public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);
		public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
		public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
		public static float3 operator /(float a, float3 b) => new float3(a / b.x, a / b.y, a / b.z);
		public static float3 operator %(float3 a, float3 b) => new float3(a.x % b.x, a.y % b.y, a.z % b.z);
		public static float3 operator %(float3 a, float b) => new float3(a.x % b, a.y % b, a.z % b);
		public static float3 operator %(float a, float3 b) => new float3(a % b.x, a % b.y, a % b.z);
		public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
		public static float3 operator +(float3 a) => a;
		public static float3 operator ++(float3 a) => new float3(a.x + 1, a.y + 1, a.z + 1);
		public static float3 operator --(float3 a) => new float3(a.x - 1, a.y - 1, a.z - 1);

		public static implicit operator float3(float v) => new float3(v);
		public static implicit operator float3(int3 v) => new float3(v);
		public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
		public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);

		public bool Equals(float3 other) => x == other.x && y == other.y && z == other.z;
		public override bool Equals(object o) => o is float3 other && Equals(other);
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => $"float3({x}f, {y}f, {z}f)";
		public string ToString(string format, IFormatProvider formatProvider) => $"float3({x.ToString(format, formatProvider)}f, {y.ToString(format, formatProvider)}f, {z.ToString(format, formatProvider)}f)";
	}

	public static partial class math
	{
		public static float3 float3(float x, float2 yz) => new float3(x, yz);
		public static float3 float3(float2 xy, float z) => new float3(xy, z);
		public static float3 float3(float x, float y, float z) => new float3(x, y, z);
		public static float3 float3(float v) => new float3(v);
		public static float3 float3(float3 v) => new float3(v);
		public static float3 float3(int3 v) => new float3(v);
	}
}
