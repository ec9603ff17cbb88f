// Stand-in for Unity.Mathematics.Random: a seeded xorshift32 generator (seed must be non-zero).
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public struct Random
	{
		public uint state;

		public Random(uint seed) { state = seed; InitState(seed); }

		public void InitState(uint seed = 0x6E624EB7u) {
			if (seed == 0) throw new ArgumentException("Seed must be non-zero");
			state = seed;
			NextState();
		}

		uint NextState() {
			uint t = state;
			state ^= state << 13;
			state ^= state >> 17;
			state ^= state << 5;
			return t;
		}

		public uint NextUInt() => NextState() - 1u;
		public int NextInt(int min, int max) => min + (int)(((ulong)NextState() * (ulong)(uint)(max - min)) >> 32);
		public float NextFloat() => (NextState() >> 9) * (1f / 8388608f);
		public float NextFloat(float min, float max) => NextFloat() * (max - min) + min;
	}
}
