// The stand-in's own frame loop (not Unity API; the host drives it): lifecycle messages found by reflection and
// cached per type, [DefaultExecutionOrder], Start before first Update, fixed steps, Update/LateUpdate, the
// EarlyUpdate/FixedStep/Update/LateUpdate events for other stand-ins, coroutines, async operations, deferred destroys,
// scene requests, Time, the main-thread SynchronizationContext's queue, and Reset for tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class MessageTable
    {
        public Action<object> Awake, OnEnable, OnDisable, OnDestroy, Update, FixedUpdate, LateUpdate, OnApplicationQuit;
        public Func<object, IEnumerator> Start;
        public int Order;
    }

    public static class EngineLoop
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static float FrameTime { get; set; } = 1f / 60f;
        // A frame lasts at least this long in real time, so thread-pool work and Task.Delay (file IO in the save
        // handlers, async platform init) progress beside the frames as they do in a running game.
        const int MinRealFrameMilliseconds = 1;
        public static bool QuitRequested { get; internal set; }
        public static readonly List<Exception> LoggedExceptions = new List<Exception>();

        internal static event Action EarlyUpdate;
        internal static event Action FixedStep;
        internal static event Action Update;
        internal static event Action LateUpdate;
        internal static event Action Resetting;

        static readonly Dictionary<Type, MessageTable> s_Tables = new Dictionary<Type, MessageTable>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static int s_DeadBehaviours;
        static readonly List<Component> s_StartQueue = new List<Component>();
        static readonly List<(Object obj, double at)> s_Destroys = new List<(Object, double)>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<AsyncOperation> s_AsyncOps = new List<AsyncOperation>();
        static readonly List<Action> s_FrameStartActions = new List<Action>();
        static double s_FixedAccumulator;
        static long s_Pass;
        static bool s_QuitHandled;
        static MonoBehaviour[] s_Buffer = new MonoBehaviour[256];
        static readonly MainThreadContext s_Context = new MainThreadContext();

        // ---------------------------------------------------------------- host API
        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) RunFrame();
        }

        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                if (QuitRequested) return done();
                RunFrame();
            }
            return done();
        }

        public static void RunFrame()
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            s_Context.m_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            if (previous != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
            long start = Environment.TickCount64;
            try { RunFrameBody(); }
            finally
            {
                if (previous != s_Context) SynchronizationContext.SetSynchronizationContext(previous);
            }
            int rest = MinRealFrameMilliseconds - (int)(Environment.TickCount64 - start);
            if (rest > 0) Thread.Sleep(rest);
        }

        static void RunFrameBody()
        {
            Time.BeginFrame(FrameTime);
            Input.BeginFrame();
            Raise(EarlyUpdate);

            if (s_FrameStartActions.Count > 0)
            {
                Action[] acts = s_FrameStartActions.ToArray();
                s_FrameStartActions.Clear();
                foreach (Action a in acts) Invoke(a);
            }
            TickAsyncOperations();
            RunStarts();

            s_FixedAccumulator += Time.deltaTime;
            float fdt = Time.fixedDeltaTime;
            while (fdt > 0 && s_FixedAccumulator >= fdt - 1e-7)
            {
                s_FixedAccumulator -= fdt;
                Time.BeginFixedStep();
                ForEachBehaviour(t => t.FixedUpdate);
                Raise(FixedStep);
                Time.EndFixedStep();
            }

            ForEachBehaviour(t => t.Update);
            ResumeCoroutines();
            s_Context.RunQueued();
            Raise(Update);
            ForEachBehaviour(t => t.LateUpdate);
            Raise(LateUpdate);
            ProcessDestroys();

            if (QuitRequested && !s_QuitHandled)
            {
                s_QuitHandled = true;
                ForEachBehaviour(t => t.OnApplicationQuit, true);
                PlayerPrefs.Save();
            }
        }

        // Destroys all objects, unloads scenes, clears registries and resets Time (for tests).
        public static void Reset()
        {
            Raise(Resetting);
            foreach (SceneData sd in SceneData.AllLive())
                foreach (GameObject go in sd.roots.ToArray()) DestroyNow(go);
            foreach (GameObject go in SceneData.PrefabScene.roots.ToArray()) DestroyNow(go);
            SceneManager.ResetAll();
            s_Behaviours.Clear();
            s_DeadBehaviours = 0;
            s_StartQueue.Clear();
            s_Destroys.Clear();
            s_Coroutines.Clear();
            s_AsyncOps.Clear();
            s_FrameStartActions.Clear();
            s_Context.Clear();
            s_FixedAccumulator = 0;
            QuitRequested = false;
            s_QuitHandled = false;
            LoggedExceptions.Clear();
            Time.ResetAll();
            Input.ResetAll();
            Resources.ResetAll();
            Application.ResetAll();
            PlayerPrefs.Reload();
            // What a new process starts without: the frame rate and vsync the game set (the window's size and mode
            // come back from PlayerPrefs).
            Application.targetFrameRate = -1;
            QualitySettings.vSyncCount = 1;
        }

        // A GameObject that lives in no scene and gets no lifecycle calls; Instantiate makes live copies of it.
        public static GameObject NewPrefab(string name) => new GameObject(name, SceneData.PrefabScene);

        public static IEnumerable<T> AllComponents<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (SceneData sd in SceneData.AllLive())
                foreach (GameObject root in sd.roots.ToArray())
                    CollectComponents(root, includeInactive, root.m_ActiveSelf, list);
            return list;
        }

        static void CollectComponents<T>(GameObject go, bool includeInactive, bool active, List<T> list)
        {
            if (!includeInactive && !active) return;
            foreach (Component c in go.m_Components) if (c is T t && !c.m_Destroyed) list.Add(t);
            foreach (Transform ch in go.m_Transform.m_Children)
                CollectComponents(ch.m_GameObject, includeInactive, active && ch.m_GameObject.m_ActiveSelf, list);
        }

        internal static IEnumerable<Object> FindLive(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                var gos = new List<Object>();
                foreach (Transform t in AllComponents<Transform>(includeInactive)) gos.Add(t.m_GameObject);
                return gos;
            }
            var list = new List<Object>();
            foreach (Component c in AllComponents<Component>(includeInactive))
                if (type.IsInstanceOfType(c)) list.Add(c);
            return list;
        }

        // Calls a method of that name (any access, 0 or 1 parameter) on every MonoBehaviour of the GameObject.
        public static void SendMessage(GameObject go, string method, object arg)
        {
            if (!Object.IsAlive(go)) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                MethodInfo m = FindMethod(mb.GetType(), method, 1) ?? FindMethod(mb.GetType(), method, 0);
                // Components without the method are skipped silently, and nothing is logged when
                // none of them has it; Unity's SendMessage with its default RequireReceiver option
                // logs an error in that case.
                if (m == null) continue;
                try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
                catch (TargetInvocationException e) { ReportException(e.InnerException ?? e); }
                catch (Exception e) { ReportException(e); }
            }
        }

        // Runs an action at the start of the next frame (before Start calls).
        internal static void AtNextFrame(Action a) => s_FrameStartActions.Add(a);

        internal static void AddAsync(AsyncOperation op, Func<AsyncOperation, bool> step)
        {
            op.m_Step = step;
            op.m_CreatedFrame = Time.frameCount;
            s_AsyncOps.Add(op);
        }

        // ---------------------------------------------------------------- reflection
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Inst))
                        if (m.Name == name && m.GetParameters().Length == paramCount && !m.ContainsGenericParameters) { found = m; break; }
                    if (found != null) break;
                }
                s_Methods[key] = found;
                return found;
            }
        }

        internal static MessageTable Table(Type type)
        {
            lock (s_Tables)
            {
                if (s_Tables.TryGetValue(type, out MessageTable mt)) return mt;
                mt = new MessageTable
                {
                    Awake = Bind(FindMethod(type, "Awake", 0)),
                    OnEnable = Bind(FindMethod(type, "OnEnable", 0)),
                    OnDisable = Bind(FindMethod(type, "OnDisable", 0)),
                    OnDestroy = Bind(FindMethod(type, "OnDestroy", 0)),
                    Update = Bind(FindMethod(type, "Update", 0)),
                    FixedUpdate = Bind(FindMethod(type, "FixedUpdate", 0)),
                    LateUpdate = Bind(FindMethod(type, "LateUpdate", 0)),
                    OnApplicationQuit = Bind(FindMethod(type, "OnApplicationQuit", 0)),
                    Start = BindStart(FindMethod(type, "Start", 0)),
                };
                var order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                mt.Order = order?.order ?? 0;
                s_Tables[type] = mt;
                return mt;
            }
        }

        static Action<object> Bind(MethodInfo m)
        {
            if (m == null) return null;
            if (m.ReturnType == typeof(void) && !m.DeclaringType.IsValueType)
            {
                try
                {
                    MethodInfo h = typeof(EngineLoop).GetMethod(nameof(BindTyped), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(m.DeclaringType);
                    return (Action<object>)h.Invoke(null, new object[] { m });
                }
                catch (Exception) { }
            }
            return o => InvokeReflected(m, o);
        }

        static Action<object> BindTyped<T>(MethodInfo m)
        {
            var d = (Action<T>)m.CreateDelegate(typeof(Action<T>));
            return o => d((T)o);
        }

        static Func<object, IEnumerator> BindStart(MethodInfo m)
        {
            if (m == null) return null;
            if (typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) return o => (IEnumerator)InvokeReflected(m, o);
            Action<object> a = Bind(m);
            return o => { a(o); return null; };
        }

        static object InvokeReflected(MethodInfo m, object o)
        {
            try { return m.Invoke(o, null); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                return null;
            }
        }

        internal static void ReportException(Exception e) => Debug.LogException(e);

        static void Call(Action<object> a, object target)
        {
            if (a == null) return;
            try { a(target); }
            catch (Exception e) { ReportException(e); }
        }

        internal static void Invoke(Action a)
        {
            try { a(); }
            catch (Exception e) { ReportException(e); }
        }

        internal static void Invoke<T>(Action<T> a, T arg)
        {
            if (a == null) return;
            foreach (Action<T> d in a.GetInvocationList())
            {
                try { d(arg); }
                catch (Exception e) { ReportException(e); }
            }
        }

        internal static void Invoke<T1, T2>(Action<T1, T2> a, T1 arg1, T2 arg2)
        {
            if (a == null) return;
            foreach (Action<T1, T2> d in a.GetInvocationList())
            {
                try { d(arg1, arg2); }
                catch (Exception e) { ReportException(e); }
            }
        }

        static void Raise(Action ev)
        {
            if (ev == null) return;
            foreach (Action d in ev.GetInvocationList())
            {
                try { d(); }
                catch (Exception e) { ReportException(e); }
            }
        }

        // ---------------------------------------------------------------- lifecycle
        internal static bool IsLive(GameObject go) => go != null && go.m_Scene != null && go.m_Scene.IsLive;

        internal static void OnComponentAdded(Component c)
        {
            GameObject go = c.m_GameObject;
            if (IsLive(go) && go.activeInHierarchy) ActivateComponent(c);
        }

        internal static void ActivateHierarchy(GameObject root)
        {
            if (!IsLive(root)) return;
            var list = new List<Component>();
            CollectActive(root, list);
            foreach (Component c in list) ActivateComponent(c);
        }

        // Awake/OnEnable for everything active under the given roots, in execution order (scene load, Instantiate).
        internal static void ActivateRoots(IEnumerable<GameObject> roots, bool sortByOrder)
        {
            var list = new List<Component>();
            foreach (GameObject r in roots) if (r.activeInHierarchy) CollectActive(r, list);
            if (sortByOrder) list = StableSortByOrder(list);
            foreach (Component c in list) ActivateComponent(c);
        }

        static List<Component> StableSortByOrder(List<Component> list)
        {
            var indexed = new List<(int order, int idx, Component c)>(list.Count);
            for (int i = 0; i < list.Count; i++)
                indexed.Add((list[i] is MonoBehaviour mb ? Table(mb.GetType()).Order : 0, i, list[i]));
            indexed.Sort((a, b) => a.order != b.order ? a.order.CompareTo(b.order) : a.idx.CompareTo(b.idx));
            var result = new List<Component>(list.Count);
            foreach (var e in indexed) result.Add(e.c);
            return result;
        }

        static void CollectActive(GameObject go, List<Component> list)
        {
            if (!go.m_ActiveSelf) return;
            list.AddRange(go.m_Components);
            foreach (Transform c in go.m_Transform.m_Children) CollectActive(c.m_GameObject, list);
        }

        static void CollectAll(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform c in go.m_Transform.m_Children) CollectAll(c.m_GameObject, list);
        }

        internal static void ActivateComponent(Component c)
        {
            GameObject go = c.m_GameObject;
            if (c.m_Destroyed || go == null || go.m_Destroyed || !IsLive(go) || !go.activeInHierarchy) return;
            if (!go.m_Components.Contains(c)) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                if (c is MonoBehaviour mb)
                {
                    mb.m_Table = Table(mb.GetType());
                    Register(mb);
                    Call(mb.m_Table.Awake, mb);
                }
                try { c.OnEngineAwake(); } catch (Exception e) { ReportException(e); }
                if (c.m_Destroyed || !go.activeInHierarchy) return;
            }
            if (c.LifecycleEnabled && !c.m_EnableCalled) EnableComponent(c);
        }

        static void Register(MonoBehaviour mb)
        {
            int order = mb.m_Table.Order;
            int i = s_Behaviours.Count;
            while (i > 0 && s_Behaviours[i - 1].m_Table.Order > order) i--;
            s_Behaviours.Insert(i, mb);
        }

        static void EnableComponent(Component c)
        {
            c.m_EnableCalled = true;
            if (c is MonoBehaviour mb)
            {
                Call(mb.m_Table.OnEnable, mb);
                if (!mb.m_Started && !mb.m_StartQueued && !mb.m_Destroyed)
                {
                    mb.m_StartQueued = true;
                    s_StartQueue.Add(mb);
                }
            }
            try { c.OnEngineEnable(); } catch (Exception e) { ReportException(e); }
        }

        static void DisableComponent(Component c)
        {
            if (!c.m_EnableCalled) return;
            c.m_EnableCalled = false;
            if (c is MonoBehaviour mb) Call(mb.m_Table?.OnDisable, mb);
            try { c.OnEngineDisable(); } catch (Exception e) { ReportException(e); }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            GameObject go = b.m_GameObject;
            if (b.m_Destroyed || !IsLive(go) || !go.activeInHierarchy) return;
            if (!b.m_Awoken) { ActivateComponent(b); return; }
            if (b.m_Enabled) { if (!b.m_EnableCalled) EnableComponent(b); }
            else DisableComponent(b);
        }

        internal static void DeactivateHierarchy(GameObject root)
        {
            var gos = new List<GameObject>();
            CollectAll(root, gos);
            foreach (GameObject g in gos)
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_EnableCalled) DisableComponent(c);
                    if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                }
        }

        static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                List<Component> batch = StableSortByOrder(new List<Component>(s_StartQueue));
                s_StartQueue.Clear();
                foreach (Component c in batch)
                {
                    c.m_StartQueued = false;
                    if (c.m_Destroyed || c.m_Started || !c.m_EnableCalled) continue;
                    c.m_Started = true;
                    var mb = (MonoBehaviour)c;
                    if (mb.m_Table.Start == null) continue;
                    try
                    {
                        IEnumerator e = mb.m_Table.Start(mb);
                        if (e != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) StartCoroutine(mb, e, "Start");
                    }
                    catch (Exception e) { ReportException(e); }
                }
            }
        }

        static void ForEachBehaviour(Func<MessageTable, Action<object>> pick, bool evenUnstarted = false)
        {
            if (s_DeadBehaviours > 0)
            {
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                s_DeadBehaviours = 0;
            }
            int n = s_Behaviours.Count;
            if (s_Buffer.Length < n) s_Buffer = new MonoBehaviour[Math.Max(n, s_Buffer.Length * 2)];
            MonoBehaviour[] buf = s_Buffer;
            s_Behaviours.CopyTo(buf);
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour b = buf[i];
                buf[i] = null;
                if (b.m_Destroyed || !b.m_EnableCalled || (!b.m_Started && !evenUnstarted)) continue;
                Action<object> a = pick(b.m_Table);
                if (a != null) Call(a, b);
            }
        }

        // ---------------------------------------------------------------- destroy
        internal static void QueueDestroy(Object obj, float t)
        {
            if (t <= 0 && obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            s_Destroys.Add((obj, Time.timeAsDouble + Math.Max(0f, t)));
        }

        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                bool any = false;
                double now = Time.timeAsDouble + 1e-6;
                for (int i = 0; i < s_Destroys.Count; i++)
                {
                    if (s_Destroys[i].at > now) continue;
                    Object o = s_Destroys[i].obj;
                    s_Destroys.RemoveAt(i--);
                    any = true;
                    DestroyNow(o);
                }
                if (!any) break;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    if (t.m_GameObject != null && !t.m_GameObject.m_Destroyed)
                    {
                        Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                        return;
                    }
                    t.m_Destroyed = true;
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    MessageTable mt = Table(so.GetType());
                    Call(mt.OnDisable, so);
                    Call(mt.OnDestroy, so);
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyGameObject(GameObject root)
        {
            var gos = new List<GameObject>();
            CollectAll(root, gos);
            foreach (GameObject g in gos) g.m_DestroyQueued = true;
            foreach (GameObject g in gos)
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_EnableCalled) DisableComponent(c);
                    if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                }
            foreach (GameObject g in gos)
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    if (c is MonoBehaviour mb && mb.m_Awoken) Call(mb.m_Table.OnDestroy, mb);
                    try { c.OnEngineDestroy(); } catch (Exception e) { ReportException(e); }
                    MarkDestroyed(c);
                }
            Transform rt = root.m_Transform;
            if (rt.m_Parent != null) { rt.m_Parent.m_Children.Remove(rt); rt.m_Parent = null; }
            else root.m_Scene?.roots.Remove(root);
            foreach (GameObject g in gos) g.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_EnableCalled) DisableComponent(c);
            if (c is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
                if (mb.m_Awoken) Call(mb.m_Table.OnDestroy, mb);
            }
            try { c.OnEngineDestroy(); } catch (Exception e) { ReportException(e); }
            MarkDestroyed(c);
            c.m_GameObject?.m_Components.Remove(c);
        }

        static void MarkDestroyed(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour && c.m_Awoken) s_DeadBehaviours++;
        }

        // ---------------------------------------------------------------- scriptable objects
        internal static void ScriptableObjectCreated(ScriptableObject so)
        {
            MessageTable mt = Table(so.GetType());
            Call(mt.Awake, so);
            Call(mt.OnEnable, so);
        }

        // ---------------------------------------------------------------- coroutines
        const int WaitFrame = 0, WaitSeconds = 1, WaitCoroutine = 2, WaitCustom = 3, WaitAsync = 4;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { m_Routine = routine, m_Owner = owner, m_MethodName = methodName };
            owner.m_Coroutines.Add(co);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            co.m_Done = true;
            co.m_Owner?.m_Coroutines.Remove(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour mb)
        {
            if (mb.m_Coroutines.Count == 0) return;
            foreach (Coroutine co in mb.m_Coroutines) co.m_Done = true;
            mb.m_Coroutines.Clear();
        }

        static void Advance(Coroutine co)
        {
            if (co.m_Done) return;
            bool more;
            try { more = co.m_Routine.MoveNext(); }
            catch (Exception e) { ReportException(e); more = false; }
            if (co.m_Done) return;
            if (!more) { Finish(co); return; }
            SetWait(co, co.m_Routine.Current);
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Owner?.m_Coroutines.Remove(co);
            if (co.m_Waiters == null) return;
            foreach (Coroutine w in co.m_Waiters.ToArray()) Advance(w);
            co.m_Waiters = null;
        }

        static void SetWait(Coroutine co, object y)
        {
            co.m_Wait = y;
            co.m_Frame = Time.frameCount;
            co.m_Pass = s_Pass;
            switch (y)
            {
                case null:
                    co.m_WaitKind = WaitFrame;
                    break;
                case WaitForSeconds w:
                    co.m_WaitKind = WaitSeconds;
                    co.m_Until = Time.timeAsDouble + w.m_Seconds;
                    break;
                case Coroutine other:
                    if (other.m_Done) co.m_WaitKind = WaitFrame;
                    else
                    {
                        co.m_WaitKind = WaitCoroutine;
                        (other.m_Waiters ??= new List<Coroutine>()).Add(co);
                    }
                    break;
                case CustomYieldInstruction _:
                    co.m_WaitKind = WaitCustom;
                    break;
                case AsyncOperation _:
                    co.m_WaitKind = WaitAsync;
                    break;
                case IEnumerator nested:
                    Coroutine inner = StartCoroutine(co.m_Owner, nested, null);
                    if (inner.m_Done) co.m_WaitKind = WaitFrame;
                    else
                    {
                        co.m_WaitKind = WaitCoroutine;
                        (inner.m_Waiters ??= new List<Coroutine>()).Add(co);
                    }
                    break;
                // Any yielded value not matched above waits here and resumes after the next
                // frame's Update; Unity resumes a WaitForEndOfFrame at the end of the current
                // frame and a WaitForFixedUpdate after the next FixedUpdate, so those only keep
                // Unity's timing if one of the cases above handles them.
                default:
                    co.m_WaitKind = WaitFrame;
                    break;
            }
        }

        // Once a frame, after Update: each coroutine whose wait is over goes on.
        static void ResumeCoroutines()
        {
            s_Pass++;
            if (s_Coroutines.Count == 0) return;
            Coroutine[] snapshot = s_Coroutines.ToArray();
            int frame = Time.frameCount;
            foreach (Coroutine co in snapshot)
            {
                if (co.m_Done || co.m_Pass >= s_Pass) continue;
                bool resume = false;
                switch (co.m_WaitKind)
                {
                    case WaitFrame:
                        resume = frame > co.m_Frame;
                        break;
                    case WaitSeconds:
                        resume = frame > co.m_Frame && Time.timeAsDouble >= co.m_Until - 1e-6;
                        break;
                    case WaitCustom:
                        if (frame > co.m_Frame)
                        {
                            try { resume = !((CustomYieldInstruction)co.m_Wait).keepWaiting; }
                            catch (Exception e) { ReportException(e); StopCoroutine(co); }
                        }
                        break;
                    case WaitAsync:
                        resume = ((AsyncOperation)co.m_Wait).isDone;
                        break;
                }
                if (resume) Advance(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---------------------------------------------------------------- async operations
        static void TickAsyncOperations()
        {
            if (s_AsyncOps.Count == 0) return;
            foreach (AsyncOperation op in s_AsyncOps.ToArray())
            {
                if (op.isDone) { s_AsyncOps.Remove(op); continue; }
                if (op.m_CreatedFrame >= Time.frameCount) continue;
                bool done;
                try { done = op.m_Step == null || op.m_Step(op); }
                catch (Exception e) { ReportException(e); done = true; }
                if (done)
                {
                    s_AsyncOps.Remove(op);
                    op.Complete();
                }
            }
        }
    }
}
