// Stand-in for the Unity engine's Input (UnityEngine): mouse position and buttons and keys set by the host
// through EngineHost, with down/up edges computed once per frame; no touches.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static Vector3 mousePositionField;
        /// <summary>
        /// Only mouse buttons 0 to 2 are kept here, so a higher index throws
        /// IndexOutOfRangeException in the Input getters; the engine also reports the extra mouse
        /// buttons.
        /// </summary>
        internal static readonly bool[] held = new bool[3];
        static readonly bool[] wasHeld = new bool[3], down = new bool[3], up = new bool[3];
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        static HashSet<KeyCode> keysBefore = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get { return mousePositionField; } }
        public static int touchCount { get { return 0; } }

        public static Touch GetTouch(int index) { throw new System.ArgumentException("Index out of bounds."); }

        public static bool GetMouseButton(int button) { return held[button]; }
        public static bool GetMouseButtonDown(int button) { return down[button]; }
        public static bool GetMouseButtonUp(int button) { return up[button]; }
        public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        internal static void BeginFrame()
        {
            for (int i = 0; i < held.Length; i++)
            {
                down[i] = held[i] && !wasHeld[i];
                up[i] = !held[i] && wasHeld[i];
                wasHeld[i] = held[i];
            }
            keysDown = new HashSet<KeyCode>(keysHeld);
            keysDown.ExceptWith(keysBefore);
            keysBefore = new HashSet<KeyCode>(keysHeld);
        }

        internal static void ResetState()
        {
            mousePositionField = new Vector3(0f, 0f, 0f);
            for (int i = 0; i < held.Length; i++) held[i] = wasHeld[i] = down[i] = up[i] = false;
            keysHeld.Clear();
            keysBefore.Clear();
            keysDown.Clear();
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public enum KeyCode { None = 0, Escape = 27 }
}
