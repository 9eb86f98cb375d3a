/*
 * Runs the in-race challenge HUD. SetEnabled prepares it for a race, showing the best time, a
 * collectable counter when the scene has collectables, and the ghost's time when one is loaded. In
 * Challenge mode, Update refreshes the lap timer every frame. Once the track reports the race
 * over, Update saves scores and starts WaitAndEnable, which after one second calls
 * ChallengeOverUi.ShowNow and may then open a car popup. _showingEnd latches the end sequence
 * until CloseButtons clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeUi : MonoBehaviour
{
    /// <summary>
    /// Holds the prebuilt strings "00" to "99", so the timer needs no per-frame formatting.
    /// Utils.Minutes, Seconds and Millis must return 0 to 99, or the array index throws.
    /// </summary>
    private string[] _twoDigits;

    public Text BestTime;

    public Text TextCurrentTimeMin;
    public Text TextCurrentTimeSec;
    public Text TextCurrentTimeMillis;
    public ChallengeOverUi RaceOverUi;

    public Text CollectModeCounterText;
    public GameObject GhostModeObject;

    public Text TextGhostCurrentTimeMin;
    public Text TextGhostCurrentTimeSec;
    public Text TextGhostCurrentTimeMillis;

    private bool _showingEnd;
    private bool _showingNow;
    
    private float _timeUpdater;
    /// <summary>
    /// These hold the last minute and second written, so those texts change only when the value
    /// changes; both start at 0.
    /// </summary>
    private int _minTemp;
    private int _secTemp;

    private int _collectedCount;

    private void Awake()
    {
        _twoDigits = new string[100];

        for (var i = 0; i < 100; i++)
        {
            _twoDigits[i] = string.Format("{0:00}", i);
        }
    }

    public void SetEnabled(bool enable)
    {
        gameObject.SetActive(enable);
        // The results panel and the counter start hidden. The counter reappears, as "0/N", only
        // when the scene has collectables.
        RaceOverUi.gameObject.SetActive(false);
        CollectModeCounterText.transform.parent.gameObject.SetActive(false);

        if (SceneLoader.Instance != null && SceneLoader.Instance.Current != null)
        {
            var bestTime = SceneLoader.Instance.Current.Storage.GetBestTime();

            BestTime.text = string.Format("{0}", bestTime > 0 ? Utils.FormatTime(bestTime) : "-");

            if (SceneLoader.Instance.Current.CollectableCount > 0)
            {
                CollectModeCounterText.text = string.Format("{0}/{1}", 0, SceneLoader.Instance.Current.CollectableCount);
                CollectModeCounterText.transform.parent.gameObject.SetActive(true);
            }
        }

        // The ghost row shows only when a ghost with a positive time is loaded.
        if (GhostNetwork.Instance != null && GhostNetwork.Instance.GhostTime > 0f)
        {
            TextGhostCurrentTimeMin.text = _twoDigits[Utils.Minutes(GhostNetwork.Instance.GhostTime)];
            TextGhostCurrentTimeSec.text = _twoDigits[Utils.Seconds(GhostNetwork.Instance.GhostTime)];
            TextGhostCurrentTimeMillis.text = _twoDigits[Utils.Millis(GhostNetwork.Instance.GhostTime)];
            GhostModeObject.SetActive(true);
        }
        else
        {
            GhostModeObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Does nothing outside Challenge mode or before the controllers exist.
        if (TrackController.Instance == null || GameModeController.Instance == null ||
            GameModeController.Instance.CurrentMode != GameMode.Challenge)
        {
            return;
        }

        var currentTime = TrackController.Instance.LapTime;

        var curMin = Utils.Minutes(currentTime);

        if (curMin != _minTemp)
        {
            _minTemp = curMin;
            TextCurrentTimeMin.text = _twoDigits[_minTemp];
        }

        var curSec = Utils.Seconds(currentTime);

        if (curSec != _secTemp)
        {
            _secTemp = curSec;
            TextCurrentTimeSec.text = _twoDigits[_secTemp];
        }

        // Milliseconds change almost every frame, so they are written without the change check.
        TextCurrentTimeMillis.text = _twoDigits[Utils.Millis(currentTime)];

        // _showingEnd makes scores save and the end sequence start only once per race, until
        // CloseButtons clears it.
        if (TrackController.Instance.RaceOver && !_showingEnd)
        {
            _showingNow = false;
            _showingEnd = true;
            GameModeController.Instance.SaveScores();
            StartCoroutine(WaitAndEnable());
        }
    }

    /// <summary>
    /// Reset zeroes the counter; otherwise it counts one pickup. When the count reaches the total,
    /// the race ends: with 5 collectables, the fifth pickup shows "5/5" and calls EndRace. Because
    /// the check uses ==, pickups past the total don't end it again.
    /// </summary>
    public void CollectModeAdd(bool reset)
    {
        if (SceneLoader.Instance == null || SceneLoader.Instance.Current == null || SceneLoader.Instance.Current.CollectableCount <= 0)
        {
            return;
        }

        if (reset)
        {
            _collectedCount = 0;
            CollectModeCounterText.text = string.Format("{0}/{1}", _collectedCount,
                SceneLoader.Instance.Current.CollectableCount);
        }
        else
        {
            _collectedCount++;
            CollectModeCounterText.text = string.Format("{0}/{1}", _collectedCount,
                SceneLoader.Instance.Current.CollectableCount);

            if (_collectedCount == SceneLoader.Instance.Current.CollectableCount)
            {
                TrackController.Instance.EndRace();
            }
        }
    }

    /// <summary>
    /// True during the one-second gap between the race ending and the results panel appearing.
    /// </summary>
    public bool OpeningEndscreen()
    {
        return _showingEnd && !_showingNow;
    }

    private System.Collections.IEnumerator WaitAndEnable()
    {
        var timer = 0f;

        while (timer <= 1.0f)
        {
            // This wait uses scaled Time.deltaTime, so it doesn't advance while Time.timeScale is
            // 0.
            timer += Time.deltaTime;
            yield return null;
        }

        RaceOverUi.ShowNow();
        
        if (SettingsController.Instance.Haptics)
        {
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Heavy);
        }

        _showingNow = true;

        // A pending car popup is shown here. On TV it is cleared to -1 instead.
        if (CarModifier.Instance.ShowPopUpForCarId > 0)
        {
            if(DeviceSettings.RunningOnTV)
            {
                CarModifier.Instance.ShowPopUpForCarId = -1;
            }
            else
            {
                MenuPopUpContainer.Instance.OpenCarIapPopUp(CarModifier.Instance.ShowPopUpForCarId);
            }
        }
        else
        {
            // The test-drive popup needs no purchases, a scene other than Track8, more than 5
            // stars in total, a ready reward video and no loaded ghost.
            if (SaveGame.Instance.IAPDone <= 0 && !SceneLoader.Instance.Current.SceneName.Equals("Track8") && SceneLoader.Instance.CalculateStarCount() > 5 && UnityAdsIntegration.Instance.IsRewardVideoAvailable("Character_Ad")) {
                bool ghostLoaded = GhostNetwork.Instance != null && GhostNetwork.Instance.GhostTime > 0f;

                if (!ghostLoaded)
                {
                    var carId = CarModifier.Instance.GetRandomLockedCarId();

                    if (carId > 0)
                    {
                        // The stored "CarPopUpShowNow" flag forces one showing and is deleted once
                        // read.
                        var showNow = GameDataController.Exists("CarPopUpShowNow");

                        if (showNow) GameDataController.Delete("CarPopUpShowNow");

                        var showCounter = GameDataController.Exists("CarPopUpShowCounter")
                            ? GameDataController.Load<int>("CarPopUpShowCounter")
                            : 1;

                        // Example: with the counter at 1, CarPopUpRetryCounter 3 and AdResets 2, 2
                        // + 1 >= 3 shows the popup. With CarPopUpRetryGap 2, the counter becomes 1
                        // + 2 + 1 = 4, and AdResets becomes Max(20, 4 / 2) = 20.
                        if (showNow || SaveGame.Instance.AdResets + 1 >=
                            showCounter * RemoteSettingLoader.CarPopUpRetryCounter)
                        {
                            showCounter += RemoteSettingLoader.CarPopUpRetryGap + showCounter;
                            GameDataController.Save(showCounter, "CarPopUpShowCounter");
                            
                            SaveGame.Instance.AdResets = Mathf.Max(20, showCounter / 2);

                            MenuPopUpContainer.Instance.OpenTestDrivePopUp(carId);
                            
                            SaveGame.Instance.SaveStats(true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hides both button sets and clears _showingEnd, so the next RaceOver can start the end
    /// sequence again.
    /// </summary>
    public void CloseButtons()
    {
        _showingEnd = false;
        RaceOverUi.Buttons.SetActive(false);
        RaceOverUi.ButtonsFailed.SetActive(false);
        CustomInputController.Instance.ClearIngamePopUps();
    }
}
