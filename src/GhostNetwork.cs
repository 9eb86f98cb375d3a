/*
 * Downloads and uploads shared ghost runs and holds the loaded one for Ghost to replay. GetGhost
 * starts a download, and ReadGhostData turns the JSON reply into a track, a car id, a time and a
 * map from lap time to sample, then asks the loading popup to start that level. Ghost.Start later
 * reads GhostTime, GhostCarId and GhostData through the static Instance. SendGhost posts the
 * current scene's stored ghost and shares the returned id with localized text. StopLoading clears
 * GhostLoading and stops any running transfer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MiniJSON;
using UnityEngine;

public class GhostNetwork : MonoBehaviour {

    /// <summary>
    /// Assigned in Start, so it stays null until this component has started; callers check it for
    /// null.
    /// </summary>
    public static GhostNetwork Instance { get; private set; }
    private const string GhostUrl = "https://ghostshare.example/bestrallyshare/Rally.php";
    private const string GhostShareUrl = "https://ghostshare.example/bestrallyshare/?f=";
    private const int ShareStartCount = 7;
    private const string GameName = "BEST RALLY";

    [HideInInspector]
    public bool GhostLoading;
    [HideInInspector]
    public int GhostCarId;
    [HideInInspector]
    public float GhostTime;

    public Dictionary<float, GhostData> GhostData;



    #region UNITY_METHODS
    private void Start()
    {
        Instance = this;
    }

    #endregion


    #region NETWORK_METHODS
    public void GetGhost(string id) {
        GhostLoading = true;
        MenuPopUpContainer.Instance.OpenGhostLoading();
        StartCoroutine(DownloadGhost(id));
    }

    private IEnumerator DownloadGhost(string id) {
        var loadingUrl = string.Format("{0}?f={1}", GhostUrl,id);
        var www = new WWW(loadingUrl);

        yield return www;
        if (!string.IsNullOrEmpty(www.error)) {
            GhostLoading = false;
            MenuPopUpContainer.Instance.OpenGhostError(GhostErrorPopUp.GhostError.LoadingFailed);
        } 
        else {
            var levelDataReceived = Encoding.UTF8.GetString(www.bytes);
            var hasError = false;
            // A reply that is empty or contains the text error anywhere counts as a failure before
            // any parsing happens.
            if (string.IsNullOrEmpty(levelDataReceived) || levelDataReceived.Contains("error")) {
                hasError = true;
            } else {
                hasError = ReadGhostData(levelDataReceived);
            }
            if (hasError) {
                MenuPopUpContainer.Instance.OpenGhostError(GhostErrorPopUp.GhostError.LevelCannotBeOpened);
                GhostLoading = false;
            }
        }
    }

    /// <summary>
    /// Returns true on failure and false on success. The JSON needs a Track key that
    /// SceneLoader.ParseGhost maps to an index above -1; CarId and Time default to 0 when absent.
    /// Every other key is a lap time, and its value is a sample string.
    /// </summary>
    public bool ReadGhostData(string loadedJson) {
        Dictionary<string, object> loadedObject = Json.Deserialize(loadedJson) as Dictionary<string, object>;
        if (loadedObject != null && loadedObject.ContainsKey("Track"))
        {
            var trackName = loadedObject.ContainsKey("Track") ? Convert.ToString(loadedObject["Track"]) : string.Empty;
            var levelIndex = SceneLoader.Instance.ParseGhost(trackName);
            if (levelIndex > -1)
            {
                GhostCarId = loadedObject.ContainsKey("CarId") ? Convert.ToInt32(loadedObject["CarId"]) : 0;
                GhostTime = loadedObject.ContainsKey("Time") ? Convert.ToSingle(loadedObject["Time"]) : 0f;

                GhostData = new Dictionary<float, GhostData>();
                foreach (var entry in loadedObject)
                {
                    if (!entry.Key.Equals("CarId") && !entry.Key.Equals("Track") && !entry.Key.Equals("Time"))
                    {
                        // Invariant parsing keeps a key such as 12.35 readable on devices whose
                        // culture uses a decimal comma.
                        GhostData.Add(float.Parse(entry.Key, NumberFormatInfo.InvariantInfo), ToGhostData(entry.Value as string));
                    }
                }

                // Success starts the level from here, so this method does more than parse.
                MenuPopUpContainer.Instance.GhostLoadingPopup.GetComponent<GhostLoadingPopUp>().StartingUpLevel(levelIndex);
                GhostLoading = false;
            }
            else
            {
                return true;
            }
        }
        else
        {
            return true;
        }
        return false;
    }

    public void SendGhost() {
        var ghostData = SceneLoader.Instance.Current.Storage.GetGhostDataForChallenge();
        GhostLoading = true;

        // A payload under ten characters is treated as having no usable ghost and is not uploaded.
        if (string.IsNullOrEmpty(ghostData) || ghostData.Length <10) {
            MenuPopUpContainer.Instance.OpenGhostError(GhostErrorPopUp.GhostError.SendingFailed);
        } else {
            StartCoroutine(UploadGhost(ghostData));
        }
    }


    private IEnumerator UploadGhost(string json) {
        WWWForm form = new WWWForm();
        form.AddField("g", json);
        var www = new WWW(GhostUrl, form);

        yield return www;
        if (!string.IsNullOrEmpty(www.error)) {
            GhostLoading = false;
            MenuPopUpContainer.Instance.OpenGhostError(GhostErrorPopUp.GhostError.SendingFailed);
        } else {
            GhostLoading = false;
            // The reply body is the share id, which is appended to the share text; that text ends
            // with the share page prefix.
            var shareId = Encoding.UTF8.GetString(www.bytes);
            if (string.IsNullOrEmpty(shareId) || shareId.Contains("error")) {
                MenuPopUpContainer.Instance.OpenGhostError(GhostErrorPopUp.GhostError.SendingFailed);
            } else {
                ShareSheet.Share(GetShareText() + shareId);
            }
        }
    }

    private static string GetShareText() {
        // Random.Range with int arguments excludes the upper bound, so the suffix runs from 1 to
        // ShareStartCount, here 1 to 7.
        var randomShareStart = string.Format("Locale.ShareStart{0}", UnityEngine.Random.Range(1, ShareStartCount + 1));
        var shareTextStart = LocalizationLoader.Instance.GetText(randomShareStart);
        shareTextStart = string.Format(shareTextStart, GameName);
        var bestTime = SceneLoader.Instance.Current.Storage.GetBestTime();
        var ghostTime = Utils.FormatTime(bestTime);
        var shareTextMiddle = LocalizationLoader.Instance.GetText("Locale.ShareMiddle");
        shareTextMiddle = string.Format(shareTextMiddle, SceneLoader.Instance.Current.VisibleName, ghostTime);
        return string.Format("{0} {1} {2}", shareTextStart, shareTextMiddle, GhostShareUrl);
    }

    #endregion

    #region DATA_METHODS
    /// <summary>
    /// A sample is a position, a bar, then Euler angles in degrees, each as three
    /// semicolon-separated integers in hundredths; 150;-20;3 becomes (1.5, -0.2, 0.03). A g
    /// anywhere in the string marks the goal sample.
    /// </summary>
    private static GhostData ToGhostData(string sample) {
        var posAndRot = sample.Split('|');
        return new GhostData { position = StringToVector3(posAndRot[0]), rotation = Quaternion.Euler(StringToVector3(posAndRot[1])), inGoal = sample.Contains("g")};
    }

    public void ClearGhost() {

        if (GhostData != null)
        {
            GhostData.Clear();
        }
        // Zeroing GhostTime makes the next Ghost.Start fall back to the scene's stored ghost.
        GhostTime = 0f;
    }

    private static Vector3 StringToVector3(string vec) {
		var parts = vec.Split(';');
		return new Vector3(Convert.ToInt32(parts[0]) / 100.0f, Convert.ToInt32(parts[1]) / 100.0f, Convert.ToInt32(parts[2]) / 100.0f);
    }

    #endregion

    public void StopLoading() {
        GhostLoading = false;
        // Stops a pending download or upload, so its result popups never open.
        StopAllCoroutines();
    }
}
