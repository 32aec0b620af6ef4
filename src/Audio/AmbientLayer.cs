/*
 * Holds one inspector-configured ambient layer: its type, clip, volume, camera height threshold
 * and biome sample range, exposed through read-only getters. IsPlayingAmbient is a flag that
 * callers set and read.
 */
using UnityEngine;

namespace TerraScape.Audio
{
    [System.Serializable]
    public class AmbientLayer
    {
        [SerializeField] string name = "";
        [SerializeField] AmbientLayerType ambientLayerType = AmbientLayerType.Far;
        [SerializeField, Tooltip("When the camera is below this y threshhold this layer will be active.")] int heightThreshhold;
        [SerializeField] AudioClip audioclip;
        [SerializeField] float volume = 1.0f;
        [SerializeField, Range(0, 4), Tooltip("The range of cells that are being used to calculate the biome")] 
        int sampleRange = 3;
        public AmbientLayerType GetAmbientLayerType { get { return ambientLayerType; } }
        public AudioClip GetAudioClip { get { return audioclip; } }
        public float GetVolume { get { return volume; } }
        public int GetSampleRange { get { return sampleRange; } }

        public bool IsPlayingAmbient { get; set; }

        /// <summary>
        /// Strict comparison: with a heightThreshhold of 50, a height of 49.9 is in range but a
        /// height of 50 is not.
        /// </summary>
        public bool InRange(float height)
        {
            if(height < heightThreshhold)
            {
                return true;
            }
            return false;
        }
    }
}
