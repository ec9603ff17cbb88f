using System;

/// <summary>
/// Running median over the last samples: Process adds a sample and returns the median of the
/// window (up to EnsureSize samples, 5 unless set). Single spikes are ignored: 60, 60, 12 gives 60.
/// </summary>
public class FilterMedian
{
    private float[] samples = new float[5];
    private float[] sorted = new float[5];
    private int count;
    private int next;

    /// <summary>
    /// Sets the window size; the samples taken so far are dropped when it changes.
    /// </summary>
    public void EnsureSize(int size)
    {
        size = Math.Max(size, 1);
        if (samples.Length != size)
        {
            samples = new float[size];
            sorted = new float[size];
            count = 0;
            next = 0;
        }
    }

    public float Process(float value)
    {
        samples[next] = value;
        next = (next + 1) % samples.Length;
        if (count < samples.Length)
        {
            count++;
        }
        Array.Copy(samples, sorted, samples.Length);
        // Before the window fills, the taken samples sit at the start of the ring.
        Array.Sort(sorted, 0, count);
        int mid = count / 2;
        return (count & 1) == 1 ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) * 0.5f;
    }
}
