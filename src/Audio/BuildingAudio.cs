using UnityEngine;

namespace TerraScape.Audio
{
    /// <summary>
    /// The sound sources of a placed building: one for its world sounds (building, merging,
    /// upgrading) and one routed to the UI mixer for feedback such as points.
    /// </summary>
    public class BuildingAudio : MonoBehaviour
    {
        [SerializeField] private AudioSource sfxSource;
        [SerializeField] private AudioSource uiSource;

        public void PlayOneShotSfx(AudioClip clip, float volumeScale = 1)
        {
            if (sfxSource != null && clip != null)
            {
                sfxSource.PlayOneShot(clip, volumeScale);
            }
        }

        /// <summary>
        /// The pitch stays on the UI source until the next call sets another.
        /// </summary>
        public void PlayOneShotUi(AudioClip clip, float volumeScale = 1, float pitch = 1)
        {
            if (uiSource != null && clip != null)
            {
                uiSource.pitch = pitch;
                uiSource.PlayOneShot(clip, volumeScale);
            }
        }
    }
}
