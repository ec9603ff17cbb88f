/*
 * Collects per-object culling timings for one universe and writes them out as CSV rows. GetStats
 * gives each GameObject one ObjectStats, created on first request and kept in that order. Callers
 * bracket culling work with the Start/End pairs on it. WriteReport then emits one row per object
 * in that order, under the header from GetCSVHeaders.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Welbelor.Analysis
{
    /// <summary>
    /// Culling cost of one universe: how long each culling object took to cull in and out, for the
    /// culling report (one CSV row per object).
    /// </summary>
    public class CullingUniverseStats
    {
        /// <summary>
        /// Timings of one culling object, in milliseconds (the last measurement).
        /// </summary>
        public class ObjectStats
        {
            public string Name;
            /// <summary>
            /// Only its name is reported, in the NestedIn column; it is blank when null.
            /// </summary>
            public CullingObject Nested;
            public double CullInMs;
            public double CullOutMs;

            /// <summary>
            /// Both pairs share this watch. Restart zeroes it, so each End records only the time
            /// since the latest Start and overwrites the earlier value. Starting cull-out while
            /// cull-in runs discards the cull-in timing.
            /// </summary>
            private readonly Stopwatch _watch = new Stopwatch();

            public void StartCullIn()
            {
                _watch.Restart();
            }

            public void EndCullIn()
            {
                _watch.Stop();
                CullInMs = _watch.Elapsed.TotalMilliseconds;
            }

            public void StartCullOut()
            {
                _watch.Restart();
            }

            public void EndCullOut()
            {
                _watch.Stop();
                CullOutMs = _watch.Elapsed.TotalMilliseconds;
            }
        }

        private readonly string _name;
        private readonly Dictionary<GameObject, ObjectStats> _stats = new Dictionary<GameObject, ObjectStats>();
        /// <summary>
        /// Keeps first-request order so that report rows come out in a fixed sequence.
        /// </summary>
        private readonly List<ObjectStats> _order = new List<ObjectStats>();

        public CullingUniverseStats(string name)
        {
            _name = name;
        }

        /// <summary>
        /// The stats of the object, created on first use.
        /// </summary>
        public ObjectStats GetStats(GameObject obj)
        {
            if (!_stats.TryGetValue(obj, out ObjectStats stats))
            {
                // The name is captured once, so a later rename of the object does not show in the
                // report.
                stats = new ObjectStats { Name = obj.name };
                _stats.Add(obj, stats);
                _order.Add(stats);
            }
            return stats;
        }

        public static string GetCSVHeaders()
        {
            return "Universe,Object,NestedIn,CullInMs,CullOutMs";
        }

        public void WriteReport(StreamWriter writer)
        {
            foreach (ObjectStats stats in _order)
            {
                string nested = stats.Nested != null ? stats.Nested.name : "";
                // Times print with three decimals in the invariant culture, so 1.5 ms becomes
                // 1.500 in any locale. The decimal separator therefore never turns into a comma
                // that would split the column.
                writer.WriteLine(Csv(_name) + "," + Csv(stats.Name) + "," + Csv(nested) + ","
                    + stats.CullInMs.ToString("F3", CultureInfo.InvariantCulture) + ","
                    + stats.CullOutMs.ToString("F3", CultureInfo.InvariantCulture));
            }
        }

        private static string Csv(string value)
        {
            // Only values with a comma or double quote are quoted, with inner quotes doubled: a,"b
            // becomes "a,""b".
            if (value.IndexOf(',') < 0 && value.IndexOf('"') < 0)
            {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
