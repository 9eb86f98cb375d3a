// Stand-in for the SmartLocalization plug-in: languages and texts from Resources.Root/Localization/Language.<code>.txt (key=value lines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace SmartLocalization
{
    public class SmartCultureInfo
    {
        public string languageCode;
        public string englishName;
        public string nativeName;

        public SmartCultureInfo(string languageCode, string englishName, string nativeName)
        {
            this.languageCode = languageCode;
            this.englishName = englishName;
            this.nativeName = nativeName;
        }
    }

    public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

    public class LanguageManager
    {
        private const string Prefix = "Language.";
        private const string DefaultLanguage = "en";

        private static LanguageManager _instance;

        static LanguageManager()
        {
            EngineHost.OnReset(() => { _instance = null; DeviceCulture = null; });
        }

        public static LanguageManager Instance => _instance ??= new LanguageManager();

        // Overrides the device's two-letter language code (CultureInfo.CurrentUICulture) when set.
        public static string DeviceCulture { get; set; }

        public event ChangeLanguageEventHandler OnChangeLanguage;

        public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

        private readonly List<SmartCultureInfo> _languages = new List<SmartCultureInfo>();
        private Dictionary<string, string> _texts = new Dictionary<string, string>();

        private static string Folder => Path.Combine(Resources.Root, "Localization");

        /// <summary>
        /// Languages and texts are read here from text files on disk, while SmartLocalization loads
        /// its language files as Unity resources.
        /// </summary>
        private LanguageManager()
        {
            if (Directory.Exists(Folder))
            {
                var files = Directory.GetFiles(Folder, Prefix + "*.txt");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var file in files)
                {
                    var name = Path.GetFileNameWithoutExtension(file);
                    var code = name.Substring(Prefix.Length);
                    var texts = Read(code);
                    texts.TryGetValue("Language.Name", out var nativeName);
                    _languages.Add(new SmartCultureInfo(code, EnglishName(code), nativeName ?? code));
                }
            }
            var start = _languages.Find(l => l.languageCode == DefaultLanguage) ?? (_languages.Count > 0 ? _languages[0] : null);
            if (start != null) Load(start);
        }

        private static string EnglishName(string code)
        {
            try { return CultureInfo.GetCultureInfo(code).EnglishName; }
            catch (CultureNotFoundException) { return code; }
        }

        private static Dictionary<string, string> Read(string code)
        {
            var texts = new Dictionary<string, string>();
            foreach (var line in File.ReadAllLines(Path.Combine(Folder, Prefix + code + ".txt")))
            {
                var eq = line.IndexOf('=');
                if (eq <= 0 || line.StartsWith("#")) continue;
                texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
            }
            return texts;
        }

        private void Load(SmartCultureInfo culture)
        {
            _texts = Read(culture.languageCode);
            CurrentlyLoadedCulture = culture;
        }

        public List<SmartCultureInfo> GetSupportedLanguages() => new List<SmartCultureInfo>(_languages);

        public string GetTextValue(string key) => key != null && _texts.TryGetValue(key, out var value) ? value : null;

        public SmartCultureInfo GetDeviceCultureIfSupported()
        {
            var code = DeviceCulture ?? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            return _languages.Find(l => string.Equals(l.languageCode, code, StringComparison.OrdinalIgnoreCase));
        }

        public void ChangeLanguage(SmartCultureInfo culture) => ChangeLanguage(culture?.languageCode);

        public void ChangeLanguage(string languageCode)
        {
            var culture = _languages.Find(l => l.languageCode == languageCode);
            if (culture == null) return;
            Load(culture);
            OnChangeLanguage?.Invoke(this);
        }
    }
}
