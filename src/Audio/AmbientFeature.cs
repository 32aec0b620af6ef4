/*
 * Abstract base for ambient sound sources driven by the ambient audio system, which calls
 * Initialize once, OnUpdate on each tick where the center raycast found a cell, and StopAllSounds
 * on a change of layer type. Subclasses check Enabled and IsPlaying themselves. They use the
 * helpers to scale distances by the layer's sample range and to spawn looping 3D sources.
 */
using System.Collections.Generic;
using System.Linq;
using TerraScape.Configs;
using TerraScape.Map;
using UnityEngine;

namespace TerraScape.Audio{
    public abstract class AmbientFeature : MonoBehaviour {
        public enum FeatureType {
            Biomes,
            Buildings,
            Transitions,
            Animals,
            River,
            Waterfall,
        }

        [SerializeField] private bool enabled = true;
        [SerializeField] private List<AmbientLayerType> ambientLayerTypes;
        protected FeatureType featureType;
        protected AmbientAudioSystem ambientAudioSystem;

        #region Getters
        public bool Enabled {
            get => enabled;
            set {
                // Sounds are stopped before the flag changes, so disabling a feature silences it
                // at once rather than on its next update.
                if (!value) {
                    StopAllSounds();
                }
                enabled = value;
            }
        }

        /// <summary>
        /// True when the current layer's type is listed for this feature.
        /// </summary>
        public bool IsPlaying => ambientLayerTypes.Contains(ambientAudioSystem.CurrentAmbientLayer.GetAmbientLayerType);
        public FeatureType GetFeatureType => featureType;
        #endregion

        public abstract void Initialize(AmbientAudioSystem ambientAudioSystem);
        /// <summary>
        /// Main update. Used to update systems.
        /// </summary>
        public abstract void OnUpdate();
        public abstract void StartSound(HexCell hexCell);
        public abstract void StopAllSounds();

        /// <summary>
        /// For example, a base distance of 18 on a layer with sample range 2 gives 36; InRange
        /// treats exactly that distance as out of range.
        /// </summary>
        protected float GetSampleDistance(float baseSampleDistance) {
            return baseSampleDistance * ambientAudioSystem.CurrentAmbientLayer.GetSampleRange;
        }

        protected bool InRange(HexCell centerCell, HexCell hexCell, float baseSampleDistance) {
            float distance = Vector3.Distance(centerCell.WorldPosition, hexCell.WorldPosition);
            if (distance < GetSampleDistance(baseSampleDistance)) {
                return true;
            }
            return false;
        }

        protected AudioSource CreateAudioSource(HexCell hexCell, AudioClip clip, float volume, float fadeInTime) {
            // Volume is scaled by the system's multiplier, e.g. 0.5 with a multiplier of 0.8
            // spawns at 0.4.
            AudioSource source = AudioSystem.Spawn3DSource(hexCell.WorldPosition, clip, volume * ambientAudioSystem.VolumeMul);
            source.loop = true;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.Play();
            AudioSystem.FadeIn(source, fadeInTime);
            return source;
        }

    }
}
