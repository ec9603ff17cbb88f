// Stand-in for Unity.Mathematics.float4: a vector of 4 floats with component-wise operators, the swizzles the scripts use,
// and conversions from scalars and the other vector types, and to and from UnityEngine.Vector4.
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct float4 : IEquatable<float4>, IFormattable
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public float4(float x, float3 yzw) { this.x = x; this.y = yzw.x; this.z = yzw.y; this.w = yzw.z; }
		public float4(float2 xy, float2 zw) { this.x = xy.x; this.y = xy.y; this.z = zw.x; this.w = zw.y; }
		public float4(float3 xyz, float w) { this.x = xyz.x; this.y = xyz.y; this.z = xyz.z; this.w = w; }
		public float4(float x, float y, float2 zw) { this.x = x; this.y = y; this.z = zw.x; this.w = zw.y; }
		public float4(float x, float2 yz, float w) { this.x = x; this.y = yz.x; this.z = yz.y; this.w = w; }
		public float4(float2 xy, float z, float w) { this.x = xy.x; this.y = xy.y; this.z = z; this.w = w; }
		public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public float4(float v) { x = v; y = v; z = v; w = v; }
		public float4(float4 v) { x = v.x; y = v.y; z = v.z; w = v.w; }
		public float4(int4 v) { x = v.x; y = v.y; z = v.z; w = v.w; }

		public float2 xy { get => new float2(x, y); set { x = value.x; y = value.y; } }
		public float3 xyz { get => new float3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }

		public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
		public static float4 operator +(float4 a, float b) => new float4(a.x + b, a.y + b, a.z + b, a.w + b);
		public static float4 operator +(float a, float4 b) => new float4(a + b.x, a + b.y, a + b.z, a + b.w);
		public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
		public static float4 operator -(float4 a, float b) => new float4(a.x - b, a.y - b, a.z - b, a.w - b);
		public static float4 operator -(float a, float4 b) => new float4(a - b.x, a - b.y, a - b.z, a - b.w);
		public static float4 operator *(float4 a, float4 b) => new float4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w);
		public static float4 operator *(float4 a, float b) => new float4(a.x * b, a.y * b, a.z * b, a.w * b);
		public static float4 operator *(float a, float4 b) => new float4(a * b.x, a * b.y, a * b.z, a * b.w);
		public static float4 operator /(float4 a, float4 b) => new float4(a.x / b.x, a.y / b.y, a.z / b.z, a.w / b.w);
		public static float4 operator /(float4 a, float b) => new float4(a.x / b, a.y / b, a.z / b, a.w / b);
		public static float4 operator /(float a, float4 b) => new float4(a / b.x, a / b.y, a / b.z, a / b.w);
		public static float4 operator -(float4 a) => new float4(-a.x, -a.y, -a.z, -a.w);

		public static implicit operator float4(float v) => new float4(v);
		public static implicit operator float4(int4 v) => new float4(v);
		public static implicit operator UnityEngine.Vector4(float4 v) => new UnityEngine.Vector4(v.x, v.y, v.z, v.w);
		public static implicit operator float4(UnityEngine.Vector4 v) => new float4(v.x, v.y, v.z, v.w);

		public bool Equals(float4 other) => x == other.x && y == other.y && z == other.z && w == other.w;
		public override bool Equals(object o) => o is float4 other && Equals(other);
		/// <summary>
		/// HashCode.Combine is seeded per process, so this hash changes from run to run, whereas
		/// Unity.Mathematics takes it from math.hash, which is the same each run.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(x, y, z, w);
		public override string ToString() => $"float4({x}f, {y}f, {z}f, {w}f)";
		public string ToString(string format, IFormatProvider formatProvider) => $"float4({x.ToString(format, formatProvider)}f, {y.ToString(format, formatProvider)}f, {z.ToString(format, formatProvider)}f, {w.ToString(format, formatProvider)}f)";
	}

	public static partial class math
	{
		public static float4 float4(float x, float3 yzw) => new float4(x, yzw);
		public static float4 float4(float2 xy, float2 zw) => new float4(xy, zw);
		public static float4 float4(float3 xyz, float w) => new float4(xyz, w);
		public static float4 float4(float x, float y, float2 zw) => new float4(x, y, zw);
		public static float4 float4(float x, float2 yz, float w) => new float4(x, yz, w);
		public static float4 float4(float2 xy, float z, float w) => new float4(xy, z, w);
		public static float4 float4(float x, float y, float z, float w) => new float4(x, y, z, w);
		public static float4 float4(float v) => new float4(v);
		public static float4 float4(float4 v) => new float4(v);
		public static float4 float4(int4 v) => new float4(v);
	}
}
