/*
 * Connects the game's save state to Google Play saved games. GetSaveData packs the SaveGame,
 * CarModifier and SceneLoader singletons into one JSON object under three section keys, and
 * ReadSaveData sends each section back to its singleton. A save request waits about 0.2 seconds in
 * a coroutine and then creates a snapshot. A load request lists the available snapshots, opens the
 * first one, and hands its string to ReadSaveData through the load event subscribed in Awake. A
 * stored "ICloudOn" flag set to false blocks saving and loading, and when two snapshots conflict,
 * the one with more played time is kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GPSSaveGame : MonoBehaviour
{
    private bool DEBUG = false;
    /// <summary>
    /// These are the section keys inside the save JSON; ReadSaveData restores only the sections
    /// whose key matches exactly.
    /// </summary>
    private static string CAR_DATA = "Car";
    private static string SCENE_DATA = "Scne";
    private static string GAME_STATS = "GameStat";
    /// <summary>
    /// Set only in Awake; SaveNow does nothing before this flag is true.
    /// </summary>
    private bool _cloudInitialized;
    public Texture2D SaveTexture;

    /// <summary>
    /// Set in Awake, so the most recently awakened component becomes the instance.
    /// </summary>
    public static GPSSaveGame Instance { get; private set; }

    /// <summary>
    /// Becomes true once a listing of snapshots comes back with at least one entry; nothing in this
    /// class resets it.
    /// </summary>
    public bool SaveFound { get; private set; }

    /// <summary>
    /// Returns an empty string unless all three singletons exist, so a caller cannot get a save
    /// that has only some of its sections.
    /// </summary>
    public string GetSaveData()
    {
        if (SaveGame.Instance != null && CarModifier.Instance != null && SceneLoader.Instance != null)
        {
            Dictionary<string, object> saveObjects = new Dictionary<string, object>();
            saveObjects.Add(CAR_DATA, CarModifier.Instance.ToJson());
            saveObjects.Add(GAME_STATS, SaveGame.Instance.ToJson());
            saveObjects.Add(SCENE_DATA, SceneLoader.Instance.ToJson());
            return MiniJSON.Json.Serialize(saveObjects);
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Each section is applied only if its key is present and its singleton exists, so a save with
    /// only "Car" changes only the car.
    /// </summary>
    private void ReadSaveData(string saveData)
    {
        if (DEBUG)
            Debug.Log("ReadSaveData called " + saveData);
        // Any exception is swallowed, and sections applied before it stay applied: if the car
        // section throws, the stats are already restored and the scenes are skipped.
        try
        {
            Dictionary<string, object> json = MiniJSON.Json.Deserialize(saveData) as Dictionary<string, object>;
            if (DEBUG)
                Debug.Log("ReadSaveData to json done");
            if (json != null)
            {
                if (DEBUG)
                    Debug.Log("ReadSaveData json not null");
                // Game stats go first and with a true flag, then the car, then the scenes.
                if (json.ContainsKey(GAME_STATS))
                {
                    if (DEBUG)
                        Debug.Log("ReadSaveData GAME_STATS");
                    if (SaveGame.Instance != null)
                        SaveGame.Instance.FromJson(json[GAME_STATS] as Dictionary<string, object>, true);
                    if (DEBUG)
                        Debug.Log("ReadSaveData GAME_STATS DONE");
                }
                if (json.ContainsKey(CAR_DATA))
                {
                    if (DEBUG)
                        Debug.Log("ReadSaveData CAR_DATA");
                    if (CarModifier.Instance != null)
                        CarModifier.Instance.FromJson(json[CAR_DATA] as Dictionary<string, object>);
                    if (DEBUG)
                        Debug.Log("ReadSaveData CAR_DATA DONE");
                }
                if (json.ContainsKey(SCENE_DATA))
                {
                    if (DEBUG)
                        Debug.Log("ReadSaveData SCENE_DATA");
                    if (SceneLoader.Instance != null)
                        SceneLoader.Instance.FromJson(json[SCENE_DATA] as Dictionary<string, object>);
                    if (DEBUG)
                        Debug.Log("ReadSaveData SCENE_DATA DONE");
                }
            }
        }
        catch (Exception e)
        {
            if (DEBUG)
                Debug.Log("ReadSaveData failed " + e.Message);
        }
        if (DEBUG)
            Debug.Log("ReadSaveData completed");
    }
    /// <summary>
    /// Subscribes to the save-request, load and conflict events of the saved-games manager for this
    /// component's lifetime.
    /// </summary>
    void Awake()
    {
        Instance = this;
        GooglePlaySavedGamesManager.ActionNewGameSaveRequest += ActionNewGameSaveRequest;
        GooglePlaySavedGamesManager.ActionGameSaveLoaded += ActionGameSaveLoaded;
        GooglePlaySavedGamesManager.ActionConflict += ActionConflict;
        _cloudInitialized = true;
    }
    /// <summary>
    /// Removes the same three handlers that Awake added, so a destroyed component is no longer
    /// called by the static events.
    /// </summary>
    void OnDestroy()
    {
        GooglePlaySavedGamesManager.ActionNewGameSaveRequest -= ActionNewGameSaveRequest;
        GooglePlaySavedGamesManager.ActionGameSaveLoaded -= ActionGameSaveLoaded;
        GooglePlaySavedGamesManager.ActionConflict -= ActionConflict;
    }
    /// <summary>
    /// This handler removes itself from iCloudManager on its first call, so it handles at most one
    /// delivery for each subscription.
    /// </summary>
    void OnCloudDataReceivedAction(iCloudData data)
    {
        if (DEBUG)
            Debug.Log("OnCloudDataReceivedAction");
        iCloudManager.OnCloudDataReceivedAction -= OnCloudDataReceivedAction;

        if (iCloudDisabled())
            return;

        // Empty data, or data with a zero-length string, is ignored and leaves the current state
        // as it is.
        if (data.IsEmpty || data.StringValue.Length == 0)
        {
            if (DEBUG)
                Debug.Log(data.Key + " data is empty");
            return;
        }
        else
        {
            if (DEBUG)
                Debug.Log(data.Key + " size = " + data.StringValue.Length + "");
            ReadSaveData(data.StringValue);
        }
    }
    /// <summary>
    /// Only logs the keys that changed, and only when DEBUG is on; no data is read.
    /// </summary>
    void HandleOnStoreDidChangeExternally(List<iCloudData> changedData)
    {
        if (iCloudDisabled())
            return;
        foreach (var data in changedData)
        {
            if (DEBUG)
                Debug.Log("Cloud data with key:  " + data.Key + " was chnaged");
        }
    }
    /// <summary>
    /// True only when SaveGame exists and a stored "ICloudOn" value is false, so a missing key
    /// counts as enabled.
    /// </summary>
    private bool iCloudDisabled()
    {
        return (SaveGame.Instance != null && GameDataController.Exists("ICloudOn") && !GameDataController.Load<bool>("ICloudOn"));
    }

    /// <summary>
    /// Marks a load as in progress and asks the manager for the list of snapshots; the result
    /// arrives in ActionAvailableGameSavesLoaded.
    /// </summary>
    public void LoadSavedGames()
    {
        if (DEBUG)
            Debug.Log("LoadSavedGames() loading saved games.. ");
        if (iCloudDisabled())
            return;

        if (DEBUG)
            Debug.Log("LoadSavedGames() not disabled");
        autoLoad = true;
        // Subscribed once per call and removed by the handler itself, so each request is handled
        // once.
        GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded += ActionAvailableGameSavesLoaded;
        SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.LoadAvailableSavedGames();
    }

    void ActionAvailableGameSavesLoaded(GooglePlayResult res)
    {
        GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded -= ActionAvailableGameSavesLoaded;

        if (DEBUG)
            Debug.Log("ActionAvailableGameSavesLoaded result " + res.IsSucceeded);
        if (res.IsSucceeded)
        {
            if (SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves.Count > 0)
            {
                SaveFound = true;
                // Only the first snapshot in the list is loaded, by its title; its data arrives in
                // ActionGameSaveLoaded.
                var snapshot = SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves[0];
                SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.LoadSpanshotByName(snapshot.Title);
            }
        }
        else
        {
            if (DEBUG)
                Debug.Log("Available Game Saves Load failed");
        }
    }

    /// <summary>
    /// Saves only after Awake has run and when cloud saving is not turned off.
    /// </summary>
    public void SaveNow()
    {
        if (DEBUG) Debug.Log("SaveNow called");
        if (_cloudInitialized && !iCloudDisabled()) ActionNewGameSaveRequest();
    }
    /// <summary>
    /// Turning it on saves and then loads. The save waits in a coroutine while the listing request
    /// starts at once. Passing false does nothing.
    /// </summary>
    public void SetICloud(bool activate)
    {
        if (activate)
        {
            ActionNewGameSaveRequest();
            LoadSavedGames();
        }
    }
    /// <summary>
    /// The played time, name, description and data are all captured now, so changes made during the
    /// 0.2-second delay are not saved. The name is always "Saved-Game", and the description is
    /// "Saved - " plus the current local date.
    /// </summary>
    public void ActionNewGameSaveRequest()
    {
        if (DEBUG)
            Debug.Log("New  Game Save Requested, Creating new save..");
        long totalPlayedTime = SaveGame.Instance.GetPlayedTime();

        string currentSaveName = "Saved-Game";
        string description = string.Format("{0} - {1:MM/dd/yyyy}", "Saved", System.DateTime.Now);
        string data = GetSaveData();

        
        // Each request adds one result handler, and that handler removes itself after its first
        // result.
        GooglePlaySavedGamesManager.ActionGameSaveResult += ActionGameSaveResult;
        StartCoroutine(CreateAfter(currentSaveName, description, data, totalPlayedTime));
    }

    /// <summary>
    /// Adds frame times until they total more than 0.2 seconds, so there is always at least one
    /// frame of delay before the snapshot is written.
    /// </summary>
    IEnumerator CreateAfter(string currentSaveName, string description, string data, long totalPlayedTime)
    {
        float timer = 0f;
        while (timer <= 0.2f)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.CreateNewSnapshot(currentSaveName, description, SaveTexture, data, totalPlayedTime);
    }

    /// <summary>
    /// Only logs the outcome; a failed save is not retried.
    /// </summary>
    void ActionGameSaveResult(GP_SpanshotLoadResult result)
    {
        GooglePlaySavedGamesManager.ActionGameSaveResult -= ActionGameSaveResult;

        if (DEBUG)
        {
            Debug.Log("ActionGameSaveResult: " + result.Message);
        }
        if (result.IsSucceeded)
        {
            if (DEBUG)
                Debug.Log("Games Saved: " + result.Snapshot.meta.Title);
        }
        else
        {
            if (DEBUG)
                Debug.Log("Games Save Failed");
        }
    }
    /// <summary>
    /// A successful load replaces the current state through ReadSaveData, and the in-progress load
    /// flag is cleared whether or not the load succeeded.
    /// </summary>
    void ActionGameSaveLoaded(GP_SpanshotLoadResult result)
    {
        if (DEBUG)
            Debug.Log("ActionGameSaveLoaded: " + result.IsSucceeded + " message = " + result.Message);

        if (result.IsSucceeded)
        {
            ReadSaveData(result.Snapshot.stringData);
        }
        autoLoad = false;
    }
    void ActionConflict(GP_SnapshotConflict result)
    {
        if (DEBUG)
            Debug.Log("Conflict Detected: ");
        GP_Snapshot local = result.Snapshot;
        GP_Snapshot remote = result.ConflictingSnapshot;
        GP_Snapshot resolved = local;
        // The remote snapshot wins only with strictly more played time: local 3600 and remote 5400
        // picks remote, and a tie keeps local.
        if (local.meta.TotalPlayedTime < remote.meta.TotalPlayedTime) resolved = remote;
        result.Resolve(resolved);
    }

    /// <summary>
    /// Set by LoadSavedGames and cleared by ActionGameSaveLoaded.
    /// </summary>
    bool autoLoad;
}
