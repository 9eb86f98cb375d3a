// Stand-in for the Unity engine (UnityEngine): Application, the platform and app settings the host sets.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, tvOS = 31
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        static Application() { Reset(); }
        static string _persistentDataPath;

        public static RuntimePlatform platform { get; set; }
        public static bool isEditor { get; set; }
        public static NetworkReachability internetReachability { get; set; }
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(_persistentDataPath); return _persistentDataPath; }
            set { _persistentDataPath = value; }
        }

        /// <summary>
        /// Only prints the URL; Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
        public static void Quit()
        {
            // Only raises the host's flag; Unity shuts the player down.
            EngineHost.QuitRequested = true;
            Console.WriteLine("Application.Quit");
        }

        internal static void Reset()
        {
            platform = RuntimePlatform.Android;
            isEditor = false;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            _persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
        }
    }
}
