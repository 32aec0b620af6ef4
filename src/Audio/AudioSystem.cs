using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace TerraScape.Audio
{
    /// <summary>
    /// Spawns 2D and 3D audio sources on channels, despawns one-shots once their clip has played,
    /// and fades sources in and out over game time. One instance is created on first use; it
    /// belongs to the scene, so the sources it spawned go with the scene.
    /// </summary>
    public class AudioSystem : MonoBehaviour
    {
        [Serializable]
        public class ChannelSetting
        {
            public AudioChannel channel;
            public AudioMixerGroup mixerGroup;
        }

        private class Fade
        {
            public AudioSource audioSource;
            public float startVolume;
            public float targetVolume;
            public float duration;
            public float time;
            public bool stopAtEnd;
            public bool destroyAtEnd;
        }

        private static AudioSystem instance;

        [SerializeField, Tooltip("The mixer group of each channel; a channel without one plays unrouted.")]
        private List<ChannelSetting> channelSettings = new List<ChannelSetting>();

        private readonly Dictionary<AudioSource, float> despawnTimes = new Dictionary<AudioSource, float>();
        private readonly List<Fade> fades = new List<Fade>();

        private static AudioSystem Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<AudioSystem>();
                }
                if (instance == null)
                {
                    instance = new GameObject("Audio System").AddComponent<AudioSystem>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        #region Spawn
        /// <summary>
        /// A 2D source that plays clip once and is despawned when it has played.
        /// </summary>
        public static AudioSource Spawn2DSourceOneShot(AudioClip clip, float volume, AudioChannel channel, float pitch = 1f)
        {
            AudioSource audioSource = Instance.CreateSource("2D " + channel, Vector3.zero, clip, volume, channel, 0f);
            audioSource.pitch = pitch;
            audioSource.Play();
            Instance.StartDespawnTimer(audioSource);
            return audioSource;
        }

        /// <summary>
        /// A 3D source at position that plays clip once and is despawned when it has played. With
        /// linearRolloff the volume falls linearly to 0 at the source's maxDistance.
        /// </summary>
        public static AudioSource Spawn3DSourceOneShot(Vector3 position, AudioClip clip, float volume, AudioChannel channel, float pitch = 1f, bool linearRolloff = false)
        {
            AudioSource audioSource = Instance.CreateSource("3D " + channel, position, clip, volume, channel, 1f);
            audioSource.pitch = pitch;
            if (linearRolloff)
            {
                audioSource.rolloffMode = AudioRolloffMode.Linear;
            }
            audioSource.Play();
            Instance.StartDespawnTimer(audioSource);
            return audioSource;
        }

        /// <summary>
        /// A 2D source that plays clip (if any) and stays until it is faded out with destroy set
        /// (or destroyed).
        /// </summary>
        public static AudioSource Spawn2DSource(AudioClip clip, float volume, AudioChannel channel)
        {
            AudioSource audioSource = Instance.CreateSource("2D " + channel, Vector3.zero, clip, volume, channel, 0f);
            audioSource.Play();
            return audioSource;
        }

        /// <summary>
        /// A 3D source at position that stays until it is faded out with destroy set (or
        /// destroyed); it plays at once unless play is false, so it can be set up first.
        /// </summary>
        public static AudioSource Spawn3DSource(Vector3 position, AudioClip clip, float volume, AudioChannel channel = AudioChannel.Ambient, bool play = true)
        {
            AudioSource audioSource = Instance.CreateSource("3D " + channel, position, clip, volume, channel, 1f);
            if (play)
            {
                audioSource.Play();
            }
            return audioSource;
        }

        /// <summary>
        /// A 3D source on the ambient channel; see the overload above.
        /// </summary>
        public static AudioSource Spawn3DSource(Vector3 position, AudioClip clip, float volume, bool play)
        {
            return Spawn3DSource(position, clip, volume, AudioChannel.Ambient, play);
        }

        /// <summary>
        /// Keeps a one-shot from being despawned when its clip ends, e.g. to fade it out instead.
        /// </summary>
        public static void RemoveFromDespawnTimer(AudioSource audioSource)
        {
            if (instance != null && audioSource != null)
            {
                instance.despawnTimes.Remove(audioSource);
            }
        }

        private AudioSource CreateSource(string name, Vector3 position, AudioClip clip, float volume, AudioChannel channel, float spatialBlend)
        {
            GameObject go = new GameObject("Audio " + name + (clip != null ? " (" + clip.name + ")" : ""));
            go.transform.SetParent(transform);
            go.transform.position = position;

            AudioSource audioSource = go.AddComponent<AudioSource>();
            audioSource.clip = clip;
            audioSource.volume = volume;
            audioSource.spatialBlend = spatialBlend;

            ChannelSetting setting = channelSettings.Find(x => x.channel == channel);
            if (setting != null)
            {
                audioSource.outputAudioMixerGroup = setting.mixerGroup;
            }
            return audioSource;
        }

        private void StartDespawnTimer(AudioSource audioSource)
        {
            float length = audioSource.clip != null ? audioSource.clip.length : 0f;
            float pitch = Mathf.Abs(audioSource.pitch);
            // A lower pitch plays the clip slower, so it takes longer to end.
            despawnTimes[audioSource] = Time.time + (pitch > 0.01f ? length / pitch : length);
        }
        #endregion

        #region Fade
        /// <summary>
        /// Fades the source from silence up to the volume it has now.
        /// </summary>
        public static void FadeIn(AudioSource audioSource, float fadeTime)
        {
            if (audioSource == null)
            {
                return;
            }

            float targetVolume = audioSource.volume;
            audioSource.volume = 0f;
            Instance.StartFade(audioSource, targetVolume, fadeTime, false, false);
        }

        /// <summary>
        /// Fades the source from its volume down to silence, then stops it; with destroy set its
        /// GameObject is destroyed too.
        /// </summary>
        public static void FadeOut(AudioSource audioSource, float fadeTime, bool destroy = false)
        {
            if (audioSource == null)
            {
                return;
            }

            Instance.StartFade(audioSource, 0f, fadeTime, true, destroy);
        }

        private void StartFade(AudioSource audioSource, float targetVolume, float fadeTime, bool stopAtEnd, bool destroyAtEnd)
        {
            // A new fade replaces the one still running on the same source.
            fades.RemoveAll(x => x.audioSource == audioSource);
            Fade fade = new Fade()
            {
                audioSource = audioSource,
                startVolume = audioSource.volume,
                targetVolume = targetVolume,
                duration = fadeTime,
                stopAtEnd = stopAtEnd,
                destroyAtEnd = destroyAtEnd
            };
            fades.Add(fade);
            if (fadeTime <= 0f)
            {
                UpdateFade(fade, 0f);
            }
        }

        /// <summary>
        /// Returns true when the fade has ended.
        /// </summary>
        private bool UpdateFade(Fade fade, float deltaTime)
        {
            if (fade.audioSource == null)
            {
                return true;
            }

            fade.time += deltaTime;
            float t = fade.duration > 0f ? Mathf.Clamp01(fade.time / fade.duration) : 1f;
            fade.audioSource.volume = Mathf.Lerp(fade.startVolume, fade.targetVolume, t);
            if (t < 1f)
            {
                return false;
            }

            if (fade.stopAtEnd)
            {
                fade.audioSource.Stop();
            }
            if (fade.destroyAtEnd)
            {
                despawnTimes.Remove(fade.audioSource);
                Destroy(fade.audioSource.gameObject);
            }
            fades.Remove(fade);
            return true;
        }
        #endregion

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (Fade fade in fades.ToArray())
            {
                if (UpdateFade(fade, deltaTime))
                {
                    fades.Remove(fade);
                }
            }

            List<AudioSource> finished = null;
            foreach (KeyValuePair<AudioSource, float> entry in despawnTimes)
            {
                if (entry.Key == null || Time.time >= entry.Value)
                {
                    if (finished == null)
                    {
                        finished = new List<AudioSource>();
                    }
                    finished.Add(entry.Key);
                }
            }

            if (finished != null)
            {
                foreach (AudioSource audioSource in finished)
                {
                    despawnTimes.Remove(audioSource);
                    if (audioSource != null)
                    {
                        Destroy(audioSource.gameObject);
                    }
                }
            }
        }
    }
}
