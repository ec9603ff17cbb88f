// Stand-in for UnityEngine.JsonUtility with Unity's rules: public fields and [SerializeField] non-public fields,
// [Serializable] nested classes and structs, arrays and List<T>, enums as numbers, Unity objects as
// {"instanceID":n}; no properties, dictionaries or static/readonly fields. FromJson* leave absent fields alone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, obj.GetType(), prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException();
            object obj = NewInstance(type);
            using (JsonDocument doc = Parse(json)) obj = ReadInto(doc.RootElement, obj, type);
            SerializedDefaults.Fill(obj);
            return obj;
        }

        /// <summary>
        /// Internal here, unlike Unity's JsonUtility.FromJsonOverwrite, which scripts can call
        /// because it is public.
        /// </summary>
        internal static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            using (JsonDocument doc = Parse(json)) ReadInto(doc.RootElement, objectToOverwrite, objectToOverwrite.GetType());
            if (!objectToOverwrite.GetType().IsValueType) SerializedDefaults.Fill(objectToOverwrite);
        }

        static JsonDocument Parse(string json) =>
            JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });

        // ---------------------------------------------------------------- fields
        internal static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] f)) return f;
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType)
                     && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    chain.Insert(0, t);
                var list = new List<FieldInfo>();
                foreach (Type t in chain)
                    foreach (FieldInfo fi in t.GetFields(Inst))
                    {
                        if (fi.IsLiteral || fi.IsInitOnly || fi.IsNotSerialized) continue;
                        bool byRef = fi.IsDefined(typeof(SerializeReference), true);
                        if (!fi.IsPublic && !fi.IsDefined(typeof(SerializeField), true) && !byRef) continue;
                        if (!IsSerializable(fi.FieldType)) continue;
                        list.Add(fi);
                    }
                f = list.ToArray();
                s_Fields[type] = f;
                return f;
            }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && !IsCollection(t.GetElementType()) && IsSerializable(t.GetElementType());
            if (IsList(t)) return !IsCollection(t.GetGenericArguments()[0]) && IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsAbstract || t.IsInterface) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (t.Assembly == typeof(Object).Assembly) return t.IsValueType || t.IsSerializable;
            return t.IsSerializable;
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool IsCollection(Type t) => t.IsArray || IsList(t);

        static object NewInstance(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (typeof(ScriptableObject).IsAssignableFrom(t)) return ScriptableObject.CreateUninitialized(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---------------------------------------------------------------- writing
        static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo fi in FieldsOf(type))
            {
                if (!first) sb.Append(',');
                first = false;
                NewLine(sb, pretty, depth + 1);
                WriteString(sb, fi.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, fi.GetValue(obj), fi.FieldType, pretty, depth + 1);
            }
            if (!first) NewLine(sb, pretty, depth);
            sb.Append('}');
        }

        static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (!pretty) return;
            sb.Append('\n');
            sb.Append(' ', depth * 4);
        }

        static void WriteValue(StringBuilder sb, object v, Type type, bool pretty, int depth)
        {
            if (depth > 10) { sb.Append("null"); return; }
            if (type == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
            if (type.IsEnum) { sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return; }
            if (type == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (type == typeof(float)) { WriteFloat(sb, (float)v); return; }
            if (type == typeof(double)) { WriteDouble(sb, (double)v); return; }
            if (type == typeof(char)) { sb.Append(((int)(char)v).ToString(CultureInfo.InvariantCulture)); return; }
            if (type.IsPrimitive) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                var o = v as Object;
                sb.Append("{\"instanceID\":").Append(Object.IsAlive(o) ? o.GetInstanceID() : 0).Append('}');
                return;
            }
            if (type.IsArray || IsList(type))
            {
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                sb.Append('[');
                bool first = true;
                if (v != null)
                    foreach (object e in (IEnumerable)v)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        NewLine(sb, pretty, depth + 1);
                        WriteValue(sb, e, e != null && !et.IsValueType && !typeof(Object).IsAssignableFrom(et) ? e.GetType() : et, pretty, depth + 1);
                    }
                if (!first) NewLine(sb, pretty, depth);
                sb.Append(']');
                return;
            }
            if (v == null) v = NewInstance(type);
            WriteObject(sb, v, v.GetType(), pretty, depth);
        }

        static void WriteFloat(StringBuilder sb, float f)
        {
            if (float.IsNaN(f) || float.IsInfinity(f)) { WriteString(sb, f.ToString(CultureInfo.InvariantCulture)); return; }
            AppendNumber(sb, f.ToString("R", CultureInfo.InvariantCulture));
        }

        static void AppendNumber(StringBuilder sb, string s)
        {
            sb.Append(s);
            if (s.IndexOf('.') < 0 && s.IndexOf('E') < 0 && s.IndexOf('e') < 0) sb.Append(".0");
        }

        static void WriteDouble(StringBuilder sb, double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d)) { WriteString(sb, d.ToString(CultureInfo.InvariantCulture)); return; }
            AppendNumber(sb, d.ToString("R", CultureInfo.InvariantCulture));
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // ---------------------------------------------------------------- reading
        static object ReadInto(JsonElement e, object obj, Type type)
        {
            if (e.ValueKind != JsonValueKind.Object) return obj;
            FieldInfo[] fields = FieldsOf(type);
            foreach (JsonProperty p in e.EnumerateObject())
            {
                FieldInfo fi = FindField(fields, p.Name);
                if (fi == null) continue;
                try
                {
                    object current = fi.GetValue(obj);
                    fi.SetValue(obj, ReadValue(p.Value, fi.FieldType, current));
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is OverflowException)
                {
                    // a value of the wrong kind leaves the field as it was, as Unity does
                }
            }
            return obj;
        }

        static FieldInfo FindField(FieldInfo[] fields, string name)
        {
            foreach (FieldInfo f in fields) if (f.Name == name) return f;
            foreach (FieldInfo f in fields)
                foreach (FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
                    if (a.oldName == name) return f;
            return null;
        }

        static object ReadValue(JsonElement e, Type type, object current)
        {
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? current : e.GetRawText();
            if (type == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
            if (type.IsEnum)
            {
                if (e.ValueKind == JsonValueKind.String) return Enum.Parse(type, e.GetString(), true);
                return Enum.ToObject(type, e.GetInt64());
            }
            if (type == typeof(float)) return e.ValueKind == JsonValueKind.String ? float.Parse(e.GetString(), CultureInfo.InvariantCulture) : (float)e.GetDouble();
            if (type == typeof(double)) return e.ValueKind == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetDouble();
            if (type == typeof(char)) return (char)e.GetInt32();
            if (type.IsPrimitive)
            {
                if (e.ValueKind == JsonValueKind.String) return Convert.ChangeType(e.GetString(), type, CultureInfo.InvariantCulture);
                if (type == typeof(ulong)) return e.GetUInt64();
                if (e.TryGetInt64(out long l)) return Convert.ChangeType(l, type, CultureInfo.InvariantCulture);
                return Convert.ChangeType(Math.Round(e.GetDouble()), type, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(type)) return current;
            if (type.IsArray || IsList(type))
            {
                if (e.ValueKind != JsonValueKind.Array) return current;
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (JsonElement item in e.EnumerateArray()) items.Add(ReadValue(item, et, et.IsValueType ? Activator.CreateInstance(et) : null));
                if (type.IsArray)
                {
                    Array arr = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object o in items) list.Add(o);
                return list;
            }
            if (e.ValueKind != JsonValueKind.Object) return current;
            object target = current ?? NewInstance(type);
            return ReadInto(e, target, target.GetType());
        }
    }
}
