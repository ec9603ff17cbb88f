// Stand-in for Unity.Mathematics.int3: a vector of 3 ints with component-wise operators, the swizzles the scripts use,
// and conversions from scalars and the other vector types.
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct int3 : IEquatable<int3>, IFormattable
	{
		public int x;
		public int y;
		public int z;

		public int3(int x, int2 yz) { this.x = x; this.y = yz.x; this.z = yz.y; }
		public int3(int2 xy, int z) { this.x = xy.x; this.y = xy.y; this.z = z; }
		public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
		public int3(int v) { x = v; y = v; z = v; }
		public int3(int3 v) { x = v.x; y = v.y; z = v.z; }
		public int3(float3 v) { x = (int)v.x; y = (int)v.y; z = (int)v.z; }

		public static int3 operator +(int3 a, int3 b) => new int3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static int3 operator +(int3 a, int b) => new int3(a.x + b, a.y + b, a.z + b);
		public static int3 operator +(int a, int3 b) => new int3(a + b.x, a + b.y, a + b.z);
		public static int3 operator *(int3 a, int3 b) => new int3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static int3 operator *(int3 a, int b) => new int3(a.x * b, a.y * b, a.z * b);
		public static int3 operator *(int a, int3 b) => new int3(a * b.x, a * b.y, a * b.z);
		public static int3 operator /(int3 a, int3 b) => new int3(a.x / b.x, a.y / b.y, a.z / b.z);
		public static int3 operator /(int3 a, int b) => new int3(a.x / b, a.y / b, a.z / b);
		public static int3 operator /(int a, int3 b) => new int3(a / b.x, a / b.y, a / b.z);
		public static int3 operator %(int3 a, int3 b) => new int3(a.x % b.x, a.y % b.y, a.z % b.z);
		public static int3 operator %(int3 a, int b) => new int3(a.x % b, a.y % b, a.z % b);
		public static int3 operator %(int a, int3 b) => new int3(a % b.x, a % b.y, a % b.z);

		public bool Equals(int3 other) => x == other.x && y == other.y && z == other.z;
		public override bool Equals(object o) => o is int3 other && Equals(other);
		/// <summary>
		/// HashCode.Combine is seeded per process, so this hash changes between runs, unlike
		/// Unity's, which comes from math.hash.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => $"int3({x}, {y}, {z})";
		public string ToString(string format, IFormatProvider formatProvider) => $"int3({x.ToString(format, formatProvider)}, {y.ToString(format, formatProvider)}, {z.ToString(format, formatProvider)})";
	}

	public static partial class math
	{
		public static int3 int3(int x, int2 yz) => new int3(x, yz);
		public static int3 int3(int2 xy, int z) => new int3(xy, z);
		public static int3 int3(int x, int y, int z) => new int3(x, y, z);
		public static int3 int3(int v) => new int3(v);
		public static int3 int3(int3 v) => new int3(v);
		public static int3 int3(float3 v) => new int3(v);
	}
}
