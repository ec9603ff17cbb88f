// Stand-in for UnityEngine.PlayerPrefs: int values kept in memory and written to PlayerPrefs.txt under
// Application.persistentDataPath when the application quits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Only int values are kept; Unity's PlayerPrefs also stores floats and strings and has
    /// DeleteKey and DeleteAll.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, int> s_Values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, int> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, int>();
                try
                {
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            string[] p = line.Split('\t');
                            if (p.Length == 2) s_Values[Unescape(p[0])] = int.Parse(p[1], CultureInfo.InvariantCulture);
                        }
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message); }
                return s_Values;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public static void SetInt(string key, int value) => Values[key] = value;

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out int v) ? v : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        /// <summary>
        /// Internal here, so scripts cannot force a write the way they can with Unity's public
        /// PlayerPrefs.Save.
        /// </summary>
        internal static void Save()
        {
            if (s_Values == null) return;
            var sb = new StringBuilder();
            foreach (var kv in s_Values)
                sb.Append(Escape(kv.Key)).Append('\t').Append(kv.Value.ToString(CultureInfo.InvariantCulture)).Append('\n');
            try { File.WriteAllText(FilePath, sb.ToString()); }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not write " + FilePath + ": " + e.Message); }
        }

        // Forgets the in-memory values so they are read again from the file (used by EngineLoop.Reset).
        internal static void Reload() => s_Values = null;
    }
}
