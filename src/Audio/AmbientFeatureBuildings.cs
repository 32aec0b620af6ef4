/*
 * Keeps one audio source per building type that has an ambient clip, serving all the sampled cells
 * with that type, and switches building animation audio on and off as cells enter and leave the
 * sample. Initialize fills buildingSettings from the buildings config. Each OnUpdate first
 * switches animation audio off, after stopDelay, for the previous cells. BuildingUpdate then
 * switches it on for the current cells, starts or joins an instance through StartSound, and
 * finally ClearCurrentBuildingCells drops cells that left the sample. An instance whose last cell
 * is dropped is faded out. While the feature is disabled or not playing, every instance is stopped
 * once and nothing else runs.
 */
using System.Collections.Generic;
using UnityEngine;

using TerraScape.Configs;
using TerraScape.Map;
using TerraScape.Audio;
using TerraScape.Gameplay;
using MyBox;
using System;

namespace TerraScape.Audio
{
    [Serializable]
    public class AmbientFeatureBuildings : AmbientFeature
    {
        /// <summary>
        /// Fade used when an instance is despawned, whether by pruning or by StopAllSounds.
        /// </summary>
        [SerializeField] float fadeOutTime = 1.0f;
        /// <summary>
        /// Delay handed to SetAnimationSfxState when a previous cell's animation audio is switched
        /// off.
        /// </summary>
        [SerializeField] float stopDelay = 0.05f;
        /// <summary>
        /// Fade-in passed to CreateAudioSource when a building type gets its first instance.
        /// </summary>
        [SerializeField] float fadeInTime = 0.0f;
        [SerializeField, Tooltip("True means sounds are always played with the animation. False means they are only played while the area is sampled.")]
        bool alwaysPlayAnimationAudio;

        /// <summary>
        /// Built once in Initialize, with one entry per configured building that has an ambient
        /// clip; GetBuildingSetting returns the first entry matching a BuildingType.
        /// </summary>
        List<AmbientBuildingSetting> buildingSettings = new List<AmbientBuildingSetting>();
        /// <summary>
        /// Active instances, at most one per setting, because StartSound only creates an instance
        /// when HasCurrentBuildingSettings finds none.
        /// </summary>
        List<BuildingInstance> currentBuildingCells = new List<BuildingInstance>();

        public override void Initialize(AmbientAudioSystem ambientAudioSystem)
        {
            featureType = FeatureType.Buildings;
            this.ambientAudioSystem = ambientAudioSystem;

            Building[] buildings = Configurations._configs.buildings.GetAllBuildings();
            for (int i = 0; i < buildings.Length; i++)
            {
                // Buildings without an ambient clip get no setting, so StartSound later ignores
                // their cells because GetBuildingSetting returns null.
                if (buildings[i].ambientClip != null)
                {
                    buildingSettings.Add(new AmbientBuildingSetting(buildings[i]));
                }
            }
        }

        public override void OnUpdate()
        {
            if (Enabled == false || IsPlaying == false)
            {
                // The Count check runs StopAllSounds only on the first disabled frame, not on
                // every frame after it.
                if (currentBuildingCells.Count > 0)
                {
                    StopAllSounds();
                }
                return;
            }

            // Disabling runs before BuildingUpdate, so a cell that is in both PreviousCells and
            // CurrentCells gets false and then true in the same frame, and ends with its animation
            // audio switched on.
            AnimatedBuildingDisableUpdate();
            BuildingUpdate();
        }

        private void BuildingUpdate()
        {
            // StartSound runs for every current cell, including cells without a placed building.
            // It returns early for BuildingType.None.
            foreach (HexCell cell in ambientAudioSystem.CurrentCells)
            {
                if (cell != null)
                {
                    if (cell.placedBuilding != null)
                    {
                        // Animation audio is switched on even for building types without an
                        // ambient setting; StartSound handles the looping ambience separately.
                        cell.placedBuilding.SetAnimationSfxState(true);
                    }
                    StartSound(cell);
                }
            }
            // Pruning runs after all starts, so a cell added this frame is still in CurrentCells
            // and is kept.
            ClearCurrentBuildingCells();
        }

        /// <summary>
        /// Walks PreviousCells, skipping null cells and cells without a placed building; it does
        /// nothing when alwaysPlayAnimationAudio is set.
        /// </summary>
        private void PrepareAnimatedBuildingStop()
        {
            if (alwaysPlayAnimationAudio)
                return;

            List<HexCell> previousCells = ambientAudioSystem.PreviousCells;
            for (int i = 0; i < previousCells.Count; i++)
            {
                if (previousCells[i] != null && previousCells[i].placedBuilding != null)
                {
                    previousCells[i].placedBuilding.PrepareAnimationSfxStop();
                }
            }
        }

        private void AnimatedBuildingStopPrepared()
        {
            if (alwaysPlayAnimationAudio)
                return;

            List<HexCell> previousCells = ambientAudioSystem.PreviousCells;
            for (int i = 0; i < previousCells.Count; i++)
            {
                if (previousCells[i] != null && previousCells[i].placedBuilding != null)
                {
                    previousCells[i].placedBuilding.StopAnimationSfxWhenBeforeStopped();
                }
            }
        }

