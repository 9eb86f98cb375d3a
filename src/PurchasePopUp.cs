/*
 * Runs a popup offering no ads or unlocking everything, with prices read each time it is enabled.
 * Each button plays a sound, starts the purchase, gives a haptic pulse when enabled and closes the
 * popup at once.
 */
using Ricimi;
using UnityEngine;

public class PurchasePopUp : MonoBehaviour {
    public UnityEngine.UI.Text AllPrize;
    public UnityEngine.UI.Text NoAdsPrize;

    private void OnEnable() {
        AllPrize.text = UnityIAPManager.Instance.GetUnlockAllPrize();
        NoAdsPrize.text = UnityIAPManager.Instance.GetNoAdsPrize();
    }

    public void ButtonNoAds() {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Star3);
        UnityIAPManager.Instance.BuyNoAds();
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
}
