/*
 * Tracks local achievements, unlocks them from game progress or scene triggers, persists their
 * unlocked flags and reports unlocks to Game Center. Awake builds the fixed table, restores saved
 * flags and registers analyzers; FixedUpdate then runs every analyzer each physics step. Unlocks
 * go through PostAchievement, and the list order must stay in step with the index-based checks in
 * AnalyzeScore. Google Play results can also re-post achievements that are already unlocked
 * remotely.
 */
using System;
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;

public class AchievementController : MonoBehaviour
{
    /// <summary>
    /// Prefix for persisted keys, e.g. "Ach_1ACHIEVEMENT_ID_01" for the first achievement.
    /// </summary>
    public const string ACHIEVEMENT_PREFIX = "Ach_1";
    public List<LocalAchievement> Achievements;

    /// <summary>
    /// At most one queued action runs per FixedUpdate.
    /// </summary>
    private Queue<Action> _postActions;
    private List<Action> _analyzers;

    public static AchievementController Instance { get; private set; }

    public void Awake()
    {
        Instance = this;
        _analyzers = new List<Action>();
        _postActions = new Queue<Action>();

        // Creation must come first: loading iterates the list it builds.
        CreateLocalAchievements();
        LoadLocalAchievements();
        CreateAnalyzers();
    }

    private void CreateAnalyzers()
    {
        _analyzers.Add(AnalyzeScore);
    }

    private void FixedUpdate()
    {
        // Only one action is dequeued per step, so a backlog drains over several physics steps.
        if (_postActions.Count > 0)
        {
            Action action = _postActions.Dequeue();
            action.Invoke();
        }

        for (int i = 0; i < _analyzers.Count; i++)
            _analyzers[i].Invoke();
    }

    public void AchievementsRetrieved(GooglePlayResult result)
    {
        // Unsubscribes itself so one subscription handles only one result.
        GooglePlayManager.ActionAchievementsLoaded -= Instance.AchievementsRetrieved;

        if (result.IsSucceeded)
        {
            foreach (GPAchievement achievement in Singleton<GooglePlayManager>.Instance.Achievements)
            {
                var localAchievement = GetAchievementByNativeId(achievement.Id);
                // Only remote achievements in the unlocked state with a local match are re-posted;
                // the local Achieved flag is not changed here.
                if (localAchievement != null && achievement.State == GPAchievementState.STATE_UNLOCKED)
                    PostAchievement(localAchievement);
            }
        }
    }

    private void AnalyzeScore()
    {
        // Indices 0–6 follow the table order: 0–2 TotalStars (5, 15, 30), 3–4 NoHits (5, 15), 5–6
        // TestDrive (2, 4).
        var i = 0;
        Analyze(i++, SaveGame.Instance.TotalStars);
        Analyze(i++, SaveGame.Instance.TotalStars);
        Analyze(i++, SaveGame.Instance.TotalStars);

        Analyze(i++, SaveGame.Instance.NoHits);
        Analyze(i++, SaveGame.Instance.NoHits);

        Analyze(i++, SaveGame.Instance.TestDrive);
        Analyze(i++, SaveGame.Instance.TestDrive);
    }

    private void Analyze(int id, float value)
    {
        var achievement = GetAchievement(id);
        if (achievement == null)
            return;

        // Progress is refreshed on every call, even after unlocking.
        achievement.Value = value;

        // Unlocks once: with TotalStars at 15, indices 0 and 1 unlock and index 2 (needs 30) stays
        // locked.
        if (!achievement.Achieved && value >= achievement.CompletionValue)
        {
            achievement.Achieved = true;
            PostAchievement(achievement);

            // Persists every flag, not only the one just unlocked.
            SaveLocalAchievements();
        }
    }

    private LocalAchievement GetAchievementByNativeId(string id)
    {
        // Matches either the plain id or the "grp."-prefixed form; returns null when nothing
        // matches.
        return Achievements.Find(x => x.Id == id || x.Id == string.Format("grp.{0}", id));
    }

    private LocalAchievement GetAchievementByDescription(string description)
    {
        // Returns the first match, so a description shared by several entries, like
        // "Achievement.TotalStars", resolves to the earliest one.
        return Achievements.Find(x => x.Description == description);
    }

    public LocalAchievement GetAchievement(int id)
    {
        // Indexes the list directly, so id must lie within 0..Count-1.
        return Achievements[id];
    }

