// Stand-in for Unity.Mathematics.int2: a vector of 2 ints with component-wise operators, the swizzles the scripts use,
// and conversions from scalars and the other vector types.
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct int2 : IEquatable<int2>, IFormattable
	{
		public int x;
		public int y;

		public int2(int x, int y) { this.x = x; this.y = y; }
		public int2(int v) { x = v; y = v; }
		public int2(int2 v) { x = v.x; y = v.y; }
		public int2(float2 v) { x = (int)v.x; y = (int)v.y; }
		public int2(uint2 v) { x = (int)v.x; y = (int)v.y; }

		/// <summary>
		/// No binary or unary -, %, ^, shifts, comparisons or == here; the library defines them
		/// component-wise.
		/// </summary>
		public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
		public static int2 operator +(int2 a, int b) => new int2(a.x + b, a.y + b);
		public static int2 operator +(int a, int2 b) => new int2(a + b.x, a + b.y);
		public static int2 operator *(int2 a, int2 b) => new int2(a.x * b.x, a.y * b.y);
		public static int2 operator *(int2 a, int b) => new int2(a.x * b, a.y * b);
		public static int2 operator *(int a, int2 b) => new int2(a * b.x, a * b.y);
		public static int2 operator /(int2 a, int2 b) => new int2(a.x / b.x, a.y / b.y);
		public static int2 operator /(int2 a, int b) => new int2(a.x / b, a.y / b);
		public static int2 operator /(int a, int2 b) => new int2(a / b.x, a / b.y);
		public static int2 operator &(int2 a, int2 b) => new int2(a.x & b.x, a.y & b.y);
		public static int2 operator &(int2 a, int b) => new int2(a.x & b, a.y & b);
		public static int2 operator &(int a, int2 b) => new int2(a & b.x, a & b.y);
		public static int2 operator |(int2 a, int2 b) => new int2(a.x | b.x, a.y | b.y);
		public static int2 operator |(int2 a, int b) => new int2(a.x | b, a.y | b);
		public static int2 operator |(int a, int2 b) => new int2(a | b.x, a | b.y);
		public static int2 operator ~(int2 a) => new int2(~a.x, ~a.y);

		public static implicit operator int2(int v) => new int2(v);
		public static explicit operator int2(float2 v) => new int2(v);
		public static explicit operator int2(uint2 v) => new int2(v);
		public static explicit operator int2(float v) => new int2((int)v);

		public bool Equals(int2 other) => x == other.x && y == other.y;
		public override bool Equals(object o) => o is int2 other && Equals(other);
		public override int GetHashCode() => HashCode.Combine(x, y);
		public override string ToString() => $"int2({x}, {y})";
		public string ToString(string format, IFormatProvider formatProvider) => $"int2({x.ToString(format, formatProvider)}, {y.ToString(format, formatProvider)})";
	}

	public static partial class math
	{
		public static int2 int2(int x, int y) => new int2(x, y);
		public static int2 int2(int v) => new int2(v);
		public static int2 int2(int2 v) => new int2(v);
		public static int2 int2(float2 v) => new int2(v);
		public static int2 int2(uint2 v) => new int2(v);
	}
}
