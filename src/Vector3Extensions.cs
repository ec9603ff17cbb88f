using UnityEngine;

/// <summary>
/// Horizontal-plane helpers: "flat" means the y component is dropped.
/// </summary>
public static class Vector3Extensions
{
    /// <summary>
    /// The vector with y set to 0.
    /// </summary>
    public static Vector3 Flattened(this Vector3 v)
    {
        return new Vector3(v.x, 0f, v.z);
    }

    /// <summary>
    /// Distance between the two points, ignoring height.
    /// </summary>
    public static float DistanceFlat(this Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return Mathf.Sqrt(dx * dx + dz * dz);
    }

    /// <summary>
    /// Unit horizontal direction of v; zero when v is vertical or zero.
    /// </summary>
    public static Vector3 DirectionFlat(this Vector3 v)
    {
        return v.Flattened().normalized;
    }

    /// <summary>
    /// Horizontal offset of a as seen from b (a - b with y = 0), not normalized, so its magnitude
    /// is the flat distance.
    /// </summary>
    public static Vector3 DirectionFlat(this Vector3 a, Vector3 b)
    {
        return new Vector3(a.x - b.x, 0f, a.z - b.z);
    }
}
