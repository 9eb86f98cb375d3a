// Stand-in for Unity Analytics (UnityEngine.Analytics): CustomEvent recorded in Analytics.Recorded and logged to stderr.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> Recorded = new List<KeyValuePair<string, IDictionary<string, object>>>();

        static Analytics()
        {
            EngineHost.OnReset(() => Recorded.Clear());
        }

        public static AnalyticsResult CustomEvent(string customEventName) { return CustomEvent(customEventName, null); }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var copy = eventData == null ? null : new Dictionary<string, object>(eventData);
            Recorded.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, copy));
            Console.Error.WriteLine("[Analytics] " + customEventName + (copy == null ? "" : " {" + string.Join(", ", copy.Select(kv => kv.Key + "=" + kv.Value)) + "}"));
            return AnalyticsResult.Ok;
        }
    }
}
