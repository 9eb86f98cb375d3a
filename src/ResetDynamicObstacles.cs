/*
 * Returns a physics obstacle to its starting pose after it has been struck. Any collision marks it
 * hit. Reset then freezes the body as kinematic and writes the stored pose, and a coroutine writes
 * it again after a second before handing the body back to physics.
 */
using System.Collections;
using UnityEngine;

public class ResetDynamicObstacles : ResetObject {
    private bool hit;
    private Vector3 _pos;
    private Quaternion _rot;
    private Vector3 _sca;
    private Rigidbody _rigidbody;

    void Start ()
    {
        _sca = transform.localScale;
        _rot = transform.localRotation;
        _pos = transform.localPosition;
        _rigidbody = GetComponent<Rigidbody>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        hit = true;
    }

    public override void Reset()
    {
        // Untouched obstacles skip the reset and its coroutine.
        if (!hit) return;

        hit = false;

        // Kinematic mode stops physics from moving the body while the pose is being restored.
        _rigidbody.isKinematic = true;
        transform.localScale = _sca;
        transform.localRotation = _rot;
        transform.localPosition = _pos;
        StartCoroutine(ResetPosition());
    }

    IEnumerator ResetPosition()
    {
        float timer = 0;
        // Unscaled time keeps the wait going while timeScale is changed, as during rewind.
        while (timer <= 1)
        {
            timer += Time.unscaledDeltaTime;
            yield return null;
        }


        transform.localScale = _sca;
        transform.localRotation = _rot;
        transform.localPosition = _pos;
        _rigidbody.isKinematic = false;
    }

}
