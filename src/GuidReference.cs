using System;
using UnityEngine;

/// <summary>
/// A serializable reference to a GameObject by the GUID of its GuidComponent, so it can point into
/// another scene. gameObject is null while the target is not loaded; FetchGameObject and
/// RegisterForGameObject call back as soon as it is there.
/// </summary>
[Serializable]
public class GuidReference
{
    [SerializeField] private string guid;

    [NonSerialized] private GameObject _cached;

    public GuidReference()
    {
    }

    public GuidReference(string guid)
    {
        this.guid = guid;
    }

    public GuidReference(GuidComponent target)
    {
        guid = target.Guid;
    }

    public string Guid => guid;

    /// <summary>
    /// The referenced object, or null while it is not loaded (or destroyed).
    /// </summary>
    public GameObject gameObject
    {
        get
        {
            if (_cached == null)
            {
                _cached = GuidManager.Resolve(guid);
            }
            return _cached;
        }
    }

    /// <summary>
    /// Calls back once with the object: at once if it is loaded, else when it appears.
    /// </summary>
    public void FetchGameObject(Action<GameObject> callback)
    {
        GameObject go = gameObject;
        if (go != null)
        {
            callback(go);
        }
        else
        {
            GuidManager.AddListener(guid, callback, true);
        }
    }

    /// <summary>
    /// Calls back with the object now if it is loaded, and again every time it (re)appears, until
    /// DeregisterForGameObject.
    /// </summary>
    public void RegisterForGameObject(Action<GameObject> callback)
    {
        GameObject go = gameObject;
        GuidManager.AddListener(guid, callback, false);
        if (go != null)
        {
            callback(go);
        }
    }

    public void DeregisterForGameObject(Action<GameObject> callback)
    {
        GuidManager.RemoveListener(guid, callback);
    }

    /// <summary>
    /// Drops the cached object and looks it up again, e.g. after its scene was reloaded.
    /// </summary>
    public void RevalidateCachedReference()
    {
        _cached = GuidManager.Resolve(guid);
    }
}
