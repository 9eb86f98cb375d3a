/*
 * Rebuilds the achievements list on each enable. Old cloned rows are destroyed, one row per
 * AchievementController entry is cloned from the MenuItem template, and the clones become the
 * panel's input objects. While the panel is active, Update scrolls the content horizontally toward
 * the selected row, and up or down input moves focus between the list panel and _topPanel. On TV,
 * the first active update hides GcButton and trims _topPanel to its first input.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu achievement scroll list.
/// </summary>
public class MenuAchievementScrollList : MonoBehaviour {
	public MenuAchievementItem MenuItem;

	public ScrollRect Scroller;

	public MenuPanel _topPanel;

	public GameObject GcButton;

	private MenuAchievementItem[] _items;

	private RectTransform _contentRect;

	private MenuPanel _panel;

	/// <summary>
	/// 0 while the list has focus, -1 while _topPanel has it.
	/// </summary>
	private int _panelId;

	private int _lastItem;

	private Vector3 _scrollTarget;

	/// <summary>
	/// Latches after one move so a held stick or button moves focus only once. It clears when every
	/// direction is released and the vertical axis is near zero.
	/// </summary>
	private bool _moveUsed;

	private bool _gcButtonSet;

	private void Awake() {
		_contentRect = MenuItem.transform.parent.GetComponent<RectTransform>();
	}

	private void OnEnable() {
		foreach (MenuAchievementItem item in MenuItem.transform.parent.GetComponentsInChildren<MenuAchievementItem>()) {
			// Only clones, whose names contain "Clone", are destroyed; the MenuItem template is
			// kept for cloning.
			if (item.gameObject.name.Contains("Clone")) {
				Destroy(item.gameObject);
			}
		}
		int count = AchievementController.Instance.Achievements.Count;
		_items = new MenuAchievementItem[count];
		_panel = GetComponent<MenuPanel>();
		_panel.Inputs.InObjects = new GameObject[count];
		for (int i = 0; i < count; i++) {
			AchievementController.LocalAchievement achievement = AchievementController.Instance.Achievements[i];
			MenuAchievementItem menuAchievementItem = Instantiate(MenuItem, MenuItem.transform.parent);
			menuAchievementItem.UpdateDetails(achievement, i);
			menuAchievementItem.gameObject.SetActive(true);
			_panel.Inputs.InObjects[i] = menuAchievementItem.gameObject;
			_items[i] = menuAchievementItem;
		}
		// The template is hidden so only the clones show. Each clone was made active explicitly
		// above.
		MenuItem.gameObject.SetActive(false);
		StartCoroutine(MoveScroller());
	}

	private System.Collections.IEnumerator MoveScroller() {
		float timer = 0f;
		// After more than 0.15 s of frames, places the first row at the content origin.
		while (timer <= 0.15f) {
			timer += Time.deltaTime;
			yield return null;
		}
		if (_items != null) {
			StoreSelectedLevelPosition(_items[0].transform.position);
		}
	}

	private void Update() {
		if (_panel == null || !_panel.IsActive) {
			return;
		}
		if (!_gcButtonSet) {
			_gcButtonSet = true;
			if (DeviceSettings.RunningOnTV) {
				GcButton.SetActive(false);
				GameObject firstInput = _topPanel.Inputs.InObjects[0];
				_topPanel.Inputs.InObjects = new GameObject[1];
				_topPanel.Inputs.InObjects[0] = firstInput;
			}
		}
		if (_panelId == 0 && _lastItem != CustomInputController.Instance.GetSelected()) {
			_lastItem = CustomInputController.Instance.GetSelected();
			// Centres on the selected row clamped to 1 through Length-2, keeping the current y.
			// With 10 rows, selecting 0 targets row 1 and selecting 9 targets row 8.
			_scrollTarget = (Vector2)Scroller.transform.InverseTransformPoint(_contentRect.position) - (Vector2)Scroller.transform.InverseTransformPoint(_items[Mathf.Min(Mathf.Max(1, _lastItem), _items.Length - 2)].transform.position);
			_scrollTarget.y = _contentRect.anchoredPosition.y;
			_moveUsed = true;
		}
		if (!_moveUsed && !CustomInputController.Instance.MoveUsed && (Input.GetButtonDown("Up") || Input.GetAxisRaw("Vertical") > 0.9f)) {
			MoveUp();
		}
		if (!_moveUsed && !CustomInputController.Instance.MoveUsed && (Input.GetButtonDown("Down") || Input.GetAxisRaw("Vertical") < -0.9f)) {
			MoveDown();
		}
		if (!Input.GetButton("Down") && !Input.GetButton("Up") && !Input.GetButton("Left") && !Input.GetButton("Right") && System.Math.Abs(Input.GetAxisRaw("Vertical")) < 0.1f) {
			_moveUsed = false;
		}
		// Each frame closes 15×deltaTime of the remaining distance. A zero target stops the
		// easing, and a mouse click sets it to zero.
		if (_scrollTarget != Vector3.zero) {
			_contentRect.anchoredPosition = Vector3.Lerp(_contentRect.anchoredPosition, _scrollTarget, Time.deltaTime * 15f);
		}
		if (Input.GetMouseButtonDown(0)) {
			_scrollTarget = Vector3.zero;
		}
	}

	public void MoveDown() {
		_moveUsed = true;
		if (_panelId == -1) {
			_panelId = 0;
			CustomInputController.Instance.SetCurrentButtons(_panel, _lastItem);
		} else {
			_panelId = -1;
			CustomInputController.Instance.SetCurrentButtons(_topPanel, 0);
		}
	}

	public void MoveUp() {
		_moveUsed = true;
		if (_panelId == 0) {
			_panelId = -1;
			CustomInputController.Instance.SetCurrentButtons(_topPanel, 0);
		} else if (_panelId == 1) {
			_panelId = 0;
			CustomInputController.Instance.SetCurrentButtons(_panel, _lastItem);
		} else {
			_panelId = 0;
			CustomInputController.Instance.SetCurrentButtons(_panel, _lastItem);
		}
	}

	private void StoreSelectedLevelPosition(Vector3 target) {
		// Offset that brings target to the content origin in Scroller space; only x changes.
		Vector2 anchoredPosition = (Vector2)Scroller.transform.InverseTransformPoint(_contentRect.position) - (Vector2)Scroller.transform.InverseTransformPoint(target);
		anchoredPosition.y = _contentRect.anchoredPosition.y;
		_contentRect.anchoredPosition = anchoredPosition;
	}

	public void ButtonOpenAchievements() {
		if (GameCenter.Instance != null) {
			GameCenter.Instance.ShowAchievementsUI();
		}
	}
}
