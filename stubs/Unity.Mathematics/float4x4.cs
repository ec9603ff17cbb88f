// Stand-in for Unity.Mathematics.float4x4: a 4x4 float matrix stored as four columns c0..c3, convertible to and from
// UnityEngine.Matrix4x4; `*` is component-wise as in the library, math.mul is the matrix product.
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public struct float4x4 : IEquatable<float4x4>
	{
		public float4 c0;
		public float4 c1;
		public float4 c2;
		public float4 c3;

		public static readonly float4x4 identity = new float4x4(new float4(1f, 0f, 0f, 0f), new float4(0f, 1f, 0f, 0f), new float4(0f, 0f, 1f, 0f), new float4(0f, 0f, 0f, 1f));

		/// <summary>
		/// These constructors are internal here, so code outside this assembly must build matrices
		/// through math.float4x4, whereas Unity.Mathematics makes them public.
		/// </summary>
		internal float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }

		// Arguments in row-major order (m01 is row 0, column 1).
		internal float4x4(float m00, float m01, float m02, float m03,
						float m10, float m11, float m12, float m13,
						float m20, float m21, float m22, float m23,
						float m30, float m31, float m32, float m33) {
			c0 = new float4(m00, m10, m20, m30);
			c1 = new float4(m01, m11, m21, m31);
			c2 = new float4(m02, m12, m22, m32);
			c3 = new float4(m03, m13, m23, m33);
		}

		internal float4x4(float v) { c0 = v; c1 = v; c2 = v; c3 = v; }

		public static implicit operator float4x4(UnityEngine.Matrix4x4 m) =>
			new float4x4(new float4(m.m00, m.m10, m.m20, m.m30), new float4(m.m01, m.m11, m.m21, m.m31), new float4(m.m02, m.m12, m.m22, m.m32), new float4(m.m03, m.m13, m.m23, m.m33));
		public static implicit operator UnityEngine.Matrix4x4(float4x4 m) =>
			new UnityEngine.Matrix4x4(m.c0, m.c1, m.c2, m.c3);

		public bool Equals(float4x4 other) => c0.Equals(other.c0) && c1.Equals(other.c1) && c2.Equals(other.c2) && c3.Equals(other.c3);
		public override bool Equals(object o) => o is float4x4 other && Equals(other);
		public override int GetHashCode() => HashCode.Combine(c0, c1, c2, c3);
		public override string ToString() => $"float4x4({c0.x}f, {c1.x}f, {c2.x}f, {c3.x}f,  {c0.y}f, {c1.y}f, {c2.y}f, {c3.y}f,  {c0.z}f, {c1.z}f, {c2.z}f, {c3.z}f,  {c0.w}f, {c1.w}f, {c2.w}f, {c3.w}f)";
	}

	public static partial class math
	{
		public static float4x4 float4x4(float4 c0, float4 c1, float4 c2, float4 c3) => new float4x4(c0, c1, c2, c3);
		public static float4x4 float4x4(float m00, float m01, float m02, float m03,
										float m10, float m11, float m12, float m13,
										float m20, float m21, float m22, float m23,
										float m30, float m31, float m32, float m33) =>
			new float4x4(m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);

		public static float4x4 mul(float4x4 a, float4x4 b) => new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));
		public static float4 mul(float4x4 a, float4 b) => a.c0 * b.x + a.c1 * b.y + a.c2 * b.z + a.c3 * b.w;
		public static float4 mul(float4 a, float4x4 b) => new float4(dot(a, b.c0), dot(a, b.c1), dot(a, b.c2), dot(a, b.c3));
		public static float4x4 inverse(float4x4 m) => ((UnityEngine.Matrix4x4)m).inverse;
	}
}
