using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Additive scene streaming for the main scene. On its first frame it loads the scene of every
/// SceneLoader (when auto-load is on, minus the excluded scenes) and holds back the components
/// that called SleepUntilScenesLoaded: they are disabled when they ask (so their Start and Update
/// wait) and, once everything is loaded, re-enabled (if they were enabled) and their onWake
/// callback called. Later, LoadSceneDynamic / UnloadSceneDynamic queue one operation at a time
/// (immediate ones run at once; safe-zone ones wait in a list until released), and components
/// of a scene still being loaded sleep until that scene is done.
/// </summary>
public class SceneActivator : MonoBehaviour
{
    private class Sleeper
    {
        public MonoBehaviour behaviour;
        public Action onWake;
        public bool wasEnabled;
    }

    private class SceneOperation
    {
        public SceneLoader loader;
        public bool load;
        public bool immediate;
        public bool wholeScene;
    }

    public static SceneActivator instance;

    private static readonly List<Sleeper> _sleepers = new List<Sleeper>();
    private static List<string> _exclusionList;
    private static float _wakeUpTime = -1f;
    private static bool _physicsFrozen;
    private static float _timeScaleBeforeFreeze = 1f;

    /// <summary>
    /// True from the wake-up of the current main scene until the next main scene load starts.
    /// </summary>
    public static bool IsWakeUpDone { get; private set; }

    /// <summary>
    /// Real seconds the last main scene took from its activator's Awake to the wake-up.
    /// </summary>
    public static float startupTime { get; private set; }

    public static float timeSinceWakingUp => IsWakeUpDone ? Time.realtimeSinceStartup - _wakeUpTime : 0f;

    private readonly List<SceneOperation> _queue = new List<SceneOperation>();
    private readonly List<SceneOperation> _waitList = new List<SceneOperation>();
    private readonly List<SceneOperation> _running = new List<SceneOperation>();
    private readonly List<SceneLoader> _initialLoaders = new List<SceneLoader>();
    private bool _initialLoadStarted;
    private float _awakeTime;
    private int _wakeUpFrame;
    private bool _showLoadingUI = true;

    /// <summary>
    /// True from the frame after the wake-up, once the woken components have started.
    /// </summary>
    public bool IsRunning { get; private set; }

    /// <summary>
    /// 0..1 over the scenes of the initial load.
    /// </summary>
    public float LoadingProgress { get; private set; }

    /// <summary>
    /// How many scenes of the initial load are fully loaded.
    /// </summary>
    public int LoadingProgressTotal { get; private set; }

    /// <summary>
    /// How many scenes the initial load waits for.
    /// </summary>
    public int SceneLoaderCount => _initialLoaders.Count;

    #region Sleeping

    /// <summary>
    /// Holds the component until its scenes are loaded: it is disabled now and re-enabled (if it
    /// was enabled) when the scenes are there, then onWake is called. Call it from Awake.
    /// </summary>
    public static void SleepUntilScenesLoaded(MonoBehaviour self, Action onWake = null)
    {
        if (self == null)
        {
            return;
        }
        foreach (Sleeper sleeper in _sleepers)
        {
            if (ReferenceEquals(sleeper.behaviour, self))
            {
                sleeper.onWake += onWake;
                return;
            }
        }

        _sleepers.Add(new Sleeper { behaviour = self, onWake = onWake, wasEnabled = self.enabled });
        self.enabled = false;
    }

    /// <summary>
    /// Scenes (paths or names) the next initial load leaves out; null excludes nothing.
    /// </summary>
    public static void SetSceneExclusionList(List<string> scenes)
    {
        _exclusionList = scenes == null ? null : new List<string>(scenes);
    }

    /// <summary>
    /// Stops the simulation (time scale 0) until the next wake-up, which restores the time scale.
    /// </summary>
    public static void FreezePhysics()
    {
        if (!_physicsFrozen)
        {
            _timeScaleBeforeFreeze = Time.timeScale;
            Time.timeScale = 0f;
            _physicsFrozen = true;
        }
    }

    /// <summary>
    /// Called before a reload that restores a save state; the activator loads it as any other.
    /// </summary>
    public static void SetLoadingSaveState()
    {
    }

