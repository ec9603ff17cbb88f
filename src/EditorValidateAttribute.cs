using System;

/// <summary>
/// Shows the string returned by the parameterless method as a validation message in the
/// inspector (nothing when it is empty). No effect at runtime.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class EditorValidateAttribute : Attribute
{
}
