using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor.DynamicLoading;

/// <summary>
/// Stands in the main scene for one streamed scene (scenePath) and carries out the load and unload
/// operations the SceneActivator queues for it. Fully loaded means the scene is loaded and every
/// DynamicSceneLoadingSetup in it has its parts instantiated. A partial unload only strips those
/// parts; a whole unload unloads the scene. Loaders are found by scene path or name.
/// </summary>
public class SceneLoader : MonoBehaviour
{
    private enum State
    {
        Idle,
        LoadingScene,
        LoadingParts,
        UnloadingScene
    }

    [SceneReference]
    public string scenePath;

    private static bool _autoLoadEnabled;
    private static readonly Dictionary<string, SceneLoader> _loaders = new Dictionary<string, SceneLoader>();

    private State _state = State.Idle;
    private AsyncOperation _operation;
    private bool _immediate;
    private int _operationStartFrame;
    private float _operationStartTime;
    private string _operationName;

    /// <summary>
    /// When set, the SceneActivator of the next main scene loads every loader's scene (except the
    /// excluded ones) before waking the scene up. Stays set for the rest of the session.
    /// </summary>
    public static bool IsAutoLoadEnabled => _autoLoadEnabled;

    public static void EnableAutoReload()
    {
        _autoLoadEnabled = true;
    }

    public string SceneName => GetSceneName(scenePath);

    public bool IsBusy => _state != State.Idle;

    /// <summary>
    /// Set when the last load ended without the scene being there (e.g. no such scene).
    /// </summary>
    public bool HasFailed { get; private set; }

    public bool IsSceneLoaded
    {
        get
        {
            Scene scene = GetScene();
            return scene.IsValid() && scene.isLoaded;
        }
    }