    /// <summary>
    /// Called when a new main scene is requested: the old one no longer counts as woken.
    /// </summary>
    internal static void HandleMainSceneLoadStarted()
    {
        IsWakeUpDone = false;
        if (instance != null)
        {
            instance.IsRunning = false;
        }
    }

    private static bool IsExcluded(SceneLoader loader)
    {
        if (_exclusionList == null)
        {
            return false;
        }
        string name = loader.SceneName;
        foreach (string excluded in _exclusionList)
        {
            if (SceneLoader.GetSceneName(excluded) == name)
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    private void Awake()
    {
        instance = this;
        IsWakeUpDone = false;
        IsRunning = false;
        _awakeTime = Time.realtimeSinceStartup;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
            IsWakeUpDone = false;
        }
    }

    private void Update()
    {
        if (!_initialLoadStarted)
        {
            BeginInitialLoad();
        }

        ProcessOperations();

        if (!IsWakeUpDone)
        {
            UpdateProgress();
            if (IsInitialLoadDone())
            {
                WakeUp();
            }
        }
        else if (!IsRunning && Time.frameCount > _wakeUpFrame)
        {
            IsRunning = true;
        }

        if (IsWakeUpDone)
        {
            WakeSleepers();
        }
    }

    #region Initial load

    private void BeginInitialLoad()
    {
        _initialLoadStarted = true;
        foreach (SceneLoader loader in SceneLoaderUtils.GetAllSceneLoaders(true))
        {
            loader.Register();
            if (IsExcluded(loader))
            {
                continue;
            }
            if (SceneLoader.IsAutoLoadEnabled)
            {
                _initialLoaders.Add(loader);
                if (!loader.IsFullyLoaded)
                {
                    Enqueue(new SceneOperation { loader = loader, load = true }, false);
                }
            }
            else if (loader.IsSceneLoaded)
            {
                // Without auto-load only the scenes that are already there are waited for.
                _initialLoaders.Add(loader);
                if (!loader.IsFullyLoaded)
                {
                    Enqueue(new SceneOperation { loader = loader, load = true }, false);
                }
            }
        }
    }

    private bool IsInitialLoadDone()
    {
        foreach (SceneLoader loader in _initialLoaders)
        {
            if (loader == null || loader.HasFailed)
            {
                continue;
            }
            if (HasPendingOperation(loader) || !loader.IsFullyLoaded)
            {
                return false;
            }
        }
        return true;
    }

    private void UpdateProgress()
    {
        if (_initialLoaders.Count == 0)
        {
            LoadingProgress = 1f;
            LoadingProgressTotal = 0;
            return;
        }

        float sum = 0f;
        int done = 0;
        foreach (SceneLoader loader in _initialLoaders)
        {
            if (loader == null || loader.HasFailed || loader.IsFullyLoaded)
            {
                sum += 1f;
                done++;
            }
            else
            {
                sum += loader.Progress;
            }
        }
        LoadingProgress = sum / _initialLoaders.Count;
        LoadingProgressTotal = done;
    }

    private void WakeUp()
    {
        UpdateProgress();
        IsWakeUpDone = true;
        _wakeUpTime = Time.realtimeSinceStartup;
        _wakeUpFrame = Time.frameCount;
        startupTime = _wakeUpTime - _awakeTime;
        if (_physicsFrozen)
        {
            _physicsFrozen = false;
            Time.timeScale = _timeScaleBeforeFreeze;
        }

        WakeSleepers();

        if (Globals.uiManager != null)
        {
            Globals.uiManager.ShowLoadingScreen(false);
        }
    }

    /// <summary>
    /// Wakes, in the order they fell asleep, the sleepers whose scene has no operation pending.
    /// </summary>
    private void WakeSleepers()
    {
        if (_sleepers.Count == 0)
        {
            return;
        }

        var woken = new List<Sleeper>();
        for (int i = 0; i < _sleepers.Count; i++)
        {
            Sleeper sleeper = _sleepers[i];
            if (sleeper.behaviour == null)
            {
                _sleepers.RemoveAt(i--);
                continue;
            }
            SceneLoader loader = SceneLoader.Find(sleeper.behaviour.gameObject.scene.name);
            if (loader != null && HasPendingOperation(loader))
            {
                continue;
            }
            _sleepers.RemoveAt(i--);
            woken.Add(sleeper);
        }

        foreach (Sleeper sleeper in woken)
        {
            if (sleeper.behaviour == null)
            {
                continue;
            }
            if (sleeper.wasEnabled)
            {
                sleeper.behaviour.enabled = true;
            }
            if (sleeper.onWake != null)
            {
                try
                {
                    sleeper.onWake();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, sleeper.behaviour);
                }
            }
        }
    }

