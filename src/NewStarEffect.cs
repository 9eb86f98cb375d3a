/*
 * Plays the level-unlock animation with its sound after a 0.7 s delay and hides the effect object
 * once the clip has finished. The hide delay is the clip length plus 0.1 s, counted in unscaled
 * time, so it still advances when the time scale is zero.
 */
using System.Collections;
using UnityEngine;

public class NewStarEffect : MonoBehaviour {
    public Animator LevelUnlockEffect;
    public AnimationClip LevelUnlockAnimation;

	public void PlayEffect() {
        StartCoroutine(ShowEffect());
	}

    /// <summary>
    /// The 0.7 s delay is counted in scaled time.
    /// </summary>
    private IEnumerator ShowEffect() {
        float timer = 0f;
        while (timer <= 0.7f) {
            timer += Time.deltaTime;
            yield return null;
        }
        LevelUnlockEffect.gameObject.SetActive(true);
        AudioController.Instance.Play(AudioTag.AudioTagEffect.LevelUnlock);
        LevelUnlockEffect.Play(LevelUnlockAnimation.name, -1, 0f);

        StartCoroutine(DisableEffects(LevelUnlockAnimation.length + 0.1f));
    }

    private IEnumerator DisableEffects(float waitTime) {
        float timer = 0f;
        while (timer <= waitTime) {
            timer += Time.unscaledDeltaTime;
            yield return null;
        }

        LevelUnlockEffect.gameObject.SetActive(false);
    }
}
