using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sign-in, leaderboards and achievements over the Google Play Games plug-in. The game names a
/// track's leaderboard "Rally&lt;N&gt;"; on the service it is "BRally&lt;N&gt;". Times are posted in
/// hundredths of a second.
/// </summary>
public class GameCenter : MonoBehaviour
{
    /// <summary>
    /// Stored when the player turns sign-in down, so Splash no longer asks at launch.
    /// </summary>
    public const string STORAGE_CONNECT = "GCNoConnect";
    private const string LeaderboardPrefix = "BRally";

    public enum LeaderboardType
    {
        MaxSpeed
    }

    public static GameCenter Instance { get; private set; }

    private readonly Dictionary<string, int> _ranks = new Dictionary<string, int>();
    private bool _loadPlayerData;

    void Awake()
    {
        Instance = this;
        GooglePlayManager.ActionPlayerScoreLoaded += OnPlayerScoreLoaded;
    }

    void OnDestroy()
    {
        GooglePlayManager.ActionPlayerScoreLoaded -= OnPlayerScoreLoaded;
        GooglePlayManager.ActionConnectionResultReceived -= OnConnectionResult;
    }

    /// <summary>
    /// With loadPlayerData, a sign-in is followed by loading every track's rank and the
    /// achievements.
    /// </summary>
    public void Authenticate(bool loadPlayerData)
    {
        _loadPlayerData = loadPlayerData;
        GooglePlayManager.ActionConnectionResultReceived -= OnConnectionResult;
        GooglePlayManager.ActionConnectionResultReceived += OnConnectionResult;
        GooglePlayManager.Instance.Connect();
    }

    private void OnConnectionResult(GooglePlayResult result)
    {
        GooglePlayManager.ActionConnectionResultReceived -= OnConnectionResult;
        if (!result.IsSucceeded)
        {
            GameDataController.Save(true, STORAGE_CONNECT);
            return;
        }

        if (GameDataController.Exists(STORAGE_CONNECT))
            GameDataController.Delete(STORAGE_CONNECT);
        if (!_loadPlayerData) return;

        if (SceneLoader.Instance != null)
        {
            // Scene number 0 has no leaderboard.
            for (var i = 1; i < SceneLoader.Instance.Scenes.Count; i++)
                GooglePlayManager.Instance.LoadPlayerScore(LeaderboardPrefix + i);
        }

        if (AchievementController.Instance != null)
        {
            GooglePlayManager.ActionAchievementsLoaded += AchievementController.Instance.AchievementsRetrieved;
            GooglePlayManager.Instance.LoadAchievements();
        }
    }

    public void SubmitAchievement(float percent, string achievementId, bool showBanner)
    {
        if (percent >= 100f)
            GooglePlayManager.Instance.UnlockAchievementById(achievementId);
    }

    /// <summary>
    /// The new rank is loaded afterwards and handed on like the ranks loaded at sign-in.
    /// </summary>
    public void PostScore(float time, string leaderboardName)
    {
        var id = "B" + leaderboardName;
        GooglePlayManager.Instance.SubmitScoreById(id, (long)Math.Round(time * 100.0));
        GooglePlayManager.Instance.LoadPlayerScore(id);
    }

    /// <summary>
    /// The last loaded rank on that track's leaderboard, or 0 when none has been loaded.
    /// </summary>
    public int GetLeaderboardRanking(string leaderboardName)
    {
        int rank;
        return _ranks.TryGetValue("B" + leaderboardName, out rank) ? rank : 0;
    }

    /// <summary>
    /// Ranks reach the track lists that are showing and the results screen of the track being
    /// raced.
    /// </summary>
    private void OnPlayerScoreLoaded(GPScore score)
    {
        _ranks[score.LeaderboardId] = score.Rank;
        foreach (var list in FindObjectsOfType<MenuTrackScrollList>())
            list.UpdateRanks(score.Rank, score.LeaderboardId);

        var results = FindObjectOfType<ChallengeOverUi>();
        if (results != null && SceneLoader.Instance != null &&
            score.LeaderboardId == LeaderboardPrefix + SceneLoader.Instance.GetSceneNumber(SceneLoader.Instance.Current))
            results.SetScore(score.LongScore, score.Rank);
    }

    public void ShowLeaderboardsUI(int sceneNumber)
    {
        GooglePlayManager.Instance.ShowLeaderBoardById(LeaderboardPrefix + sceneNumber);
    }

    /// <summary>
    /// The game posts to no board of this type, so the list of all leaderboards opens.
    /// </summary>
    public void ShowLeaderboardsUI(LeaderboardType type)
    {
        GooglePlayManager.Instance.ShowLeaderBoardsUI();
    }

    public void ShowAchievementsUI()
    {
        GooglePlayManager.Instance.ShowAchievementsUI();
    }
}
