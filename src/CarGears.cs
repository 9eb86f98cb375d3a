/*
 * Sets Gear each frame to the truncated forward speed: a local z speed of 7.6 gives 7.6 · 2 · 150
 * / 300 = 7.6, so gear 7.
 */
using UnityEngine;

public class CarGears : MonoBehaviour
{
    public int Gear { get; private set; }

    private Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        var speed = Mathf.Abs(transform.InverseTransformDirection(rb.velocity).z) * 2;
        Gear = (int)((speed * 150) / 300);
    }
}
