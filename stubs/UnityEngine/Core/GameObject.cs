// Stand-in for UnityEngine.GameObject: holds its components (Transform first), active flag with
// activeInHierarchy and OnEnable/OnDisable propagation, layer, tag, scene, AddComponent (Awake/OnEnable at once
// on a live active object, [RequireComponent] honoured) and the GetComponent* family.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;
        string m_Tag = "Untagged";
        int m_Layer;

        public GameObject() : this(null) { }

        public GameObject(string name) : this(name, SceneData.ForNewObject()) { }

        public GameObject(string name, params Type[] components) : this(name)
        {
            if (components != null) foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, SceneData scene)
        {
            m_Name = name ?? "New Game Object";
            m_Scene = scene;
            AttachTransform(new Transform(), this);
            scene.roots.Add(this);
        }

        static void AttachTransform(Transform t, GameObject go)
        {
            t.m_GameObject = go;
            go.m_Transform = t;
            go.m_Components.Insert(0, t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;

        /// <summary>
        /// Any int is stored here, whereas Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get => m_Layer; set => m_Layer = value; }

        public string tag
        {
            get => m_Tag;
            // Any non-empty string is accepted here, whereas Unity rejects a tag not defined in
            // the Tag Manager; null or empty becomes "Untagged".
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public Scene scene => m_Scene == null ? default : new Scene(m_Scene.handle);

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) EngineLoop.ActivateHierarchy(this);
            else EngineLoop.DeactivateHierarchy(this);
        }

        internal void MoveToScene(SceneData target)
        {
            if (m_Transform.m_Parent != null) m_Transform.SetParent(null, true);
            if (m_Scene == target) return;
            if (m_Scene != null && m_Scene.building && target.IsLive) m_Scene.movedOut.Add(this);
            m_Scene?.roots.Remove(this);
            target.roots.Add(this);
            SetSceneRecursive(target);
        }

        internal void SetSceneRecursive(SceneData scene)
        {
            m_Scene = scene;
            foreach (Transform c in m_Transform.m_Children) c.m_GameObject.SetSceneRecursive(scene);
        }

        // ---- AddComponent ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add " + componentType);
                return null;
            }
            if (componentType == typeof(Transform)) return m_Transform;
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
                return ReplaceTransform(componentType);
            }
            // Only [RequireComponent] is honoured; unlike Unity, [DisallowMultipleComponent] is
            // not checked, so a second such component is added.
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && !req.IsInterface && GetComponent(req) == null) AddComponent(req);
            }
            Component c = CreateComponent(componentType);
            m_Components.Add(c);
            EngineLoop.OnComponentAdded(c);
            return c;
        }

        internal Component CreateComponent(Type componentType)
        {
            Component.s_Constructing = this;
            try
            {
                var c = (Component)Activator.CreateInstance(componentType, true);
                c.m_GameObject = this;
                SerializedDefaults.Fill(c);
                return c;
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            finally
            {
                Component.s_Constructing = null;
            }
        }

        Transform ReplaceTransform(Type type)
        {
            Transform old = m_Transform;
            var t = (Transform)CreateComponent(type);
            t.SetLocal(old.m_LocalPosition, old.m_LocalRotation, old.m_LocalScale);
            t.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t;
            t.m_Children.AddRange(old.m_Children);
            foreach (Transform c in t.m_Children) c.m_Parent = t;
            t.ForceChanged();
            old.m_Children.Clear();
            old.m_Parent = null;
            old.m_Destroyed = true;
            m_Components[0] = t;
            m_Transform = t;
            return t;
        }

        // ---- GetComponent family ----
        public T GetComponent<T>()
        {
            foreach (Component c in m_Components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components) if (c.GetType().Name == type || c.GetType().FullName == type) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components) if (c is T t) results.Add(t);
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            GetComponents(type, list);
            return list.ToArray();
        }

        public void GetComponents(Type type, List<Component> results)
        {
            results.Clear();
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) results.Add(c);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, activeInHierarchy, list, true);
            return list.Count > 0 ? list[0] : default;
        }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(this, includeInactive, activeInHierarchy, list, true, type);
            return list.Count > 0 ? list[0] : null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, activeInHierarchy, list, false);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(this, includeInactive, activeInHierarchy, results, false);
        }

        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(this, includeInactive, activeInHierarchy, list, false, type);
            return list.ToArray();
        }

        static bool CollectInChildren<T>(GameObject go, bool includeInactive, bool active, List<T> results, bool firstOnly, Type type = null)
        {
            if (!includeInactive && !active) return false;
            foreach (Component c in go.m_Components)
            {
                if (type != null ? type.IsInstanceOfType(c) : c is T)
                {
                    results.Add((T)(object)c);
                    if (firstOnly) return true;
                }
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                GameObject cg = child.m_GameObject;
                if (CollectInChildren(cg, includeInactive, active && cg.m_ActiveSelf, results, firstOnly, type) && firstOnly) return true;
            }
            return false;
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject g = t.m_GameObject;
                if (!includeInactive && !g.activeInHierarchy) continue;
                foreach (Component c in g.m_Components) if (c is T r) return r;
            }
            return default;
        }

        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject g = t.m_GameObject;
                if (!includeInactive && !g.activeInHierarchy) continue;
                foreach (Component c in g.m_Components) if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        // ---- Find ----
        public static GameObject Find(string name)
        {
            // Only the object's own name is compared, whereas Unity also accepts a slash-separated
            // path such as "Parent/Child".
            foreach (Object o in EngineLoop.FindLive(typeof(Transform), false))
            {
                var t = (Transform)o;
                if (t.name == name) return t.gameObject;
            }
            return null;
        }
    }
}
