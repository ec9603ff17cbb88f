using UnityEngine;

/// <summary>
/// Eased interpolations: the parameter t runs from 0 to 1 and is shaped before a linear blend.
/// </summary>
public static class Mathfx
{
    /// <summary>
    /// Smoothstep ease in and out: slope 0 at both ends, t = 0.5 gives the midpoint.
    /// </summary>
    public static float Hermite(float start, float end, float t)
    {
        return Mathf.Lerp(start, end, HermiteT(t));
    }

    public static Vector3 Hermite(Vector3 start, Vector3 end, float t)
    {
        return Vector3.Lerp(start, end, HermiteT(t));
    }

    /// <summary>
    /// Ease out along a quarter sine: fast at the start, slope 0 at the end.
    /// </summary>
    public static Vector3 Sinerp(Vector3 start, Vector3 end, float t)
    {
        return Vector3.Lerp(start, end, Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI * 0.5f));
    }

    /// <summary>
    /// Cubic Bezier from p0 to p3 with control points p1 and p2.
    /// </summary>
    public static Vector3 Bezierp(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float u = 1f - t;
        return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
    }

    private static float HermiteT(float t)
    {
        t = Mathf.Clamp01(t);
        return t * t * (3f - 2f * t);
    }
}
