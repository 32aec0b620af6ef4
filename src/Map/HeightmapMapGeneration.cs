/*
 * Builds a hex grid whose cell heights come from a heightmap texture and whose land is cut out by
 * a mask texture, then assigns biomes and scattered features. CreateMap fills the heightMap and
 * islandMaskMap fields from seeded Perlin noise and radial gradients when they are null, and
 * CreateCells walks the grid row by row, reading both textures through CreateCellData and linking
 * each new cell to cells already made. SetBiomes runs a water pass that labels clusters Lake or
 * Sea, then a land pass that reads those labels to place Coast; SetFeatures reads the current
 * biomes that leaves, so SetBiomes comes first. The textures stay in fields and are reused by
 * later CreateMap calls until DestroyMap clears them.
 */
using System.Collections.Generic;
using UnityEngine;
using TerraScape.Configs;
using TerraScape.Utilities;
using TerraScape.Gameplay;
using System;

namespace TerraScape.Map
{
    public class HeightmapMapGeneration : MapGeneration
    {
        #region Map Generation Variables
        [Header("Height Map Generation")]
        [Space(20)]
        [SerializeField] private Texture2D noiseSource = null;
        [SerializeField] private float noiseMapScale = 1f; //Only want to scale the perlin map 
        [SerializeField] private float heightMapScale = 1f;
        /// <summary>
        /// Multiplies the heightmap's red value before truncation; with 5, a red value of 0.6 gives
        /// elevation 3 before the offset.
        /// </summary>
        [SerializeField] private float elevationScale = 5f;
        /// <summary>
        /// When null, CreateMap generates a noise heightmap; an assigned texture is sampled as is,
        /// with its red channel as height.
        /// </summary>
        public Texture2D heightMap = null;
        /// <summary>
        /// Any cell whose pixel here has red below 1 becomes a ghost Mask cell.
        /// </summary>
        public Texture2D islandMaskMap = null;
        /// <summary>
        /// Number of Sea neighbours an elevation-1 grassland cell needs to turn into Coast.
        /// </summary>
        [SerializeField] private int minSeaTilesForCoast = 2;
        /// <summary>
        /// Replaced by mapData.elevationOffset on every CreateMap call, then added to each computed
        /// elevation.
        /// </summary>
        [SerializeField] private int heightMapElevationOffset = 0;
        [SerializeField] private Texture2D landscapeMap = null;
        [SerializeField] private Texture2D shapeMap = null;
        [SerializeField] private Texture2D gradientMap = null;
        [SerializeField] private Texture2D maskMap = null;
        #endregion

        /// <summary>
        /// Generates the map by creating Cells, assigning biomes, and features accordingly to the Map Data
        /// </summary>
        public override HexCell[] CreateMap(MapData mapData, int hashedSeed, HexCell cellPrefab, Action<int, int, int, HexCell> onCellCreated, Action<HexCell[]> onMapCreated)
        {
            InitializeMap(mapData, hashedSeed);
            heightMapElevationOffset = mapData.elevationOffset;

            //INIT
            riverCount = 3;
            minRiverLength = 4;
            maxRiverLength = 16;
            maxLakeSize = 12;
            // The hard-coded defaults above apply only when mapInfo is null; otherwise all four
            // come from the map generation configs.
            if (mapInfo != null)
            {
                riverCount = mapInfo.mapGenConfigs.maxNumberOfRivers;
                minRiverLength = mapInfo.mapGenConfigs.minRiverLength;
                maxRiverLength = mapInfo.mapGenConfigs.maxRiverLength;
                maxLakeSize = mapInfo.mapGenConfigs.maxLakeSize;
            }


            int chunkCount = chunkInfo.chunkCount;
            HexMetrics.noiseSource = noiseSource;
            if (heightMap == null)
            {
                Debug.Log("Generate without Hightmap...");
                // Four cells per chunk on each side, so 5 chunks give a 20 by 20 texture; the mask
                // and CreateCells use the same size, one pixel per cell.
                int width = chunkCount * 4;
                int height = chunkCount * 4;
                heightMap = new Texture2D(width, height);
                heightMap.filterMode = FilterMode.Point;
                heightMap.wrapMode = TextureWrapMode.Clamp;
                heightMap.name = "Perlin Noise Heightmap";
                heightMap.SetPixels(CalculateNoise(width, height, hashedSeed, noiseMapScale, heightMapScale, mapData.landscape, mapData.normalizedCurveOffset));
                heightMap.Apply();
            }

            if (islandMaskMap == null)
            {
                int width = chunkCount * 4;
                int height = chunkCount * 4;
                islandMaskMap = new Texture2D(width, height);
                islandMaskMap.filterMode = FilterMode.Point;
                islandMaskMap.wrapMode = TextureWrapMode.Clamp;
                islandMaskMap.name = "Map Mask";
                islandMaskMap = CreateMaskMap(width, height, hashedSeed, mapShapeConfig, mapData.normalizedCurveOffset);
                islandMaskMap.Apply();
            }

            // CreateCells samples both heightMap and islandMaskMap, so it has to follow the two
            // blocks that fill them.
            HexCell[] cells = CreateCells(cellPrefab, chunkCount, onCellCreated);
            onMapCreated?.Invoke(cells);
            return cells;
        }

