/*
 * Holds one scene's progress: best time, a no-hit flag, a reset count and a dev-beaten flag, plus
 * recorded ghost samples keyed by time. There are two formats, JSON with an optional ghost part
 * and a semicolon string, and loading from either merges into the current values. The merge keeps
 * the lowest positive time and the highest reset count, and it overwrites the flags. A ghost
 * sample is written as "x;y;z|ex;ey;ez" in hundredths, with "|g" added when it is in the goal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;
using UnityEngine;

[Serializable]
public class SceneStorage
{
    public float BestTime50;

    public bool NoHit;
    public int Resets;
    public bool DevBeaten;
    public Dictionary<float, GhostData> GhostData;
    public int GhostCarId;
    public string GhostTrack;
    public float GhostTime;

    /// <summary>
    /// The ghost part goes under "GhostDat" and is an empty object when there are no samples.
    /// </summary>
    public string ToJson(bool addGhost = true)
    {
        var result = new Dictionary<string, object>() { { "BestTime50", BestTime50 }, {"NoHit", NoHit},{"Resets", Resets},{"DevBeaten", DevBeaten}};
        if(addGhost) result.Add("GhostDat", GhostToJson());
        return Json.Serialize(result);
    }

    public string ToCloudString()
    {
        // BestTime50 uses the invariant culture, so the string reads back the same on every device.
        return string.Format("{0};{1};{2};{3}", BestTime50.ToString(CultureInfo.InvariantCulture), (NoHit ? 1 : 0), Resets, (DevBeaten ? 1 : 0));
    }
    /// <summary>
    /// Only three or four parts are accepted. Stored 52.3 with "49.8;1;2;0" gives 49.8, NoHit true,
    /// Resets at least 2 and DevBeaten false.
    /// </summary>
    public void FromCloudString(string data)
    {
        var split = data.Split(';');
        if (split.Length != 3 && split.Length != 4) return;
        var timeText = split[0];
        var time = System.Convert.ToSingle(timeText, CultureInfo.InvariantCulture);
        // A time of zero or less means "no time yet": a stored one takes the incoming time as is,
        // an incoming one keeps the stored time.
        BestTime50 = BestTime50 <= 0 ? time : Mathf.Min(BestTime50, time > 0 ? time : BestTime50);
        NoHit = split[1].Equals("1");
        Resets = Mathf.Max(Resets, System.Convert.ToInt32(split[2]));
        if (split.Length == 4)
            DevBeaten = split[3].Equals("1");
    }

    /// <summary>
    /// Ghost samples are read only when isLocal is true, so a non-local merge keeps the current
    /// ghost.
    /// </summary>
    public void FromJson(Dictionary<string, object> json, bool isLocal = true)
    {
        if (BestTime50 <= 0)
        {
            BestTime50 = json.ContainsKey("BestTime50") ? System.Convert.ToSingle(json["BestTime50"]) : 0f;
        }
        else
        {
            // A missing key or a time of zero or less keeps the stored best time.
            var time = json.ContainsKey("BestTime50") ? System.Convert.ToSingle(json["BestTime50"]) : 0f;
            BestTime50 = Mathf.Min(BestTime50, time > 0 ? time : BestTime50);
        }
        Resets = Mathf.Max(Resets, json.ContainsKey("Resets") ?  System.Convert.ToInt32(json["Resets"]) : 0);
        // Both flags are overwritten, and a missing key sets them to false.
        NoHit = json.ContainsKey("NoHit") && (bool)json["NoHit"];
        DevBeaten = json.ContainsKey("DevBeaten") && (bool)json["DevBeaten"];
        if (isLocal && json.ContainsKey("GhostDat"))
            GhostFromJson(json["GhostDat"] as Dictionary<string, object>);
    }

    public string GetGhostDataForChallenge()
    {
        return Json.Serialize(GhostToJson());
    }

    /// <summary>
    /// The car id and track come from the current car and scene, not from GhostCarId or GhostTrack.
    /// Time keys are written with three decimals, so 1.2341 and 1.2344 both become "1.234", and
    /// only the first is kept.
    /// </summary>
    private Dictionary<string, object> GhostToJson()
    {
        var result = new Dictionary<string, object>();
        if (GhostData == null || GhostData.Count < 1)
            return result;
        result.Add("CarId", CarModifier.Instance.CurrentCarId);
        result.Add("Track", SceneLoader.Instance.Current.SceneName);
        result.Add("Time", GetBestTime());
        foreach (KeyValuePair<float, GhostData> pair in GhostData)
        {
            var key = pair.Key.ToString("0.000", CultureInfo.InvariantCulture);
            if (!result.ContainsKey(key))
                result.Add(key, GhostDataToString(pair.Value));
        }
        return result;
    }
    static string GhostDataToString(GhostData ghost)
    {
        var result = string.Format("{0}|{1}", Vector3ToString(ghost.position), Vector3ToString(ghost.rotation.eulerAngles));
        if (ghost.inGoal) result = string.Format("{0}|g", result);
        return result;
    }
    static string Vector3ToString(Vector3 vec)
    {
        return string.Format("{0};{1};{2}", Rounding(vec.x), Rounding(vec.y), Rounding(vec.z));
    }
    /// <summary>
    /// Returns the value in hundredths: 1.234 gives 123 and -0.456 gives -46.
    /// </summary>
    static int Rounding(float f)
    {
        return Mathf.RoundToInt(((f*100)/100)*100);
    }
    /// <summary>
    /// Every key other than CarId, Track and Time is parsed as a sample time, and the sample
    /// dictionary is replaced, not merged.
    /// </summary>
    void GhostFromJson(Dictionary<string, object> data)
    {
        GhostCarId = data.ContainsKey("CarId") ? System.Convert.ToInt32(data["CarId"]) : 0;
        GhostTrack = data.ContainsKey("Track") ? System.Convert.ToString(data["Track"]) : string.Empty;
        GhostTime = data.ContainsKey("Time") ? System.Convert.ToSingle(data["Time"]) : 0f;

        GhostData = new Dictionary<float, GhostData>();
        foreach (KeyValuePair<string, object> kvp in data)
        {
            if (!kvp.Key.Equals("CarId") && !kvp.Key.Equals("Track") && !kvp.Key.Equals("Time"))
                GhostData.Add(float.Parse(kvp.Key, NumberFormatInfo.InvariantInfo), ToGhostData(kvp.Value as string));
        }
    }
    static GhostData ToGhostData(string data)
    {
        var parts = data.Split('|');

        // inGoal is true if "g" appears anywhere in the string.
        return new GhostData() {position = StringToVector3(parts[0]), rotation = Quaternion.Euler(StringToVector3(parts[1])), inGoal = data.Contains("g")};
    }
    static Vector3 StringToVector3(string vec)
    {
        var split = vec.Split(';');
        // Divides each part by 100, so "123;-45;6" gives (1.23, -0.45, 0.06).
        return new Vector3(System.Convert.ToInt32(split[0])/100f, System.Convert.ToInt32(split[1])/100f, System.Convert.ToInt32(split[2])/100f);
    }
    public float GetBestTime()
    {
        return BestTime50;
    }
}
