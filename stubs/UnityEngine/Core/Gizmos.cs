// Stand-in for UnityEngine.Gizmos, GUI, GUILayout, GUILayoutOption, Event and EventType, and UnityEngine.Assertions:
// editor and immediate-mode drawing keep their state (color, matrix) and draw nothing, so no Event reaches the
// scripts; a failed assertion is logged as an exception.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>
        /// These draw nothing, unlike Unity, which shows gizmos in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public static class GUI
    {
        public static Color contentColor { get; set; } = Color.white;
        public static void Label(Rect position, string text) { }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
        /// <summary>
        /// Always false here; in Unity it is true when clicked.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) => false;
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

    public sealed class Event
    {
        internal Event() { }

        public EventType type { get; set; } = EventType.Ignore;
        public KeyCode keyCode { get; set; }
    }
}

namespace UnityEngine.Assertions
{
    internal class AssertionException : System.Exception
    {
        internal AssertionException(string message) : base(message) { }
    }

    public static class Assert
    {
        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Debug.LogException(new AssertionException(message)); }
    }
}
