/*
 * Applies the shared skin to a Button: its color tint, the text and icon colors and the background
 * sprite. Any part that is not assigned is skipped.
 */
using UnityEngine.UI;

[UnityEngine.RequireComponent(typeof(Button))]
public class FlexButton : FlexUI {

	public Image ButtonImage;
	public Image Icon;
	public Text[] ButtonText;

	private Button _button;

	protected override void OnSkinUI() {
		base.OnSkinUI();
		if(Skin == null) return;
		
		_button = GetComponent<Button>();
		// Forcing the color tint transition lets the skin's ButtonColors take effect.
		_button.transition = Selectable.Transition.ColorTint;
		_button.colors = Skin.ButtonColors;
		if (ButtonText != null && ButtonText.Length > 0)
		{
			foreach (var t in ButtonText)
			{
				if (t != null)
				{
					t.color = Skin.TextColor;
				}
			}
		}
		if (Icon != null)
		{
			Icon.color = Skin.TextColor;
		}
		if (ButtonImage != null) {
			ButtonImage.sprite = Skin.ButtonSprite;
		}
	}
	
}
