/*
 * Holds references to the race HUD texts and the race-over panel, and shows or hides its own
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceUi : MonoBehaviour
{
    public Text LapCounter;
    public Text Position;

    public RaceOverUi RaceOverUi;
    public Text TotalTime;

    private bool _showingEnd;

    public void SetEnabled(bool enable)
    {
        gameObject.SetActive(enable);
    }
}
