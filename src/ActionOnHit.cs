/*
 * Makes a placed object react when a car collides with it. The first such collision marks it hit
 * and plays a sound. A plain item gets a random spin if it has a rigidbody and loses its collider,
 * while a coin calls the challenge UI's CollectModeAdd. Update then runs a timeline from the hit:
 * after timeToReaction it swaps the effects once, and after timeToDisable it shrinks or
 * deactivates the object. Reset restores the pose stored in Start, the collider and every effect
 * object, and a coroutine writes the pose again a second later.
 */
using System.Collections;
using UnityEngine;

public class ActionOnHit : ResetObject
{
    public float timeToReaction = 1;
    public float timeToDisable = 2;
    public float hitForce = 2;
    public GameObject[] enableTheseOnHit;
    public GameObject[] enableTheseOnHide;
    public GameObject[] hideThese;
    public Rigidbody objectRigidbody;
    public bool scaleHiding;

    /// <summary>
    /// Seconds since the hit, advanced only while hit is set and cleared by Reset.
    /// </summary>
    private float timeFromHit;
    /// <summary>
    /// Working scale for scale hiding; Reset sets it back to the stored scale so each hide starts
    /// from full size.
    /// </summary>
    private Vector3 objectScale;
    private bool hit;
    /// <summary>
    /// Keeps HideEffects to a single call per hit, since Update keeps running past timeToReaction.
    /// </summary>
    private bool effectsHidden;

    public bool coin;
    private Collider itemCollider;
    private Vector3 _pos;
    private Quaternion _rot;
    private Vector3 _sca;

    private void Start()
    {
        _sca = transform.localScale;
        _rot = transform.localRotation;
        _pos = transform.localPosition;
        objectScale = transform.localScale;
        // The collider may live on a child; a non-coin hit and Reset both use it.
        if (GetComponentInChildren<Collider>())
        {
            itemCollider = GetComponentInChildren<Collider>();
        }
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
                // Each axis loses one unit per second, so a scale of 1 drops below 0.01 after
                // about 0.99 seconds. The object is then deactivated, which also stops Update.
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

    private void OnCollisionEnter(Collision collision)
    {
        // Later collisions are ignored until Reset, and none count while the UI reports a rewind.
        if (hit || UIController.Instance.Rewind)
        {
            return;
        }

        if (collision.gameObject.CompareTag("Car"))
        {
            hit = true;
            if (!coin)
            {
                AudioController.Instance.Play(AudioTag.AudioTagEffect.HitItem,-1);
                if (objectRigidbody != null)
                {
                    objectRigidbody.AddTorque(new Vector3(
                        Random.Range(0, hitForce),
                        Random.Range(0, hitForce),
                        Random.Range(0, hitForce)), ForceMode.Impulse);
                }
                // Turning the collider off stops any further contact with this item until Reset
                // turns it back on.
                itemCollider.enabled = false;
            }
            else
            {
                AudioController.Instance.Play(AudioTag.AudioTagEffect.Coin, -1);
                UIController.Instance.ChallengeUi.CollectModeAdd(false);
            }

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
            // Only the MeshRenderer is switched off, so these objects stay active while invisible.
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
    /// Waits about one second of scaled time, then writes the stored scale, rotation and position
    /// again, overwriting any movement made in that interval.
    /// </summary>
    IEnumerator ResetPosition()
    {
        float timer = 0;
        while (timer <= 1)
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