        public override void DestroyMap()
        {
            base.DestroyMap();

            heightMap = null;
            islandMaskMap = null;
            gradientMap = null;
            shapeMap = null;
            maskMap = null;
        }

        public HexCell[] CreateCells(HexCell cellPrefab, int chunkCount, Action<int, int, int, HexCell> onCellCreated)
        {
            // Cells are stored row-major at index z * width + x, and each one is linked only to
            // cells already created: its west cell and the one or two cells in the row below.
            int width = chunkCount * 4;
            int height = chunkCount * 4;
            HexCell[] hexCells = new HexCell[width * height];
            int count = 0;
            for (int z = 0; z < height; z++)
            {
                for (int x = 0; x < width; x++)
                {
                    HexCellData cellData = CreateCellData(chunkCount, heightMap, x, z, heightMapElevationOffset);

                    HexCell hexCell = CreateCell(cellPrefab, cellData, x, z);

                    if (x > 0)
                    {
                        hexCell.SetNeighbor(HexDirection.W, hexCells[count - 1]);
                    }

                    if (z > 0)
                    {
                        // Even rows see x-1 and x below, odd rows x and x+1: with width 8, cell
                        // (3,2) at index 19 gets W 18, SE 11 and SW 10, while cell (3,1) at index
                        // 11 gets W 10, SW 3 and SE 4.
                        if ((z & 1) == 0)
                        {
                            hexCell.SetNeighbor(HexDirection.SE, hexCells[count - width]);
                            // The first cell of an even row has no cell to its lower left.
                            if (x > 0)
                            {
                                hexCell.SetNeighbor(HexDirection.SW, hexCells[count - width - 1]);
                            }
                        }
                        else
                        {
                            hexCell.SetNeighbor(HexDirection.SW, hexCells[count - width]);
                            // The last cell of an odd row has no cell to its lower right.
                            if (x < width - 1)
                            {
                                hexCell.SetNeighbor(HexDirection.SE, hexCells[count - width + 1]);
                            }
                        }
                    }
                    // The callback fires before the cell is stored in hexCells.
                    onCellCreated?.Invoke(chunkCount, x, z, hexCell);
                    hexCells[count] = hexCell;
                    count++;
                }
            }
            return hexCells;
        }

