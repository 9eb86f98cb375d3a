/*
 * Records the player car's position and rotation against lap time and replays an earlier run as a
 * translucent ghost. Start picks the playback source: a downloaded challenge ghost when
 * GhostNetwork's GhostTime is positive, otherwise the run stored for the current scene, otherwise
 * none. FixedUpdate records first and then moves the ghost toward the sample just ahead of the
 * current lap time. When the race ends a final goal sample is appended. On a new record, or when
 * no stored ghost existed, the recording is saved and becomes the playback data. ResetToStart
 * clears the recording and rewinds playback for a restart.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class Ghost : MonoBehaviour {
    /// <summary>
    /// Seconds of lap time between recorded samples; the timer goes back to zero when this is
    /// reached, so any overshoot is dropped.
    /// </summary>
    private const float RECORD_INTERVAL = 0.05f;
    /// <summary>
    /// Base of the per-step interpolation factor; playback multiplies delta by this value plus
    /// diffOnTime.
    /// </summary>
    private const float GHOST_EASING = 3f;
    private const string TINT = "_TintColor";

   

    /// <summary>
    /// Key of the sample currently targeted; -1 stands for none, so the first lookup counts as a
    /// change.
    /// </summary>
    private float lastKey = -1f;
    /// <summary>
    /// Seconds to wait after the race ends before taking the goal sample; it runs out once per
    /// race, and only ResetToStart sets it back.
    /// </summary>
    private float goalSampleDelay = 0.2f;

    /// <summary>
    /// How far ahead of the lap time playback looks; it grows toward 0.3 once the lap clock is
    /// running.
    /// </summary>
    private float startAhead = 0.001f;

    private CarController Player;
    private GameObject GhostObj;
    private Dictionary<float, GhostData> ghostDataRecording;
    private Dictionary<float, GhostData> ghostDataPlaying;
    private GhostData recordTempGhost;
    private GhostData targetSample;
    private float recordTimer;
    private bool ghostIndicatorCreated;
    private float diffOnTime;

    Color _tint;

    private Material _ghostMaterial;
    private bool _noOldGhost;
    private bool _saveGhost;


    private void Start () {
        Player = FindObjectOfType<CarController>();
        // The challenge prefab is used for a downloaded ghost with a positive time, and the
        // regular prefab otherwise.
        GhostObj = Instantiate((GhostNetwork.Instance != null && GhostNetwork.Instance.GhostTime>0) ? UIController.Instance.GhostChallengeReference : UIController.Instance.GhostReference);
        if (GhostObj == null) {
            return;
        }
        GhostObj.transform.parent = transform;
        ghostDataRecording = new Dictionary<float, GhostData>();
        _ghostMaterial = UIController.Instance.GhostMaterial;
         _tint = _ghostMaterial.GetColor(TINT);
        if (GhostNetwork.Instance != null && GhostNetwork.Instance.GhostTime>0)
        {
            SetGhostData();
        }
        else if (SceneLoader.Instance != null && SceneLoader.Instance.Current != null && SceneLoader.Instance.Current.Storage != null 
            && SceneLoader.Instance.Current.Storage.GhostData != null &&
            SceneLoader.Instance.Current.Storage.GhostData.Count > 0) {
                GhostObj.GetComponentInChildren<GhostModelModifier>().UpdateGhost(SceneLoader.Instance.Current.Storage.GhostCarId);
                // ToDictionary builds a new dictionary, so playback holds its own map rather than
                // the stored one.
                ghostDataPlaying = SceneLoader.Instance.Current.Storage.GhostData.ToDictionary(entry => entry.Key, entry => entry.Value);
                GhostObj.SetActive(SettingsController.Instance.Ghost);
                lastKey = -1f;
		} else {
            GhostObj.SetActive(false);
            // With no earlier ghost, the finished run is saved even without a new record.
            _noOldGhost = true;
        }
    }

    

    /// <summary>
    /// Switches playback to the downloaded challenge ghost and its material; lastKey is reset so
    /// the next PlayGhost picks a fresh target.
    /// </summary>
    public void SetGhostData()
    {
        GhostObj.GetComponentInChildren<GhostModelModifier>().UpdateGhost(GhostNetwork.Instance.GhostCarId);
        ghostDataPlaying = GhostNetwork.Instance.GhostData.ToDictionary(entry => entry.Key, entry => entry.Value);
        GhostObj.SetActive(true);
        lastKey = -1f;
        _ghostMaterial = UIController.Instance.GhostChallengeMaterial;
        _tint = _ghostMaterial.GetColor(TINT);
    }


    private void FixedUpdate () {
        RecordingGhost(Time.fixedDeltaTime);
        if (GhostObj != null && GhostObj.activeSelf) {
            PlayGhost(Time.fixedDeltaTime);

            if (_ghostMaterial != null) {

                var distToPlayer = Vector3.Distance(Player.transform.position, GhostObj.transform.position);
                // Alpha fades as the ghost nears the player: beyond one unit it is 0.05, at 0.5
                // units it is 0.025, and at 0.3 units 0.015 is raised to the 0.02 floor.
                _tint.a = (distToPlayer > 1f ? 0.05f : Mathf.Max(0.02f, 0.05f * distToPlayer));
                _ghostMaterial.SetColor(TINT, _tint);

            }
        }
    }

    /// <summary>
    /// Flags the current run as a best time; the flag is read and cleared when the goal sample is
    /// taken.
    /// </summary>
    public void NewRecord() {
        _saveGhost = true;
    }

    private void RecordingGhost(float delta) {
        if (!TrackController.Instance.RaceOver) {
            recordTimer += delta;
            if (recordTimer >= RECORD_INTERVAL) {
                recordTimer = 0f;
                // Dictionary.Add throws on an existing key, so a step where the lap time has not
                // changed is skipped.
                if (ghostDataRecording.Count>0 && ghostDataRecording.ContainsKey(TrackController.Instance.LapTime))
                    return;

				recordTempGhost = new GhostData { position = Player.transform.position, rotation = Player.transform.rotation,inGoal = false};
	            ghostDataRecording.Add(TrackController.Instance.LapTime, recordTempGhost);
			}
        } else if (goalSampleDelay > 0f) {
            goalSampleDelay -= delta;
            if (goalSampleDelay <= 0f) {
                recordTempGhost = new GhostData { position = Player.transform.position, rotation = Player.transform.rotation, inGoal = true};
                // The goal sample is keyed 0.2 after the key enumerated last, the same 0.2 as the
                // wait before it is taken.
                ghostDataRecording.Add(ghostDataRecording.Last().Key + 0.2f, recordTempGhost);
                if (_saveGhost || _noOldGhost)
                {
                    if (SceneLoader.Instance.Current != null)
                    {
                        if (ghostDataRecording.Count > 0)
                        {
                            SceneLoader.Instance.Current.Storage.GhostData = ghostDataRecording.ToDictionary(entry => entry.Key, entry => entry.Value);
                            SceneLoader.Instance.Current.Storage.GhostCarId = CarModifier.Instance.CurrentCarId;
                            SceneLoader.Instance.Current.Storage.GhostTime = SceneLoader.Instance.Current.Storage.BestTime50;
                            SceneLoader.Instance.Current.Storage.GhostTrack = SceneLoader.Instance.Current.SceneName;
                            SceneLoader.Instance.SaveCurrentStorage();
                            // Without an active challenge the new run replaces the playback ghost
                            // at once; during a challenge the downloaded ghost keeps playing.
                            if (GhostNetwork.Instance == null || GhostNetwork.Instance.GhostTime <= 0f)
                            {
                                GhostObj.GetComponentInChildren<GhostModelModifier>().UpdateGhost(SceneLoader.Instance.Current.Storage.GhostCarId);
                                ghostDataPlaying = ghostDataRecording.ToDictionary(entry => entry.Key, entry => entry.Value);
                                GhostObj.SetActive(SettingsController.Instance.Ghost);
                                _noOldGhost = false;
                            }
                            lastKey = -1f;
                        }
                    }
                }
                // Cleared whether or not the run was saved, so a record flag never carries over
                // into the next race.
                _saveGhost = false;
            }
        }
    }

    private void PlayGhost(float delta) {
        if (ghostDataPlaying != null && ghostDataPlaying.Count > 0) {
            if (TrackController.Instance.LapTime >0f)
            {
                // At a 0.02 fixed step the lead grows by 0.04 per step and reaches 0.3 on the
                // eighth step.
                startAhead = Mathf.MoveTowards(startAhead, 0.3f, delta*2f);
            }
            // Picks the first key, in the dictionary's enumeration order, at or after lap time
            // plus the lead; past the last key the current one stays.
            float nextKey = ghostDataPlaying.Keys.Where(x => x >= TrackController.Instance.LapTime+startAhead).DefaultIfEmpty(lastKey).First();
			if (nextKey != lastKey) {
                lastKey = nextKey;
                // This is zero or positive when the key came from the search, and a bigger gap
                // speeds up the lerp: with delta 0.02 and a gap of 0.05 the factor is 0.02 × 3.05
                // = 0.061.
                diffOnTime = nextKey- TrackController.Instance.LapTime-startAhead;
                if (ghostDataPlaying.ContainsKey(lastKey)) {
                    targetSample = ghostDataPlaying[lastKey];
                }
                // A goal sample hands movement over to GoToGoal; the lerp below then stops because
                // targetSample is marked as in goal.
                if (ghostDataPlaying[lastKey].inGoal) {
					StartCoroutine(GoToGoal(targetSample.position, targetSample.rotation,delta*(GHOST_EASING+ diffOnTime)));
				}
            }
            if (!targetSample.inGoal) {
                GhostObj.transform.position = Vector3.Lerp(GhostObj.transform.position, targetSample.position, delta*(GHOST_EASING + diffOnTime));
                GhostObj.transform.rotation = Quaternion.Lerp(GhostObj.transform.rotation, targetSample.rotation, delta*(GHOST_EASING+ diffOnTime));
            } 
        }
    }

    /// <summary>
    /// Steps by the factor passed in, scaled by 0.8, once per rendered frame until its timer passes
    /// 2, then snaps the position. With 0.061 passed in, it moves 0.0488 units and degrees a frame
    /// for about 41 frames.
    /// </summary>
    private IEnumerator GoToGoal(Vector3 toPos, Quaternion toRot, float delta) {
        delta *= 0.8f;
        var timer = 0f;
        while (timer <= 2f) {
            timer += delta;
            GhostObj.transform.position = Vector3.MoveTowards(GhostObj.transform.position, toPos, delta);
            GhostObj.transform.rotation = Quaternion.RotateTowards(GhostObj.transform.rotation, toRot, delta);
           
           
            yield return null;
        }

        GhostObj.transform.position = toPos;
    }

    public void ResetToStart() {
        lastKey = -1f;
        startAhead =0.001f;
        ghostDataRecording.Clear();
        // Stops a running GoToGoal so it cannot keep pulling the ghost toward the goal after the
        // reset.
        StopAllCoroutines();
        if (ghostDataPlaying != null && ghostDataPlaying.Count > 0) {
            // The first key in enumeration order at or after the initial lead places the ghost at
            // its starting pose right away.
            float nextKey = ghostDataPlaying.Keys.FirstOrDefault(x => x >= startAhead);
            targetSample = ghostDataPlaying[nextKey];
            lastKey = nextKey;
            GhostObj.transform.position = targetSample.position;
            GhostObj.transform.rotation = targetSample.rotation;
        }
        goalSampleDelay = 0.2f;
    }

}
