/*
 * The send button ignores repeat taps until the popup is re-enabled. It logs an analytics event,
 * asks UIController to send the ghost if one exists, and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class GhostBeatedPopUp : MonoBehaviour
{
    public Text TimeDiffText;

    private bool _closing;

    private void OnEnable()
    {
        _closing = false;
    }

    public void ButtonSendChallenge()
    {
        if (_closing)
        {
            return;
        }

        _closing = true;
        
        CustomAnalytics.Instance.CustomEvent(CustomAnalytics.ChallengeDonePopUp);

        if (UIController.Instance != null)
        {
            UIController.Instance.ButtonSendGhost();
        }
        
        GetComponent<Ricimi.Popup>().Close();
    }
}
