/*
 * Serializable settings pair a biome or building with an ambient clip and volume, and a biome
 * setting also carries a weight used when picking the dominant biome. Settings can be filled in
 * directly or copied from the map's biome and building configuration objects. BuildingInstance
 * links one building setting to the hex cells it covers and to the AudioSource that plays it, and
 * keeps that source at the average position of those cells.
 */
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Map;
using UnityEngine;

namespace TerraScape.Audio{
    [System.Serializable]
    public class AmbientBiomeSetting {
        public string name;
        public HexCellBiome biome = HexCellBiome.Grassland;
        /// <summary>
        /// Scratch accumulator: the biome feature adds to it while counting sampled cells and
        /// resets it to zero after each pick, so it holds zero between updates.
        /// </summary>
        public float weight = 0f;
        public float weightMultiplier = 1f;

        public AudioClip audioClip;

        public float volume = 1f;

        public AmbientBiomeSetting(string name, HexCellBiome biome, float weightMultiplier, AudioClip audioClip, float volume) {
            this.name = name;
            this.biome = biome;
            this.weightMultiplier = weightMultiplier;
            this.audioClip = audioClip;
            this.volume = volume;
        }

        public AmbientBiomeSetting(MapBiome mapBiome) {
            this.name = mapBiome.name;
            this.biome = mapBiome.biomeType;
            this.audioClip = mapBiome.ambientClip;
            this.volume = mapBiome.ambientVolume;
            this.weightMultiplier = mapBiome.ambientWeightMultiplier;
        }
    }

    [System.Serializable]
    public class AmbientBuildingSetting {
        public string name;
        public BuildingType buildingType;

        public AudioClip audioClip;

        public float volume = 1f;

        public AmbientBuildingSetting(string name, BuildingType buildingType, AudioClip audioClip, float volume) {
            this.name = name;
            this.buildingType = buildingType;
            this.audioClip = audioClip;
            this.volume = volume;
        }

        public AmbientBuildingSetting(Building building) {
            this.name = building.buildingName;
            this.buildingType = building.buildingType;
            this.audioClip = building.ambientClip;
            this.volume = building.ambientVolume;
        }
    }

    [System.Serializable]
    public class BuildingInstance {
        public AmbientBuildingSetting buildingSetting;
        public List<HexCell> sharedBuildingCells = new List<HexCell>();
        public AudioSource audioSource;

        /// <summary>
        /// Reads the type from the first shared cell rather than from the setting, so it needs at
        /// least one cell in the list.
        /// </summary>
        public BuildingType BuildingType => sharedBuildingCells[0].BuildingType;

        /// <summary>
        /// Leaves audioSource unset; one must be assigned before Despawn or
        /// UpdateAudioSourcePosition is called.
        /// </summary>
        public BuildingInstance(AmbientBuildingSetting buildingSetting, HexCell hexCell) {
            this.buildingSetting = buildingSetting;
            this.sharedBuildingCells.Add(hexCell);
        }

        public BuildingInstance(AmbientBuildingSetting buildingSetting, HexCell hexCell, AudioSource audioSource) {
            this.buildingSetting = buildingSetting;
            this.audioSource = audioSource;
            this.sharedBuildingCells.Add(hexCell);
            this.audioSource.Play();
        }

        public void Despawn(float fadeOutTime) {
            AudioSystem.FadeOut(audioSource, fadeOutTime, true);
        }

        public void UpdateAudioSourcePosition() {
            if (sharedBuildingCells == null || sharedBuildingCells.Count == 0)
                return;

            Vector3 sum = Vector3.zero;
            sharedBuildingCells.ForEach(x => sum += x.transform.position);
            // Centers the source on the mean of all cell positions, e.g. cells at x 0 and x 4 put
            // it at x 2.
            audioSource.transform.position = sum / sharedBuildingCells.Count;
        }

        public void RemoveHexCell(HexCell hexCell) {
            this.sharedBuildingCells.Remove(hexCell);
        }
    }
}
