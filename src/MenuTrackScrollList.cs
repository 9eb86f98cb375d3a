/*
 * Builds and refreshes the track selection list for one scene group, and moves focus and scrolling
 * through it with a controller or TV remote. Generate clones a template item for each scene.
 * UpdateItems then reapplies stars, locks and star gates each time the object is enabled. A track
 * locks as soon as an earlier track lacks its first star, or when a gate on every third track asks
 * for more stars than have been earned. The _locks array keeps the previous lock state, so a track
 * that has just opened plays an effect and becomes the remembered _lastLevel. Update moves focus
 * between the top panel, the track buttons and the leaderboard buttons, and eases the content
 * toward the selected track.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuTrackScrollList : MonoBehaviour {

    /// <summary>
    /// Each frame Update zeroes any horizontal scroll speed strictly between -4 and 4, so slow
    /// drift comes to a stop.
    /// </summary>
    private const float VelocityStopper = 4f;

    public MenuTrackItem MenuItem;
    public UnityEngine.UI.ScrollRect Scroller;
    public UnityEngine.UI.Text StarCountText;
    public NewStarEffect StarEffect;
    public GameObject GameCenterObject;

    private MainController _mainMenuController;
    private MenuTrackItem[] _items;
    /// <summary>
    /// Lock state of each track from the last pass. UpdateItems compares it with the new state to
    /// find tracks that have just unlocked.
    /// </summary>
    private bool[] _locks;

    private int _group;

    private RectTransform _contentRect;
    private Vector3 _scrollTarget = Vector3.zero;

    public MenuPanel _panel;
    public MenuPanel _topPanel;
    public MenuPanel _leaderBoardPanel;

    /// <summary>
    /// Index of the selected or last opened track in this group. It is saved under a key for each
    /// group, used as the scroll target, and replayed by OpenLevelAfterAd.
    /// </summary>
    public int _lastLevel { get; private set; }

    public UnityEngine.UI.Text NextCarInCounterText;

    private bool _updatedBefore;

    /// <summary>
    /// Which input panel has focus: -1 is the top panel, 0 the track buttons and 1 the leaderboard
    /// buttons.
    /// </summary>
    int _panelId;
    /// <summary>
    /// Set after a navigation step and cleared only when all directional input is released, so a
    /// held press moves focus once.
    /// </summary>
    bool _moveUsed;

    /// <summary>
    /// Must run before the list is shown, because OnEnable and UpdateItems depend on _items and
    /// _locks. It clones MenuItem once for each scene under the template's parent and then hides
    /// the template.
    /// </summary>
    public void Generate(MainController controller, int group) {
        _group = group;
        _contentRect = MenuItem.transform.parent.GetComponent<RectTransform>();
        _mainMenuController = controller;
        int count = SceneLoader.Instance.GetGroupScenes(_group).Count;
        _locks = new bool[count];
        int starCount = SceneLoader.Instance.CalculateStarCount();
        StarCountText.text = string.Format("{0:00}", starCount);

        bool locked = false;
        int starGateIndex = 0;

        bool tv = DeviceSettings.RunningOnTV;

        // The first input is saved before InObjects is replaced, so it stays in slot 0 of the new
        // array.
        var closeInput = _topPanel.Inputs.InObjects[0];

        // Without a recorded purchase (IAPDone <= 0), the no-ads popup button is placed between
        // the close input and the close action, which gives three entries instead of two.
        if (SaveGame.Instance.IAPDone <= 0) {
           
            _topPanel.Inputs.InObjects = new GameObject[3];
            _topPanel.Inputs.InObjects[0] = closeInput;
            _topPanel.Inputs.InObjects[1] = MenuPopUpContainer.Instance.NoAdsPopup.GetComponentInChildren<UnityEngine.UI.Button>().gameObject;
            _topPanel.Inputs.InObjects[2] = _topPanel.Inputs.CloseAction.gameObject;
        } else {
            _topPanel.Inputs.InObjects = new GameObject[2];
            _topPanel.Inputs.InObjects[0] = closeInput;
            _topPanel.Inputs.InObjects[1] = _topPanel.Inputs.CloseAction.gameObject;
        }
        _items = new MenuTrackItem[count];

        _panel.Inputs.InObjects = new GameObject[count];
        _leaderBoardPanel.Inputs.InObjects = new GameObject[count];
        List<SceneDetails> scenes = SceneLoader.Instance.GetGroupScenes(_group);

        for (int i = 0; i < count; i++) {
            SceneDetails details = scenes[i];
            MenuTrackItem newItem = Instantiate(MenuItem, MenuItem.transform.parent);
            newItem.TrackName.text = details.VisibleName;
            float best = details.Storage.GetBestTime();
            newItem.TrackBestTime.text = best > 0f ? Utils.FormatTime(best) : "---";

			// Group 0 numbers from 0 and hides the number holder on its first item, so index 3
			// shows "3.". Other groups number from 1, so index 3 shows "4.".
			if (_group == 0) {
				newItem.TrackNumber.text = string.Format ("{0}.", i);
				if (i == 0) {
					newItem.TrackNumber.transform.parent.gameObject.SetActive (false);
				}
			} else {
				newItem.TrackNumber.text = string.Format ("{0}.", i + 1);
			}
            
            // A star needs a recorded best time (a value of 0 or less means none) at or below its
            // target. For example, best 42 with targets 40, 45 and 50 gives stars 2 and 3 but not
            // star 1.
            newItem.Star1.SetActive(best > 0 && best <= details.Target1);
            newItem.Star2.SetActive(best > 0 && best <= details.Target2);
            newItem.Star3.SetActive(best > 0 && best <= details.Target3);
            newItem.LockObject.SetActive(locked);
            newItem.LeaderboardObject.transform.parent.gameObject.SetActive(!locked);
            if (newItem.CollectableTrackObject != null) {
                newItem.CollectableTrackObject.SetActive(details.CollectableCount > 0);
            }

            if (SceneLoader.Instance.GetSceneNumber(details) > 0) {
                newItem.LeaderboardId = SceneLoader.Instance.GetSceneNumber(details);
                newItem.LeaderboardObject.SetActive(true);
            } else {
                newItem.LeaderboardObject.SetActive(false);
            }

            // This runs after LockObject was set, so the first track without its first star stays
            // open and only the tracks after it lock.
            if (!newItem.Star1.activeSelf) {
                locked = true;
            }
            
            // Indices 2, 5, 8 and so on each take the next entry of Gates in order; at i = 5,
            // starGateIndex is 1. A gate asking for more stars than earned is shown and locks
            // every later track.
            if (i > 0 && (i + 1) % 3 == 0) {
                if (SceneLoader.Instance.Gates.Count > starGateIndex && SceneLoader.Instance.Gates[starGateIndex].StarCount > starCount) {
                    newItem.StarGateItem.MissingStars.text = string.Format("{0:00}/{1:00}", starCount,
                        SceneLoader.Instance.Gates[starGateIndex].StarCount);
                    newItem.StarGateItem.gameObject.SetActive(true);
                    locked = true;
                }
                else {
                    newItem.StarGateItem.gameObject.SetActive(false);
                }

                starGateIndex++;
            }
            else {
                newItem.StarGateItem.gameObject.SetActive(false);
            }


            // Records the initial lock state that the first UpdateItems compares against.
            _locks[i] = newItem.LockObject.activeSelf;
            newItem.gameObject.SetActive(true);
            // The for-loop variable is shared across iterations, so each listener gets its own
            // copy of the index.
            int trackId = i;
            newItem.TrackButton.onClick.AddListener(() => StartLevel(trackId));
            _items[i] = newItem;

            // On TV the leaderboard buttons are hidden and left out of the leaderboard panel's
            // inputs, so those array slots stay null.
            if (tv) {
                newItem.LeaderboardObject.GetComponentInChildren<UnityEngine.UI.Button>().gameObject.SetActive(false);
            }
            else {
                _leaderBoardPanel.Inputs.InObjects[i] = newItem.LeaderboardObject.GetComponentInChildren<UnityEngine.UI.Button>().gameObject;
            }
            
            _panel.Inputs.InObjects[i] = newItem.TrackButton.gameObject;
        }

        MenuItem.gameObject.SetActive(false);

		// Restores the last opened track from this group's key, or 0 when nothing has been saved.
		if (_group == 0) {
			_lastLevel = GameDataController.Exists ("LastOpened") ? GameDataController.Load<int> ("LastOpened") : 0;
		} else if(_group == 1) {
			_lastLevel = GameDataController.Exists ("LastOpened1") ? GameDataController.Load<int> ("LastOpened1") : 0;
		} else {			
			_lastLevel = GameDataController.Exists ("LastOpened2") ? GameDataController.Load<int> ("LastOpened2") : 0;
		}

    }

    /// <summary>
    /// Does nothing until Generate has filled _items. After that it refreshes the items and scrolls
    /// to _lastLevel after a short delay.
    /// </summary>
    void OnEnable()
    {
        if (_items == null)
            return;

        UpdateItems();
        StartCoroutine(MoveScroller());
    }

    /// <summary>
    /// Repeats Generate's star, lock and gate pass on the existing items. It also handles dev-ghost
    /// marks, the next-car counter, unlock effects and the rewarded star button. It indexes _items
    /// by scene position, so the group's scene count must not exceed the number of items built by
    /// Generate.
    /// </summary>
    private void UpdateItems()
    {
        bool tv = DeviceSettings.RunningOnTV;
        int starCount = SceneLoader.Instance.CalculateStarCount();
        UpdateNextCar(starCount);
        StarCountText.text = string.Format("{0:00}", starCount);
        bool locked = false;
        int starGateIndex = 0;
        // The get-star button may appear only once more than 3 stars are earned, and only on the
        // first blocking gate, because the flag is cleared there.
        bool nextStarMenu = (starCount > 3);

        bool addCars = false;
        List<SceneDetails> scenes = SceneLoader.Instance.GetGroupScenes(_group);
        for (int i = 0; i < scenes.Count; i++)
        {
            SceneDetails details = scenes[i];
            MenuTrackItem item = _items[i];
            item.TrackName.text = details.VisibleName;
            float best = details.Storage.GetBestTime();
            item.TrackBestTime.text = best > 0f ? Utils.FormatTime(best) : "---";

			if (_group == 0) {
				item.TrackNumber.text = i == 0 ? string.Empty : string.Format ("{0}.", i);
				if (i == 0) {
					item.TrackNumber.transform.parent.gameObject.SetActive (false);
				}
			} else {
				item.TrackNumber.text = string.Format ("{0}.", i + 1);
			}

            item.Star1.SetActive(best > 0 && best <= details.Target1);
            item.Star2.SetActive(best > 0 && best <= details.Target2);
            item.Star3.SetActive(best > 0 && best <= details.Target3);
            item.DevGhostObject.SetActive(details.Storage.DevBeaten);
            // True when the last track of the group has its first star, which opens the game-end
            // popup after the loop.
            if (i == scenes.Count - 1) {
                addCars = item.Star1.activeSelf;
            }
            item.LockObject.SetActive(locked);
            item.LeaderboardObject.transform.parent.gameObject.SetActive(!locked);
            if (item.CollectableTrackObject != null) {
                item.CollectableTrackObject.SetActive(details.CollectableCount > 0);
            }
            int sceneId = SceneLoader.Instance.GetSceneNumber(details);
            if (tv) {
                item.LeaderboardObject.SetActive(false);
            }
            else if (sceneId > 0) {
                item.LeaderboardId = sceneId;
                item.LeaderboardObject.SetActive(true);
            } else {
                item.LeaderboardObject.SetActive(false);
            }

            // Worked out before this item can set locked. It is true when the track was locked on
            // the previous pass and is open now.
            bool needUnlockEffect = _locks[i] && !locked;

            if (!item.Star1.activeSelf) {
                locked = true;
            }

            if (i > 0 && (i + 1) % 3 == 0) {
                if (SceneLoader.Instance.Gates.Count > starGateIndex && SceneLoader.Instance.Gates[starGateIndex].StarCount > starCount) {
                    item.StarGateItem.MissingStars.text = string.Format("{0:00}/{1:00}", starCount, SceneLoader.Instance.Gates[starGateIndex].StarCount);
                    item.StarGateItem.gameObject.SetActive(true);
                    // The button shows only when the previous track is open, the shortfall is
                    // under 4 (gate 10 with 7 earned gives 3, so it shows) and a "Star_Ad" reward
                    // video is available.
                    item.StarGateItem.GetStarButton.SetActive(nextStarMenu && !_items[i - 1].LockObject.activeSelf && SceneLoader.Instance.Gates[starGateIndex].StarCount - starCount < 4 && UnityAdsIntegration.Instance != null && UnityAdsIntegration.Instance.IsRewardVideoAvailable("Star_Ad"));
                    nextStarMenu = false;
                    locked = true;
                }
                else {
                    item.StarGateItem.gameObject.SetActive(false);
                }

                starGateIndex++;
            }
            else {
                item.StarGateItem.gameObject.SetActive(false);
            }

            _locks[i] = item.LockObject.activeSelf;

            // A newly opened track becomes _lastLevel and is saved under the group's key, so
            // MoveScroller brings it into view.
            if (needUnlockEffect) {
                // _updatedBefore is false only on the first pass after creation.
                item.PlayUnlockEffect(_updatedBefore);
                _lastLevel = i;
				if (_group == 0) {					
					GameDataController.Save<int> (_lastLevel, "LastOpened");
				} else if(_group == 1) {					
					GameDataController.Save<int> (_lastLevel, "LastOpened1");
				} else {
					GameDataController.Save<int> (_lastLevel, "LastOpened2");
				}
           }

            item.gameObject.SetActive(true);
        }
        _updatedBefore = true;
        GameCenterObject.SetActive(false);

        if (addCars) {
            MenuPopUpContainer.Instance.GameEndPopUpOpen();
        }
    }

    /// <summary>
    /// Half the time the counter is hidden. Otherwise it shows the first locked car in list order
    /// whose positive star requirement is less than 3 away. For example, a requirement of 20 with
    /// 18 stars shows "18/20", and with 25 stars it shows "20/20" because Min clamps the count.
    /// </summary>
    private void UpdateNextCar(int currentStarCount) {
        if (Random.value < 0.5f) {
            NextCarInCounterText.transform.parent.gameObject.SetActive(false);
            return;
        }

        NextCarInCounterText.transform.parent.gameObject.SetActive(false);
        for (int i = 0; i < CarModifier.Instance.Cars.Count; i++) {
            var car = CarModifier.Instance.Cars[i];
            if (car.IsLocked && car.StarLockValue > 0 && car.StarLockValue - currentStarCount < 3) {
                NextCarInCounterText.transform.parent.gameObject.SetActive(true);
                NextCarInCounterText.text = string.Format("{0}/{1}", Mathf.Min(car.StarLockValue, currentStarCount), car.StarLockValue);
                NextCarInCounterText.transform.parent.GetComponentInChildren<CarInMenus>().UpdateCar(i);
                break;
            }
        }
    }

    /// <summary>
    /// Checks run in order. A visible gate on the previous item blocks the start. So does a
    /// previous item without its first star, or this item's lock. Three stars without the dev ghost
    /// opens the ghost popup instead. For id 0 only the last check applies.
    /// </summary>
    public void StartLevel(int id) {
        if (id > 0) {
            if (_items[id - 1].StarGateItem.gameObject.activeSelf) {
                MenuPopUpContainer.Instance.ShowInfoPopUp("Locale.InfoMoreStars");
                return;
            }
            else if (!_items[id - 1].Star1.activeSelf || _items[id].LockObject.activeSelf) {
                MenuPopUpContainer.Instance.ShowInfoPopUp("Locale.InfoOneStar");
                return;
            }
        }

        if (_items[id].Star3.activeSelf && !_items[id].DevGhostObject.activeSelf) {
            MenuPopUpContainer.Instance.OpenDevGhostPopUp(id,SceneLoader.Instance.GetGroupScenes(_group)[id].SceneName);
            return;
        }


        // When an interstitial is shown, the track is not started here. _lastLevel keeps the id so
        // OpenLevelAfterAd can try again.
        if (UnityAdsIntegration.Instance.ShowInterstitial()) {
            _lastLevel = id;
            return;
        }
        MenuPopUpContainer.Instance.UpdateTryCounter();
        _lastLevel = id;
		GameDataController.Save<int>(_lastLevel, _group == 0 ? "LastOpened" : _group == 1 ? "LastOpened1" : "LastOpened2");
        CustomAnalytics.Instance.CustomEvent(string.Format("{0}_start", _items[id].TrackName.text),null);
        _mainMenuController.StartTrack(id);


    }

    /// <summary>
    /// Reruns every StartLevel check for _lastLevel, including another interstitial attempt.
    /// </summary>
    public void OpenLevelAfterAd() {
        StartLevel(_lastLevel);
    }

    /// <summary>
    /// Converts the content position and the target into the scroller's local space. It then shifts
    /// the content by their difference horizontally, keeping its current vertical anchored
    /// position.
    /// </summary>
    void StoreSelectedLevelPosition(Vector3 target)
    {
        Vector2 localPositionContentBeforeScroll = Scroller.transform.InverseTransformPoint(_contentRect.transform.position);
        Vector2 localPositionTarget = Scroller.transform.InverseTransformPoint(target);
        // Store current local position of content without influence of the scroll value
        Vector2 diff = localPositionContentBeforeScroll - localPositionTarget;

        diff.y = _contentRect.anchoredPosition.y;
        _contentRect.anchoredPosition = diff;

    }

    /// <summary>
    /// Waits about 0.15 s so the layout has settled before item positions are read.
    /// </summary>
    private IEnumerator MoveScroller() {
        float timer = 0f;
        while (timer <= 0.15f) {
            timer += Time.deltaTime;
            yield return null;
        }
        // Skips the jump when the stored index is beyond the list.
        if (_items != null && _items.Length > _lastLevel) {
            StoreSelectedLevelPosition(_items[_lastLevel].transform.position);
        }
    }

	void Update () {

        if (Scroller.velocity.x > -VelocityStopper) {
            if (Scroller.velocity.x < VelocityStopper) {
                Scroller.velocity = Vector2.zero;
            }
        }
		
        // While the track panel is inactive, a popup is open or another menu is current, input is
        // skipped. _panelId becomes -1 while the car popup is open, so the next MoveDown returns
        // to the track buttons, and 0 otherwise.
        if (_panel == null || !_panel.IsActive || MenuPopUpContainer.Instance.CarPopup.gameObject.activeSelf || MenuPopUpContainer.Instance.DevModePopup.gameObject.activeSelf || _mainMenuController.CurrentMenu != MenuType.TrackSelection)
        {
            if (!MenuPopUpContainer.Instance.CarPopup.gameObject.activeSelf)
            {
                _panelId = 0;
            } else {
                _panelId = -1;
            }
            return;
        }

        // When the input controller's selection changes, a new scroll target is computed. The
        // index is clamped to [1, Length-2], so with 10 items selecting 0 aims at item 1 and
        // selecting 9 aims at item 8.
        if (_panelId == 0 && _lastLevel != CustomInputController.Instance.GetSelected())
        {
            _lastLevel = CustomInputController.Instance.GetSelected();
              

            Vector2 localPositionContentBeforeScroll = Scroller.transform.InverseTransformPoint(_contentRect.transform.position);
            var targetScroll = Mathf.Min(Mathf.Max(1, _lastLevel), _items.Length - 2);
            Vector2 localPositionTarget = Scroller.transform.InverseTransformPoint(_items[targetScroll].transform.position);
            // Store current local position of content without influence of the scroll value
            Vector2 diff = localPositionContentBeforeScroll - localPositionTarget;
            _scrollTarget = diff;

            _scrollTarget.y = _contentRect.anchoredPosition.y;
            _moveUsed = true;
        }

        // Up, or the stick above 0.9, calls MoveUp; Down, or the stick below -0.9, calls MoveDown.
        // Both are blocked while this list or the input controller reports a move already used.
        if (!_moveUsed && !CustomInputController.Instance.MoveUsed)
        {
            if (Input.GetButtonDown("Up") || Input.GetAxisRaw("Vertical") > 0.9f)
            {
                MoveUp();
            }
        }

        if (!_moveUsed && !CustomInputController.Instance.MoveUsed) {
            if (Input.GetButtonDown("Down") || Input.GetAxisRaw("Vertical") < -0.9f)
            {
                MoveDown();
            }
        }

          
        // The latch clears only with no direction button held and the vertical axis within 0.1 of
        // center.
        if (!Input.GetButton("Down") && !Input.GetButton("Up") && !Input.GetButton("Left") && !Input.GetButton("Right") && Mathf.Abs(Input.GetAxisRaw("Vertical")) < 0.1f)
        {
            _moveUsed = false;
        }


        // Vector3.zero means no target. Otherwise the content eases toward the target by deltaTime
        // * 15 each frame, and a mouse press clears the target so dragging is not overridden.
        if (_scrollTarget != Vector3.zero)
        {

            _contentRect.anchoredPosition = Vector3.Lerp(_contentRect.anchoredPosition, _scrollTarget, Time.deltaTime * 15f);
        }

        if (Input.GetMouseButtonDown(0))
        {
            _scrollTarget = Vector3.zero;
        }
    }

    /// <summary>
    /// From the top panel this goes to the track buttons. From the track buttons it goes to the
    /// leaderboard when the selected track shows one and is unlocked. Every other case returns to
    /// the top panel, including a move from the leaderboard.
    /// </summary>
    public void MoveDown()
    {
        _moveUsed = true;
        if (_panelId == -1)
        {
            _panelId = 0;
            CustomInputController.Instance.SetCurrentButtons(_panel, _lastLevel);
        } else if (_items[_lastLevel].LeaderboardObject.activeSelf && !_items[_lastLevel].LockObject.activeSelf) {
            _panelId = 1;
            CustomInputController.Instance.SetCurrentButtons(_leaderBoardPanel, _lastLevel);
        }
        else
        {
            _panelId = -1;
            CustomInputController.Instance.SetCurrentButtons(_topPanel, 0);
        }
    }

    /// <summary>
    /// From the track buttons this goes to the top panel. From the leaderboard or the top panel it
    /// returns to the track buttons at _lastLevel.
    /// </summary>
    public void MoveUp()
    {
        _moveUsed = true;
        if (_panelId == 0)
        {
            _panelId = -1;
            CustomInputController.Instance.SetCurrentButtons(_topPanel, 0);
        } else if (_panelId == 1) {
            _panelId = 0;
            CustomInputController.Instance.SetCurrentButtons(_panel, _lastLevel);
        }
        else
        {
            _panelId = 0;
            CustomInputController.Instance.SetCurrentButtons(_panel, _lastLevel);
        }
    }
    /// <summary>
    /// Hides the lock icons only. StartLevel still needs the previous track's first star and no
    /// visible gate, and the next UpdateItems sets the locks again.
    /// </summary>
    public void DebugUnlock() {
        for (int i = 0; i < _items.Length; i++) {
            _items[i].LockObject.SetActive(false);
        }
    }

    public void UpdateStars() {
        UpdateItems();
        StarEffect.PlayEffect();
    }

    /// <summary>
    /// Builds each item's board id as "BRally" followed by its LeaderboardId and gives the rank to
    /// the first match. Before Generate has run it is ignored.
    /// </summary>
    public void UpdateRanks(int rank, string boardGcId) {
        if (_items == null)
            return;

        for (int i = 0; i < _items.Length; i++) {
            string boardId = string.Format("BRally{0}", _items[i].LeaderboardId);
            if (boardId.Equals(boardGcId))
            {
                _items[i].SetScore(rank);
                break;
            }
        }
    }

    public void ButtonOpenLeaderboards() {
        if (GameCenter.Instance != null)
            GameCenter.Instance.ShowLeaderboardsUI(GameCenter.LeaderboardType.MaxSpeed);
    }
}
