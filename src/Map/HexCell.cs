/*
 * A MonoBehaviour for one hex tile of the map, plus a console-string extension for it. Its state
 * sits in a HexCellData record, and most properties read or write that record directly. The
 * change-detecting setters (Elevation, ghost state, biomes, water level, vertex colour) apply the
 * effect in the scene: they move the transform, reposition the highlight, recheck rivers and ask
 * the owning chunk and any neighboring chunks to rebuild. Rivers are stored on both ends, as an
 * outgoing direction on one cell and the opposite incoming direction on its neighbor, and the two
 * are always set and cleared together. Neighbor links are also kept on both sides, indexed by
 * HexDirection.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Buildings;
using TerraScape.UI;
using TerraScape.Utilities;
using System.Linq;

namespace TerraScape.Map
{
    public class HexCell : MonoBehaviour
    {
        /// <summary>
        /// Radius used by InitPropSpawnPositions. Rings are placed at odd radii from 1 up to, but
        /// not including, this value.
        /// </summary>
        [SerializeField, Range(0, 20)]
        int cellPropSpawnRadius = 10;

        #region Data
        [SerializeField]
        private HexCellData cellData;
        
        public HexGridChunk chunk;

        /// <summary>
        /// Switched on by UpdateCollider only while the cell is a ghost cell.
        /// </summary>
        [SerializeField]
        private GameObject collider;

        [SerializeField]
        private HexCellHighlight highlightPrefab;

        public HexCellHighlight highlight;
        public PointsLabel pointsLabel;
        #endregion

        #region Neighbors
        [SerializeField]
        public HexCell[] neighbors;
        #endregion

        #region Transitions
        public GameObject[] transitions = new GameObject[6];
        #endregion

        #region River
        [SerializeField]
        public GameObject riverDecal;
        #endregion

        #region Building
        public PlacedBuilding placedBuilding;
        
        public GameObject featureObject;

        public GameObject builtObject;
        #endregion

        #region Mountain Ridges
        public GameObject mountainRidgeObject;
        #endregion

        #region Props
        public List<Vector3> propSpawnPositions = new ();
        public string builtObjectId = "";
        public List<GameObject> props = new ();
        #endregion

        #region Borders
        public List<GameObject> borderCliffs = new ();
        #endregion

        #region Other
        public HashSet<HexCell> waterCluster = new ();
        #endregion

        #region Events
        public Action<HexCell, bool> onPreview;
        public Action<HexCell> onElevationUpdate;
        public Action<HexCell> onBuildingPlacement;
        public Action<HexCell> onMergedBuildingPlacement;
        public Action<HexCell> onSetTransition;
        public Action<HexCell> onAddProps;
        #endregion


        #region Editor
        [Header("Editor")]
        public bool showVisuals = false;
        #endregion

        /// <summary>
        /// Transparent black, assigned as the vertex colour before the biome colour is applied in
        /// Intitialize.
        /// </summary>
        Color defaultColor = new Color(0, 0, 0, 0);

        #region Properties
        public HexCellData CellData { get { return cellData; } }
        public Vector3 Position { get { return transform.localPosition; } }
        public Vector3 WorldPosition { get { return transform.position; } } // Including chunk transform
        public HexCoordinates Coordinates { get { return cellData.coordinates; } }
        public int CellNumber { get { return cellData.cellNumber; } }

        public int Elevation
        {
            get
            {
                return cellData.elevation;
            }
            set
            {
                // The early return means setting the same value skips the repositioning, the river
                // checks, the refresh and the onElevationUpdate event.
                if (cellData.elevation == value) { return; }

                cellData.elevation = value;
                OnElevationUpdate();
                onElevationUpdate?.Invoke(this);
            }
        }

        /// <summary>
        /// Applies cellData.elevation to the scene. It can be called directly after SetElevation,
        /// which writes the value without any of these side effects.
        /// </summary>
        public void OnElevationUpdate()
        {
            var position = transform.localPosition;

            // Each elevation step is 2 world units, so elevation 3 puts the cell at local y = 6.
            // StreamBedY, RiverSurfaceY and the highlight offset use the same scale.
            position.y = cellData.elevation * 2f;
            transform.localPosition = position;

            UpdateHighlight();

            // Raising this cell can make an existing river run uphill, so rivers are rechecked
            // before the chunks rebuild.
            ValidateRivers();
            Refresh();
        }

        public bool IsEmpty { get { return BuildingType == BuildingType.None && MergedBuildingType == MergedBuildingType.None && ExtraType == ExtraCardType.None; } }
        public bool HasBuilding { get { return BuildingType != BuildingType.None || MergedBuildingType != MergedBuildingType.None; } }
        /// <summary>
        /// A border cell is a real cell, or a half or third cell, with fewer than six non-ghost
        /// neighbors. IsMapEdge counts ghosts too, so it only marks cells with an empty neighbor
        /// slot.
        /// </summary>
        public bool IsBorder { get { return (!IsGhostCell || IsHalfOrThirdCell) && GetNeighborCount(false) < 6; } }
        public bool IsBorderGhostCell { get { return IsGhostCell && GetNeighborCount(false) < 6; } }

        public bool IsHalfOrThirdCell
        {
            get { return cellData.isHalfOrThirdCell; }
            set
            {
                if (cellData.isHalfOrThirdCell != value)
                {
                    cellData.isHalfOrThirdCell = value;

                    // Goes through the Elevation setter rather than SetElevation, so flattening a
                    // water cell to 0 also repositions it and refreshes the chunks.
                    if (value == true && cellData.biome == HexCellBiome.Water && Elevation > 0) { Elevation = 0; }
                }
            }
        }

        public bool IsGhostCell
        {
            get { return cellData.isGhostCell; }
            set
            {
                if (cellData.isGhostCell == value) { return; }
                cellData.isGhostCell = value;
                OnGhostCellUpdate();
            }
        }

        /// <summary>
        /// A full ghost cell is drawn as the Off biome at elevation 1. Otherwise the original biome
        /// is restored, and water goes back to elevation 0. Half and third cells keep their real
        /// appearance even when flagged as ghosts.
        /// </summary>
        public void OnGhostCellUpdate()
        {
            int newElevation = Elevation;

            if (IsGhostCell && !IsHalfOrThirdCell)
            {
                CurrentBiome = HexCellBiome.Off;
                newElevation = 1;
            }
            else
            {
                CurrentBiome = OriginalBiome;
                if (CurrentBiome == HexCellBiome.Water) { newElevation = 0; }
            }

            // Only assigns when the value differs, so the elevation pipeline runs at most once.
            // Refresh below still runs in either case, because the biome may have changed.
            if (newElevation != Elevation) { Elevation = newElevation; }

            Refresh();
            UpdateHighlight();
            UpdateCollider();
        }

        /// <summary>
        /// Assumes the collider reference is set; a missing reference throws here.
        /// </summary>
        public void UpdateCollider() { collider.SetActive(IsGhostCell); }

        public bool IsMapEdge { get { return GetNeighborCount(true) < 6; } }

        public HexCellBiome OriginalBiome { get { return cellData.biome; } }

        public HexCellBiome CurrentBiome
        {
            // HexCellBiome.None in currentBiome means "no override", so the original biome is
            // returned.
            get
            {
                if (cellData.currentBiome != HexCellBiome.None) { return cellData.currentBiome; }
                return cellData.biome;
            }
            set
            {
                if (cellData.currentBiome != value)
                {
                    cellData.currentBiome = value;
                    OnCurrentBiomeUpdate();
                }
            }
        }

        /// <summary>
        /// Overwrites VertexColor even while a preview biome is showing, so a preview set earlier
        /// stops being visible until PreviewBiome changes again.
        /// </summary>
        void OnCurrentBiomeUpdate()
        {
            if (cellData.currentBiome != HexCellBiome.None)
            {
                VertexColor = MapBiomes.GetBiomeVertexColor(cellData.currentBiome);
            }
            else
            {
                VertexColor = MapBiomes.GetBiomeVertexColor(cellData.biome);
            }
        }

        public HexCellBiome PreviewBiome
        {
            get { return cellData.previewBiome; }
            set
            {
                if (cellData.previewBiome != value)
                {
                    cellData.previewBiome = value;
                    OnPreviewBiomeUpdate();
                }
            }
        }

        /// <summary>
        /// Clearing the preview by setting it to None brings back the colour of CurrentBiome, which
        /// falls back to the original biome.
        /// </summary>
        void OnPreviewBiomeUpdate()
        {
            if (cellData.previewBiome != HexCellBiome.None)
            {
                VertexColor = MapBiomes.GetBiomeVertexColor(cellData.previewBiome);
            }
            else
            {
                VertexColor = MapBiomes.GetBiomeVertexColor(CurrentBiome);
            }
        }


        public int WaterLevel
        {
            get
            {
                return cellData.waterLevel;
            }
            set
            {
                // Like Elevation, an unchanged value causes no river check or refresh.
                if (cellData.waterLevel == value) { return; }

                cellData.waterLevel = value;
                OnWaterLevelUpdate();
            }
        }

        public void OnWaterLevelUpdate()
        {
            ValidateRivers();
            Refresh();
        }

        public Color VertexColor
        {
            get
            {
                return cellData.vertexColor;
            }
            set
            {
                // Every real colour change rebuilds the chunk meshes through Refresh. This does
                // nothing while chunk is still unassigned.
                if (cellData.vertexColor == value) { return; }

                cellData.vertexColor = value;
                Refresh();
            }
        }

        public BuildingType BuildingType { get { return cellData.buildingType; } }

        public MergedBuildingType MergedBuildingType { get { return cellData.mergedBuildingType; } }

        public ExtraCardType ExtraType { get { return cellData.extraType; } }

        public HexCellFeature FeatureType { get { return cellData.featureType; } }
        public HexCellFeature CurrentFeatureType { get { return cellData.currentFeatureType; } }
        public HexCellFeature BlockerType { get { return cellData.blockerType; } }

        public bool HasIncomingRiver { get { return cellData.hasIncomingRiver; } }
        public bool HasOutgoingRiver { get { return cellData.hasOutgoingRiver; } }

        public HexDirection IncomingRiver { get { return cellData.incomingRiver; } }
        public HexDirection OutgoingRiver { get { return cellData.outgoingRiver; } }

        public bool HasRiver { get { return cellData.hasIncomingRiver || cellData.hasOutgoingRiver; } }

        /// <summary>
        /// All three heights use the 2-units-per-step scale. At elevation 3 the stream bed is at 4
        /// and the river surface at 5.6. At water level 1 the water surface is at 1.8.
        /// </summary>
        public float StreamBedY { get { return (cellData.elevation - 1f) * 2f; } }
        public float RiverSurfaceY { get { return (cellData.elevation - 0.2f) * 2f; } }
        public float WaterSurfaceY { get { return (cellData.waterLevel - 0.1f) * 2f; } }
        public bool IsUnderwater { get { return cellData.IsUnderwater; } }

        public bool HasRiverThroughEdge(HexDirection direction)
        {
            // Operator precedence groups this as (incoming and matches) or (outgoing and matches).
            return HasIncomingRiver && IncomingRiver == direction || HasOutgoingRiver && OutgoingRiver == direction;
        }

        public HexDirection? mountainRidgeDirection { get { return cellData.mountainRidgeDirection; } }
        public bool HasMountainRidge { get { return cellData.mountainRidgeDirection != null; } }

        public HexCellTransition[] TransitionTypes { get { return cellData.transitionTypes; } }
        #endregion

        /// <summary>
        /// Order matters. The biome passed in goes into currentBiome, which sets the vertex colour.
        /// Ghost state may then override biome and elevation, so it is set after Elevation. The
        /// highlight is created before Elevation is assigned, because the elevation setter calls
        /// UpdateHighlight.
        /// </summary>
        public void Intitialize(Vector3 position, HexCoordinates coordinates, int elevation, HexCellBiome biome, bool isGhostCell)
        {
            // A fresh record, so any earlier data on this component is dropped.
            cellData = new HexCellData();

            cellData.coordinates = coordinates;

            VertexColor = defaultColor;
            cellData.biome = biome;
            // Sets the override to the same biome passed in. This produces the biome's vertex
            // colour through OnCurrentBiomeUpdate.
            CurrentBiome = biome;

            transform.localPosition = position;

            name = "HexCell " + cellData.coordinates.ToString2D();
            
            // Only real cells, or half or third cells, are checked for water here. Full ghosts get
            // their biome and elevation from the ghost update at the end.
            if (!isGhostCell || IsHalfOrThirdCell)
            {
                // Below elevation 1 the cell gets water level 1 and the OOB blocker, and its
                // original biome becomes Water. currentBiome keeps the biome passed in.
                if (elevation < 1) // Water!
                {
                    WaterLevel = 1;
                    cellData.blockerType = HexCellFeature.None;

                    if (elevation < 2) // OOB!
                    {
                        cellData.blockerType = HexCellFeature.OOB;
                        cellData.biome = HexCellBiome.Water;
                    }
                }
            }

            var hlObj = Instantiate(highlightPrefab, transform);
            // The highlight lives in a UI plane, so world x and z map to its x and y.
            hlObj.SetPosition(new Vector3(position.x, position.z)); // Because UI

            highlight = hlObj;

            Elevation = elevation;

            IsGhostCell = isGhostCell;
        }

        /// <summary>
        /// Restores a cell from saved data as-is. Unlike the other overload, it does not apply
        /// elevation, ghost state, biome colour or the collider to the scene.
        /// </summary>
        public void Intitialize(HexCellData cellData, Vector3 position)
        {
            this.cellData = cellData;

            transform.localPosition = position;

            name = "HexCell " + this.cellData.coordinates.ToString2D();

            var hlObj = Instantiate(highlightPrefab, transform);
            hlObj.SetPosition(new Vector3(position.x, position.z)); // Because UI

            highlight = hlObj;
        }

        /// <summary>
        /// Must run before Refresh can reach a chunk; until then Refresh does nothing.
        /// </summary>
        public void SetData(int number, int chunkNumber, HexGridChunk chunk)
        {
            this.cellData.cellNumber = number;
            this.cellData.chunkNumber = chunkNumber;
            this.chunk = chunk;
        }

        public void SetCellData(HexCellData cellData)
        {
            // Keeps a copy made through HexCellData's copy constructor rather than the caller's
            // instance.
            this.cellData = new HexCellData(cellData);
        }

        /// <summary>
        /// Builds local XZ offsets (y = 0) on rings of radius 1, 3, 5, …, below
        /// cellPropSpawnRadius. The angular step is 1/3 of a turn divided by the radius, so larger
        /// rings get proportionally more points.
        /// </summary>
        public void InitPropSpawnPositions()
        {
            propSpawnPositions.Clear();

            for (int ring = 1; ring < cellPropSpawnRadius; ring += 2)
            {
                var ringPos = new Vector3();

                // For ring 1 the steps are 0, 0.333, 0.666 and 0.999, which gives 4 points; the
                // last almost repeats the first. Ring 3 steps by 0.111 and gives about 10 points.
                for (float step = 0; step < 1; step += 0.333f / ring) // slight overshoot is ok
                {
                    float angle = step * 2f * Mathf.PI;

                    ringPos.x = Mathf.Sin(angle) * ring;
                    ringPos.z = Mathf.Cos(angle) * ring;

                    // Vector3 is a struct, so each Add stores its own copy of ringPos.
                    propSpawnPositions.Add(ringPos);
                }
            }
        }

        /// <summary>
        /// The highlight's z axis points opposite to world height, so a taller cell gets a more
        /// negative z.
        /// </summary>
        public void UpdateHighlight()
        {
            if (highlight != null)
            {
                Vector3 pos = highlight.GetComponent<RectTransform>().localPosition;

                // At elevation 3 (local y = 6) this gives z = -8.
                pos.z = -(transform.localPosition.y + 2f);

                // Keeps z at or below -1.9, which only changes anything for cells below ground
                // level. For example, elevation -1 would give 0 and is clamped to -1.9.
                pos.z = Mathf.Min(pos.z, -1.9f);

                if (IsUnderwater)
                {
                    // Moves underwater cells' highlight a further 0.1 along the same axis.
                    pos.z += -0.1f;
                }

                highlight.SetLocalPosition(pos);
            }
        }

        /// <summary>
        /// These setters only write the record: no refresh, no river check and no event. Callers
        /// must refresh themselves, for example through OnElevationUpdate.
        /// </summary>
        public void SetElevation(int elevation) { cellData.elevation = elevation; }

        public void SetFeature(HexCellFeature featureType) { cellData.featureType = featureType; }

        public void SetCurrentFeature(HexCellFeature featureType) { cellData.currentFeatureType = featureType; }

        public void SetBlocker(HexCellFeature blockerType) { cellData.blockerType = blockerType; }

        public void SetBiome(HexCellBiome biome) { cellData.biome = biome; }

        public void SetCurrentBiome(HexCellBiome biome) { cellData.currentBiome = biome; }

        /// <summary>
        /// Unlike the plain setters, building placement notifies listeners after the data is
        /// written.
        /// </summary>
        public void SetBuilding(BuildingType buildingType)
        {
            cellData.buildingType = buildingType;
            onBuildingPlacement?.Invoke(this);
        }

        public void SetMergedBuilding(MergedBuildingType mergedBuilding)
        {
            cellData.mergedBuildingType = mergedBuilding;
            onMergedBuildingPlacement?.Invoke(this);
        }

        public void SetExtra(ExtraCardType extraType) { cellData.extraType = extraType; }

        public void SetMountainRidgeDirection(HexDirection? direction) { cellData.mountainRidgeDirection = direction; }

        /// <summary>
        /// input neighbor can be null.
        /// </summary>
        public bool IsValidRiverDestination(HexCell neighbor)
        {
            // Equal elevation is allowed, so rivers may run on flat ground but never uphill or
            // into a ghost cell.
            return neighbor != null && !neighbor.IsGhostCell && !(neighbor.Elevation > Elevation); // No high grounds, no ghosting edges
        }

        /// <summary>
        /// Clears both ends of the outgoing river. On each side the blocker becomes River if
        /// another river still touches that cell, otherwise None. OOB and Water blockers are left
        /// alone.
        /// </summary>
        public void RemoveOutgoingRiver()
        {
            if (HasOutgoingRiver)
            {
                // Assumes the linked neighbor still exists whenever HasOutgoingRiver is true.
                HexCell neighbor = GetNeighbor(OutgoingRiver);
                neighbor.cellData.hasIncomingRiver = false;

                if (neighbor.BlockerType != HexCellFeature.OOB && neighbor.BlockerType != HexCellFeature.Water)
                {
                    neighbor.SetBlocker(neighbor.HasRiver ? HexCellFeature.River : HexCellFeature.None);
                }
            }

            cellData.hasOutgoingRiver = false;

            if (BlockerType != HexCellFeature.OOB && BlockerType != HexCellFeature.Water)
            {
                SetBlocker(HasRiver ? HexCellFeature.River : HexCellFeature.None);
            }
        }

        /// <summary>
        /// Mirror of RemoveOutgoingRiver for the upstream end.
        /// </summary>
        public void RemoveIncomingRiver()
        {
            if (HasIncomingRiver)
            {
                HexCell neighbor = GetNeighbor(IncomingRiver);
                neighbor.cellData.hasOutgoingRiver = false;

                if (neighbor.BlockerType != HexCellFeature.OOB && neighbor.BlockerType != HexCellFeature.Water)
                {
                    neighbor.SetBlocker(neighbor.HasRiver ? HexCellFeature.River : HexCellFeature.None);
                }
            }

            cellData.hasIncomingRiver = false;

            if (BlockerType != HexCellFeature.OOB && BlockerType != HexCellFeature.Water)
            {
                SetBlocker(HasRiver ? HexCellFeature.River : HexCellFeature.None);
            }
        }

        public void RemoveRiver()
        {
            // Recorded first because removing the rivers recomputes the blocker.
            var colliderWasWater = cellData.blockerType == HexCellFeature.River;

            RemoveOutgoingRiver();
            RemoveIncomingRiver();

            // After both rivers are gone, HasRiver is false, so this only confirms the None
            // blocker the removals already set.
            if (colliderWasWater)
            {
                SetBlocker(HexCellFeature.None);
            }
        }

        /// <summary>
        /// True when exactly one of the two flags is set, meaning the river starts or ends here.
        /// </summary>
        public bool HasRiverBeginOrEnd { get { return HasIncomingRiver != HasOutgoingRiver; } }

        /// <summary>
        /// Returns false without changing anything if the target is missing, a ghost or higher.
        /// Otherwise it replaces any previous outgoing river and links the neighbor's incoming
        /// side.
        /// </summary>
        public bool SetOutgoingRiver(HexDirection direction)
        {
            HexCell neighbor = GetNeighbor(direction);
            if (!IsValidRiverDestination(neighbor))
            {
                return false;
            }

            if (HasOutgoingRiver && OutgoingRiver != direction)
            {
                RemoveOutgoingRiver();
            }

            // An incoming river from the same edge would form a two-cell loop, so it is removed
            // first.
            if (HasIncomingRiver && IncomingRiver == direction)
            {
                RemoveIncomingRiver();
            }

            cellData.outgoingRiver = direction;
            cellData.hasOutgoingRiver = true;

            // For example, flowing out through one edge means the neighbor receives the river
            // through the opposite edge.
            neighbor.cellData.incomingRiver = direction.Opposite();
            neighbor.cellData.hasIncomingRiver = true;


            // Setting blockers
            if (BlockerType != HexCellFeature.OOB && BlockerType != HexCellFeature.Water)
            {
                SetBlocker(HasRiver ? HexCellFeature.River : HexCellFeature.None);
            }

            if (neighbor.BlockerType != HexCellFeature.OOB && neighbor.BlockerType != HexCellFeature.Water)
            {
                neighbor.SetBlocker(neighbor.HasRiver ? HexCellFeature.River : HexCellFeature.None);
            }

            return true;
        }

        /// <summary>
        /// With the default setFeatureActive, any highlight call reactivates the feature object,
        /// even one a previous call had hidden.
        /// </summary>
        public void Highlight(bool showHighlight, Color color, bool setFeatureActive = true)
        {
            if (highlight != null) { highlight.Highlight(showHighlight, color); }

            if (featureObject != null) { featureObject.SetActive(setFeatureActive); }
        }

        /// <summary>
        /// Returns null for an empty slot; callers must check.
        /// </summary>
        public HexCell GetNeighbor(HexDirection direction)
        {
            return neighbors[(int)direction];
        }

        public int GetNeighborCount(bool alsoGhosts = false)
        {
            int count = 0;

            for (int i = 0; i < neighbors.Length; i++)
            {
                if (neighbors[i] != null && (!neighbors[i].IsGhostCell || alsoGhosts)) { count++; }
            }

            return count;
        }

        /// <summary>
        /// Links both directions at once, so cell must not be null.
        /// </summary>
        public void SetNeighbor(HexDirection direction, HexCell cell)
        {
            neighbors[(int)direction] = cell;
            cell.neighbors[(int)direction.Opposite()] = this;
        }


        /// <summary>
        /// Stores the transition kind in the record and its scene object in the transitions array
        /// under the same direction index.
        /// </summary>
        public void SetTransition(HexDirection direction, HexCellTransition transitionType, GameObject transition)
        {
            cellData.transitionTypes[(int)direction] = transitionType;
            transitions[(int)direction] = transition;

            onSetTransition?.Invoke(this);
        }


        /// <summary>
        /// An empty slot counts as Disconnected. Otherwise HexMetrics compares the two elevations.
        /// </summary>
        public HexEdgeType GetEdgeType(HexDirection direction)
        {
            if (neighbors[(int)direction] == null)
            {
                return HexEdgeType.Disconnected;
            }
            return HexMetrics.GetEdgeType(Elevation, neighbors[(int)direction].Elevation);
        }


        public HexEdgeType GetEdgeType(HexCell otherCell)
        {
            if (otherCell == null)
            {
                return HexEdgeType.Disconnected;
            }
            return HexMetrics.GetEdgeType(Elevation, otherCell.Elevation);
        }

        /// <summary>
        /// A linear search over the slots. Passing null returns the direction of the first empty
        /// slot, if any.
        /// </summary>
        public HexDirection? GetDirection(HexCell neighbor)
        {
            for (int i = 0; i < neighbors.Length; i++)
            {
                if (neighbors[i] == neighbor) { return (HexDirection?)i; }
            }

            return null;
        }

        /// <summary>
        /// Walks axial rows from z - range to z + range, widening then narrowing the x span. For
        /// range 1 at (x, z): row z-1 covers x..x+1, row z covers x-1..x+1 and row z+1 covers
        /// x-1..x, which is 7 coordinates. Range 2 gives 19. Coordinates are not checked against
        /// the map.
        /// </summary>
        public List<HexCoordinates> GetCellCoordsInRange(int range)
        {
            List<HexCoordinates> cells = new();

            int cellX = cellData.coordinates.X;
            int cellZ = cellData.coordinates.Z;
            int offset = 0;

            // Any range of 0 or less returns only this cell's coordinates.
            if (range > 0)
            {
                for (int z = cellZ - range; z <= cellZ; z++)
                {
                    for (int x = cellX - offset; x <= cellX + range; x++)
                    {
                        cells.Add(new HexCoordinates(x, z));
                    }
                    offset += 1;
                }

                offset = 0;
                for (int z = cellZ + range; z > cellZ; z--)
                {
                    for (int x = cellX - range; x <= cellX + offset; x++)
                    {
                        cells.Add(new HexCoordinates(x, z));
                    }
                    offset += 1;
                }
            }
            else
            {
                cells.Add(cellData.coordinates);
            }

            return cells;
        }

        /// <summary>
        /// The ring at exactly this distance, taken as the set difference with the next smaller
        /// area. For range 1 that is the 7 in-range coordinates minus the center.
        /// </summary>
        public List<HexCoordinates> GetCellCoordsOfRange(int range)
        {
            List<HexCoordinates> results = GetCellCoordsInRange(range);

            if (range > 0)
            {
                List<HexCoordinates> resultsMinusOne = GetCellCoordsInRange(range - 1);

                return results.Except(resultsMinusOne).ToList();
            }

            return results;
        }

        public List<HexCell> GetNeighborWithBlockers(HexCellFeature blocker)
        {
            List<HexCell> results = new();

            HexCell neighbor = null;

            for (int i = 0; i < neighbors.Length; i++)
            {
                neighbor = neighbors[i];

                if (neighbor != null && neighbor.BlockerType == blocker)
                {
                    results.Add(neighbor);
                }
            }


            return results;
        }

        /// <summary>
        /// Neighbors in other chunks share edge geometry with this cell, so their chunks are
        /// rebuilt as well. Nothing happens while chunk is unassigned.
        /// </summary>
        public void Refresh()
        {
            if (chunk)
            {
                chunk.Refresh();
                for (int i = 0; i < neighbors.Length; i++)
                {
                    HexCell neighbor = neighbors[i];
                    if (neighbor != null && neighbor.chunk != chunk)
                    {
                        neighbor.chunk.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Refresh, this does not check chunk for null.
        /// </summary>
        public void RefreshSelfOnly()
        {
            chunk.Refresh();
        }

        /// <summary>
        /// The outgoing edge is checked from this cell's side. The incoming edge is checked from
        /// the upstream neighbor's side, so raising this cell above its source removes the incoming
        /// river.
        /// </summary>
        public void ValidateRivers()
        {
            if (HasOutgoingRiver && !IsValidRiverDestination(GetNeighbor(OutgoingRiver))) { RemoveOutgoingRiver(); }

            if (HasIncomingRiver && !GetNeighbor(IncomingRiver).IsValidRiverDestination(this)) { RemoveIncomingRiver(); }
        }

        public void AddProp(GameObject prop)
        {
            props.Add(prop);
        }
    }

    public static class ExtensionMethods
    {
        public static string ToConsoleString(this HexCell cell, int indentation = 0)
        {
            // Pads the first part to 50 characters with ExtendWidth, so the feature, blocker, land
            // type and biome columns line up across cells. Underwater cells are reported as the
            // Water ground type.
            string str = $"{Helper.GetIndentationStr(indentation)}HexCell at {cell.Coordinates.ToString2D()}: {(cell.BuildingType != BuildingType.None ? " + cell.building.buildingType" : "free")}";

            str = str.ExtendWidth(50) + "Feature: " + cell.FeatureType + " / Blocker: " + cell.BlockerType + " / Land Type: " + (cell.IsUnderwater ? GroundType.Water : GroundType.Land) + " / Biome:" + cell.CurrentBiome;

            return str;
        }
    }
}
