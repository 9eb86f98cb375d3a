using UnityEngine;

/// <summary>
/// The player's options: read from GameDataController at Awake, written by SaveSettings. Volumes run
/// 0 to 5 and index AudioController's volume tables.
/// </summary>
public class SettingsController : MonoBehaviour
{
    private const string HapticsKey = "SetHaptics";
    private const string GhostKey = "SetGhost";
    private const string MusicVolumeKey = "SetMusic";
    private const string EffectsVolumeKey = "SetEffects";
    private const string LocaleKey = "SetLocale";
    public const int MaxVolume = 5;

    public static SettingsController Instance { get; private set; }

    public bool Haptics { get; set; }
    public bool Ghost { get; set; }
    public int MusicVolume { get; set; }
    public int EffectsVolume { get; set; }

    /// <summary>
    /// Index into the supported languages; -1 until one is chosen.
    /// </summary>
    public int Locale { get; set; }

    /// <summary>
    /// Whether the Facebook and Twitter apps are on the device; otherwise their pages open in the
    /// browser.
    /// </summary>
    public bool FbExists;
    public bool TwitterExists;

    void Awake()
    {
        Instance = this;
        Haptics = Load(HapticsKey, true);
        Ghost = Load(GhostKey, true);
        MusicVolume = Mathf.Clamp(Load(MusicVolumeKey, MaxVolume), 0, MaxVolume);
        EffectsVolume = Mathf.Clamp(Load(EffectsVolumeKey, MaxVolume), 0, MaxVolume);
        Locale = Load(LocaleKey, -1);
    }

    /// <summary>
    /// AudioController finds its mixer in its own Awake, so the volumes are applied here.
    /// </summary>
    void Start()
    {
        if (AudioController.Instance == null) return;
        AudioController.Instance.SetMusicVolume(MusicVolume);
        AudioController.Instance.SetSFXVolume(EffectsVolume);
    }

    public void SaveSettings()
    {
        GameDataController.Save(Haptics, HapticsKey);
        GameDataController.Save(Ghost, GhostKey);
        GameDataController.Save(MusicVolume, MusicVolumeKey);
        GameDataController.Save(EffectsVolume, EffectsVolumeKey);
        GameDataController.Save(Locale, LocaleKey);
    }

    private static T Load<T>(string key, T fallback)
    {
        return GameDataController.Exists(key) ? GameDataController.Load<T>(key) : fallback;
    }
}
