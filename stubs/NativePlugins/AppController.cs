// Stand-in for the native plug-ins' app controller (SA.IOSNative): the launch URL and universal link come from settings.
using System;
using SA.IOSNative.Models;
using UnityEngine;

namespace SA.IOSNative.Core
{
    public static class AppController
    {
        static AppController()
        {
            EngineHost.OnReset(() =>
            {
                LaunchUrlSetting = string.Empty;
                UniversalLinkSetting = string.Empty;
                OnOpenURL = null;
                OnContinueUserActivity = null;
            });
        }

        // The URL the app was opened with; empty means none.
        public static string LaunchUrlSetting { get; set; } = string.Empty;
        public static string UniversalLinkSetting { get; set; } = string.Empty;

        public static event Action<LaunchUrl> OnOpenURL;
        public static event Action<UniversalLink> OnContinueUserActivity;

        public static LaunchUrl LaunchUrl => new LaunchUrl(LaunchUrlSetting);
        public static UniversalLink LaunchUniversalLink => new UniversalLink(UniversalLinkSetting);

        public static void Subscribe() { }

        // The host's side: the running app is opened with a URL or resumed by a universal link.
        public static void OpenURL(string url) => OnOpenURL?.Invoke(new LaunchUrl(url));
        public static void ContinueUserActivity(string url) => OnContinueUserActivity?.Invoke(new UniversalLink(url));
    }
}

namespace SA.IOSNative.Models
{
    public class LaunchUrl
    {
        public LaunchUrl(string url) { AbsoluteUrl = url ?? string.Empty; }

        public string AbsoluteUrl { get; }
        public bool IsEmpty => AbsoluteUrl.Length == 0;
    }

    public class UniversalLink
    {
        public UniversalLink(string url) { AbsoluteUrl = url ?? string.Empty; }

        public string AbsoluteUrl { get; }
        public bool IsEmpty => AbsoluteUrl.Length == 0;
    }
}
