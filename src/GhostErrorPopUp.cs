/*
 * Shows a localized ghost error chosen by the enum, and on close stops ghost loading and also
 * closes the loading popup if it is open.
 */
using UnityEngine;
using UnityEngine.UI;

public class GhostErrorPopUp : MonoBehaviour
{
    public Text ErrorText;

    private bool _closing;

    public enum GhostError
    {
        SendingFailed,
        LoadingFailed,
        LevelCannotBeOpened
    }
    
    /// <summary>
    /// Entries are in the same order as GhostError and indexed by its integer value, so a new enum
    /// member needs an entry here.
    /// </summary>
    private static readonly string[] ErrorTexts = new[]
    {
        "Locale.GhostErrorSendFailed",
        "Locale.GhostErrorLoadingFailed",
        "Locale.GhostErrorOpeningFailed"
    };

    public void ShowError(GhostError errorType)
    {
        _closing = false;
        
        // ShowError clears _closing, so the popup can be closed again each time it is shown.
        ErrorText.text = LocalizationLoader.Instance.GetText(ErrorTexts[(int) errorType], true);
    }

    public void CloseButton()
    {
        if (_closing)
        {
            return;
        }

        _closing = true;

        GetComponent<Ricimi.Popup>().Close();
        
        GhostNetwork.Instance.StopLoading();

        if (MenuPopUpContainer.Instance.GhostLoadingPopup.gameObject.activeSelf)
        {
            MenuPopUpContainer.Instance.GhostLoadingPopup.Close();
        }
    }
}
