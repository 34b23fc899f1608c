// Stand-in for UnityEngine's audio types: AudioSource and AudioClip hold their values and play nothing.
using System;

namespace UnityEngine
{
    public enum AudioType { OGGVORBIS = 14, WAV = 20 }

    public sealed class AudioClip : Object
    {
        /// <summary>Length in seconds; blank clips made from placeholders have 0 (unknown).</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public int samples { get; private set; }
        public int channels { get; private set; } = 2;
        public int frequency { get; private set; } = 44100;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    /// <summary>Plays nothing; isPlaying holds from Play until Stop, or until a non-looping clip of known length has run out.</summary>
    public sealed class AudioSource : Behaviour
    {
        bool playing, paused;
        float startedAt;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float time
        {
            get => playing ? (loop && clip != null && clip.length > 0f ? (Time.unscaledTime - startedAt) % clip.length : Time.unscaledTime - startedAt) : 0f;
            set => startedAt = Time.unscaledTime - value;
        }
        public bool isPlaying => playing && !paused && (loop || clip == null || clip.length <= 0f || Time.unscaledTime - startedAt < clip.length);

        void OnEnable() { if (playOnAwake && clip != null && !playing) Play(); }
        void OnDisable() => Stop();
        public void Play() { playing = true; paused = false; startedAt = Time.unscaledTime; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Pause() => paused = true;
        public void Stop() { playing = false; paused = false; }
    }
}
