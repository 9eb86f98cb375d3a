/*
 * Shows one tutorial child at a time and hides it when the matching steering input arrives. While
 * a tutorial is shown, the car's left and right buttons are released. Hiding closes the popup and
 * sets the time scale back to 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialInfo : MonoBehaviour
{
    private CarController _car;

    public List<GameObject> TutorialChilds;

    /// <summary>
    /// Index of the child being shown, or -1 when none is shown.
    /// </summary>
    private int _currentTutorial = -1;

    void Start()
    {
        _car = FindObjectOfType<CarController>();
    }

    public void HideTutorial(int id)
    {
        // Calls for any id other than the one shown do nothing.
        if (id != _currentTutorial) return;

        TutorialChilds[_currentTutorial].SetActive(false);
        _currentTutorial = -1;
        GetComponent<Ricimi.Popup>().Close();
        Time.timeScale = 1.0f;
    }

    public void ShowTutorial(int id)
    {
        if (_car == null) _car = FindObjectOfType<CarController>();

        // Releases any held steering buttons before the tutorial is shown.
        _car.Btn_RightDeactivate();
        _car.Btn_LeftDeactivate();

        for (var i = 0; i < TutorialChilds.Count; i++)
        {
            // Only the child at id is active; an id outside the list hides them all.
            TutorialChilds[i].SetActive(i == id);
        }

        _currentTutorial = id;
    }

    void Update()
    {
        if (_currentTutorial <= -1) return;

        // Tutorial 1 closes on a horizontal axis of 0.4 or more, or on the left key or button;
        // tutorial 0 closes on -0.4 or less, or on the right key or button.
        if (_currentTutorial == 1 && TutorialChilds[1].activeSelf)
        {
            if ((Input.GetAxisRaw("Horizontal") >= 0.4f) || Input.GetKey(KeyCode.LeftArrow) || Input.GetButton("Left"))
            {
                HideTutorial(1);
            }
        }
        else if (_currentTutorial == 0 && TutorialChilds[0].activeSelf)
        {
            if ((Input.GetAxisRaw("Horizontal") <= -0.4f) || Input.GetKey(KeyCode.RightArrow) || Input.GetButton("Right"))
            {
                HideTutorial(0);
            }
        }
    }




}
