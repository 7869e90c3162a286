// Stand-in for UnityEngine: Input (read by scripts), InputState (set by the host), KeyCode, Random.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        public static Vector3 mousePosition => InputState.mouse;
        public static Vector2 mouseScrollDelta => InputState.scroll;
        public static bool GetKey(KeyCode key) => InputState.held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => InputState.pressed.Contains(key);
        public static bool GetKeyUp(KeyCode key) => InputState.released.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
    }

    // What the host's mouse and keyboard do; presses, releases and the wheel last until the end of the next frame.
    public static partial class InputState
    {
        internal static Vector3 mouse;
        internal static Vector2 scroll;
        // what the event system found under the mouse on the last frame
        public static GameObject Over => EventSystems.EventSystem.over;
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();

        public static void SetMousePosition(float x, float y) { mouse = new Vector3(x, y, 0f); }
        public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }
        public static void Scroll(float dy) { scroll += new Vector2(0f, dy); }
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && held.Add(key)) pressed.Add(key);
            else if (!down && held.Remove(key)) released.Add(key);
        }
        internal static void EndFrame() { pressed.Clear(); released.Clear(); scroll = Vector2.zero; }
    }

    public enum KeyCode
    {
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift,
        Mouse0 = 323
    }

    public static partial class Random
    {
        // fixed seed, so runs repeat
        private static System.Random rng = new System.Random(1234);
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    }
}
