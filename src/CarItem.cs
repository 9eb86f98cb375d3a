/*
 * Holds the references for one row of the car selection list, which CarModifierUi clones and
 * configures; its buttons pass CarId to selection, IAP purchase or the test-drive pop-up.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarItem : MonoBehaviour
{
    public Text CarPrize;
    public Text TestDriveTimerText;
    /// <summary>
    /// Assigned by CarModifierUi as the car's index in CarModifier.Cars.
    /// </summary>
    public int CarId;
    public GameObject LockedObject;
    public GameObject NormalObject;
    public GameObject SelectedObject;

    public GameObject TestDriveObject;
    public GameObject TestDriveRunningObject;

    public GameObject BuyButton;
    public GameObject SelectButton;
    public GameObject StarLockItem;
    public GameObject StickerLockItem;
    public Transform RootTransform;

    public void ButtonSelect()
    {
        FindObjectOfType<CarModifierUi>().SetSelected(CarId);
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Selection);
    }

    public void ButtonBuy()
    {
        UnityIAPManager.Instance.BuyCar(CarId);
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Selection);
    }

    public void ButtonTestDrive()
    {
        MenuPopUpContainer.Instance.OpenTestDrivePopUp(CarId);
    }
}
