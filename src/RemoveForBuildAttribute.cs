using System;

/// <summary>
/// Marks an editor-only component that the build step strips from scenes; with DestroyGameObject
/// its whole GameObject goes too. No effect at runtime.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class RemoveForBuildAttribute : Attribute
{
    public bool DestroyGameObject { get; set; }
}
