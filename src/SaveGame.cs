/*
 * Keeps play statistics and stores them as a JSON string under a numbered slot key through
 * GameDataController. The active slot number is kept under a key of its own. Awake reads it,
 * defaulting to 0, and loads that slot, and SaveStats writes to the same slot and can also push to
 * the cloud. Loading merges by keeping the larger of the current and stored value, and play time
 * accrues from Time.time since the last accrual.
 */
using System.Collections.Generic;
using UnityEngine;

public class SaveGame : MonoBehaviour
{
    public static SaveGame Instance { get; private set; }
    /// <summary>
    /// Time.time at the last accrual; it starts at 0, so the first accrual counts the time since
    /// startup.
    /// </summary>
    private float _sessionTimer;
    private const string SaveSlot = "SSS";

    public int IAPDone { get; set; }

    public int Chap3 { get; set; }

    public float TimePlayed { get; set; }
    public int TotalStars { get; set; }
    public int NoHits { get; set; }
    public int Resets { get; set; }
    public int AdResets { get; set; }
    public int TestDrive { get; set; }
    public int AdStars { get; set; }

    void Awake()
    {
        Instance = this;

        var slot = GameDataController.Exists(SaveSlot) ? GameDataController.Load<int>(SaveSlot) : 0;

        LoadSave(slot);
    }

    public void LoadSave(int id)
    {
        // Slot 2 reads key Sdata_2. The slot is recorded as active only when that data exists, so
        // a missing slot leaves the active slot and the stats unchanged.
        var saveId = string.Format("Sdata_{0}", id);
        if (GameDataController.Exists(saveId))
        {
            GameDataController.Save(id, SaveSlot);
            FromJson(MiniJSON.Json.Deserialize(GameDataController.Load<string>(saveId)) as Dictionary<string, object>);
        }
    }

    public Dictionary<string, object> ToJson()
    {
        var json = new Dictionary<string, object>();

        // The keys match those read by FromJson.
        json.Add("TimePlayed", TimePlayed);
        json.Add("IAPDone", IAPDone);
        json.Add("NoHits", NoHits);
        json.Add("Resets", Resets);
        json.Add("AdResets", AdResets);
        json.Add("TestDrive", TestDrive);
        json.Add("AdStars", AdStars);
        json.Add("Chap3", Chap3);
        return json;
    }

    public void FromJson(Dictionary<string, object> json, bool save = false)
    {
        // Each field takes the larger of the in-memory and stored value, and a missing key counts
        // as 0, so loading never lowers a stat. For example, a current NoHits of 5 and a stored 3
        // keeps 5.
        TimePlayed = Mathf.Max(TimePlayed, json.ContainsKey("TimePlayed") ? System.Convert.ToSingle(json["TimePlayed"]) : 0.0f);
        IAPDone = Mathf.Max(IAPDone, json.ContainsKey("IAPDone") ? System.Convert.ToInt32(json["IAPDone"]) : 0);
        NoHits = Mathf.Max(NoHits, json.ContainsKey("NoHits") ? System.Convert.ToInt32(json["NoHits"]) : 0);
        Resets = Mathf.Max(Resets, json.ContainsKey("Resets") ? System.Convert.ToInt32(json["Resets"]) : 0);
        AdResets = Mathf.Max(AdResets, json.ContainsKey("AdResets") ? System.Convert.ToInt32(json["AdResets"]) : 0);
        TestDrive = Mathf.Max(TestDrive, json.ContainsKey("TestDrive") ? System.Convert.ToInt32(json["TestDrive"]) : 0);
        AdStars = Mathf.Max(AdStars, json.ContainsKey("AdStars") ? System.Convert.ToInt32(json["AdStars"]) : 0);
        Chap3 = Mathf.Max(Chap3, json.ContainsKey("Chap3") ? System.Convert.ToInt32(json["Chap3"]) : 0);
        // A save triggered here writes locally only, with no cloud push.
        if (save) SaveStats(false);
    }

    public void SaveStats(bool toCloud = true)
    {
        // Adds the seconds since the last accrual before serializing.
        TimePlayed += Time.time - _sessionTimer;
        _sessionTimer = Time.time;

        var slot = GameDataController.Exists(SaveSlot) ? GameDataController.Load<int>(SaveSlot) : 0;
        var saveId = string.Format("Sdata_{0}", slot);
        GameDataController.Save(MiniJSON.Json.Serialize(ToJson()), saveId);
        if (toCloud) GPSSaveGame.Instance.SaveNow();
    }

    void OnApplicationPause(bool pausing)
    {
        if (pausing) { SaveStats(); }
    }

    void OnApplicationQuit()
    {
        SaveStats();
    }

    public long GetPlayedTime()
    {
        TimePlayed += Time.time - _sessionTimer;
        _sessionTimer = Time.time;
        // The cast applies before the multiply, so 12.7 seconds returns 12000 milliseconds.
        return (long)TimePlayed * 1000L;
    }
}
