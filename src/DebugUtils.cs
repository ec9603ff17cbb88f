using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Debug helpers: gizmo crosses drawn with Debug.DrawLine, null-safe strings for log text, the
/// folder for log and report files, and a scope for timed blocks.
/// </summary>
public static class DebugUtils
{
    /// <summary>
    /// Three lines of length size through pos, along the world axes.
    /// </summary>
    public static void DrawCross(this Vector3 pos, Color color, float size)
    {
        float half = size * 0.5f;
        Debug.DrawLine(pos - Vector3.right * half, pos + Vector3.right * half, color);
        Debug.DrawLine(pos - Vector3.up * half, pos + Vector3.up * half, color);
        Debug.DrawLine(pos - Vector3.forward * half, pos + Vector3.forward * half, color);
    }

    /// <summary>
    /// Two lines of length size through pos in the plane whose normal is up.
    /// </summary>
    public static void DrawCross(Vector3 pos, Vector3 up, float size, Color color)
    {
        Vector3 normal = up.sqrMagnitude > 0f ? up.normalized : Vector3.up;
        Vector3 side = Vector3.Cross(normal, Mathf.Abs(normal.y) < 0.99f ? Vector3.up : Vector3.forward).normalized;
        Vector3 other = Vector3.Cross(normal, side);
        float half = size * 0.5f;
        Debug.DrawLine(pos - side * half, pos + side * half, color);
        Debug.DrawLine(pos - other * half, pos + other * half, color);
    }

    public static string GetStringNullCheck(string str)
    {
        return str ?? "null";
    }

    /// <summary>
    /// A path for fileName in the folder the player log is written to (persistentDataPath).
    /// </summary>
    public static string GetConsoleLogPath(string fileName)
    {
        string folder = Application.persistentDataPath;
        if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
        return Path.Combine(folder ?? string.Empty, fileName);
    }

    /// <summary>
    /// A scope to wrap a timed block in; nothing reads the time, so disposing it does nothing.
    /// </summary>
    public static IDisposable GetTimer()
    {
        return new Timer();
    }

    private sealed class Timer : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
