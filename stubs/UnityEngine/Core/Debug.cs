// Stand-in for UnityEngine.Debug: logging to the console (LogException also keeps the exception in
// EngineLoop.LoggedExceptions), Assert, DrawLine/DrawRay as no-ops.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool developerConsoleVisible { get; set; }

        static void Write(string prefix, object message, Object context)
        {
            string text = message == null ? "Null" : message.ToString();
            // Plain logs go to standard output and prefixed ones to standard error, and the
            // context object is never used; Unity writes all of them to its log and console and
            // uses the context to link the message to that object in the Editor.
            if (prefix.Length == 0) Console.WriteLine(text);
            else Console.Error.WriteLine(prefix + text);
        }

        public static void Log(object message) => Write("", message, null);
        public static void Log(object message, Object context) => Write("", message, context);
        public static void LogWarning(object message) => Write("Warning: ", message, null);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message, context);
        public static void LogError(object message) => Write("Error: ", message, null);
        public static void LogError(object message, Object context) => Write("Error: ", message, context);
        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            EngineLoop.LoggedExceptions.Add(exception);
            Write("Exception: ", exception, context);
        }

        public static void Assert(bool condition)
        {
            if (!condition) Write("Assertion failed", "", null);
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) Write("Assertion failed: ", message, null);
        }

        public static void Assert(bool condition, object message, Object context)
        {
            if (!condition) Write("Assertion failed: ", message, context);
        }

        public static void ClearDeveloperConsole() { }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
    }
}
