// Stand-in for the native plug-ins' app controller (SA.IOSNative): the launch URL comes from a setting; the host opens no universal link.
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
                OnOpenURL = null;
            });
        }

        // The URL the app was opened with; empty means none.
        public static string LaunchUrlSetting { get; set; } = string.Empty;

        public static event Action<LaunchUrl> OnOpenURL;
        public static event Action<UniversalLink> OnContinueUserActivity { add { } remove { } }

        public static LaunchUrl LaunchUrl => new LaunchUrl(LaunchUrlSetting);
        public static UniversalLink LaunchUniversalLink => new UniversalLink(string.Empty);

        public static void Subscribe() { }

        // The host's side: the running app is opened with a URL.
        public static void OpenURL(string url) => OnOpenURL?.Invoke(new LaunchUrl(url));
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
