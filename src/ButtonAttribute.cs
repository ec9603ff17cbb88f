using System;

/// <summary>
/// Draws the parameterless method as a button in the inspector that calls it. No effect at
/// runtime.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class ButtonAttribute : Attribute
{
}
