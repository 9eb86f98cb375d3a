/*
 * Holds a star gate's UI references; its button plays a star reward video.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarGateItem : MonoBehaviour
{
    public Text MissingStars;
    public GameObject GetStarButton;

    public void ButtonGetExtraStar()
    {
        UnityAdsIntegration.Instance.ShowStarVideo();
    }
}
