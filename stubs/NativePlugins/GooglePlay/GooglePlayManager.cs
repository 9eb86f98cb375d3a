// Stand-in for the Google Play Games sign-in plug-in: signed out unless a test's own call lets the player sign in (SignInAccepted); scores and achievements kept in memory, answers raised on the next frame.
using System;
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;

public enum GP_GamesStatusCodes
{
    STATUS_OK = 0,
    STATUS_CLIENT_RECONNECT_REQUIRED = 2
}

public class GooglePlayResult
{
    public GooglePlayResult(GP_GamesStatusCodes code)
    {
        Response = code;
    }

    public GP_GamesStatusCodes Response { get; }
    public bool IsSucceeded => Response == GP_GamesStatusCodes.STATUS_OK;
}

public enum GPAchievementState
{
    STATE_UNLOCKED = 0,
    STATE_REVEALED = 1,
    STATE_HIDDEN = 2
}

public class GPAchievement
{
    public string Id { get; set; }
    public GPAchievementState State { get; set; }
}

public class GPScore
{
    public string LeaderboardId { get; set; }
    public long LongScore { get; set; }
    public int Rank { get; set; }
}

public class GooglePlayManager : Singleton<GooglePlayManager>
{
    // The service: the player's best (lowest) score per leaderboard and the achievements.
    static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
    static readonly List<GPAchievement> ServiceAchievements = new List<GPAchievement>();

    static GooglePlayManager()
    {
        EngineHost.OnReset(() =>
        {
            SignInAccepted = false;
            IsConnected = false;
            Scores.Clear();
            ServiceAchievements.Clear();
            ActionConnectionResultReceived = null;
            ActionAchievementsLoaded = null;
            ActionPlayerScoreLoaded = null;
        });
    }

    // A test's own switch: the player accepts the sign-in.
    public static bool SignInAccepted { get; set; }
    public static bool IsConnected { get; private set; }

    public static event Action<GooglePlayResult> ActionConnectionResultReceived;
    public static event Action<GooglePlayResult> ActionAchievementsLoaded;
    public static event Action<GPScore> ActionPlayerScoreLoaded;

    public List<GPAchievement> Achievements { get; } = new List<GPAchievement>();

    public void Connect()
    {
        EngineHost.Post(() =>
        {
            IsConnected = SignInAccepted;
            ActionConnectionResultReceived?.Invoke(new GooglePlayResult(IsConnected ? GP_GamesStatusCodes.STATUS_OK : GP_GamesStatusCodes.STATUS_CLIENT_RECONNECT_REQUIRED));
        });
    }

    public void SubmitScoreById(string leaderboardId, long score)
    {
        if (!IsConnected) return;
        // This stub always keeps the lowest score for a leaderboard, while a Google Play Games
        // leaderboard keeps the best score by its own order, which can be larger-is-better or
        // smaller-is-better.
        if (!Scores.TryGetValue(leaderboardId, out var best) || score < best) Scores[leaderboardId] = score;
    }

    // The player is the service's only entrant: rank 1 with a score, none (0) without.
    public void LoadPlayerScore(string leaderboardId)
    {
        if (!IsConnected) return;
        EngineHost.Post(() =>
        {
            var has = Scores.TryGetValue(leaderboardId, out var best);
            // The rank is fixed here: 1 when a score is stored and 0 when none is. The service
            // ranks the player among all of the leaderboard's entrants.
            ActionPlayerScoreLoaded?.Invoke(new GPScore { LeaderboardId = leaderboardId, LongScore = has ? best : 0, Rank = has ? 1 : 0 });
        });
    }

    public void UnlockAchievementById(string achievementId)
    {
        if (!IsConnected) return;
        var achievement = ServiceAchievements.Find(x => x.Id == achievementId);
        if (achievement == null) ServiceAchievements.Add(achievement = new GPAchievement { Id = achievementId });
        achievement.State = GPAchievementState.STATE_UNLOCKED;
    }

    public void LoadAchievements()
    {
        EngineHost.Post(() =>
        {
            Achievements.Clear();
            if (IsConnected) Achievements.AddRange(ServiceAchievements.ConvertAll(x => new GPAchievement { Id = x.Id, State = x.State }));
            ActionAchievementsLoaded?.Invoke(new GooglePlayResult(IsConnected ? GP_GamesStatusCodes.STATUS_OK : GP_GamesStatusCodes.STATUS_CLIENT_RECONNECT_REQUIRED));
        });
    }

    public void ShowAchievementsUI() => Show("Achievements");

    public void ShowLeaderBoardsUI() => Show("Leaderboards");

    public void ShowLeaderBoardById(string leaderboardId) => Show("Leaderboard " + leaderboardId);

    static void Show(string ui)
    {
        if (!IsConnected) return;
        // Only a log line is written here, where the plug-in opens Google Play Games' own screen.
        Debug.Log("Google Play Games UI: " + ui);
    }
}
