/*
 * Localizes child texts whose object names start with a given prefix, using the object name as the
 * text key. Instances that are not popups also choose the language on first run and refresh their
 * texts whenever the language changes.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class MenuLocalization : MonoBehaviour {

    public string StartsWithString;
    public bool IsPopUp = true;
	// Use this for initialization
	void Start () {
        // Popups localize only once at start and do not subscribe to language changes.
        if (IsPopUp)
        {
            UpdateTexts();
            return;
        }
        var sLanguages = LanguageManager.Instance.GetSupportedLanguages();

        // A negative Locale means no choice is stored yet: the device language is used if
        // supported, else English, and index 2 if neither is found.
        if (SettingsController.Instance.Locale< 0) {
            var supportedLanguagesIndex = 2;
            var systemLanguage = LanguageManager.Instance.GetDeviceCultureIfSupported();
            if(systemLanguage != null) {
                supportedLanguagesIndex = sLanguages.FindIndex(x => x.languageCode.Equals(systemLanguage.languageCode));
            } else {
                supportedLanguagesIndex = sLanguages.FindIndex(x => x.languageCode.Equals("en")); ;
            }
            if (supportedLanguagesIndex < 0 || supportedLanguagesIndex > sLanguages.Count -1) {
                supportedLanguagesIndex = 2;
            }
            SettingsController.Instance.Locale = supportedLanguagesIndex;
        }

        // Guards against a stored index beyond the supported list.
        if (sLanguages.Count > SettingsController.Instance.Locale)
        {
            LanguageManager.Instance.ChangeLanguage(sLanguages[SettingsController.Instance.Locale]);
        }
        UpdateTexts();
        LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
    }
	
	void OnDestroy () {
        LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
	}

	void OnLanguageChanged(LanguageManager languagemanager)
	{
        UpdateTexts();
	}

    private void UpdateTexts()
    {
        // Inactive children are included, so hidden panels already carry localized text when they
        // are shown.
        Text[] texts = GetComponentsInChildren<Text>(true);
        foreach (Text t in texts)
        {
            if (t.gameObject.name.StartsWith(StartsWithString))
            {
                LocalizationLoader.Instance.SetText(t, t.gameObject.name);
            }
        }

        TextMesh[] textMeshes = GetComponentsInChildren<TextMesh>(true);
        foreach (TextMesh tm in textMeshes)
        {
            if (tm.gameObject.name.StartsWith(StartsWithString))
            {
                LocalizationLoader.Instance.SetText(tm, tm.gameObject.name);
            }
            else
            {
                // Text meshes without the prefix keep their text but still pass through
                // SetTextFont.
                LocalizationLoader.Instance.SetTextFont(tm);
            }
        }
    }
}
