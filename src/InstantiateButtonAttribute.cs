using UnityEngine;

/// <summary>
/// Adds a button next to the prefab field that instantiates the prefab under the transform held
/// by the member named RootProperty. No effect at runtime.
/// </summary>
public class InstantiateButtonAttribute : PropertyAttribute
{
    public string RootProperty { get; set; }

    public InstantiateButtonAttribute()
    {
    }

    public InstantiateButtonAttribute(string rootProperty)
    {
        RootProperty = rootProperty;
    }
}
