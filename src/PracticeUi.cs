/*
 * Shows or hides the practice overlay and sets the race name whenever a current scene is loaded.
 */
using UnityEngine;

public class PracticeUi : MonoBehaviour {
    public UnityEngine.UI.Text RaceName;

    public void SetEnabled(bool enable) {
        gameObject.SetActive(enable);
        if (SceneLoader.Instance != null && SceneLoader.Instance.Current != null)
            RaceName.text = SceneLoader.Instance.Current.VisibleName;
    }
}
