// Stand-in for Unity.Mathematics.quaternion: a rotation held as float4 value (x, y, z, w), convertible to and from
// UnityEngine.Quaternion.
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public struct quaternion : IEquatable<quaternion>
	{
		/// <summary>
		/// The field and constructors are internal here, so outside code must use math.quaternion;
		/// Unity.Mathematics makes them public.
		/// </summary>
		internal float4 value;

		internal quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
		internal quaternion(float4 value) { this.value = value; }

		public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
		public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);

		public bool Equals(quaternion other) => value.Equals(other.value);
		public override bool Equals(object o) => o is quaternion other && Equals(other);
		public override int GetHashCode() => value.GetHashCode();
		public override string ToString() => $"quaternion({value.x}f, {value.y}f, {value.z}f, {value.w}f)";
	}

	public static partial class math
	{
		public static quaternion quaternion(float x, float y, float z, float w) => new quaternion(x, y, z, w);
		public static quaternion quaternion(float4 value) => new quaternion(value);
		public static quaternion mul(quaternion a, quaternion b) => (UnityEngine.Quaternion)a * (UnityEngine.Quaternion)b;
	}
}
