/*
 * Each typed setter turns its value into invariant-culture text and passes it through SetValueStr,
 * so every value ends up as a string in the dictionary. The keys list holds the listing order and
 * the dictionary holds the values. Sorting is lazy: it happens only on an indexed read (GetKey or
 * GetValue), and only if a new key was added since the last sort. Callers walking 0..count-1
 * should read the key and the value at the same index.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named watch list of debug values, each stored as text under its key; setting a key again
/// replaces its value. With sortKeys the entries are listed in key order, otherwise in the order
/// the keys first appeared.
/// </summary>
public class DebugMap
{
    public readonly string name;
    private readonly bool sortKeys;
    private readonly List<string> keys = new List<string>();
    private readonly Dictionary<string, string> values = new Dictionary<string, string>();
    /// <summary>
    /// An empty list counts as sorted; adding a new key clears this so the next indexed read sorts
    /// again.
    /// </summary>
    private bool keysSorted = true;

    public int count { get { return keys.Count; } }

    public DebugMap(string name, bool sortKeys)
    {
        this.name = name;
        this.sortKeys = sortKeys;
    }

    public void SetValueStr(string key, string value)
    {
        if (key == null)
        {
            // A null key is dropped here because a Dictionary rejects null keys.
            return;
        }
        if (!values.ContainsKey(key))
        {
            keys.Add(key);
            keysSorted = false;
        }
        // A null value is stored as "null", so GetValue never returns null.
        values[key] = value ?? "null";
    }

    public void SetValueInt(string key, int value)
    {
        SetValueStr(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    public void SetValueFloat(string key, float value)
    {
        // Three decimals, so 1.23456f is stored as "1.235", with a dot in every locale.
        SetValueStr(key, value.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture));
    }

    public void SetValueBool(string key, bool value)
    {
        SetValueStr(key, value ? "true" : "false");
    }

    public void SetValueVector2(string key, Vector2 value)
    {
        SetValueStr(key, string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00})", value.x, value.y));
    }

    public void SetValueVector3(string key, Vector3 value)
    {
        SetValueStr(key, string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", value.x, value.y, value.z));
    }

    public void SetValueGameObject(string key, GameObject go)
    {
        SetValueStr(key, go != null ? go.name : "null");
    }

    public void SetValueComponent(string key, Component comp)
    {
        SetValueStr(key, comp != null ? comp.gameObject.name + ":" + comp.GetType().Name : "null");
    }

    public string GetKey(int idx)
    {
        SortIfNeeded();
        return keys[idx];
    }

    public string GetValue(int idx)
    {
        SortIfNeeded();
        return values[keys[idx]];
    }

    public bool TryGetValue(string key, out string value)
    {
        // Looks up by key and needs no sort, unlike the indexed reads.
        return values.TryGetValue(key, out value);
    }

    private void SortIfNeeded()
    {
        if (sortKeys && !keysSorted)
        {
            // Ordinal order compares character codes, so "B" sorts before "a".
            keys.Sort(System.StringComparer.Ordinal);
            keysSorted = true;
        }
    }
}
