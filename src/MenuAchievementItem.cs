/*
 * Fills one achievement row. It shows the 1-based position, the description, the completion target
 * as a multiplier and the progress, and switches between the locked and unlocked objects by
 * Achieved. Hidden achievements show "?" and no progress.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu achievement item.
/// </summary>
public class MenuAchievementItem : MonoBehaviour {
	public Text TrackNumber;

	public Text MultiplierText;

	public Text HeaderText;

	public Text FillText;

	public GameObject LockObject;

	public GameObject UnlockedObject;

	private float _playEffect;

	/// <summary>
	/// Updates the details.
	/// </summary>
	/// <param name="achievement">Achievement.</param>
	/// <param name="counter">Counter.</param>
	public void UpdateDetails(AchievementController.LocalAchievement achievement, int counter) {
		TrackNumber.text = string.Format("{0}", counter + 1);
		HeaderText.text = achievement.Description;
		MultiplierText.text = (achievement.IsHidden ? "?" : string.Format("{0}X", achievement.CompletionValue));
		// Replaces the raw description set above with localization output keyed by that
		// description.
		LocalizationLoader.Instance.SetText(HeaderText, achievement.Description);
		if (achievement.Achieved) {
			LockObject.SetActive(false);
			UnlockedObject.SetActive(true);
			FillText.text = (achievement.IsHidden ? string.Empty : string.Format("{0}/{1}", achievement.CompletionValue, achievement.CompletionValue));
		} else {
			LockObject.SetActive(true);
			UnlockedObject.SetActive(false);
			if (achievement.IsHidden) {
				FillText.text = string.Empty;
			} else {
				// Progress is capped at the target: Value 7 with CompletionValue 5 shows 5/5.
				FillText.text = string.Format("{0}/{1}", (achievement.Value <= achievement.CompletionValue) ? achievement.Value : achievement.CompletionValue, achievement.CompletionValue);
			}
		}
	}
}
