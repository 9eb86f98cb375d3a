/*
 * Builds and maintains the car selection panel. Start clones the template CarItem for each car,
 * shows its model, and registers three buttons per car plus the unlock-all and close controls for
 * controller input. SetContent sets each row's lock, buy, test-drive and progress widgets.
 * OnEnable unlocks cars whose star or sticker goal is met and redraws. Update refreshes trial
 * countdowns about once per second. SetSelected marks the chosen row and switches the car through
 * CarModifier.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarModifierUi : MonoBehaviour
{
    public CarItem CarRootItem;
    public Text UnlockAllPrize;
    public MenuPanel _panel;

    private int _currentCarIndex;
    private CarItem[] _carItems;
    private float _testDriveTimer;
    private bool iapSet;

    private void Start()
    {
        _currentCarIndex = CarModifier.Instance.CurrentCarId;
        _carItems = new CarItem[CarModifier.Instance.Cars.Count];
        // Three slots per car (select, test drive, buy) plus unlock-all and close; e.g. 6 cars
        // give 20 slots.
        _panel.Inputs.InObjects = new GameObject[CarModifier.Instance.Cars.Count * 3 + 2];

        var starCount = SceneLoader.Instance.CalculateStarCount();
        // Sticker progress is the sum of groups 0 and 1.
        var stickerCount = SceneLoader.Instance.CalculateGroupDevStars(0) + SceneLoader.Instance.CalculateGroupDevStars(1);

        int lastIndex = 0;
        for (int i = 0; i < CarModifier.Instance.Cars.Count; i++)
        {
            Car c = CarModifier.Instance.Cars[i];
            var go = Instantiate(CarRootItem.gameObject, CarRootItem.transform.parent);
            var ci = go.GetComponent<CarItem>();
            SetMainPart(ci, i);
            ci.CarId = i;
            SetContent(ci, c, i, starCount, stickerCount);
            _panel.Inputs.InObjects[lastIndex] = ci.SelectButton;
            _panel.Inputs.InObjects[lastIndex + 1] = ci.TestDriveObject;
            _panel.Inputs.InObjects[lastIndex + 2] = ci.BuyButton;
            lastIndex += 3;
            go.SetActive(true);
            _carItems[i] = ci;
        }

        _panel.Inputs.InObjects[lastIndex] = UnlockAllPrize.transform.parent.gameObject;
        lastIndex += 1;
        _panel.Inputs.InObjects[lastIndex] = _panel.Inputs.CloseAction.gameObject;
        // Runs before the template is hidden; it also calls ChangeCar, which saves the selection
        // if the car is unlocked.
        SetSelected(_currentCarIndex);

        CarRootItem.gameObject.SetActive(false);
        if (_panel.IsActive && CustomInputController.Instance != null && CustomInputController.Instance.GetCurrentMenu() != CustomInputController.InputMenu.CarSelect)
        {
            CustomInputController.Instance.SetCurrentButtons(_panel);
        }
        // Unity calls OnEnable before Start, while _carItems is still null and it returns early,
        // so it is run here to apply unlocks and the unlock-all button.
        OnEnable();
    }

    private static void SetContent(CarItem ci, Car car, int i, int starCount, int stickerCount)
    {
        // Buy and test drive appear only for cars without star or sticker goals, and test drive
        // only while no trial runs. An unmet goal shows a progress badge, e.g. 12 of 20 stars
        // reads 12/20.
        if (car.IsLocked)
        {
            // The price stays empty until the IAP manager exists.
            ci.CarPrize.text = UnityIAPManager.Instance != null ? UnityIAPManager.Instance.GetCarPrize(i) : string.Empty;
            ci.BuyButton.SetActive(car.StarLockValue <= 0 && car.StickerLockValue <= 0);
            ci.LockedObject.SetActive(true);
            ci.SelectButton.SetActive(false);

            ci.TestDriveObject.SetActive(car.AdUnlockTimer <= 0f && car.StarLockValue <= 0 && car.StickerLockValue <= 0);
            ci.TestDriveRunningObject.SetActive(car.AdUnlockTimer > 0f);
            ci.StarLockItem.SetActive(car.StarLockValue > starCount);
            ci.StickerLockItem.SetActive(car.StickerLockValue > stickerCount);
            
            if (ci.StarLockItem.activeSelf)
            {
                ci.StarLockItem.GetComponentInChildren<Text>().text = string.Format("{0}/{1}", starCount, car.StarLockValue);
            }
            
            if (ci.StickerLockItem.activeSelf)
            {
                ci.StickerLockItem.GetComponentInChildren<Text>().text = string.Format("{0}/{1}", stickerCount, car.StickerLockValue);
            }
        }
        else
        {
            ci.TestDriveObject.SetActive(false);
            ci.TestDriveRunningObject.SetActive(false);
            ci.BuyButton.SetActive(false);
            ci.LockedObject.SetActive(false);
            ci.SelectButton.SetActive(car.StarLockValue <= starCount);
            ci.StarLockItem.SetActive(false);
            ci.StickerLockItem.SetActive(false);
        }
    }

    private void OnEnable()
    {
        if (_carItems == null)
            return;

        // Starting at 1 makes the next Update refresh timers at once, since any added frame time
        // pushes it past 1.
        _testDriveTimer = 1f;
        bool unlockButtonActive = false;
        
        var starCount = SceneLoader.Instance.CalculateStarCount();
        var stickerCount = SceneLoader.Instance.CalculateGroupDevStars(0) + SceneLoader.Instance.CalculateGroupDevStars(1);

        for (int i = 0; i < CarModifier.Instance.Cars.Count; i++)
        {
            Car c = CarModifier.Instance.Cars[i];
            CarItem ci = _carItems[i];

            if (c.IsLocked)
            {
                // A positive goal that progress has met unlocks and saves the car before its row
                // is redrawn; a goal of 0 never triggers this.
                if ((c.StarLockValue > 0 && c.StarLockValue <= starCount) ||
                    (c.StickerLockValue > 0 && c.StickerLockValue <= stickerCount))
                {
                    CarModifier.Instance.UnlockCar(i);
                }
            }
            SetContent(ci, c, i, starCount, stickerCount);

            // Ends true if any car is still locked after the unlocks above, which decides whether
            // the unlock-all offer is shown.
            if (!unlockButtonActive && c.IsLocked)
            {
                unlockButtonActive = c.IsLocked;
            }
        }

        SetSelected(_currentCarIndex);

        if (unlockButtonActive)
        {
            UnlockAllPrize.text = UnityIAPManager.Instance.GetUnlockAllPrize();
            UnlockAllPrize.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            UnlockAllPrize.transform.parent.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Sets the unlock-all price once, as soon as the IAP manager exists.
        if (!iapSet && UnityIAPManager.Instance != null)
        {
            UnlockAllPrize.text = UnityIAPManager.Instance.GetUnlockAllPrize();
            iapSet = true;
        }
        
        _testDriveTimer += Time.unscaledDeltaTime;

        // Limits the row refresh to about once per second of unscaled time.
        if (_testDriveTimer <= 1f)
        {
            return;
        }

        _testDriveTimer = 0f;
        for (int i = 0; i < _carItems.Length; i++)
        {
            if (CarModifier.Instance.Cars[i].AdUnlockTimer > 0f)
            {
                if (!_carItems[i].TestDriveRunningObject.activeSelf)
                {
                    _carItems[i].TestDriveRunningObject.SetActive(true);
                    _carItems[i].TestDriveObject.SetActive(false);
                }
                _carItems[i].TestDriveTimerText.text = Utils.FormatMinutesLeft(CarModifier.Instance.Cars[i].AdUnlockTimer);
            }
            else if (CarModifier.Instance.Cars[i].AdUnlockTimer < 0f && CarModifier.Instance.Cars[i].IsLocked)
            {
                if (_carItems[i].TestDriveRunningObject.activeSelf || _carItems[i].SelectedObject.activeSelf)
                {
                    _carItems[i].TestDriveRunningObject.SetActive(false);
                    _carItems[i].TestDriveObject.SetActive(true);
                    if (_currentCarIndex == i)
                    {
                        SetSelected(0);
                    }
                    _carItems[i].SelectButton.SetActive(!CarModifier.Instance.Cars[i].IsLocked);
                    _carItems[i].BuyButton.SetActive(CarModifier.Instance.Cars[i].IsLocked);
                }
            }
        }
    }

    public void SetSelected(int index)
    {
        _currentCarIndex = index;
        // The car switch comes first, so CarModifier and the in-game model follow every selection,
        // including the fallback to car 0.
        CarModifier.Instance.ChangeCar(index);

        for (int i = 0; i < _carItems.Length; i++)
        {
            // A car on trial acts as unlocked here: no lock or buy, and Select on every row except
            // the chosen one.
            if (CarModifier.Instance.Cars[i].AdUnlockTimer > 0f)
            {
                _carItems[i].LockedObject.SetActive(false);
                _carItems[i].BuyButton.SetActive(false);
                _carItems[i].SelectButton.SetActive(i != _currentCarIndex);
            }
            else
            {
                _carItems[i].LockedObject.SetActive(CarModifier.Instance.Cars[i].IsLocked);
                // Select appears only with no buy button or lock badge visible and the row not
                // chosen, so SetContent must have set those widgets first.
                _carItems[i].SelectButton.SetActive(!_carItems[i].BuyButton.activeSelf && !_carItems[i].StarLockItem.activeSelf && !_carItems[i].StickerLockItem.activeSelf && i != _currentCarIndex);    
            }
            _carItems[i].SelectedObject.SetActive(i == _currentCarIndex);
        }
    }

    public void ButtonPurhcaseAllCars()
    {
        UnityIAPManager.Instance.BuyAllCars();
    }

    public void PurhaseAllCompleted()
    {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.LevelUnlock);
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Selection);
        OnEnable(); // Re-build the entire ui
    }
    
    public void PurchaseCar(int index)
    {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.LevelUnlock);
        // Saves the unlock, then gives only this row the unlocked layout that SetContent would
        // produce.
        CarModifier.Instance.UnlockCar(index);
        _carItems[index].BuyButton.SetActive(false);
        _carItems[index].LockedObject.SetActive(false);
        _carItems[index].SelectButton.SetActive(true);
        _carItems[index].TestDriveRunningObject.gameObject.SetActive(false);
        _carItems[index].TestDriveObject.gameObject.SetActive(false);
        _carItems[index].StarLockItem.SetActive(false);
        _carItems[index].StickerLockItem.SetActive(false);
    }

    private static void SetMainPart(CarItem item, int index)
    {
        int i = 0;
        foreach (Transform child in item.RootTransform)
        {
            child.gameObject.SetActive(i == index);
            i++;
        }
    }
}
