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

		/// <summary>
		/// These constructors are internal, unlike Unity.Mathematics, where they are public, so
		/// scripts outside this assembly must build values with math.float3 or the implicit
		/// conversions.
		/// </summary>
		internal float3(float x, float2 yz) { this.x = x; this.y = yz.x; this.z = yz.y; }
		internal float3(float2 xy, float z) { this.x = xy.x; this.y = xy.y; this.z = z; }
		internal float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		internal float3(float v) { x = v; y = v; z = v; }
		internal float3(float3 v) { x = v.x; y = v.y; z = v.z; }
		internal float3(int3 v) { x = v.x; y = v.y; z = v.z; }

		public float2 xy { get => new float2(x, y); set { x = value.x; y = value.y; } }
		public float2 xz { get => new float2(x, z); set { x = value.x; z = value.y; } }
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
		public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);

		public static implicit operator float3(float v) => new float3(v);
		public static implicit operator float3(int3 v) => new float3(v);
		public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
		public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);

		public bool Equals(float3 other) => x == other.x && y == other.y && z == other.z;
		public override bool Equals(object o) => o is float3 other && Equals(other);
		/// <summary>
		/// The hash comes from HashCode.Combine, which is seeded per process, not from math.hash as
		/// in Unity.Mathematics, so it changes between runs.
		/// </summary>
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
