// Stand-in for the TapticPlugin (device haptics): the last feedback asked for is recorded, nothing else.
using System;
using UnityEngine;

namespace TapticPlugin
{
    public enum ImpactFeedback { Light, Medium, Heavy, Midium = Medium }

    public enum NotificationFeedback { Success, Warning, Error }

    public static class TapticManager
    {
        static TapticManager()
        {
            EngineHost.OnReset(() => { Last = null; Supported = true; });
        }

        public static bool Supported { get; set; } = true;

        // An ImpactFeedback or NotificationFeedback value; null before any.
        public static Enum Last { get; private set; }

        public static bool IsSupport() => Supported;

        public static void Impact(ImpactFeedback feedback) { Last = feedback; }

        public static void Notification(NotificationFeedback feedback) { Last = feedback; }
    }
}
