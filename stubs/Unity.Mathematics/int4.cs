// Stand-in for Unity.Mathematics.int4: a vector of 4 ints with component-wise operators, the swizzles the scripts use,
// and conversions from scalars and the other vector types.
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct int4 : IEquatable<int4>, IFormattable
	{
		public int x;
		public int y;
		public int z;
		public int w;

		public int4(int x, int3 yzw) { this.x = x; this.y = yzw.x; this.z = yzw.y; this.w = yzw.z; }
		public int4(int2 xy, int2 zw) { this.x = xy.x; this.y = xy.y; this.z = zw.x; this.w = zw.y; }
		public int4(int3 xyz, int w) { this.x = xyz.x; this.y = xyz.y; this.z = xyz.z; this.w = w; }
		public int4(int x, int y, int2 zw) { this.x = x; this.y = y; this.z = zw.x; this.w = zw.y; }
		public int4(int x, int2 yz, int w) { this.x = x; this.y = yz.x; this.z = yz.y; this.w = w; }
		public int4(int2 xy, int z, int w) { this.x = xy.x; this.y = xy.y; this.z = z; this.w = w; }
		public int4(int x, int y, int z, int w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public int4(int v) { x = v; y = v; z = v; w = v; }
		public int4(int4 v) { x = v.x; y = v.y; z = v.z; w = v.w; }
		public int4(float4 v) { x = (int)v.x; y = (int)v.y; z = (int)v.z; w = (int)v.w; }

		public int3 xyz { get => new int3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }

		public static int4 operator &(int4 a, int4 b) => new int4(a.x & b.x, a.y & b.y, a.z & b.z, a.w & b.w);
		public static int4 operator &(int4 a, int b) => new int4(a.x & b, a.y & b, a.z & b, a.w & b);
		public static int4 operator &(int a, int4 b) => new int4(a & b.x, a & b.y, a & b.z, a & b.w);
		public static int4 operator |(int4 a, int4 b) => new int4(a.x | b.x, a.y | b.y, a.z | b.z, a.w | b.w);
		public static int4 operator |(int4 a, int b) => new int4(a.x | b, a.y | b, a.z | b, a.w | b);
		public static int4 operator |(int a, int4 b) => new int4(a | b.x, a | b.y, a | b.z, a | b.w);
		public static int4 operator ~(int4 a) => new int4(~a.x, ~a.y, ~a.z, ~a.w);

		public bool Equals(int4 other) => x == other.x && y == other.y && z == other.z && w == other.w;
		public override bool Equals(object o) => o is int4 other && Equals(other);
		/// <summary>
		/// HashCode.Combine is seeded per process, so this hash changes between runs, unlike
		/// Unity's, which comes from math.hash.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(x, y, z, w);
		public override string ToString() => $"int4({x}, {y}, {z}, {w})";
		public string ToString(string format, IFormatProvider formatProvider) => $"int4({x.ToString(format, formatProvider)}, {y.ToString(format, formatProvider)}, {z.ToString(format, formatProvider)}, {w.ToString(format, formatProvider)})";
	}

	public static partial class math
	{
		public static int4 int4(int x, int3 yzw) => new int4(x, yzw);
		public static int4 int4(int2 xy, int2 zw) => new int4(xy, zw);
		public static int4 int4(int3 xyz, int w) => new int4(xyz, w);
		public static int4 int4(int x, int y, int2 zw) => new int4(x, y, zw);
		public static int4 int4(int x, int2 yz, int w) => new int4(x, yz, w);
		public static int4 int4(int2 xy, int z, int w) => new int4(xy, z, w);
		public static int4 int4(int x, int y, int z, int w) => new int4(x, y, z, w);
		public static int4 int4(int v) => new int4(v);
		public static int4 int4(int4 v) => new int4(v);
		public static int4 int4(float4 v) => new int4(v);
	}
}
