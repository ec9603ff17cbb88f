using UnityEngine;

/// <summary>
/// Inputs of the shadow pass: the light's projection (set by the direct chart and the camera
/// modifiers) and the depth bias.
/// </summary>
public static class ShadowRendererFeature
{
    public static Matrix4x4 proj = Matrix4x4.identity;
    public static float bias;
}
