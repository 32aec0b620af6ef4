/*
 * Groups river cells into connected chains once the map is built, and plays one audio source per
 * chain, placed at the chain cell nearest the current center cell. Initialize reads the clip and
 * volume from the River map transition and subscribes SetRivers to map creation. Until that event
 * fires, rivers is empty and updates do nothing. Each update, a chain with a cell in range either
 * creates its source or moves it to the nearest cell. A chain with no cell in range is faded out.
 * StartSound is empty, because playback is driven only by UpdateRivers.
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
    public class AmbientFeatureRiver : AmbientFeature
    {
        [SerializeField] float fadeInTime = 1.0f;
        [SerializeField] float fadeOutTime = 1.0f;
        /// <summary>
        /// Base radius passed through GetSampleDistance before GetClosestCell compares distances
        /// against it.
        /// </summary>
        [SerializeField] float maxSampleDistance = 18.0f;

        private List<AmbientRiver> rivers = new List<AmbientRiver>();
        /// <summary>
        /// Config for the River transition, supplying the clip and volume for every chain's source.
        /// </summary>
        MapTransition riverSettings;

        public override void Initialize(AmbientAudioSystem ambientAudioSystem)
        {
            this.ambientAudioSystem = ambientAudioSystem;
            featureType = FeatureType.River;
            riverSettings = Configurations._configs.mapTransitions.GetCellTransitionByType(HexCellTransition.River);

            // SetRivers reads hexGrid.cells, so it is deferred until map creation has completed.
            Game.currentGame.hexGrid.onMapCreationCompleted += SetRivers;
        }

        /// <summary>
        /// For example, with cells A→B→C linked by outgoing rivers, reaching B first makes the
        /// chain [B, A, C]: the incoming walk adds A, and the outgoing walk adds C. A and C are
        /// then in tempCells, so they start no chain of their own.
        /// </summary>
        private void SetRivers()
        {
            HexCell[] cells = Game.currentGame.hexGrid.cells;
            // Holds every cell already placed in a chain, so a cell found by a walk does not start
            // another chain later in the loop.
            List<HexCell> tempCells = new List<HexCell>();
            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i].HasRiver && tempCells.Contains(cells[i]) == false)
                {
                    AmbientRiver ambientRiver = new AmbientRiver();
                    ambientRiver.cells.Add(cells[i]);
                    tempCells.Add(cells[i]);
                    rivers.Add(ambientRiver);

                    if (cells[i].HasIncomingRiver)
                    {
                        GetAllRiverCellsInDirection(cells[i], ref ambientRiver.cells, ref tempCells, false);
                    }
                    if (cells[i].HasOutgoingRiver)
                    {
                        GetAllRiverCellsInDirection(cells[i], ref ambientRiver.cells, ref tempCells, true);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively follows one river direction, adding each neighbour to both lists. It ends at
        /// the first cell with no river in that direction, so the recursion depth equals the length
        /// of that stretch.
        /// </summary>
        private void GetAllRiverCellsInDirection(HexCell riverCell, ref List<HexCell> river, ref List<HexCell> temp, bool outgoing)
        {
            bool foundDirection = false;
            HexCell hexCell = null;
            if (outgoing && riverCell.HasOutgoingRiver)
            {
                hexCell = riverCell.GetNeighbor(riverCell.OutgoingRiver);
                foundDirection = true;
            }
            else if(!outgoing && riverCell.HasIncomingRiver)
            {
                hexCell = riverCell.GetNeighbor(riverCell.IncomingRiver);
                foundDirection = true;
            }
            if (foundDirection)
            {
                river.Add(hexCell);
                temp.Add(hexCell);
                GetAllRiverCellsInDirection(hexCell, ref river, ref temp, outgoing);
            }
        }

        public override void OnUpdate()
        {
            if (Enabled == false || IsPlaying == false)
            {
                // rivers stays filled after stopping, so StopAllSounds repeats on every disabled
                // frame; StopAmbient does nothing for chains that are already stopped.
                if(rivers.Count > 0)
                {
                    StopAllSounds();
                }
                return;
            }
            UpdateRivers();
        }

        private void UpdateRivers()
        {
            HexCell center = ambientAudioSystem.GetCurrentCenterCell;
            for (int i = 0; i < rivers.Count; i++)
            {
                AmbientRiver river = rivers[i];
                // Each chain is sampled on its own, so two chains near the center each get their
                // own source.
                HexCell closestCell = river.GetClosestCell(center, GetSampleDistance(maxSampleDistance));

                if (closestCell != null)
                {
                    if (river.ambienceInstance == null)
                    {
                        AudioSource audioSource = CreateAudioSource(closestCell, riverSettings.ambientClip, riverSettings.volume, fadeInTime);
                        river.CreateAmbientInstance(audioSource);
                    }
                    else
                    {
                        // The existing source only moves, and a chain staying in range keeps one
                        // continuous source.
                        river.UpdateAudioPosition(closestCell);
                    }
                }
                else
                {
                    river.StopAmbient(fadeOutTime);
                }
            }
        }

        public override void StartSound(HexCell hexCell)
        {
        }
        public override void StopAllSounds()
        {
            for (int i = 0; i < rivers.Count; i++)
            {
                rivers[i].StopAmbient(fadeOutTime);
            }
        }

        [Serializable]
        class AmbientRiver
        {
            public List<HexCell> cells = new List<HexCell>();
            public AmbientAudioInstance ambienceInstance;

            /// <summary>
            /// Returns the cell nearest to center within distance, or null if none is that close.
            /// Ties keep the earlier cell because the comparison is strict. For example, with
            /// distance 18 and cells at 10 and 7, it returns the cell at 7.
            /// </summary>
            public HexCell GetClosestCell(HexCell center, float distance)
            {
                int hexCellIndex = -1;
                // Starting at 1000 means a cell 1000 or more away is never chosen, even if
                // distance is larger.
                float currentDistance = 1000;
                for (int i = 0; i < cells.Count; i++)
                {
                    float cellDistance = Vector3.Distance(center.WorldPosition, cells[i].WorldPosition);
                    if (cellDistance <= distance && cellDistance < currentDistance)
                    {
                        currentDistance = cellDistance;
                        hexCellIndex = i;
                    }
                }
                if (hexCellIndex == -1)
                    return null;

                return cells[hexCellIndex];
            }

            public void CreateAmbientInstance(AudioSource audioSource)
            {
                ambienceInstance = new AmbientAudioInstance(audioSource);
            }

            /// <summary>
            /// Assumes ambienceInstance is set; UpdateRivers calls it only in that case.
            /// </summary>
            public void UpdateAudioPosition(HexCell hexCell)
            {
                ambienceInstance.audioSource.transform.position = hexCell.WorldPosition;
            }

            public void StopAmbient(float fadeOutTime)
            {
                if (ambienceInstance != null)
                {
                    ambienceInstance.Despawn(fadeOutTime);
                    // Clearing the reference lets UpdateRivers create a fresh source when the
                    // chain comes back into range.
                    ambienceInstance = null;
                }
            }
        }

        private void OnDrawGizmosSelected()
        {
            // Draws only while the audio system exists and is in debug mode.
            if (ambientAudioSystem != null && ambientAudioSystem.DebugMode)
            {
                Color oldColor = Gizmos.color;
                for (int i = 0; i < rivers.Count; i++)
                {
                    // Each chain gets a new random colour on every draw pass, so neighbouring
                    // chains can be told apart.
                    Gizmos.color = UnityEngine.Random.ColorHSV();
                    for (int j = 0; j < rivers[i].cells.Count; j++)
                    {
                        Gizmos.DrawSphere(rivers[i].cells[j].WorldPosition, 1.0f);
                    }
                }
                // Restores the previous Gizmos colour for other drawing code.
                Gizmos.color = oldColor;
            }
        }
    }
}
