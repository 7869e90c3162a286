// Stand-in for UnityEngine: Input (read by scripts), InputState (set by the host), KeyCode, Random.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        public static Vector3 mousePosition => InputState.mouse;
        public static Vector2 mouseScrollDelta => InputState.scroll;
        public static bool anyKey => InputState.held.Count > 0;
        public static bool anyKeyDown => InputState.pressed.Count > 0;
        public static bool GetKey(KeyCode key) => InputState.held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => InputState.pressed.Contains(key);
        public static bool GetKeyUp(KeyCode key) => InputState.released.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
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
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static partial class Random
    {
        // fixed seed, so runs repeat
        private static System.Random rng = new System.Random(1234);
        public static void InitState(int seed) { rng = new System.Random(seed); }
        public static float value => (float)rng.NextDouble();
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
    }
}
