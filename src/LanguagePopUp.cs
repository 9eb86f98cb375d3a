/*
 * On Start, clones the template button once for each supported language. Each clone gets its flag,
 * its click handler and the current selection, and all of them are registered as panel input
 * targets. ButtonChange applies a language by its index and moves the selection.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LanguagePopUp : MonoBehaviour
{
    [System.Serializable]
    public class LanguageDetails
    {
        public string Locale;
        public Sprite Flag;
    }

    public LanguageButton LocaleButton;

    public List<LanguageDetails> FlagDetails;

    private List<LanguageButton> _buttons;
    private MenuPanel _panel;

    private void Start()
    {
        var languages = LanguageManager.Instance.GetSupportedLanguages();

        _buttons = new List<LanguageButton>(languages.Count);

        // The parent stays hidden while clones are added, and is shown only after the template
        // itself is hidden.
        LocaleButton.transform.parent.gameObject.SetActive(false);

        _panel = GetComponent<MenuPanel>();
        // There is one input slot per language, plus a final slot for the close action.
        _panel.Inputs.InObjects = new GameObject[languages.Count + 1];

        for (var i = 0; i < languages.Count; i++)
        {
            var cultureInfo = languages[i];
            var cloneGameObject = Instantiate(LocaleButton.gameObject, LocaleButton.transform.parent);
            var languageButton = cloneGameObject.GetComponent<LanguageButton>();

            // A per-iteration copy, because the lambda would otherwise capture the shared loop
            // variable and every button would pass the final value of i.
            var iClone = i;

            Sprite img = null;

            for (var k = 0; k < FlagDetails.Count; k++)
            {
                // The first entry whose Locale equals the language code supplies the flag. No
                // match leaves the image null, so it is hidden.
                if (!FlagDetails[k].Locale.Equals(cultureInfo.languageCode))
                {
                    continue;
                }
                
                img = FlagDetails[k].Flag;
                break;
            }
            
            languageButton.GetComponent<Button>().onClick.AddListener(() => ButtonChange(iClone));
            // SettingsController.Instance.Locale is compared as an index into the
            // supported-languages list.
            languageButton.SetTextAndSelection(cultureInfo.nativeName, img, i == SettingsController.Instance.Locale);

            _buttons.Add(languageButton);

            _panel.Inputs.InObjects[i] = languageButton.gameObject;
        }

        _panel.Inputs.InObjects[_panel.Inputs.InObjects.Length - 1] = _panel.Inputs.CloseAction.gameObject;

        LocaleButton.gameObject.SetActive(false);
        LocaleButton.transform.parent.gameObject.SetActive(true);

        _panel.Activate();
    }

    /// <summary>
    /// The locale is the button's index in the supported list. Only that button becomes selected
    /// and non-interactable.
    /// </summary>
    public void ButtonChange(int locale)
    {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Button);
        FindObjectOfType<SettingsUI>().SetNewLanguage(locale);

        for (var i = 0; i < _buttons.Count; i++)
        {
            _buttons[i].SetSelected(i == locale);
        }
    }
}
