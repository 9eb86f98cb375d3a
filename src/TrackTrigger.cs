/*
 * Reports player 1 entering this waypoint to TrackController, then disables its own collider until
 * EnableTriggers reopens it; ignored during rewind.
 */
using TapticPlugin;
using UnityEngine;

public class TrackTrigger : MonoBehaviour
{
    public int Id;
    public bool IsGoal;

    private void OnTriggerEnter(Collider other)
    {
        if (UIController.Instance == null || UIController.Instance.Rewind) return;
        if (other.CompareTag("Car") && other.GetComponent<CarController>().playerNumber == 1)
        {
            TrackController.Instance.ApproveTrigger(Id, IsGoal);
            GetComponent<BoxCollider>().enabled = false;
        }
    }
}
