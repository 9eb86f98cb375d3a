/*
 * Skin asset, created from the Create menu, holding the button, text and pop-up settings that
 * FlexButton and FlexText read.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "Flex UI Data")]
public class FlexUIData : ScriptableObject {
	[Header("Button Details")]
	public Sprite ButtonSprite;
	public ColorBlock ButtonColors;
	/// <summary>
	/// Used for button labels and icons.
	/// </summary>
	public Color TextColor;
	
	[Header("Header Text Details")]
	public Color HeaderTextColor;
	public int HeaderTextFontSize;

	[Header("Base Text Details")]
	public Color BaseTextColor;
	public int BaseTextFontSize;

	[Header("PopUp Text Details")]
	public Color PopUpTextColor;
}
