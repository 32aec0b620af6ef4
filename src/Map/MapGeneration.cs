/*
 * Abstract base for seeded map generators. InitializeMap looks up map, chunk-size and shape
 * configurations for the requested size and shape, and seeds Unity's random generator so later
 * random picks repeat for the same seed. Subclasses supply cell creation, biomes and features. The
 * shared CreateRivers picks random raised land cells and grows each one with GenerateRiver.
 * Finished rivers collect in Rivers, and DestroyMap clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Map
{
    public abstract class MapGeneration : MonoBehaviour
    {
        [Header("Map Settings")]
        [Space(20)]
        [SerializeField]
        protected int riverSpawnHeight = 3;
        [SerializeField]
        protected bool makeBiggerLakesFromRivers = true;
        [SerializeField]
        protected int maxMountainNeighborCount = 2;

        /// <summary>
        /// DestroyMap sets this to 0, so CreateRivers creates nothing after that unless it is set
        /// again.
        /// </summary>
        protected int riverCount = 4;
        protected int minRiverLength = 4;
        protected int maxRiverLength = 16;
        protected int maxLakeSize = 12;

        protected TerraScape.Configs.Map mapInfo;
        protected MapChunkSize chunkInfo;
        protected MapShapeConfigurations mapShapeConfig;

        protected List<List<HexCell>> rivers = new List<List<HexCell>>();
        public List<List<HexCell>> Rivers { get { return rivers; } }

        /// <summary>
        /// Create seeded map.
        /// </summary>

        public abstract HexCell[] CreateMap(MapData mapData, int hashedSeed, HexCell cellPrefab, Action<int,int,int,HexCell> onCellCreated, Action<HexCell[]> onMapCreated);

        public abstract HexCell[] SetBiomes(HexCell[] cells);

        public abstract HexCell[] SetFeatures(HexCell[] cells);


        public virtual void DestroyMap()
        {
            rivers.Clear();
            riverCount = 0;
        }

        public virtual void InitializeMap(MapData mapData, int hashedSeed)
        {
            mapInfo = Configurations._configs.mapInfos.GetMapBySizeAndShape(mapData.mapSize, mapData.mapShape);

            chunkInfo = Configurations._configs.mapInfos.GetMapChunkSizesBySize(mapData.mapSize).Value;

            mapShapeConfig = Configurations._configs.mapShapes.GetMapShapeConfigurationsByMapShape(mapData.mapShape).Value;

            UnityEngine.Random.InitState(hashedSeed);
        }

        public virtual HexCell[] CreateRivers(HexCell[] cells)
        {
            // Counts every attempt, including rejected ones retried through i--. After 1000
            // attempts the loop stops even with fewer rivers than riverCount.
            int failsafeCounter = 0;
            for (int i = 0; i < riverCount; i++)
            {
                failsafeCounter++;
                if (failsafeCounter > 1000)
                {
                    break;
                }

                HexCell cell = cells[Helper.RandomRange(0, cells.Length - 1)];
                // A start cell must sit at or above riverSpawnHeight and must not be a ghost cell,
                // a pond, underwater or already on a river.
                if (cell == null || cell.IsGhostCell || cell.BlockerType == HexCellFeature.Pond || cell.IsUnderwater || cell.HasRiver || cell.Elevation < riverSpawnHeight)
                {
                    i--;
                    continue;
                }
                cell.SetBlocker(HexCellFeature.River);

                List<HexCell> river = new List<HexCell>();
                river.Add(cell);
                river = GenerateRiver(river);

                if (river == null)
                {
                    i--;
                    continue;
                }

                rivers.Add(river);
            }
            return cells;
        }

        /// <summary>
        /// Recursive. Each call extends the river from its last cell by one random valid neighbor.
        /// It succeeds when the last cell is underwater, or when no step is possible and the river
        /// has at least minRiverLength cells, in which case the end becomes a lake. It fails when
        /// it is too short with nowhere to go, or when it still has options but has reached
        /// maxRiverLength. On failure it calls RemoveRiver on every cell and returns null.
        /// </summary>
        private List<HexCell> GenerateRiver(List<HexCell> riverCells)
        {
            bool returnVal = false;

            HexCell lastCell = riverCells.LastOrDefault();
            if (lastCell != null)
            {
                List<HexDirection> nextRiverDirections = new List<HexDirection>();
                if (!lastCell.IsUnderwater)
                {
                    foreach (HexDirection d in Enum.GetValues(typeof(HexDirection)))
                    {
                        HexCell neighbor = lastCell.GetNeighbor(d);
                        // A candidate must be a real cell that passes IsValidRiverDestination, has
                        // six neighbors and carries no river.
                        if (neighbor != null && !neighbor.IsGhostCell && lastCell.IsValidRiverDestination(neighbor) && neighbor.GetNeighborCount(false) == 6 && !neighbor.HasRiver)
                        {
                            nextRiverDirections.Add(d);
                        }
                    }
                }

                if (nextRiverDirections.Count > 0 && riverCells.Count < maxRiverLength)
                {
                    HexDirection randomDir = nextRiverDirections[Helper.RandomRange(0, nextRiverDirections.Count - 1)];
                    lastCell.SetOutgoingRiver(randomDir);
                    riverCells.Add(lastCell.GetNeighbor(randomDir));
                    // The deeper call decides this level's result. A failure there rolls back, and
                    // this level repeats RemoveRiver over the same cells.
                    returnVal = GenerateRiver(riverCells) != null;
                }
                else if (nextRiverDirections.Count == 0 && riverCells.Count >= minRiverLength)
                {
                    if (lastCell.IsUnderwater)
                    {
                        return riverCells;
                    }

                    // newElevation keeps the old height so neighbors at that height can be
                    // matched. The lake's elevation is its water level minus one: a water level of
                    // 2 gives elevation 1.
                    int newElevation = lastCell.Elevation;
                    int newWaterLevel = lastCell.WaterLevel - 1;

                    lastCell.SetBlocker(HexCellFeature.Lake);
                    lastCell.SetBiome(HexCellBiome.Lake);
                    lastCell.SetCurrentBiome(HexCellBiome.Lake);
                    lastCell.SetElevation(newWaterLevel);

                    // The neighbor in the IncomingRiver direction is lowered to at most the lake's
                    // water level.
                    HexCell firstCell = lastCell.GetNeighbor(lastCell.IncomingRiver);
                    firstCell.SetElevation(Mathf.Min(firstCell.Elevation, lastCell.WaterLevel));

                    if (makeBiggerLakesFromRivers)
                    {
                        // Grows the lake by one ring: neighbors with no river at the lake's
                        // original height become lake too.
                        foreach (HexCell n in lastCell.neighbors)
                        {
                            if (!n.HasRiver && n.Elevation == newElevation)
                            {
                                n.SetBlocker(HexCellFeature.Lake);
                                n.SetBiome(HexCellBiome.Lake);
                                n.SetCurrentBiome(HexCellBiome.Lake);
                                n.SetElevation(newWaterLevel);
                            }
                        }
                    }

                    returnVal = true;
                }
                else
                {
                    returnVal = false;
                }
            }

            if (!returnVal)
            {
                foreach (HexCell cell in riverCells)
                {
                    cell.RemoveRiver();
                }
                return null;
            }

            return riverCells;
        }
    }
}
