// Stand-in for UnityEngine.Input and KeyCode: reports nothing unless the host sets keys or buttons
// (Input.SetKey/SetButton); the state is latched at the start of each frame, so GetKeyDown/GetKeyUp are true only
// in the frame the state changed. Axes and mouse buttons stay at rest.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds only part of Unity's KeyCode set; Unity's also has punctuation, joystick buttons and
    /// more.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_KeysSet = new HashSet<KeyCode>(), s_Keys = new HashSet<KeyCode>(), s_KeysPrev = new HashSet<KeyCode>();
        static readonly HashSet<string> s_ButtonsSet = new HashSet<string>(), s_Buttons = new HashSet<string>(), s_ButtonsPrev = new HashSet<string>();

        /// <summary>
        /// Settable here so the host can place the pointer; Unity's Input.mousePosition is
        /// read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        // ---- host API ----
        public static void SetKey(KeyCode key, bool down) { if (down) s_KeysSet.Add(key); else s_KeysSet.Remove(key); }
        public static void SetButton(string name, bool down) { if (down) s_ButtonsSet.Add(name); else s_ButtonsSet.Remove(name); }

        internal static void BeginFrame()
        {
            Latch(s_KeysSet, s_Keys, s_KeysPrev);
            Latch(s_ButtonsSet, s_Buttons, s_ButtonsPrev);
        }

        static void Latch<T>(HashSet<T> set, HashSet<T> now, HashSet<T> prev)
        {
            prev.Clear();
            prev.UnionWith(now);
            now.Clear();
            now.UnionWith(set);
        }

        internal static void ResetAll()
        {
            s_KeysSet.Clear(); s_Keys.Clear(); s_KeysPrev.Clear();
            s_ButtonsSet.Clear(); s_Buttons.Clear(); s_ButtonsPrev.Clear();
            mousePosition = Vector3.zero;
        }

        // ---- Unity API ----
        public static bool GetKey(KeyCode key) => s_Keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Keys.Contains(key) && !s_KeysPrev.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_Keys.Contains(key) && s_KeysPrev.Contains(key);
        /// <summary>
        /// Any button name is accepted and gives false until the host sets it; Unity throws
        /// ArgumentException for a button that is not set up in the input manager.
        /// </summary>
        public static bool GetButton(string buttonName) => s_Buttons.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => s_Buttons.Contains(buttonName) && !s_ButtonsPrev.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => !s_Buttons.Contains(buttonName) && s_ButtonsPrev.Contains(buttonName);
        /// <summary>
        /// Always false because this stub tracks no mouse buttons; Unity reports the real button
        /// state.
        /// </summary>
        public static bool GetMouseButton(int button) => false;
        /// <summary>
        /// Both axis getters return 0 for any name; Unity returns the axis value and throws
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;

        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyCode k in s_Keys) if (!s_KeysPrev.Contains(k)) return true;
                foreach (string b in s_Buttons) if (!s_ButtonsPrev.Contains(b)) return true;
                return false;
            }
        }
    }
}
