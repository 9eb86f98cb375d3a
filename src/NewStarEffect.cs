using System.Collections;
using UnityEngine;

public class NewStarEffect : MonoBehaviour {
    public Animator LevelUnlockEffect;
    public AnimationClip LevelUnlockAnimation;

	public void PlayEffect() {
        StartCoroutine(ShowEffect());
	}

    /// <summary>
    /// The 0.7 s delay is counted with the first frame's delta reused on every step.
    /// </summary>
    private IEnumerator ShowEffect() {
        float delta = Time.deltaTime;
        float timer = 0f;
        while (timer <= 0.7f) {
            timer += delta;
            yield return null;
        }
        LevelUnlockEffect.gameObject.SetActive(true);
        AudioController.Instance.Play(AudioTag.AudioTagEffect.LevelUnlock);
        LevelUnlockEffect.Play(LevelUnlockAnimation.name, -1, 0f);

        // Hides the effect 0.1 s after the clip ends, counted in unscaled time so a paused time
        // scale still finishes it.
        StartCoroutine(DisableEffects(LevelUnlockAnimation.length + 0.1f));
    }

    private IEnumerator DisableEffects(float waitTime) {
        float delta = Time.unscaledDeltaTime;
        float timer = 0f;
        while (timer <= waitTime) {
            timer += delta;
            yield return null;
        }

        LevelUnlockEffect.gameObject.SetActive(false);
    }
}
