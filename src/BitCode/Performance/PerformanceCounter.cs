/*
 * Keeps a fixed ring of recent millisecond samples and recomputes the average, minimum and maximum
 * over its filled part after each sample.
 */
namespace BitCode.Performance
{
    /// <summary>
    /// Running statistics of one timing in milliseconds: the last sample and the average, minimum
    /// and maximum over a window of recent samples.
    /// </summary>
    public class PerformanceCounter
    {
        private readonly float[] _window;
        private int _next;
        private int _filled;

        public string Name { get; }
        public float Last { get; private set; }
        public float Average { get; private set; }
        public float Min { get; private set; }
        public float Max { get; private set; }

        public PerformanceCounter(string name, int windowSize)
        {
            Name = name;
            // A size below 1 becomes 1, so the modulo in AddSample never divides by zero.
            _window = new float[windowSize < 1 ? 1 : windowSize];
        }

        public void AddSample(float milliseconds)
        {
            Last = milliseconds;
            _window[_next] = milliseconds;
            _next = (_next + 1) % _window.Length;
            if (_filled < _window.Length)
            {
                _filled++;
            }

            float sum = 0f;
            float min = float.MaxValue;
            float max = float.MinValue;
            // Scans the first _filled slots: before the ring wraps these are exactly the samples
            // written, afterwards all slots are. Window 3 fed 5, 7, 9, 11 holds 11, 7, 9, giving
            // average 9, min 7, max 11.
            for (int i = 0; i < _filled; i++)
            {
                float v = _window[i];
                sum += v;
                if (v < min)
                {
                    min = v;
                }
                if (v > max)
                {
                    max = v;
                }
            }
            Average = sum / _filled;
            Min = min;
            Max = max;
        }

        public void Reset()
        {
            // Old values stay in the array but are ignored, since _filled restarts at 0 and slots
            // refill from index 0.
            _next = 0;
            _filled = 0;
            Last = Average = Min = Max = 0f;
        }
    }
}
