/*
 * Keeps the object active only when ForGoogle is set and OnlyForTv matches whether the device is a
 * TV.
 */
using UnityEngine;

public class GoogleVsiOSEnabler : MonoBehaviour {

    public bool ForGoogle = false;
    public bool OnlyForTv = false;


    // Use this for initialization
    void Start () {
        if (DeviceSettings.RunningOnTV)
            gameObject.SetActive(ForGoogle && OnlyForTv);
        else
            gameObject.SetActive(ForGoogle && !OnlyForTv);
	}
	
	
}
