/*
 * When no Main instance exists yet, the Init scene is loaded additively on top of the current
 * scene instead of replacing it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ContentLoader : MonoBehaviour
{

    // Use this for initialization
    void Awake ()
    {
        if (Main.Instance == null)
        {
            SceneManager.LoadScene("Init", LoadSceneMode.Additive);
        }
    }
}
