/*
 * Shows CarModifier's current car in game by activating only the child of RootTransform at that
 * index. CarModifier calls UpdateCar after each car change or trial start.
 */
using UnityEngine;

public class CarIngameModifier : MonoBehaviour
{
    public Transform RootTransform;

    private int _currentCarIndex;

    private void Start()
    {
        UpdateCar();
    }

    private void SetMainPart()
    {
        int index = 0;
        foreach (Transform child in RootTransform)
        {
            child.gameObject.SetActive(index == _currentCarIndex);
            index++;
        }
    }

    public void UpdateCar()
    {
        _currentCarIndex = CarModifier.Instance.CurrentCarId;
        SetMainPart();
    }
}
