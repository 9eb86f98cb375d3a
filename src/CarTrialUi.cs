/*
 * Runs the ad-based trial pop-up for one car. OpenPopUp stores the index, shows the remote trial
 * length and the model, and ButtonStartAd requests an ad for that car. AdCompleted starts the
 * trial, then selects the car through the menu panel or directly in game, logging which path ran.
 */
using Ricimi;
using UnityEngine;
using UnityEngine.UI;

public class CarTrialUi : MonoBehaviour
{
    public CarInMenus MenuCar;
    public Text NoAdTimerText;

    /// <summary>
    /// Set by OpenPopUp and used by ButtonStartAd and AdCompleted.
    /// </summary>
    private int _currentCarId;

    public void OpenPopUp(int carId)
    {
        NoAdTimerText.text = Utils.FormatMinutesLeft(RemoteSettingLoader.NoAdTimer);
        _currentCarId = carId;
        MenuCar.UpdateCar(_currentCarId);
        GetComponent<Popup>().Open();
    }

    public void ButtonStartAd()
    {
        UnityAdsIntegration.Instance.ShowAdForCharacter(_currentCarId);
    }

    public void AdCompleted()
    {
        // Clears the ad-reset counter that CarIapUi halves.
        SaveGame.Instance.AdResets = 0;
        CarModifier.Instance.TrialCar(_currentCarId);
        var carModifierUi = FindObjectOfType<CarModifierUi>();
        if (carModifierUi != null && MenuPopUpContainer.Instance.CarPopup.gameObject.activeSelf)
        {
            carModifierUi.SetSelected(_currentCarId);
            CustomAnalytics.Instance.CustomEvent("AD_Trial_ForCar_Menu", null);
        }
        else if (UIController.Instance != null)
        {
            CarModifier.Instance.ChangeCar(_currentCarId);
            CustomAnalytics.Instance.CustomEvent("AD_Trial_ForCar_Ingame", null);      
        }
        AudioController.Instance.Play(AudioTag.AudioTagEffect.LevelUnlock);
        GetComponent<Popup>().Close();
    }
}
