using UnityEngine;

/// <summary>
/// State of the final compositing blit: the super-warp switch (set by the trailer warp, read by
/// sun light fades) and the debug projections and crop rects that CompositorParams draws as
/// gizmos.
/// </summary>
public static class BlitRendererFeature
{
    public static bool isSuperWarping;
    public static Matrix4x4 debugMatrixA = Matrix4x4.identity;
    public static Matrix4x4 debugMatrixB = Matrix4x4.identity;
    public static Rect debugRectA = new Rect(0f, 0f, 1f, 1f);
    public static Rect debugRectB = new Rect(0f, 0f, 1f, 1f);
}
