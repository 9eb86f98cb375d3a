/*
 * Times the player's lap on the current track and reacts to waypoint triggers reported by
 * TrackTrigger. ApproveTrigger restarts the timer at waypoint 0, and at the last waypoint it
 * counts a lap or ends a Challenge race, then reopens the circuit's triggers. EndRace rounds the
 * time, updates the best time in SceneLoader's current storage, shows the finish animation and
 * records a no-hit run once per scene. Awake expects a SceneRoot and a CarController in the loaded
 * scene.
 */
using System;
using TapticPlugin;
using UnityEngine;
using UnityStandardAssets.Utility;

public class TrackController : MonoBehaviour
{

    public static TrackController Instance { get; private set; }

    [HideInInspector]
    public Transform Root;
    public int CurrentWaypoint;
    public int CurrentLap;
    public int RaceLaps = 3;
    public float LapTime;
    public float BestTime; 
    public int TrackWaypointCount;
    public bool RaceOver { get; set; }

    private WaypointCircuit _circuit;
    private bool _trackRunning;
    private CarController _car;
    private GoalAnimator _goalAnimator;

    private void Awake()
    {
        Instance = this;
        Root = FindObjectOfType<SceneRoot>().transform;
        _circuit = GetComponentInChildren<WaypointCircuit>();
        _goalAnimator = FindObjectOfType<GoalAnimator>();
        _car = FindObjectOfType<CarController>();
    }

    private void Update()
    {
        // Timing pauses during the countdown and rewind, and stops once the race is over.
        if (!_trackRunning || RaceOver || UIController.Instance.CountDownRunning || UIController.Instance.Rewind)
            return;
        LapTime += Time.deltaTime;
    }

    public void EndRace()
    {
        // Truncates to hundredths: 12.3456 becomes 12.34.
        LapTime = ((int)(LapTime*100))/100f;
        RaceOver = true;
        CheckBestLap();
        ShowGoalText(99);
        _trackRunning = false;
        // A no-hit finish is counted once per scene, because the flag is then set and saved.
        if (!_car.GotHit
            && SceneLoader.Instance.Current != null
            && SceneLoader.Instance.Current.Storage != null
            && !SceneLoader.Instance.Current.Storage.NoHit)
        {
            SaveGame.Instance.NoHits++;
            SceneLoader.Instance.Current.Storage.NoHit = true;
            SceneLoader.Instance.SaveCurrentStorage();
        }
        _car.raceIsFinished = true;
        _car.Btn_LeftDeactivate();
        _car.Btn_RightDeactivate();
    }

    public void RestartChallenge()
    {
        RaceOver = false;
        _trackRunning = false;
        _car.raceIsFinished = false;
        LapTime = 0;
    }

    /// <summary>
    /// Type 0 shows the start text, 99 the finish, and any other value is shown as a lap number.
    /// </summary>
    private void ShowGoalText(int type)
    {
        if (_goalAnimator == null) return;
        if (type == 0)
        {
            _goalAnimator.transform.position = _car.transform.position;
            _goalAnimator.ShowAnimation("Locale.Start");
        }
        else if (type == 99)
        {
            _goalAnimator.transform.position = _car.transform.position;
            if (GhostNetwork.Instance != null && GhostNetwork.Instance.GhostTime > 0)
            {
                // Shows the difference from the ghost's time; a negative value means the player
                // was faster.
                _goalAnimator.ShowAnimationWithTime(LapTime - GhostNetwork.Instance.GhostTime);
            }
            else
            {
                _goalAnimator.ShowAnimation("Locale.Finish");
            }

            if (SettingsController.Instance.Haptics)
            {
                TapticManager.Impact(ImpactFeedback.Light);
            }
        }
        else
        {
            _goalAnimator.ShowAnimation(string.Format("LAP {0}", type));
        }
    }

    public bool ApproveTrigger(int index, bool isGoal)
    {
        CurrentWaypoint = index;
        // Crossing waypoint 0 counts as a reset and restarts the lap time each time.
        if (index == 0)
        {
            ShowGoalText(0);
            SaveGame.Instance.Resets++;
            SaveGame.Instance.AdResets++;
            LapTime = 0;
            _trackRunning = true;
        }
        
        
        // On tracks with collectables this returns before the lap and goal handling, so the last
        // waypoint never ends the race or counts laps.
        if (SceneLoader.Instance != null && SceneLoader.Instance.Current != null && SceneLoader.Instance.Current.CollectableCount > 0)
        {
            return false;
        }
        
        // With 10 waypoints, index 9 wraps to 0. In Challenge mode the race ends; otherwise
        // finishing lap 1 of 3 shows "LAP 2".
        if (index == TrackWaypointCount - 1)
        {
            CurrentWaypoint = 0;
            EnableTriggers();
            
            if (GameModeController.Instance.CurrentMode == GameMode.Challenge)
            {
                EndRace();
                return false;
            }

            CurrentLap++;
            if (CurrentLap < RaceLaps)
            {
                ShowGoalText(CurrentLap+1);
            }
            return false;
        }
        return true;
    }

    private void CheckBestLap()
    {
        if (SceneLoader.Instance.Current != null && SceneLoader.Instance.Current.Storage != null)
            BestTime = SceneLoader.Instance.Current.Storage.GetBestTime();
        // A stored best under 0.1 is treated as none, so the first finish always becomes the best.
        if (Math.Abs(BestTime) < 0.1f || LapTime < BestTime)
        {
            BestTime = LapTime;
            if (SceneLoader.Instance.Current != null && SceneLoader.Instance.Current.Storage != null)
            {
                // This changes the storage in memory only; it is written to disk the next time
                // that storage is saved.
                SceneLoader.Instance.Current.Storage.BestTime50 = BestTime;
                if (FindObjectOfType<Ghost>() != null)
                    FindObjectOfType<Ghost>().NewRecord();
            }
        }
    }

    public void EnableTriggers()
    {
        var triggers = _circuit.GetComponentsInChildren<TrackTrigger>();
        foreach (var trackTrigger in triggers)
        {
            // Reopens every collider, since each TrackTrigger disables its own after firing.
            trackTrigger.GetComponent<BoxCollider>().enabled = true;
        }
    }
}
