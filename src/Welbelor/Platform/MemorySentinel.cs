/*
 * Watches free memory and calls Resources.UnloadUnusedAssets when memory runs low. A background
 * thread samples the supplied memory function at a fixed interval and publishes the value through
 * Interlocked. Update, called each frame by PlatformManager, tracks the lowest value seen and asks
 * for an unload whenever a new low appears. Each request type has its own memory limits and a
 * minimum gap since the last unload, and only one unload may be in flight. When an unload
 * completes, the low value and the timer are reset.
 */
namespace Welbelor.Platform
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using UnityEngine;
    using Debug = System.Diagnostics.Debug;

    public class MemorySentinel : IDisposable
    {
        private readonly struct SentinelThresholds
        {
            private readonly long _currentTreshold;
            private readonly long _lowThreshold;
            private readonly double _timeoutSeconds;

            public SentinelThresholds(long currentTreshold, long lowThreshold, double timeoutSeconds)
            {
                _currentTreshold = currentTreshold;
                _lowThreshold = lowThreshold;
                _timeoutSeconds = timeoutSeconds;
            }

            /// <summary>
            /// Met when either reading is below its limit and the timeout has passed since the last
            /// unload. Example for Update (64 MiB, 32 MiB, one minute): a current reading of 50 MiB
            /// passes the memory test. With the last unload at 100 s and the clock at 130 s, 100 +
            /// 60 = 160 is later than 130, so no unload happens until 160 s.
            /// </summary>
            public bool IsMet(long currentMemory, long lowMemory, double lastUnload) => (currentMemory < _currentTreshold || lowMemory < _lowThreshold) && lastUnload + _timeoutSeconds <= Time.unscaledTimeAsDouble;
        }

        private const long MiB = 1024 * 1024;
        private const long Always = long.MaxValue;
        private const long Never = 0;
        private const double OneMinute = 60;
        private const double TwoMinutes = 120;
        private const double TenMinutes = 600;
        private const double NoTimeout = 0;

        /// <summary>
        /// Suspended uses long.MaxValue limits, so any real reading passes its memory test. It
        /// still fails before the first background read, because both values start at
        /// long.MaxValue.
        /// </summary>
        private static readonly Dictionary<MemoryFreeType, SentinelThresholds> Thresholds = new Dictionary<MemoryFreeType, SentinelThresholds>
        {
            { MemoryFreeType.Pause, new SentinelThresholds(MiB * 256, MiB * 256, TwoMinutes) },
            { MemoryFreeType.Suspended, new SentinelThresholds(Always, Always, OneMinute) },
            { MemoryFreeType.Checkpoint, new SentinelThresholds(MiB * 128, MiB * 96, TenMinutes) },
            { MemoryFreeType.Update, new SentinelThresholds(MiB * 64, MiB * 32, OneMinute) },
        };

        private readonly Func<long> _getMemory;

        /// <summary>The lowest memory we detect before the current asset unload has completed.
        /// </summary>
        private long _lowestMemory;

        /// <summary>Copy of last read from the background thread.
        /// </summary>
        private long _currentMemory;
        /// <summary>Copy of last read from the background thread.
        /// </summary>
        public long CurrentMemory => Interlocked.Read(ref _currentMemory);

        private AsyncOperation _currentUnload;
        /// <summary>The last time (relative to Time.unscaledTimeAsDouble) an asset unload was issued.
        /// </summary>
        private double _lastUnloadTime;

        /// <summary>Read interval for the GetAllocatableMemory function. No shorter than 0.1 seconds.
        /// </summary>
        private TimeSpan _readInterval;
        private CancellationTokenSource _threadCancellationToken;

        public MemorySentinel(Func<long> getMemory, float readInterval)
        {
            _getMemory = getMemory;
            // Starting both values at long.MaxValue makes the first real reading a new low in
            // Update. Setting the last unload to double.MinValue makes every timeout count as
            // already expired.
            _lowestMemory = _currentMemory = Always;
            _lastUnloadTime = double.MinValue;
            _readInterval = TimeSpan.FromSeconds(readInterval);
            _threadCancellationToken = new CancellationTokenSource();
            // The thread calls _getMemory off the main thread, so that function must be callable
            // from any thread.
            new Thread(ReadMemoryThread).Start(_threadCancellationToken.Token);
        }

        public void Update()
        {
            long current = CurrentMemory;
            if (current < _lowestMemory)
            {
                _lowestMemory = current;
                TryTriggerAssetUnload(MemoryFreeType.Update);
            }
        }

        public bool TryTriggerAssetUnload(MemoryFreeType freeType)
        {
            long current = CurrentMemory;
            if (_currentUnload == null
                && Thresholds.TryGetValue(freeType, out SentinelThresholds thresholds)
                && thresholds.IsMet(current, _lowestMemory, _lastUnloadTime))
            {
                _currentUnload = Resources.UnloadUnusedAssets();
                _currentUnload.completed += _ =>
                {
                    // Reset for another attempt.
                    _currentUnload = null;
                    _lastUnloadTime = Time.unscaledTimeAsDouble;
                    // Clearing the low lets the next reading count as a new low, so Update can ask
                    // for another unload once the timeout allows it.
                    _lowestMemory = Always;
                };
                return true;
            }
            return false;
        }

        private void ReadMemoryThread(object token)
        {
            CancellationToken ct = (CancellationToken)token;
            while (!ct.IsCancellationRequested)
            {
                // Sleeps before reading, so CurrentMemory stays at long.MaxValue for the whole
                // first interval.
                Thread.Sleep(_readInterval);
                Interlocked.Exchange(ref _currentMemory, _getMemory());
            }
        }

        public void Dispose()
        {
            // The thread checks for cancellation only at the top of its loop, so it may finish one
            // more sleep and read before it exits.
            _threadCancellationToken?.Cancel();
        }
    }
}
