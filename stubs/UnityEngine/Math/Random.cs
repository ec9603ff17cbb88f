// Stand-in for UnityEngine.Random: one seedable generator (SplitMix64, seeded by the clock until InitState) whose
// state can be read and put back, with Unity's ranges (int max exclusive, float max inclusive) and random
// directions and rotations.
using System;

namespace UnityEngine
{
	public static class Random
	{
		[Serializable]
		public struct State
		{
			internal ulong s;
		}

		static State s_State = new State { s = (ulong)DateTime.Now.Ticks };

		public static State state { get => s_State; set => s_State = value; }

		public static void InitState(int seed) => s_State.s = (ulong)(long)seed;

		// SplitMix64 step.
		static ulong Next()
		{
			ulong z = s_State.s += 0x9E3779B97F4A7C15UL;
			z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
			z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
			return z ^ (z >> 31);
		}

		// Uniform in [0, n).
		static long Below(long n) => n <= 0 ? 0 : (long)(Next() % (ulong)n);

		// Uniform in [0, 1], both ends included.
		public static float value => Below(0x1000001) / (float)0x1000000;

		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

		public static int Range(int minInclusive, int maxExclusive) =>
			minInclusive <= maxExclusive ? (int)(minInclusive + Below((long)maxExclusive - minInclusive)) : (int)(minInclusive - Below((long)minInclusive - maxExclusive));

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
