/*
 * Callers get a stable index from GetKeyIdx, fetch the Recorder with GetRecorder and call Record
 * once per frame. Each recorder keeps a running minimum, maximum and sum for its unfinished
 * window, reading windowSize and maxWindowCount from its owner. When a window fills, the recorder
 * turns it into a Window entry and starts the next one. Labels live in their own list. SaveJSON
 * builds the JSON text by hand, using Quote for strings and AppendSeries for the number arrays,
 * while ToDebugString writes a short summary into a MutableString.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Named per-frame statistics grouped into windows of windowSize samples: each finished window
/// keeps its minimum, average and maximum, up to maxWindowCount windows (the oldest are dropped).
/// Labels mark frames with text. Everything is written to one JSON file by SaveJSON.
/// </summary>
public class MetricRecorderCollection
{
    public class Label
    {
        public int frame;
        public int id;
        public string text;
    }

    public struct Window
    {
        public float min;
        public float avg;
        public float max;
    }

    /// <summary>
    /// One statistic: Record adds a sample to the current window.
    /// </summary>
    public class Recorder
    {
        public readonly string key;
        private readonly MetricRecorderCollection owner;
        private readonly List<Window> windows = new List<Window>();
        /// <summary>
        /// Counts the samples in the unfinished window; 0 means the next Record starts a new
        /// window.
        /// </summary>
        private int sampleCount;
        private float sum;
        private float min;
        private float max;
        private float last;

        /// <summary>
        /// The latest sample, even when its window is not finished; unfinished windows are never
        /// saved.
        /// </summary>
        public float lastValue { get { return last; } }
        public int windowCount { get { return windows.Count; } }

        public Recorder(MetricRecorderCollection owner, string key)
        {
            this.owner = owner;
            this.key = key;
        }

        public void Record(float value)
        {
            last = value;
            // The first sample of a window seeds min and max, so extremes from the previous window
            // do not carry over. With windowSize 3 and samples 2, 5, 4, the window gets min 2, avg
            // 11/3 ≈ 3.67 and max 5.
            if (sampleCount == 0)
            {
                min = value;
                max = value;
                sum = 0f;
            }
            min = Mathf.Min(min, value);
            max = Mathf.Max(max, value);
            sum += value;
            sampleCount++;
            if (sampleCount >= owner.windowSize)
            {
                windows.Add(new Window { min = min, avg = sum / sampleCount, max = max });
                // With maxWindowCount 2, adding a third window drops index 0, so the list shifts
                // down and holds the two newest.
                if (windows.Count > owner.maxWindowCount)
                {
                    windows.RemoveAt(0);
                }
                sampleCount = 0;
            }
        }

        /// <summary>
        /// Index 0 is the oldest window still kept.
        /// </summary>
        public Window GetWindow(int idx)
        {
            return windows[idx];
        }
    }

    private readonly int windowSize;
    private readonly int maxWindowCount;
    private readonly string infoString;
    private readonly List<Recorder> recorders = new List<Recorder>();
    private readonly List<Label> labels = new List<Label>();
    /// <summary>
    /// The first AddLabelIfIdChanged call is added for any id except int.MinValue.
    /// </summary>
    private int lastLabelId = int.MinValue;

    public MetricRecorderCollection(int windowSize, int maxWindowCount, string infoString)
    {
        // A windowSize of at least 1 means no window closes without samples, so the average never
        // divides by zero.
        this.windowSize = Mathf.Max(windowSize, 1);
        this.maxWindowCount = Mathf.Max(maxWindowCount, 1);
        this.infoString = infoString ?? string.Empty;
    }

    /// <summary>
    /// Index of the recorder for key, created on first use.
    /// </summary>
    public int GetKeyIdx(string key)
    {
        // Recorders are never removed, so a returned index stays valid and callers can cache it.
        for (int i = 0; i < recorders.Count; i++)
        {
            if (recorders[i].key == key)
            {
                return i;
            }
        }
        recorders.Add(new Recorder(this, key));
        return recorders.Count - 1;
    }

    public Recorder GetRecorder(int idx)
    {
        return recorders[idx];
    }

    public void AddLabel(int frame, string text)
    {
        // Plain labels get id -1 and leave lastLabelId unchanged.
        labels.Add(new Label { frame = frame, id = -1, text = text });
    }

    /// <summary>
    /// Adds the label only when id differs from the id of the last label added this way, so a
    /// repeated trigger is not labelled twice.
    /// </summary>
    public void AddLabelIfIdChanged(int frame, int id, string text)
    {
        if (id == lastLabelId)
        {
            return;
        }
        lastLabelId = id;
        labels.Add(new Label { frame = frame, id = id, text = text });
    }

    public List<Label> GetLabelsEditor()
    {
        // Returns the live list rather than a copy, so changes made through it show up in
        // SaveJSON.
        return labels;
    }

    public void ToDebugString(MutableString mstr)
    {
        mstr.Add("Window size: ");
        mstr.AddInt(windowSize);
        mstr.Add(" frames, labels: ");
        mstr.AddInt(labels.Count);
        for (int i = 0; i < recorders.Count; i++)
        {
            Recorder r = recorders[i];
            mstr.Add("\n ");
            // The key is padded or cut to 30 columns so the values line up; the value takes 8 + 1
            // + 2 columns.
            mstr.AddStringFixed(r.key, 30);
            mstr.AddFloat(r.lastValue, 8, 2);
            mstr.Add("  windows: ");
            mstr.AddInt(r.windowCount);
        }
    }

    /// <summary>
    /// Writes { info, windowSize, stats: [{ key, min[], avg[], max[] }], labels: [{ frame, id, text }] }.
    /// </summary>
    public void SaveJSON(string path)
    {
        StringBuilder sb = new StringBuilder(4096);
        sb.Append("{\n  \"info\": ").Append(Quote(infoString));
        sb.Append(",\n  \"windowSize\": ").Append(windowSize);
        sb.Append(",\n  \"stats\": [");
        for (int i = 0; i < recorders.Count; i++)
        {
            Recorder r = recorders[i];
            // A comma comes before every entry except the first, so the array has no trailing
            // comma.
            sb.Append(i == 0 ? "\n" : ",\n");
            sb.Append("    { \"key\": ").Append(Quote(r.key));
            AppendSeries(sb, "min", r, 0);
            AppendSeries(sb, "avg", r, 1);
            AppendSeries(sb, "max", r, 2);
            sb.Append(" }");
        }
        sb.Append("\n  ],\n  \"labels\": [");
        for (int i = 0; i < labels.Count; i++)
        {
            sb.Append(i == 0 ? "\n" : ",\n");
            sb.Append("    { \"frame\": ").Append(labels[i].frame);
            sb.Append(", \"id\": ").Append(labels[i].id);
            sb.Append(", \"text\": ").Append(Quote(labels[i].text)).Append(" }");
        }
        sb.Append("\n  ]\n}\n");

        // A bare file name has no directory part, so the file is written relative to the working
        // directory. WriteAllText replaces any existing file.
        string folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
        File.WriteAllText(path, sb.ToString());
    }

    private static void AppendSeries(StringBuilder sb, string name, Recorder r, int which)
    {
        sb.Append(", \"").Append(name).Append("\": [");
        for (int w = 0; w < r.windowCount; w++)
        {
            Window window = r.GetWindow(w);
            // which selects the field: 0 gives min, 1 gives avg, and any other value gives max.
            float value = which == 0 ? window.min : (which == 1 ? window.avg : window.max);
            if (w > 0)
            {
                sb.Append(',');
            }
            // JSON has no literal for NaN or Infinity, so those become null. Format "R" with the
            // invariant culture writes a decimal point whatever the system locale.
            bool finite = !float.IsNaN(value) && !float.IsInfinity(value);
            sb.Append(finite ? value.ToString("R", CultureInfo.InvariantCulture) : "null");
        }
        sb.Append(']');
    }

    private static string Quote(string text)
    {
        // A null text is written as the empty string "".
        StringBuilder sb = new StringBuilder((text ?? string.Empty).Length + 2);
        sb.Append('"');
        foreach (char c in text ?? string.Empty)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < ' ')
                    {
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        sb.Append('"');
        return sb.ToString();
    }
}
