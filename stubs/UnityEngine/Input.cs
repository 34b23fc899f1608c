// Stand-in for UnityEngine.Input (the legacy input manager) and Cursor. Input is a device: nothing is pressed and the
// mouse stays put unless a test or harness sets the state with the Set* members (not Unity's API). Down/Up answer
// for the frame (EngineLoop.Step) after the change; a scroll delta lasts one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds input as static state: the Set* calls change held keys or pending values, and
    /// BeginFrame works out down and up by comparing held keys with last frame's, then moves
    /// pending scroll and text into the frame.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), lastFrame = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Vector2 pendingScroll, scroll;
        static string pendingString = "", frameString = "";

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta => scroll;
        public static string inputString => frameString;

        /// <summary>Harness: presses or releases a key (mouse buttons are KeyCode.Mouse0..6).</summary>
        public static void SetKey(KeyCode key, bool pressed) { if (pressed) held.Add(key); else held.Remove(key); }
        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetMouseScrollDelta(Vector2 delta) => pendingScroll = delta;
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void SetInputString(string text) => pendingString = text ?? "";

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis that was never set reads 0 here, unlike Unity, which throws. GetAxisRaw gives
        /// the same value as GetAxis, with no smoothing.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        internal static void BeginFrame()
        {
            down.Clear(); up.Clear();
            foreach (KeyCode k in held) if (!lastFrame.Contains(k)) down.Add(k);
            foreach (KeyCode k in lastFrame) if (!held.Contains(k)) up.Add(k);
            lastFrame.Clear();
            lastFrame.UnionWith(held);
            scroll = pendingScroll;
            pendingScroll = Vector2.zero;
            frameString = pendingString;
            pendingString = "";
        }

        internal static void Reset()
        {
            held.Clear(); lastFrame.Clear(); down.Clear(); up.Clear(); axes.Clear();
            pendingScroll = scroll = Vector2.zero;
            pendingString = frameString = "";
            mousePosition = Vector3.zero;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        public static Texture2D texture { get; private set; }
        public static Vector2 hotspot { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { Cursor.texture = texture; Cursor.hotspot = hotspot; }
    }
}
