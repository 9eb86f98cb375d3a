using System.Collections;
using Ricimi;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The race scene's UI hub: the mode's HUD, the countdown, pause, restart and the way back to the
/// menu. Instance is null outside a track.
/// </summary>
public class UIController : MonoBehaviour
{
    private const int CountDownSeconds = 3;
    private const float TutorialTimeScale = 0.1f;

    public static UIController Instance { get; private set; }

    public ChallengeUi ChallengeUi;
    public PracticeUi PracticeUi;
    public RaceUi RaceUi;
    public Popup PausePopUp;
    public StartInfo StartInfo;
    public Text CountDownText;
    public TutorialInfo TutorialInfo;

    public GameObject GhostReference;
    public GameObject GhostChallengeReference;
    public Material GhostMaterial;
    public Material GhostChallengeMaterial;

    /// <summary>
    /// True from a restart until its countdown ends, while the car is put back, so triggers and hits
    /// on the way are ignored.
    /// </summary>
    public bool Rewind { get; private set; }

    /// <summary>
    /// True until the level's countdown ends; the car does not drive and the clock does not run.
    /// </summary>
    public bool CountDownRunning { get; private set; }

    private CarController _car;
    private bool _restartingOnNoInternet;

    private void Awake()
    {
        Instance = this;
        CountDownRunning = true;
        _car = FindObjectOfType<CarController>();
    }

    private void Start()
    {
        // A track opened on its own has no loading to wait for.
        if (SceneLoader.Instance == null || !SceneLoader.Instance.IsLoading)
        {
            StartCountDown();
        }
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void UpdateGameMode(GameMode mode)
    {
        ChallengeUi.SetEnabled(mode == GameMode.Challenge);
        PracticeUi.SetEnabled(mode == GameMode.Practice);
        RaceUi.SetEnabled(mode != GameMode.Challenge && mode != GameMode.Practice);
    }

    /// <summary>
    /// Main.StartLevel calls this once the loading cover is gone; ButtonRestart calls it again.
    /// </summary>
    public void StartCountDown()
    {
        StopAllCoroutines();
        StartCoroutine(CountDown());
    }

    private IEnumerator CountDown()
    {
        CountDownRunning = true;
        _car.Btn_LeftDeactivate();
        _car.Btn_RightDeactivate();
        StartInfo.gameObject.SetActive(true);
        if (SceneLoader.Instance != null && SceneLoader.Instance.Current != null)
        {
            StartInfo.SetInfo();
        }
        CountDownText.gameObject.SetActive(true);
        for (var i = CountDownSeconds; i > 0; i--)
        {
            CountDownText.text = i.ToString();
            yield return new WaitForSeconds(1f);
        }
        CountDownText.gameObject.SetActive(false);
        StartInfo.gameObject.SetActive(false);
        CountDownRunning = false;
        Rewind = false;
    }

    public void ButtonRestart()
    {
        if (_restartingOnNoInternet) return;

        if (NoInternetBlocksRestart())
        {
            _restartingOnNoInternet = true;
            Time.timeScale = 0f;
            MenuPopUpContainer.Instance.ShowNoInternet();
            return;
        }

        Rewind = true;
        ClosePause();
        Time.timeScale = 1f;
        ChallengeUi.CloseButtons();
        TrackController.Instance.RestartChallenge();
        TrackController.Instance.EnableTriggers();
        _car.ResetToStart();
        foreach (var resetObject in TrackController.Instance.Root.GetComponentsInChildren<ResetObject>(true))
        {
            resetObject.Reset();
        }
        var ghost = FindObjectOfType<Ghost>();
        if (ghost != null) ghost.ResetToStart();
        UpdateGameMode(GameModeController.Instance.CurrentMode);
        ChallengeUi.CollectModeAdd(true);
        StartCountDown();
    }

    /// <summary>
    /// Offline players without a purchase may not restart tracks from NoInternetPopupTrack on.
    /// </summary>
    private static bool NoInternetBlocksRestart()
    {
        return RemoteSettingLoader.NoInternetPopupEnabled
               && Application.internetReachability == NetworkReachability.NotReachable
               && SaveGame.Instance.IAPDone <= 0
               && SceneLoader.Instance != null
               && SceneLoader.Instance.GetSceneNumber(SceneLoader.Instance.Current) >= RemoteSettingLoader.NoInternetPopupTrack;
    }

    public void ClearRestarttingOnNoInterenetPopUp()
    {
        _restartingOnNoInternet = false;
    }

    public void ButtonPause()
    {
        if (PausePopUp.gameObject.activeSelf || TrackController.Instance.RaceOver) return;
        AudioController.Instance.Play(AudioTag.AudioTagEffect.ButtonSmall);
        _car.Btn_LeftDeactivate();
        _car.Btn_RightDeactivate();
        Time.timeScale = 0f;
        PausePopUp.Open();
        PausePopUp.GetComponent<MenuPanel>().Activate(true);
    }

    public void Resume()
    {
        ClosePause();
        Time.timeScale = 1f;
    }

    private void ClosePause()
    {
        if (!PausePopUp.gameObject.activeSelf) return;
        PausePopUp.Close();
        CustomInputController.Instance.ClearIngamePopUps();
    }

    public void ButtonToMenu()
    {
        StopAllCoroutines();
        ChallengeUi.RaceOverUi.DisableEndRoutine();
        ClosePause();
        CustomInputController.Instance.ClearIngamePopUps();
        Time.timeScale = 1f;
        if (GhostNetwork.Instance != null) GhostNetwork.Instance.ClearGhost();
        GameModeController.Instance.DevModeEnabled = false;
        AudioController.Instance.SwitchMusics(true);
        SceneLoader.Instance.RemoveCurrentLevel();
        Main.Instance.ShowMenu(MenuType.Main);
    }

    public void ButtonSendGhost()
    {
        GhostNetwork.Instance.SendGhost();
    }

    public void ShowTutorial(int id)
    {
        TutorialInfo.GetComponent<Popup>().Open();
        TutorialInfo.ShowTutorial(id);
        Time.timeScale = TutorialTimeScale;
    }
}
