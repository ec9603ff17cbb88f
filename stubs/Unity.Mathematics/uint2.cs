// Stand-in for Unity.Mathematics.uint2: a vector of 2 unsigned ints with component-wise operators, the swizzles the scripts use,
// and conversions from scalars and the other vector types.
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct uint2 : IEquatable<uint2>, IFormattable
	{
		public uint x;
		public uint y;

		/// <summary>
		/// These constructors are internal here, so outside code must build values through
		/// math.uint2, whereas Unity.Mathematics makes them public.
		/// </summary>
		internal uint2(uint x, uint y) { this.x = x; this.y = y; }
		internal uint2(uint v) { x = v; y = v; }
		internal uint2(uint2 v) { x = v.x; y = v.y; }
		internal uint2(float2 v) { x = (uint)v.x; y = (uint)v.y; }
		internal uint2(int2 v) { x = (uint)v.x; y = (uint)v.y; }

		public uint2 yx { get => new uint2(y, x); set { y = value.x; x = value.y; } }

		public static uint2 operator *(uint2 a, uint2 b) => new uint2(a.x * b.x, a.y * b.y);
		public static uint2 operator *(uint2 a, uint b) => new uint2(a.x * b, a.y * b);
		public static uint2 operator *(uint a, uint2 b) => new uint2(a * b.x, a * b.y);
		public static uint2 operator ^(uint2 a, uint2 b) => new uint2(a.x ^ b.x, a.y ^ b.y);
		public static uint2 operator ^(uint2 a, uint b) => new uint2(a.x ^ b, a.y ^ b);
		public static uint2 operator ^(uint a, uint2 b) => new uint2(a ^ b.x, a ^ b.y);
		public static uint2 operator >>(uint2 a, int n) => new uint2(a.x >> n, a.y >> n);

		public bool Equals(uint2 other) => x == other.x && y == other.y;
		public override bool Equals(object o) => o is uint2 other && Equals(other);
		public override int GetHashCode() => HashCode.Combine(x, y);
		public override string ToString() => $"uint2({x}, {y})";
		public string ToString(string format, IFormatProvider formatProvider) => $"uint2({x.ToString(format, formatProvider)}, {y.ToString(format, formatProvider)})";
	}

	public static partial class math
	{
		public static uint2 uint2(uint x, uint y) => new uint2(x, y);
		public static uint2 uint2(uint v) => new uint2(v);
		public static uint2 uint2(uint2 v) => new uint2(v);
		public static uint2 uint2(float2 v) => new uint2(v);
		public static uint2 uint2(int2 v) => new uint2(v);
	}
}
