/*
 * Kills the player car once when a Car-tagged collider enters, ignoring rewinds and finished
 * races; Reset re-arms it.
 */
using UnityEngine;

public class KillTrigger : ResetObject {

    bool _used;
    CarController _player = null;

    void Start () {
        _player = FindObjectOfType<CarController>();
    }

    void OnTriggerEnter( Collider other ) {
        if (_used || UIController.Instance.Rewind || TrackController.Instance.RaceOver || !other.CompareTag("Car"))
            return;
        _used = true;
        _player.KillCar();
    }

    public override void Reset() {
        _used = false;
    }
}
