/*
 * Shows one car model in a menu by activating only the child of RootTransform whose position
 * equals the car index. With AutoUpdate set, it follows CarModifier's current car.
 */
using UnityEngine;

public class CarInMenus : MonoBehaviour
{
   public Transform RootTransform;
   public bool AutoUpdate;

   private int _currentId;

   private void Start()
   {
       if (AutoUpdate)
       {
           // -1 matches no car, so the first Update always refreshes.
           _currentId = -1;
       }
   }

   private void Update()
   {
       if (AutoUpdate && _currentId != CarModifier.Instance.CurrentCarId)
       {
           _currentId = CarModifier.Instance.CurrentCarId;
           UpdateCar(_currentId);
       }
   }

   public void UpdateCar(int index)
   {
       int i = 0;
       foreach (Transform child in RootTransform)
       {
           child.gameObject.SetActive(i == index);
           i++;
       }
   }
}
