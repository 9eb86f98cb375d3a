using UnityEngine;

/// <summary>
/// Times are split into whole hundredths, so 12.349 shows as 00:12.34, as TrackController truncates
/// lap times. Each part is 0 to 99, as ChallengeUi indexes a 100-entry table with it.
/// </summary>
public static class Utils
{
    public static string FormatTime(float seconds)
    {
        return string.Format("{0:00}:{1:00}.{2:00}", Minutes(seconds), Seconds(seconds), Millis(seconds));
    }

    public static int Minutes(float seconds)
    {
        return Mathf.Min(Hundredths(seconds) / 6000, 99);
    }

    public static int Seconds(float seconds)
    {
        return Hundredths(seconds) / 100 % 60;
    }

    public static int Millis(float seconds)
    {
        return Hundredths(seconds) % 100;
    }

    /// <summary>
    /// Whole minutes and seconds left, rounded up so a running timer never reads 0:00: 239.5 gives
    /// 4:00.
    /// </summary>
    public static string FormatMinutesLeft(float seconds)
    {
        var left = Mathf.Max(0, Mathf.CeilToInt(seconds));
        return string.Format("{0}:{1:00}", left / 60, left % 60);
    }

    /// <summary>
    /// The small bias keeps a value such as 0.29, stored as 0.28999, at 29 hundredths.
    /// </summary>
    private static int Hundredths(float seconds)
    {
        return Mathf.Max(0, Mathf.FloorToInt(seconds * 100f + 0.001f));
    }
}
