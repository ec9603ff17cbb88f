using UnityEngine;

/// <summary>
/// Component lookups that tolerate a missing object: on a null or destroyed GameObject or Component
/// they return null instead of throwing, so guidRef.gameObject.GetComponentNoAlloc&lt;T&gt;() is safe
/// while the referenced scene is unloaded. These are plain static methods, so they can be called
/// unqualified through "using static GameObjectExtensions"; the extension forms
/// (go.GetComponentNoAlloc&lt;T&gt;()) are in GameObjectExtensionMethods.
/// </summary>
public static class GameObjectExtensions
{
    public static T GetComponentNoAlloc<T>(GameObject gameObject)
    {
        if (gameObject == null)
        {
            return default(T);
        }

        return gameObject.TryGetComponent(out T component) ? component : default(T);
    }

    public static T GetComponentNoAlloc<T>(Component component)
    {
        if (component == null)
        {
            return default(T);
        }

        return GetComponentNoAlloc<T>(component.gameObject);
    }

    /// <summary>
    /// The first component on the object that implements the interface T, or null.
    /// </summary>
    public static T GetComponentWithInterface<T>(GameObject gameObject) where T : class
    {
        if (gameObject == null)
        {
            return null;
        }

        Component[] components = gameObject.GetComponents<Component>();
        for (int i = 0; i < components.Length; i++)
        {
            if (components[i] is T match)
            {
                return match;
            }
        }

        return null;
    }

    /// <summary>
    /// The object's path in its hierarchy, e.g. "World/Bridge/Lamp"; "null" for no object.
    /// </summary>
    public static string GetFullPathName(GameObject gameObject)
    {
        if (gameObject == null)
        {
            return "null";
        }

        string path = gameObject.name;
        for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
        {
            path = parent.name + "/" + path;
        }
        return path;
    }
}

/// <summary>
/// Extension forms of the GameObjectExtensions lookups.
/// </summary>
public static class GameObjectExtensionMethods
{
    public static T GetComponentNoAlloc<T>(this GameObject gameObject)
    {
        return GameObjectExtensions.GetComponentNoAlloc<T>(gameObject);
    }

    public static T GetComponentNoAlloc<T>(this Component component)
    {
        return GameObjectExtensions.GetComponentNoAlloc<T>(component);
    }

    public static T GetComponentWithInterface<T>(this GameObject gameObject) where T : class
    {
        return GameObjectExtensions.GetComponentWithInterface<T>(gameObject);
    }

    public static string GetFullPathName(this GameObject gameObject)
    {
        return GameObjectExtensions.GetFullPathName(gameObject);
    }
}
