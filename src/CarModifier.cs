/*
 * Keeps the car list, the active car, and each car's locked, driven and trial-timer state; lock
 * and driven flags persist through GameDataController under a prefix plus the car index.
 * ChangeCar, UnlockCar and TrialCar change that state and refresh the in-game model. Update counts
 * trial timers down and, when none is left, flags the last trialled car for a purchase pop-up.
 * ToJson and FromJson exchange lock flags keyed by car name.
 */
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;
    
/// <summary>
/// A positive StarLockValue or StickerLockValue keeps a car out of random offers, buying and test
/// drives; CarModifierUi unlocks it once progress reaches the value.
/// </summary>
[System.Serializable]
public class Car
{
    public string CarName;
    public bool IsLocked;
    [HideInInspector]
    public bool Drived;
    [HideInInspector]
    public float AdUnlockTimer;
    public int StarLockValue;
    public int StickerLockValue;
}

public class CarModifier : MonoBehaviour
{
    private const string CharacterPrefix = "Character";
    public const string CharacterSavePrefix = "CSaveDetails";
    public const string TestSavePrefix = "TSaveDetails";

    public static CarModifier Instance { get; private set; }

    public List<Car> Cars;
    [HideInInspector] public Car CurrentCar;
    [HideInInspector] public int CurrentCarId;

    private bool _allUnlocked;
    /// <summary>
    /// Tracked trial car or -1; checks use &gt; 0, so index 0 counts as none.
    /// </summary>
    private int _lastTrialCarId;
    [HideInInspector] public int ShowPopUpForCarId = -1;

    private void Awake()
    {
        LoadCars();
        // Falls back to car 0 when no selection is saved; the saved index is used directly, so it
        // must be within Cars.
        CurrentCarId = GameDataController.Exists(CharacterPrefix) ? GameDataController.Load<int>(CharacterPrefix) : 0;
        _lastTrialCarId = -1;
        CurrentCar = Cars[CurrentCarId];
        _allUnlocked = false;
        Instance = this;
    }

    private void Update()
    {
        if (_allUnlocked)
            return;

        bool hasTimeLeft = false;
        for (int i = 0; i < Cars.Count; i++)
        {
            if (Cars[i].AdUnlockTimer > 0f)
            {
                Cars[i].AdUnlockTimer -= Time.unscaledDeltaTime;
                hasTimeLeft = true;
            }
        }

        // With every timer at or below zero, the last trialled car is flagged for a pop-up and
        // tracking reset, so this runs once per trial. Without a UIController the selection also
        // drops to car 0.
        if (!hasTimeLeft && _lastTrialCarId > 0)
        {
            ShowPopUpForCarId = _lastTrialCarId;
            if (UIController.Instance == null)
            {
                ChangeCar(0);
            }
            _lastTrialCarId = -1;
        }
    }

    public void ChangeCar(int currentCarIndex)
    {
        CurrentCarId = currentCarIndex;
        CurrentCar = Cars[CurrentCarId];
        // A locked car, e.g. one on trial, is shown but not saved as the selection, so a reload
        // returns to the last owned car.
        if (!CurrentCar.IsLocked)
            GameDataController.Save<int>(CurrentCarId, CharacterPrefix);
        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);

        // On a car's first use, the test-drive stat rises once and the driven flag is persisted.
        if (!CurrentCar.Drived)
        {
            SaveGame.Instance.TestDrive++;
            CurrentCar.Drived = true;
            GameDataController.Save(true, string.Format("{0}{1}", TestSavePrefix, currentCarIndex));
            SaveGame.Instance.SaveStats(true);
        }

        if (FindObjectOfType<CarIngameModifier>() != null)
        {
            FindObjectOfType<CarIngameModifier>().UpdateCar();
        }
    }

    public void UnlockCar(int index)
    {
        Cars[index].IsLocked = false;

        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Medium);

        SaveCars();
    }

    public void TrialCar(int index)
    {
        _lastTrialCarId = index;
        Cars[index].AdUnlockTimer = RemoteSettingLoader.NoAdTimer;

        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);

        if (!Cars[index].Drived)
        {
            SaveGame.Instance.TestDrive++;
            Cars[index].Drived = true;
            GameDataController.Save(true, string.Format("{0}{1}", TestSavePrefix, index));
            SaveGame.Instance.SaveStats(true);
        }

        if (FindObjectOfType<CarIngameModifier>() != null)
        {
            FindObjectOfType<CarIngameModifier>().UpdateCar();
        }
    }

    public float GetTrialTimer()
    {
        return _lastTrialCarId > 0 ? Cars[_lastTrialCarId].AdUnlockTimer : -1f;
    }

    public int GetRandomLockedCarId()
    {
        if (_allUnlocked || _lastTrialCarId > 0) return -1;
        
        List<int> carIds = new List<int>();
        for (int i = 0; i < Cars.Count; i++)
        {
            // Only cars locked without star or sticker goals and not on trial qualify; e.g. if
            // cars 2 and 5 qualify, Random.Range(0, 2) yields 0 or 1, picking car 2 or 5.
            if (Cars[i].IsLocked && Cars[i].StarLockValue <= 0 && Cars[i].StickerLockValue <= 0 && Cars[i].AdUnlockTimer <= 0f)
            {
                carIds.Add(i);
            }
        }
        return carIds.Count <= 0 ? -1 : carIds[Random.Range(0, carIds.Count)];
    }

    public void UnlockAllCars()
    {
        for (int i = 0; i < Cars.Count; i++)
        {
            Cars[i].IsLocked = false;
            Cars[i].AdUnlockTimer = -1f;
        }

        _lastTrialCarId = -1;
        ShowPopUpForCarId = -1;
        // From now on Update skips the timers and no random locked car is offered.
        _allUnlocked = true;
        SaveCars();
    }

    private void LoadCars()
    {
        for (int i = 0; i < Cars.Count; i++)
        {
            string key = string.Format("{0}{1}", CharacterSavePrefix, i);
            if (GameDataController.Exists(key))
            {
                Cars[i].IsLocked = GameDataController.Load<bool>(key);
            }

            key = string.Format("{0}{1}", TestSavePrefix, i);
            if (GameDataController.Exists(key))
            {
                Cars[i].Drived = GameDataController.Load<bool>(key);
            }
        }
    }

    private void SaveCars(bool toCloud = true)
    {
        for (int i = 0; i < Cars.Count; i++)
        {
            GameDataController.Save(Cars[i].IsLocked, string.Format("{0}{1}", CharacterSavePrefix, i));
        }

        if (toCloud)
            GPSSaveGame.Instance.SaveNow();
    }

    public Dictionary<string, object> ToJson()
    {
        var returnData = new Dictionary<string, object>();

        for (int i = 0; i < Cars.Count; i++)
        {
            // CarName is the key, so names must be unique or Add throws.
            returnData.Add(Cars[i].CarName, Cars[i].IsLocked);
        }

        return returnData;
    }

    public void FromJson(Dictionary<string, object> sData)
    {
        for (int i = 0; i < Cars.Count; i++)
        {
            if (sData.ContainsKey(Cars[i].CarName))
            {
                // AND merge: a car stays locked only if both the local flag and the data say
                // locked; e.g. local true and data false gives unlocked. SaveCars(false) stores
                // this without a cloud save.
                Cars[i].IsLocked = Cars[i].IsLocked && (bool) sData[Cars[i].CarName];
            }
        }

        SaveCars(false);
    }
}
