/*
 * Sets the gizmo color to cyan, then runs the base zone drawing.
 */
using UnityEngine;

public class AudioReverbZone : AudioParameterZone
{
    public override void DrawGizmos()
    {
        Gizmos.color = Color.cyan;
        base.DrawGizmos();
    }
}
