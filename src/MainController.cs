/*
 * Runs the main menu as a small state machine. CurrentMenu records which screen is showing, and
 * each button handler changes it. A handler shows the incoming panel through ActivatePanel, starts
 * a coroutine that plays the outgoing panel's off animation and disables that panel after a short
 * delay, and flies SceneCamera to a per-screen target along FlyCurve. ButtonCupSelection sets
 * SelectedGroup, which picks one of the three track panels and lists, and StartTrack later uses it
 * to find the scene. StartTrack marks the menu as Ingame, so when this object is enabled again
 * OnEnable reopens track selection instead of home.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TapticPlugin;
using UnityEngine.Audio;

public class MainController : ControllerBase {
	/// <summary>
	/// Screen now showing. StartTrack, OnEnable and ButtonMenu read it to choose which panels to
	/// hide or show, and only this class sets it.
	/// </summary>
	public MenuType CurrentMenu { get; private set; }

	/// <summary>
	/// Group index 0, 1 or 2. It picks among the three track panels, the three track lists and the
	/// scene list asked of SceneLoader.
	/// </summary>
	public int SelectedGroup { get; set; }

	public Animator mainPanel;

	public Animator optionsPanel;

	public Animator trackSelectionPanel;

	public Animator trackSelectionPanel2;

	public Animator trackSelectionPanel3;

	public Animator achievementsPanel;

	public Animator groupPanel;

	public AudioMixer Mixer;

	public AudioMixerSnapshot MenuSnapshot;

	public AudioMixerSnapshot IngameSnapshot;

	public Transform SceneCamera;

	public AnimationCurve FlyCurve;

	/// <summary>
	/// World positions that Move flies SceneCamera to, one per screen.
	/// </summary>
	public Vector3 HomeTarget;

	public Vector3 TrackTarget;

	public Vector3 OptionsTarget;

	public Vector3 AchievementsTarget;

	public Vector3 GroupTarget;

	/// <summary>
	/// One list per group. Start generates them with indexes 0, 1 and 2, and each list's _panel and
	/// _lastLevel go to the input controller when its group's panel is shown.
	/// </summary>
	public MenuTrackScrollList TrackMenu;

	public MenuTrackScrollList TrackMenu2;

	public MenuTrackScrollList TrackMenu3;

	[HideInInspector]
	public int SelectedDifficulty;

	/// <summary>
	/// StartTrack casts this to GameMode. It starts at 0, and ButtonCupSelection sets it to 1
	/// before any track panel opens.
	/// </summary>
	private int _selectedMode;

	/// <summary>
	/// Lets Update activate the main panel once, on the first frame after CustomInputController
	/// exists.
	/// </summary>
	private bool _inputsDone;

	public override void Awake() {
		base.Awake();
		string sceneName = SceneManager.GetActiveScene().name;
		// The object is switched on only in the main menu or Splash scene; in any other scene its
		// active state is left unchanged.
		if (sceneName.Equals(Main.MainMenuName) || sceneName.Equals("Splash")) {
			gameObject.SetActive(true);
		}
	}

	private void Start() {
		TrackMenu.Generate(this, 0);
		TrackMenu2.Generate(this, 1);
		TrackMenu3.Generate(this, 2);
		// MenuPanel.Activate registers buttons only when CustomInputController.Instance exists. If
		// it is missing here, Update repeats this call once it appears.
		mainPanel.GetComponent<MenuPanel>().Activate(enable: true);
	}

	public void StartLevel() {
		StartTrack(0);
	}

	public void StartTrack(int track) {
		// The mixer moves to IngameSnapshot over 2 seconds. OnEnable fades back to MenuSnapshot
		// over 1 second.
		IngameSnapshot.TransitionTo(2f);
		GameModeController.Instance.ClearCup();
		AudioController.Instance.Play(AudioTag.AudioTagEffect.EngineStart, -1f);
		if (CurrentMenu == MenuType.TrackSelection) {
			// Any group other than 0 or 1 falls through to the third panel.
			if (SelectedGroup == 0) {
				StartCoroutine(DisablePanelAfter(trackSelectionPanel, "HomeOff", 0.25f));
			} else if (SelectedGroup == 1) {
				StartCoroutine(DisablePanelAfter(trackSelectionPanel2, "HomeOff", 0.25f));
			} else {
				StartCoroutine(DisablePanelAfter(trackSelectionPanel3, "HomeOff", 0.25f));
			}
		}
		GameMode mode = (GameMode)_selectedMode;
		SceneLoader.Instance.Mode = mode;
		var groupScenes = SceneLoader.Instance.GetGroupScenes(SelectedGroup);
		// track indexes the group's scene list. For example, SelectedGroup 1 with track 2 loads
		// the third scene of group 1.
		SceneLoader.Instance.LoadLevel(groupScenes[track].SceneName);
		// OnEnable reads Ingame when the menu comes back and reopens the track panel instead of
		// home.
		CurrentMenu = MenuType.Ingame;
		if (SettingsController.Instance.Haptics) {
			TapticManager.Impact(ImpactFeedback.Medium);
		}
	}

	private void Update() {
		// Polls every frame until CustomInputController exists, then activates the main panel once
		// so its buttons get registered.
		if (!_inputsDone && CustomInputController.Instance != null) {
			_inputsDone = true;
			mainPanel.GetComponent<MenuPanel>().Activate(enable: true);
		}
	}

	public void OnEnable() {
		MenuSnapshot.TransitionTo(1f);
		// Returning from a level: show the stored group's track panel, restore that list's last
		// level as the selection, hide the group panel and fly to TrackTarget. A SelectedGroup
		// outside 0 to 2 shows no track panel.
		if (CurrentMenu == MenuType.Ingame) {
			CurrentMenu = MenuType.TrackSelection;
			if (SelectedGroup == 0) {
				ActivatePanel(trackSelectionPanel, "OptionsOn");
				CustomInputController.Instance.SetCurrentButtons(TrackMenu._panel, TrackMenu._lastLevel);
			} else if (SelectedGroup == 1) {
				ActivatePanel(trackSelectionPanel2, "OptionsOn");
				CustomInputController.Instance.SetCurrentButtons(TrackMenu2._panel, TrackMenu2._lastLevel);
			} else if (SelectedGroup == 2) {
				ActivatePanel(trackSelectionPanel3, "OptionsOn");
				CustomInputController.Instance.SetCurrentButtons(TrackMenu3._panel, TrackMenu3._lastLevel);
			}
			DisablePanel(groupPanel.gameObject);
			StartCoroutine(Move(SceneCamera.position, TrackTarget, FlyCurve, 0.5f, 0f));
		} else {
			// Any other state, the first enable included, shows home.
			ActivatePanel(mainPanel, "HomeOn");
			CurrentMenu = MenuType.Main;
			StartCoroutine(Move(SceneCamera.position, HomeTarget, FlyCurve, 0.5f, 0f));
		}
	}

	public void PlayClick() {
		AudioController.Instance.Play(AudioTag.AudioTagEffect.Button, -1f);
	}

	public void ButtonAchievements() {
		CurrentMenu = MenuType.Achievements;
		ActivatePanel(achievementsPanel, "OptionsOn");
		// These coroutines start after ActivatePanel because ActivatePanel stops all coroutines on
		// this object; if they started first, the fade and flight would be cancelled.
		StartCoroutine(DisablePanelAfter(mainPanel, "HomeOff", 0.1f));
		StartCoroutine(Move(SceneCamera.position, AchievementsTarget, FlyCurve, 0.5f, 0f));
		if (SettingsController.Instance.Haptics) {
			TapticManager.Impact(ImpactFeedback.Medium);
		}
	}

	public void ButtonOptions() {
		CurrentMenu = MenuType.Options;
		ActivatePanel(optionsPanel, "OptionsOn");
		StartCoroutine(DisablePanelAfter(mainPanel, "HomeOff", 0.1f));
		StartCoroutine(Move(SceneCamera.position, OptionsTarget, FlyCurve, 0.5f, 0f));
		if (SettingsController.Instance.Haptics) {
			TapticManager.Impact(ImpactFeedback.Medium);
		}
	}

	public void ButtonCarSelection() {
		PlayClick();
		MenuPopUpContainer.Instance.OpenCarPopUp();
	}

	public void ButtonGroupSelection() {
		CurrentMenu = MenuType.GroupSelection;
		ActivatePanel(groupPanel, "OptionsOn");
		StartCoroutine(DisablePanelAfter(mainPanel, "HomeOff", 0.1f));
		StartCoroutine(Move(SceneCamera.position, GroupTarget, FlyCurve, 0.5f, 0f));
		if (SettingsController.Instance.Haptics) {
			TapticManager.Impact(ImpactFeedback.Medium);
		}
	}

	public void ButtonCupSelection(int group) {
		// Group 1 stays locked while Chap3 is 0 and group 0 has fewer stars than
		// GroupSelectionUi.Group2LockStarCount. Group 2 stays locked while Chap3 is 0 and opens
		// the purchase pop-up instead. With Chap3 nonzero, both open.
		if (group == 1 && SaveGame.Instance.Chap3 == 0 && SceneLoader.Instance.CalculateStarCountForGroup(0) < GroupSelectionUi.Group2LockStarCount) {
			AudioController.Instance.Play(AudioTag.AudioTagEffect.Failed, -1f);
			MenuPopUpContainer.Instance.ShowInfoPopUp("Locale.InfoMoreStars");
			if (SettingsController.Instance.Haptics) {
				TapticManager.Impact(ImpactFeedback.Heavy);
			}
		} else if (group == 2 && SaveGame.Instance.Chap3 == 0) {
			MenuPopUpContainer.Instance.OpenPurchaseChapterPopUp();
			if (SettingsController.Instance.Haptics) {
				TapticManager.Impact(ImpactFeedback.Heavy);
			}
		} else {
			_selectedMode = 1;
			SelectedGroup = group;
			CurrentMenu = MenuType.TrackSelection;
			if (SelectedGroup == 0) {
				ActivatePanel(trackSelectionPanel, "OptionsOn");
			}
			if (SelectedGroup == 1) {
				ActivatePanel(trackSelectionPanel2, "OptionsOn");
			}
			if (SelectedGroup == 2) {
				ActivatePanel(trackSelectionPanel3, "OptionsOn");
			}
			StartCoroutine(DisablePanelAfter(groupPanel, "HomeOff", 0.1f));
			StartCoroutine(Move(SceneCamera.position, TrackTarget, FlyCurve, 0.5f, 0f));
			if (SettingsController.Instance.Haptics) {
				TapticManager.Impact(ImpactFeedback.Medium);
			}
			MenuPopUpContainer.Instance.ShowNoAds();
			// Runs after ActivatePanel, so this selection (the list's last level) is the last one
			// handed to CustomInputController.
			if (SelectedGroup == 0) {
				CustomInputController.Instance.SetCurrentButtons(TrackMenu._panel, TrackMenu._lastLevel);
			}
			if (SelectedGroup == 1) {
				CustomInputController.Instance.SetCurrentButtons(TrackMenu2._panel, TrackMenu2._lastLevel);
			}
			if (SelectedGroup == 2) {
				CustomInputController.Instance.SetCurrentButtons(TrackMenu3._panel, TrackMenu3._lastLevel);
			}
		}
	}

	public void ButtonMenu() {
		// Stops any pending fade or camera flight, so an earlier DisablePanelAfter cannot disable
		// a panel this step shows again.
		StopAllCoroutines();
		AudioController.Instance.Play(AudioTag.AudioTagEffect.ButtonSmall, -1f);
		// Options, achievements and group selection go back home. Options pops the input stack
		// once; the other two pop it twice. Track selection goes back to group selection, and in
		// Main or Ingame only the sound plays.
		if (CurrentMenu == MenuType.Options) {
			ActivatePanel(mainPanel, "HomeOn");
			StartCoroutine(DisablePanelAfter(optionsPanel, "OptionsOff", 0.15f));
			StartCoroutine(Move(SceneCamera.position, HomeTarget, FlyCurve, 0.75f, 0f));
			CurrentMenu = MenuType.Main;
			CustomInputController.Instance.PopPanel();
		} else if (CurrentMenu == MenuType.Achievements) {
			ActivatePanel(mainPanel, "HomeOn");
			StartCoroutine(DisablePanelAfter(achievementsPanel, "OptionsOff", 0.15f));
			StartCoroutine(Move(SceneCamera.position, HomeTarget, FlyCurve, 0.75f, 0f));
			CurrentMenu = MenuType.Main;
			CustomInputController.Instance.PopPanel();
			CustomInputController.Instance.PopPanel();
		} else if (CurrentMenu == MenuType.GroupSelection) {
			ActivatePanel(mainPanel, "HomeOn");
			StartCoroutine(DisablePanelAfter(groupPanel, "OptionsOff", 0.15f));
			StartCoroutine(Move(SceneCamera.position, HomeTarget, FlyCurve, 0.75f, 0f));
			CurrentMenu = MenuType.Main;
			if (MenuPopUpContainer.Instance.NoAdsPopup.gameObject.activeSelf) {
				MenuPopUpContainer.Instance.NoAdsPopup.Close();
			}
			CustomInputController.Instance.PopPanel();
			CustomInputController.Instance.PopPanel();
		} else if (CurrentMenu == MenuType.TrackSelection) {
			// Closes the car pop-up and clears the input stack down to the main entry before the
			// group panel is reactivated.
			MenuPopUpContainer.Instance.CloseCarPopUp();
			CustomInputController.Instance.ClearAllExceptMain();
			ActivatePanel(groupPanel, "HomeOn");
			if (SelectedGroup == 0) {
				StartCoroutine(DisablePanelAfter(trackSelectionPanel, "OptionsOff", 0.15f));
			}
			if (SelectedGroup == 1) {
				StartCoroutine(DisablePanelAfter(trackSelectionPanel2, "OptionsOff", 0.15f));
			}
			if (SelectedGroup == 2) {
				StartCoroutine(DisablePanelAfter(trackSelectionPanel3, "OptionsOff", 0.15f));
			}
			StartCoroutine(Move(SceneCamera.position, GroupTarget, FlyCurve, 0.75f, 0f));
			CurrentMenu = MenuType.GroupSelection;
		}
	}

	/// <summary>
	/// Plays the off animation at once and disables the panel when the summed frame time exceeds
	/// waitTime. At 60 fps a waitTime of 0.15 takes about ten frames.
	/// </summary>
	private System.Collections.IEnumerator DisablePanelAfter(Animator panel, string offAnimation, float waitTime) {
		panel.Play(offAnimation);
		float timer = 0f;
		while (timer <= waitTime) {
			timer += Time.deltaTime;
			yield return null;
		}
		DisablePanel(panel.gameObject);
	}

	public void ButtonMultiPlayer() {
		PlayClick();
	}

	private void ActivatePanel(Animator panel, string animationName) {
		// Callers must start their fade and flight coroutines after this call, since it cancels
		// every coroutine on this object.
		StopAllCoroutines();
		panel.gameObject.SetActive(true);
		EnablePanel(panel.gameObject);
		// Any panel other than home first marks home's MenuPanel inactive and hides its
		// ActiveContent. Then the new panel's MenuPanel is activated.
		if (panel != mainPanel) {
			mainPanel.GetComponent<MenuPanel>().Activate(enable: false);
		}
		panel.GetComponent<MenuPanel>().Activate(enable: true);
		panel.Play(animationName);
	}

	/// <summary>
	/// Waits waitTime, then moves the camera from start to target over time seconds, shaped by the
	/// curve; time must be above zero.
	/// </summary>
	private System.Collections.IEnumerator Move(Vector3 start, Vector3 target, AnimationCurve curve, float time, float waitTime) {
		// The delay loop yields at least one frame even when waitTime is 0, which every caller
		// passes.
		float timer = 0f;
		while (timer <= waitTime) {
			timer += Time.deltaTime;
			yield return null;
		}
		timer = 0f;
		while (timer <= time) {
			// The curve maps the elapsed fraction to the blend. With time 0.5 and timer 0.25, it
			// is evaluated at 0.5. start is the camera position when the coroutine began, not when
			// the delay ended.
			SceneCamera.position = Vector3.Lerp(start, target, curve.Evaluate(timer / time));
			timer += Time.deltaTime;
			yield return null;
		}
	}
}