    public bool IsFullyLoaded
    {
        get
        {
            if (_state == State.UnloadingScene || !IsSceneLoaded)
            {
                return false;
            }
            foreach (DynamicSceneLoadingSetup setup in GetSetups())
            {
                if (!setup.ArePartsLoaded)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// 0..1 towards fully loaded: the scene load counts 90%, the parts the rest.
    /// </summary>
    public float Progress
    {
        get
        {
            if (IsFullyLoaded)
            {
                return 1f;
            }
            if (!IsSceneLoaded)
            {
                return _state == State.LoadingScene && _operation != null ? 0.9f * Mathf.Clamp01(_operation.progress) : 0f;
            }
            float parts = 0f;
            List<DynamicSceneLoadingSetup> setups = GetSetups();
            foreach (DynamicSceneLoadingSetup setup in setups)
            {
                parts += setup.PartsProgress;
            }
            return 0.9f + 0.1f * (setups.Count > 0 ? parts / setups.Count : 1f);
        }
    }

    public static SceneLoader Find(string pathOrName)
    {
        string key = GetSceneName(pathOrName);
        if (key.Length == 0)
        {
            return null;
        }
        if (_loaders.TryGetValue(key, out SceneLoader loader))
        {
            if (loader != null)
            {
                return loader;
            }
            _loaders.Remove(key);
        }
        return null;
    }

    /// <summary>
    /// The scene name of a path: "Assets/Scenes/Cave.unity" and "Cave" both give "Cave".
    /// </summary>
    public static string GetSceneName(string pathOrName)
    {
        return string.IsNullOrEmpty(pathOrName) ? string.Empty : Path.GetFileNameWithoutExtension(pathOrName);
    }

    private void Awake()
    {
        Register();
    }

    private void OnDestroy()
    {
        string key = SceneName;
        if (_loaders.TryGetValue(key, out SceneLoader loader) && ReferenceEquals(loader, this))
        {
            _loaders.Remove(key);
        }
    }

    internal void Register()
    {
        string key = SceneName;
        if (key.Length > 0)
        {
            _loaders[key] = this;
        }
    }

    public Scene GetScene()
    {
        Scene scene = SceneManager.GetSceneByPath(scenePath);
        if (!scene.IsValid())
        {
            scene = SceneManager.GetSceneByName(SceneName);
        }
        return scene;
    }

    /// <summary>
    /// Starts loading the scene (or, if only its parts were unloaded, the parts).
    /// </summary>
    internal void BeginLoad(bool immediate)
    {
        HasFailed = false;
        _immediate = immediate;
        StartTiming("load");
        if (IsSceneLoaded)
        {
            BeginLoadingParts();
            return;
        }

        _state = State.LoadingScene;
        try
        {
            if (immediate)
            {
                _operation = null;
                SceneManager.LoadScene(scenePath, LoadSceneMode.Additive);
            }
            else
            {
                _operation = SceneManager.LoadSceneAsync(scenePath, LoadSceneMode.Additive);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("SceneLoader: cannot load scene '" + scenePath + "': " + e.Message);
            Fail();
        }
    }

    /// <summary>
    /// Starts unloading: only the streamed parts, or the whole scene when asked or when the scene
    /// has no parts to strip.
    /// </summary>
    internal void BeginUnload(bool wholeScene)
    {
        StartTiming(wholeScene ? "unload scene" : "unload parts");
        List<DynamicSceneLoadingSetup> setups = GetSetups();
        if (!wholeScene && setups.Count > 0)
        {
            foreach (DynamicSceneLoadingSetup setup in setups)
            {
                setup.UnloadParts();
            }
            FinishOperation(0);
            return;
        }

        Scene scene = GetScene();
        if (!scene.IsValid() || !scene.isLoaded)
        {
            FinishOperation(0);
            return;
        }

        _state = State.UnloadingScene;
        _operation = SceneManager.UnloadSceneAsync(scene);
        if (_operation == null)
        {
            FinishOperation(0);
        }
    }

    /// <summary>
    /// Completes a running part load in this frame.
    /// </summary>
    internal void ForceFinish()
    {
        _immediate = true;
        if (_state == State.LoadingParts)
        {
            foreach (DynamicSceneLoadingSetup setup in GetSetups())
            {
                setup.FinishLoadingParts();
            }
        }
    }

    /// <summary>
    /// Advances the running operation; returns true when it has finished.
    /// </summary>
    internal bool UpdateOperation()
    {
        switch (_state)
        {
            case State.LoadingScene:
                if (IsSceneLoaded)
                {
                    BeginLoadingParts();
                    return _state == State.Idle;
                }
                if (_operation == null || _operation.isDone)
                {
                    // The operation ended (or a synchronous load returned) without the scene.
                    if (_operation != null || Time.frameCount - _operationStartFrame > 1)
                    {
                        Debug.LogError("SceneLoader: scene '" + scenePath + "' did not load");
                        Fail();
                        return true;
                    }
                }
                return false;
            case State.LoadingParts:
                if (IsFullyLoaded)
                {
                    FinishOperation(PartCount());
                    return true;
                }
                return false;
            case State.UnloadingScene:
                if (_operation == null || _operation.isDone || !IsSceneLoaded)
                {
                    FinishOperation(0);
                    return true;
                }
                return false;
            default:
                return true;
        }
    }

    public override string ToString()
    {
        string status = IsFullyLoaded ? "loaded" : IsSceneLoaded ? "parts unloaded" : HasFailed ? "failed" : "unloaded";
        return SceneName + ": " + status + (IsBusy ? " (" + _state + ")" : "");
    }

    private void BeginLoadingParts()
    {
        _state = State.LoadingParts;
        foreach (DynamicSceneLoadingSetup setup in GetSetups())
        {
            if (!setup.ArePartsLoaded)
            {
                setup.LoadParts(_immediate);
            }
        }
        if (IsFullyLoaded)
        {
            FinishOperation(PartCount());
        }
    }

    private void Fail()
    {
        HasFailed = true;
        _state = State.Idle;
        _operation = null;
    }

    private void StartTiming(string operation)
    {
        _operationName = operation;
        _operationStartFrame = Time.frameCount;
        _operationStartTime = Time.realtimeSinceStartup;
    }

    private void FinishOperation(int parts)
    {
        _state = State.Idle;
        _operation = null;
        DynamicSceneLoadingSetup.AddReportEntry(SceneName, _operationName, Time.frameCount - _operationStartFrame, Time.realtimeSinceStartup - _operationStartTime, parts);
    }

    private int PartCount()
    {
        int count = 0;
        foreach (DynamicSceneLoadingSetup setup in GetSetups())
        {
            count += setup.PartCount;
        }
        return count;
    }

    private List<DynamicSceneLoadingSetup> GetSetups()
    {
        var setups = new List<DynamicSceneLoadingSetup>();
        Scene scene = GetScene();
        if (!scene.IsValid() || !scene.isLoaded)
        {
            return setups;
        }
        foreach (GameObject root in scene.GetRootGameObjects())
        {
            setups.AddRange(root.GetComponentsInChildren<DynamicSceneLoadingSetup>(true));
        }
        return setups;
    }
}
