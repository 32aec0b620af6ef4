/*
 * Plays one looping 3D clip for the biome that dominates the sampled cells and keeps it at the
 * center cell. Settings are built in Initialize from every configured map biome that has an
 * ambient clip. Each update weighs the sampled cells by biome. While the winner matches the
 * playing setting, only the source is moved; otherwise the current loop fades out and a transition
 * time passes before the new biome's clip starts.
 */
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Map;
using UnityEngine;

namespace TerraScape.Audio {
    [System.Serializable]
    public class AmbientFeatureBiomes : AmbientFeature {

        [SerializeField] private float biomeFadeInTime = 1f;
        [SerializeField] private float biomeFadeOutTime = 2f;
        [SerializeField] private int hexCellBaseWeight = 1;
        [SerializeField, Tooltip("Time until it swtiches to a new transition")] private float defaultTransitionTime = 1f;

        private AmbientBiomeSetting currentBiomeSettings;
        protected AudioSource ambientSource;
        private float timer = 1;
        private List<AmbientBiomeSetting> biomeSettings = new List<AmbientBiomeSetting>();

        public override void Initialize(AmbientAudioSystem ambientAudioSystem) {
            this.featureType = FeatureType.Biomes;
            this.ambientAudioSystem = ambientAudioSystem;
            ResetTransitionTimer();

            List<MapBiome> mapBiomes = Configurations._configs.mapBiomes.GetAllBiomes();
            for (int i = 0; i < mapBiomes.Count; i++) {
                if(mapBiomes[i].ambientClip != null)
                    biomeSettings.Add(new AmbientBiomeSetting(mapBiomes[i]));
            }
        }

        public override void OnUpdate() {
            if (!Enabled || !IsPlaying) {
                if(ambientSource != null) {
                    StopAllSounds();
                }
                return;
            }

            AmbientBiomeSetting tempSettings = GetMajorBiome();
            if (ambientSource != null && tempSettings == currentBiomeSettings) {
                ambientSource.transform.position = ambientAudioSystem.GetCurrentCenterCell.WorldPosition;
                return;
            }

            // Any change of dominant biome, or no source playing, goes through the timer, so a
            // silent gap of about defaultTransitionTime follows each switch.
            if (TransitionTimer()) {
                currentBiomeSettings = tempSettings;
                UpdateAmbientSound();
            }
        }

        private bool TransitionTimer() {
            if (ambientSource != null) {
                StopAllSounds();
            }

            // With defaultTransitionTime 1 and an update time of 0.25, the timer reads 0.75, 0.5,
            // 0.25 and then 0, so the fourth waiting update returns true.
            timer -= ambientAudioSystem.GetUpdateTime;
            if (timer > 0) {
                return false;
            }
            return true;
        }

        private void ResetTransitionTimer() {
            timer = defaultTransitionTime;
        }

        private void UpdateAmbientSound() {
            // The timer is reset before the new clip starts, so the next change waits the full
            // time again.
            ResetTransitionTimer();
            if (ambientSource == null) {
                StartSound(null);
                return;
            }
            StopAllSounds();
            StartSound(null);
        }

        private AmbientBiomeSetting GetMajorBiome() {
            List<HexCell> cells = ambientAudioSystem.CurrentCells;
            for (int i = 0; i < cells.Count; i++) {
                if (cells[i] == null) {
                    continue;
                }

                for (int j = 0; j < biomeSettings.Count; j++) {
                    AmbientBiomeSetting setting = biomeSettings[j];
                    if (setting.biome == cells[i].CurrentBiome) {
                        // Example: with base weight 1, four forest cells with multiplier 1.5 score
                        // 6 and five grassland cells with multiplier 1 score 5, so forest wins.
                        setting.weight += hexCellBaseWeight * setting.weightMultiplier;
                    }
                }
            }

            // Ties keep the earlier setting because the comparison is strict; if no cell matches
            // any setting, the first setting is returned, and an empty list throws here.
            AmbientBiomeSetting finalBiome = biomeSettings[0];
            for (int i = 0; i < biomeSettings.Count; i++) {
                if (biomeSettings[i].weight > finalBiome.weight) {
                    finalBiome = biomeSettings[i];
                }
            }


            // Weights are cleared so the next call counts from zero.
            for (int i = 0; i < biomeSettings.Count; i++) {
                biomeSettings[i].weight = 0;
            }

            return finalBiome;
        }

        public override void StartSound(HexCell hexCell) {
            // The hexCell argument is ignored; the source always spawns at the system's center
            // cell using currentBiomeSettings, which must already be set.
            ambientSource = CreateAudioSource(ambientAudioSystem.GetCurrentCenterCell, currentBiomeSettings.audioClip, currentBiomeSettings.volume, biomeFadeInTime);
        }

        public override void StopAllSounds() {
            // Fades out and releases the current source whenever one exists.
            if (ambientSource != null) {
                AudioSystem.FadeOut(ambientSource, biomeFadeOutTime, true);
                ambientSource = null;
            }
        }
    }
}
