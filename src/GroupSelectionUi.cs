/*
 * Refreshes the group-selection screen each time it is enabled. Each group's stars are shown as
 * collected out of 3 per scene, and dev stars out of 1 per scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class GroupSelectionUi : MonoBehaviour
{
    /// <summary>
    /// This is static, so the value is shared by every instance.
    /// </summary>
    public static int Group2LockStarCount = 10;

    public GameObject Group2Lock;
    public GameObject Group2Unlock;

    public GameObject Group3Lock;
    public GameObject Group3Unlock;
    
    public Text Group2LockCounterText;

    public Text StarsCollected1;
    public Text StarsCollected2;
    public Text StarsCollected3;

    public Text DevStarsCollected1;
    public Text DevStarsCollected2;
    public Text DevStarsCollected3;

    public GameObject ComingSoon;

    private void OnEnable()
    {
        var stars1 = SceneLoader.Instance.CalculateStarCountForGroup(0);
        var stars2 = SceneLoader.Instance.CalculateStarCountForGroup(1);
        var stars3 = SceneLoader.Instance.CalculateStarCountForGroup(2);

        // Group 2 unlocks with at least 10 stars in the first group, or when Chap3 is above 0.
        // Otherwise the lock shows progress, for example "7/10".
        if (stars1 >= Group2LockStarCount || SaveGame.Instance.Chap3 > 0)
        {
            Group2Lock.SetActive(false);
            Group2Unlock.SetActive(true);

            var count2 = SceneLoader.Instance.GetGroupScenes(1).Count;
            StarsCollected2.text = string.Format("{0}/{1}", stars2, (3 * count2));
            DevStarsCollected2.text = string.Format("{0}/{1}", SceneLoader.Instance.CalculateGroupDevStars(1), count2);
        }
        else
        {
            Group2LockCounterText.text = string.Format("{0}/{1}", stars1, Group2LockStarCount);
            Group2Lock.SetActive(true);
            Group2Unlock.SetActive(false);
        }

        // Group 3 depends only on Chap3, not on stars.
        if (SaveGame.Instance.Chap3 > 0)
        {
            Group3Lock.SetActive(false);
            Group3Unlock.SetActive(true);

            var count3 = SceneLoader.Instance.GetGroupScenes(2).Count;
            StarsCollected3.text = string.Format("{0}/{1}", stars3, (3 * count3));
            DevStarsCollected3.text = string.Format("{0}/{1}", SceneLoader.Instance.CalculateGroupDevStars(2), count3);
        }
        else
        {
            Group3Lock.SetActive(true);
            Group3Unlock.SetActive(false);
        }

        // Group 1 has no lock, so its texts are always written.
        var count = SceneLoader.Instance.GetGroupScenes(0).Count;

        StarsCollected1.text = string.Format("{0}/{1}", stars1, (3 * count));
        DevStarsCollected1.text = string.Format("{0}/{1}", SceneLoader.Instance.CalculateGroupDevStars(0), count);
    }

    /// <summary>
    /// Re-runs the refresh only while active; an inactive screen refreshes on its next OnEnable
    /// anyway.
    /// </summary>
    public void Group3Unlocked()
    {
        if (gameObject.activeSelf)
        {
            OnEnable();
        }
    }
}
