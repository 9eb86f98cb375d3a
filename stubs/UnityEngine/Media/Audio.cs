// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): AudioClip, AudioSource and the audio mixer; values kept, no sound.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float spatialBlend;
        public AudioMixerGroup outputAudioMixerGroup;
        [NonSerialized] bool _playing;

        public bool isPlaying { get { return _playing; } }
        public AudioClip lastOneShot { get; private set; }
        public float delay { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop, since no clip ever finishes here, where Unity clears it
        /// when a non-looping clip ends.
        /// </summary>
        public void Play() { _playing = clip != null; delay = 0f; }
        public void PlayDelayed(float delay) { Play(); this.delay = delay; }
        public void Stop() { _playing = false; }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { lastOneShot = clip; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly System.Collections.Generic.Dictionary<string, float> _values = new System.Collections.Generic.Dictionary<string, float>();

        public AudioMixerSnapshot currentSnapshot { get; internal set; }

        /// <summary>
        /// Any name is stored and true is returned, where Unity returns false for a parameter the
        /// mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return _values.TryGetValue(name, out value); }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }

        /// <summary>
        /// The snapshot becomes current at once and timeToReach is ignored, where Unity blends
        /// towards it over that time.
        /// </summary>
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.currentSnapshot = this; }
    }
}
