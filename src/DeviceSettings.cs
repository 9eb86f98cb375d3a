using UnityEngine;

public static class DeviceSettings
{
    public static bool RunningOnTV
    {
        get { return Application.platform == RuntimePlatform.tvOS; }
    }

    /// <summary>
    /// An iPhone whose screen is more than twice as long as it is wide, e.g. 2436x1125.
    /// </summary>
    public static bool IsIphoneX
    {
        get
        {
            return Application.platform == RuntimePlatform.IPhonePlayer &&
                   Mathf.Max(Screen.width, Screen.height) > 2f * Mathf.Min(Screen.width, Screen.height);
        }
    }
}
