// Stand-in for the Unity engine (UnityEngine): Screen, the size and orientation the host sets.
namespace UnityEngine
{
    public static class Screen
    {
        static Screen() { Reset(); }
        public static int width { get; set; }
        public static int height { get; set; }
        public static ScreenOrientation orientation { get; set; }

        internal static void Reset()
        {
            width = 1920;
            height = 1080;
            orientation = ScreenOrientation.LandscapeLeft;
        }
    }
}
