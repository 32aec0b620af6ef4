/*
 * Holds the audio settings for one map transition type, built either from explicit values or by
 * copying the fields of a MapTransition config.
 */
using UnityEngine;

using TerraScape.Configs;
using System;

namespace TerraScape.Audio
{
    [Serializable]
    public class AmbientTransitionSetting
    {
        public string name = "";
        public HexCellTransition transitionType;
        public AudioClip audioClip;
        public float volume = 1.0f;

        public AmbientTransitionSetting(string name, HexCellTransition transitionType, AudioClip audioClip, float volume)
        {
            this.name = name;
            this.transitionType = transitionType;
            this.audioClip = audioClip;
            this.volume = volume;
        }

        public AmbientTransitionSetting(MapTransition mapTransition)
        {
            name = mapTransition.name;
            transitionType = mapTransition.transition;
            audioClip = mapTransition.ambientClip;
            volume = mapTransition.volume;
        }

        /// <summary>
        /// Linear scan that returns true on the first element equal to transitionType, and false
        /// for an empty array.
        /// </summary>
        public bool IsTransitionType(HexCellTransition[] hexCellTransition)
        {
            for (int i = 0; i < hexCellTransition.Length; i++)
            {
                if (this.transitionType == hexCellTransition[i])
                {
                    return true;
                }
            }
            return false;
        }
    }
}
