// Stand-in for UnityEngine.Resources: Load<T>(name) reads Resources/<name>.json beside the program
// (AppContext.BaseDirectory) into a new T through JsonUtility; UnloadUnusedAssets completes next frame;
// FindObjectsOfTypeAll lists live, inactive and prefab objects and the other Unity objects still referenced.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.FullName + ":" + path;
            if (s_Loaded.TryGetValue(key, out Object cached) && Object.IsAlive(cached)) return cached;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            // Prefabs, textures and any other asset that is not a ScriptableObject give null here,
            // whereas Unity's Resources.Load loads them.
            if (!typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) || systemTypeInstance.IsAbstract)
            {
                Debug.LogWarning("Resources.Load: only ScriptableObject types load from JSON (" + systemTypeInstance.Name + ")");
                return null;
            }
            ScriptableObject so = ScriptableObject.CreateUninitialized(systemTypeInstance);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
            so.name = Path.GetFileName(path);
            EngineLoop.ScriptableObjectCreated(so);
            s_Loaded[key] = so;
            return so;
        }

        /// <summary>
        /// Does nothing in this stub, whereas Unity frees the asset's loaded data from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            // The operation completes without freeing anything, whereas Unity unloads the assets
            // that nothing references any more.
            EngineLoop.AddAsync(op, o => true);
            return op;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in FindObjectsOfTypeAll(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var list = new List<Object>();
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject) || type == typeof(Object))
            {
                list.AddRange(EngineLoop.FindLive(type, true));
                foreach (GameObject root in SceneData.PrefabScene.roots)
                    foreach (Component c in root.GetComponentsInChildren<Component>(true))
                    {
                        if (type == typeof(GameObject)) { if (c is Transform) list.Add(c.gameObject); }
                        else if (type.IsInstanceOfType(c)) list.Add(c);
                    }
            }
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                foreach (Object o in Object.AllAssets())
                    if (type.IsInstanceOfType(o) && !(o is Component) && !(o is GameObject) && !list.Contains(o)) list.Add(o);
            return list.ToArray();
        }

        internal static void ResetAll() => s_Loaded.Clear();
    }
}
