using UnityEngine;
using UnityStandardAssets.Utility;
using UnityStandardAssets.Vehicles.Car;

/// <summary>
/// Per-track SpeedValue set in the Inspector.
/// </summary>
public class TrackDetails : MonoBehaviour
{
    public float SpeedValue;
}
