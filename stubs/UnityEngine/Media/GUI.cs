// Stand-in for the Unity engine (UnityEngine): GUI, GUIStyle, GUIStyleState; GUI.Label records the labels of the latest frame in GUI.Labels.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public static readonly List<string> Labels = new List<string>();
        static int _frame = -1;

        static GUI()
        {
            EngineHost.OnReset(() => { Labels.Clear(); _frame = -1; });
        }

        public static void Label(Rect position, string text) { Label(position, text, null); }
        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (_frame != Time.frameCount) { Labels.Clear(); _frame = Time.frameCount; }
            Labels.Add(text);
        }
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }
}
