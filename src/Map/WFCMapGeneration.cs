/*
 * Generates a hex map by first solving a grid of slots with the WFCFunctions/WFCHelper solver and
 * then instantiating one HexCell per slot. CreateMap runs the base InitializeMap and derives the
 * grid side from the chunk count. CreateCells then configures the solver and starts the
 * asynchronous run under the token source created in Start, so Start must have run first. The run
 * retries slot creation up to maxGenerationTries times and stores the result in the slots field,
 * which CreateHexCells and SetBiomes both read. After the cells exist, SetBiomes turns each fully
 * resolved slot's module biome into cell biome, feature, blocker and elevation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Utilities;
using TerraScape.WFC.Test.Hexagons;
using TerraScape.WFC.Test.Hexagons.Map;
using UnityEngine;

namespace TerraScape.Map
{
    public class WFCMapGeneration : MapGeneration
    {
        #region Fields
        [SerializeField]
        private ModuleInfos moduleInfos;
        [SerializeField]
        private BiomeInfos biomeInfos;
        [SerializeField]
        private CollapseStyle collapseStyle = CollapseStyle.Spiral;
        [SerializeField]
        private NeighborCountStyle neighborCountStyle = NeighborCountStyle.Weighted;
        /// <summary>
        /// Passed both to the slot-order calculation and to predefined-slot creation on every
        /// attempt.
        /// </summary>
        [SerializeField]
        private bool makeOuterSlotsWater = true;
        /// <summary>
        /// Upper bound on solver attempts. If every attempt returns null slots, an error is logged
        /// and no cells are created.
        /// </summary>
        [SerializeField]
        private int maxGenerationTries = 5;

        [Header("Debug")]
        [SerializeField]
        private bool log;

        /// <summary>
        /// Shared solver result, indexed in the same order as the cell array that SetBiomes
        /// receives.
        /// </summary>
        private List<Module> allPossibleModules = new List<Module>();
        private Slot[] slots;
        private System.Threading.CancellationTokenSource cancellationTokenSource;
        #endregion

        #region Functions Mono
        private void Start()
        {
            cancellationTokenSource = new System.Threading.CancellationTokenSource();
        }
        #endregion

        #region Functions
        public override HexCell[] CreateMap(MapData mapData, int hashedSeed, HexCell cellPrefab, Action<int, int, int, HexCell> onCellCreated, Action<HexCell[]> onMapCreated)
        {
            InitializeMap(mapData, hashedSeed);
            int chunkCount = chunkInfo.chunkCount;

            return CreateCells(cellPrefab, chunkCount, onCellCreated, onMapCreated); 
        }
        public override void DestroyMap() { }
        /// <summary>
        /// Each chunk spans 4 cells per side, so chunkCount 3 gives a 12 × 12 grid of 144 cells.
        /// The helper and solver are initialized with that side length before the async run starts.
        /// </summary>
        public HexCell[] CreateCells(HexCell cellPrefab, int chunkCount, Action<int, int, int, HexCell> onCellCreated, Action<HexCell[]> onMapCreated)
        {
            int cellCount = chunkCount * 4;

            WFCHelper.InitializeHelper(cellCount, true, biomeInfos);
            WFCFunctions.Initialize(cellCount, moduleInfos, biomeInfos, neighborCountStyle, log, cancellationTokenSource: cancellationTokenSource);

            HexCell[] cells = new HexCell[cellCount * cellCount];
            CreateCellsAsync(cellPrefab, chunkCount, cellCount, makeOuterSlotsWater, onCellCreated, onMapCreated).WaitOrCancel(cancellationTokenSource).LogExceptions();
            return cells;
        }
        /// <summary>
        /// The slot order is computed once and reused for every attempt. A null result from
        /// CreateSlotsAsync counts as a failed attempt.
        /// </summary>
        private async Task CreateCellsAsync(HexCell cellPrefab, int chunkCount, int cellCount, bool makeOuterSlotsWater, Action<int, int, int, HexCell> onCellCreated, Action<HexCell[]> onMapCreated)
        {
            List<int> slotOrder = WFCHelper.CalculateOrder(collapseStyle, makeOuterSlotsWater);

            Debug.LogFormat("## WFC - STARTING MAP GEN...");

            for (int i = 0; i < maxGenerationTries; i++)
            {
                Debug.LogFormat("## WFC - SLOT GEN LOOP {0}...", i + 1);
                // Solver state is reset on each attempt so a failed run leaves nothing behind, and
                // predefined slots are recreated before the remaining slots are solved.
                WFCFunctions.InitializeDefaults(cellCount);
                await WFCFunctions.CreatePredefinedSlotsAsync(makeOuterSlotsWater).WaitOrCancel(cancellationTokenSource).LogExceptions();
                slots = await WFCFunctions.CreateSlotsAsync(slotOrder);

                if (slots != null)
                {
                    break;
                }
            }

            if (slots != null)
            {
                Debug.LogFormat("## WFC - CREATING CELLS...");
                HexCell[] cells = CreateHexCells(cellPrefab, cellCount, chunkCount, onCellCreated);
                // onMapCreated is reached only on success. It receives the fully linked cell
                // array.
                onMapCreated?.Invoke(cells);
                Debug.LogFormat("## WFC - MAP GEN DONE");
            }
            else
            {
                Debug.LogErrorFormat("## WFC - SLOTS INVALID!");
            }
        }
        /// <summary>
        /// Cells are created row by row, with index i = z * cellCount + x. Each cell links only to
        /// cells already created: its west neighbour and the two in row z - 1. This relies on
        /// slots.Length being cellCount squared.
        /// </summary>
        public HexCell[] CreateHexCells(HexCell cellPrefab, int cellCount, int chunkCount, Action<int, int, int, HexCell> onCellCreated)
        {
            HexCell[] cells = new HexCell[slots.Length];

            for (int z = 0, i = 0; z < cellCount; z++)
            {
                for (int x = 0; x < cellCount; x++)
                {
                    HexCellData cellData = CreateCellData(chunkCount, x, z);
                    HexCell cell = CreateCell(cellPrefab, cellData, x, z);
                    if (x > 0)
                    {
                        cell.SetNeighbor(HexDirection.W, cells[i - 1]);
                    }
                    if (z > 0)
                    {
                        // Even rows sit half a hex left of odd rows. In an even row, SE is
                        // directly below at i - cellCount and SW is one further left. In an odd
                        // row, SW is directly below and SE is one further right. For example, with
                        // cellCount 12 and z = 1, x = 0 (i = 12), SW is cells[0] and SE is
                        // cells[1].
                        if ((z & 1) == 0)
                        {
                            cell.SetNeighbor(HexDirection.SE, cells[i - cellCount]);
                            if (x > 0)
                            {
                                cell.SetNeighbor(HexDirection.SW, cells[i - cellCount - 1]);
                            }
                        }
                        else
                        {
                            cell.SetNeighbor(HexDirection.SW, cells[i - cellCount]);
                            if (x < cellCount - 1)
                            {
                                cell.SetNeighbor(HexDirection.SE, cells[i - cellCount + 1]);
                            }
                        }
                    }

                    onCellCreated?.Invoke(chunkCount, x, z, cell);

                    cells[i++] = cell;
                }
            }

            return cells;
        }
        /// <summary>
        /// Every cell starts as a placeholder with elevation 1, biome None and not a ghost cell.
        /// Real values are applied later by SetBiomes.
        /// </summary>
        private HexCellData CreateCellData(int chunkCount, int x, int z)
        {
            HexCoordinates coordinates = HexCoordinates.FromOffsetCoordinates(x, z);
            int elevation = 1;
            HexCellBiome biome = HexCellBiome.None;
            bool isGhostCell = false;

            return new HexCellData()
            {
                coordinates = coordinates,
                elevation = elevation,
                isGhostCell = isGhostCell,
                biome = biome,
                currentBiome = biome
            };
        }
        private HexCell CreateCell(HexCell cellPrefab, HexCellData cellData, int x, int z)
        {
            Vector3 position;
            // Odd rows are shifted half a hex to the right, by hex widths of two inner radii; rows
            // are 1.5 outer radii apart. E.g. z = 3 gives x + 1.5 - 1 = x + 0.5 widths.
            position.x = (x + z * 0.5f - z / 2) * (HexMetrics.innerRadius * 2f);
            position.y = 0f;
            position.z = z * (HexMetrics.outerRadius * 1.5f);

            // The cell is parented under this generator's transform and initialized before its
            // prop spawn positions are set up.
            HexCell cell = Instantiate(cellPrefab, transform);
            cell.Intitialize(cellData, position);
            cell.InitPropSpawnPositions();

            return cell;
        }
        /// <summary>
        /// Only slots reduced to exactly one module receive a biome mapping. Any other slot marks
        /// its cell Undefined for both biome fields and leaves its feature, blocker and elevation
        /// untouched.
        /// </summary>
        public override HexCell[] SetBiomes(HexCell[] cells)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                List<Module> modules = slots[i].GetPossibleModulesList();
                if (modules.Count == 1)
                {
                    // Set biome
                    BiomeInfo biomeInfo = biomeInfos.GetBiomeInfo(modules[0].biome);
                    HexCellBiome biome = HexCellBiome.Undefined;
                    HexCellFeature feature = HexCellFeature.None;
                    HexCellFeature blocker = HexCellFeature.None;
                    int elevation = 1;
                    // A biome without a case here keeps Undefined, no feature or blocker, and
                    // elevation 1. Ocean and Shoal2 are the only cases set to elevation 0.
                    switch (biomeInfo.biome)
                    {
                        case Biome.ArcticSnowForest:
                            biome = HexCellBiome.SnowSand;
                            elevation = Helper.RandomRange(1, 3);
                            break;

                        case Biome.Beach:
                            biome = HexCellBiome.Sand;
                            elevation = 1;
                            break;

                        case Biome.GrassForest:
                            biome = HexCellBiome.Grassland;
                            elevation = Helper.RandomRange(2, 4);
                            break;

                        case Biome.GrassForestWithFarms:
                            biome = HexCellBiome.Grassland;
                            blocker = HexCellFeature.Farmland;
                            elevation = Helper.RandomRange(3, 4);
                            break;

                        case Biome.Ocean:
                            biome = HexCellBiome.Ocean;
                            blocker = HexCellFeature.GoldShoal;
                            elevation = 0;
                            break;

                        case Biome.Sakura:
                            biome = HexCellBiome.SnowSand;
                            feature = HexCellFeature.ShrinePurple;
                            elevation = Helper.RandomRange(1, 3);
                            break;

                        case Biome.Shoal2:
                            biome = HexCellBiome.Ocean;
                            blocker = HexCellFeature.GoldShoal2;
                            elevation = 0;
                            break;
                    }

                    cells[i].SetBiome(biome);
                    cells[i].SetCurrentBiome(biome);
                    cells[i].SetFeature(feature);
                    cells[i].SetBlocker(blocker);
                    cells[i].SetElevation(elevation);
                }
                else
                {
                    cells[i].SetBiome(HexCellBiome.Undefined);
                    cells[i].SetCurrentBiome(HexCellBiome.Undefined);
                }
            }

            return cells;
        }
        /// <summary>
        /// Returns the cells unchanged; no features are applied at this stage.
        /// </summary>
        public override HexCell[] SetFeatures(HexCell[] cells)
        {
            return cells;
        }
        #endregion
    }
}
