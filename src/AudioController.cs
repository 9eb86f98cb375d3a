/*
 * Plays game audio from a singleton component: two looping music sources that crossfade between a
 * menu and an in-game track, and a pool of ten effect sources for sound effects. Awake stores the
 * instance, builds every source from the "Music" and "Effects" children, then takes the mixer from
 * the music source's output group. Volume settings pick a decibel level from per-channel tables
 * and write it to named mixer parameters. Effects are found by matching an AudioItem's name to the
 * tag's enum string.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public class AudioController : MonoBehaviour {
    
  public List<AudioItem> MusicItems;
  public List<AudioItem> AudioItems;
  AudioMixer audioMixer;
  public AudioMixerGroup SFXMixerGroup;
  public AudioMixerSnapshot AdsSnapshot, NormalSnapshot;
  public bool IsPlayingIngame;
  // -80 is almost zero
  readonly int[] _musicVolumes = new [] { -80,  -20, -15, -10, -3, 0 };
  /// <summary>
  /// SetMusicVolume and SetSFXVolume index these tables directly, so only 0 to 5 are valid and
  /// anything else throws.
  /// </summary>
  readonly int[] _effectVolumes = new [] { -80, -12, -9, -6, -3, 0 };

  /// <summary>
  /// Blocks only the three effect-playing methods; music keeps playing.
  /// </summary>
  private bool Disabled;

  AudioSource musicSource, effectSource;
  AudioSource[] effectSources;
  AudioSource[] musicSources;

  public static AudioController Instance { get; private set; }

  AudioTag.AudioTagMusic currentMusic;
  float _musicDefaultVolume;

  void Awake () {
    Instance = this;
    ConnectAudioSource();
    // Must follow ConnectAudioSource, which assigns musicSource; the music source needs an output
    // mixer group or this throws.
    audioMixer = musicSource.outputAudioMixerGroup.audioMixer;
    IsPlayingIngame = true;
  }

  public void SetMusicVolume (int vol) {
    audioMixer.SetFloat("MusicVolume", _musicVolumes[vol]);
  }

  public void SetSFXVolume (int vol) {
    audioMixer.SetFloat("EffectsVolume", _effectVolumes[vol]);
  }

  public float GetMusicVolume () {
    float vol = 0;
    audioMixer.GetFloat("MusicVolume", out vol);
    return vol;
  }

  void ConnectAudioSource () {
    musicSource = transform.Find("Music").GetComponent<AudioSource>();
    musicSource.loop = true;


    int musicSourcesLen = 2;
    musicSources = new AudioSource[musicSourcesLen];
    musicSources[0] = musicSource;
    // Tracks are taken by position, not tag, so MusicItems needs at least two items with a clip
    // each. Both sources always play, and only their volumes change when switching.
    musicSources[0].clip = MusicItems[0].clips[0];
    musicSources[0].volume = 0.5f;
    musicSources[0].Play();
    for (int i = 1; i < musicSources.Length; i++)
    {
      GameObject obj = Instantiate(musicSource.gameObject, transform);
      obj.name = "Music" + (i + 1);
      musicSources[i] = obj.GetComponent<AudioSource>();
      musicSources[i].clip = MusicItems[i].clips[0];
      musicSources[i].volume = 0f;
      musicSources[i].Play();
    }

    // up to 10 effects
    effectSource = transform.Find("Effects").GetComponent<AudioSource>();
    effectSources = new AudioSource[10];
    effectSources[0] = effectSource;
    for (int i = 1; i < effectSources.Length; i++)
    {
      GameObject obj = Instantiate(effectSource.gameObject, transform);
      obj.name = "Effects" + (i + 1);
      effectSources[i] = obj.GetComponent<AudioSource>();
    }
  }

  public void SetAudioOn (bool enable) {
    Disabled = !enable;
  }

  public void SwitchMusics(bool toMenu)
  {
    // Stops any fade still running so two coroutines never drive the same source's volume at once.
    StopAllCoroutines();
    StartCoroutine(ChangeVolume(musicSources[0], toMenu ? 0.5f : 0f));
    StartCoroutine(ChangeVolume(musicSources[1], !toMenu ? 0.6f : 0f));
  }


  /// <summary>
  /// Each step adds one frame's unscaled delta to the counter, then waits about 0.1 s. At 60 fps
  /// that is about 0.0167 per step, so around 60 steps, roughly 6 s, to reach 1. Lerp starts from
  /// the current volume each time, so the volume eases toward the target and lands on it when the
  /// counter hits 1. Unscaled time keeps the fade running when timeScale is 0.
  /// </summary>
  static IEnumerator ChangeVolume (AudioSource volAudio, float target) {
    float fTimeCounter = 0;
    while (!Mathf.Approximately(fTimeCounter, 1f))
    {
      fTimeCounter = Mathf.Clamp01(fTimeCounter + Time.unscaledDeltaTime);
      volAudio.volume = Mathf.Lerp(volAudio.volume, target, fTimeCounter);
      var timer = 0f;
      // wait for a tenth of a second
      while ( timer <= 0.1f) {
        timer += Time.unscaledDeltaTime;
        yield return null; 
      }
    }
  }

  public AudioClip GetClip(AudioItem effect)
  {
    return effect.clips[Random.Range(0, effect.clips.Length)];
  }

  public void Play(AudioTag.AudioTagEffect effectTag, float overrideVolume = -1)
  {
    if(Disabled || effectTag == AudioTag.AudioTagEffect.None)
      return;

    var effect = GetAudioByTag(effectTag);
    if (effect != null && effect.clips != null)
    {
      // Unity's bool check is also true for a destroyed source, which rebuilds all sources.
      if(!effectSource)
        ConnectAudioSource();
      var source = GetFreeSource();
      // we only deal with 2d sound where we dont care about positions
      source.spatialBlend = 0f;
      source.pitch = effect.pitch;
      int index = Random.Range(0, effect.clips.Length);
      // A value of -1 means use the item's own volume.
      source.PlayOneShot(effect.clips[index], overrideVolume == -1 ? effect.volume : overrideVolume);
    }
  }

  public void PlayDelayed(AudioTag.AudioTagEffect effectTag, float delay, float overrideVolume = -1)
  {
    if(Disabled || effectTag == AudioTag.AudioTagEffect.None)
      return;
    var effect = GetAudioByTag(effectTag);
    if(effect != null && effect.clips != null)
    {
      if(!effectSource)
        ConnectAudioSource();
      var source = GetFreeSource();
      // we only deal with 2d sound where we dont care about positions
      source.spatialBlend = 0f;
      source.pitch = effect.pitch;
      int index = Random.Range(0, effect.clips.Length);
      // Unlike PlayOneShot, this replaces the source's clip and volume.
      source.clip = effect.clips[index];
      source.volume = overrideVolume == -1 ? effect.volume : overrideVolume;

      source.PlayDelayed(delay); 
    }
  }

  public void PlayWithSource(AudioTag.AudioTagEffect effectTag, AudioSource aSource)
  {
    if(Disabled || effectTag == AudioTag.AudioTagEffect.None)
      return;
    var effect = GetAudioByTag(effectTag);
    if(effect != null && effect.clips != null)
    {
      aSource.pitch = effect.pitch;
      int index = Random.Range(0, effect.clips.Length);
      // The caller's source keeps its own spatial settings, and the item volume is not applied.
      aSource.PlayOneShot(effect.clips[index]);
    }
  }

  AudioSource GetFreeSource()
  {
    // Source 0 is preferred. If it is busy, sources 1 to 9 are scanned, and if all are busy,
    // source 0 is returned and the new sound layers over it.
    var source = effectSource;
    if (source.isPlaying)
    {
      for (int i = 1; i < effectSources.Length; i++)
      {
        if (!effectSources[i].isPlaying)
        {
          return effectSources[i];
        }
      }
    }
    return source;
  }

  public AudioItem GetAudioByTag(AudioTag.AudioTagEffect effectTag)
  {
    // Returns null when no name matches, and callers then skip playing.
    return AudioItems.FirstOrDefault(item => item.name == effectTag.ToString());
  }

  AudioItem GetMusicByTag(AudioTag.AudioTagMusic musicTag)
  {
    return MusicItems.FirstOrDefault(item => item.name == musicTag.ToString());
  }

  public void FadeToAdsMusic () {
    AdsSnapshot.TransitionTo(0.5f);
    IsPlayingIngame = false;
  }

  public void FadeToNormalMusic () {
    NormalSnapshot.TransitionTo(0.5f);
    IsPlayingIngame = true;
    // Reapplies the saved volume indices after returning to the normal snapshot.
    SetMusicVolume(SettingsController.Instance.MusicVolume);
    SetSFXVolume(SettingsController.Instance.EffectsVolume);
  }

  /// <summary>
  /// Editable in the inspector. Volume scales one-shot playback, and pitch is set on the chosen
  /// source.
  /// </summary>
  [System.Serializable]
  public class AudioItem
  {
    public AudioClip[] clips;
    public string name;
    [Range(0, 1f)]
    public float volume = 1;
    [Range(-3f, 3f)]
    public float pitch = 1;
  }

}
