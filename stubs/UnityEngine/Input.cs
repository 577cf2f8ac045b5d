// Stand-in for UnityEngine.Input: key, mouse and axis state that the start and the tests set between frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Input
    {
        static HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        static Dictionary<KeyCode, int> s_keyDownFrame = new Dictionary<KeyCode, int>();
        static Dictionary<KeyCode, int> s_keyUpFrame = new Dictionary<KeyCode, int>();
        static List<KeyCode> s_keyRelease = new List<KeyCode>();
        static HashSet<int> s_buttons = new HashSet<int>();
        static Dictionary<int, int> s_buttonDownFrame = new Dictionary<int, int>();
        static Dictionary<int, int> s_buttonUpFrame = new Dictionary<int, int>();
        static Dictionary<string, float> s_axes = new Dictionary<string, float>();

        /// <summary>
        /// Settable here so tests can place the pointer; in Unity mousePosition is read-only and
        /// follows the real pointer.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key)
        {
            return s_keys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            int f;
            return s_keyDownFrame.TryGetValue(key, out f) && f == Time.frameCount;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            int f;
            return s_keyUpFrame.TryGetValue(key, out f) && f == Time.frameCount;
        }

        public static bool GetMouseButton(int button)
        {
            return s_buttons.Contains(button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            int f;
            return s_buttonDownFrame.TryGetValue(button, out f) && f == Time.frameCount;
        }

        public static bool GetMouseButtonUp(int button)
        {
            int f;
            return s_buttonUpFrame.TryGetValue(button, out f) && f == Time.frameCount;
        }

        /// <summary>
        /// An axis that was never set gives 0 here, and a set value comes back unchanged; Unity
        /// throws an ArgumentException for an axis that is not set up and smooths the values it
        /// returns.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float v;
            return axisName != null && s_axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        // Holds a key down (GetKeyDown on the first frame) or releases it (GetKeyUp on the next frame).
        public static void SetKey(KeyCode key, bool down)
        {
            if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6)   // as in Unity, the mouse buttons' key codes
                SetMouseButton(key - KeyCode.Mouse0, down);
            if (down)
            {
                if (s_keys.Add(key))
                    s_keyDownFrame[key] = Time.frameCount;
            }
            else if (s_keys.Remove(key))
                s_keyUpFrame[key] = Time.frameCount;
        }

        // Down for the next frame, released after it.
        public static void PressKey(KeyCode key)
        {
            SetKey(key, true);
            s_keyRelease.Add(key);
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (down)
            {
                if (s_buttons.Add(button))
                    s_buttonDownFrame[button] = Time.frameCount;
            }
            else if (s_buttons.Remove(button))
                s_buttonUpFrame[button] = Time.frameCount;
        }

        public static void SetAxis(string axisName, float value)
        {
            s_axes[axisName] = value;
        }

        // Called by the player loop after each frame.
        internal static void EndFrame()
        {
            if (s_keyRelease.Count == 0)
                return;
            KeyCode[] keys = s_keyRelease.ToArray();
            s_keyRelease.Clear();
            foreach (KeyCode k in keys)
                SetKey(k, false);
        }

        internal static void ResetState()
        {
            s_keys.Clear();
            s_keyDownFrame.Clear();
            s_keyUpFrame.Clear();
            s_keyRelease.Clear();
            s_buttons.Clear();
            s_buttonDownFrame.Clear();
            s_buttonUpFrame.Clear();
            s_axes.Clear();
            mousePosition = new Vector3(0f, 0f, 0f);
        }
    }
}
