// Stand-in for the Unity engine (UnityEngine): RemoteSettings, key=value lines of Resources.Root/RemoteSettings.txt read on the first Step after a subscription to Updated (or at the first Get*), then Updated raised once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        static UpdatedEventHandler _updated;
        static Dictionary<string, string> _values;
        static bool _raiseScheduled;

        static RemoteSettings()
        {
            EngineHost.OnReset(() => { _updated = null; _values = null; _raiseScheduled = false; });
        }

        public static event UpdatedEventHandler Updated
        {
            add
            {
                _updated += value;
                // Only the first subscription since a reset posts the load and raise, so Updated
                // fires once, where Unity can raise it again whenever settings are fetched anew.
                if (_raiseScheduled) return;
                _raiseScheduled = true;
                EngineHost.Post(() =>
                {
                    Load();
                    var h = _updated;
                    if (h != null) h();
                });
            }
            remove { _updated -= value; }
        }

        static Dictionary<string, string> Load()
        {
            if (_values != null) return _values;
            _values = new Dictionary<string, string>();
            var path = Resources.Root == null ? null : Path.Combine(Resources.Root, "RemoteSettings.txt");
            if (path == null || !File.Exists(path)) return _values;
            foreach (var line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                // A line with no '=', with '=' as its first character, or starting with '#' after
                // leading spaces is skipped, and a repeated key keeps its last value.
                if (eq <= 0 || line.TrimStart().StartsWith("#")) continue;
                _values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return _values;
        }

        static bool TryGet(string key, out string value) { return Load().TryGetValue(key, out value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string s; int v;
            return TryGet(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string s; float v;
            return TryGet(key, out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            string s; bool v;
            if (!TryGet(key, out s)) return defaultValue;
            if (bool.TryParse(s, out v)) return v;
            return s == "1" ? true : s == "0" ? false : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string s;
            return TryGet(key, out s) ? s : defaultValue;
        }

        public static string[] GetKeys() { return new List<string>(Load().Keys).ToArray(); }
    }
}
