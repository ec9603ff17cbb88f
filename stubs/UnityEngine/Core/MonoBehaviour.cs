// Stand-in for UnityEngine.MonoBehaviour and UnityEngine.ScriptableObject: script base classes whose
// messages (Awake, OnEnable, Start, Update, ...) the EngineLoop finds by reflection; coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal MessageTable m_Table;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException();
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            if (routine == null) return null;
            // On an inactive object this overload returns null without logging, unlike the
            // IEnumerator overload above; Unity logs an error in both cases.
            if (!m_GameObject.activeInHierarchy) return null;
            return EngineLoop.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) EngineLoop.StopCoroutine(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in m_Coroutines.ToArray()) if (c.m_Routine == routine) EngineLoop.StopCoroutine(c);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) EngineLoop.StopCoroutine(c);
        }

        public void StopAllCoroutines() => EngineLoop.StopAllCoroutines(this);

        public static void print(object message) => Debug.Log(message);
    }

    public partial class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = CreateUninitialized(type);
            EngineLoop.ScriptableObjectCreated(so);
            return so;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type t in a.GetTypes())
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            return null;
        }

        // A new instance without Awake/OnEnable (used when data is loaded into it first).
        internal static ScriptableObject CreateUninitialized(Type type)
        {
            try
            {
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                so.m_Name = "";
                SerializedDefaults.Fill(so);
                return so;
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
        }
    }
}
