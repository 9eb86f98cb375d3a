// Stand-in for the Unity engine (UnityEngine): Input, fed by the host; down/up edges are taken at each frame step.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333,
        Joystick1Button0 = 350, Joystick1Button1 = 351, Joystick1Button2 = 352, Joystick1Button3 = 353
    }

    public static class Input
    {
        class Edges<T>
        {
            public readonly HashSet<T> held = new HashSet<T>();
            HashSet<T> nextDown = new HashSet<T>(), nextUp = new HashSet<T>();
            public HashSet<T> down = new HashSet<T>(), up = new HashSet<T>();
            public void Set(T k, bool pressed)
            {
                if (pressed && held.Add(k)) nextDown.Add(k);
                else if (!pressed && held.Remove(k)) nextUp.Add(k);
            }
            public void Frame() { down = nextDown; up = nextUp; nextDown = new HashSet<T>(); nextUp = new HashSet<T>(); }
            public void Clear() { held.Clear(); nextDown.Clear(); nextUp.Clear(); down.Clear(); up.Clear(); }
        }

        static readonly Edges<string> buttons = new Edges<string>();
        static readonly Edges<KeyCode> keys = new Edges<KeyCode>();
        static readonly Edges<int> mouse = new Edges<int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static string[] joystickNames { get; set; } = new string[0];

        public static void SetButton(string buttonName, bool pressed) { buttons.Set(buttonName, pressed); }
        public static void SetKey(KeyCode key, bool pressed) { keys.Set(key, pressed); }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        /// <summary>
        /// An unknown button name gives false here, while Unity throws an ArgumentException for a
        /// button that is not set up in the input settings.
        /// </summary>
        public static bool GetButton(string buttonName) { return buttons.held.Contains(buttonName); }
        public static bool GetButtonDown(string buttonName) { return buttons.down.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return buttons.up.Contains(buttonName); }
        public static bool GetKey(KeyCode key) { return keys.held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keys.down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return keys.up.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return mouse.down.Contains(button); }
        /// <summary>
        /// The raw value that was set is returned unchanged, while Unity smooths GetAxis by
        /// sensitivity and gravity so that it ramps towards the input.
        /// </summary>
        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }
        /// <summary>
        /// An axis that was never set gives 0 here, while Unity throws for an axis that is not set
        /// up.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            float v;
            return axes.TryGetValue(axisName, out v) ? v : 0f;
        }
        public static string[] GetJoystickNames() { return (string[])joystickNames.Clone(); }

        internal static void Frame() { buttons.Frame(); keys.Frame(); mouse.Frame(); }
        internal static void Reset()
        {
            buttons.Clear(); keys.Clear(); mouse.Clear(); axes.Clear();
            joystickNames = new string[0];
        }
    }
}
