using UnityEngine;

/// <summary>
/// Shows the field in the inspector only while the named member is true, or equals value when one
/// is given; Reverse inverts the test. No effect at runtime.
/// </summary>
public class VisibleIfAttribute : PropertyAttribute
{
    public readonly string memberName;
    public readonly object value;
    public readonly bool hasValue;

    public bool Reverse { get; set; }

    public VisibleIfAttribute(string memberName)
    {
        this.memberName = memberName;
    }

    public VisibleIfAttribute(string memberName, object value)
    {
        this.memberName = memberName;
        this.value = value;
        hasValue = true;
    }
}