        private HexCellData CreateCellData(int chunkCount, Texture2D heightMap, int x, int z, int elevationOffset = 0)
        {
            HexCoordinates coordinates = HexCoordinates.FromOffsetCoordinates(x, z);

            // Elevation stays 1 for mask cells and for shapes at or above UNSHAPED.
            int elevation = 1;
            HexCellBiome biome = HexCellBiome.Undefined;

            bool isMaskCell = false;

            // r is derived from the cube coordinates; a cell whose Z or r is below 1 or at size-1
            // or more lies in the outer ring and is masked along with any mask pixel below full
            // red.
            int r = (coordinates.X - coordinates.Y) / 2;
            if (islandMaskMap.GetPixel(x, z).r < 1
                || coordinates.Z >= (chunkCount * 4) - 1 || r >= (chunkCount * 4) - 1
                || coordinates.Z < 1 || r < 1)
            {
                isMaskCell = true;
                biome = HexCellBiome.Mask;
            }

            if (mapShapeConfig.mapShape < MapShape.UNSHAPED
                && !isMaskCell)
            {
                int q = coordinates.Z;
                r = (coordinates.X - coordinates.Y) / 2;
                // Samples the heightmap at (q, r), multiplies by elevationScale, truncates and
                // adds the offset: red 0.6, scale 5 and offset 0 give 3.
                elevation = (int)(GetElevationAtHeightmapCoordiantes(q, r, heightMap) * elevationScale) + elevationOffset;
            }

            HexCellData cellData = new HexCellData
            {
                coordinates = coordinates,
                elevation = elevation,
                isGhostCell = isMaskCell,
                biome = biome,
                currentBiome = biome,
            };
            return cellData;
        }

        private HexCell CreateCell(HexCell cellPrefab, HexCellData cellData, int x, int z)
        {
            Vector3 position;
            // z / 2 is integer division, so odd rows shift half a cell: z 3 gives x + 1.5 - 1 = x
            // + 0.5, while z 2 gives x + 1 - 1 = x.
            position.x = (x + z * 0.5f - z / 2) * (HexMetrics.innerRadius * 2f);
            position.y = 0;
            // Rows sit 1.5 outer radii apart.
            position.z = z * (HexMetrics.outerRadius * 1.5f);

            // Each cell is parented under this generator's transform.
            HexCell hexCell = Instantiate(cellPrefab, transform);

            hexCell.Intitialize(cellData, position);

            hexCell.InitPropSpawnPositions();

            return hexCell;
        }

        #region Setting Biomes
        /// <summary>
        /// Depth-first flood fill across neighbours that are underwater or have Water as current
        /// biome. checkedCells stops revisits, every reached cell is added to the set passed down,
        /// and each neighbour's result is unioned into the visiting cell's own waterCluster; a cell
        /// already checked returns the passed set untouched.
        /// </summary>
        private HashSet<HexCell> GetWaterCluster(HexCell cell, List<HexCell> checkedCells, HashSet<HexCell> waterCluster)
        {
            if (!checkedCells.Contains(cell))
            {
                checkedCells.Add(cell);
                waterCluster.Add(cell);
                foreach (HexCell neighbor in cell.neighbors)
                {
                    if (neighbor != null && (neighbor.IsUnderwater || neighbor.CurrentBiome == HexCellBiome.Water))
                    {
                        cell.waterCluster.UnionWith(GetWaterCluster(neighbor, checkedCells, waterCluster));
                    }
                }
                return cell.waterCluster;
            }
            return waterCluster;
        }

        public override HexCell[] SetBiomes(HexCell[] cells)
        {
            cells = SetWaterBiomes(cells);
            cells = SetLandBiomes(cells);
            return cells;
        }

