/*
 * On Start, shows the object on TV only when Enabler is true; elsewhere, only when it is false.
 */
using UnityEngine;

public class DisableOnAppleTv : MonoBehaviour
{
    public bool Enabler;

    private void Start()
    {
        if (DeviceSettings.RunningOnTV)
        {
            gameObject.SetActive(Enabler);
        }
        else
        {
            gameObject.SetActive(!Enabler);
        }
    }
}
