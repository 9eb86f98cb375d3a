/*
 * Applies the skin's color and font size to a Text according to its chosen role.
 */
using UnityEngine.UI;

[UnityEngine.RequireComponent(typeof(Text))]
public class FlexText : FlexUI
{

	public enum TextType
	{
		Header,
		Normal,
		PopUp
	}

	public TextType TextObjectType;


	protected override void OnSkinUI()
	{
		base.OnSkinUI();
		if (Skin == null) return;
		var text = GetComponent<Text>();

		switch (TextObjectType)
		{
			case TextType.Header:
				text.color = Skin.HeaderTextColor;
				text.fontSize = Skin.HeaderTextFontSize;
				// Setting the best-fit maximum to the same size keeps resized text from growing
				// past the skin size.
				text.resizeTextMaxSize = Skin.HeaderTextFontSize;
				break;
			case TextType.Normal:
				text.color = Skin.BaseTextColor;
				text.fontSize = Skin.BaseTextFontSize;
				text.resizeTextMaxSize = Skin.BaseTextFontSize;
				break;
			case TextType.PopUp:
				text.color = Skin.PopUpTextColor;
				// Pop-up text takes its own color but the header font size.
				text.fontSize = Skin.HeaderTextFontSize;
				text.resizeTextMaxSize = Skin.HeaderTextFontSize;
				break;
			default:
				break;
		}
	}

}
