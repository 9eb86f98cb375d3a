/*
 * Grants the achievement whose description equals Id once, when a "Car" collider enters outside
 * rewind, then plays a success haptic if enabled.
 */
using UnityEngine;

public class AchievementTrigger : ResetObject
{
    public string Id;

    private bool _used;

    private void OnTriggerEnter(Collider other)
    {
        if (_used || UIController.Instance.Rewind || !other.CompareTag("Car") || string.IsNullOrEmpty(Id))
            return;

        _used = true;
        AchievementController.Instance.GiveAchievement(Id);
        if (SettingsController.Instance.Haptics)
            TapticPlugin.TapticManager.Notification(TapticPlugin.NotificationFeedback.Success);
    }
}
