using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Interstitials every AdCounter track starts, and the rewarded videos for a test drive and an extra
/// star. "ISShownCount" holds the starts left before the next interstitial.
/// </summary>
public class UnityAdsIntegration : MonoBehaviour
{
    private const string GameId = "1000000";
    private const string InterstitialPlacement = "video";
    private const string CharacterPlacement = "Character_Ad";
    private const string StarPlacement = "Star_Ad";
    private const string TriesKey = "ISShownCount";

    public static UnityAdsIntegration Instance { get; private set; }

    private bool _afterInterstitial;

    private void Awake()
    {
        Instance = this;
        Advertisement.Initialize(GameId);
    }

    public bool IsRewardVideoAvailable(string placement)
    {
        return Advertisement.IsReady(placement);
    }

    /// <summary>
    /// Counts one try and returns true when an interstitial is shown; the track the list remembered
    /// starts when it ends. The start that follows an ad is not counted.
    /// </summary>
    public bool ShowInterstitial()
    {
        if (_afterInterstitial)
        {
            _afterInterstitial = false;
            return false;
        }

        if (SaveGame.Instance.IAPDone > 0) return false;

        var tries = (GameDataController.Exists(TriesKey)
            ? GameDataController.Load<int>(TriesKey)
            : RemoteSettingLoader.AdCounter + RemoteSettingLoader.AdCounterIncreaseAtStart) - 1;

        if (tries > 0 || !Advertisement.IsReady(InterstitialPlacement))
        {
            GameDataController.Save(Mathf.Max(tries, 0), TriesKey);
            return false;
        }

        GameDataController.Save(RemoteSettingLoader.AdCounter, TriesKey);
        LogEvent(CustomAnalytics.AdInterstitialForTries);
        Show(InterstitialPlacement, result =>
        {
            var list = CurrentTrackList();
            if (list == null) return;
            _afterInterstitial = true;
            list.OpenLevelAfterAd();
            _afterInterstitial = false;
        });
        return true;
    }

    public void ShowAdForCharacter(int carId)
    {
        Show(CharacterPlacement, result =>
        {
            if (result != ShowResult.Finished) return;
            LogEvent(CustomAnalytics.AdCharacter);
            MenuPopUpContainer.Instance.TestDrivePopup.GetComponent<CarTrialUi>().AdCompleted();
        });
    }

    public void ShowStarVideo()
    {
        Show(StarPlacement, result =>
        {
            if (result != ShowResult.Finished) return;
            LogEvent(CustomAnalytics.AdStar);
            SaveGame.Instance.AdStars++;
            SaveGame.Instance.SaveStats();
            var list = CurrentTrackList();
            if (list != null) list.UpdateStars();
        });
    }

    private static void Show(string placement, Action<ShowResult> onEnd)
    {
        AudioController.Instance.FadeToAdsMusic();
        Advertisement.Show(placement, new ShowOptions
        {
            resultCallback = result =>
            {
                AudioController.Instance.FadeToNormalMusic();
                onEnd(result);
            }
        });
    }

    /// <summary>
    /// The list of the chapter shown, by the same mapping the input controller uses.
    /// </summary>
    private static MenuTrackScrollList CurrentTrackList()
    {
        var main = FindObjectOfType<MainController>();
        if (main == null) return null;
        return main.SelectedGroup == 0 ? main.TrackMenu : main.SelectedGroup == 1 ? main.TrackMenu2 : main.TrackMenu3;
    }

    private static void LogEvent(string name)
    {
        if (CustomAnalytics.Instance != null) CustomAnalytics.Instance.CustomEvent(name);
    }
}
