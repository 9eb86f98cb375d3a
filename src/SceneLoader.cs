/*
 * Keeps the level scenes with their saved per-scene storage, loads a level additively through a
 * timed state machine, and derives star totals from best times. Awake loads each scene's storage
 * from a GameDataController file named STORAGE_PREFIX plus the scene name. Start and LoadLevel set
 * Current, which the Update loop, SaveCurrentStorage and TrackController all read. LoadLevel only
 * arms the state machine; Update then pads the process to at least MIN_LOADING_TIME of unscaled
 * time before handing control to Main.StartLevel. ToJson and FromJson move the same storages to
 * and from cloud strings keyed by scene name.
 */
using System.Linq;
using MiniJSON;
using TapticPlugin;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using UnityStandardAssets.Utility;
using Random = UnityEngine.Random;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class SceneLoader : MonoBehaviour
{
    public List<string> Groups = new List<string>();
    public List<SceneGates> Gates = new List<SceneGates>();
    public List<SceneDetails> Scenes = new List<SceneDetails>();
    /// <summary>
    /// Save names are this prefix followed directly by the scene name, so renaming a scene leaves
    /// its earlier saved file unread.
    /// </summary>
    private const string STORAGE_PREFIX = "SCOREZ_";
    /// <summary>
    /// Unscaled seconds used twice: as the wait before the scene load begins, and as the minimum
    /// span of loading plus padding afterwards.
    /// </summary>
    private const float MIN_LOADING_TIME = 1.1f;

    public static SceneLoader Instance
    {
        get;
        private set;
    }
    public SceneDetails Current
    {
        get;
        private set;
    }

    /// <summary>
    /// Runs Off to Starting (delay before loading), then Loading (polling for the level's root
    /// object), then FakeLoading (padding), then back to Off.
    /// </summary>
    private enum LoadingState
    {
        Off,
        Starting,
        Loading,
        FakeLoading
    }

    private LoadingState _loadingState;
    /// <summary>
    /// Counts up in Starting and Loading, and down in FakeLoading.
    /// </summary>
    private float _fakeLoadingTimer;

    public bool IsLoading { get { return _loadingState != LoadingState.Off; } }
    public GameMode Mode { get; set; }

    private void Awake()
    {
        Instance = this;
        // Storages are filled here rather than in Start, so Start methods in this scene already
        // see saved data.
        LoadSceneStorages();
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        // When the game starts directly in a level scene instead of the main menu, Current is
        // recovered by matching the active scene's name; with no match Current stays null.
        if (!SceneManager.GetActiveScene().name.Equals(Main.MainMenuName))
        {
            var sd = Scenes.Find(x=>x.SceneName.Equals(SceneManager.GetActiveScene().name));
            if (sd != null) { 
                Main.Instance.CurrentScene = sd.SceneName;
                Current = sd;
            }
        }
        
        // The return value is ignored; the call is made for its write to
        // SaveGame.Instance.TotalStars.
        CalculateStarCount();
    }

    private void Update()
    {
        switch (_loadingState)
        {
            case LoadingState.Off:
                return;
            case LoadingState.Starting:
                // Unscaled time keeps loading moving even when Time.timeScale is zero.
                _fakeLoadingTimer += Time.unscaledDeltaTime;
                if (_fakeLoadingTimer > MIN_LOADING_TIME)
                {
                    Main.Instance.HideMenu(MenuType.Main);
                    _loadingState = LoadingState.Loading;
                    _fakeLoadingTimer = 0.0f;
                    // Additive loading keeps this object and the menu scene alive; the level is
                    // later found through a root GameObject named exactly like the scene.
                    SceneManager.LoadScene(Current.SceneName, LoadSceneMode.Additive);
                    AudioController.Instance.SwitchMusics(false);
                }
                break;
            case LoadingState.FakeLoading:
                _fakeLoadingTimer -= Time.unscaledDeltaTime;
                if (_fakeLoadingTimer <= 0.0f)
                {
                    _loadingState = LoadingState.Off;
                    Main.Instance.StartLevel();
                }
                break;
            case LoadingState.Loading:
                _fakeLoadingTimer += Time.unscaledDeltaTime;
                // Polled every frame until the level's root object appears; if no object carries
                // the scene's name, the state stays Loading.
                var newLevel = GameObject.Find(Current.SceneName);
                if (newLevel != null)
                {
                    foreach (var source in newLevel.transform.GetComponentsInChildren<AudioSource>(true))
                    {
                        source.outputAudioMixerGroup = AudioController.Instance.SFXMixerGroup;
                    }
                    
                    var cars = newLevel.GetComponentsInChildren<CarController>();
                    foreach (var cc in cars)
                    {
                        // In Dev mode every car gets SetDifficulty; in other modes cars with
                        // playerNumber above 1 are disabled, leaving only player 1 active.
                        if (Mode == GameMode.Dev)
                            cc.SetDifficulty();
                        else if (cc.playerNumber > 1)
                        {
                            cc.gameObject.SetActive(false);
                        }
                    }
                    // Remaining padding: if the root appeared after 0.3 s, FakeLoading waits 1.1 −
                    // 0.3 = 0.8 s; if loading took 1.5 s the value is −0.4 and the next frame ends
                    // it.
                    _fakeLoadingTimer = MIN_LOADING_TIME - _fakeLoadingTimer;
                    _loadingState = LoadingState.FakeLoading;
                }
                break;
        }
    }

    public void LoadLevel(string sceneName)
    {
        // Names must match exactly; an unknown name logs an error and leaves the loading state
        // untouched.
        var sd = Scenes.Find(x => x.SceneName == sceneName);
        if (sd == null)
        {
            Debug.LogError(name + " :: Cannot find level with : " + sceneName);
            return;
        }

        LoadLevel(sd);
    }

    public List<SceneDetails> GetGroupScenes(int group)
    {
        // FindAll keeps the order of Scenes, so an index within a group follows the inspector
        // order.
        return Scenes.FindAll(x => x.Group == group);
    }

    private void LoadLevel(SceneDetails level)
    {
        Main.Instance.ClearPopUps();
        Main.Instance.FakeFadeIn();
        // Must run before Current is replaced, because RemoveCurrentLevel finds the old level
        // through Current.
        RemoveCurrentLevel();
        Current = level;
        Main.Instance.CurrentScene = level.SceneName;
        Mode = Current.Mode;
        GameDataController.Save(Current.SceneName, "LastScene");
        // Update picks up from here on the next frame; nothing is loaded yet.
        _loadingState = LoadingState.Starting;
        _fakeLoadingTimer = 0f;
    }

    public void RemoveCurrentLevel()
    {
        if (Current != null)
        {
            var level = GameObject.Find(Current.SceneName);
            if (level != null)
            {
                // Only the root GameObject and its children are destroyed; objects outside that
                // hierarchy are left as they are.
                Destroy(level);
            }
        }
    }
    
    public SceneDetails GetNextLevel(string current, int group)
    {
        var levels = GetGroupScenes(group);
        // With three scenes in the group and current at index 2, the index check fails and null is
        // returned; null also comes back when current is not in the group.
        var currentId = levels.FindIndex(x => x.SceneName == current);
        if (currentId > -1 && currentId < levels.Count - 1)
        {
            return levels[currentId + 1];
        }

        return null;
    }

    public void SaveCurrentStorage()
    {
        if (Current == null) return;
        var fileName = string.Format("{0}{1}", STORAGE_PREFIX, Current.SceneName);
        GameDataController.Save(Current.Storage.ToJson(true), fileName);
    }

    public void SaveSceneStorage(string sceneName, SceneStorage storage)
    {
        // An unknown scene name is ignored silently and nothing is saved.
        var sd = Scenes.Find(x => x.SceneName == sceneName);
        if (sd == null)
        {
            return;
        }

        sd.Storage = storage;
        var fileName = string.Format("{0}{1}", STORAGE_PREFIX, sceneName);
        GameDataController.Save(sd.Storage.ToJson(true), fileName);
    }

    /// <summary>
    /// The argument is not used; every call returns a fresh, empty storage.
    /// </summary>
    private static SceneStorage GetDefaultStorage(SceneDetails sd)
    {
        return new SceneStorage();
    }
    private void LoadSceneStorages()
    {
        foreach (var sd in Scenes)
        {
            var fileName = string.Format("{0}{1}", STORAGE_PREFIX, sd.SceneName);
            if (GameDataController.Exists(fileName))
            {
                try
                {
                    var sStorage = GameDataController.Load<string>(fileName);
                    // Saved JSON is parsed into the existing Storage object rather than a new one;
                    // only EndOfStreamException falls back to defaults, and any other exception
                    // leaves Awake.
                    sd.Storage.FromJson(Json.Deserialize(sStorage) as Dictionary<string, object>, true);
                }
                catch (EndOfStreamException)
                {
                    sd.Storage = GetDefaultStorage(sd);
                }
                
            }
            else
            {
                sd.Storage = GetDefaultStorage(sd);
            }
            
        }
    }

    public void ResetStorages()
    {
        foreach (var sd in Scenes)
        {
            var fileName = string.Format("{0}{1}", STORAGE_PREFIX, sd.SceneName);
            // Only scenes that have a saved file get a fresh storage; scenes without one keep
            // their in-memory Storage.
            if (GameDataController.Exists(fileName))
            {
                GameDataController.Delete(fileName);
                sd.Storage = GetDefaultStorage(sd);
            }
        }
    }

    public int CalculateGroupDevStars(int group)
    {
        return GetGroupScenes(group).Count(t => t.Storage.DevBeaten);
    }

    public int CalculateStarCount()
    {
        // Starts from AdStars, then adds up to three stars per level for groups 0, 1 and 2.
        var count = SaveGame.Instance.AdStars;
        
        #region GROUP1
        var group1Scenes = GetGroupScenes(0);
        for (int i = 0; i < group1Scenes.Count; i++)
        {

            var gs = group1Scenes[i];
            var level1Time = gs.Storage.GetBestTime();

            // Each group stops at its first level without a best time (zero or less), so later
            // levels add nothing even when they have times. Each target met adds a star: targets
            // 30, 25 and 20 with a best time of 24 give two.
            if (level1Time <= 0) break;

            count += level1Time > 0 && level1Time <= gs.Target1 ? 1 : 0 ;
            count += level1Time > 0 && level1Time <= gs.Target2 ? 1 : 0 ;
            count += level1Time > 0 && level1Time <= gs.Target3 ? 1 : 0 ;
        }
        #endregion

        #region GROUP 2
        var group2Scenes = GetGroupScenes(1);

        for (int i = 0; i < group2Scenes.Count; i++)
        {
            var gs = group2Scenes[i];
            var level2Time = gs.Storage.GetBestTime();
            
            if (level2Time <= 0) break;
            
            count += level2Time > 0 && level2Time <= gs.Target1 ? 1 : 0 ;
            count += level2Time > 0 && level2Time <= gs.Target2 ? 1 : 0 ;
            count += level2Time > 0 && level2Time <= gs.Target3 ? 1 : 0 ;
        }
        #endregion

        #region GROUP 3
        var group3Scenes = GetGroupScenes(2);

        for (int i = 0; i < group3Scenes.Count; i++)
        {
            var gs = group3Scenes[i];
            var level3Time = gs.Storage.GetBestTime();
            
            if (level3Time <= 0) break;
            count += level3Time > 0 && level3Time <= gs.Target1 ? 1 : 0 ;
            count += level3Time > 0 && level3Time <= gs.Target2 ? 1 : 0 ;
            count += level3Time > 0 && level3Time <= gs.Target3 ? 1 : 0 ;
        }
        #endregion

        SaveGame.Instance.TotalStars = count;
        
        return count;
    }

    public int GetSceneNumber(SceneDetails sd)
    {
        // Returns the index in the full Scenes list rather than within a group; −1 for null or an
        // unknown name.
        if (sd == null) return -1;

        for (var i = 0; i < Scenes.Count; i++)
        {
            if (sd.SceneName.Equals(Scenes[i].SceneName))
            {
                return i;
            }
        }

        return -1;
    }

    public SceneDetails GetScene(string sceneName)
    {
        return Scenes.Find(x => x.SceneName == sceneName);
    }

    /// <summary>
    /// Returns the track's index within its own group and, when a MainController exists, sets its
    /// SelectedGroup to that group; −1 when the track is unknown or has no storage.
    /// </summary>
    public int ParseGhost(string track)
    {
        var scene = GetScene(track);
        if (scene == null || scene.Storage == null) return -1;
        var groupScenes = GetGroupScenes(scene.Group);
        for (var i = 0; i < groupScenes.Count; i++)
        {
            if (groupScenes[i].SceneName.Equals(scene.SceneName))
            {
                if (FindObjectOfType<MainController>() != null)
                    FindObjectOfType<MainController>().SelectedGroup = scene.Group;
                return i;
            }
        }

        return -1;
    }

    public Dictionary<string, object> ToJson()
    {
        var cloudData = new Dictionary<string, object>();
        foreach (var sd in Scenes)
        {
            // Dictionary.Add throws if two scenes share a name.
            cloudData.Add(sd.SceneName, sd.Storage.ToCloudString());
        }
        return cloudData;
    }

    public void FromJson(Dictionary<string, object> sData)
    {
        foreach (var sd in Scenes)
        {
            // Scenes absent from the data keep their current storage, and keys that match no scene
            // are ignored.
            if (sData.ContainsKey(sd.SceneName))
            {
                sd.Storage.FromCloudString(sData[sd.SceneName] as string);
            }
        }
    }

    /// <summary>
    /// Applies the same stop-at-first-untimed rule as CalculateStarCount to one group, without
    /// AdStars and without writing TotalStars.
    /// </summary>
    public int CalculateStarCountForGroup(int group)
    {
        var count = 0;
        var groupScenes = GetGroupScenes(group);
        for (int i = 0; i < groupScenes.Count; i++)
        {

            var gs = groupScenes[i];
            var levelTime = gs.Storage.GetBestTime();
            if (levelTime <= 0) break;
            count += levelTime > 0 && levelTime <= gs.Target1 ? 1 : 0;
            count += levelTime > 0 && levelTime <= gs.Target2 ? 1 : 0;
            count += levelTime > 0 && levelTime <= gs.Target3 ? 1 : 0;
        }

        return count;
    }
}