    #endregion

    #region Dynamic loading

    public void LoadSceneDynamic(string scenePath, bool immediate = false, bool waitForSafeZone = false)
    {
        SceneLoader loader = GetOrCreateLoader(scenePath);
        if (loader != null)
        {
            Enqueue(new SceneOperation { loader = loader, load = true, immediate = immediate }, waitForSafeZone);
        }
    }

    public void LoadScenesDynamic(string[] scenePaths)
    {
        if (scenePaths == null)
        {
            return;
        }
        foreach (string scenePath in scenePaths)
        {
            LoadSceneDynamic(scenePath);
        }
    }

    /// <summary>
    /// Unloads the scene's streamed parts, or the whole scene with unloadWholeScene. The active
    /// (main) scene is never unloaded here.
    /// </summary>
    public void UnloadSceneDynamic(string scenePath, bool immediate = false, bool waitForSafeZone = false, bool unloadWholeScene = false)
    {
        if (SceneLoader.GetSceneName(scenePath) == SceneManager.GetActiveScene().name)
        {
            Debug.LogWarning("SceneActivator: the active scene '" + scenePath + "' is not unloaded dynamically");
            return;
        }
        SceneLoader loader = GetOrCreateLoader(scenePath);
        if (loader != null)
        {
            Enqueue(new SceneOperation { loader = loader, load = false, immediate = immediate, wholeScene = unloadWholeScene }, waitForSafeZone);
        }
    }

    public void UnloadScenesDynamic(IEnumerable<string> scenePaths, bool immediate, bool unloadWholeScene)
    {
        if (scenePaths == null)
        {
            return;
        }
        foreach (string scenePath in scenePaths)
        {
            UnloadSceneDynamic(scenePath, immediate, false, unloadWholeScene);
        }
    }

    /// <summary>
    /// The loader of a scene path or name, or null when the main scene has none.
    /// </summary>
    public SceneLoader GetLoader(string scenePath)
    {
        return SceneLoader.Find(scenePath);
    }

    /// <summary>
    /// True while an operation for the loader is queued, waiting for a safe zone or running.
    /// </summary>
    public bool HasPendingOperation(SceneLoader loader)
    {
        if (loader == null)
        {
            return false;
        }
        return FindOperation(_running, loader) != null || FindOperation(_queue, loader) != null || FindOperation(_waitList, loader) != null;
    }

    /// <summary>
    /// Runs the scene's pending operation now, even if it waits for a safe zone, and completes its
    /// part loading in this frame.
    /// </summary>
    public void ForceFinishLoading(string scenePath)
    {
        SceneLoader loader = SceneLoader.Find(scenePath);
        if (loader == null)
        {
            return;
        }

        SceneOperation operation = FindOperation(_waitList, loader) ?? FindOperation(_queue, loader);
        if (operation != null)
        {
            _waitList.Remove(operation);
            _queue.Remove(operation);
            operation.immediate = true;
            StartOperation(operation);
        }

        operation = FindOperation(_running, loader);
        if (operation != null)
        {
            loader.ForceFinish();
            if (loader.UpdateOperation())
            {
                _running.Remove(operation);
            }
        }
    }

    public bool HasLoadingInWaitList()
    {
        return _waitList.Count > 0;
    }

    /// <summary>
    /// Releases the operations that waited for the player to stand in a safe zone.
    /// </summary>
    public void ProcessDynamicLoadingWaitList()
    {
        _queue.AddRange(_waitList);
        _waitList.Clear();
    }

    /// <summary>
    /// Shows (true) or hides the loading screen while the initial load runs; after the wake-up it
    /// stays hidden.
    /// </summary>
    public void SwitchLoadingUIMode(bool show)
    {
        _showLoadingUI = show;
        if (Globals.uiManager != null)
        {
            Globals.uiManager.ShowLoadingScreen(_showLoadingUI && !IsWakeUpDone);
        }
    }

