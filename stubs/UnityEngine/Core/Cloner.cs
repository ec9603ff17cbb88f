// Part of the stand-in for UnityEngine.Object.Instantiate: clones a GameObject hierarchy (or a single asset)
// by reflection following Unity's serialization rules; references to objects inside the clone are remapped,
// references to outside objects and assets are shared, arrays/lists/[Serializable] classes are deep-copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_StubAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException();
            GameObject srcRoot = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcRoot == null) return CloneAsset(original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            SceneData target = parent != null ? parent.m_GameObject.m_Scene : SceneData.ForNewObject();
            GameObject cloneRoot = CloneObjects(srcRoot, map);
            cloneRoot.m_Name = srcRoot.m_Name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component sc)
                {
                    CopyFields(sc, (Component)pair.Value, map);
                    SerializedDefaults.Fill(pair.Value);
                }

            // place: the clone starts as a root in the prefab scene (no lifecycle) and is moved into place
            Transform st = srcRoot.m_Transform, ct = cloneRoot.m_Transform;
            if (position.HasValue)
            {
                ct.SetParent(parent, false);
                ct.position = position.Value;
                ct.rotation = rotation.Value;
            }
            else if (parent == null || worldSpace)
            {
                ct.SetLocal(st.position, st.rotation, st.lossyScale);
                ct.SetParent(parent, true);
            }
            else
            {
                ct.SetParent(parent, false);
            }
            if (parent == null) cloneRoot.MoveToScene(target);

            if (EngineLoop.IsLive(cloneRoot) && cloneRoot.activeInHierarchy)
                EngineLoop.ActivateRoots(new[] { cloneRoot }, false);
            return (Object)map[original];
        }

        static GameObject CloneObjects(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.m_Name, SceneData.PrefabScene);
            map[src] = go;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            go.hideFlags = src.hideFlags;
            Transform st = src.m_Transform;
            if (st.GetType() != typeof(Transform)) go.AddComponent(st.GetType());
            Transform ct = go.m_Transform;
            ct.SetLocal(st.m_LocalPosition, st.m_LocalRotation, st.m_LocalScale);
            map[st] = ct;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = go.CreateComponent(c.GetType());
                go.m_Components.Add(cc);
                if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
                map[c] = cc;
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject cg = CloneObjects(child.m_GameObject, map);
                SceneData.PrefabScene.roots.Remove(cg);
                cg.m_Transform.m_Parent = ct;
                ct.m_Children.Add(cg.m_Transform);
            }
            return go;
        }

        static Object CloneAsset(Object original)
        {
            Type type = original.GetType();
            Object clone;
            if (original is ScriptableObject) clone = ScriptableObject.CreateUninitialized(type);
            else clone = (Object)RuntimeHelpers.GetUninitializedObject(type);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = clone };
            CopyFields(original, clone, map);
            if (clone is ScriptableObject) SerializedDefaults.Fill(clone);
            clone.m_InstanceID = new Object().m_InstanceID;
            clone.m_Destroyed = false;
            clone.m_DestroyQueued = false;
            clone.m_Name = (original.m_Name ?? "") + "(Clone)";
            clone.hideFlags = original.hideFlags;
            if (clone is ScriptableObject so) EngineLoop.ScriptableObjectCreated(so);
            return clone;
        }

        static bool IsCoreType(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ||
            t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject);

        // Fields copied: in stand-in types all instance fields (their hidden engine state); in game types the ones
        // Unity serializes (public or [SerializeField], not static/readonly/[NonSerialized]).
        static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] f)) return f;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (IsCoreType(t)) continue;
                    bool stub = t.Assembly == s_StubAssembly;
                    foreach (FieldInfo fi in t.GetFields(Inst))
                    {
                        if (fi.IsLiteral) continue;
                        if (typeof(Delegate).IsAssignableFrom(fi.FieldType)) continue;
                        if (stub) { list.Add(fi); continue; }
                        if (fi.IsInitOnly || fi.IsNotSerialized) continue;
                        if (!fi.IsPublic && !fi.IsDefined(typeof(SerializeField), true) && !fi.IsDefined(typeof(SerializeReference), true)) continue;
                        if (!IsSerializableType(fi.FieldType, fi.IsDefined(typeof(SerializeReference), true))) continue;
                        list.Add(fi);
                    }
                }
                f = list.ToArray();
                s_Fields[type] = f;
                return f;
            }
        }

        internal static bool IsSerializableType(Type t, bool byReference)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), byReference);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], byReference);
            if (byReference) return !t.IsValueType;
            if (t.Assembly == s_StubAssembly) return true;
            if (t.IsAbstract || t.IsInterface) return false;
            if (t.IsGenericType && t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsSerializable;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo fi in FieldsOf(src.GetType()))
            {
                object v = fi.GetValue(src);
                fi.SetValue(dst, CloneValue(v, map));
            }
        }

        static object CloneValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || v is Type) return v;
            if (v is Object uo) return map.TryGetValue(uo, out object m) ? m : uo;
            if (v is Delegate || v is MemberInfo) return v;
            if (map.TryGetValue(v, out object seen)) return seen;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), LengthsOf(arr));
                if (!t.IsValueType) map[v] = copy;
                if (arr.Rank == 1)
                    for (int i = 0; i < arr.Length; i++) copy.SetValue(CloneValue(arr.GetValue(i), map), i);
                else Array.Copy(arr, copy, arr.Length);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                map[v] = list;
                foreach (object o in (IEnumerable)v) list.Add(CloneValue(o, map));
                return list;
            }
            if (v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var d = (IDictionary)Activator.CreateInstance(t);
                map[v] = d;
                foreach (DictionaryEntry e in dict) d[CloneValue(e.Key, map)] = CloneValue(e.Value, map);
                return d;
            }
            bool stub = t.Assembly == s_StubAssembly;
            if (stub && t.IsValueType && !HasReferenceFields(t)) return v;
            if (!stub && (!t.IsSerializable || (t.Namespace != null && t.Namespace.StartsWith("System"))))
            {
                // other collections held by stand-ins: a shallow copy; anything else is shared
                if (!t.IsValueType && t.IsGenericType && t.Namespace == "System.Collections.Generic")
                {
                    Type ienum = typeof(IEnumerable<>).MakeGenericType(t.GetGenericArguments()[0]);
                    if (t.GetConstructor(new[] { ienum }) != null) return map[v] = Activator.CreateInstance(t, v);
                }
                return v;
            }
            object obj = t.IsValueType ? Activator.CreateInstance(t)
                : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            // Registering the copy before its fields are filled keeps two fields that held the
            // same [Serializable] object pointing at one shared copy and lets reference cycles
            // end; Unity keeps that shared identity only for [SerializeReference] fields and gives
            // plain serialized fields separate copies.
            if (!t.IsValueType) map[v] = obj;
            foreach (FieldInfo fi in stub ? AllFields(t) : FieldsOf(t))
            {
                if (typeof(Delegate).IsAssignableFrom(fi.FieldType)) continue;
                fi.SetValue(obj, CloneValue(fi.GetValue(v), map));
            }
            return obj;
        }

        static int[] LengthsOf(Array a)
        {
            var l = new int[a.Rank];
            for (int i = 0; i < l.Length; i++) l[i] = a.GetLength(i);
            return l;
        }

        static readonly Dictionary<Type, bool> s_HasRefs = new Dictionary<Type, bool>();

        static bool HasReferenceFields(Type t)
        {
            lock (s_HasRefs)
            {
                if (s_HasRefs.TryGetValue(t, out bool r)) return r;
                r = false;
                foreach (FieldInfo fi in AllFields(t))
                    if (!fi.FieldType.IsPrimitive && !fi.FieldType.IsEnum && (!fi.FieldType.IsValueType || HasReferenceFields(fi.FieldType))) { r = true; break; }
                s_HasRefs[t] = r;
                return r;
            }
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo fi in t.GetFields(Inst))
                    if (!fi.IsLiteral) yield return fi;
        }
    }
}
