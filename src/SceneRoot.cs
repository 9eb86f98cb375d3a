/*
 * On Awake, adds a Ghost component to the object if it has none.
 */
using UnityEngine;

public class SceneRoot : MonoBehaviour
{
    void Awake()
    {
        if (GetComponent<Ghost>() == null)
        {
            gameObject.AddComponent<Ghost>();
        }
    }
}
