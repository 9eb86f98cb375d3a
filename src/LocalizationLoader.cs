using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Texts of the current SmartLocalization language. A key the language lacks shows as the key
/// itself.
/// </summary>
public class LocalizationLoader : MonoBehaviour
{
    [System.Serializable]
    public class LanguageFont
    {
        public string LanguageCode;
        public Font Font;
    }

    public static LocalizationLoader Instance { get; private set; }

    /// <summary>
    /// TextMeshes take the font listed for the current language, or DefaultFont when none is.
    /// </summary>
    public Font DefaultFont;
    public List<LanguageFont> Fonts = new List<LanguageFont>();

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Line breaks are kept only when multiline; otherwise they become spaces, e.g. for a share
    /// message or a header.
    /// </summary>
    public string GetText(string key, bool multiline = false)
    {
        var text = LanguageManager.Instance.GetTextValue(key) ?? key;
        return multiline ? text : text.Replace("\r", string.Empty).Replace('\n', ' ');
    }

    public void SetText(Text text, string key)
    {
        text.text = GetText(key, true);
    }

    public void SetText(TextMesh textMesh, string key)
    {
        textMesh.text = GetText(key, true);
        SetTextFont(textMesh);
    }

    public void SetTextFont(TextMesh textMesh)
    {
        var culture = LanguageManager.Instance.CurrentlyLoadedCulture;
        var entry = culture == null ? null : Fonts.Find(x => x.LanguageCode == culture.languageCode);
        var font = entry != null && entry.Font != null ? entry.Font : DefaultFont;
        if (font != null)
            textMesh.font = font;
    }
}
