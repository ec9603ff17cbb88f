using System;
using UnityEngine;

namespace BitCode.Performance
{
    /// <summary>
    /// Frame and GPU timing counters for the debug views. The frame time is sampled every frame
    /// from the unscaled frame delta on the given updater; the GPU time has no source on this
    /// platform and only holds what a platform layer feeds it through AddSample.
    /// </summary>
    public class PerformanceCounters : IDisposable
    {
        private const int WindowSize = 60;

        private IServiceUpdater _updater;

        public PerformanceCounter FrameTimeCounter { get; } = new PerformanceCounter("Frame time", WindowSize);
        public PerformanceCounter GpuCounter { get; } = new PerformanceCounter("GPU time", WindowSize);

        public PerformanceCounters(IServiceUpdater updater)
        {
            _updater = updater;
            _updater.Register(SampleFrame);
        }

        private void SampleFrame()
        {
            FrameTimeCounter.AddSample(Time.unscaledDeltaTime * 1000f);
        }

        public void Dispose()
        {
            if (_updater != null)
            {
                _updater.Unregister(SampleFrame);
                _updater = null;
            }
        }
    }
}
