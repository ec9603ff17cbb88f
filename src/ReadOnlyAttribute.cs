using UnityEngine;

/// <summary>
/// Shows the field greyed out in the inspector: visible, not editable. No effect at runtime.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
}