        private HexCell[] SetWaterBiomes(HexCell[] cells)
        {
            List<HashSet<HexCell>> waterClusters = new List<HashSet<HexCell>>();
            for (int i = 0; i < cells.Length; i++)
            {
                HexCell cell = cells[i];

                if (cell != null)
                {
                    //WaterClusters
                    if (cell.IsUnderwater || cell.CurrentBiome == HexCellBiome.Water)
                    {
                        // A water cell found in a known cluster just takes that set; otherwise a
                        // flood fill from it starts a new cluster built on the cell's own
                        // waterCluster set.
                        bool isNewCluster = true;
                        foreach (HashSet<HexCell> cluster in waterClusters)
                        {
                            if (cluster.Contains(cell))
                            {
                                cell.waterCluster = cluster;
                                isNewCluster = false;
                                break;
                            }
                        }
                        if (isNewCluster)
                        {
                            cell.waterCluster = GetWaterCluster(cell, new List<HexCell>(), cell.waterCluster);
                            waterClusters.Add(cell.waterCluster);
                        }
                    }
                }
            }


            foreach (HashSet<HexCell> cluster in waterClusters)
            {
                foreach (HexCell waterCell in cluster)
                {
                    // Cluster size picks the blocker: with maxLakeSize 12, a 12-cell body becomes
                    // Lake and a 13-cell one Sea.
                    waterCell.SetBlocker(waterCell.waterCluster.Count <= maxLakeSize ? HexCellFeature.Lake : HexCellFeature.Sea);
                    foreach (HexCell neighbor in waterCell.neighbors)
                    {
                        // Underwater ghost neighbours get the same blocker as the water body they
                        // touch.
                        if (neighbor != null && neighbor.IsGhostCell && neighbor.IsUnderwater)
                        {
                            neighbor.SetBlocker(waterCell.waterCluster.Count <= maxLakeSize ? HexCellFeature.Lake : HexCellFeature.Sea);
                        }
                    }
                }
            }


            return cells;
        }

        private HexCell[] SetLandBiomes(HexCell[] cells)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                HexCell cell = cells[i];

