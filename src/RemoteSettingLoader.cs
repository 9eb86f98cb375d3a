/*
 * Keeps tuning values in static properties that the rest of the game reads. Awake sets the
 * built-in defaults and subscribes to the RemoteSettings update event. Each update reads the
 * server values with those defaults as fallback. It then lowers a stored ad count that is above
 * the new limit and raises the saved reset count. Finally it sends every "Track…" setting to the
 * matching scene's target times.
 */
using UnityEngine;

public class RemoteSettingLoader : MonoBehaviour
{
    private const int DefaultAdCounter = 7;
    private const int DefaultCarPopUpRetryCounter = 10;
    private const int DefaultCarPopUpRetryGap = 1;
    private const int DefaultAdCounterIncreaseAtStart = 0;
    private const bool DefaultGhostShareEnabled = true;
    private const bool DefaultNoInternetPopupEnabled = true;
    private const int DefaultNoInternetPopupTrack = 5;
    private const float DefaultNoAdTimer = 240f;

    public static int AdCounter { get; private set; }
    public static float NoAdTimer { get; private set; }
    public static int CarPopUpRetryCounter { get; private set; }
    public static int CarPopUpRetryGap { get; private set; }
    public static int AdCounterIncreaseAtStart { get; private set; }
    public static bool GhostShareEnabled { get; private set; }
    public static bool NoInternetPopupEnabled { get; private set; }
    public static int NoInternetPopupTrack { get; private set; }

    void Awake()
    {
        AdCounter = DefaultAdCounter;
        NoAdTimer = DefaultNoAdTimer;
        CarPopUpRetryCounter = DefaultCarPopUpRetryCounter;
        CarPopUpRetryGap = DefaultCarPopUpRetryGap;
        AdCounterIncreaseAtStart = DefaultAdCounterIncreaseAtStart;
        GhostShareEnabled = DefaultGhostShareEnabled;
        NoInternetPopupEnabled = DefaultNoInternetPopupEnabled;
        NoInternetPopupTrack = DefaultNoInternetPopupTrack;
        RemoteSettings.Updated += new RemoteSettings.UpdatedEventHandler(HandleRemoteUpdate);
    }

    /// <summary>
    /// Keys missing on the server fall back to the constant defaults, except NoAdTimer, which keeps
    /// its current value.
    /// </summary>
    static void HandleRemoteUpdate()
    {
        AdCounter = RemoteSettings.GetInt("AdCounter", DefaultAdCounter);
        NoAdTimer = RemoteSettings.GetFloat("NoAdTimer", NoAdTimer);
        CarPopUpRetryCounter = RemoteSettings.GetInt("CarPopUpRetryCounter", DefaultCarPopUpRetryCounter);
        CarPopUpRetryGap = RemoteSettings.GetInt("CarPopUpRetryGap", DefaultCarPopUpRetryGap);
        AdCounterIncreaseAtStart = RemoteSettings.GetInt("AdCounterIncreaseAtStart", DefaultAdCounterIncreaseAtStart);
        GhostShareEnabled = RemoteSettings.GetBool("GhostShareEnabled", DefaultGhostShareEnabled);
        NoInternetPopupEnabled = RemoteSettings.GetBool("NoInternetPopUp", DefaultNoInternetPopupEnabled);
        NoInternetPopupTrack = RemoteSettings.GetInt("NoInternetTrackCount", DefaultNoInternetPopupTrack);

        // A stored count above AdCounter + AdCounterIncreaseAtStart is lowered to that limit and
        // written back. With 7 + 0, a stored 12 becomes 7. A missing or lower count is not saved.
        int initialAdCounter = GameDataController.Exists("ISShownCount") ? GameDataController.Load<int>("ISShownCount") : AdCounter + AdCounterIncreaseAtStart;
        if (initialAdCounter > AdCounter + AdCounterIncreaseAtStart)
        {
            initialAdCounter = AdCounter + AdCounterIncreaseAtStart;
            GameDataController.Save(initialAdCounter,"ISShownCount");
        }
        if (SaveGame.Instance.AdResets > 0)
        {
            int count = GameDataController.Exists("CarPopUpShowCounter") ? GameDataController.Load<int>("CarPopUpShowCounter") : 1;
            // AdResets is raised to at least count × CarPopUpRetryCounter − 5 but never lowered.
            // With count 1 and retry counter 10, this gives at least 5.
            SaveGame.Instance.AdResets = Mathf.Max(SaveGame.Instance.AdResets, (count * CarPopUpRetryCounter) - 5);
        }
        // Without a scene loader the track times are skipped, while the values above are still
        // applied.
        if (SceneLoader.Instance == null) return;

        // Each key beginning with "Track" is treated as a scene name; keys with no matching scene
        // are skipped.
        foreach (string key in RemoteSettings.GetKeys())
        {
            if (!key.StartsWith("Track"))
                continue;
            var scene = SceneLoader.Instance.GetScene(key);
            if (scene == null)
                continue;
            ParseTimes(RemoteSettings.GetString(key), scene);
        }
    }
    /// <summary>
    /// Expects exactly three semicolon-separated numbers; any other shape leaves the targets
    /// unchanged.
    /// </summary>
    static void ParseTimes(string data, SceneDetails sd)
    {
        if (string.IsNullOrEmpty(data)) return;
        if (!data.Contains(";")) return;
        var split = data.Split(';');
        if (split.Length != 3) return;
        float[] times = new float[3];
        for (int i = 0; i < times.Length; i++)
        {
            // Parsed with the invariant culture, so "9.5" reads the same on every device.
            times[i] = System.Convert.ToSingle(split[i], System.Globalization.CultureInfo.InvariantCulture);
        }
        // Only positive values replace a target, so "30;0;50" sets Target1 to 30 and Target3 to 50
        // and keeps Target2.
        sd.Target1 = times[0] > 0 ? times[0] : sd.Target1;
        sd.Target2 = times[1] > 0 ? times[1] : sd.Target2;
        sd.Target3 = times[2] > 0 ? times[2] : sd.Target3;
    }
}
