/*
 * Fills the pre-start info panel for the current scene. Only Challenge mode sets any text; the
 * other modes leave the labels as they are.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartInfo : MonoBehaviour
{
    public Text InfoText;
    public Text InfoTarget;

    public void SetInfo()
    {
        switch (SceneLoader.Instance.Current.Mode)
        {
            case GameMode.Race:
                break;
            case GameMode.TimeTrial:
                break;
            case GameMode.Practice:
                break;
            case GameMode.Challenge:
                LocalizationLoader.Instance.SetText(InfoText, "Locale.BeatTheTime");
                if (SceneLoader.Instance.Current.CollectableCount > 0)
                {
                    var tokenText = LocalizationLoader.Instance.GetText("Locale.BeatTheTimeCollect");
                    // The localized template gets the collectable count and the text just set as
                    // its two format arguments.
                    InfoText.text = string.Format(tokenText, SceneLoader.Instance.Current.CollectableCount, InfoText.text);
                }
                var target = SceneLoader.Instance.Current.Target1;
                // A target of 0 or less shows "-" instead of a time.
                InfoTarget.text = string.Format("{0}", target > 0 ? Utils.FormatTime(target) : "-");
                break;
        }
    }
}
