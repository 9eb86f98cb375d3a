/*
 * Runs a popup offering chapter 3 or unlocking everything. Prices are read each time it is
 * enabled. Each button plays a sound, starts the purchase, gives a haptic pulse when enabled and
 * closes the popup without waiting for the result. Update cycles the chapter image.
 */
using Ricimi;
using UnityEngine;

public class PurchaseChapterPopUp : MonoBehaviour {
    public UnityEngine.UI.Text AllPrize;
    public UnityEngine.UI.Text ChapterPrize;
    public UnityEngine.UI.Image Chapter3Image;

    public Sprite[] Chapter3Sprites;

    private int _imageIndex;
    /// <summary>
    /// Starting at 0.75 makes the first image swap come after 1.25 s; later swaps come every 2 s.
    /// </summary>
    private float _timer = 0.75f;

    private void OnEnable() {
        AllPrize.text = UnityIAPManager.Instance.GetUnlockAllPrize();
        ChapterPrize.text = UnityIAPManager.Instance.GetChapterPrize();
    }

    public void ButtonChapter3() {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Star3);
        UnityIAPManager.Instance.BuyChapter3();
        if (SettingsController.Instance.Haptics) {
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Medium);
        }

        GetComponent<Popup>().Close();
    }

    public void ButtonUnlockAll() {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Star3);
        UnityIAPManager.Instance.BuyAllCars();
        if (SettingsController.Instance.Haptics) {
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Medium);
        }

        GetComponent<Popup>().Close();
    }

    private void Update() {
        _timer += Time.deltaTime;
        if (_timer > 2f) {
            _timer = 0f;
            _imageIndex++;

            // Wraps back to the first sprite after the last, so three sprites show 0, 1, 2, 0 and
            // so on.
            if(_imageIndex > Chapter3Sprites.Length - 1) {
                _imageIndex = 0;
            }

            Chapter3Image.sprite = Chapter3Sprites[_imageIndex];
        }
    }
}
