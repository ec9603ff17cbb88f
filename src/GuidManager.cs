using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The registry behind GuidReference: GUID to the GuidComponent that holds it, plus the callbacks
/// waiting for a GUID's object to appear. Objects join on Awake; a lookup that misses also scans
/// the loaded objects once per frame, so objects that start inactive (no Awake yet) resolve too.
/// </summary>
public static class GuidManager
{
    private class Listener
    {
        public Action<GameObject> callback;
        public bool once;
    }

    private static readonly Dictionary<string, GuidComponent> _components = new Dictionary<string, GuidComponent>();
    private static readonly Dictionary<string, List<Listener>> _listeners = new Dictionary<string, List<Listener>>();
    private static int _lastScanFrame = -1;

    /// <summary>
    /// Bumped by Cleanup; a component registered in an older generation joins again when found.
    /// </summary>
    internal static int Generation { get; private set; }

    /// <summary>
    /// Registers the component under its GUID and calls the callbacks waiting for it. Returns
    /// false when another live object already holds that GUID.
    /// </summary>
    internal static bool Add(GuidComponent component)
    {
        string guid = component.Guid;
        if (_components.TryGetValue(guid, out GuidComponent existing) && existing != null && existing != component)
        {
            return false;
        }

        _components[guid] = component;
        Notify(guid, component.gameObject);
        return true;
    }

    internal static void Remove(GuidComponent component)
    {
        string guid = component.Guid;
        if (_components.TryGetValue(guid, out GuidComponent existing) && ReferenceEquals(existing, component))
        {
            _components.Remove(guid);
        }
    }

    /// <summary>
    /// The live object holding the GUID, or null.
    /// </summary>
    public static GameObject Resolve(string guid)
    {
        if (string.IsNullOrEmpty(guid))
        {
            return null;
        }

        if (_components.TryGetValue(guid, out GuidComponent component))
        {
            if (component != null)
            {
                return component.gameObject;
            }
            _components.Remove(guid);
        }

        if (_lastScanFrame != Time.frameCount)
        {
            _lastScanFrame = Time.frameCount;
            ScanLoadedObjects();
            if (_components.TryGetValue(guid, out component) && component != null)
            {
                return component.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Calls callback whenever an object with the GUID joins: once (and then forgets it) or every
    /// time until RemoveListener.
    /// </summary>
    public static void AddListener(string guid, Action<GameObject> callback, bool once)
    {
        if (string.IsNullOrEmpty(guid) || callback == null)
        {
            return;
        }
        if (!_listeners.TryGetValue(guid, out List<Listener> list))
        {
            list = new List<Listener>();
            _listeners.Add(guid, list);
        }
        list.Add(new Listener { callback = callback, once = once });
    }

    public static void RemoveListener(string guid, Action<GameObject> callback)
    {
        if (string.IsNullOrEmpty(guid) || !_listeners.TryGetValue(guid, out List<Listener> list))
        {
            return;
        }
        list.RemoveAll(l => l.callback == callback);
        if (list.Count == 0)
        {
            _listeners.Remove(guid);
        }
    }

    /// <summary>
    /// Forgets every registration and waiting callback (on shutdown or before a reload); objects
    /// that stay alive rejoin on the next lookup.
    /// </summary>
    public static void Cleanup()
    {
        _components.Clear();
        _listeners.Clear();
        _lastScanFrame = -1;
        Generation++;
    }

    private static void ScanLoadedObjects()
    {
        GuidComponent[] all = Resources.FindObjectsOfTypeAll<GuidComponent>();
        for (int i = 0; i < all.Length; i++)
        {
            GuidComponent component = all[i];
            if (component != null && component.gameObject.scene.IsValid())
            {
                component.Register();
            }
        }
    }

    private static void Notify(string guid, GameObject gameObject)
    {
        if (!_listeners.TryGetValue(guid, out List<Listener> list))
        {
            return;
        }

        Listener[] snapshot = list.ToArray();
        list.RemoveAll(l => l.once);
        if (list.Count == 0)
        {
            _listeners.Remove(guid);
        }

        foreach (Listener listener in snapshot)
        {
            try
            {
                listener.callback(gameObject);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
