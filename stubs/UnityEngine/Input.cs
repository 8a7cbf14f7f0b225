// Stand-in for Unity's Input, KeyCode and Cursor: state set by the host or a test (stand-in-only setters),
// made visible at the start of the next frame; Down/Up last one frame, one change per key per frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Return = 13, Escape = 27, KeypadEnter = 271, F1 = 282, F2 = 283, F3 = 284, F4 = 285 }

    public static class Input
    {
        const int Mouse0 = 323; // Unity's KeyCode.Mouse0; mouse buttons are keys Mouse0 + button
        internal static readonly Dictionary<int, List<bool>> pending = new Dictionary<int, List<bool>>();
        internal static readonly HashSet<int> held = new HashSet<int>(), down = new HashSet<int>(), up = new HashSet<int>();
        internal static Vector3? pendingMouse;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButton(int button) => held.Contains(Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(Mouse0 + button);
        public static bool GetKey(KeyCode key) => held.Contains((int)key);
        public static bool GetKeyDown(KeyCode key) => down.Contains((int)key);
        public static bool GetKeyUp(KeyCode key) => up.Contains((int)key);

        /// <summary>Stand-in only: the mouse (or touch) position in pixels, seen from the next frame.</summary>
        public static void SetMousePosition(Vector3 position) => pendingMouse = position;
        /// <summary>Stand-in only: presses or releases a mouse button; seen from the next frame.</summary>
        public static void SetMouseButton(int button, bool pressed) => Queue(Mouse0 + button, pressed);
        /// <summary>Stand-in only: presses or releases a key; seen from the next frame.</summary>
        public static void SetKey(KeyCode key, bool pressed) => Queue((int)key, pressed);

        // A press and a release set between two frames give a frame of Down, then a frame of Up.
        static void Queue(int key, bool pressed)
        {
            if (!pending.TryGetValue(key, out var list)) pending[key] = list = new List<bool>();
            bool last = list.Count > 0 ? list[list.Count - 1] : held.Contains(key);
            if (last != pressed) list.Add(pressed);
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static partial class PlayerLoop
    {
        static partial void BeginFrameInput()
        {
            if (Input.pendingMouse.HasValue) { Input.mousePosition = Input.pendingMouse.Value; Input.pendingMouse = null; }
            foreach (var kv in Input.pending)
            {
                if (kv.Value.Count == 0) continue;
                bool pressed = kv.Value[0];
                kv.Value.RemoveAt(0);
                if (pressed) { Input.held.Add(kv.Key); Input.down.Add(kv.Key); }
                else { Input.held.Remove(kv.Key); Input.up.Add(kv.Key); }
            }
        }

        static partial void EndFrameInput() { Input.down.Clear(); Input.up.Clear(); }

        static partial void ResetInput()
        {
            Input.pending.Clear(); Input.held.Clear(); Input.down.Clear(); Input.up.Clear();
            Input.pendingMouse = null; Input.mousePosition = Vector3.zero;
            Cursor.visible = true;
        }
    }
}
