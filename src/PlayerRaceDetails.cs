/*
 * Holds the name, position and points text fields of one player entry.
 */
using UnityEngine;

public class PlayerRaceDetails : MonoBehaviour {

    public UnityEngine.UI.Text PlayerName;
    public UnityEngine.UI.Text Position;
    public UnityEngine.UI.Text Points;
}
