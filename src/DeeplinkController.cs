/*
 * Turns deep links and universal links into ghost downloads. Awake subscribes to the app
 * controller's URL events and, two seconds later, checks the URL the app was launched with. Every
 * path goes through LoadGhostFromUrl, which reads the "f" query parameter. If "f" is present, it
 * forces landscape, sends the UI back to the menu, asks GhostNetwork for the ghost and logs an
 * analytics event.
 */
using SA.IOSNative.Core;
using SA.IOSNative.Models;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using UnityEngine;

public class DeeplinkController : MonoBehaviour
{
	bool EnableTesting = false;

	void Awake()
	{
		AppController.Subscribe();

		AppController.OnOpenURL += OnOpenUrl;
		AppController.OnContinueUserActivity += OnContinueUserActivity;

		// The launch URL is checked on a delay rather than in Awake, using Invoke by method name.
		Invoke("TryDetectURL", 2);
	}

	private void TryDetectURL()
	{
		var launchUrl = AppController.LaunchUrl;
		// The launch URL is tried first; the universal link is read only when that is empty.
		if(!launchUrl.IsEmpty)
		{
			LoadGhostFromUrl(launchUrl.AbsoluteUrl);
		}
		else {
			var launchLink = AppController.LaunchUniversalLink;
			if (!launchLink.IsEmpty)
			{
				LoadGhostFromUrl(launchLink.AbsoluteUrl);
			}
		}
	}

    private static void LoadGhostFromUrl(string url)
	{
		var pars = ParseQueryString(url);

		var ghostURL = pars.Get("f");
		// Links without a non-empty "f" parameter are ignored.
		if(!string.IsNullOrEmpty(ghostURL))
		{
			if(Screen.orientation != ScreenOrientation.LandscapeLeft && Screen.orientation != ScreenOrientation.LandscapeRight)
				Screen.orientation = ScreenOrientation.LandscapeLeft;

            // just to empty UI between any kind of scene
            if (UIController.Instance != null) UIController.Instance.ButtonToMenu();

			GhostNetwork.Instance.GetGhost(ghostURL);
			
			if(CustomAnalytics.Instance != null)
				CustomAnalytics.Instance.CustomEvent(CustomAnalytics.DeepLinkOpen, null);
		}
	}

	private static void OnOpenUrl(LaunchUrl url)
	{
		LoadGhostFromUrl(url.AbsoluteUrl);
	}

	private static void OnContinueUserActivity(UniversalLink link)
	{
		LoadGhostFromUrl(link.AbsoluteUrl);
	}


	private void OnDestroy() {
        // The handlers are static, so they have to be unsubscribed by hand or they keep firing
        // after this object is destroyed.
        AppController.OnOpenURL -= OnOpenUrl;
        AppController.OnContinueUserActivity -= OnContinueUserActivity;
	}

    /// <summary>
    /// With no '?', the whole string is parsed. Values are not URL-decoded. For "host?f=abc&amp;b",
    /// f is "abc" and b is empty. A pair with two '=' signs, as in "a=b=c", splits into three parts
    /// and gives a with an empty value.
    /// </summary>
    private static NameValueCollection ParseQueryString(string s)
	{
        NameValueCollection nvc = new NameValueCollection();

        if (s.Contains("?")) {
			s = s.Substring(s.IndexOf('?') + 1);
		}

        foreach (string vp in Regex.Split(s, "&")) {
             string[] singlePair = Regex.Split(vp, "=");
			 if (singlePair.Length == 2) {
				 nvc.Add(singlePair[0], singlePair[1]);
			 } else {
				 // only one key with no value specified in query string
				 nvc.Add(singlePair[0], string.Empty);
	         }
        }
        return nvc;
    }
}
