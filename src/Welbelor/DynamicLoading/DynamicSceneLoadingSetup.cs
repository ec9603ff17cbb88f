using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Welbelor.DynamicLoading
{
    /// <summary>
    /// Streams the heavy parts of a scene: each part is a prefab instantiated under its parent a few
    /// per frame once the scene is loaded. A dynamic unload destroys only the parts and keeps the
    /// scene's own objects (zones, logic, GUIDs); a later load instantiates them again and raises
    /// OnScenePartInstantiated with the part and the indirect light root that contains it, so the
    /// light atlases can index the new renderers.
    /// </summary>
    public class DynamicSceneLoadingSetup : MonoBehaviour
    {
        [Serializable]
        public class ScenePart
        {
            public GameObject prefab;
            public Transform parent;
        }

        [SerializeField] private ScenePart[] _parts = new ScenePart[0];
        [SerializeField] private int _partsPerFrame = 4;

        public event Action<GameObject, Transform> OnScenePartInstantiated;

        private static readonly List<string> _report = new List<string>();

        private readonly List<GameObject> _indirectLightRoots = new List<GameObject>();
        private Transform[] _partRoots;
        private GameObject[] _instances;
        private int _nextPart;
        private bool _loading;

        /// <summary>
        /// True when every part is instantiated and no part load is running.
        /// </summary>
        public bool ArePartsLoaded
        {
            get
            {
                if (_loading)
                {
                    return false;
                }
                EnsureArrays();
                for (int i = 0; i < _instances.Length; i++)
                {
                    if (_instances[i] == null && _parts[i] != null && _parts[i].prefab != null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public float PartsProgress
        {
            get
            {
                EnsureArrays();
                if (_instances.Length == 0)
                {
                    return 1f;
                }
                int loaded = 0;
                for (int i = 0; i < _instances.Length; i++)
                {
                    if (_instances[i] != null)
                    {
                        loaded++;
                    }
                }
                return (float)loaded / _instances.Length;
            }
        }

        private void Awake()
        {
            LoadParts(false);
        }

        private void Update()
        {
            if (_loading)
            {
                InstantiateParts(_partsPerFrame < 1 ? 1 : _partsPerFrame);
            }
        }

        /// <summary>
        /// Instantiates the missing parts, a few per frame, or all at once when immediate.
        /// </summary>
        public void LoadParts(bool immediate)
        {
            EnsureArrays();
            _nextPart = 0;
            _loading = true;
            if (immediate)
            {
                InstantiateParts(int.MaxValue);
            }
        }

        /// <summary>
        /// Finishes a running part load in this frame.
        /// </summary>
        public void FinishLoadingParts()
        {
            if (_loading)
            {
                InstantiateParts(int.MaxValue);
            }
        }

        /// <summary>
        /// Destroys the instantiated parts; the scene's own objects stay.
        /// </summary>
        public void UnloadParts()
        {
            EnsureArrays();
            _loading = false;
            for (int i = 0; i < _instances.Length; i++)
            {
                if (_instances[i] != null)
                {
                    Destroy(_instances[i]);
                }
                _instances[i] = null;
            }
        }

        /// <summary>
        /// Marks a root whose parts the indirect light atlases index; AssignIndirectLightRoots then
        /// maps each part to the root that contains its parent.
        /// </summary>
        public void AddIndirectLightRoot(GameObject root)
        {
            if (root != null && !_indirectLightRoots.Contains(root))
            {
                _indirectLightRoots.Add(root);
            }
        }

        public void AssignIndirectLightRoots()
        {
            EnsureArrays();
            for (int i = 0; i < _parts.Length; i++)
            {
                _partRoots[i] = null;
                Transform parent = _parts[i] != null ? _parts[i].parent : null;
                if (parent == null)
                {
                    parent = transform;
                }
                foreach (GameObject root in _indirectLightRoots)
                {
                    if (root != null && (parent == root.transform || parent.IsChildOf(root.transform)))
                    {
                        _partRoots[i] = root.transform;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Empties the dynamic loading report that scene loads and unloads append to.
        /// </summary>
        public static void ClearDynamicLoadingReport()
        {
            _report.Clear();
        }

        /// <summary>
        /// Writes the report as CSV to a new time-stamped file beside the other debug reports.
        /// </summary>
        public static void WriteDynamicLoadingReport()
        {
            string file = DebugUtils.GetConsoleLogPath("dynamic_loading_report_" + DateTime.Now.ToString("yyMMdd-HHmmss") + ".txt");
            using (var writer = new StreamWriter(file))
            {
                writer.WriteLine("Scene,Operation,Frames,Seconds,Parts");
                foreach (string line in _report)
                {
                    writer.WriteLine(line);
                }
            }
            Debug.Log("Dynamic loading report written to " + file);
        }

        /// <summary>
        /// Adds one finished scene operation to the report.
        /// </summary>
        public static void AddReportEntry(string scene, string operation, int frames, float seconds, int parts)
        {
            _report.Add(scene + "," + operation + "," + frames + "," + seconds.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + "," + parts);
        }

        public int PartCount => _parts == null ? 0 : _parts.Length;

        private void EnsureArrays()
        {
            if (_parts == null)
            {
                _parts = new ScenePart[0];
            }
            if (_instances == null || _instances.Length != _parts.Length)
            {
                var instances = new GameObject[_parts.Length];
                if (_instances != null)
                {
                    Array.Copy(_instances, instances, Mathf.Min(_instances.Length, instances.Length));
                }
                _instances = instances;
                _partRoots = new Transform[_parts.Length];
            }
        }

        private void InstantiateParts(int budget)
        {
            while (budget > 0 && _nextPart < _parts.Length)
            {
                int i = _nextPart++;
                ScenePart part = _parts[i];
                if (part == null || part.prefab == null || _instances[i] != null)
                {
                    continue;
                }

                Transform parent = part.parent != null ? part.parent : transform;
                GameObject instance = Instantiate(part.prefab, parent, false);
                if (!instance.activeSelf)
                {
                    instance.SetActive(true);
                }
                _instances[i] = instance;
                budget--;
                OnScenePartInstantiated?.Invoke(instance, _partRoots[i] != null ? _partRoots[i] : parent);
            }

            if (_nextPart >= _parts.Length)
            {
                _loading = false;
            }
        }
    }
}
