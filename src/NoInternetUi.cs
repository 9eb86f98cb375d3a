/*
 * Runs the offline popup. It shows the no-ads price and reveals the close button after 2.5 s of
 * unscaled time. It closes itself as soon as a connection exists or a purchase is recorded. The
 * _closing flag, reset on each enable, makes ButtonClose close the popup and resume the game only
 * once.
 */
using Ricimi;
using UnityEngine;

public class NoInternetUi : MonoBehaviour {
    public UnityEngine.UI.Text NoAdsPrizeText;
    public GameObject CloseButton;

    private bool _closing = false;
    private float _closeButtonDelay;

    private void OnEnable() {
        _closing = false;
        NoAdsPrizeText.text = UnityIAPManager.Instance.GetNoAdsPrize();
        CloseButton.SetActive(false);
        _closeButtonDelay = 2.5f;
    }

    public void ButtonBuyNoAds() {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.LevelUnlock);
        UnityIAPManager.Instance.BuyNoAds();
    }

    public void ButtonClose() {
        if (_closing)
            return;

        _closing = true;
        GetComponent<Popup>().Close();
        UIController.Instance.ClearRestarttingOnNoInterenetPopUp();
        UIController.Instance.Resume();
    }

    private void Update() {
        if (_closeButtonDelay > 0f) {
            _closeButtonDelay -= Time.unscaledDeltaTime;
            if (_closeButtonDelay <= 0f) {
                CloseButton.SetActive(true);
            }
        }

        // Checked every frame, so the popup closes by itself. The unlock sound plays only when the
        // close comes from a purchase.
        if (!_closing && (SaveGame.Instance.IAPDone > 0 || Application.internetReachability != NetworkReachability.NotReachable)) {
            if (SaveGame.Instance.IAPDone > 0) {
                AudioController.Instance.Play(AudioTag.AudioTagEffect.LevelUnlock);
            }
            ButtonClose();
        }
    }
}
