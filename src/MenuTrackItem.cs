/*
 * Controls one entry in a track list: its rank label, its leaderboard button and a delayed unlock
 * effect. PlayUnlockEffect(true) shows the lock and sets a 0.5 s delay. Update counts that delay
 * down, then shows the effect, plays the unlock sound and clip, and starts DisableEffects.
 * DisableEffects hides the lock partway through and then hides the effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MenuTrackItem : MonoBehaviour 
{
	public Text TrackNumber;
	public Text TrackName;
    public Text TrackBestTime;
	public Button TrackButton;
	public RawImage TrackImage;
	public GameObject Star1;
	public GameObject Star2;
	public GameObject Star3;
	public GameObject LockObject;
    public StarGateItem StarGateItem;
    public GameObject LeaderboardObject;
    public Text RankintText;
    public GameObject CollectableTrackObject;
    public GameObject DevGhostObject;
    public Animator LevelUnlockEffect;
    public AnimationClip LevelUnlockAnimation;


    /// <summary>
    /// Set from code. A value of 0 or less makes the leaderboard button do nothing.
    /// </summary>
    [HideInInspector]
    public int LeaderboardId;

	float _unlockEffectDelay;

    public void ButtonOpenGameCenter()
    {
        if (LeaderboardId > 0)
        {
            GameCenter.Instance.ShowLeaderboardsUI(LeaderboardId);
        }
    }

    public void SetScore(int rank)
    {
        // A rank of 0 or less leaves the previous label; a rank of 7 shows "#7".
        if (rank <= 0) return;
        RankintText.text = string.Format("#{0}", rank);
    }

    void Update()
    {
        if (_unlockEffectDelay <= 0) return;
        _unlockEffectDelay -= Time.deltaTime;
        if (_unlockEffectDelay <= 0f)
        {
            LevelUnlockEffect.gameObject.SetActive(true);
            AudioController.Instance.Play(AudioTag.AudioTagEffect.LevelUnlock);
            LevelUnlockEffect.Play(LevelUnlockAnimation.name, -1, 0f);
            // The wait is the clip length plus 0.1 s, so the effect outlasts its animation.
            StartCoroutine(DisableEffects(LevelUnlockAnimation.length + 0.1f));
        }
    }

    public void PlayUnlockEffect(bool play)
    {
        if (play)
        {
            _unlockEffectDelay = 0.5f;
            LockObject.SetActive(true);
        }
        else
        {
            LockObject.SetActive(false);
        }
    }

    IEnumerator DisableEffects(float waitTime)
    {
        // With a 1 s clip the lock hides after about 0.33 s and the effect about 0.66 s later.
        var timer = 0f;
        while (timer <= waitTime * 0.33f)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        LockObject.SetActive(false);
        timer = 0f;
        while (timer <= waitTime * 0.66f)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        LevelUnlockEffect.gameObject.SetActive(false);
    }

}