    public string GetScenesInfoString()
    {
        var sb = new StringBuilder();
        sb.Append("Scene activator: ").Append(IsRunning ? "running" : IsWakeUpDone ? "woken up" : "loading");
        sb.Append(" (").Append(LoadingProgressTotal).Append('/').Append(SceneLoaderCount).Append(", ");
        sb.Append(Mathf.RoundToInt(LoadingProgress * 100f)).Append("%)");
        sb.Append("\n Pending operations: ").Append(_running.Count + _queue.Count).Append(", waiting for safe zone: ").Append(_waitList.Count);
        sb.Append("\n Loaded scenes:");
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            sb.Append("\n  ").Append(SceneManager.GetSceneAt(i).name);
        }
        sb.Append("\n Scene loaders:");
        foreach (SceneLoader loader in SceneLoaderUtils.GetAllSceneLoaders(true))
        {
            sb.Append("\n  ").Append(loader.ToString());
            if (IsExcluded(loader))
            {
                sb.Append(" [excluded]");
            }
        }
        return sb.ToString();
    }

    private SceneLoader GetOrCreateLoader(string scenePath)
    {
        if (string.IsNullOrEmpty(scenePath))
        {
            return null;
        }
        SceneLoader loader = SceneLoader.Find(scenePath);
        if (loader == null)
        {
            var go = new GameObject("SceneLoader " + SceneLoader.GetSceneName(scenePath));
            go.transform.SetParent(transform, false);
            loader = go.AddComponent<SceneLoader>();
            loader.scenePath = scenePath;
            loader.Register();
        }
        return loader;
    }

    /// <summary>
    /// A new request for a scene replaces its request that has not started yet. Requests with
    /// nothing to do are dropped.
    /// </summary>
    private void Enqueue(SceneOperation operation, bool waitForSafeZone)
    {
        SceneOperation queued = FindOperation(_queue, operation.loader);
        if (queued != null)
        {
            _queue.Remove(queued);
        }
        queued = FindOperation(_waitList, operation.loader);
        if (queued != null)
        {
            _waitList.Remove(queued);
        }

        if (FindOperation(_running, operation.loader) == null)
        {
            if (operation.load && operation.loader.IsFullyLoaded)
            {
                return;
            }
            if (!operation.load && !operation.loader.IsSceneLoaded)
            {
                return;
            }
        }

        if (operation.immediate && FindOperation(_running, operation.loader) == null)
        {
            StartOperation(operation);
        }
        else if (waitForSafeZone)
        {
            _waitList.Add(operation);
        }
        else
        {
            _queue.Add(operation);
        }
    }

    /// <summary>
    /// Finishes what it can of the running operations and starts the next queued one when none
    /// is running.
    /// </summary>
    private void ProcessOperations()
    {
        for (int i = _running.Count - 1; i >= 0; i--)
        {
            if (_running[i].loader == null || _running[i].loader.UpdateOperation())
            {
                _running.RemoveAt(i);
            }
        }

        while (_running.Count == 0 && _queue.Count > 0)
        {
            SceneOperation next = _queue[0];
            _queue.RemoveAt(0);
            if (next.loader != null)
            {
                StartOperation(next);
            }
        }
    }

    private void StartOperation(SceneOperation operation)
    {
        if (operation.load)
        {
            operation.loader.BeginLoad(operation.immediate);
        }
        else
        {
            operation.loader.BeginUnload(operation.wholeScene);
        }
        if (operation.immediate)
        {
            operation.loader.ForceFinish();
        }
        if (!operation.loader.UpdateOperation())
        {
            _running.Add(operation);
        }
    }

    private static SceneOperation FindOperation(List<SceneOperation> operations, SceneLoader loader)
    {
        foreach (SceneOperation operation in operations)
        {
            if (ReferenceEquals(operation.loader, loader))
            {
                return operation;
            }
        }
        return null;
    }

    #endregion
}

/// <summary>
/// The extension form, this.SleepUntilScenesLoaded(), of SceneActivator.SleepUntilScenesLoaded.
/// </summary>
public static class SceneActivatorExtensions
{
    public static void SleepUntilScenesLoaded(this MonoBehaviour self, Action onWake = null)
    {
        SceneActivator.SleepUntilScenesLoaded(self, onWake);
    }
}
