using UnityEngine;

/// <summary>
/// Hides the field in the inspector while the bool field ConditionalSourceField is false (true
/// with Inverse); with hideInInspector false the field is greyed out instead of hidden. No effect
/// at runtime.
/// </summary>
public class ConditionalHideAttribute : PropertyAttribute
{
    public readonly bool hideInInspector = true;

    public string ConditionalSourceField { get; set; }
    public bool Inverse { get; set; }

    public ConditionalHideAttribute(string conditionalSourceField)
    {
        ConditionalSourceField = conditionalSourceField;
    }

    public ConditionalHideAttribute(bool hideInInspector)
    {
        this.hideInInspector = hideInInspector;
    }
}
