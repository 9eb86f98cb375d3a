/*
 * Plays the checkpoint animation over a text mesh turned to face the main camera, showing either
 * localized text or a time difference, each with a sound.
 */
using UnityEngine;

public class GoalAnimator : MonoBehaviour {
    private Animator _goalAnim;
    private bool _activated;
    private TextMesh _goalText;
    private Camera _cam;

    private void Start () {
        _cam = Camera.main;
        _goalAnim = GetComponent<Animator>();
        _goalText = GetComponentInChildren<TextMesh>();
    }

    public void ShowAnimation(string text) {
        _goalText.transform.rotation = _cam.transform.rotation;
        LocalizationLoader.Instance.SetText(_goalText, text);
        AudioController.Instance.Play(AudioTag.AudioTagEffect.LapChange,-1f);
        // Layer -1 and normalized time 0 restart the animation from its beginning even if it is
        // already playing.
        _goalAnim.Play("CheckpointReached", -1, 0f);
    }

    public void ShowAnimationWithTime(float time) {
        _goalText.transform.rotation = _cam.transform.rotation;
        // Negative means ahead: -1.234 shows as green -1.23, while 0.5 shows as red +0.50; zero
        // falls into the red case with a plus sign.
        if (time <0f)
        {
            _goalText.color = Color.green;
            _goalText.text =string.Format("{0:0.00}",time);
            AudioController.Instance.Play(AudioTag.AudioTagEffect.LevelUnlock, -1f);
        }
        else
        {
            _goalText.color = Color.red;
            _goalText.text =string.Format("+{0:0.00}",time);
            AudioController.Instance.Play(AudioTag.AudioTagEffect.LapChange, -1f);
        }
        _goalAnim.Play("CheckpointReached", -1, 0f);
    }
}
