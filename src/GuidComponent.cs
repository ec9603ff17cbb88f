using System;
using UnityEngine;

/// <summary>
/// Gives its GameObject a GUID that GuidReferences resolve through the GuidManager, also across
/// scenes. An empty GUID gets a new one on Awake; a GUID already held by another live object (as
/// after Instantiate) is replaced by a new one so GUIDs stay unique. A scene serializes a fixed GUID
/// in the guid field.
/// </summary>
[DisallowMultipleComponent]
public class GuidComponent : MonoBehaviour
{
    [SerializeField] private string guid;

    private int _registeredGeneration = -1;

    private bool IsRegistered => _registeredGeneration == GuidManager.Generation;

    public string Guid
    {
        get
        {
            if (string.IsNullOrEmpty(guid))
            {
                guid = NewGuid();
            }
            return guid;
        }
    }

    private void Awake()
    {
        Register();
    }

    private void OnDestroy()
    {
        if (IsRegistered)
        {
            GuidManager.Remove(this);
        }
        _registeredGeneration = -1;
    }

    /// <summary>
    /// Joins the registry; called on Awake, and by the GuidManager for objects found before their
    /// Awake ran (inactive ones).
    /// </summary>
    internal void Register()
    {
        if (IsRegistered || this == null)
        {
            return;
        }
        if (!GuidManager.Add(this))
        {
            guid = NewGuid();
            GuidManager.Add(this);
        }
        _registeredGeneration = GuidManager.Generation;
    }

    private static string NewGuid()
    {
        return System.Guid.NewGuid().ToString("N");
    }
}
