// Part of the stand-in object model: Unity's serializer never leaves a serialized field null on a component or
// ScriptableObject, so fresh ones (AddComponent, Instantiate, CreateInstance, JsonUtility) get "" for strings,
// empty arrays and lists, and new instances of [Serializable] classes (AnimationCurve, Gradient, the game's
// own), filled the same way up to Unity's depth limit; UnityEngine.Object references stay null.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerializedDefaults
    {
        const int MaxDepth = 7;
        enum Kind { String, Array, List, Class, Struct }

        static readonly Assembly s_StubAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, (FieldInfo field, Kind kind)[]> s_Fields = new Dictionary<Type, (FieldInfo, Kind)[]>();

        internal static void Fill(object obj)
        {
            if (obj == null) return;
            var chain = new List<Type> { obj.GetType() };
            Fill(obj, 0, chain);
        }

        static void Fill(object obj, int depth, List<Type> chain)
        {
            foreach ((FieldInfo fi, Kind kind) in FieldsOf(obj.GetType()))
            {
                object v = fi.GetValue(obj);
                Type ft = fi.FieldType;
                switch (kind)
                {
                    case Kind.String:
                        if (v == null) fi.SetValue(obj, "");
                        break;
                    case Kind.Array:
                        if (v == null) fi.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
                        break;
                    case Kind.List:
                        if (v == null) fi.SetValue(obj, Activator.CreateInstance(ft));
                        break;
                    case Kind.Class:
                    case Kind.Struct:
                        // A class field whose type is already in the chain, such as a node class
                        // holding another node, stays null here, whereas Unity fills such nested
                        // instances down to its depth limit.
                        if (depth + 1 >= MaxDepth || chain.Contains(ft)) break;
                        if (v == null) v = New(ft);
                        if (v == null) break;
                        chain.Add(ft);
                        Fill(v, depth + 1, chain);
                        chain.RemoveAt(chain.Count - 1);
                        fi.SetValue(obj, v);
                        break;
                }
            }
        }

        static object New(Type t)
        {
            try
            {
                if (t.IsValueType) return Activator.CreateInstance(t);
                if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    return Activator.CreateInstance(t, true);
                return RuntimeHelpers.GetUninitializedObject(t);
            }
            catch (Exception)
            {
                return null;
            }
        }

        static (FieldInfo, Kind)[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var f)) return f;
                s_Fields[type] = Array.Empty<(FieldInfo, Kind)>(); // guards recursion through struct types
                var list = new List<(FieldInfo, Kind)>();
                foreach (FieldInfo fi in JsonUtility.FieldsOf(type))
                {
                    if (fi.DeclaringType.Assembly == s_StubAssembly || fi.IsDefined(typeof(SerializeReference), true)) continue;
                    Type ft = fi.FieldType;
                    if (ft == typeof(string)) list.Add((fi, Kind.String));
                    else if (ft.IsArray) list.Add((fi, Kind.Array));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) list.Add((fi, Kind.List));
                    else if (ft.IsPrimitive || ft.IsEnum || typeof(Object).IsAssignableFrom(ft)) continue;
                    else if (!ft.IsValueType) list.Add((fi, Kind.Class));
                    else if (ft.Assembly != s_StubAssembly && FieldsOf(ft).Length > 0) list.Add((fi, Kind.Struct));
                }
                f = list.ToArray();
                s_Fields[type] = f;
                return f;
            }
        }
    }
}
