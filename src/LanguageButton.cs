/*
 * A single language entry: label, optional flag and selection state; the selected entry is also
 * made non-clickable.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageButton : MonoBehaviour
{
    public Text LocaleText;

    public GameObject SelectedObject;

    public Image LangImage;

    public void SetTextAndSelection(string text, Sprite sprite, bool isSelected)
    {
        SetSelected(isSelected);

        LocaleText.text = text;

        // A null sprite hides the image instead of showing an empty one.
        if (sprite == null)
        {
            LangImage.enabled = false;
        }
        else
        {
            LangImage.enabled = true;
            LangImage.sprite = sprite;
        }
    }

    public void SetSelected(bool isSelected)
    {
        SelectedObject.SetActive(isSelected);
        GetComponent<Button>().interactable = !isSelected;
    }
}
