/*
 * Plays animal sounds near the view. AmbientAnimal objects are added and removed through AddAnimal
 * and RemoveAnimal. Each update, the feature tries the animals within a distance of the center
 * cell, scaled by the layer's sample range, until a per-update quota of successful plays is
 * reached.
 */
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Map;
using UnityEngine;

namespace TerraScape.Audio{
    public class AmbientFeatureAnimals : AmbientFeature {
        public enum AnimalType {
            Eagle,
            Deer
        }

        [SerializeField, Tooltip("The base distance which will be multiplied by the sample range of the layer.")] private float maxBaseDistance = 18f;
        [SerializeField] private int amountPlayedPerUpdate = 3;

        private List<AmbientAnimal> ambientAnimals = new List<AmbientAnimal>();

        public override void Initialize(AmbientAudioSystem ambientAudioSystem) {
            this.ambientAudioSystem = ambientAudioSystem;
            featureType = FeatureType.Animals;
        }

        public override void OnUpdate() {
            if (!Enabled || !IsPlaying) {
                return;
            }

            StartSound(ambientAudioSystem.GetCurrentCenterCell);
        }

        public override void StartSound(HexCell hexCell) {
            int countPlayed = 0;
            Vector3 center = hexCell.WorldPosition;
            // Same scaling as GetSampleDistance: 18 with sample range 2 gives a radius of 36, and
            // here an animal exactly at 36 still counts.
            float distance = maxBaseDistance * ambientAudioSystem.CurrentAmbientLayer.GetSampleRange;
            int count = ambientAnimals.Count;
            for (int i = 0; i < count; i++) {
                if(Vector3.Distance(center, ambientAnimals[i].GetWorldPosition) <= distance) {
                    if (ambientAnimals[i].TryPlay(ambientAudioSystem.VolumeMul)) {
                        countPlayed++;
                    }
                }

                // Only successful TryPlay calls count, so with a quota of 3 the loop stops after
                // the third animal that actually plays; animals are tried in list order, so
                // earlier entries get the first chance.
                if(countPlayed >= amountPlayedPerUpdate) {
                    break;
                }
            }
        }

        /// <summary>
        /// No sources are held by this feature, so there is nothing to stop.
        /// </summary>
        public override void StopAllSounds() { }

        public void AddAnimal(AmbientAnimal ambientAnimal) {
            this.ambientAnimals.Add(ambientAnimal);
        }

        public void RemoveAnimal(AmbientAnimal ambientAnimal) {
            this.ambientAnimals.Remove(ambientAnimal);
        }
        private void OnDrawGizmosSelected() {
            if (ambientAudioSystem != null && ambientAudioSystem.DebugMode) {
                Gizmos.DrawWireSphere(ambientAudioSystem.GetCurrentCenterCell.WorldPosition, maxBaseDistance * ambientAudioSystem.CurrentAmbientLayer.GetSampleRange);
            }
        }
    }
}
