/*
 * Fills the pause screen with the current race name, best time and three target times each time it
 * is enabled. A value of 0 or less shows "-". With no loader or current scene it returns early and
 * keeps the old text.
 */
using Ricimi;
using UnityEngine;

public class PauseUi : MonoBehaviour {
    public UnityEngine.UI.Text RaceName;
    public UnityEngine.UI.Text BestTime;
    public UnityEngine.UI.Text Target1;
    public UnityEngine.UI.Text Target2;
    public UnityEngine.UI.Text Target3;

    private void OnEnable() {
        if (SceneLoader.Instance == null || SceneLoader.Instance.Current == null)
            return;
            
        RaceName.text = SceneLoader.Instance.Current.VisibleName;
        float time = SceneLoader.Instance.Current.Storage.GetBestTime();
        BestTime.text = string.Format("{0}", time > 0 ? Utils.FormatTime(time) : "-");
        time = SceneLoader.Instance.Current.Target1;
        Target1.text = string.Format("{0}", time > 0 ? Utils.FormatTime(time) : "-");
        time = SceneLoader.Instance.Current.Target2;
        Target2.text = string.Format("{0}", time > 0 ? Utils.FormatTime(time) : "-");
        time = SceneLoader.Instance.Current.Target3;
        Target3.text = string.Format("{0}", time > 0 ? Utils.FormatTime(time) : "-");
    }
}
