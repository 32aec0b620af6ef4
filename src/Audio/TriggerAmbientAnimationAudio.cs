/*
 * Plays sounds triggered by named animation events on a building. PlaySFX looks up a setting by
 * nameID and spawns a one-shot 3D source at this object's position. The source uses a random clip,
 * the setting's volume scaled by AmbientAudioSystem.VolumeMul, and a pitch from the setting's
 * range. IsActive gates new playback. StopSFXDelayed waits a given time and stops the sound only
 * if it is still playing and the object has become inactive.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

using TerraScape.Utilities;
using MyBox;
using TerraScape.Configs;


namespace TerraScape.Audio
{
    public class TriggerAmbientAnimationAudio : MonoBehaviour
    {
        [Serializable]
        public class AnimationAudioSetting
        {
            public string nameID;
            public AudioClip[] audioClips;
            public float volume = 1.0f;

            public Vector2 pitchRange = Vector2.one;

            public float fadeTime = 1.5f;

            /// <summary>
            /// A pitchRange of exactly (1,1) gives a fixed 1.0; otherwise a random value between x
            /// and y, for example about 0.9–1.1 for a range of (0.9, 1.1).
            /// </summary>
            public float GetPitch()
            {
                if (pitchRange == Vector2.one)
                    return 1.0f;

                return UnityEngine.Random.Range(pitchRange.x, pitchRange.y);
            }
        }

        [SerializeField] AnimationAudioSetting[] animationAudioSettings;

        public bool IsActive { get; set; }
        public bool IsPlaying
        {
            get
            {
                if (audioSource == null || audioSource.isPlaying == false)
                    return false;
                return true;
            }
        }
        public bool IsStoping { get; set; }

        AudioSource audioSource = null;
        AnimationAudioSetting animationAudioSetting;

        private void OnDestroy()
        {
            if (IsPlaying)
                StopSFX();
        }

        public void PlaySFX(string nameID)
        {
            if (IsActive == false)
                return;

            animationAudioSetting = GetSetting(nameID); 
            // An unknown nameID makes GetSetting return null, so nothing plays.
            if (animationAudioSetting != null)
            {
                audioSource = AudioSystem.Spawn3DSourceOneShot(transform.position, animationAudioSetting.audioClips.GetRandom(), animationAudioSetting.volume * AmbientAudioSystem.Instance.VolumeMul, AudioChannel.Ambient, animationAudioSetting.GetPitch(), true);
                audioSource.maxDistance = Configurations._configs.buildings.GetAnimationAudioDistance;
            }
        }

        public void StopSFX()
        {
            IsStoping = false;

            // A clip shorter than the fade, for example 1.0 s against a 1.5 s fade, gets no fade;
            // the reference is only dropped.
            if (audioSource.clip.length < animationAudioSetting.fadeTime)
            {
                audioSource = null;
                return;
            }
            // The source is taken off the AudioSystem despawn timer before its fade-out starts.
            AudioSystem.RemoveFromDespawnTimer(audioSource);
            AudioSystem.FadeOut(audioSource, animationAudioSetting.fadeTime, true);
            audioSource = null;
        }

        /// <summary>
        /// Stops sound after a certain time
        /// </summary>
        public void StopSFXDelayed(float time)
        {
            // Only one delayed stop runs at a time; calls made while a delay is pending are
            // ignored.
            if (IsStoping == false)
            {
                StopAsync(time);
            }
        }

        async Task StopAsync(float time)
        {
            IsStoping = true;

            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(time));
            IsStoping = false;

            // Reactivating during the wait keeps the sound playing, since the stop needs IsActive
            // to be false.
            if (IsPlaying && IsActive == false)
            {
                StopSFX();
            }
        }

        AnimationAudioSetting GetSetting(string nameID)
        {
            // Returns the first setting with an equal nameID, or null when none matches.
            return animationAudioSettings.FirstOrDefault(x => x.nameID.Equals(nameID));
        }
    }
}
