using UnityEngine;

/// <summary>
/// Menu panel.
/// </summary>
public class MenuPanel : MonoBehaviour {
	public bool IsActive;

	public GameObject ActiveContent;

	public CustomInputController.InputButtons Inputs;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	public virtual void Awake() {
		Activate(IsActive);
	}

	/// <summary>
	/// Activate the specified enable.
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	public virtual void Activate(bool enable = true) {
		IsActive = enable;
		if (ActiveContent != null) {
			ActiveContent.SetActive(enable);
		}
		// Only an active panel with input objects takes focus, and only after the input controller
		// exists.
		if (IsActive && Inputs != null && Inputs.InObjects != null && Inputs.InObjects.Length > 0 && CustomInputController.Instance != null) {
			CustomInputController.Instance.SetCurrentButtons(this, 0);
			// A main-type panel clears every other stacked input panel.
			if (Inputs.InMenu == CustomInputController.InputMenu.Main) {
				CustomInputController.Instance.ClearAllExceptMain();
			}
		}
	}
}
