/*
 * Holds a single inspector-set SpeedValue for a track object.
 */
using UnityEngine;
using UnityStandardAssets.Utility;

public class TrackDetails : MonoBehaviour
{
    public float SpeedValue;
}
