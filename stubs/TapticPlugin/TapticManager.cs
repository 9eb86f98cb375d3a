// Stand-in for the TapticPlugin (device haptics): the device supports haptics; the feedback asked for does nothing here.

namespace TapticPlugin
{
    public enum ImpactFeedback { Light, Medium, Heavy, Midium = Medium }

    public enum NotificationFeedback { Success, Warning, Error }

    public static class TapticManager
    {
        public static bool IsSupport() => true;

        public static void Impact(ImpactFeedback feedback) { }

        public static void Notification(NotificationFeedback feedback) { }
    }
}
