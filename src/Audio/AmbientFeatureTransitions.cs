/*
 * Plays looping 3D sounds for map transitions found in the sampled cells, with at most one source
 * per transition setting. Initialize copies every map transition that has an ambient clip into
 * settings. Each update starts a sound for sampled cells that have none, then fades out sources
 * whose cell has left the sample. A source stays at the cell where it was spawned. A second cell
 * of the same setting gets the sound only after the first cell's instance is removed.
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
    [Serializable]
    public class AmbientFeatureTransitions : AmbientFeature
    {
        [SerializeField] float transitionFadeInTime = 0.5f;
        [SerializeField] float transitionFadeOutTime = 1.0f;

        List<TransitionInstance> currentTransitions = new List<TransitionInstance>();
        List<AmbientTransitionSetting> settings = new List<AmbientTransitionSetting>();

        public override void Initialize(AmbientAudioSystem ambientAudioSystem)
        {
            featureType = FeatureType.Transitions;
            this.ambientAudioSystem = ambientAudioSystem;

            var transitions = Configurations._configs.mapTransitions.GetAllMapTransitions();
            for (int i = 0; i < transitions.Count; i++)
            {
                if (transitions[i].ambientClip != null)
                {
                    settings.Add(new AmbientTransitionSetting(transitions[i]));
                }
            }
        }

        public override void OnUpdate()
        {
            if (Enabled == false || IsPlaying == false)
            {
                if (currentTransitions.Count > 0)
                {
                    StopAllSounds();
                }
                return;
            }

            foreach (HexCell currentCell in ambientAudioSystem.CurrentCells)
            {
                // Cells already owning an instance are skipped; StartSound also refuses a second
                // instance for a setting that is already playing.
                if (currentCell != null && !HasTransitionCell(currentCell))
                {
                    StartSound(currentCell);
                }
            }
            // Runs after starting, so a cell that just started a sound is in CurrentCells and is
            // kept.
            ClearCurrentTransitionCells();
        }

        public override void StartSound(HexCell hexCell)
        {
            // A cell with no matching setting, or whose transition has no ambient clip, gets no
            // sound.
            AmbientTransitionSetting transitionSetting = GetTransitionSetting(hexCell);
            if (transitionSetting == null)
                return;

            if (!HasTransitionSettings(transitionSetting))
            {
                // The false argument is passed straight to Spawn3DSource; looping, linear rolloff,
                // Play and the fade-in are then applied to the returned source.
                AudioSource transitionOneShotAudioSource = AudioSystem.Spawn3DSource(hexCell.WorldPosition, transitionSetting.audioClip, transitionSetting.volume, false);
                transitionOneShotAudioSource.loop = true;
                transitionOneShotAudioSource.rolloffMode = AudioRolloffMode.Linear;
                transitionOneShotAudioSource.Play();
                AudioSystem.FadeIn(transitionOneShotAudioSource, transitionFadeInTime);
                currentTransitions.Add(new TransitionInstance(transitionSetting, hexCell, transitionOneShotAudioSource));
            }
        }

        public override void StopAllSounds()
        {
            currentTransitions.ForEach(x => x.Despawn(transitionFadeOutTime));
            currentTransitions.Clear();
        }

        private void ClearCurrentTransitionCells()
        {
            // Iterates backwards, so RemoveAt(i) does not skip the next instance.
            for (int i = currentTransitions.Count - 1; i >= 0; i--)
            {
                if(ambientAudioSystem.CurrentCells.Contains(currentTransitions[i].hexCell) == false)
                {
                    currentTransitions[i].Despawn(transitionFadeOutTime);
                    currentTransitions.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// A river cell can only match the River setting, and gets null if that setting is absent.
        /// Any other cell takes the first setting whose type appears in its TransitionTypes, so
        /// config order decides priority.
        /// </summary>
        private AmbientTransitionSetting GetTransitionSetting(HexCell hexCell)
        {
            for (int i = 0; i < settings.Count; i++)
            {
                if (hexCell.HasRiver)
                {
                    if (settings[i].transitionType == HexCellTransition.River)
                    {
                        return settings[i];
                    }
                }
                else if (settings[i].IsTransitionType(hexCell.TransitionTypes))
                {
                    return settings[i];
                }
            }
            return null;
        }

        private bool HasTransitionCell(HexCell hexCell)
        {
            for (int i = 0; i < currentTransitions.Count; i++)
            {
                if(currentTransitions[i].hexCell == hexCell)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares by setting reference; settings are created once, so each configured transition
        /// has a single instance.
        /// </summary>
        private bool HasTransitionSettings(AmbientTransitionSetting transitionSetting)
        {
            for (int i = 0; i < currentTransitions.Count; i++)
            {
                if(currentTransitions[i].transitionSetting == transitionSetting)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
