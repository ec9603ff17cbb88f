using UnityEngine;

/// <summary>
/// Small integer and geometry helpers that Mathf lacks (integer Min/Max/Clamp, wrapping, line-plane
/// intersection, vsync interval).
/// </summary>
public static class MathUtils
{
    /// <summary>
    /// Intersects the line through linePoint along lineDir with the plane through planePoint with
    /// normal planeNormal. Returns false and leaves result untouched when the line is parallel to
    /// the plane.
    /// </summary>
    public static bool LinePlaneIntersection(ref Vector3 result, Vector3 linePoint, Vector3 lineDir, Vector3 planeNormal, Vector3 planePoint)
    {
        float denominator = Vector3.Dot(lineDir, planeNormal);
        if (Mathf.Abs(denominator) < 1e-6f)
        {
            return false;
        }

        float distance = Vector3.Dot(planePoint - linePoint, planeNormal) / denominator;
        result = linePoint + lineDir * distance;
        return true;
    }

    /// <summary>
    /// The number of display refreshes per rendered frame that comes closest to the target rate,
    /// at least 1: 144 Hz at 60 FPS gives 2, 240 Hz at 30 FPS gives 8 (callers clamp to 4).
    /// </summary>
    public static int GetVsyncCount(float refreshRate, int targetFps)
    {
        if (targetFps <= 0 || refreshRate <= 0f)
        {
            return 1;
        }

        return Max(1, RoundToInt(refreshRate / targetFps));
    }

    public static float Abs(float value)
    {
        return value < 0f ? -value : value;
    }

    public static float Clamp01(float value)
    {
        if (value < 0f)
        {
            return 0f;
        }

        return value > 1f ? 1f : value;
    }

    /// <summary>
    /// Rounds half away from zero, so 2.5 gives 3 and -2.5 gives -3.
    /// </summary>
    public static int RoundToInt(float value)
    {
        return (int)System.Math.Round(value, System.MidpointRounding.AwayFromZero);
    }

    public static int Min(int a, int b)
    {
        return a < b ? a : b;
    }

    public static int Max(int a, int b)
    {
        return a > b ? a : b;
    }

    public static int Max(int a, int b, int c)
    {
        return Max(Max(a, b), c);
    }

    public static int Clamp(int value, int min, int max)
    {
        if (value < min)
        {
            return min;
        }

        return value > max ? max : value;
    }

    /// <summary>
    /// Wraps value into [min, maxExclusive): with min 0 and maxExclusive 3, 3 gives 0 and -1 gives 2.
    /// </summary>
    public static int ModWrap(int value, int min, int maxExclusive)
    {
        int range = maxExclusive - min;
        if (range <= 0)
        {
            return min;
        }

        int offset = (value - min) % range;
        if (offset < 0)
        {
            offset += range;
        }

        return min + offset;
    }
}
