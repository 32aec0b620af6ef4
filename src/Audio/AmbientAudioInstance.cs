/*
 * Holds the AudioSource of one ambient sound and, on Despawn, passes it to AudioSystem.FadeOut
 * with the given fade time.
 */
using UnityEngine;

namespace TerraScape.Audio
{
    public class AmbientAudioInstance
    {
        public AudioSource audioSource;

        /// <summary>
        /// Leaves audioSource null until the public field is assigned.
        /// </summary>
        public AmbientAudioInstance()
        {

        }

        public AmbientAudioInstance(AudioSource audioSource)
        {
            this.audioSource = audioSource;
        }

        public void Despawn(float fadeOutTime)
        {
            AudioSystem.FadeOut(audioSource, fadeOutTime, true);
        }
    }
}
