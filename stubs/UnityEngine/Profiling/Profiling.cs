// Stand-in for UnityEngine.Profiling (Profiler, CustomSampler) and Unity.Profiling (ProfilerRecorder,
// ProfilerCategory): there is no profiler, so memory figures and recorded values are zero.
using System;

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		/// <summary>
		/// Every memory query in this stub returns zero; Unity reports measured sizes.
		/// </summary>
		public static long GetRuntimeMemorySizeLong(Object o) => 0;
		public static long GetAllocatedMemoryForGraphicsDriver() => 0;
		public static long GetMonoHeapSizeLong() => 0;
		public static long GetMonoUsedSizeLong() => 0;
		public static long GetTotalAllocatedMemoryLong() => 0;
		public static long GetTotalReservedMemoryLong() => 0;
	}

	public sealed class CustomSampler
	{
		CustomSampler() { }
		public static CustomSampler Create(string name, bool collectGpuData = false) => new CustomSampler();
	}
}

namespace Unity.Profiling
{
	public readonly struct ProfilerCategory
	{
		readonly string m_Name;
		ProfilerCategory(string name) { m_Name = name; }
		public static ProfilerCategory Render => new ProfilerCategory("Render");
		public override string ToString() => m_Name;
	}

	[Flags]
	public enum ProfilerRecorderOptions
	{
		None = 0, StartImmediately = 1, KeepAliveDuringDomainReload = 2, CollectOnlyOnCurrentThread = 4,
		WrapAroundWhenCapacityReached = 8, SumAllSamplesInFrame = 16, Default = 24,
	}

	public struct ProfilerRecorder : IDisposable
	{
		bool m_Valid;
		public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1, ProfilerRecorderOptions options = ProfilerRecorderOptions.Default) =>
			new ProfilerRecorder { m_Valid = true };
		public bool Valid => m_Valid;
		/// <summary>
		/// Always zero here; Unity gives the last sampled value.
		/// </summary>
		public long LastValue => 0;
		public void Dispose() { m_Valid = false; }
	}
}
