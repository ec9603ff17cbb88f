using System;

/// <summary>
/// Shows the string returned by the parameterless method as help text in the inspector. No effect
/// at runtime.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class EditorInfoAttribute : Attribute
{
}
