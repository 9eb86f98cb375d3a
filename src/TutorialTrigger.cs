/*
 * Shows its tutorial the first time any car enters outside rewind; _used stops it firing again for
 * this object's lifetime.
 */
using UnityEngine;

public class TutorialTrigger : MonoBehaviour {

    public int TutorialId;
    private bool _used;

    private void OnTriggerEnter(Collider other)
    {
        if (_used || UIController.Instance == null || UIController.Instance.Rewind) return;
        if (other.CompareTag("Car"))
        {
            _used = true;
            UIController.Instance.ShowTutorial(TutorialId);
        }
    }
}
