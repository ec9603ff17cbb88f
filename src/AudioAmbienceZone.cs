using UnityEngine;

/// <summary>
/// A parameter zone holding an ambience mix; universe bridges force it onto their mixers.
/// </summary>
public class AudioAmbienceZone : AudioParameterZone
{
    /// <summary>
    /// Colour is set before the base draw so the base gizmo uses green.
    /// </summary>
    public override void DrawGizmos()
    {
        Gizmos.color = Color.green;
        base.DrawGizmos();
    }
}
