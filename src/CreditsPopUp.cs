/*
 * Plays the button sound, then opens an external web page via Application.OpenURL.
 */
using UnityEngine;

public class CreditsPopUp : MonoBehaviour
{
    public void SoundCloud()
    {
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Button);
        
        Application.OpenURL("https://soundcloud.com/example_music/");
    }
}
