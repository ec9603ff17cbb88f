// Stand-in for UnityEngine.Component and UnityEngine.Behaviour: the component side of the GameObject graph
// (gameObject, transform, GetComponent* family) and the enabled flag with OnEnable/OnDisable.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        [ThreadStatic] internal static GameObject s_Constructing;

        internal GameObject m_GameObject;
        internal bool m_Awoken;       // Awake was called (only on live objects)
        internal bool m_EnableCalled; // OnEnable called and OnDisable not yet
        internal bool m_Started;
        internal bool m_StartQueued;

        internal Component()
        {
            m_GameObject = s_Constructing;
            s_Constructing = null;
        }

        /// <summary>
        /// A destroyed component still returns its GameObject here, and the GetComponent calls
        /// below go on working through it; Unity throws a MissingReferenceException when either is
        /// used on a destroyed component.
        /// </summary>
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        // Whether the lifecycle treats the component as enabled (Behaviour overrides; other components always are).
        internal virtual bool LifecycleEnabled => true;

        // Hooks for stand-in components of other parts (no-ops by default); called by the lifecycle.
        internal virtual void OnEngineAwake() { }
        internal virtual void OnEngineEnable() { }
        internal virtual void OnEngineDisable() { }
        internal virtual void OnEngineDestroy() { }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => m_GameObject.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public void GetComponents(Type type, List<Component> results) => m_GameObject.GetComponents(type, results);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t) => m_GameObject.GetComponentInChildren(t, false);
        public Component GetComponentInChildren(Type t, bool includeInactive) => m_GameObject.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_GameObject.GetComponentsInChildren(includeInactive, result);
        public Component[] GetComponentsInChildren(Type t) => m_GameObject.GetComponentsInChildren(t, false);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => m_GameObject.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type t) => m_GameObject.GetComponentInParent(t, false);
        public Component GetComponentInParent(Type t, bool includeInactive) => m_GameObject.GetComponentInParent(t, includeInactive);
    }

    public partial class Behaviour : Component
    {
        internal Behaviour() { }

        internal bool m_Enabled = true;

        internal override bool LifecycleEnabled => m_Enabled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                EngineLoop.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_EnableCalled;
    }
}
