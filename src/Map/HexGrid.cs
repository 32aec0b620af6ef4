/*
 * Builds and maintains a hexagonal map made of chunks of 4 by 4 cells. InitializeMap writes any
 * inspector overrides into the MapData, tears down the old map and calls CreateMap. CreateMap
 * resolves the size and shape configs, seeds Random from a stable hash of the seed string, and
 * hands cell creation to mapGeneration, which places each new cell into its chunk. Once the
 * generator reports the finished cell array, the LateStart coroutine generates the terrain or
 * takes it from saved cell data, then spawns rivers, edge transitions, border cliffs, props and
 * ridges, yielding frames between stages. The elevation, feature, transition and prop stages each
 * re-seed Random with the same hash, and the public Repaint and Remove methods rebuild single
 * cells after later edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Map.Editor;
using TerraScape.Utilities;
using MyBox;
using UnityEngine;
using Helper = TerraScape.Utilities.Helper;
using Random = UnityEngine.Random;
using TerraScape.UI;
using Debug = UnityEngine.Debug;

namespace TerraScape.Map
{
	
	public class HexGrid : GizmoUtility
	{
		/// <summary>
		/// Holds the MapData last passed to InitializeMap, including any overrides written into it
		/// there.
		/// </summary>
		[SerializeField][ReadOnly] private MapData mapData;
		
		[SerializeField]
		private string defaultSeed = "42";

		[SerializeField] 
		private MapSize defaultMapSize = MapSize.Medium;
		
		[SerializeField] 
		protected LandscapeType defaultLandscapeType = LandscapeType.MixedLandscape;
		
		[SerializeField] 
		private MapGeneration mapGeneration;
		
		[SerializeField] protected HexCell cellPrefab;

		/// <summary>
		/// Read by UpdateRiverAsset: a river cell gets one of the delta decals only when the next
		/// cell ends the river and that cell's waterCluster has at least this many entries.
		/// </summary>
		[SerializeField] 
		private int minWaterClusterSizeForDelta = 4;
		
		[SerializeField]
		private HexGridChunk chunkPrefab;
		
		[SerializeField]
		public HexMapEditor hexMapEditor;
		
		/// <summary>
		/// Set in CreateMap from the chunkCount of the size config. The Z count gets the same
		/// value, so the grid is always square in chunks, and the initial 4 and 3 are replaced
		/// before any chunk is built.
		/// </summary>
		public int chunkCountX 
		{ 
			get => _chunkCountX;
			private set => _chunkCountX = value;
		}
		
		public int chunkCountZ
		{ 
			get => _chunkCountZ;
			private set => _chunkCountZ = value;
		}
		
		[SerializeField]
		private bool createMapOnStart;
		
		/// <summary>
		/// These override flags are applied in InitializeMap before the data is stored with
		/// SetCurrentMapData, so the stored MapData carries the overridden values.
		/// </summary>
		[SerializeField]
		public bool overrideWithDefaultSeed;
		
		[SerializeField]
		public bool overrideWithDefaultMapSize;
		
		[SerializeField]
		public bool overrideWithDefaultMapShape;
		
		[SerializeField]
		private MapShape defaultMapShape;
		
		[SerializeField]
		public bool overrideWithDefaultLandscape;

		/// <summary>
		/// Percent chances that SpawnForest uses only when there is no map info or loaded data, or
		/// when the current game mode is Challenge. Otherwise it reads the map's generation config
		/// instead.
		/// </summary>
		[SerializeField][Range(0,100)]
		public float defaultMixedForestChance = 40;

		[SerializeField][Range(0, 100)] 
		public float defaultBroadleafForestChance = 40;

		[Header("Extra Map Settings")]
		[Space(10)]
		[Header("Map Mesh Generation")]
		[Space(5)]
		public bool generateConnections = true;

		[ConditionalField(nameof(generateConnections), false)]
		public bool generateTerraces = true;

		[ConditionalField(nameof(generateConnections), false)]
		public bool generateCliffs = true;

		[ConditionalField(nameof(generateConnections), false)]
		public bool generateFlats = true;

		[ConditionalField(nameof(generateConnections), false)]
		public bool generateSlopes = true;

		[ConditionalField(nameof(generateConnections), false)]
		public bool generateCorners = true;

		[Space(5)]
		public bool generateRivers=true;

		public bool generateWater = true;

		public bool generateShores = true;

		public bool generateEstuaries = true;
		
		/// <summary>
		/// Cell counts per axis, each equal to the chunk count times 4. For example, 5 chunks per
		/// side give 20 by 20 cells. Both GetCell overloads use these counts for their index math.
		/// </summary>
		int cellCountX, cellCountZ;

		private int _chunkCountX = 4, _chunkCountZ = 3;

		HexGridChunk[] chunks;

		/// <summary>
		/// Rivers rebuilt from saved cell data in OverrideDefinedCells. The Rivers property appends
		/// them to the generated rivers, and DestroyMap clears them.
		/// </summary>
		private List<List<HexCell>> additionalRivers = new List<List<HexCell>>();

		[SerializeField] private bool spawnPropsAndFeatures = true;
		
		[Header("Map Assets")]
		[Space(5)] 
		[SerializeField] private bool spawnCliffAssets;
		
		[SerializeField] private bool spawnBorder;
		
		[SerializeField] private bool spawnMountainRidges = true;

		public HexGridChunk[] GetHexGridChunks => chunks;

		/// <summary>
		/// Filled by the generator's completion callback. GetCell reads it row by row, at index x +
		/// z * cellCountX.
		/// </summary>
		public HexCell[] cells {get; private set; }

		private TerraScape.Configs.Map currentMapInfo;
		
		private MapChunkSize currentChunkInfo;
		
		public MapShapeConfigurations mapShapeConfig;
		
		/// <summary>
		/// A single property block, created in InitializeMap, that SetClifftextures overwrites and
		/// applies on every call.
		/// </summary>
		private MaterialPropertyBlock biomeBlock;

		public System.Action onMapCreationCompleted;

		/// <summary>
		/// Builds a fresh outer list on each call, with the generated rivers first and then the
		/// rebuilt ones. Adding to or removing from the result leaves both sources unchanged, but
		/// the inner cell lists are the same objects.
		/// </summary>
		public List<List<HexCell>> Rivers
		{
			get
			{
				var rivers = new List<List<HexCell>>(mapGeneration.Rivers);
				rivers.AddRange(additionalRivers);
				return rivers;
			}
		}

		/// <summary>
		/// Becomes true only at the end of LateStart, just before onMapCreationCompleted fires.
		/// </summary>
		public bool mapCreationCompleted { get; private set; }
		
		private void Start () 
		{
			if (createMapOnStart)
				InitializeMap();
		}

		public void InitializeMap()
		{
			// Logs the saved map data as JSON before building from it.
			Debug.LogFormat("## MAP DATA: {0}", JsonUtility.ToJson(GameData.loadedData.mapData));
			InitializeMap(GameData.loadedData.mapData);
		}
		
		public void InitializeMap(MapData mapData)
		{
			// The map editor gets the data before the old map is destroyed. The overrides below
			// change the caller's MapData object itself.
			this.mapData = mapData;
			hexMapEditor.Initialize(this, mapData);
			
			DestroyMap();
			if (overrideWithDefaultSeed)
				mapData.seed = defaultSeed;

			if (overrideWithDefaultMapSize) 
				mapData.mapSize = defaultMapSize;

			if (overrideWithDefaultMapShape) 
				mapData.mapShape = defaultMapShape;

			if (overrideWithDefaultLandscape) 
				mapData.landscape = defaultLandscapeType;

			GameData.loadedData.SetCurrentMapData(mapData);

			biomeBlock = new MaterialPropertyBlock();
			CreateMap(mapData);
		}

		/// <summary>
		/// Destroys every chunk GameObject, empties the rebuilt rivers and lets mapGeneration tear
		/// down its own state. It does nothing to the chunks when none have been created yet.
		/// </summary>
		public void DestroyMap()
		{
			if (chunks != null)
			{
				for (int i = 0; i < chunks.Length; i++)
				{
					Destroy(chunks[i].gameObject);
				}
			}
			
			additionalRivers.Clear();
			mapGeneration.DestroyMap();
		}

		private void CreateMap (MapData mapData) 
		{
			// All three lookups are keyed by the map size and shape taken from the MapData.
			currentMapInfo = Configurations._configs.mapInfos.GetMapBySizeAndShape(mapData.mapSize, mapData.mapShape);
			currentChunkInfo = Configurations._configs.mapInfos.GetMapChunkSizesBySize(mapData.mapSize).Value;
			mapShapeConfig = Configurations._configs.mapShapes.GetMapShapeConfigurationsByMapShape(mapData.mapShape).Value;

			chunkCountX = currentChunkInfo.chunkCount;
			chunkCountZ = currentChunkInfo.chunkCount;

			// A stable hash, so the same seed string gives the same hash and the same map in every
			// run; every later stage re-seeds Random with this value.
			int hashedSeed = mapData.seed.GetStableHashCode();
			Debug.Log("MAP SEED STRING: " + mapData.seed);
			Debug.Log("MAP SEED HASH: " + hashedSeed);
			Debug.Log("MAP SIZE: " + mapData.mapSize);
			Debug.Log("MAP SHAPE: " + mapData.mapShape);
			Debug.Log("MAP LANDSCAPE: " + mapData.landscape);
			// Seeds Random before the chunks and the generator run, so cell creation follows the
			// seed too.
			Random.InitState(hashedSeed);
			
			cellCountX = chunkCountX * 4;
			cellCountZ = chunkCountZ * 4;

			CreateChunks(chunkCountX, chunkCountZ);

			// AddCellToChunk is passed as the callback for placing each new cell into its chunk.
			// The rest of the build goes on only from the completion callback, which stores the
			// cell array and starts LateStart.
			mapGeneration.CreateMap(mapData, hashedSeed, cellPrefab, AddCellToChunk, (cells) =>
			{
				this.cells = cells;
				ContinueCreateMap(mapData, hashedSeed);
			});
		}

		private void ContinueCreateMap(MapData mapData, int hashedSeed)
		{
			StartCoroutine(LateStart(mapData, hashedSeed));
		}

		/// <summary>
		/// Waits one frame, then either generates the terrain or, when the saved modified cells
		/// number exactly as many as the grid's cells, skips generation and lets the saved data
		/// define every cell. For example, 400 cells with 12 saved means full generation followed
		/// by overriding those 12.
		/// </summary>
		IEnumerator LateStart(MapData mapData, int hashedSeed)
		{
			yield return null;
			Random.InitState(hashedSeed);

			if (mapData.modifiedCellDatas.Count != cells.Length)
			{
				SetCellElevations(hashedSeed);
				
				// Rivers are generated only for shapes ordered before Island in the MapShape enum.
				if(mapShapeConfig.mapShape < MapShape.Island)
					cells = mapGeneration.CreateRivers(cells);
				
				cells = mapGeneration.SetBiomes(cells);

				SetFeatures(hashedSeed);
			}
			else
			{
				Debug.LogFormat(" MAP: ignored seed - override all cells");
			}

			// Saved cells are applied after generation so they win. ApplyCellDatas then pushes the
			// vertex color, elevation and collider of every cell, including cells that were not
			// overridden.
			OverrideDefinedCells(mapData.modifiedCellDatas);
			ApplyCellDatas();

			// Each stage is followed by a physics step, the end of a frame and a further frame.
			// This gives the loading screen time to redraw, and lets physics run before the prop
			// stage raycasts against the colliders set above.
			yield return new WaitForFixedUpdate();
			yield return new WaitForEndOfFrame();
			yield return null;
			
			LoadingScreen.UpdateProgress(LoadingScreen.ProgressDescriptionType.PlantTrees);
			SpawnRivers();
			
			yield return new WaitForFixedUpdate();
			yield return new WaitForEndOfFrame();
			yield return null;
			
			LoadingScreen.UpdateProgress(LoadingScreen.ProgressDescriptionType.PlaceSeaStar);
			SpawnTransitionsAndBoders(hashedSeed);
			
			yield return new WaitForFixedUpdate();
			yield return new WaitForEndOfFrame();
			yield return null;
			
			LoadingScreen.UpdateProgress(LoadingScreen.ProgressDescriptionType.DealCards);
			SpawnPropsAndFeatures(hashedSeed);

			yield return new WaitForFixedUpdate();
			yield return new WaitForEndOfFrame();
			yield return null;
			
			// The completion flag and event come before the camera is initialized, so listeners
			// run while the camera is still unset.
			mapCreationCompleted = true;
			onMapCreationCompleted?.Invoke();
			
			HexMapCamera._hexMapCamera.Initialize();
			
			Debug.Log("MAP: everything done.");
		}
		
		/// <summary>
		/// Fills chunks row by row, so the chunk at column x and row z sits at index x + z *
		/// chunkCountX, and its chunkNumber equals that index.
		/// </summary>
		void CreateChunks(int chunkCountX, int chunkCountZ)
		{
			chunks = new HexGridChunk[chunkCountX * chunkCountZ];
			for (int z = 0, i = 0; z < chunkCountZ; z++)
			{
				for (int x = 0; x < chunkCountX; x++)
				{
					HexGridChunk chunk = chunks[i++] = Instantiate(chunkPrefab, transform);
					chunk.chunkNumber = i - 1;
					chunk.transform.SetParent(this.transform);
				}
			}
		}
		
		/// <summary>
		/// Maps grid coordinates to a chunk and a slot inside it. For example, with chunkCount 3, x
		/// 9 and z 5 give chunk (2,1), index 2 + 1*3 = 5, and local (1,1), slot 1 + 1*4 = 5.
		/// chunkCount is used for both axes, which relies on the square grid set in CreateMap.
		/// </summary>
		void AddCellToChunk (int chunkCount, int x, int z, HexCell cell) 
		{
			int chunkX = x / 4;
			int chunkZ = z / 4;

			int chunkIndex = chunkX + chunkZ * chunkCount;
			
			HexGridChunk chunk = chunks[chunkIndex];

			int localX = x - chunkX * 4;
			int localZ = z - chunkZ * 4;

			chunk.AddCell(localX + localZ * 4, cell);
		}

		/// <summary>
		/// Visits every cell, since i and z advance together. Cliff transitions are generated for
		/// each cell, while border cliffs are generated only for ghost cells, with one call per
		/// entry in its neighbors array.
		/// </summary>
		void SpawnTransitionsAndBoders(int hashedSeed)
		{
			Random.InitState(hashedSeed);
			
			for (int z = 0, i = 0; z < cells.Length; z++)
			{
				HexCell cell = cells[i++];

				if (spawnCliffAssets)
				{
					GenerateTransitions(cell);
				}

				if (spawnBorder)
				{
					for (int pa = 0; pa < cell.neighbors.Length; pa++)
					{
						if(cell.IsGhostCell)
							GenerateBorderCliff(cell, (HexDirection)pa);
					}
				}
			}
		}

		void SetFeatures(int hashedSeed)
		{
			Random.InitState(hashedSeed);
			
			cells = mapGeneration.SetFeatures(cells);
		}

		/// <summary>
		/// Re-seeds Random so that prop, feature and ridge variants come out the same for the same
		/// seed, whatever ran before.
		/// </summary>
		void SpawnPropsAndFeatures(int hashedSeed)
		{
			Random.InitState(hashedSeed);
			
			if (spawnPropsAndFeatures)
			{
				GenerateFeaturesAndProps();
			}

			if (spawnMountainRidges)
			{
				GenerateMountainRidges();
			}
		}
		
		/// <summary>
		/// Works in three passes. First, all saved cells are written, so river links are complete
		/// before any river is traced. Next, each overridden cell that starts a river (outgoing but
		/// no incoming) is traced downstream into a new entry of additionalRivers. Last, the decals
		/// of every traced cell are rebuilt. Saved coordinates outside the grid are skipped.
		/// </summary>
		void OverrideDefinedCells(List<HexCellData> overrideCellDatas)
		{
			foreach (var data in overrideCellDatas)
			{
				var foundCell = GetCell(data.coordinates);
				if (foundCell != null)
				{
					foundCell.SetCellData(data);
				}
			}

			foreach (var data in overrideCellDatas)
			{
				var foundCell = GetCell(data.coordinates);
				if (foundCell != null 
				    && foundCell.HasOutgoingRiver && !foundCell.HasIncomingRiver)
				{
					additionalRivers.Add(GetRiverFromSpring(foundCell, new List<HexCell>()));
				}
			}

			foreach (var river in additionalRivers)
			{
				foreach (var cell in river)
				{
					UpdateRiverAsset(cell);
				}
			}
		}

		/// <summary>
		/// Follows OutgoingRiver from cell to neighbor, appending each cell to river, until it
		/// reaches a cell with no outgoing river. The recursion depth equals the river's length.
		/// </summary>
		List<HexCell> GetRiverFromSpring(HexCell cell, List<HexCell> river)
		{
			river.Add(cell);
				
			if (cell.HasOutgoingRiver)
			{
				var nextCell = cell.GetNeighbor(cell.OutgoingRiver);
				return GetRiverFromSpring(nextCell, river);
			}

			return river;
		} 

		/// <summary>
		/// Turns each cell's original biome into its vertex color and refreshes its elevation and
		/// collider.
		/// </summary>
		void ApplyCellDatas()
		{
			for (int i = 0; i < cells.Length; i++)
			{
				HexCell cell = cells[i];
				cell.VertexColor = MapBiomes.GetBiomeVertexColor(cell.OriginalBiome);
				cell.OnElevationUpdate();
				cell.UpdateCollider();
			}
		}
		
		/// <summary>
		/// Converts a world position to grid-local hex coordinates. Adding Z/2 undoes the row
		/// offset of the coordinates: with cellCountX 20, X -1 and Z 4 give -1 + 80 + 2 = 81, which
		/// is column 1 of row 4. Only the array bounds are checked, and anything outside them
		/// returns null.
		/// </summary>
		public HexCell GetCell (Vector3 position)
		{
			position = transform.InverseTransformPoint(position);
			HexCoordinates coordinates = HexCoordinates.FromPosition(position);
			int index = coordinates.X + coordinates.Z * cellCountX + coordinates.Z / 2;
			if (index > -1 && index < cells.Length)
				return cells[index];
			return null;
		}
		
		/// <summary>
		/// Checks the row and the column separately. For example, Z 4 with X -2 gives column 0 and
		/// a cell, while X -3 gives column -1 and null, as does any Z outside 0 to cellCountZ - 1.
		/// </summary>
		public HexCell GetCell(HexCoordinates coordinates)
		{
			int z = coordinates.Z;
			if (z < 0 || z >= cellCountZ)
			{
				return null;
			}
			
			int x = coordinates.X + z / 2;
			if (x < 0 || x >= cellCountX)
			{
				return null;
			}
			
			return cells[x + z * cellCountX];
		}
		
		/// <summary>
		/// Walks the cells in array order, so a cell sees the already adjusted elevations of the
		/// cells processed before it.
		/// </summary>
		void SetCellElevations(int hashedSeed)
		{
			Random.InitState(hashedSeed);
			
			for (int index = 0; index < cells.Length; index++)
			{
				HexCell cell = cells[index];
				
				// border cell
				int newElevation = 1;
				// A ghost cell gets elevation 1, unless more than one of its non-ghost neighbors
				// is underwater. In that case it takes the integer average of those neighbors'
				// elevations, capped at 0. For example, neighbors at 0, -1 and 2 with two
				// underwater give 1/3 = 0, so min(0, 0) = 0. The count is at least 2 on that path,
				// so the division is never by zero.
				if (cell.IsGhostCell)
				{
					int polarNeighborCount = 0, 
					    polarUnderwaterCount = 0, 
					    polarNeighborSum = 0;

					for (int i = 0; i < 6; i++)
					{
						var neighborCell = cell.GetNeighbor((HexDirection)i);
						
						if (neighborCell != null && !neighborCell.IsGhostCell)
						{
							polarNeighborCount++;
							polarNeighborSum += neighborCell.Elevation;

							if (neighborCell.IsUnderwater)
							{
								polarUnderwaterCount++;
							}
						}
					}

					newElevation = 1;
					if (polarUnderwaterCount > 1)
					{
						newElevation = Mathf.Min(polarNeighborSum / polarNeighborCount, 0);
					}
					cell.SetElevation(newElevation);
				}

				// An underwater cell sinks by one when every non-null neighbor is also underwater.
				// Ghost cells given elevation 0 or less above can take this step as well.
				if (cell.IsUnderwater)
				{
					bool neighborIsNotFlat = true;

					for (int i = 0; i < 6; i++)
					{
						if (cell.neighbors[i] != null && !cell.neighbors[i].IsUnderwater)
						{
							neighborIsNotFlat = false;
						}
					}
					
					if (neighborIsNotFlat)
					{
						cell.SetElevation(cell.Elevation - 1);
					}
				}
			}
		}

		/// <summary>
		/// Places border cliff assets around a ghost cell toward a real neighbor, choosing the
		/// layout from which of the surrounding cells are real or ghost. An L shape gets two assets
		/// between the previous and the next2 corner, a straight run gets two from the direction
		/// corner to the next2 corner, and the patterns in ShouldSpawnBorderCliff get one asset at
		/// the edge. yOffset lifts assets above the water surface, and chaos and counterOffset are
		/// 0, so the offsets built from them are zero vectors.
		/// </summary>
		void GenerateBorderCliff(HexCell cell, HexDirection direction)
		{
			float yOffset = 0.4f;
			float iOffset = -0.15f;
			float chaos = 0;
			float counterOffset = 0;

			MapTransition border1;
			MapTransition border2;
			
			Vector3 center = cell.Position;
			// 1. -> on the line of a full line corner with a full line neighbor next to it
			
			var nCell = cell.GetNeighbor(direction);
			var nCellPrev = cell.GetNeighbor(direction.Previous());
			var nCellPrev2 = cell.GetNeighbor(direction.Previous2());

			var nCellNext = cell.GetNeighbor(direction.Next());
			var nCellNext2 = cell.GetNeighbor(direction.Next2());
			
			var nCellOpposite = cell.GetNeighbor(direction.Opposite());

			if (IsNotGhostCell(nCell))
			{
				// covered regions: (solid name: neighborCell) (hole name: cornerCell)
				// {3:1,5:1,4:0,2:0} | {5:1,1:0,0:0} | {1:0,3:1}
				// create L
				if (IsNotGhostCell(nCellNext)
				    && IsNotGhostCell(nCellPrev)

				    && IsGhostCell(nCellNext2)
				    && IsGhostCell(nCellPrev2)
				   )
				{
					border1 = GetBorder(cell);
					border2 = GetBorder(cell);
					
					// prev corner start
					Vector3 montPos = (center
					                   + HexMetrics.GetFirstSolidCorner(direction.Previous()));
					
					// next2 corner end
					Vector3 valePos = (center
					                   + HexMetrics.GetFirstSolidCorner(direction.Next2()));

					// Puts the two assets at 1/8 and 7/8 of the segment. For a segment 8 units
					// long, that is 1 and 7 units from montPos.
					Vector3 plusPos = montPos + (valePos - montPos) / 8;
					Vector3 minusPos = montPos + ((valePos - montPos) / 8) * 7;

					//plus till next line   
					Vector3 offset = (HexMetrics.GetFirstSolidCorner(direction)
					                  + HexMetrics.GetFirstSolidCorner(direction.Next()))
					                 / 2 * iOffset;
					// iOffset is negative, so the flat offset moves both assets away from the edge
					// toward the neighbor, back toward the center.
					offset.y = 0;

					plusPos += offset;
					minusPos += offset;

					// If either cell is underwater, the height is the neighbor's water surface
					// plus yOffset. Otherwise it is the ghost cell's own height. Either way it is
					// capped at 2.
					var maxY = Math.Min(nCell.IsUnderwater || cell.IsUnderwater
						       ? nCell.WaterSurfaceY + yOffset
						       : cell.Position.y,
						       2); // 2 = highest mountain elevation

					plusPos.y = maxY;
					minusPos.y = maxY;

					// The rotation is 60 degrees per direction plus 120. Direction 2, for example,
					// gives 240. SpawnRandomBorderAsset turns this angle back into the direction
					// under which it records the transition type.
					SpawnRandomBorderAsset(border1, plusPos, (int)direction * 60 + 120, cell, cell);
					SpawnRandomBorderAsset(border2, minusPos, (int)direction * 60 + 120, cell, cell);
				}
				// create straight line
				else if (IsNotGhostCell(nCellNext)
				         && IsGhostCell(nCellPrev)
				         && IsGhostCell(nCellNext2)
				        )
				{
					border1 = GetBorder(cell);
					border2 = GetBorder(cell);
					
					Vector3 montPos = (center
					                   + HexMetrics.GetFirstSolidCorner(direction)); // hole/edge center

					Vector3 valePos = (center
					                   + HexMetrics.GetFirstSolidCorner(direction.Next2())); // solid/neighbor end

					Vector3 plusPos = montPos + (valePos - montPos) / 8;
					Vector3 minusPos = montPos + ((valePos - montPos) / 8) * 7;

					//plus till next line   
					Vector3 offset = (HexMetrics.GetFirstSolidCorner(direction)
					                  + HexMetrics.GetFirstSolidCorner(direction.Next2())) / 2 * counterOffset;
					offset.y = 0;

					plusPos += offset;
					minusPos += offset;

					float height = 0;

					// Unlike the L case, this height ignores whether the ghost cell itself is
					// underwater and uses the neighbor's height on land.
					height = nCell.IsUnderwater
						? nCell.WaterSurfaceY + yOffset
						: cell.GetNeighbor(direction).Position.y;
				
					height = Math.Min(height, 2); // 2 = highest mountain elevation

					plusPos.y = height;
					minusPos.y = height;

					SpawnRandomBorderAsset(border1, plusPos, (int)direction * 60 + 150, cell, cell);
					SpawnRandomBorderAsset(border2, minusPos, (int)direction * 60 + 150, cell, cell);
				}
				// create diagonal line
				else if (
					ShouldSpawnBorderCliff(cell, nCell, nCellNext, nCellNext2, nCellPrev, nCellPrev2, nCellOpposite)
				        )
				{
					border1 = GetBorder(cell);
					
					Vector3 pos = center
					              + ((HexMetrics.GetFirstSolidCorner(direction) 
					                 + HexMetrics.GetSecondSolidCorner(direction)) / 2);

					// Pushes the asset out by a further 20% of its distance from the center, from
					// the edge midpoint toward the neighbor.
					pos = pos + (pos - center) * 0.2f; // this sets the cliff out
					pos.y = Math.Min(nCell.IsUnderwater
						       ? nCell.WaterSurfaceY + yOffset
						       : cell.GetNeighbor(direction).Position.y,
						       2); // 2 = highest mountain elevation.

					Vector3 offset = (HexMetrics.GetFirstSolidCorner(direction) 
					                  + HexMetrics.GetSecondSolidCorner(direction)) / 2 * chaos;
					offset.y = 0;

					pos += offset;
					
					// The transition type is recorded on the real neighbor, while the asset is
					// parented to and listed on the ghost cell.
					SpawnRandomBorderAsset(border1, pos, (int)direction * 60 + 120, nCell, cell);
				}
			}
		}

		/// <summary>
		/// Rebuilds the decal of every cell on the generated and the rebuilt rivers. A cell on both
		/// kinds is rebuilt twice, and each rebuild destroys the decal before it.
		/// </summary>
		void SpawnRivers()
		{
			foreach (var river in Rivers)
			{
				foreach (var cell in river)
				{
					UpdateRiverAsset(cell);
				}
			}
		}

		/// <summary>
		/// Spawns each cell's blocker before its feature, then its biome props. A Mountain blocker
		/// goes through SpawnMountain and sets the cell's blocker itself.
		/// </summary>
		void GenerateFeaturesAndProps()
		{
			for (int i = 0; i < cells.Length; i++)
			{
				HexCell cell = cells[i];
				SpawnFeatureOrBlocker(cell, cell.BlockerType);
				SpawnFeatureOrBlocker(cell, cell.FeatureType);
				SpawnProp(cell, cell.OriginalBiome);
			}
		}

		/// <summary>
		/// For each mountain cell without a ridge that passes the config's chance roll, links it to
		/// a random mountain neighbor. Neighbors whose ridge already points back at this cell are
		/// dropped, so a pair is never linked twice from both sides. A cell whose neighbors are all
		/// dropped gets no ridge.
		/// </summary>
		void GenerateMountainRidges()
		{
			for (int i = 0; i < cells.Length; i++)
			{
				HexCell cell = cells[i];
				if (cell.BlockerType == HexCellFeature.Mountain)
				{
					float ridgeChance = Configurations._configs.mapTransitions
						.GetMapTransition(HexCellTransition.MountainRidge).spawnChance;

					if (!cell.HasMountainRidge && Helper.ChanceNormalizedToBool(ridgeChance))
					{
						var mountainNeighbors = cell.GetNeighborWithBlockers(HexCellFeature.Mountain);
						mountainNeighbors.RemoveAll(other => other.mountainRidgeDirection.HasValue
						                                     && other.GetNeighbor(other.mountainRidgeDirection.Value) == cell);

						if (mountainNeighbors.Count > 0)
						{
							var otherCell = mountainNeighbors[Helper.RandomRange(0, mountainNeighbors.Count)];
							SpawnMountainRidge(cell, otherCell);
						}
					}
				}
			}
		}

		/// <summary>
		/// The ridge direction is recorded before the variant lookup, so the cell counts as having
		/// a direction even when no variant is found. The ridge sits at the midpoint between the
		/// two cells, and its yaw is the direction times the whole-rotation degrees, plus either
		/// the opposite-rotation degrees or 1 on a 50% roll.
		/// </summary>
		public void SpawnMountainRidge(HexCell cell, HexCell otherCell)
		{
			cell.SetMountainRidgeDirection(cell.GetDirection(otherCell));

			var ridgeVariant = Configurations._configs.mapTransitions.GetRandomCellTransition(HexCellTransition.MountainRidge);

			if (ridgeVariant != null)
			{
				GameObject ridge = Instantiate(ridgeVariant.prefab);
				ridge.transform.parent = cell.transform;
				ridge.transform.position = cell.Position + (otherCell.Position - cell.Position) / 2;

				float rotationY = (int)cell.mountainRidgeDirection.Value * GameHelper.GetDegreeFromRotation(Rotation.whole);
				rotationY += Helper.ChancePercentageToBool(50)
					? GameHelper.GetDegreeFromRotation(Rotation.opposite)
					: 1;

				ridge.transform.Rotate(0f, rotationY, 0f);
				cell.mountainRidgeObject = ridge;
			}
		}

		/// <summary>
		/// Picks the shore cliff only when the cell is underwater, its current biome is Shore and
		/// the chance roll passes. The roll is only made once the first two tests hold, so it draws
		/// from Random only then. Every other cell gets the default border cliff.
		/// </summary>
		MapTransition GetBorder(HexCell cell)
		{
			var borderCliffChance = Configurations._configs.mapTransitions
				.GetBorderCliff(HexCellTransition.BorderCliffShore).spawnChance;
			if (cell.IsUnderwater 
			    && cell.CurrentBiome == HexCellBiome.Shore 
			    && Helper.ChanceNormalizedToBool(borderCliffChance))
			{
				//shore
				return Configurations._configs.mapTransitions.GetBorderCliff(HexCellTransition.BorderCliffShore);
			}
			else
			{
				//default
				return Configurations._configs.mapTransitions.GetBorderCliff(HexCellTransition.BorderCliff);
			}
		}

		/// <summary>
		/// Lists the layouts of previous, next and opposite neighbors that call for a single edge
		/// cliff. A null neighbor counts as neither ghost nor non-ghost, so any clause that names
		/// one is false.
		/// </summary>
		bool ShouldSpawnBorderCliff(HexCell cell, HexCell cid, HexCell nc1, HexCell nc2, HexCell pc1, HexCell pc2, HexCell opp)
		{
			return (IsGhostCell(pc1) && IsGhostCell(nc2))
		           || (IsGhostCell(nc1) && IsGhostCell(pc1))
		           || (IsNotGhostCell(pc1) && IsNotGhostCell(nc1) && IsGhostCell(nc2))
		           || (IsGhostCell(nc1) && IsNotGhostCell(nc2) && IsNotGhostCell(pc2) && IsNotGhostCell(opp))
		           || (IsGhostCell(pc1) && IsNotGhostCell(pc2) && IsNotGhostCell(nc1) && IsNotGhostCell(nc2) && IsNotGhostCell(opp))
		           || (IsNotGhostCell(pc1) && IsGhostCell(pc2) && IsNotGhostCell(nc1) && IsNotGhostCell(nc2))
				   || (IsGhostCell(pc1) && IsGhostCell(pc2) && IsNotGhostCell(nc1) && IsNotGhostCell(nc2) && IsNotGhostCell(opp))
				   || (IsNotGhostCell(pc1) && IsNotGhostCell(pc2) && IsGhostCell(nc1) && IsGhostCell(nc2) && IsNotGhostCell(opp))
				   || (IsNotGhostCell(pc1) && IsNotGhostCell(pc2) && IsNotGhostCell(nc1) && IsNotGhostCell(nc2));
		}

		/// <summary>
		/// Both tests return false for null, so a missing neighbor never counts as either kind.
		/// </summary>
		bool IsGhostCell(HexCell cell) => cell != null && cell.IsGhostCell;
		bool IsNotGhostCell(HexCell cell) => cell != null && !cell.IsGhostCell;
		
		/// <summary>
		/// Does nothing when the transition or its random variant is missing. Otherwise it tints
		/// the asset with cell's biome on both sides and parents it to parent. The asset is listed
		/// in parent.borderCliffs so that RepaintBorderCliffs can destroy it later. The type is
		/// stored on cell under the direction derived from rotationY.
		/// </summary>
		void SpawnRandomBorderAsset(MapTransition transition, Vector3 position, float rotationY, HexCell cell, HexCell parent)
		{
			if (transition != null)
			{
				var asset = transition.GetRandomVariant();

				if (asset != null)
				{
					GameObject borderCliff = Instantiate(asset.prefab);
					borderCliff.transform.position = position;
					borderCliff.transform.Rotate(0f, rotationY, 0f);
	
					SetClifftextures(borderCliff, cell.CurrentBiome, cell.CurrentBiome);
					borderCliff.transform.parent = parent.transform;
					parent.borderCliffs.Add(borderCliff);

					var direction = rotationY.GetDirectionFromRotation();
					cell.TransitionTypes[(int)direction] = transition.transition;
				}
			}
		}

		/// <summary>
		/// Handles only the first three directions of a cell. Each edge in the other three
		/// directions belongs to the neighbor on that side, whose own first three directions cover
		/// it, so every edge is processed once.
		/// </summary>
		void GenerateTransitions(HexCell cell)
		{
			int[] neighborElevations = new int[3];
			for (int index = 0; index < 3; index++)
			{
				var direction = (HexDirection)index;
				var neighbor = cell.GetNeighbor(direction);

				if (neighbor != null)
				{
					GenerateTransition(cell, direction);

					if (neighbor != null && !neighbor.IsGhostCell)
					{
						neighborElevations[index] = neighbor.Elevation;
					}
					else
					{
						neighborElevations[index] = int.MinValue;
					}
				}
			}
		}

		/// <summary>
		/// Builds the transition asset for one edge, unless both cells are ghosts. A cliff or
		/// terrace is placed on the higher cell's side at the midpoint of the edge and turned to
		/// face downhill. A flat edge always goes on this cell's side.
		/// </summary>
		void GenerateTransition(HexCell cell, HexDirection direction)
		{
			HexCell neighbor = cell.GetNeighbor(direction);

			if (cell != null && neighbor != null)
			{
				if (!cell.IsGhostCell || !neighbor.IsGhostCell)
				{
					var biome = cell.CurrentBiome;
					var nBiome = neighbor.CurrentBiome;
				
					int elevation = cell.Elevation;
					int nElevation = neighbor.Elevation;

					var edge = cell.GetEdgeType(direction);
		
					Vector3 pos;
					HexDirection transDirection;
					GameObject spawned = null;
					HexCellTransition transition = 0;
					
					if (cell.GetEdgeType(direction) == HexEdgeType.Cliff)
					{
						transition = cell.HasRiverThroughEdge(direction)
							? HexCellTransition.CliffRiver
							: HexCellTransition.Cliff;

						if (elevation > nElevation)
						{
							pos = (cell.Position
							       + (HexMetrics.GetFirstSolidCorner(direction)
							          + HexMetrics.GetSecondSolidCorner(direction))
							       / 2);
							transDirection = direction;
						}
						else
						{
							pos = (neighbor.Position
							       + (HexMetrics.GetFirstSolidCorner(direction.Opposite())
							          + HexMetrics.GetSecondSolidCorner(direction.Opposite()))
							       / 2);
							// Callers pass only the first three directions here, so adding 3 gives
							// the facing from the neighbor's side, which SpawnTransition folds
							// back to the same slot.
							transDirection = (HexDirection)(direction + 3);
						}
						
						spawned = SpawnTransition(cell, transition, pos, transDirection);
						
						if(spawned != null) 
						{
							var spawnedScale = spawned.transform.localScale;
							// The asset's height scales with the elevation gap. For example,
							// elevations 3 and 1 give a Y scale of 2.
							spawnedScale.y = Math.Abs(elevation - nElevation);
							spawned.transform.localScale = spawnedScale;
											
							// The lower side's biome goes in slot A and the higher side's in slot
							// B.
							SetClifftextures(spawned, elevation > nElevation ? nBiome : biome,
								elevation > nElevation ? biome : nBiome);
						}
					}
					else if (edge == HexEdgeType.Slope || edge == HexEdgeType.Slope)
					{	
						transition = HexCellTransition.Terrace;

						if (elevation > nElevation)
						{
							pos = cell.Position
							      + (HexMetrics.GetFirstSolidCorner(direction)
							         + HexMetrics.GetSecondSolidCorner(direction))
							      / 2;
							transDirection = direction;
						}
						else
						{
							pos = neighbor.Position
							      + (HexMetrics.GetFirstSolidCorner(direction.Opposite())
							         + HexMetrics.GetSecondSolidCorner(direction.Opposite()))
							      / 2;
							transDirection = (HexDirection)(direction + 3);
						}

						// A keep or merged building on either cell can swap the terrace for its
						// own transition type. The neighbor is checked second, so its choice wins
						// when both cells have one.
						if (cell.HasBuilding)
						{
							if (cell.BuildingType == BuildingType.Keep)
							{
								var keepDesign = TerraScape.Gameplay.Game.currentGame.localPlayer.GetCurrentKeepLevel();
								var keepUpgradeStep = currentMapInfo.GetKeepUpgradeStepByLevel(keepDesign);
								var weightedPrefab = Configurations._configs.buildings.GetBuildingByType(BuildingType.Keep)
									.GetWeightedPrefabByVariant(keepUpgradeStep.keepVariant);
								if (weightedPrefab is { useTerraceTransitionAssets: true })
								{
									transition = weightedPrefab.Value.terraceTransitionTye;
								}
							}
							else if (cell.MergedBuildingType != MergedBuildingType.None)
							{
								transition = Configurations._configs.mergedBuildings.GetMergedBuildingByType(cell.MergedBuildingType).terraceTransitionTye;
							}
						}

						if (neighbor.HasBuilding)
						{
							if (neighbor.BuildingType == BuildingType.Keep)
							{
								var keepDesign = TerraScape.Gameplay.Game.currentGame.localPlayer.GetCurrentKeepLevel();
								var keepUpgradeStep = currentMapInfo.GetKeepUpgradeStepByLevel(keepDesign);
								var weightedPrefab = Configurations._configs.buildings.GetBuildingByType(BuildingType.Keep)
									.GetWeightedPrefabByVariant(keepUpgradeStep.keepVariant);
								if (weightedPrefab is { useTerraceTransitionAssets: true })
								{
									transition = weightedPrefab.Value.terraceTransitionTye;
								}
							}
							else if(neighbor.MergedBuildingType != MergedBuildingType.None)
							{
								transition = Configurations._configs.mergedBuildings.GetMergedBuildingByType(neighbor.MergedBuildingType).terraceTransitionTye;
							}
						}
						
						spawned = SpawnTransition(cell, transition, pos, transDirection);
	
						if (spawned != null)
						{
							SetClifftextures(spawned, nBiome, biome);
							// This second call sets the textures the asset keeps: the lower side's
							// biome in slot A and the higher side's in slot B.
							SetClifftextures(spawned, elevation > nElevation ? nBiome : biome, elevation > nElevation  ? biome : nBiome);
						}
					}
					else if (edge == HexEdgeType.Flat)
					{
						transition = HexCellTransition.Flat;
						
						pos = cell.Position + (HexMetrics.GetFirstSolidCorner(direction)
						                       + HexMetrics.GetSecondSolidCorner(direction)) / 2;
						transDirection = direction;

						spawned = SpawnTransition(cell, transition, pos, transDirection);
	
						if (spawned != null)
						{
							SetClifftextures(spawned, nBiome, biome);
						}
					}
					
				}
			}
		}
		
		/// <summary>
		/// Both cells of one edge share slots 0 to 2, since directions from SW onward are folded
		/// back by three. An existing non-cliff transition of the same type with a live object is
		/// kept, and null is returned, so callers skip texturing it. Cliffs and changed types
		/// replace whatever was in the slot, rotated 60 degrees per direction.
		/// </summary>
		GameObject SpawnTransition(HexCell cell, HexCellTransition transition, Vector3 position, HexDirection direction)
		{
			HexDirection opposite = direction;
			if (opposite >= HexDirection.SW)
				opposite -= 3;

			if (transition != HexCellTransition.Cliff && cell.TransitionTypes[(int)opposite] == transition &&
				cell.transitions[(int)opposite] != null)
				return null;
			
			DestroyTransition(cell, opposite);
			
			GameObject spawned = Instantiate(Configurations._configs.mapTransitions.GetRandomCellTransition(transition).prefab);

			float rotationY = (int)direction * 60;
			
			spawned.transform.Rotate(0, rotationY, 0, Space.Self);
			spawned.transform.position = position;
			spawned.transform.SetParent(cell.transform);

			cell.SetTransition(opposite, transition, spawned);

			return spawned;
		}

		private void CreateStopGaps(HexCell cell, int[] neighborElevations)
		{
			// single stair cliff stopper
			if (cell.Elevation == neighborElevations[0] && cell.Elevation - neighborElevations[1] == 1) //^_
			{
				var direction = HexDirection.W;
				Vector3 pos = cell.Position + HexMetrics.GetFirstCorner(direction);

				GameObject spawned = Instantiate(Configurations._configs.mapTransitions.GetRandomCellTransition(HexCellTransition.Terrace).prefab);
				float rotationY = (int)direction * 60 + 30;
				SetClifftextures(spawned, cell.GetNeighbor(direction).CurrentBiome, cell.CurrentBiome);
			
				spawned.transform.Rotate(0, rotationY, 0, Space.Self);
				spawned.transform.position = pos;
				spawned.transform.SetParent(cell.transform);
			}
		}

		/// <summary>
		/// Tints the Renderer on the asset's first child, which the asset must have. Biome A and B
		/// textures are written to the shared block, which is then applied.
		/// </summary>
		void SetClifftextures(GameObject asset, HexCellBiome biomeTypeA, HexCellBiome biomeTypeB)
		{
			if (asset != null)
			{
				var cliff = asset.transform.GetChild(0).GetComponent<Renderer>();

				if (cliff != null)
				{
					MapBiomes mapBiomes = Configurations._configs.mapBiomes;
					BiomeTextures biomeA = mapBiomes.GetBiomeTexturesByType(biomeTypeA);
					BiomeTextures biomeB = mapBiomes.GetBiomeTexturesByType(biomeTypeB);

					MaterialPropertyBlock materialPropertyBlock = biomeBlock;
					
					materialPropertyBlock.SetTexture("_Biome_A_Base_Map", biomeA.baseMap);
					materialPropertyBlock.SetTexture("_Biome_A_Mask_Map", biomeA.maskMap);
					materialPropertyBlock.SetTexture("_Biome_A_Normal_Map", biomeA.normalMap);
					
					materialPropertyBlock.SetTexture("_Biome_B_Base_Map", biomeB.baseMap);
					materialPropertyBlock.SetTexture("_Biome_B_Mask_Map", biomeB.maskMap);
					materialPropertyBlock.SetTexture("_Biome_B_Normal_Map", biomeB.normalMap);
					
					cliff.SetPropertyBlock(materialPropertyBlock);
				}
			}
    	}
		
		/// <summary>
		/// Mountain and Forest each have their own spawner. Any other value below 100 is recorded
		/// as the cell's feature, and a prefab is spawned only if the cell is empty. Values of 100
		/// or more are ignored here.
		/// </summary>
		public void SpawnFeatureOrBlocker(HexCell cell, HexCellFeature feature)
		{
			if (feature == HexCellFeature.None)
			{
				return;
			}

			if (feature == HexCellFeature.Forest)
			{
				SpawnForest(cell);
				return;
			}			
			
			if (feature == HexCellFeature.Mountain)
			{
				SpawnMountain(cell);
				return;
			}
			
			if (((int)feature) < 100)
			{
				cell.SetFeature(feature);
				if (cell.IsEmpty)
				{
					cell.SetCurrentFeature(feature);

					var featureVariant = Configurations._configs.mapFeatures.GetRandomFeatureVariantByType(
						feature,
						HexCellFeatureVariant.None);

					if (featureVariant != null)
					{
						var prefab = featureVariant.prefab;
						SpawnFeature(cell, prefab);
						cell.SetFeature(feature);
					}
				}
			}
			return;
		}

		/// <summary>
		/// Records the Mountain blocker after spawning the model, and tints the model with the
		/// cell's current biome on both sides.
		/// </summary>
		void SpawnMountain(HexCell cell)
		{
			var prefab = Configurations._configs.mapFeatures.GetRandomFeatureVariantByType(HexCellFeature.Mountain,
				HexCellFeatureVariant.None).prefab;

			var spawned = SpawnFeature(cell, prefab);
			cell.SetBlocker(HexCellFeature.Mountain);
			
			SetClifftextures(spawned, cell.CurrentBiome, cell.CurrentBiome);
		}

		/// <summary>
		/// Parents the prefab to the cell at local zero. An underwater cell lifts it by twice the
		/// water depth minus 0.1: water level 0 and elevation -2 give 3.9. The spawned object
		/// replaces the cell's featureObject reference.
		/// </summary>
		private GameObject SpawnFeature(HexCell cell, GameObject featurePrefab)
		{
			if (featurePrefab != null)
			{
				GameObject spawned = Instantiate(featurePrefab);
				spawned.transform.parent = cell.transform;
				
				Vector3 pos = Vector3.zero;
				if (cell.IsUnderwater)
				{
					pos.y = Math.Abs(cell.WaterLevel - cell.Elevation) * 2 + (-0.1f);
				}

				spawned.transform.localPosition = pos;
				spawned.transform.Rotate(0f, HexMetrics.RandomHexRotation(), 0f); 
				
				cell.featureObject = spawned;
				return spawned;
			}

			return null;
		}

		/// <summary>
		/// Acts only on cells with no feature or with a forest already. The Forest4 base model is
		/// spawned only when the current feature is Forest. The variant passed on to SpawnProps
		/// starts as Forest3, which SpawnProps reads as a mix of Forest1 and Forest2. If the first
		/// mixed roll fails, a passing broadleaf roll sets Forest1, and a passing second mixed roll
		/// then sets Forest2 on either branch.
		/// </summary>
		void SpawnForest(HexCell cell)
		{
			if (cell.FeatureType == HexCellFeature.None || cell.FeatureType == HexCellFeature.Forest)
			{
				cell.SetFeature(HexCellFeature.Forest);
				if (cell.IsEmpty)
				{
					cell.SetCurrentFeature(HexCellFeature.Forest);
				}

				if (cell.CurrentFeatureType == HexCellFeature.Forest)
				{
					var prefab = Configurations._configs.mapFeatures.GetRandomFeatureVariantByType(
						HexCellFeature.Forest, HexCellFeatureVariant.Forest4)?.prefab;

					SpawnFeature(cell, prefab);
				}

				var variant = HexCellFeatureVariant.Forest3;
				float mixedForestChance = defaultMixedForestChance;
				float brodleafForestChance = defaultBroadleafForestChance;

				if (currentMapInfo != null && GameData.loadedData != null &&
				    GameData.loadedData.GetCurrentGameMode() != GameMode.Challenge)
				{
					mixedForestChance = currentMapInfo.mapGenConfigs.mixedForestChance;
					brodleafForestChance = currentMapInfo.mapGenConfigs.broadleafForestChance;
				}
			
				if (!Helper.ChancePercentageToBool(mixedForestChance)) // normal forest
				{
					if (Helper.ChancePercentageToBool(brodleafForestChance)) // broadleaf forest
					{
						variant = HexCellFeatureVariant.Forest1;
					}

					if (Helper.ChancePercentageToBool(mixedForestChance)) // conifer forest
					{
						if (variant == HexCellFeatureVariant.Forest1 && Helper.ChancePercentageToBool(50)) // maybe broadleaf / conifer forest
						{
							variant = HexCellFeatureVariant.Forest2;
						}
						else // conifer forest
						{
							variant = HexCellFeatureVariant.Forest2;
						}
					}
				}
				
				SpawnProps(cell, HexCellBiome.None, variant);
			}
			
			return;
		}

		/// <summary>
		/// Props go only on cells without a blocker.
		/// </summary>
		public void SpawnCellDecorations(HexCell cell, HexCellBiome biome)
		{
			if (cell.BlockerType == HexCellFeature.None)
			{
				SpawnProp(cell, biome);
			}
		}

		void SpawnProp(HexCell cell, HexCellBiome biome)
		{
			SpawnProps(cell, biome, 0);
		}

		/// <summary>
		/// Makes as many attempts as the cell had spawn positions at the start. Each attempt picks
		/// a random remaining position and removes it only on success, so the list shrinks as props
		/// land. Features use the cell's FeatureType and variant, while decorations use the biome.
		/// A variant marked once-per-cell is recorded as soon as it is chosen, even if the density
		/// roll or the raycast later rejects it.
		/// </summary>
		void SpawnProps(HexCell cell, HexCellBiome biome, HexCellFeatureVariant variant)
		{
			var alreadySpawnedVariants = new List<string>();
			
			for (int i = 0, prcount = cell.propSpawnPositions.Count; i < prcount; i++)
			{
				int randomPositionIndex = Helper.RandomRange(0, cell.propSpawnPositions.Count);
				Vector3 pos = cell.propSpawnPositions[randomPositionIndex];
				GameObject prefab = null;
				float density = 0;
				float scaleMin = 0;
				float scaleMax = 0;
				float rotationY = Helper.RandomRange(0f, 360f);

				if (biome == HexCellBiome.None) // is Feature - no biome
				{
					MapFeature mapFeature =
						Configurations._configs.mapFeatures.GetMapFeatureByType(cell.FeatureType);
					
					var featureVariant = variant == HexCellFeatureVariant.Forest3 
						? Configurations._configs.mapFeatures.GetRandomFeatureVariant(mapFeature, 
							new List<HexCellFeatureVariant> { HexCellFeatureVariant.Forest1, HexCellFeatureVariant.Forest2 })
						: Configurations._configs.mapFeatures.GetRandomFeatureVariant(mapFeature, variant);

					if (mapFeature != null && featureVariant != null)
					{
						density = mapFeature.spawnDensitiy;
						prefab = featureVariant.prefab;
						scaleMin = featureVariant.minObjectScale;
						scaleMax = featureVariant.maxObjectScale;
					}
				}
				else // is Decoration - has biome
				{
					MapDecoration mapDecoration =
						Configurations._configs.mapDecorations.GetDecorationByBiome(biome);

					var decorationVariant =
						Configurations._configs.mapDecorations.GetRandomMapDecorationVariant(mapDecoration);

					if (mapDecoration != null && decorationVariant != null)
					{
						bool shouldSpawnMaxOnceDecoration = true;
						if (decorationVariant.spawnMaxOncePerCell)
						{
							if (!alreadySpawnedVariants.Contains(decorationVariant.name))
							{
								alreadySpawnedVariants.Add(decorationVariant.name);
							}
							else
							{
								shouldSpawnMaxOnceDecoration = false;
							}
						}

						if (shouldSpawnMaxOnceDecoration)
						{
							density = mapDecoration.spawnDensitiy;
							prefab = decorationVariant.prefab;
							scaleMin = decorationVariant.minObjectScale;
							scaleMax = decorationVariant.maxObjectScale;
						}
					}
				}

				if (prefab != null && Helper.ChanceNormalizedToBool(density))
				{
					// Casts down from 100 units above the point and rejects hits on the no-prop
					// layer, the water layer or the building tag. An empty water layer name or
					// building tag turns off that check. The prop lands at the hit point.
					if (Physics.Raycast(cell.Position + pos + new Vector3(0, 100,0), -Vector3.up, out var hit))// RAYCASTS: 0.46% EDITOR, 2.6% GAME IN 1000 calls
					{
						var objHit = hit.collider.gameObject;

						if (objHit.layer != LayerMask.NameToLayer(LayerSettings.noPropSpawningLayerName)
						    && (string.IsNullOrEmpty(LayerSettings.waterLayerName) ||
						        objHit.layer != LayerMask.NameToLayer(LayerSettings.waterLayerName))
						    && (string.IsNullOrEmpty(LayerSettings.buildingTag) ||
						        !objHit.CompareTag(LayerSettings.buildingTag)))
						{
							GameObject spawned = Instantiate(prefab);

							float scale = Helper.RandomRange(scaleMin, scaleMax);
							spawned.transform.localScale = new Vector3(scale, scale, scale);

							spawned.transform.Rotate(0f, rotationY, 0f);
							spawned.transform.position = hit.point;
							spawned.transform.parent = cell.transform;

							cell.AddProp(spawned);
							cell.propSpawnPositions.RemoveAt(randomPositionIndex);
						}
					}
				}
			}
			
			// The event fires after every call, including calls that spawned nothing.
			cell.onAddProps?.Invoke(cell);
		}

		/// <summary>
		/// Removes the features first, then the blockers, then the props. A mountain's model is
		/// stored in featureObject, so the blocker step destroys it too.
		/// </summary>
		public void RemovePropsAndFeatures(HexCell cell)
		{
			RemoveFeatures(cell);
			RemoveBlockerFeatures(cell);
			RemoveProps(cell);
		}
		
		void RemoveFeatures(HexCell cell)
		{
			if (cell.FeatureType != HexCellFeature.None)
			{
				Destroy(cell.featureObject);
				cell.featureObject = null;
				
				cell.SetFeature(HexCellFeature.None);
				cell.SetCurrentFeature(HexCellFeature.None);
			}
		}
		
		/// <summary>
		/// Removes the mountain model, the cell's own ridge and any neighbor's ridge that points at
		/// this cell, so no ridge is left reaching an empty cell.
		/// </summary>
		void RemoveBlockerFeatures(HexCell cell)
		{
			if (cell.BlockerType == HexCellFeature.Mountain)
			{
				Destroy(cell.featureObject);
				cell.featureObject = null;

				cell.SetBlocker(HexCellFeature.None);

				if (cell.HasMountainRidge)
				{
					Destroy(cell.mountainRidgeObject);
					cell.mountainRidgeObject = null;
					cell.SetMountainRidgeDirection(null);
				}
				
				foreach (var otherCell in cell.neighbors)
				{
					if (otherCell != null && otherCell.HasMountainRidge && otherCell.mountainRidgeDirection == otherCell.GetDirection(cell))
					{
						Destroy(otherCell.mountainRidgeObject);
						otherCell.mountainRidgeObject = null;
						otherCell.SetMountainRidgeDirection(null);
					}
				}
			}
		}

		/// <summary>
		/// Destroys every prop and restores the spawn positions, so that SpawnProps can fill the
		/// cell again.
		/// </summary>
		public void RemoveProps(HexCell cell)
		{
			foreach (GameObject gameObject in cell.props)
			{
				Destroy(gameObject);
			}
			
			cell.props.Clear();
			cell.InitPropSpawnPositions();
		}
		
		/// <summary>
		/// Destroys the old decal and builds a new one. For a river passing through, phase is
		/// outgoing minus incoming, from -5 to 5, and values 6 apart describe the same turn. For
		/// example, incoming 0 and outgoing 3 give 3, a straight run. A phase of 0 keeps the plain
		/// River variant.
		/// </summary>
		private void UpdateRiverAsset(HexCell cell)
		{
			if(cell.riverDecal != null)
			{
				Destroy(cell.riverDecal.gameObject);
				cell.riverDecal = null;
			}
			
			if (cell.HasRiver)
			{
				if (cell.HasIncomingRiver && cell.HasOutgoingRiver)
				{
					int phase = cell.OutgoingRiver - cell.IncomingRiver;
					var variant = HexCellFeatureVariant.River;
					var incoming = cell.IncomingRiver;

					var nextCell = cell.GetNeighbor(cell.OutgoingRiver);
					// The delta variants are used only when the next cell ends the river and its
					// water cluster is large enough. Otherwise fork variants are used, and for the
					// two bend cases the decal is turned to the outgoing side instead of the
					// incoming one.
					if(!nextCell.HasOutgoingRiver
					   && nextCell.waterCluster.Count >= minWaterClusterSizeForDelta)
					{
						switch (phase)
						{
							case -5:    //right fork - inward
							case 1:
								variant = HexCellFeatureVariant.RiverInRight;
								break;
							case -4:    //left fork - inward
							case 2:
								variant = HexCellFeatureVariant.RiverInLeft;
								break;
							case -3:    //straight thru
							case 3:
								variant = HexCellFeatureVariant.RiverDelta;
								break;
							case -2:    //right bend - outward
							case 4:
								variant = HexCellFeatureVariant.RiverOutRight;
								break;
							case -1:    //left bend - outward
							case 5:
								variant = HexCellFeatureVariant.RiverOutLeft;
								break;
						}
					}
					else
					{
						switch (phase)
						{
							case -3: //tee
							case 3:
								variant = HexCellFeatureVariant.River;
								break;
							case -4: //left fork
							case 2:
								variant = HexCellFeatureVariant.RiverForkLeft;
								break;
							case -2: //left bend
							case 4:
								variant = HexCellFeatureVariant.RiverForkLeft;
								incoming = cell.OutgoingRiver;
								break;
							case -5: //right fork
							case 1:
								variant = HexCellFeatureVariant.RiverForkRight;
								break;
							case -1: //right bend
							case 5:
								variant = HexCellFeatureVariant.RiverForkRight;
								incoming = cell.OutgoingRiver;
								break;
						}
					}
					
					GameObject decalInstance = Instantiate(
						Configurations._configs.mapFeatures.GetRandomFeatureVariantByType(
							HexCellFeature.River, variant).prefab);
					decalInstance.transform.position = cell.Position;
					decalInstance.transform.SetParent(cell.transform);
					decalInstance.transform.Rotate(0, (int)incoming * GameHelper.GetDegreeFromRotation(Rotation.whole), 0);
					cell.riverDecal = decalInstance;
				}
				else if (cell.HasOutgoingRiver || cell.HasIncomingRiver)
				{
					// A cell with only one end of a river gets the source decal when the river
					// flows out and the mouth decal when it flows in. The decal is turned toward
					// that side.
					var variant = cell.HasOutgoingRiver ? HexCellFeatureVariant.RiverSource : HexCellFeatureVariant.RiverMouth;
					var direction = cell.HasOutgoingRiver ? cell.OutgoingRiver : cell.IncomingRiver;

					GameObject decalInstance = Instantiate(
						Configurations._configs.mapFeatures.GetRandomFeatureVariantByType(
							HexCellFeature.River, variant).prefab);
					decalInstance.transform.position = cell.Position;
					decalInstance.transform.SetParent(cell.transform);
					decalInstance.transform.Rotate(0, (int)direction * GameHelper.GetDegreeFromRotation(Rotation.whole), 0);
					cell.riverDecal = decalInstance;
				}
			}

			// Every call resets the blocker. A Shore cell gets RiverTurn when it is unblocked and
			// keeps its blocker otherwise. Every other cell ends with River or None, replacing any
			// earlier blocker.
			var feature = cell.HasRiver ? HexCellFeature.River : HexCellFeature.None;

			if (cell.CurrentBiome == HexCellBiome.Shore)
			{
				feature = cell.BlockerType == HexCellFeature.None ? HexCellFeature.RiverTurn : cell.BlockerType;
			}

			cell.SetBlocker(feature);
		}

		/// <summary>
		/// Counts only non-ghost cells, which is also the return value. RiverTurn and RiverDelta
		/// blockers count as water-buildable, other blockers count as blocked, and unblocked cells
		/// count as land-buildable. Water cells are free when BuildingType is None, land cells when
		/// HasBuilding is false. The two totals are recomputed from the parts on every cell.
		/// </summary>
		public int GetCellCount(out int buildableCells, out int landBuildableCells, out int waterBuildableCells, out int freeCells, out int waterFreeCells, out int landFreeCells, out int blockedCells, out int featuredCells, out int currentlyFeaturedCells)
		{
			int count = 0;
			buildableCells = 0; 
			landBuildableCells = 0;
			waterBuildableCells = 0;
			
			freeCells = 0;
			waterFreeCells = 0;
			landFreeCells = 0;

			blockedCells = 0;
			
			featuredCells = 0;
			currentlyFeaturedCells = 0;
			
			foreach (var cell in cells)
			{
				if (!cell.IsGhostCell)
				{
					count++;
					if (cell.FeatureType != HexCellFeature.None)
					{
						featuredCells++;

						if (cell.CurrentFeatureType != HexCellFeature.None)
						{
							currentlyFeaturedCells++;
						}
					}
					
					if (cell.BlockerType != HexCellFeature.None)
					{
						if(cell.BlockerType == HexCellFeature.RiverTurn || 
						   cell.BlockerType == HexCellFeature.RiverDelta)
						{
							waterBuildableCells++;

							if (cell.BuildingType == BuildingType.None)
								waterFreeCells++;
						}
						else
						{
							blockedCells++;
						}
					}
					else
					{
						landBuildableCells++;
						buildableCells++;
						
						if (!cell.HasBuilding)
							landFreeCells++;
					}
					
					buildableCells = landBuildableCells + waterBuildableCells;
					freeCells = landFreeCells + waterFreeCells;
				}
			}

			return count;
		}
		
		public void ShowUI (bool visible = true)
		{
			for (int i = 0; i < chunks.Length; i++)
			{
				chunks[i].ShowUI(visible);
			}
		}

		/// <summary>
		/// With forceRepaint, slots 0 to 2 are destroyed first, so every transition is rebuilt.
		/// Without it, SpawnTransition keeps existing non-cliff transitions of an unchanged type.
		/// </summary>
		public void RepaintOwnTransitions (HexCell cell, bool forceRepaint = true)
		{
			if (cell != null)
			{
				for (int i = 0; i < 3; i++)
				{
					if (forceRepaint)
					{
						DestroyTransition(cell, (HexDirection)i);
					}
				}

				GenerateTransitions(cell);
			}
		}
		
		/// <summary>
		/// Edges in the directions from index 3 on are stored on the neighbors, so each neighbor's
		/// own transitions and its edge back to this cell are rebuilt. The cell must not be null,
		/// since its transitions are read directly.
		/// </summary>
		public void RepaintAllTransitions (HexCell cell, bool forceRepaint = true)
		{
			RepaintOwnTransitions(cell, forceRepaint);
			for (int i = 3; i < cell.transitions.Length; i++)
			{
				var direction = (HexDirection)i;
				HexDirection opposite = direction.Opposite();
				HexCell neighbor = cell.GetNeighbor(direction);
				
				if (neighbor != null)
				{
					RepaintOwnTransitions(neighbor, forceRepaint);
					if (forceRepaint)
					{
						DestroyTransition(neighbor, opposite);
					}
					GenerateTransition(neighbor, opposite);
				}
			}
		}
		
		/// <summary>
		/// Clears the slot's type and destroys its object only when an object is present. A type
		/// stored without an object stays as it is.
		/// </summary>
		private void DestroyTransition(HexCell cell, HexDirection direction)
		{
			int index = (int)direction;
			if (cell.transitions[index] != null)
			{
				cell.TransitionTypes[index] = HexCellTransition.None;
				if (cell.transitions[index] != null)
				{
					Destroy(cell.transitions[index].gameObject);
					cell.transitions[index] = null;
				}
			}
		}

		/// <summary>
		/// Refreshes the cell's neighbors too, since a river change alters the decal at both ends
		/// of a link, and the delta choice depends on the next cell. Underwater cells are also
		/// refreshed.
		/// </summary>
		public void RepaintRivers(HexCell cell)
		{
			UpdateRiverAsset(cell);
			
			if (cell.IsUnderwater)
			{
				cell.Refresh();
			}

			foreach (var otherCell in cell.neighbors)
			{
				if (otherCell != null)
				{
					UpdateRiverAsset(otherCell);
					
					if (otherCell.IsUnderwater)
					{
						otherCell.Refresh();
					}
				}
			}
		}

		/// <summary>
		/// Neighbors may be null, and RepaintBorderCliffs skips those.
		/// </summary>
		public void RepaintAllBorderCliffs(HexCell cell)
		{
			RepaintBorderCliffs(cell);
			
			foreach (var otherCell in cell.neighbors)
			{
				RepaintBorderCliffs(otherCell);
			}
		}
		
		/// <summary>
		/// Destroys the border cliffs listed on the cell and resets the border-range types. It
		/// regenerates the cliffs only when the cell is a ghost, once per transition slot.
		/// </summary>
		public void RepaintBorderCliffs (HexCell cell)
		{
			if (cell != null)
			{
				foreach (var borderCliff in cell.borderCliffs)
				{
					Destroy(borderCliff);
				}
				cell.borderCliffs.Clear();
				
				// re set transition types of 800 or higher (considered earlier transition cliffs)
				for (int i = 0; i < cell.transitions.Length; i++)
				{
					cell.TransitionTypes[i] = cell.TransitionTypes[i] >= HexCellTransition.BorderCliff
						? HexCellTransition.None
						: cell.TransitionTypes[i];

					if(cell.IsGhostCell)
						GenerateBorderCliff(cell, (HexDirection)i);
				}
			}
		}
	}
}
