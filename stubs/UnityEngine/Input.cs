// Stand-in for UnityEngine.Input (legacy input manager) and KeyCode: the host feeds keys, buttons, axes and the mouse.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_pressedSinceFrame = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_frame = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_previous = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        private static Vector2 s_pendingScroll;

        /// <summary>
        /// The public setter exists only so the host can place the mouse, since Unity's
        /// Input.mousePosition is read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; private set; }

        // ---- stand-in setters (host) ----

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                s_held.Add(key);
                s_pressedSinceFrame.Add(key);
            }
            else
            {
                s_held.Remove(key);
            }
        }

        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);

        public static void SetAxis(string axisName, float value) => s_axes[axisName] = value;

        public static void SetScroll(Vector2 delta) => s_pendingScroll += delta;

        internal static void BeginFrame()
        {
            s_previous = s_frame;
            s_frame = new HashSet<KeyCode>(s_held);
            // A key pressed and released between two frames still counts as down for one frame.
            s_frame.UnionWith(s_pressedSinceFrame);
            s_pressedSinceFrame.Clear();
            mouseScrollDelta = s_pendingScroll;
            s_pendingScroll = Vector2.zero;
        }

        internal static void ResetAll()
        {
            s_held.Clear();
            s_pressedSinceFrame.Clear();
            s_frame = new HashSet<KeyCode>();
            s_previous = new HashSet<KeyCode>();
            s_axes.Clear();
            s_pendingScroll = Vector2.zero;
            mouseScrollDelta = Vector2.zero;
            mousePosition = Vector3.zero;
        }

        // ---- queries ----

        public static bool GetKey(KeyCode key) => s_frame.Contains(key);

        public static bool GetKeyDown(KeyCode key) => s_frame.Contains(key) && !s_previous.Contains(key);

        public static bool GetKeyUp(KeyCode key) => !s_frame.Contains(key) && s_previous.Contains(key);

        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName)
        {
            if (s_axes.TryGetValue(axisName, out float v) && v != 0f)
            {
                return v;
            }
            switch (axisName)
            {
                // Horizontal and Vertical jump straight to -1, 0 or 1 from the keys here, whereas
                // Unity's GetAxis moves them gradually toward the target using the axis
                // sensitivity and gravity.
                case "Horizontal":
                    return KeyAxis(KeyCode.D, KeyCode.RightArrow) - KeyAxis(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical":
                    return KeyAxis(KeyCode.W, KeyCode.UpArrow) - KeyAxis(KeyCode.S, KeyCode.DownArrow);
                case "Mouse ScrollWheel":
                    return mouseScrollDelta.y;
                default:
                    // An unknown axis name gives 0 in this stub, unlike Unity, which throws an
                    // ArgumentException for an axis that is not set up in the input manager.
                    return 0f;
            }
        }

        public static float GetAxisRaw(string axisName)
        {
            float v = GetAxis(axisName);
            return axisName.StartsWith("Mouse") ? v : Math.Sign(v);
        }

        private static float KeyAxis(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Quote = 39,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Semicolon = 59,
        Equals = 61,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }
}