                // River cells keep River; every other cell is recomputed from water state and
                // elevation.
                HexCellBiome biome = cell.OriginalBiome;
                if (biome != HexCellBiome.River)
                {
                    // Land space - Default Biome is Grassland
                    if (cell.IsUnderwater)
                    {
                        biome = HexCellBiome.Water;
                    }
                    else
                    {
                        biome = HexCellBiome.Grassland;
                    }

                    // Create Coast at Land Positions neighboring Sea
                    if (biome == HexCellBiome.Grassland && cell.Elevation == 1)
                    {
                        int waterNeigborCount = 0;
                        foreach (HexCell neighbor in cell.neighbors)
                        {
                            if (neighbor != null && neighbor.IsUnderwater && neighbor.BlockerType == HexCellFeature.Sea)
                            {
                                waterNeigborCount++;
                            }
                        }

                        if (waterNeigborCount >= minSeaTilesForCoast)
                        {
                            biome = HexCellBiome.Coast;
                        }
                    }

                    // Create Snow based on Max Height
                    if (cell.Elevation >= 4)
                    {
                        biome = HexCellBiome.Snow;
                    }
                }
                // Each cell records the biome, but a ghost cell updates its current biome only
                // when IsHalfOrThirdCell is true.
                cell.SetBiome(biome);
                if (!cell.IsGhostCell || cell.IsHalfOrThirdCell)
                {
                    cell.SetCurrentBiome(biome);
                }
            }
            return cells;
        }

        public override HexCell[] SetFeatures(HexCell[] cells)
        {
            // Only non-ghost cells of shapes below UNSHAPED change; each keeps its feature and
            // blocker unless a branch replaces them. The branches are tested in order and exclude
            // each other, so a land cell at elevation 5 or more without a river takes the mountain
            // branch and never gets snow features, even when the mountain is refused.
            for (int i = 0; i < cells.Length; i++)
            {
                HexCell cell = cells[i];

                HexCellFeature featureType = cell.FeatureType;
                HexCellFeature blockerType = cell.BlockerType;

                if (mapShapeConfig.mapShape < MapShape.UNSHAPED && !cell.IsGhostCell)
                {
                    var mapFeatures = Configurations._configs.mapFeatures;

                    // Sea: IceBerg
                    if (cell.IsUnderwater)
                    {
                        // Cells with a river get no iceberg.
                        if (!cell.HasRiver && Helper.ChanceNormalizedToBool(mapInfo.GetFeatureSpawnChanceByType(HexCellFeature.IceBerg)))
                        {
                            featureType = HexCellFeature.IceBerg;
                        }
                    }
                    // Land Spawns
                    // Mountains
                    else if (cell.Elevation >= 5 && !cell.HasRiver)
                    {
                        // Test for blocker neighboring mountains to limit the amount of Mountains visually
                        if (cell.GetNeighborWithBlockers(HexCellFeature.Mountain).Count < maxMountainNeighborCount)
                        {
                            // Cells are handled in array order and SetBlocker runs at once, so
                            // mountains placed on earlier cells count against later neighbours.
                            blockerType = HexCellFeature.Mountain;
                        }
                    }
                    // Grassland Spawns
                    else if (cell.CurrentBiome == HexCellBiome.Grassland)
                    {
                        // Tree
                        if (Helper.ChanceNormalizedToBool(mapInfo.GetFeatureSpawnChanceByType(HexCellFeature.Tree)))
                        {
                            featureType = HexCellFeature.Tree;
                        }
                        // Monument
                        if (Helper.ChanceNormalizedToBool(mapInfo.GetFeatureSpawnChanceByType(HexCellFeature.Monument)))
                        {
                            if (cell.BlockerType == HexCellFeature.None)
                            {
                                // Rolled after the tree, so a successful monument roll replaces a
                                // tree on the same cell.
                                featureType = HexCellFeature.Monument;
                            }
                        }
                    }
                    // Snows Spawns
                    else if (cell.CurrentBiome == HexCellBiome.Snow)
                    {
                        if (cell.BlockerType == HexCellFeature.None)
                        {
                            bool iceTowerSpawnable = false;
                            bool crossSpawnable = false;

                            // IceTower
                            if (Helper.ChanceNormalizedToBool(mapInfo.GetFeatureSpawnChanceByType(HexCellFeature.IceTower)))
                            {
                                iceTowerSpawnable = true;
                            }
                            // Cross
                            if (Helper.ChanceNormalizedToBool(mapInfo.GetFeatureSpawnChanceByType(HexCellFeature.Cross)))
                            {
                                crossSpawnable = true;
                            }

                            // If both options are true, randomize after evenly distributed chance
                            if (iceTowerSpawnable && crossSpawnable)
                            {
                                // When both rolls succeed a fair coin picks one, so one of
                                // IceTower or Cross is placed.
                                iceTowerSpawnable = Helper.ChanceNormalizedToBool(0.5f);
                                crossSpawnable = !iceTowerSpawnable;
                            }

                            if (iceTowerSpawnable)
                            {
                                featureType = HexCellFeature.IceTower;
                            }
                            else if (crossSpawnable)
                            {
                                featureType = HexCellFeature.Cross;
                            }
                        }
                    }
                    // Both values are written back even when unchanged.
                    cell.SetFeature(featureType);
                    cell.SetBlocker(blockerType);
                }
            }
            return cells;
        }
        #endregion

        public Texture2D CreateMaskMap(int width, int height, int seed, MapShapeConfigurations mapShapeConfig, Vector2 normalizedCurveOffset)
        {
            // NONE returns a new texture without writing pixels and UNSHAPED sets every pixel to
            // 1. Other shapes multiply a smoothstepped radial gradient by a Perlin land mask, may
            // add a second gradient for a central landmass, and reduce the result to binary with
            // maskThreshold; CreateCellData then keeps as regular cells only pixels at full red.
            float[,] treshholdMap = new float[width, height];

            // No Masking
            if (mapShapeConfig.mapShape == MapShape.NONE)
            {
                maskMap = new Texture2D(width, height);
                return maskMap;
            }
            else if (mapShapeConfig.mapShape == MapShape.UNSHAPED)
            {
                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                    {
                        treshholdMap[i, j] = 1;
                    }
                }
            }
            else
            {
                //Create radial gradient (black edges, 1 every way in)
                float[,] gradientMap = CreateGradientMap(width, height, mapShapeConfig.edge0, mapShapeConfig.edge1);
                // The intermediate gradient and shape maps are kept as textures in fields, which
                // DestroyMap clears.
                this.gradientMap = gradientMap.ArrayToImage();
                this.gradientMap.Apply();

                //Create the Perlin Noise version map
                float[,] shapeMap = CreateShapeMap(width, height, seed, mapShapeConfig);
                this.shapeMap = shapeMap.ArrayToImage();
                this.shapeMap.Apply();

                treshholdMap = gradientMap.MultiplyMaps(shapeMap);

                //Middle Landmass versus Archipilago
                if (mapShapeConfig.addMiddleLandmass)
                {
                    // The second gradient lowers edge0 by 0.1 and edge1 by 0.3 and is added rather
                    // than multiplied, so it contributes regardless of the Perlin shape.
                    treshholdMap = treshholdMap.AddMap(CreateGradientMap(width, height, mapShapeConfig.edge0 - 0.1f, mapShapeConfig.edge1 - 0.3f));
                }
                treshholdMap = treshholdMap.ConvertArrayToBinary(mapShapeConfig.maskThreshold);
            }

            maskMap = treshholdMap.ArrayToImage();
            return maskMap;
        }

        private float[,] CreateShapeMap(int width, int height, int seed, MapShapeConfigurations mapShapeConfig)
        {
            // Each pixel is 1 where IsLandInPerlinShape accepts it and 0 otherwise; shapes not
            // below UNSHAPED skip the test and count as land. Column j and row i are rescaled from
            // 0..width and 0..height to -1..1 before sampling.
            float[,] map = new float[width, height];

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    float value = 0;

                    bool isLand = true;

                    if (mapShapeConfig.mapShape < MapShape.UNSHAPED)
                    {
                        isLand = IsLandInPerlinShape(new Vector2(
                            HexMetrics.RescaleValue(j, 0, width, -1, 1),
                            HexMetrics.RescaleValue(i, 0, height, -1, 1)),
                        seed,
                        mapShapeConfig
                        );
                    }

                    if (isLand)
                    {
                        value = 1;
                    }

                    map[j, i] = value;
                }
            }
            return map;
        }

        private float[,] CreateGradientMap(int width, int height, float edge0, float edge1)
        {
            float[,] gradientTreshholdMap = new float[width, height];
            float[,] radialGradientMap = CreateRadialGradient(width, height);

            //Rescale with Smoothstep
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    // Each normalized radial distance is passed through HexMetrics.Smoothstep with
                    // edge0 and edge1.
                    gradientTreshholdMap[j, i] = HexMetrics.Smoothstep(edge0, edge1, radialGradientMap[j, i]);
                }
            }

            return gradientTreshholdMap;
        }

        private bool IsLandInPerlinShape(Vector2 position, int seed, MapShapeConfigurations mapShapeConfig)
        {
            // Perlin is sampled at the position shifted by perlinOffset and by the seed times 1e-8
            // (seed 123456789 adds about 1.23), then scaled. The threshold grows with squared
            // distance from the centre: perlinThreshold T at (0,0) becomes 3T at corner (1,1), so
            // land thins toward the edges.
            return Mathf.PerlinNoise((position.x + mapShapeConfig.perlinOffset + (seed * Mathf.Pow(10, -8))) * mapShapeConfig.perlinScale, (position.y + mapShapeConfig.perlinOffset + (seed * Mathf.Pow(10, -8))) * mapShapeConfig.perlinScale) >
                (mapShapeConfig.perlinThreshold + (mapShapeConfig.perlinThreshold * position.sqrMagnitude));
        }

        private Color[] CalculateNoise(int width, int height, int seed, float scale, float heightScale, LandscapeType type, Vector2 normalizedCurveOffset, bool binary = false)
        {
            Color[] map = new Color[width * height];

            var intSeed = Mathf.Abs(seed).ToString();

            // The absolute seed's decimal digits are split in half into two noise offsets: seed
            // -123456 gives 123 and 456, and with an odd count the last digit is dropped, so 12345
            // gives 12 and 34.
            float offsetX = float.Parse(intSeed.Substring(0, intSeed.Length / 2));
            float offsetY = float.Parse(intSeed.Substring(intSeed.Length / 2, intSeed.Length / 2));

            AnimationCurve heightCurve = Configurations._configs.mapShapes.GetLandscapeConfigurationsByLandscapeType(type).Value.curve;

            float[,] gradientMap = CreateRadialGradient(width, height, normalizedCurveOffset);
            float[,] landscapeMap = new float[width, height];

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    float sampleX = (float)j / (float)width * scale;
                    float sampleY = (float)i / (float)height * scale;

                    float perlinX = offsetX + sampleX;
                    float perlinY = offsetY + sampleY;

                    // Noise times heightScale is then scaled by the landscape curve evaluated at
                    // the shifted radial distance, so height follows distance from the offset
                    // centre.
                    float pixelValue = Mathf.Clamp(Mathf.PerlinNoise(perlinX, perlinY), 0f, 1f) * heightScale;

                    float curveValue = heightCurve.Evaluate(gradientMap[j, i]);
                    landscapeMap[j, i] = curveValue;

                    pixelValue = curveValue * pixelValue;
                    if (binary)
                    {
                        // The binary variant keeps only values above 0.01 as 1; the call in
                        // CreateMap leaves binary false.
                        pixelValue = pixelValue > 0.01f ? 1 : 0;
                    }
                    else
                    {
                        // Truncation quantises to steps of 0.2: 0.67 gives (int)3.35 = 3, so 0.6,
                        // which CreateCellData turns into elevation 3 with scale 5.
                        pixelValue = (int)(pixelValue * 5f) * 0.2f; //Normalize
                    }

                    // Index i * width + j is the row-major order SetPixels expects, so j is the
                    // pixel column.
                    map[i * width + j] = new Color(pixelValue, pixelValue, pixelValue);
                }
            }
            // The curve values alone are also kept as a texture in the landscapeMap field.
            this.landscapeMap = landscapeMap.ArrayToImage();
            this.landscapeMap.Apply();

            return map;
        }

        private float GetElevationAtHeightmapCoordiantes(int xCoord, int yCoord, Texture2D heightmap)
        {
            // Samples the heightMap field at pixel (yCoord, xCoord), so the second argument picks
            // the column, and returns only the red channel.
            Color heightValue = heightMap.GetPixel(yCoord,xCoord);
            return heightValue.r;
        }

        /// <summary>
        /// Create a gradient. 0 At Center and maximum at the Edges
        /// </summary>
        private float[,] CreateRadialGradient(int width, int height)
        {
            // Same as the offset overload with no shift.
            return CreateRadialGradient(width, height, Vector2.zero);
        }
        /// <summary>
        /// Create a gradient. 0 At Center and maximum at the Edges
        /// </summary>
        private float[,] CreateRadialGradient(int width, int height, Vector2 offset)
        {
            float[,] resultTreshholdMap = new float[width, height];
            // Distances from the integer centre are divided by the largest one found, so values
            // run from 0 at the centre to 1 at the farthest pixel: in a 20 by 20 map, (0,0) is
            // sqrt(200), about 14.14, away and becomes 1, while (10,0) becomes about 0.71.
            Vector2 middlePoint = new Vector2(width / 2, height / 2);
            float greatestDistance = 0f;

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    resultTreshholdMap[j, i] = Mathf.Sqrt(Mathf.Abs(Mathf.Pow(j -middlePoint.x,2)) + Mathf.Abs(Mathf.Pow(i - middlePoint.y, 2)));
                    if (greatestDistance < resultTreshholdMap[j,i])
                    {
                        greatestDistance = resultTreshholdMap[j, i];
                    }
                }
            }

            //Normalize
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    resultTreshholdMap[j, i] = resultTreshholdMap[j, i] / greatestDistance;
                }
            }

            if (offset != Vector2.zero)
            {
                float[,] offsetMap = new float[width, height];
                // A nonzero offset moves the whole map by half its size times offset, wrapping at
                // the edges: with width 20 and offset.x 0.5 each value moves 5 pixels right, and
                // column 15 lands on column 0.
                Vector2Int offsetInInt = new Vector2Int((int)((width / 2) * offset.x), (int)((height / 2) * offset.y));

                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        int u = (width + (j + offsetInInt.x)) % width;
                        int v = (height + (i + offsetInInt.y)) % height;
                        offsetMap[u, v] = resultTreshholdMap[j, i];
                    }
                }
                return offsetMap;
            }
            return resultTreshholdMap;
        }
    }
}
