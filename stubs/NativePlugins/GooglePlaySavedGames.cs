// Stand-in for the native plug-ins' Google Play saved games: snapshots kept in memory while signed in (GooglePlayManager.IsConnected), answers raised through the events on the next frame.
using System;
using System.Collections.Generic;
using System.Text;
using SA.Common.Pattern;
using UnityEngine;

public class GP_SnapshotMeta
{
    public string Title;
    public string Description;
    public long TotalPlayedTime;
}

public class GP_Snapshot
{
    public GP_SnapshotMeta meta = new GP_SnapshotMeta();
    public byte[] bytes = new byte[0];

    public GP_Snapshot() { }

    public GP_Snapshot(string title, string description, string data, long totalPlayedTime)
    {
        meta = new GP_SnapshotMeta { Title = title, Description = description, TotalPlayedTime = totalPlayedTime };
        bytes = Encoding.UTF8.GetBytes(data ?? string.Empty);
    }

    public string stringData => Encoding.UTF8.GetString(bytes);
}

public class GP_SpanshotLoadResult
{
    public GP_SpanshotLoadResult(GP_Snapshot snapshot, string message)
    {
        Snapshot = snapshot;
        Message = message;
    }

    public GP_Snapshot Snapshot { get; }
    public string Message { get; }
    public bool IsSucceeded => Snapshot != null;
}

public class GP_SnapshotConflict
{
    public GP_SnapshotConflict(GP_Snapshot snapshot, GP_Snapshot conflictingSnapshot)
    {
        Snapshot = snapshot;
        ConflictingSnapshot = conflictingSnapshot;
    }

    public GP_Snapshot Snapshot { get; }
    public GP_Snapshot ConflictingSnapshot { get; }

    // The chosen snapshot is stored in the cloud and then delivered as loaded.
    public void Resolve(GP_Snapshot snapshot)
    {
        GooglePlaySavedGamesManager.Store(snapshot);
        EngineHost.Post(() => GooglePlaySavedGamesManager.RaiseLoaded(new GP_SpanshotLoadResult(snapshot, "Conflict resolved")));
    }
}

public class GooglePlaySavedGamesManager : Singleton<GooglePlaySavedGamesManager>
{
    // The cloud: the stored snapshots by title, in the order first saved.
    public static readonly List<GP_Snapshot> Snapshots = new List<GP_Snapshot>();

    static GooglePlaySavedGamesManager()
    {
        EngineHost.OnReset(() =>
        {
            Snapshots.Clear();
            ActionNewGameSaveRequest = null;
            ActionGameSaveLoaded = null;
            ActionGameSaveResult = null;
            ActionConflict = null;
            ActionAvailableGameSavesLoaded = null;
        });
    }

    public static event Action ActionNewGameSaveRequest;
    public static event Action<GP_SpanshotLoadResult> ActionGameSaveLoaded;
    public static event Action<GP_SpanshotLoadResult> ActionGameSaveResult;
    /// <summary>
    /// Nothing in this stub raises this event, because saving under a title that is already stored
    /// just replaces that snapshot. Google Play can report a conflict between two versions of one
    /// snapshot.
    /// </summary>
    public static event Action<GP_SnapshotConflict> ActionConflict;
    public static event Action<GooglePlayResult> ActionAvailableGameSavesLoaded;

    private const string NotSignedIn = "Not signed in";
    private string NotFound => GooglePlayManager.IsConnected ? "Snapshot not found" : NotSignedIn;

    public List<GP_SnapshotMeta> AvailableGameSaves { get; } = new List<GP_SnapshotMeta>();

    internal static void Store(GP_Snapshot snapshot)
    {
        var i = Snapshots.FindIndex(s => s.meta.Title == snapshot.meta.Title);
        if (i < 0) Snapshots.Add(snapshot);
        else Snapshots[i] = snapshot;
    }

    internal static void RaiseLoaded(GP_SpanshotLoadResult result) => ActionGameSaveLoaded?.Invoke(result);

    public void LoadAvailableSavedGames()
    {
        EngineHost.Post(() =>
        {
            AvailableGameSaves.Clear();
            if (GooglePlayManager.IsConnected) foreach (var s in Snapshots) AvailableGameSaves.Add(s.meta);
            ActionAvailableGameSavesLoaded?.Invoke(new GooglePlayResult(GooglePlayManager.IsConnected ? GP_GamesStatusCodes.STATUS_OK : GP_GamesStatusCodes.STATUS_CLIENT_RECONNECT_REQUIRED));
        });
    }

    public void LoadSpanshotByName(string name)
    {
        EngineHost.Post(() =>
        {
            var snapshot = GooglePlayManager.IsConnected ? Snapshots.Find(s => s.meta.Title == name) : null;
            RaiseLoaded(new GP_SpanshotLoadResult(snapshot, snapshot != null ? "Loaded" : NotFound));
        });
    }

    public void CreateNewSnapshot(string name, string description, Texture2D coverImage, string data, long playedTime)
    {
        // The cover image is ignored here, while a Google Play snapshot keeps a cover image in its
        // metadata.
        var snapshot = new GP_Snapshot(name, description, data, playedTime);
        EngineHost.Post(() =>
        {
            if (GooglePlayManager.IsConnected) Store(snapshot);
            ActionGameSaveResult?.Invoke(GooglePlayManager.IsConnected ? new GP_SpanshotLoadResult(snapshot, "Saved") : new GP_SpanshotLoadResult(null, NotSignedIn));
        });
    }

    // No picker to show: the player takes the first stored save, or asks for a new one when none.
    public void ShowSavedGamesUI(string title, int maxNumberOfSavedGamesToShow, bool allowAddButton, bool allowDelete)
    {
        EngineHost.Post(() =>
        {
            if (!GooglePlayManager.IsConnected) return;
            if (Snapshots.Count > 0) RaiseLoaded(new GP_SpanshotLoadResult(Snapshots[0], "Loaded"));
            else if (allowAddButton) ActionNewGameSaveRequest?.Invoke();
        });
    }
}
