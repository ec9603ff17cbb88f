using UnityEngine;

/// <summary>
/// Shows the Vector3 field as a handle in the scene view that can be dragged. No effect at
/// runtime.
/// </summary>
public class DraggablePointAttribute : PropertyAttribute
{
}
