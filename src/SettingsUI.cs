using SA.Common.Pattern;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class SettingsUI : MonoBehaviour
{
    public Text CloudHeaderText;

    public Text MusicValue;
    public Text EffectsValue;

    public GameObject CloudTick;
    public GameObject HapticsTick;
    public GameObject GhostTick;

    public GameObject GoogleSavedGamesButton;
    public GameObject RestorePurchases;

    public GameObject Socials;
    private LanguageManager _languageManager;

    void Start()
    {
        _languageManager = LanguageManager.Instance;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus) return;
    }

    void OnEnable()
    {
        if (SettingsController.Instance == null) return;

        if (GoogleSavedGamesButton != null)
        {
            if (!DeviceSettings.RunningOnTV)
            {
                GoogleSavedGamesButton.SetActive(true);
            }
            else
            {
                GoogleSavedGamesButton.transform.parent.gameObject.SetActive(false);
            }

        }
        var tempText = string.Empty;
        for (var i = 0; i < SettingsController.Instance.MusicVolume; i++)
            tempText += "I";
        MusicValue.text = tempText;
        tempText = string.Empty;
        for (var i = 0; i < SettingsController.Instance.EffectsVolume; i++)
            tempText += "I";
        EffectsValue.text = tempText;

        if (HapticsTick != null)
        {
            if (TapticPlugin.TapticManager.IsSupport())
            {
                HapticsTick.transform.parent.gameObject.SetActive(true);
                HapticsTick.SetActive(SettingsController.Instance.Haptics);
            }
            else
            {
                HapticsTick.transform.parent.gameObject.SetActive(false);
            }
        }
        if (CloudTick != null)
        {
            CloudHeaderText.text = LocalizationLoader.Instance.GetText("Locale.SavedGames");
            CloudTick.SetActive(false);
            Socials.SetActive(!DeviceSettings.RunningOnTV);
            RestorePurchases.SetActive(!DeviceSettings.RunningOnTV);
        }
        if (GhostTick != null) GhostTick.SetActive(SettingsController.Instance.Ghost);
    }

    void OnDisable()
    {
        if (SettingsController.Instance != null) SettingsController.Instance.SaveSettings();
    }

    public void ButtonCredits()
    {
        MenuPopUpContainer.Instance.OpenCredits();
    }

    public void SetMusicValue()
    {
        SettingsController.Instance.MusicVolume++;
        if (SettingsController.Instance.MusicVolume > SettingsController.MaxVolume)
        {
            SettingsController.Instance.MusicVolume = 0;
        }
        var tempText = string.Empty;
        for (var i = 0; i < SettingsController.Instance.MusicVolume; i++)
            tempText += "I";

        MusicValue.text = tempText;
        AudioController.Instance.SetMusicVolume(SettingsController.Instance.MusicVolume);
        AudioController.Instance.Play(AudioTag.AudioTagEffect.ButtonSmall);
        if (SettingsController.Instance.Haptics) TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Medium);
    }

    public void SetEffectsValue()
    {
        SettingsController.Instance.EffectsVolume++;
        if (SettingsController.Instance.EffectsVolume > SettingsController.MaxVolume)
        {
            SettingsController.Instance.EffectsVolume = 0;
        }
        var tempText = string.Empty;
        for (var i = 0; i < SettingsController.Instance.EffectsVolume; i++)
            tempText += "I";

        EffectsValue.text = tempText;
        AudioController.Instance.SetSFXVolume(SettingsController.Instance.EffectsVolume);
        if (SettingsController.Instance.EffectsVolume > 0)
            AudioController.Instance.Play(AudioTag.AudioTagEffect.Button);
        if (SettingsController.Instance.Haptics) TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Medium);

    }

    public void LanguageButton()
    {
        MenuPopUpContainer.Instance.OpenLanguagePopUp();
    }

    public void SetNewLanguage(int locale)
    {
        var supported = _languageManager.GetSupportedLanguages();
        if (locale > supported.Count - 1) return;
        SettingsController.Instance.Locale = locale;
        _languageManager.ChangeLanguage(supported[locale]);
        SettingsController.Instance.SaveSettings();
        if (SettingsController.Instance.Haptics) TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Medium);
    }

    public void SetICloud()
    {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.ButtonSmall);
#if !UNITY_EDITOR
        OpenSavedGames();
#endif
    }

    public void SetGhost()
    {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.ButtonSmall);
        var ghost = SettingsController.Instance.Ghost;
        GhostTick.SetActive(!ghost);
        SettingsController.Instance.Ghost = !ghost;
        if (SettingsController.Instance.Haptics) TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Medium);
    }

    public void SetHaptics()
    {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.ButtonSmall);
        var haptics = SettingsController.Instance.Haptics;
        HapticsTick.SetActive(!haptics);
        SettingsController.Instance.Haptics = !haptics;
        if (!haptics) TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Medium);
    }

    public void OpenSavedGames()
    {
        GooglePlaySavedGamesManager.Instance.ShowSavedGamesUI("Saved Games", 1, true, true);
    }

    public void RestorePurhcases()
    {
        UnityIAPManager.Instance.RestorePurchases();
    }

    public void TwitterButton()
    {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Coin);
        if (SettingsController.Instance.Haptics) TapticPlugin.TapticManager.Notification(TapticPlugin.NotificationFeedback.Success);
        OpenURL();
    }

    public void FacebookButton()
    {
        if (SettingsController.Instance.Haptics) TapticPlugin.TapticManager.Notification(TapticPlugin.NotificationFeedback.Success);
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Coin);
        OpenURL(true);
    }

    public void SoundCloud()
    {
        Application.OpenURL("https://soundcloud.com/example-composer/");
    }

    private void OpenURL(bool facebook = false)
    {
        if (facebook)
        {
            if (SettingsController.Instance.FbExists)
            {
                Debug.Log("opening fb app");
                Application.OpenURL("fb://page/000000000000000");
            }
            else
            {
                Debug.Log("opening fb in browser");
                Application.OpenURL("http://www.facebook.com/examplestudio");
            }
        }
        else
        {
            if (SettingsController.Instance.TwitterExists)
            {
                Debug.Log("opening twitter app");
                Application.OpenURL("twitter://user?screen_name=ExampleStudio");
            }
            else
            {
                Debug.Log("opening twitter in browser");
                Application.OpenURL("https://twitter.com/ExampleStudio");
            }
        }
    }
}
