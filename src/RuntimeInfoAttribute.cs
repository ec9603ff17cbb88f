using System;

/// <summary>
/// Shows the string returned by the parameterless method in the inspector while playing. No
/// effect at runtime.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class RuntimeInfoAttribute : Attribute
{
}
