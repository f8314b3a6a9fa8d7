// Stand-in for Unity's Input (UnityEngine): mouse, touches and keys as the player's input script sets them.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// SetKey and SetPointer queue the next state, and BeginFrame makes it current while keeping
    /// the old state, so the Down and Up queries compare two frames.
    /// </summary>
    public enum KeyCode { None = 0, Return = 13, Escape = 27, Space = 32, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysBefore = new HashSet<KeyCode>(), nextKeys = new HashSet<KeyCode>();
        static bool mouse, mouseBefore, nextMouse;
        static int touches, nextTouches;
        static Vector3 nextMousePosition;

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return touches; } }

        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !keysBefore.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !keys.Contains(key) && keysBefore.Contains(key); }
        /// <summary>
        /// Only button 0 is tracked here; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouse; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouse && !mouseBefore; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !mouse && mouseBefore; }

        internal static void Reset()
        {
            keys.Clear();
            keysBefore.Clear();
            nextKeys.Clear();
            mouse = mouseBefore = nextMouse = false;
            touches = nextTouches = 0;
            mousePosition = nextMousePosition = Vector3.zero;
        }

        internal static void BeginFrame()
        {
            keysBefore.Clear();
            keysBefore.UnionWith(keys);
            keys.Clear();
            keys.UnionWith(nextKeys);
            mouseBefore = mouse;
            mouse = nextMouse;
            mousePosition = nextMousePosition;
            touches = nextTouches;
        }

        internal static void SetPointer(bool down, Vector2 position, int touchCount)
        {
            nextMouse = down;
            nextMousePosition = position;
            nextTouches = down ? touchCount : 0;
        }

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down)
                nextKeys.Add(key);
            else
                nextKeys.Remove(key);
        }
    }
}
