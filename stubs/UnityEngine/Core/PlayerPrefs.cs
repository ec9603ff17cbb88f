// Stand-in for UnityEngine.PlayerPrefs: int/float/string values kept in memory and written to
// PlayerPrefs.txt under Application.persistentDataPath by Save (and when the application quits).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            string[] p = line.Split('\t');
                            if (p.Length != 3) continue;
                            string key = Unescape(p[1]), val = Unescape(p[2]);
                            switch (p[0])
                            {
                                case "i": s_Values[key] = int.Parse(val, CultureInfo.InvariantCulture); break;
                                case "f": s_Values[key] = float.Parse(val, CultureInfo.InvariantCulture); break;
                                default: s_Values[key] = val; break;
                            }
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
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            if (s_Values == null) return;
            var sb = new StringBuilder();
            foreach (var kv in s_Values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string val = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture)
                    : kv.Value is int i ? i.ToString(CultureInfo.InvariantCulture) : (string)kv.Value;
                sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(val)).Append('\n');
            }
            try { File.WriteAllText(FilePath, sb.ToString()); }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not write " + FilePath + ": " + e.Message); }
        }

        // Forgets the in-memory values so they are read again from the file (used by EngineLoop.Reset).
        internal static void Reload() => s_Values = null;
    }
}