    private void CreateLocalAchievements()
    {
        Achievements = new List<LocalAchievement>
        {
            new LocalAchievement {Id = "ACHIEVEMENT_ID_01", CompletionValue = 5, Description = "Achievement.TotalStars", Achieved = false, IsHidden = false, Group = 0},
            new LocalAchievement {Id = "ACHIEVEMENT_ID_02", CompletionValue = 15, Description = "Achievement.TotalStars", Achieved = false, IsHidden = false, Group = 0},
            new LocalAchievement {Id = "ACHIEVEMENT_ID_03", CompletionValue = 30, Description = "Achievement.TotalStars", Achieved = false, IsHidden = false, Group = 0},
            new LocalAchievement {Id = "ACHIEVEMENT_ID_04", CompletionValue = 5, Description = "Achievement.NoHits", Achieved = false, IsHidden = false, Group = 0},
            new LocalAchievement {Id = "ACHIEVEMENT_ID_05", CompletionValue = 15, Description = "Achievement.NoHits", Achieved = false, IsHidden = false, Group = 0},
            new LocalAchievement {Id = "ACHIEVEMENT_ID_06", CompletionValue = 2, Description = "Achievement.TestDrive", Achieved = false, IsHidden = false, Group = 0},
            new LocalAchievement {Id = "ACHIEVEMENT_ID_07", CompletionValue = 4, Description = "Achievement.TestDrive", Achieved = false, IsHidden = false, Group = 0},
            new LocalAchievement {Id = "ACHIEVEMENT_ID_08", CompletionValue = 1, Description = "Achievement.HeliHopper", Achieved = false, IsHidden = true, Group = 0},
            new LocalAchievement {Id = "ACHIEVEMENT_ID_09", CompletionValue = 1, Description = "Achievement.PowerHover", Achieved = false, IsHidden = true, Group = 0},
            new LocalAchievement {Id = "ACHIEVEMENT_ID_10", CompletionValue = 1, Description = "Achievement.DropNot", Achieved = false, IsHidden = true, Group = 0}
        };
    }

    /// <summary>
    /// Deletes each stored flag and resets progress, leaving the table itself intact.
    /// </summary>
    public void ClearLocalAchievements()
    {
        foreach (var achievement in Achievements)
        {
            var achievementKey = string.Format("{0}{1}", ACHIEVEMENT_PREFIX, achievement.Id);
            if (GameDataController.Exists(achievementKey))
                GameDataController.Delete(achievementKey);

            achievement.Value = 0;
            achievement.Achieved = false;
        }
    }

    public void GiveAchievement(string id)
    {
        var achievement = GetAchievementByDescription(id);
        // Already unlocked achievements are ignored, so repeated calls post and save only once.
        if (achievement == null || achievement.Achieved)
            return;

        // Progress is set to the threshold so Value agrees with the unlocked state.
        achievement.Value = achievement.CompletionValue;
        achievement.Achieved = true;
        PostAchievement(achievement);
        SaveLocalAchievements();
    }

    private void LoadLocalAchievements()
    {
        foreach (var achievement in Achievements)
        {
            // An entry already achieved in memory is never downgraded by saved data.
            if (achievement.Achieved)
                continue;

            var achievementKey = string.Format("{0}{1}", ACHIEVEMENT_PREFIX, achievement.Id);
            // A missing key reads as not achieved.
            achievement.Achieved = GameDataController.Exists(achievementKey) && GameDataController.Load<bool>(achievementKey);
        }
    }

    private void SaveLocalAchievements()
    {
        foreach (var achievement in Achievements)
        {
            var achievementKey = string.Format("{0}{1}", ACHIEVEMENT_PREFIX, achievement.Id);
            GameDataController.Save(achievement.Achieved, achievementKey);
        }
    }

    private void PostAchievement(LocalAchievement localAchievement)
    {
        // Skipped when no Game Center instance exists; the unlock is still saved locally.
        if (GameCenter.Instance != null)
            GameCenter.Instance.SubmitAchievement(100f, localAchievement.Id, true);
    }

    /// <summary>
    /// Value holds the last analyzed progress; CompletionValue is the threshold at which it
    /// unlocks.
    /// </summary>
    public class LocalAchievement
    {
        public string Id { get; set; }
        public bool Achieved { get; set; }
        public string Description { get; set; }
        public float Value { get; set; }
        public float CompletionValue { get; set; }
        public bool IsHidden { get; set; }
        public int Group { get; set; }
    }
}
