// Stand-in for UnityEngine.Object: instance ids, names, Unity's "fake null" after Destroy, deferred Destroy,
// DestroyImmediate, Instantiate (reflection clone with references remapped into the clone), DontDestroyOnLoad
// and FindObjectOfType(s) over the live objects of the loaded scenes.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_NextInstanceId;

        internal int m_InstanceID;
        internal string m_Name;
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;

        static readonly List<WeakReference<Object>> s_Assets = new List<WeakReference<Object>>();
        static int s_AssetsCompactAt = 1024;

        internal Object()
        {
            m_InstanceID = ++s_NextInstanceId;
            if (this is Component || this is GameObject) return;
            lock (s_Assets)
            {
                if (s_Assets.Count >= s_AssetsCompactAt)
                {
                    s_Assets.RemoveAll(w => !w.TryGetTarget(out Object o) || o.m_Destroyed);
                    s_AssetsCompactAt = Math.Max(1024, s_Assets.Count * 2);
                }
                s_Assets.Add(new WeakReference<Object>(this));
            }
        }

        // Unity objects other than GameObjects and components (assets, materials, ...) still referenced.
        internal static List<Object> AllAssets()
        {
            var list = new List<Object>();
            lock (s_Assets)
                foreach (WeakReference<Object> w in s_Assets)
                    if (w.TryGetTarget(out Object o) && !o.m_Destroyed) list.Add(o);
            return list;
        }

        public string name
        {
            get
            {
                if (this is Component c && c.m_GameObject != null) return c.m_GameObject.m_Name;
                return m_Name ?? "";
            }
            set
            {
                if (this is Component c && c.m_GameObject != null) c.m_GameObject.m_Name = value;
                else m_Name = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other)
        {
            if (other is Object o) return CompareBaseObjects(this, o);
            return other == null && !IsAlive(this);
        }

        public override string ToString() => IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";

        internal static bool IsAlive(Object o) => (object)o != null && !o.m_Destroyed;

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool aNull = !IsAlive(a), bNull = !IsAlive(b);
            if (aNull && bNull) return true;
            if (aNull || bNull) return false;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
        public static implicit operator bool(Object exists) => IsAlive(exists);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            EngineLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored, so any live object is destroyed; Unity refuses to
        /// destroy an asset unless it is true and logs an error.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj)) return;
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsAlive(go)) return;
            GameObject root = go.transform.root.gameObject;
            SceneData ddol = SceneData.DontDestroyOnLoadScene;
            if (root.m_Scene == ddol || root.m_Scene == SceneData.PrefabScene) return;
            root.MoveToScene(ddol);
        }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position, rotation);

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            foreach (Object o in EngineLoop.FindLive(typeof(T), includeInactive)) return (T)o;
            return null;
        }

        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (Object o in EngineLoop.FindLive(type, includeInactive)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (Object o in EngineLoop.FindLive(typeof(T), includeInactive)) list.Add((T)o);
            return list.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var list = new List<Object>();
            foreach (Object o in EngineLoop.FindLive(type, includeInactive)) list.Add(o);
            return list.ToArray();
        }
    }
}
