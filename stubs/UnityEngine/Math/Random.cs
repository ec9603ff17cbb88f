// Stand-in for UnityEngine.Random: one seedable generator (System.Random, seeded by the clock until InitState)
// with Unity's ranges (int max exclusive, float max inclusive) and random directions and rotations.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Generator = new System.Random();

		public static void InitState(int seed) => s_Generator = new System.Random(seed);

		// Uniform in [0, 1], both ends included.
		public static float value => s_Generator.Next(0x1000001) / (float)0x1000000;

		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

		public static int Range(int minInclusive, int maxExclusive) =>
			minInclusive <= maxExclusive ? s_Generator.Next(minInclusive, maxExclusive) : minInclusive - s_Generator.Next(minInclusive - maxExclusive);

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
