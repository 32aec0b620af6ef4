/*
 * Records, after map creation, every cell with an LWaterfallFull or RWaterfallFull transition,
 * together with the clip and volume of that transition. It then plays a source at each such cell
 * while the current center cell is within baseSampleDistance. A source is created when its
 * waterfall enters range and faded out when it leaves. A source never moves, because each
 * waterfall is a single cell. StartSound is empty, because playback is driven only by
 * UpdateWaterfalls.
 */
using System.Collections.Generic;
using UnityEngine;

using TerraScape.Configs;
using TerraScape.Map;
using TerraScape.Audio;
using TerraScape.Gameplay;
using System;

namespace TerraScape.Audio
{
    public class AmbientFeatureWaterfall : AmbientFeature
    {
        [SerializeField] float fadeInTime = 1.0f;
        [SerializeField] float fadeOutTime = 1.0f;
        /// <summary>
        /// Passed directly to InRange, without the GetSampleDistance scaling that the river feature
        /// applies.
        /// </summary>
        [SerializeField] float baseSampleDistance = 18.0f;

        private List<AmbientWaterfall> waterfalls = new List<AmbientWaterfall>();

        public override void Initialize(AmbientAudioSystem ambientAudioSystem)
        {
            featureType = FeatureType.Waterfall;
            this.ambientAudioSystem = ambientAudioSystem;

            // SetWaterfalls reads hexGrid.cells, so it is deferred until map creation has
            // completed.
            Game.currentGame.hexGrid.onMapCreationCompleted += SetWaterfalls;
        }

        private void SetWaterfalls()
        {
            List<MapTransition> mapTransitions = Configurations._configs.mapTransitions.GetAllMapTransitions();
            HexCellTransition bigWaterfall = HexCellTransition.LWaterfallFull;
            HexCellTransition smallWaterfall = HexCellTransition.RWaterfallFull;
            HexCell[] cells = Game.currentGame.hexGrid.cells;
            for (int i = 0; i < cells.Length; i++)
            {
                for (int j = 0; j < cells[i].TransitionTypes.Length; j++)
                {
                    // The break gives each cell one waterfall entry, taken from whichever of the
                    // two transitions comes first in its TransitionTypes.
                    if(cells[i].TransitionTypes[j] == bigWaterfall)
                    {
                        MapTransition transition = mapTransitions.Find(x => x.transition == bigWaterfall);
                        waterfalls.Add(new AmbientWaterfall(cells[i], transition.ambientClip, transition.volume));
                        break;
                    }
                    else if (cells[i].TransitionTypes[j] == smallWaterfall)
                    {
                        MapTransition transition = mapTransitions.Find(x => x.transition == smallWaterfall);
                        waterfalls.Add(new AmbientWaterfall(cells[i], transition.ambientClip, transition.volume));
                        break;
                    }
                }
            }
        }

        public override void OnUpdate()
        {
            if (Enabled == false || IsPlaying == false)
            {
                // waterfalls stays filled after stopping, so StopAllSounds repeats on every
                // disabled frame; StopAmbient does nothing for waterfalls that are already
                // stopped.
                if (waterfalls.Count > 0)
                {
                    StopAllSounds();
                }
                return;
            }
            UpdateWaterfalls();
        }
        private void UpdateWaterfalls()
        {
            HexCell center = ambientAudioSystem.GetCurrentCenterCell;
            for (int i = 0; i < waterfalls.Count; i++)
            {
                bool inRange = InRange(center, waterfalls[i].hexCell, baseSampleDistance);
                // Acts only on range changes: entering range without a source creates one, leaving
                // range with a source fades it out, and everything else is left alone.
                if (inRange && waterfalls[i].ambienceInstance == null)
                {
                    waterfalls[i].CreateAmbientInstance(CreateAudioSource(waterfalls[i].hexCell, waterfalls[i].audioClip, waterfalls[i].volume, fadeInTime));
                }
                else if(!inRange && waterfalls[i].ambienceInstance != null)
                {
                    waterfalls[i].StopAmbient(fadeOutTime);
                }
            }
        }

        public override void StartSound(HexCell hexCell)
        {
        }
        public override void StopAllSounds()
        {
            for (int i = 0; i < waterfalls.Count; i++)
            {
                waterfalls[i].StopAmbient(fadeOutTime);
            }
        }

        [Serializable]
        class AmbientWaterfall
        {
            public HexCell hexCell;
            public AudioClip audioClip;
            public float volume = 1.0f;
            public AmbientAudioInstance ambienceInstance;

            /// <summary>
            /// Leaves hexCell and audioClip unset and volume at 1.0.
            /// </summary>
            public AmbientWaterfall()
            {

            }
            public AmbientWaterfall(HexCell hexCell, AudioClip audioClip, float volume)
            {
                this.hexCell = hexCell;
                this.audioClip = audioClip;
                this.volume = volume;
            }

            public void CreateAmbientInstance(AudioSource audioSource)
            {
                ambienceInstance = new AmbientAudioInstance(audioSource);
            }

            public void StopAmbient(float fadeOutTime)
            {
                if (ambienceInstance != null)
                {
                    ambienceInstance.Despawn(fadeOutTime);
                    // Clearing the reference lets UpdateWaterfalls create a new source when the
                    // waterfall comes back into range.
                    ambienceInstance = null;
                }
            }
        }
    }
}
