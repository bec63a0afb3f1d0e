// Stands in for the Unity engine: UnityEngine.Input (the console's clicks, drags and keys, frame by frame).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; internal set; }
        public static bool mousePresent => true;
        public static bool touchSupported => true;
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        public static int touchCount => touchList.Length;
        public static Touch[] touches => (Touch[])touchList.Clone();

        public static Touch GetTouch(int index) => touchList[index];
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);

        /// <summary>No joystick is attached to the host, so every axis rests at 0.</summary>
        public static float GetAxisRaw(string axisName) => 0f;

        /// <summary>The host presses (true) or releases (false) a key or mouse button for the next frame.</summary>
        internal static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key))
                down.Add(key);
            else if (!pressed && held.Remove(key))
                up.Add(key);
        }

        /// <summary>The host's finger on the screen for the next frame (null lifts it).</summary>
        internal static void SetTouch(Vector2 position, TouchPhase phase)
        {
            var last = touchList.Length > 0 ? touchList[0].position : position;
            mousePosition = position;
            touchList = new[] { new Touch { position = position, deltaPosition = position - last, phase = phase, tapCount = 1 } };
        }

        /// <summary>End of a frame: presses become holds, released touches go.</summary>
        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            if (touchList.Length > 0 && (touchList[0].phase == TouchPhase.Ended || touchList[0].phase == TouchPhase.Canceled))
                touchList = new Touch[0];
            else if (touchList.Length > 0)
                touchList[0].phase = TouchPhase.Stationary;
        }
    }
}
