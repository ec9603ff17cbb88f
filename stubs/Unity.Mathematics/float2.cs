// Stand-in for Unity.Mathematics.float2: a vector of 2 floats with component-wise operators, the swizzles the scripts use,
// and conversions from scalars and the other vector types, and to and from UnityEngine.Vector2.
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct float2 : IEquatable<float2>, IFormattable
	{
		public float x;
		public float y;

		public float2(float x, float y) { this.x = x; this.y = y; }
		public float2(float v) { x = v; y = v; }
		public float2(float2 v) { x = v.x; y = v.y; }
		public float2(int2 v) { x = v.x; y = v.y; }
		public float2(uint2 v) { x = v.x; y = v.y; }

		public float2 xy { get => new float2(x, y); set { x = value.x; y = value.y; } }

		public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
		public static float2 operator +(float2 a, float b) => new float2(a.x + b, a.y + b);
		public static float2 operator +(float a, float2 b) => new float2(a + b.x, a + b.y);
		public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
		public static float2 operator -(float2 a, float b) => new float2(a.x - b, a.y - b);
		public static float2 operator -(float a, float2 b) => new float2(a - b.x, a - b.y);
		public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
		public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
		public static float2 operator *(float a, float2 b) => new float2(a * b.x, a * b.y);
		public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);
		public static float2 operator /(float2 a, float b) => new float2(a.x / b, a.y / b);
		public static float2 operator /(float a, float2 b) => new float2(a / b.x, a / b.y);

		public static implicit operator float2(float v) => new float2(v);
		public static implicit operator float2(int2 v) => new float2(v);
		public static implicit operator float2(uint2 v) => new float2(v);
		public static implicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);
		public static implicit operator float2(UnityEngine.Vector2 v) => new float2(v.x, v.y);

		public bool Equals(float2 other) => x == other.x && y == other.y;
		public override bool Equals(object o) => o is float2 other && Equals(other);
		/// <summary>
		/// HashCode.Combine uses a seed that changes with each process, so hashes differ from run
		/// to run, unlike Unity.Mathematics, whose GetHashCode comes from math.hash and gives the
		/// same value each run.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(x, y);
		public override string ToString() => $"float2({x}f, {y}f)";
		public string ToString(string format, IFormatProvider formatProvider) => $"float2({x.ToString(format, formatProvider)}f, {y.ToString(format, formatProvider)}f)";
	}

	public static partial class math
	{
		public static float2 float2(float x, float y) => new float2(x, y);
		public static float2 float2(float v) => new float2(v);
		public static float2 float2(float2 v) => new float2(v);
		public static float2 float2(int2 v) => new float2(v);
		public static float2 float2(uint2 v) => new float2(v);
	}
}
