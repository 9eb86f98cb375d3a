/*
 * A loading popup for ghosts, with two modes. With no level pending, Update closes it and stops
 * loading once GhostNetwork stops loading. After StartingUpLevel, it hides the close button, swaps
 * the text after 2 s and, at 3 s, starts the track via MainController.
 */
using UnityEngine;
using UnityEngine.UI;

public class GhostLoadingPopUp : MonoBehaviour
{
    private bool _closing;

    public Text LoadingText;

    public GameObject CloseButtonGameObject;

    private int _levelId;

    private float _fakeLoading;

    private bool _textChanged;

    private void OnEnable()
    {
        LoadingText.text = LocalizationLoader.Instance.GetText("Locale.GhostLoading", true);
        _fakeLoading = 0f;
        _textChanged = false;
        // A level id of -1 means no level is pending.
        _levelId = -1;
        _closing = false;
        CloseButtonGameObject.SetActive(true);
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
    }

    public void StartingUpLevel(int id)
    {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Star1);

        _levelId = id;

        CloseButtonGameObject.SetActive(false);
    }

    private void Update()
    {
        // The level timer takes priority over the loading check while a level is pending.
        if (_levelId >= 0)
        {
            _fakeLoading += Time.deltaTime;

            if (!_textChanged)
            {
                if (_fakeLoading > 2f)
                {
                    _textChanged = true;
                    LoadingText.text = LocalizationLoader.Instance.GetText("Locale.GhostLoadingStarting", true);
                }
            }

            // If a UIController instance exists, nothing starts and the timer keeps counting.
            if (_fakeLoading >= 3f && UIController.Instance == null)
            {
                FindObjectOfType<MainController>().StartTrack(_levelId);
                _levelId = -1;

                GetComponent<Ricimi.Popup>().Close();
            }

            return;
        }

        // The _closing flag, shared with CloseButton, makes Close run only once.
        if (_closing || GhostNetwork.Instance.GhostLoading)
        {
            return;
        }

        _closing = true;

        GetComponent<Ricimi.Popup>().Close();

        GhostNetwork.Instance.StopLoading();
    }
}
