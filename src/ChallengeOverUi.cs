/*
 * Builds and plays the end-of-challenge results panel. ShowNow resets every result widget, counts
 * stars by comparing the finished lap time with the current scene's three targets, and fills in
 * the texts. It posts a new record to the leaderboard, saves, and then starts WaitAndEnable, which
 * reveals the lap time, the failed or high-score badge and the stars one at a time, with short
 * pauses and sounds. The coroutine reads the flags that ShowNow sets, so ShowNow must run first.
 * _challengePopUpOnce, _devGhostPopUpDone and _noPopUps are never reset here, so their popups
 * appear at most once for the life of this instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeOverUi : MonoBehaviour
{
    public GameObject Buttons;
    public GameObject ButtonsFailed;
    public GameObject SendGhostButton;
    public Text RacenameText;
    public Text BestTime;
    public Text Target1;
    public Text Target2;
    public Text Target3;
    public GameObject Star1;
    public GameObject Star2;
    public GameObject Star3;
    public Text Lap1TimeText;
    public GameObject HighScore;
    public GameObject FailedObject;
    public GameObject LeaderboarGameObject;

    /// <summary>
    /// Number of targets met, from 0 to 3; set by ShowNow and read by the reveal coroutine.
    /// </summary>
    private int _gotStarsCount;
    private bool _newRecord;
    private bool _showGhostShareButton;
    /// <summary>
    /// True when the lap beat a loaded ghost's time; it picks between the dev-mode popup and the
    /// victory popup.
    /// </summary>
    private bool _beatenpopupShow;
    private bool _devGhostPopUpDone;
    private bool _noPopUps;
    private bool _challengePopUpOnce;
    
    public void ShowNow()
    {
        // Both button sets start hidden: ButtonsFailed is set below, and Buttons is set by the
        // coroutine.
        Buttons.SetActive(false);

        gameObject.SetActive(true);
        Star1.SetActive(false);
        Star2.SetActive(false);
        Star3.SetActive(false);
        FailedObject.SetActive(false);
        HighScore.SetActive(false);
        SendGhostButton.SetActive(false);

        AudioController.Instance.Play(AudioTag.AudioTagEffect.Coin);

        // Without a current scene with storage, the best time stays 0 and the fallback targets 10,
        // 9 and 8 seconds are used.
        var hasCurrent = SceneLoader.Instance.Current != null && SceneLoader.Instance.Current.Storage != null;

        var bestTime = 0f;
        if (hasCurrent)
        {
            bestTime = SceneLoader.Instance.Current.Storage.GetBestTime();
        }

        // A best time of 0 or less is shown as a dash.
        BestTime.text = string.Format("{0}", bestTime > 0 ? Utils.FormatTime(bestTime) : "-");

        var starCount = 0;

        RacenameText.text = hasCurrent ? (SceneLoader.Instance.Current.VisibleName) : string.Empty;
        var lap1Time = TrackController.Instance.LapTime;
        // Each target the lap meets or beats adds one star on its own. With targets 10, 9 and 8
        // and a lap of 8.5, the first two count and the third does not, giving 2 stars.
        var targetTime = hasCurrent ? SceneLoader.Instance.Current.Target1 : 10.00f;
        if (lap1Time <= targetTime)
        {
            starCount++;
        }
        Target1.text = string.Format("{0}", targetTime > 0 ? Utils.FormatTime(targetTime) : "-");

        targetTime = hasCurrent ? SceneLoader.Instance.Current.Target2 : 9.0f;
        if (lap1Time <= targetTime)
        {
            starCount++;
        }
        Target2.text = string.Format("{0}", targetTime > 0 ? Utils.FormatTime(targetTime) : "-");

        targetTime = hasCurrent ? SceneLoader.Instance.Current.Target3 : 8.0f;
        if (lap1Time <= targetTime)
        {
            starCount++;
        }
        Target3.text = string.Format("{0}", targetTime > 0 ? Utils.FormatTime(targetTime) : "-");

        _gotStarsCount = starCount;

        // With zero stars the failed buttons appear at once and take input focus; otherwise the
        // coroutine shows the normal buttons.
        ButtonsFailed.SetActive(_gotStarsCount == 0);

        if (ButtonsFailed.activeSelf)
        {
            ButtonsFailed.GetComponent<MenuPanel>().Activate();
        }


        Lap1TimeText.text = Utils.FormatTime(lap1Time);

        // The lap-time row stays hidden until the coroutine reveals it.
        Lap1TimeText.transform.parent.gameObject.SetActive(false);

        // This is exact float equality, so it holds only when the stored best time equals this
        // lap's time. Without a current scene, bestTime is 0 and only a lap time of 0 would match.
        _newRecord = lap1Time == bestTime;

        // A negative difference means the player was faster than the ghost. For example, a lap of
        // 42.1 against a ghost of 43.0 gives -0.9, which is true.
        _beatenpopupShow = !_challengePopUpOnce && GhostNetwork.Instance != null && GhostNetwork.Instance.GhostTime > 0f &&
                           TrackController.Instance.LapTime - GhostNetwork.Instance.GhostTime < 0f;

        // Sharing also needs a reachable network and at least one star.
        _showGhostShareButton = hasCurrent
                                //this bonus level cant be shared
                                && !SceneLoader.Instance.Current.SceneName.Equals("Track8")
                                && RemoteSettingLoader.GhostShareEnabled
                                && Application.internetReachability != NetworkReachability.NotReachable &&
                                    _gotStarsCount > 0;

        if (SceneLoader.Instance.Current != null)
        {
            // The leaderboard is used only for scene numbers above 0 and not on TV. Its name is
            // "Rally" plus the number, so scene 3 gives "Rally3".
            var sceneNumber = SceneLoader.Instance.GetSceneNumber(SceneLoader.Instance.Current);

            if (sceneNumber > 0 && !DeviceSettings.RunningOnTV)
            {
                var leaderboardName = string.Format("Rally{0}", sceneNumber);

                if (_newRecord)
                {
                    // When _newRecord holds, bestTime equals the lap time, so the lap time is
                    // what gets posted.
                    GameCenter.Instance.PostScore(bestTime, leaderboardName);
                }

                LeaderboarGameObject.SetActive(true);

                // A known rank above 0 is shown as "#rank"; otherwise the localized scores label
                // is shown instead.
                if (GameCenter.Instance.GetLeaderboardRanking(leaderboardName) > 0)
                {
                    LeaderboarGameObject.GetComponentInChildren<Text>().text = string.Format("#{0}",
                        GameCenter.Instance.GetLeaderboardRanking(leaderboardName));
                }
                else
                {
                    LocalizationLoader.Instance.SetText(LeaderboarGameObject.GetComponentInChildren<Text>(), "Locale.Scores");
                }
            }
            else
            {
                LeaderboarGameObject.SetActive(false);
            }

            if (SceneLoader.Instance != null && SceneLoader.Instance.Current != null &&
                CustomAnalytics.Instance != null)
            {
                // The analytics event name is the scene's visible name followed by "_completed".
                CustomAnalytics.Instance.CustomEvent(string.Format("{0}_completed", SceneLoader.Instance.Current.VisibleName), null);
            }
        }

        if (_newRecord)
        {
            // A new record also triggers a save-game write, in addition to the scene storage save
            // below.
            GPSSaveGame.Instance.SaveNow();
        }

        if (SceneLoader.Instance != null)
        {
            SceneLoader.Instance.SaveCurrentStorage();
        }

        // Started last so that every flag the coroutine reads is already set.
        StartCoroutine(WaitAndEnable());
    }

    /// <summary>
    /// Stops the reveal wherever it is and keeps all later popups on this instance suppressed,
    /// because nothing resets _noPopUps.
    /// </summary>
    public void DisableEndRoutine()
    {
        StopAllCoroutines();
        _noPopUps = true;
    }

    private System.Collections.IEnumerator WaitAndEnable()
    {
        // The normal buttons show exactly when the failed ones don't, that is, with one or more
        // stars.
        Buttons.SetActive(!ButtonsFailed.activeSelf);
        SendGhostButton.SetActive(_showGhostShareButton);

        if (Buttons.activeSelf)
        {
            Buttons.GetComponent<MenuPanel>().Activate();
        }

        var timer = 0f;

        // Every pause adds Time.unscaledDeltaTime, so it still runs out when Time.timeScale is 0.
        // Each loop ends on the first frame after the total passes its limit.
        if (_gotStarsCount > 0)
        {
            while (timer <= 0.5f)
            {
                timer += Time.unscaledDeltaTime;
                yield return null;
            }
        }

        // In dev mode the beaten popup opens here, and setting _challengePopUpOnce stops the
        // victory popup at the end from also showing.
        if (_beatenpopupShow && GameModeController.Instance.DevModeEnabled)
        {
            if (!_noPopUps)
            {
                MenuPopUpContainer.Instance.DevGhostBeatenPopUpOpen();
            }

            _challengePopUpOnce = true;
        }

        Lap1TimeText.transform.parent.gameObject.SetActive(true);

        AudioController.Instance.Play(AudioTag.AudioTagEffect.ButtonSmall);

        timer = 0f;
        while (timer <= 0.2f)
        {
            timer += Time.unscaledDeltaTime;
            yield return null;
        }

        if (_gotStarsCount == 0)
        {
            FailedObject.SetActive(true);
            AudioController.Instance.Play(AudioTag.AudioTagEffect.Failed);
        }

        if (_newRecord)
        {
            timer = 0f;
            while (timer <= 0.2f)
            {
                timer += Time.unscaledDeltaTime;
                yield return null;
            }

            HighScore.SetActive(true);

            AudioController.Instance.Play(AudioTag.AudioTagEffect.HighScore);
        }

        if (_gotStarsCount > 0)
        {
            timer = 0f;

            while (timer <= 0.33f)
            {
                timer += Time.unscaledDeltaTime;
                yield return null;
            }
        }

        // Stars appear in order, 0.2 s apart. With 2 stars, Star1 shows after 0.33 s and Star2 0.2
        // s later, and the three-star block is skipped. So the share and dev-ghost popups below
        // are only considered after a three-star run.
        if (_gotStarsCount > 0)
        {
            Star1.SetActive(true);
            AudioController.Instance.Play(AudioTag.AudioTagEffect.Star1);
        }

        if (_gotStarsCount > 1)
        {
            timer = 0f;
            while (timer <= 0.2f)
            {
                timer += Time.unscaledDeltaTime;
                yield return null;
            }

            Star2.SetActive(true);
            AudioController.Instance.Play(AudioTag.AudioTagEffect.Star2);
        }

        if (_gotStarsCount > 2)
        {
            timer = 0f;
            while (timer <= 0.2f)
            {
                timer += Time.unscaledDeltaTime;
                yield return null;
            }

            Star3.SetActive(true);
            AudioController.Instance.Play(AudioTag.AudioTagEffect.Star3);

            timer = 0f;
            while (timer <= 0.2f)
            {
                timer += Time.unscaledDeltaTime;
                yield return null;
            }
            
            // The first time, with the stored key absent, the key is saved and the share popup
            // opens. The key is saved even when popups are suppressed, so the offer is not
            // repeated.
            var ghostShareShown = GameDataController.Exists("GSSHONW");
            
            if (!ghostShareShown
                && !_beatenpopupShow && !GameModeController.Instance.DevModeEnabled &&
                RemoteSettingLoader.GhostShareEnabled && SceneLoader.Instance.Current != null &&
                //this bonus level cant be shared
                !SceneLoader.Instance.Current.SceneName.Equals("Track8"))
            {
                GameDataController.Save(true, "GSSHONW");
                
                if (!_noPopUps)
                {
                    MenuPopUpContainer.Instance.OpenGhostShare();
                }
            }
            else if(ghostShareShown && !_devGhostPopUpDone && !_beatenpopupShow && !GameModeController.Instance.DevModeEnabled && SceneLoader.Instance.Current != null && !SceneLoader.Instance.Current.SceneName.Equals("Track8"))
            {
                // The else branch runs at most once per instance, and only for scenes whose
                // storage says the dev time is not yet beaten.
                _devGhostPopUpDone = true;

                if (!SceneLoader.Instance.Current.Storage.DevBeaten)
                {
                    // The position of the current scene within its group is what gets passed on.
                    // If no scene name matches, no popup opens.
                    var group = SceneLoader.Instance.GetGroupScenes(SceneLoader.Instance.Current.Group);

                    for (var i = 0; i < group.Count; i++)
                    {
                        if (group[i].SceneName.Equals(SceneLoader.Instance.Current.SceneName))
                        {
                            if (!_noPopUps)
                            {
                                MenuPopUpContainer.Instance.OpenDevGhostPopUp(i, SceneLoader.Instance.Current.SceneName);
                            }
                            break;
                        }
                    }
                }
            }
        }

        // The victory popup receives lap time minus ghost time, a negative value here such as
        // -0.9. It is skipped if a popup already ran on this instance.
        if (_beatenpopupShow && !_challengePopUpOnce && RemoteSettingLoader.GhostShareEnabled && !GameModeController.Instance.DevModeEnabled)
        {
            if (!_noPopUps)
            {
                MenuPopUpContainer.Instance.ShowGhostVictory(TrackController.Instance.LapTime -
                                                             GhostNetwork.Instance.GhostTime);
            }

            _challengePopUpOnce = true;
        }
    }

    /// <summary>
    /// Only the rank is displayed. A rank of 0 or less, or a hidden leaderboard object (scene
    /// number 0 or TV), leaves the label as it is.
    /// </summary>
    public void SetScore(long longScore, int rank)
    {
        if (rank <= 0)
        {
            return;
        }

        if (!LeaderboarGameObject.activeSelf)
        {
            return;
        }

        LeaderboarGameObject.GetComponentInChildren<Text>().text = string.Format("#{0}", rank);
    }

    /// <summary>
    /// Opens the leaderboard UI for scene numbers above 0; unlike ShowNow, there is no TV check
    /// here.
    /// </summary>
    public void ButtonOpenGameCenter()
    {
        if (SceneLoader.Instance.Current != null)
        {
            var sceneNumber = SceneLoader.Instance.GetSceneNumber(SceneLoader.Instance.Current);

            if (sceneNumber > 0)
            {
                GameCenter.Instance.ShowLeaderboardsUI(sceneNumber);
            }
        }
    }
}
