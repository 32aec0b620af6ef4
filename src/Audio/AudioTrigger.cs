using UnityEngine;

namespace TerraScape.Audio
{
    /// <summary>
    /// Plays UI sounds for the element it sits on, e.g. as a listener of a toggle.
    /// </summary>
    public class AudioTrigger : MonoBehaviour
    {
        [SerializeField] private AudioChannel audioChannel = AudioChannel.UI;
        [SerializeField] private AudioClip toggleOnClip;
        [SerializeField, Tooltip("Optional; without it switching off plays nothing.")] private AudioClip toggleOffClip;
        [SerializeField, Range(0, 1)] private float volume = 1f;

        /// <summary>
        /// Plays the on or the off sound, as the toggle's new state says.
        /// </summary>
        public void TriggerToggleAudio(bool isOn)
        {
            AudioClip clip = isOn ? toggleOnClip : toggleOffClip;
            if (clip != null)
            {
                AudioSystem.Spawn2DSourceOneShot(clip, volume, audioChannel);
            }
        }
    }
}
