using UnityEngine;

/// <summary>
/// Null checks that respect the engine's "fake null": a destroyed object still has a reference but
/// compares equal to null. All of them also work as extensions (orb.IsNull()).
/// </summary>
public static class ObjectUtils
{
    /// <summary>
    /// True for a live object: neither a null reference nor a destroyed one.
    /// </summary>
    public static bool HasObjectValue(this Object obj)
    {
        return obj != null;
    }

    /// <summary>
    /// True for a null reference and for a destroyed object.
    /// </summary>
    public static bool IsNull(this Object obj)
    {
        return obj == null;
    }

    /// <summary>
    /// True only for an object that was assigned and has since been destroyed.
    /// </summary>
    public static bool IsDestroyed(MonoBehaviour obj)
    {
        return !ReferenceEquals(obj, null) && obj == null;
    }

    /// <summary>
    /// Reference identity, so a destroyed object is still the same object as itself and never the
    /// same as null.
    /// </summary>
    public static bool IsSameObject(Object a, Object b)
    {
        return ReferenceEquals(a, b);
    }

    /// <summary>
    /// The object's name, or "null" / "destroyed" when there is no live object.
    /// </summary>
    public static string ObjectName(GameObject obj)
    {
        if (ReferenceEquals(obj, null))
        {
            return "null";
        }

        return obj == null ? "destroyed" : obj.name;
    }

    /// <summary>
    /// Type and GameObject name of a behaviour, e.g. "AudioBossCloak on 'Boss'".
    /// </summary>
    public static string ObjectInfo(MonoBehaviour obj)
    {
        if (ReferenceEquals(obj, null))
        {
            return "null";
        }

        if (obj == null)
        {
            return "destroyed " + obj.GetType().Name;
        }

        return obj.GetType().Name + " on '" + obj.gameObject.name + "'";
    }

    /// <summary>
    /// The T found highest up the hierarchy from transform (itself included), or null.
    /// </summary>
    public static T GetTopComponentInParents<T>(Transform transform) where T : Component
    {
        T top = null;
        for (Transform t = transform; t != null; t = t.parent)
        {
            T component = t.GetComponent<T>();
            if (component != null)
            {
                top = component;
            }
        }

        return top;
    }
}
