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
	/// <param name="la">La.</param>
	/// <param name="counter">Counter.</param>
	public void UpdateDetails(AchievementController.LocalAchievement la, int counter) {
		TrackNumber.text = string.Format("{0}", counter + 1);
		HeaderText.text = la.Description;
		// Hidden achievements show "?" instead of their goal and leave the progress text empty.
		MultiplierText.text = (la.IsHidden ? "?" : string.Format("{0}X", la.CompletionValue));
		LocalizationLoader.Instance.SetText(HeaderText, la.Description);
		if (la.Achieved) {
			LockObject.SetActive(false);
			UnlockedObject.SetActive(true);
			FillText.text = (la.IsHidden ? string.Empty : string.Format("{0}/{1}", la.CompletionValue, la.CompletionValue));
		} else {
			LockObject.SetActive(true);
			UnlockedObject.SetActive(false);
			if (la.IsHidden) {
				FillText.text = string.Empty;
			} else {
				// Progress is capped at the goal, so value 12 of goal 10 shows "10/10".
				FillText.text = string.Format("{0}/{1}", (la.Value <= la.CompletionValue) ? la.Value : la.CompletionValue, la.CompletionValue);
			}
		}
	}
}
