// Stand-in for UnityEngine.Random: a seedable xorshift128 generator with Unity's ranges
// (int max exclusive, float max inclusive) and random directions and rotations.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;

		static Random() { InitState(Environment.TickCount); }

		public static void InitState(int seed) {
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint Next() {
			uint t = s0 ^ (s0 << 11);
			s0 = s1; s1 = s2; s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// Uniform in [0, 1], both ends included.
		public static float value => (Next() & 0x7FFFFFu) / (float)0x7FFFFFu;

		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

		public static int Range(int minInclusive, int maxExclusive) {
			if (minInclusive == maxExclusive) return minInclusive;
			if (minInclusive < maxExclusive) return (int)(minInclusive + Next() % (uint)((long)maxExclusive - minInclusive));
			return (int)(minInclusive - Next() % (uint)((long)minInclusive - maxExclusive));
		}

		public static Vector3 onUnitSphere {
			get {
				float z = Range(-1f, 1f);
				float a = Range(0f, 2f * Mathf.PI);
				float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
			}
		}

		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);

		// Uniformly distributed rotation (Shoemake).
		public static Quaternion rotationUniform {
			get {
				double u1 = value, u2 = value * 2.0 * Math.PI, u3 = value * 2.0 * Math.PI;
				double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}

		public static Quaternion rotation => rotationUniform;

	}
}
