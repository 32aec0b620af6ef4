/*
 * Ties a playing transition source to the setting and cell that spawned it, so the transitions
 * feature can match instances by cell or setting and fade them out.
 */
using UnityEngine;
using System;

using TerraScape.Map;

namespace TerraScape.Audio
{
    [Serializable]
    public class TransitionInstance
    {
        public AmbientTransitionSetting transitionSetting;
        public HexCell hexCell;
        public AudioSource audioSource;

        public TransitionInstance(AmbientTransitionSetting transitionSetting, HexCell hexCell, AudioSource audioSource)
        {
            this.transitionSetting = transitionSetting;
            this.hexCell = hexCell;
            this.audioSource = audioSource;
        }

        public void Despawn(float fadeTime)
        {
            // Only starts the fade, passing true to FadeOut; this object still holds the source,
            // and the caller removes it from its list.
            AudioSystem.FadeOut(audioSource, fadeTime, true);
        }
    }
}
