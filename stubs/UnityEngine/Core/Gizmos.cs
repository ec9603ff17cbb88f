// Stand-in for UnityEngine.Gizmos, GUI, GUILayout, GUIStyle, GUIContent, Event and EventType: editor and
// immediate-mode drawing keep their state (color, matrix) and draw nothing; Event.current holds no event.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name) { }
    }

    public class GUIContent
    {
        public string text;
        public string tooltip;
        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public static GUIContent none => new GUIContent("");
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; richText = other.richText; wordWrap = other.wordWrap; }
        public static GUIStyle none => new GUIStyle();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Box(Rect position, string text) { }
        public static bool Button(Rect position, string text) => false;
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

    public sealed class Event
    {
        public EventType type { get; set; } = EventType.Ignore;
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public Vector2 mousePosition { get; set; }
        public bool shift { get; set; }
        public bool control { get; set; }
        public bool alt { get; set; }
        public static Event current { get; set; }
        public void Use() { type = EventType.Used; }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : System.Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = false;

        static void Fail(string message, string userMessage)
        {
            var e = new AssertionException(message, userMessage);
            if (raiseExceptions) throw e;
            Debug.LogException(e);
        }

        public static void IsTrue(bool condition) { if (!condition) Fail("Value was False", null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { if (condition) Fail("Value was True", null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value) { if (value != null && !(value is Object o && o == null)) Fail("Value was not Null", null); }
        public static void IsNotNull(object value) { if (value == null || (value is Object o && o == null)) Fail("Value was Null", null); }
        public static void IsNotNull(object value, string message) { if (value == null || (value is Object o && o == null)) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) { if (!Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, null); }
        public static void AreEqual<T>(T expected, T actual, string message) { if (!Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, message); }
    }
}
