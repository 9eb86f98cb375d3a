/*
 * Runs the options screen with two sub-panels, audio and extra, showing at most one of them.
 * Enabling the screen or calling CloseAll hides both, and CloseAll also pops the current input
 * panel.
 */
using UnityEngine;

public class OptionsMenu : MonoBehaviour {

    public GameObject AudioObject;
    public GameObject ExtraObject;

    private void OnEnable() {
        AudioObject.SetActive(false);
        ExtraObject.SetActive(false);
    }

    public void CloseAll() {
        AudioObject.SetActive(false);
        ExtraObject.SetActive(false);
        CustomInputController.Instance.PopPanel();
    }

    /// <summary>
    /// id 2 opens audio and id 3 opens extra. Any other id only hides both, but still plays the
    /// click sound and the haptic.
    /// </summary>
    public void EnableItem(int id) {
        AudioObject.SetActive(false);
        ExtraObject.SetActive(false);
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Button);
        if (SettingsController.Instance.Haptics) {
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Medium);
        }
        if (id == 2) {
            // The other panel's MenuPanel is deactivated before the chosen one is activated.
            ExtraObject.GetComponent<MenuPanel>().Activate(false);
            AudioObject.SetActive(true);
            AudioObject.GetComponent<MenuPanel>().Activate(true);
        } else if (id == 3) {
            AudioObject.GetComponent<MenuPanel>().Activate(false);
            ExtraObject.SetActive(true);
            ExtraObject.GetComponent<MenuPanel>().Activate(true);
        }
    }
}
