/*
 * Turns a trigger volume into a collectible. The first car to enter it, outside a rewind and
 * before the race is over, plays the coin sound, adds to the collect count in the challenge UI and
 * enables the hit effects. Update then follows a timeline from that moment: it swaps the effects
 * once after timeToReaction and shrinks or deactivates the object after timeToDisable. Reset
 * restores the stored pose, collider and effect objects, and a coroutine writes the pose again
 * after a short wait.
 */
using System.Collections;
using UnityEngine;

public class Coin : ResetObject
{
    public float timeToReaction = 1;
    public float timeToDisable = 2;
    
    public GameObject[] enableTheseOnHit;
    public GameObject[] enableTheseOnHide;
    public GameObject[] hideThese;

    public bool scaleHiding;

    /// <summary>
    /// Seconds since collection, advanced only while hit is set.
    /// </summary>
    private float timeFromHit;
    private Vector3 objectScale;
    private bool hit;
    /// <summary>
    /// Ensures HideEffects runs only once per collection.
    /// </summary>
    private bool effectsHidden;
    private BoxCollider itemCollider;
    private Vector3 _pos;
    private Quaternion _rot;
    private Vector3 _sca;

    private void Start()
    {
        _sca = transform.localScale;
        _rot = transform.localRotation;
        _pos = transform.localPosition;
        objectScale = transform.localScale;
        itemCollider = GetComponent<BoxCollider>();
    }

    private void Update()
    {
        if (!hit) return;

        timeFromHit += Time.deltaTime;

        if (timeFromHit > timeToReaction)
        {
            if (!effectsHidden) HideEffects();
            effectsHidden = true;
        }

        if (timeFromHit > timeToDisable)
        {
            if (scaleHiding)
            {
                // Each axis shrinks one unit per second. From a scale of 0.5 it falls under 0.01
                // after about 0.49 seconds, and the object then deactivates.
                objectScale.x -= Time.deltaTime;
                objectScale.y -= Time.deltaTime;
                objectScale.z -= Time.deltaTime;
                if (objectScale.x < .01f || objectScale.y < .01f || objectScale.z < .01f)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    transform.localScale = objectScale;
                }
            }
            if (!scaleHiding) gameObject.SetActive(false);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Allows one collection per Reset; nothing counts during a rewind or after the race ends.
        if (hit || UIController.Instance.Rewind || TrackController.Instance.RaceOver)
        {
            return;
        }

        if (other.gameObject.CompareTag("Car"))
        {
            hit = true;
            AudioController.Instance.Play(AudioTag.AudioTagEffect.Coin, -1);

            UIController.Instance.ChallengeUi.CollectModeAdd(false);
            HitEffects();
        }
    }

    private void HitEffects()
    {
        for (int i = 0; i < enableTheseOnHit.Length; i++)
        {
            enableTheseOnHit[i].SetActive(true);
        }
    }

    private void HideEffects()
    {
        for (int i = 0; i < enableTheseOnHide.Length; i++)
        {
            enableTheseOnHide[i].SetActive(true);
        }

        for (int i = 0; i < hideThese.Length; i++)
        {
            // Only the MeshRenderer is turned off, so these objects stay active while invisible;
            // Reset turns the renderers back on.
            hideThese[i].GetComponent<MeshRenderer>().enabled = false;
        }

    }


    public override void Reset()
    {
        gameObject.SetActive(true);

        hit = false;
        effectsHidden = false;
        timeFromHit = 0;

        itemCollider.enabled = true;

        transform.localScale = _sca;
        objectScale = _sca;
        transform.localRotation = _rot;
        transform.localPosition = _pos;

        for (int i = 0; i < enableTheseOnHit.Length; i++)
        {
            enableTheseOnHit[i].SetActive(false);
        }
        for (int i = 0; i < enableTheseOnHide.Length; i++)
        {
            enableTheseOnHide[i].SetActive(false);
        }
        for (int i = 0; i < hideThese.Length; i++)
        {
            hideThese[i].GetComponent<MeshRenderer>().enabled = true;
        }

        StartCoroutine(ResetPosition());
    }

    /// <summary>
    /// Waits roughly 0.1 seconds of scaled time, then writes the stored scale, rotation and
    /// position once more.
    /// </summary>
    IEnumerator ResetPosition()
    {
        float timer = 0;
        while (timer <= 0.1f)
        {
            timer += Time.deltaTime;
            yield return null;
        }


        transform.localScale = _sca;
        objectScale = _sca;
        transform.localRotation = _rot;
        transform.localPosition = _pos;
    }

}
