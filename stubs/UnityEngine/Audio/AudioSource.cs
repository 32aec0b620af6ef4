// Stand-in for UnityEngine's AudioClip and AudioSource (the engine cannot be had here): a clip holds its name and length,
// a source tracks what it plays and for how long (play state only; no sound is made).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed class AudioClip : Object
    {
        [SerializeField] int m_Samples;
        [SerializeField] int m_Frequency = 44100;

        AudioClip() { }

        /// <summary>A clip of lengthSamples samples per channel at frequency samples per second.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
        }

        /// <summary>Seconds.</summary>
        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] float m_SpatialBlend;
        [SerializeField] AudioMixerGroup m_Output;
        [SerializeField] AudioRolloffMode m_Rolloff = AudioRolloffMode.Logarithmic;
        [SerializeField] float m_MaxDistance = 500f;

        [NonSerialized] bool playing;
        [NonSerialized] float startedAt;
        [NonSerialized] readonly List<(AudioClip clip, float volumeScale, float endsAt)> oneShots = new List<(AudioClip, float, float)>();

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = Mathf.Clamp(value, -3f, 3f); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }
        public AudioMixerGroup outputAudioMixerGroup { get => m_Output; set => m_Output = value; }
        public AudioRolloffMode rolloffMode { get => m_Rolloff; set => m_Rolloff = value; }
        public float maxDistance { get => m_MaxDistance; set => m_MaxDistance = Math.Max(0f, value); }

        /// <summary>The clip plays (or a one-shot), while the source is active and enabled; a clip that is not looped
        /// ends after its length (divided by the pitch).</summary>
        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                oneShots.RemoveAll(s => Time.time >= s.endsAt);
                return oneShots.Count > 0 || (playing && (m_Loop || Elapsed() < ClipSeconds()));
            }
        }

        float Elapsed() => Time.time - startedAt;

        float ClipSeconds() => m_Clip == null ? 0f : m_Clip.length / Math.Max(Math.Abs(m_Pitch), 1e-6f);

        public void Play()
        {
            if (m_Clip == null || !isActiveAndEnabled) return;
            playing = true;
            startedAt = Time.time;
        }

        public void Stop()
        {
            playing = false;
            oneShots.Clear();
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        /// <summary>Plays the clip once beside what the source plays.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!isActiveAndEnabled) return;
            oneShots.Add((clip, volumeScale, Time.time + clip.length / Math.Max(Math.Abs(m_Pitch), 1e-6f)));
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);

        /// <summary>Makes a "One shot audio" object at the position that plays the clip and is destroyed when it ends.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }
    }
}
