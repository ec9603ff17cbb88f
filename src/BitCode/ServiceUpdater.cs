using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BitCode
{
    /// <summary>
    /// Calls its registered services once per frame. A plain object cannot receive frame updates,
    /// so it creates a hidden driver object that survives scene loads and ticks it from Update;
    /// Dispose destroys the driver.
    /// </summary>
    public class ServiceUpdater : IServiceUpdater, IDisposable
    {
        private readonly List<Action> _services = new List<Action>();
        private readonly List<Action> _running = new List<Action>();
        private ServiceUpdaterDriver _driver;

        /// <summary>
        /// False once the driver object is gone (disposed, or destroyed with the whole world).
        /// </summary>
        public bool IsRunning => _driver != null;

        public ServiceUpdater()
        {
            var go = new GameObject("ServiceUpdater");
            go.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(go);
            _driver = go.AddComponent<ServiceUpdaterDriver>();
            _driver.updater = this;
        }

        public void Register(Action update)
        {
            if (update != null && !_services.Contains(update))
            {
                _services.Add(update);
            }
        }

        public void Unregister(Action update)
        {
            _services.Remove(update);
        }

        /// <summary>
        /// Ticks every service once; a service may register or unregister others while ticking,
        /// which takes effect from the next frame. An exception in one service is logged and does
        /// not stop the others.
        /// </summary>
        public void Update()
        {
            _running.Clear();
            _running.AddRange(_services);
            for (int i = 0; i < _running.Count; i++)
            {
                if (!_services.Contains(_running[i]))
                {
                    continue;
                }
                try
                {
                    _running[i]();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public void Dispose()
        {
            _services.Clear();
            if (_driver != null)
            {
                _driver.updater = null;
                Object.Destroy(_driver.gameObject);
            }
            _driver = null;
        }
    }

    /// <summary>
    /// The hidden component that gives a ServiceUpdater its frame tick.
    /// </summary>
    public class ServiceUpdaterDriver : MonoBehaviour
    {
        public ServiceUpdater updater;

        private void Update()
        {
            if (updater != null)
            {
                updater.Update();
            }
        }
    }
}
