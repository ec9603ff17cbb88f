// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode): scenes are built by builders
// the host registers by name or path; single loads destroy all but DontDestroyOnLoad objects; LoadScene takes
// effect at the start of the next frame, async loads/unloads complete through AsyncOperation. A scene nobody
// registered is not loaded: the load logs an error, LoadScene leaves the scenes as they are and LoadSceneAsync
// returns null.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        static int s_NextHandle;
        internal static readonly Dictionary<int, SceneData> s_ByHandle = new Dictionary<int, SceneData>();
        static SceneData s_Prefab, s_Ddol;

        public readonly int handle;
        public string name;
        public string path;
        public bool isLoaded;
        public bool building;
        public bool unloaded;
        public bool isPrefab;
        public readonly List<GameObject> roots = new List<GameObject>();
        public readonly List<GameObject> movedOut = new List<GameObject>(); // roots moved to a live scene while building

        public SceneData(string name, string path)
        {
            handle = ++s_NextHandle;
            this.name = name;
            this.path = path;
            s_ByHandle[handle] = this;
        }

        public bool IsLive => !isPrefab && !building && !unloaded;

        public static SceneData PrefabScene => s_Prefab ??= new SceneData("", "") { isPrefab = true };

        public static SceneData DontDestroyOnLoadScene => s_Ddol ??= new SceneData("DontDestroyOnLoad", "") { isLoaded = true };

        public static SceneData ForNewObject() => SceneManager.s_Building ?? SceneManager.ActiveOrDefault();

        public static SceneData Get(int handle) => handle != 0 && s_ByHandle.TryGetValue(handle, out SceneData sd) ? sd : null;

        // Loaded scenes (and those being loaded) plus the DontDestroyOnLoad scene.
        public static IEnumerable<SceneData> AllLive()
        {
            foreach (SceneData sd in SceneManager.s_Scenes.ToArray()) yield return sd;
            if (s_Ddol != null) yield return s_Ddol;
        }

        internal static void ResetSpecial()
        {
            s_Ddol = null;
            s_Prefab = null;
        }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        SceneData Data => SceneData.Get(m_Handle);

        public string name => Data?.name;
        public string path => Data?.path;
        public bool isLoaded => Data != null && Data.isLoaded && !Data.unloaded;
        public bool IsValid() => Data != null && !Data.unloaded && !Data.isPrefab;

        public GameObject[] GetRootGameObjects() => Data?.roots.ToArray() ?? new GameObject[0];

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (Data != null) rootGameObjects.AddRange(Data.roots);
        }

        // The scripts only ask !=; C# makes == come with it.
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
        public override string ToString() => name ?? "";
    }

    public static class SceneManager
    {
        sealed class Entry
        {
            public string name, path;
            public Action<Scene> build;
        }

        static readonly List<Entry> s_Entries = new List<Entry>();
        internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
        internal static SceneData s_Building;
        static SceneData s_Active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        // Host API: the builder creates the scene's objects (new GameObject/AddComponent/field values);
        // their Awake/OnEnable run once the builder returns, in execution order.
        public static void RegisterSceneBuilder(string nameOrPath, Action<Scene> build)
        {
            string n = NameOf(nameOrPath);
            Entry e = Find(n);
            if (e == null)
            {
                e = new Entry { name = n };
                s_Entries.Add(e);
            }
            e.path = nameOrPath.EndsWith(".unity", StringComparison.OrdinalIgnoreCase) ? nameOrPath : e.path ?? nameOrPath;
            e.build = build;
        }

        static string NameOf(string nameOrPath)
        {
            if (nameOrPath == null) return "";
            string s = nameOrPath.Replace('\\', '/');
            int slash = s.LastIndexOf('/');
            if (slash >= 0) s = s.Substring(slash + 1);
            if (s.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) s = s.Substring(0, s.Length - 6);
            return s;
        }

        static Entry Find(string nameOrPath)
        {
            string n = NameOf(nameOrPath);
            foreach (Entry e in s_Entries) if (string.Equals(e.name, n, StringComparison.OrdinalIgnoreCase)) return e;
            return null;
        }

        // The registered scene, or null (and an error logged) for a scene that no builder was registered for.
        static Entry FindOrRefuse(string nameOrPath)
        {
            Entry e = Find(nameOrPath);
            if (e == null) Debug.LogError("Scene '" + nameOrPath + "' is not registered; it is not loaded.");
            return e;
        }

        internal static SceneData ActiveOrDefault()
        {
            if (s_Active != null && !s_Active.unloaded) return s_Active;
            foreach (SceneData sd in s_Scenes) if (sd.isLoaded) { s_Active = sd; return sd; }
            var def = new SceneData("Untitled", "") { isLoaded = true };
            s_Scenes.Add(def);
            s_Active = def;
            return def;
        }

        internal static void ResetAll()
        {
            foreach (SceneData sd in s_Scenes) sd.unloaded = true;
            s_Scenes.Clear();
            s_Active = null;
            s_Building = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            SceneData.ResetSpecial();
        }

        // ---- queries ----
        public static int sceneCount => s_Scenes.Count;

        public static Scene GetActiveScene() => new Scene(ActiveOrDefault().handle);

        /// <summary>
        /// Private in this stub, with no public counterpart to Unity's
        /// SceneManager.SetActiveScene(Scene).
        /// </summary>
        static void SetActive(SceneData sd) => s_Active = sd;

        public static Scene GetSceneAt(int index) => new Scene(s_Scenes[index].handle);

        public static Scene GetSceneByName(string name)
        {
            string n = NameOf(name);
            foreach (SceneData sd in s_Scenes) if (string.Equals(sd.name, n, StringComparison.OrdinalIgnoreCase)) return new Scene(sd.handle);
            return default;
        }

        public static Scene GetSceneByPath(string scenePath)
        {
            foreach (SceneData sd in s_Scenes) if (string.Equals(sd.path, scenePath, StringComparison.OrdinalIgnoreCase)) return new Scene(sd.handle);
            return GetSceneByName(scenePath);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            SceneData sd = SceneData.Get(scene.m_Handle);
            if (go == null || sd == null || sd.unloaded) { Debug.LogError("MoveGameObjectToScene: invalid object or scene"); return; }
            if (go.transform.parent != null) { Debug.LogError("MoveGameObjectToScene: only root objects can be moved"); return; }
            go.MoveToScene(sd);
        }

        // ---- loading ----
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Entry e = FindOrRefuse(sceneName);
            if (e == null) return;
            SceneData sd = NewSceneData(e);
            EngineLoop.AtNextFrame(() => DoLoad(e, sd, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Entry e = FindOrRefuse(sceneName);
            if (e == null) return null;
            SceneData sd = NewSceneData(e);
            var op = new AsyncOperation();
            EngineLoop.AddAsync(op, o =>
            {
                if (sd.unloaded) return true;
                DoLoad(e, sd, mode);
                return true;
            });
            return op;
        }

        static SceneData NewSceneData(Entry e)
        {
            var sd = new SceneData(e.name, e.path ?? e.name);
            s_Scenes.Add(sd);
            return sd;
        }

        static void DoLoad(Entry e, SceneData sd, LoadSceneMode mode)
        {
            if (sd.unloaded) return;
            if (mode == LoadSceneMode.Single)
                foreach (SceneData old in s_Scenes.ToArray())
                    if (old != sd && old.isLoaded) Unload(old);

            SceneData prev = s_Building;
            sd.building = true;
            s_Building = sd;
            try { e.build?.Invoke(new Scene(sd.handle)); }
            catch (Exception ex) { EngineLoop.ReportException(ex); }
            finally
            {
                s_Building = prev;
                sd.building = false;
            }
            sd.isLoaded = true;
            if (mode == LoadSceneMode.Single || s_Active == null || s_Active.unloaded || !s_Active.isLoaded) SetActive(sd);
            if (mode == LoadSceneMode.Single) Time.LevelLoaded();
            var toActivate = new List<GameObject>(sd.roots);
            foreach (GameObject go in sd.movedOut) if (Object.IsAlive(go) && go.m_Transform.m_Parent == null) toActivate.Add(go);
            sd.movedOut.Clear();
            EngineLoop.ActivateRoots(toActivate, true);
            EngineLoop.Invoke(sceneLoaded, new Scene(sd.handle), mode);
        }

        static void Unload(SceneData sd)
        {
            foreach (GameObject go in sd.roots.ToArray()) EngineLoop.DestroyNow(go);
            sd.isLoaded = false;
            sd.unloaded = true;
            s_Scenes.Remove(sd);
            if (s_Active == sd)
            {
                s_Active = null;
                foreach (SceneData o in s_Scenes) if (o.isLoaded) { SetActive(o); break; }
            }
            EngineLoop.Invoke(sceneUnloaded, new Scene(sd.handle));
        }

        /// <summary>
        /// Unloading the last loaded scene is not refused here; Unity refuses it with a warning and
        /// returns null instead of an operation.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData sd = SceneData.Get(scene.m_Handle);
            if (sd == null || sd.unloaded || !s_Scenes.Contains(sd)) return null;
            var op = new AsyncOperation();
            EngineLoop.AddAsync(op, o =>
            {
                if (sd.isLoaded) Unload(sd);
                else if (!sd.unloaded) { sd.unloaded = true; s_Scenes.Remove(sd); }
                return true;
            });
            return op;
        }
    }
}
