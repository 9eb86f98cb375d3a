/*
 * Keeps a single, persistent container that opens and closes the menu's pop-ups and controls the
 * camera that renders them. The Open and Show methods open a pop-up, activate its MenuPanel where
 * it has one, and turn PopUpCamera on. Update turns the camera off once every listed pop-up is
 * inactive and no info message is showing. The no-ads pop-up has extra state: _hideNoAdsTimer
 * closes it after a brief showing, and _timerUpdateTimer controls when its trial countdown is
 * refreshed. OpenDevGhostPopUp stores a track id and scene name that DevGhostButton uses later,
 * and localized texts are refreshed whenever the language changes.
 */
using Ricimi;


using UnityEngine;
using UnityEngine.UI;

public class MenuPopUpContainer : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently woken container replaces any earlier one.
    /// </summary>
    public static MenuPopUpContainer Instance { get; private set; }

    public Popup LanguagePopUp;
    public Popup Credits;
    public Popup CarPopup;
    public Popup NoAdsPopup;
    public Popup TestDrivePopup;
    public Popup CarIapPopup;
    public Popup NoInternetPopup;

    public Popup GhostLoadingPopup;
    public Popup GhostErrorPopup;
    public Popup GhostSharePopup;
    public Popup GhostVictoryPopup;
    public Popup GameEndPopup;

    public Popup DevModePopup;
    public Popup DevModeBeatenPopup;

    public Popup PurchasePopup;
    public Popup PurchaseChapterPopup;

    public Text NoAdsText;
    public Text NoAdsPrize;
    public Text NoAdsTrialText;

    public Text InfoPopUp;

    public Camera PopUpCamera;

    public Text AnyPurchaseWillRemoveAds;

    /// <summary>
    /// True while ShowInfo is running; it blocks new info messages and stops Update from turning
    /// the camera off.
    /// </summary>
    bool _showing;
    float _timerUpdateTimer;
    bool _ghostShareOpened;
    MainController _mainController;
    /// <summary>
    /// A positive value counts down to closing the no-ads pop-up; -1 means no close is pending.
    /// </summary>
    float _hideNoAdsTimer;
    /// <summary>
    /// _trackId and _sceneName are written by OpenDevGhostPopUp and read later by DevGhostButton.
    /// </summary>
    int _trackId;
    string _sceneName;

    void Awake()
    {
        _mainController = FindObjectOfType<MainController>();
        // These two pop-ups start hidden so that Update's all-inactive check can turn the camera
        // off.
        LanguagePopUp.gameObject.SetActive(false);
        Credits.gameObject.SetActive(false);
        // UpdateTexts runs again after every language change.
        SmartLocalization.LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
        Instance = this;
        // The container survives scene loads, so _mainController keeps the reference found when it
        // woke.
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        var position = GetComponent<RectTransform>().localPosition;
        position.z = -200;
        GetComponent<RectTransform>().localPosition = position;
        // On iPhone X the scaler matches more toward height and the car pop-up is raised 25 units.
        // On every device the car pop-up then starts hidden, with its x position set to 0.
        if (DeviceSettings.IsIphoneX)
        {
            GetComponent<CanvasScaler>().matchWidthOrHeight = 0.35f;
            var pos = CarPopup.GetComponent<RectTransform>().anchoredPosition;
            pos.y += 25f;
            CarPopup.GetComponent<RectTransform>().anchoredPosition = pos;
        }
        CarPopup.gameObject.SetActive(false);
        position = CarPopup.GetComponent<RectTransform>().anchoredPosition;
        position.x = 0f;
        CarPopup.GetComponent<RectTransform>().anchoredPosition = position;
    }

    void OnLanguageChanged(SmartLocalization.LanguageManager languagemanager)
    {
        UpdateTexts();
    }

    void UpdateTexts()
    {
        // Passing true includes inactive children, so hidden pop-ups are localized too. A Text
        // whose object is named Locale.X receives the text stored under the key Locale.X.
        var uiTexts = GetComponentsInChildren<Text>(true);
        foreach (var uiText in uiTexts)
        {
            if (uiText.gameObject.name.StartsWith("Locale."))
            {
                LocalizationLoader.Instance.SetText(uiText, uiText.gameObject.name);
            }
        }

        var textMeshes = GetComponentsInChildren<TextMesh>(true);
        foreach (var textMesh in textMeshes)
        {
            if (textMesh.gameObject.name.StartsWith("Locale."))
            {
                LocalizationLoader.Instance.SetText(textMesh, textMesh.gameObject.name);
            }
            else
            {
                // A TextMesh without the prefix keeps its text but gets the current language's
                // font.
                LocalizationLoader.Instance.SetTextFont(textMesh);
            }
        }
    }

    void Update()
    {
        // The camera goes off only when all sixteen listed pop-ups are inactive and no info
        // message is showing. A new Popup field must be added to this check, or the camera can
        // switch off while that pop-up is open.
        if (!LanguagePopUp.gameObject.activeSelf &&
            !Credits.gameObject.activeSelf &&
            !CarPopup.gameObject.activeSelf &&
            !NoAdsPopup.gameObject.activeSelf &&
            !TestDrivePopup.gameObject.activeSelf &&
            !CarIapPopup.gameObject.activeSelf &&
            !NoInternetPopup.gameObject.activeSelf &&
            !GhostLoadingPopup.gameObject.activeSelf &&
            !GhostErrorPopup.gameObject.activeSelf &&
            !GhostSharePopup.gameObject.activeSelf &&
            !GhostVictoryPopup.gameObject.activeSelf &&
            !GameEndPopup.gameObject.activeSelf &&
            !DevModePopup.gameObject.activeSelf &&
            !DevModeBeatenPopup.gameObject.activeSelf &&
            !PurchasePopup.gameObject.activeSelf &&
            !PurchaseChapterPopup.gameObject.activeSelf &&
            !_showing)
        {
            PopUpCamera.enabled = false;
        }

        if (NoAdsPopup.gameObject.activeSelf)
        {
            // Uses unscaled time, so the trial refresh runs even when Time.timeScale is 0. After
            // the value drops below zero, the refresh runs on every frame while the pop-up stays
            // open.
            _timerUpdateTimer -= Time.unscaledDeltaTime;
            if (_timerUpdateTimer < 0f)
            {
                var timer = CarModifier.Instance.GetTrialTimer();
                // A positive trial time is shown as minutes left and makes the label's parent
                // visible; otherwise the parent is hidden. SetActive is called only when the state
                // actually changes.
                if (timer > 0)
                {
                    NoAdsTrialText.text = Utils.FormatMinutesLeft(timer);
                    if (!NoAdsTrialText.transform.parent.gameObject.activeSelf) NoAdsTrialText.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    if (NoAdsTrialText.transform.parent.gameObject.activeSelf) NoAdsTrialText.transform.parent.gameObject.SetActive(false);
                }
            }

            if (DeviceSettings.RunningOnTV)
            {
                // On TV, the price block (the grandparent of NoAdsPrize) is visible only while the
                // main controller's object is active.
                NoAdsPrize.transform.parent.parent.gameObject.SetActive(_mainController.gameObject.activeSelf);
            }
        }

        // The auto-close countdown uses scaled time. For example, a value of 1.75 at 60 fps lasts
        // about 105 frames before Close is called. It never advances while timeScale is 0.
        if (_hideNoAdsTimer <= 0f) return;
        _hideNoAdsTimer -= Time.deltaTime;
        if (_hideNoAdsTimer <= 0f)
        {
            NoAdsPopup.Close();
        }
    }

    void OnDisable()
    {
        // Disabling the object stops its coroutines, so ShowInfo's cleanup would not run. The flag
        // and message are reset here instead.
        _showing = false;
        InfoPopUp.transform.parent.gameObject.SetActive(false);
    }

    public void ShowNoAdsFast()
    {
        // The timer must be set after ShowNoAds, because ShowNoAds resets it to -1. Setting
        // _timerUpdateTimer to -1 makes the next Update refresh the trial text at once.
        if (SaveGame.Instance.IAPDone > 0) return;
        ShowNoAds();
        _hideNoAdsTimer = 1.75f;
        _timerUpdateTimer = -1f;
    }

    public void ShowNoAds()
    {
        // Nothing is shown after any purchase, or while Resets is still 0.
        if (SaveGame.Instance.IAPDone > 0 ||
            SaveGame.Instance.Resets == 0) return;

        UpdateTryCounter();
        // Cancels any close still pending from an earlier ShowNoAdsFast.
        _hideNoAdsTimer = -1f;
        if (UnityIAPManager.Instance != null)
        {
            NoAdsPrize.text = UnityIAPManager.Instance.GetNoAdsPrize();
        }

        if (DeviceSettings.RunningOnTV)
        {
            NoAdsPrize.transform.parent.parent.gameObject.SetActive(_mainController.gameObject.activeSelf);
        }

        NoAdsPopup.Open();
        var anim = NoAdsPopup.GetComponent<Animator>();
        // If the animator is still in its Close state, Open is restarted on all layers from time
        // 0, so the pop-up does not stay in its closing animation.
        if (anim.GetCurrentAnimatorStateInfo(0).IsName("Close"))
        {
            anim.Play("Open", -1, 0f);
        }
        PopUpCamera.enabled = true;
    }

    public void UpdateTryCounter()
    {
        // Uses the saved ISShownCount if it exists; otherwise it adds the two remote values, for
        // example 3 + 2 gives 5. The result fills the {0} slot of the localized sentence.
        var tries = GameDataController.Exists("ISShownCount")
            ? GameDataController.Load<int>("ISShownCount")
            : RemoteSettingLoader.AdCounter + RemoteSettingLoader.AdCounterIncreaseAtStart;
        NoAdsText.text = string.Format(LocalizationLoader.Instance.GetText("Locale.AdInXTries", true), tries);
    }

    public void CloseCarPopUp()
    {
        // Returns early when the pop-up is already hidden, so the sound, the close and the panel
        // pop happen only once per opening.
        if (!CarPopup.gameObject.activeSelf) return;
        AudioController.Instance.Play(AudioTag.AudioTagEffect.PopUp);
        CarPopup.Close();
        CustomInputController.Instance.PopPanel();
        // With no UIController instance, closing the car pop-up leads straight to the no-ads
        // offer, which still applies its own checks.
        if (UIController.Instance == null)
            ShowNoAds();
    }

    public void GameEndPopUpOpen()
    {
        // The GEND flag is saved before opening, so this pop-up appears at most once and never on
        // TV.
        if (GameDataController.Exists("GEND")) return;
        if (DeviceSettings.RunningOnTV) return;
        GameDataController.Save(true, "GEND");
        GameEndPopup.Open();
        GameEndPopup.GetComponent<MenuPanel>().Activate(true);
        PopUpCamera.enabled = true;
    }

    public void ShowNoInternet()
    {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Failed);
        NoInternetPopup.Open();
        NoInternetPopup.GetComponent<MenuPanel>().Activate(true);
        PopUpCamera.enabled = true;

        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Notification(TapticPlugin.NotificationFeedback.Warning);
    }

    public void OpenCarPopUp()
    {
        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Heavy);
        CarPopup.Open();
        CarPopup.GetComponent<MenuPanel>().Activate(true);
        PopUpCamera.enabled = true;
        // Cancels the auto-close and closes the no-ads pop-up, so it is never shown together with
        // the car pop-up.
        _hideNoAdsTimer = -1f;
        NoAdsPopup.Close();
    }

    public void ShowInfoPopUp(string info)
    {
        // A message that arrives while another is showing is dropped; the current text is not
        // replaced.
        if (_showing) return;
        LocalizationLoader.Instance.SetText(InfoPopUp, info);
        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Notification(TapticPlugin.NotificationFeedback.Warning);
        StartCoroutine(ShowInfo());
    }

    public void ShowGhostVictory(float timeDiff)
    {
        // Shows the difference with two decimals, so 1.234 becomes "1.23".
        GhostVictoryPopup.GetComponent<GhostBeatedPopUp>().TimeDiffText.text = string.Format("{0:0.00}", timeDiff);
        GhostVictoryPopup.Open();
        GhostVictoryPopup.GetComponent<MenuPanel>().Activate(true);
        PopUpCamera.enabled = true;
    }

    /// <summary>
    /// Shows the message's parent for just over 2 s of scaled time. It plays Close only if the
    /// animator is in its Open state, then waits about 0.3 s before hiding the message and clearing
    /// _showing.
    /// </summary>
    System.Collections.IEnumerator ShowInfo()
    {
        _showing = true;
        PopUpCamera.enabled = true;
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Star1);
        InfoPopUp.transform.parent.gameObject.SetActive(true);
        var timer = 0f;
        while (timer <= 2f)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        var animator = InfoPopUp.transform.parent.GetComponent<Animator>();
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Open"))
        {
            animator.Play("Close");
        }

        timer = 0f;
        while (timer <= 0.3f)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        _showing = false;
        InfoPopUp.transform.parent.gameObject.SetActive(false);
        // Keeps the camera on only while a pop-up is still showing; Update turns it off later once
        // every listed pop-up is inactive and no info message is showing.
        PopUpCamera.enabled = GetComponentInChildren<Popup>() != null;
    }

    public void OpenCredits()
    {
        Credits.Open();
        Credits.GetComponent<MenuPanel>().Activate(true);
        PopUpCamera.enabled = true;
        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Notification(TapticPlugin.NotificationFeedback.Success);
    }

    public void OpenGhostError(GhostErrorPopUp.GhostError error)
    {
        GhostErrorPopup.GetComponent<GhostErrorPopUp>().ShowError(error);
        GhostErrorPopup.Open();
        GhostErrorPopup.GetComponent<MenuPanel>().Activate(true);
        PopUpCamera.enabled = true;
        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Notification(TapticPlugin.NotificationFeedback.Error);
    }

    public void OpenGhostShare()
    {
        GhostSharePopup.Open();
        GhostSharePopup.GetComponent<MenuPanel>().Activate(true);
        PopUpCamera.enabled = true;
    }

    public void OpenGhostLoading()
    {
        GhostLoadingPopup.Open();
        GhostLoadingPopup.GetComponent<MenuPanel>().Activate(true);
        PopUpCamera.enabled = true;
    }

    public void ButtonSendGhost()
    {
        // Logs the event and forwards to UIController when one exists; the share pop-up closes in
        // either case.
        CustomAnalytics.Instance.CustomEvent(CustomAnalytics.ChallengeDone, null);
        if (UIController.Instance != null)
        {
            UIController.Instance.ButtonSendGhost();
        }
        GhostSharePopup.Close();
    }

    public void OpenLanguagePopUp()
    {
        LanguagePopUp.Open();
        LanguagePopUp.GetComponent<MenuPanel>().Activate(true);
        PopUpCamera.enabled = true;
        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Midium);
    }

    public void ButtonNoAds()
    {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Star3);
        UnityIAPManager.Instance.BuyNoAds();
        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Midium);
    }

    public void OpenCarIapPopUp(int carId)
    {
        // CarIapUi opens its own pop-up, so unlike the other openers this method does not activate
        // a MenuPanel.
        CarIapPopup.GetComponent<CarIapUi>().OpenPopUp(carId);
        PopUpCamera.enabled = true;
        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Midium);
    }

    public void OpenTestDrivePopUp(int carId)
    {
        TestDrivePopup.GetComponent<CarTrialUi>().OpenPopUp(carId);
        TestDrivePopup.GetComponent<MenuPanel>().Activate(true);
        PopUpCamera.enabled = true;
        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Midium);
    }

    public void OpenPurchasePopUp()
    {
        PurchasePopup.Open();
        PurchasePopup.GetComponent<MenuPanel>().Activate(true);
        PopUpCamera.enabled = true;
        if (SettingsController.Instance.Haptics) TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Midium);
    }

    public void OpenPurchaseChapterPopUp()
    {
        PurchaseChapterPopup.Open();
        PurchaseChapterPopup.GetComponent<MenuPanel>().Activate(true);
        PopUpCamera.enabled = true;
        if (SettingsController.Instance.Haptics) TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Midium);
    }

    public void OpenDevGhostPopUp(int trackId, string sceneName)
    {
        // Ignored while the car purchase or test-drive pop-up is open, so the stored track and
        // scene stay unchanged.
        if (CarIapPopup.gameObject.activeSelf || TestDrivePopup.gameObject.activeSelf)
            return;
        _trackId = trackId;
        _sceneName = sceneName;
        DevModePopup.Open();
        DevModePopup.GetComponent<MenuPanel>().Activate(true);
        PopUpCamera.enabled = true;
        if (SettingsController.Instance.Haptics) TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Midium);
    }

    public void DevGhostButton(bool enable)
    {
        // When enabled, this loads the text asset at DevGhost/<scene name> and passes its UTF-8
        // content to the ghost reader. The asset must exist, because Resources.Load returns null
        // otherwise and reading its bytes throws.
        GameModeController.Instance.DevModeEnabled = enable;

        if (enable)
        {
            var ghostAsset = Resources.Load<TextAsset>(string.Format("DevGhost/{0}", _sceneName));
            GhostNetwork.Instance.ReadGhostData(System.Text.Encoding.UTF8.GetString(ghostAsset.bytes));
        }

        DevModePopup.Close();
        CustomInputController.Instance.PopPanel();
        // With a UIController, accepting restarts the run and applies the ghost data, and
        // declining only closes the pop-up. Without one, the stored track starts whatever the
        // choice.
        if (UIController.Instance != null)
        {
            if (enable)
            {
                UIController.Instance.ButtonRestart();
                var ghost = FindObjectOfType<Ghost>();
                if (ghost != null)
                {
                    ghost.SetGhostData();
                }
            }
        }
        else
        {
            _mainController.StartTrack(_trackId);
        }
    }

    public void DevGhostBeatenPopUpOpen()
    {
        // Clears the ghost and turns dev mode off, then marks and saves DevBeaten in the current
        // scene's storage before the pop-up opens.
        GhostNetwork.Instance.ClearGhost();
        GameModeController.Instance.DevModeEnabled = false;
        PopUpCamera.enabled = true;

        SceneLoader.Instance.Current.Storage.DevBeaten = true;
        SceneLoader.Instance.SaveCurrentStorage();

        AudioController.Instance.Play(AudioTag.AudioTagEffect.Star1);

        DevModeBeatenPopup.Open();
        DevModeBeatenPopup.GetComponent<MenuPanel>().Activate(true);

        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Heavy);
    }
}
