// Stand-in for Unity Analytics (UnityEngine.Analytics): CustomEvent logged to stderr.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName) { return CustomEvent(customEventName, null); }
        /// <summary>
        /// The event is only written to standard error, and Ok is returned for every call, while
        /// Unity Analytics sends the event and can report other results.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Console.Error.WriteLine("[Analytics] " + customEventName + (eventData == null ? "" : " {" + string.Join(", ", eventData.Select(kv => kv.Key + "=" + kv.Value)) + "}"));
            return AnalyticsResult.Ok;
        }
    }
}
