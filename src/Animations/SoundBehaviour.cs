/*
 * Animator state behaviour that plays an audio clip when its state is entered and stops it on
 * exit. Only the local location plays anything. With an assigned AudioSource it either loops that
 * source or fires the clip as a one-shot on it. Without a source it plays the clip at
 * soundPosition's world position.
 */
using MyBox;
using UnityEngine;

namespace TerraScape.Animations
{
    public class SoundBehaviour : StateMachineBehaviour
    {
        [SerializeField]
        AudioClip clip = default;
        [SerializeField]
        bool loop = false;
        [SerializeField]
        AudioSource audioSource = default;
        [SerializeField, ConditionalField("audioSource", false)]
        AudioLocation location = default;
        [SerializeField, ConditionalField("audioSource", false)]
        RectTransform soundPosition = default;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            PlaySound();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            StopSound();
        }

        private void PlaySound()
        {
            // With the global value, both PlaySound and StopSound do nothing.
            if (location == AudioLocation.local)
            {
                if (audioSource != null)
                {
                    audioSource.loop = loop;
                    if (loop)
                    {
                        // Looping uses Play, which plays the source's own assigned clip rather
                        // than the clip field.
                        audioSource.Play();
                    }
                    else
                    {
                        audioSource.PlayOneShot(clip);
                    }
                }
                else
                {
                    // PlayClipAtPoint creates its own temporary source, so StopSound cannot stop
                    // it. soundPosition must be set for this branch.
                    AudioSource.PlayClipAtPoint(clip, soundPosition.position);
                }
            }
        }

        private void StopSound()
        {
            if (location == AudioLocation.local && audioSource != null)
            {
                audioSource.loop = loop;
                audioSource.Stop();
            }
        }

        private enum AudioLocation
        {
            local = 0,
            global = 1
        }
    }
}