        /// <summary>
        /// With alwaysPlayAnimationAudio set, animation audio is never switched off here, so it
        /// keeps following the animation after the cell leaves the sample.
        /// </summary>
        private void AnimatedBuildingDisableUpdate()
        {
            if (alwaysPlayAnimationAudio)
                return;

            List<HexCell> previousCells = ambientAudioSystem.PreviousCells;
            for (int i = 0; i < previousCells.Count; i++)
            {
                AnimatedBuildingState(previousCells[i], false, stopDelay);
            }
        }

        /// <summary>
        /// Null cells and cells without a building are skipped; the default stopDelay of 0 is what
        /// StopAllSounds uses.
        /// </summary>
        private void AnimatedBuildingState(HexCell hexCell, bool state, float stopDelay = 0.0f)
        {
            if (hexCell != null && hexCell.placedBuilding != null)
            {
                hexCell.placedBuilding.SetAnimationSfxState(state, stopDelay);
            }
        }

        /// <summary>
        /// For example, two sampled farm cells: the first call creates a source at the first cell
        /// and a new instance, and the second adds its cell to that instance's sharedBuildingCells
        /// and repositions the source. A cell already held by any instance is not added again.
        /// </summary>
        public override void StartSound(HexCell hexCell)
        {
            // hexCell is not null-checked here; BuildingUpdate filters out null cells before
            // calling.
            if (hexCell.BuildingType == BuildingType.None)
                return;

            AmbientBuildingSetting buildingSetting = GetBuildingSetting(hexCell.BuildingType);
            if (buildingSetting == null)
                return;

            bool hasCurrentBuildingSettings = HasCurrentBuildingSettings(buildingSetting);

            if (hasCurrentBuildingSettings == false)
            {
                AudioSource audioSource = CreateAudioSource(hexCell, buildingSetting.audioClip, buildingSetting.volume, fadeInTime);
                // Overrides the maxDistance set by CreateAudioSource with the building animation
                // audio distance from config.
                audioSource.maxDistance = Configurations._configs.buildings.GetAnimationAudioDistance;
                currentBuildingCells.Add(new BuildingInstance(buildingSetting, hexCell, audioSource));
            }
            else if (hasCurrentBuildingSettings == true)
            {
                if (HasBuildingCell(hexCell) == false)
                {
                    // Cannot be null here, since HasCurrentBuildingSettings just found an instance
                    // with the same setting reference.
                    var bldInstance = GetBuildingInstanceByType(buildingSetting);
                    bldInstance.sharedBuildingCells.Add(hexCell);
                    bldInstance.UpdateAudioSourcePosition();
                }
            }
        }

        private void ClearCurrentBuildingCells()
        {
            // Iterates backwards, so RemoveAt(i) does not skip the next instance.
            for (int i = currentBuildingCells.Count - 1; i >= 0; i--)
            {
                BuildingInstance building = currentBuildingCells[i];

                // The count from before pruning lets the source be repositioned only when at least
                // one cell was removed.
                int oldSharedCells = building.sharedBuildingCells.Count;
                // Also runs backwards, since RemoveHexCell may shrink sharedBuildingCells while it
                // is being indexed.
                for (int j = building.sharedBuildingCells.Count - 1; j >= 0; j--)
                {
                    // An instance whose BuildingType is None loses all its cells; otherwise only
                    // cells missing from CurrentCells are removed.
                    if (building.BuildingType == BuildingType.None || ambientAudioSystem.CurrentCells.Contains(building.sharedBuildingCells[j]) == false)
                    {
                        currentBuildingCells[i].RemoveHexCell(building.sharedBuildingCells[j]);
                    }
                }

                if (oldSharedCells != building.sharedBuildingCells.Count)
                {
                    building.UpdateAudioSourcePosition();
                }

                // An empty instance is faded out and removed, so the same setting can spawn a
                // fresh instance on a later StartSound.
                if (building.sharedBuildingCells.Count == 0)
                {
                    building.Despawn(fadeOutTime);
                    currentBuildingCells.RemoveAt(i);
                }
            }
        }

        public override void StopAllSounds()
        {
            // Switches off animation audio on the current cells with no delay, regardless of
            // alwaysPlayAnimationAudio.
            ambientAudioSystem.CurrentCells.ForEach(cell => AnimatedBuildingState(cell, false));
            currentBuildingCells.ForEach(x => x.Despawn(fadeOutTime));
            currentBuildingCells.Clear();
        }

        private AmbientBuildingSetting GetBuildingSetting(BuildingType buildingType)
        {
            for (int i = 0; i < buildingSettings.Count; i++)
            {
                if(buildingSettings[i].buildingType == buildingType)
                {
                    return buildingSettings[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by setting reference and returns the first instance found, or null.
        /// </summary>
        private BuildingInstance GetBuildingInstanceByType(AmbientBuildingSetting buildingSetting)
        {
            for (int i = 0; i < currentBuildingCells.Count; i++)
            {
                if (currentBuildingCells[i].buildingSetting == buildingSetting)
                {
                    return currentBuildingCells[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Searches every instance, so it reports a cell held under any building type.
        /// </summary>
        private bool HasBuildingCell(HexCell hexCell)
        {
            for (int i = 0; i < currentBuildingCells.Count; i++)
            {
                if (currentBuildingCells[i].sharedBuildingCells.Contains(hexCell))
                {
                    return true;
                }
            }
            return false;
        }

        private bool HasCurrentBuildingSettings(AmbientBuildingSetting buildingSetting)
        {
            for (int i = 0; i < currentBuildingCells.Count; i++)
            {
                if (currentBuildingCells[i].buildingSetting == buildingSetting)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
