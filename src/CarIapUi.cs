/*
 * Runs the purchase pop-up for one car. OpenPopUp stores the car index, shows its price and model,
 * and opens the Popup; ButtonBuy hands that index to the IAP manager. BuyCompleted switches to the
 * bought car, and CloseButton reverts to car 0. Both resume the game and restart it unless the
 * race-over screen is showing.
 */
using Ricimi;
using UnityEngine;
using UnityEngine.UI;

public class CarIapUi : MonoBehaviour
{
    public CarInMenus MenuCar;
    public Text PrizeText;

    /// <summary>
    /// Set by OpenPopUp and read by every later handler, so OpenPopUp must run first.
    /// </summary>
    private int _currentCarId;

    public void OpenPopUp(int carId)
    {
        _currentCarId = carId;
        PrizeText.text = UnityIAPManager.Instance.GetCarPrize(_currentCarId);
        MenuCar.UpdateCar(_currentCarId);
        GetComponent<Popup>().Open();
        // Integer halving each time the pop-up opens, e.g. 5 ad resets become 2.
        SaveGame.Instance.AdResets = SaveGame.Instance.AdResets / 2;
        // -1 clears the pending request that CarModifier's Update sets when a trial ends.
        CarModifier.Instance.ShowPopUpForCarId = -1;
    }

    public void ButtonBuy()
    {
        UnityIAPManager.Instance.BuyCar(_currentCarId);
    }

    public void BuyCompleted()
    {
        CustomAnalytics.Instance.CustomEvent("IAP_Car_From_PopUp", null);
        CarModifier.Instance.ChangeCar(_currentCarId);
        var carModifierUi = FindObjectOfType<CarModifierUi>();
        if (carModifierUi != null && MenuPopUpContainer.Instance.CarPopup.gameObject.activeSelf)
        {
            carModifierUi.SetSelected(_currentCarId);
        }
        AudioController.Instance.Play(AudioTag.AudioTagEffect.LevelUnlock);
        GetComponent<Popup>().Close();
        Main.Instance.ResumeGame(false);
        if (!UIController.Instance.ChallengeUi.RaceOverUi.gameObject.activeSelf)
        {
            UIController.Instance.ButtonRestart();
        }
    }

    public void CloseButton()
    {
        CarModifier.Instance.ChangeCar(0);
        AudioController.Instance.Play(AudioTag.AudioTagEffect.PopUp);
        GetComponent<Popup>().Close();
        Main.Instance.ResumeGame(false);
        if (!UIController.Instance.ChallengeUi.RaceOverUi.gameObject.activeSelf)
        {
            UIController.Instance.ButtonRestart();
        }
    }
}
