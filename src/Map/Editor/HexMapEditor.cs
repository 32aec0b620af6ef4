#if UNITY_EDITOR
using System.Collections;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Utilities;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace TerraScape.Map.Editor
{
    public class HexMapEditor : MonoBehaviour
    {
        private static HexMapEditor _hexMapEditor;
        [SerializeField]
        private MapData mapData;
        private HexGrid hexGrid;
        private bool hasChanges;
        [SerializeField]
        private bool saveAllCellsOnMapSave = true;

        public bool HasChanges { get { return hasChanges; } }
        public void Initialize(HexGrid hexGrid, MapData mapData)
        {
            _hexMapEditor = this;
            this.hexGrid = hexGrid;
            this.mapData = mapData;
        }
        public static MapData GetCurrentMapData() { return _hexMapEditor.mapData; }
        public void EditCell(HexCell cell, MapEditorMode mode, HexDirection? dragDirection, int elevation, HexCellBiome biome, HexCellFeature feature)
        {
            if (cell != null)
            {
                List<HexCellData> cellDatas = new List<HexCellData>();
                switch (mode)
                {
                    case MapEditorMode.Elevation:
                        cellDatas.AddRange(SetElevation(cell, elevation));
                        break;
                    case MapEditorMode.BiomePaint:
                        cellDatas.AddRange(SetBiome(cell, biome));
                        break;
                    case MapEditorMode.FeaturePlacement:
                        cellDatas.AddRange(SetFeatureOrBlocker(cell, feature, dragDirection));
                        break;
                    case MapEditorMode.SpecialPlacement:
                        cellDatas.AddRange(SetSpecial(cell));
                        break;
                    case MapEditorMode.RiverRemovement:
                        cellDatas.AddRange(RemoveRiver(cell));
                        break;
                    case MapEditorMode.WaterPlacement:
                        cellDatas.AddRange(SetWater(cell, feature));
                        break;
                    case MapEditorMode.Ghost:
                        cellDatas.AddRange(SetGhostCell(cell, true));
                        break;
                    case MapEditorMode.UnGhost:
                        cellDatas.AddRange(SetGhostCell(cell, false));
                        break;
                    case MapEditorMode.RiverPlacement:
                        if (dragDirection != null)
                        {
                            HexCell otherCell = cell.GetNeighbor(((HexDirection) dragDirection).Opposite());
                            cellDatas.AddRange(SetRiver(otherCell, (HexDirection)dragDirection));
                        }
                        break;
                    default:
                        break;
                }

                hasChanges = true;
                if (mapData != null)
                {
                    foreach (HexCellData cellData in cellDatas)
                    {
                        int index = mapData.modifiedCellDatas.IndexOf(cellData);
                        if (index > -1)
                        {
                            mapData.modifiedCellDatas[index] = cellData;
                        }
                        else
                        {
                            mapData.modifiedCellDatas.Add(cellData);
                        }
                    }
                }
            }
        }

        public void GenerateNewMap(MapData mapData, System.Action onGenerated = null)
        {
            hexGrid.DestroyMap();
            this.mapData = mapData;
            hexGrid.InitializeMap(mapData);
            hasChanges = true;
            onGenerated?.Invoke();
        }
        public void LoadMap(string fileName, System.Action<bool> onLoaded = null)
        {
            hexGrid.DestroyMap();
            this.mapData = new MapData();
            this.mapData.Load(fileName, (MapData mapData) =>
            {
                hexGrid.InitializeMap(mapData);

                hasChanges = false;

                onLoaded?.Invoke(true);
            },
            () => {
                onLoaded?.Invoke(false);
            });
        }
        public void SaveMap(string fileName, System.Action<bool> onSaved = null)
        {
            MapData newMapData = new MapData(mapData);
            if (saveAllCellsOnMapSave)
            {
                newMapData.modifiedCellDatas.Clear();
                foreach(HexCell hexCell in hexGrid.cells)
                {
                    newMapData.modifiedCellDatas.Add(hexCell.CellData);
                }
            }

            newMapData.Save(fileName, (bool success) =>
            {
                if(success)
                {
                    onSaved?.Invoke(true);
                    hasChanges = false;
                }
                else
                {
                    onSaved?.Invoke(false);
                }
            }, false);
        }
        public static List<HexCellData> SetElevationStatic(HexCell cell, int elevation)
        {
            return _hexMapEditor.SetElevation(cell, elevation);
        }
        public List<HexCellData> SetElevation(HexCell cell, int elevation)
        {
            if (cell.Elevation != elevation)
            {
                bool updateToBiomeWater = false;
                bool updateToBiomeShallowWater = false;
                bool updateToWater = elevation < 1 && cell.Elevation > 0;

                if (!updateToWater && elevation > 0 && cell.Elevation < 1)
                {
                    updateToBiomeWater = cell.BlockerType == HexCellFeature.Terrain_Wall;
                    updateToBiomeShallowWater = cell.BlockerType == HexCellFeature.Terrain_Wall_Low;
                }
                else if (elevation > 1 && cell.Elevation == 1)
                {
                    updateToBiomeWater = cell.CurrentBiome == HexCellBiome.Water_Shallow;
                }
                else if (elevation == 1 && cell.Elevation > 1 && cell.GetNeighborWithBlockers(HexCellFeature.Terrain_Wall_Low).Count> 0)
                {
                    updateToBiomeShallowWater = cell.CurrentBiome != HexCellBiome.Water_Shallow;
                }

                var cellFeature = cell.FeatureType == HexCellFeature.Bridge? HexCellFeature.Bridge : cell.CurrentFeatureType;

                hexGrid.RemovePropsAndFeatures(cell);
                cell.Elevation = elevation;


                if(updateToWater)
                {
                    SetWater(cell, HexCellFeature.Terrain_Wall_Low);
                }
                else if(updateToBiomeWater)
                {
                    SetBiome(cell, HexCellBiome.Water_Deep);
                }
                else if(updateToBiomeShallowWater)
                {
                    SetBiome(cell, HexCellBiome.Water_Shallow);
                }
                else
                {
                    StartCoroutine(RepaintTransitionsDelayed(cell, true, true, () =>
                    {
                        StartCoroutine(SpawnFeatureDelayed(cell, cellFeature, () =>
                        {
                            StartCoroutine(SpawnDecorationsDelayed(cell, null));
                        }));
                        if (cell.IsBorder || cell.IsBorderGhostCell)
                        {
                            StartCoroutine(RepaintBorderCliffsDelayed(cell));
                        }
                    }));
                }

                List<HexCellData> hexCellData = new List<HexCellData>();
                hexCellData.Add(cell.CellData);
                return hexCellData;
            }

            return new List<HexCellData>();
        }
        public static List<HexCellData> SetBiomeStatic(HexCell cell, HexCellBiome biome)
        {
            return _hexMapEditor.SetBiome(cell, biome);
        }
        public List<HexCellData> SetBiome(HexCell cell, HexCellBiome biome)
        {
            if ((!cell.IsGhostCell || (cell.IsHalfOrThirdCell)) && biome != HexCellBiome.None && cell.OriginalBiome != biome)
            {
                hexGrid.RemovePropsAndFeatures(cell);

                cell.VertexColor = MapBiomes.GetBiomeVertexColor(biome);
                cell.SetBiome(biome);
                cell.SetCurrentBiome(biome);

                if (biome != HexCellBiome.Air && cell.Elevation < 1)
                {
                    cell.Elevation = 1;
                }

                if (biome != HexCellBiome.Air)
                {
                    if (cell.BlockerType == HexCellFeature.Terrain_Wall_Low || cell.BlockerType == HexCellFeature.Terrain_Wall)
                    {
                        cell.SetBlocker(HexCellFeature.None);
                    }
                }
                
                StartCoroutine(RepaintTransitionsDelayed(cell, true, true, () =>
                {
                    StartCoroutine(SpawnDecorationsDelayed(cell));
                }));


                if (cell.IsBorder)
                {
                    StartCoroutine(RepaintBorderCliffsDelayed(cell));
                }

                List<HexCellData> hexCellData = new List<HexCellData>();
                hexCellData.Add(cell.CellData);
                return hexCellData;
            }

            return new List<HexCellData>();
        }
        public static List<HexCellData> SetFeatureOrBlockerStatic(HexCell cell, HexCellFeature feature, HexDirection? dragDirection)
        {
            return _hexMapEditor.SetFeatureOrBlocker(cell, feature, dragDirection);
        }

        public List<HexCellData> SetFeatureOrBlocker(HexCell cell, HexCellFeature feature, HexDirection? dragDirection)
        {
            if (feature == HexCellFeature.Mountain)
            {
                return SetBlockerFeature(cell, feature, dragDirection);
            }
            else if ((int)feature < 100)
            {
                return SetFeature(cell, feature);
            }

            return new List<HexCellData>();
        }
        public static List<HexCellData> SetFeatureStatic(HexCell cell, HexCellFeature feature)
        {
            return _hexMapEditor.SetFeature(cell, feature);
        }

        public List<HexCellData> SetFeature(HexCell cell, HexCellFeature feature)
        {
            if ((!cell.IsGhostCell) 
                && ((!cell.IsUnderwater && feature != HexCellFeature.Dock) || (cell.IsUnderwater && (feature == HexCellFeature.Dock || feature == HexCellFeature.None)))
                && (!cell.HasRiver || feature == HexCellFeature.Bridge || feature == HexCellFeature.None))
            {
                //prevents flip between blocker and feature
               if(cell.FeatureType != feature || (cell.BlockerType == HexCellFeature.Mountain && feature == HexCellFeature.None))
               {
                    hexGrid.RemovePropsAndFeatures(cell);
                    if (feature != HexCellFeature.None)
                    {
                        StartCoroutine(SpawnFeatureDelayed(cell, feature, () =>
                        {
                            StartCoroutine(SpawnDecorationsDelayed(cell));
                        }));
                    }
                    else
                    {
                        StartCoroutine(SpawnDecorationsDelayed(cell));
                    }

                    List<HexCellData> hexCellData = new List<HexCellData>();
                    hexCellData.Add(cell.CellData);
                    return hexCellData;
                }
            }

            return new List<HexCellData>();
        }
        public static List<HexCellData> SetBlockerFeatureStatic(HexCell cell, HexCellFeature feature, HexDirection? dragDirection)
        {
            return _hexMapEditor.SetBlockerFeature(cell, feature, dragDirection);
        }

        public List<HexCellData> SetBlockerFeature(HexCell cell, HexCellFeature feature, HexDirection? dragDirection)
        {
            if ((!cell.IsGhostCell) && cell.Elevation > 0 && !cell.HasRiver && cell.BlockerType != feature)
            {
                hexGrid.RemovePropsAndFeatures(cell);

                if(dragDirection != null && feature != HexCellFeature.None && !cell.HasMountainRidge)
                {
                    HexCell otherCell = cell.GetNeighbor(((HexDirection)dragDirection).Opposite());
                    if (otherCell != null && (!otherCell.IsGhostCell) && otherCell.Elevation > 0 && !otherCell.HasRiver && cell.BlockerType != feature)
                    {
                        hexGrid.SpawnMountainRidge(cell, otherCell);
                    }
                }

                if (feature != HexCellFeature.None)
                {
                    StartCoroutine(SpawnFeatureDelayed(cell, feature, () =>
                    {
                        StartCoroutine(SpawnDecorationsDelayed(cell));
                    }));
                }
                else
                {
                    StartCoroutine(SpawnDecorationsDelayed(cell));
                }

                List<HexCellData> hexCellData = new List<HexCellData>();
                hexCellData.Add(cell.CellData);
                return hexCellData;
            }

            return new List<HexCellData>();
        }
        public static List<HexCellData> SetSpecialStatic(HexCell cell)
        {
            return _hexMapEditor.SetSpecial(cell);
        }
        public List<HexCellData> SetSpecial(HexCell cell)
        {
            return new List<HexCellData>();
        }
        public static List<HexCellData> SetRiverStatic(HexCell cell, HexDirection dragDirection)
        {
            return _hexMapEditor.SetRiver(cell, dragDirection);
        }
        public List<HexCellData> SetRiver(HexCell cell, HexDirection dragDirection)
        {
            List<HexCellData> hexCellData = new List<HexCellData>();

            if ((!cell.IsGhostCell))
            {
                if (!cell.HasOutgoingRiver || cell.OutgoingRiver != dragDirection)
                {
                    hexCellData.Add(cell.CellData);
                    HexCell otherCell = cell.GetNeighbor(dragDirection);

                    bool updateCurrentBridge = (cell.FeatureType == HexCellFeature.Bridge);
                    bool updateOtherCellBridge = (otherCell.FeatureType == HexCellFeature.Bridge);

                    hexGrid.RemovePropsAndFeatures(cell);
                    hexGrid.RemovePropsAndFeatures(otherCell);

                    cell.SetOutgoingRiver(dragDirection);

                    //repaint rivers
                    hexGrid.RepaintRivers(cell);
                    hexCellData.Add(otherCell.CellData);

                    //repaint transitions and props
                    RepaintTransitions(cell);

                    if (updateCurrentBridge)
                    {
                        StartCoroutine(SpawnFeatureDelayed(cell, HexCellFeature.Bridge, () =>
                        {
                            StartCoroutine(SpawnDecorationsDelayed(cell));
                        }));
                    }
                    else
                    {
                        StartCoroutine(SpawnDecorationsDelayed(cell));
                    }

                    if (updateOtherCellBridge)
                    {
                        StartCoroutine(SpawnFeatureDelayed(otherCell, HexCellFeature.Bridge, () =>
                        {
                            StartCoroutine(SpawnDecorationsDelayed(otherCell));
                        }));
                    }
                    else
                    {
                        StartCoroutine(SpawnDecorationsDelayed(otherCell));
                    }
                }
            }

            return hexCellData;
        }
        public static List<HexCellData> RemoveRiverStatic(HexCell cell)
        {
            return _hexMapEditor.RemoveRiver(cell);
        }
        public List<HexCellData> RemoveRiver(HexCell cell)
        {
            List<HexCellData> hexCellData = new List<HexCellData>();

            if (cell.HasRiver)
            {
                hexCellData.Add(cell.CellData);
                HexCell outgoingNeighbor = cell.GetNeighbor(cell.OutgoingRiver);
                HexCell incomingNeighbor = cell.GetNeighbor(cell.IncomingRiver);

                bool updateCurrentBridge = (cell.FeatureType == HexCellFeature.Bridge);
                bool updateOutgoingCellBridge = false;
                bool updateIncomingCellBridge = false;

                hexGrid.RemovePropsAndFeatures(cell);

                if (outgoingNeighbor != null)
                {
                    hexGrid.RemovePropsAndFeatures(outgoingNeighbor);
                    updateOutgoingCellBridge = (outgoingNeighbor.FeatureType == HexCellFeature.Bridge);
                    hexCellData.Add(outgoingNeighbor.CellData);
                }
                if (incomingNeighbor != null)
                {
                    hexGrid.RemovePropsAndFeatures(incomingNeighbor);
                    updateIncomingCellBridge = (incomingNeighbor.FeatureType == HexCellFeature.Bridge);
                    hexCellData.Add(incomingNeighbor.CellData);
                }

                cell.RemoveRiver();

                //repaint rivers
                hexGrid.RepaintRivers(cell);

                //repaint transitions and props
                RepaintTransitions(cell);

                if (updateCurrentBridge)
                {
                    StartCoroutine(SpawnFeatureDelayed(cell, HexCellFeature.Bridge, () =>
                    {
                        StartCoroutine(SpawnDecorationsDelayed(cell));
                    }));
                }
                else
                {
                    StartCoroutine(SpawnDecorationsDelayed(cell));
                }
                if (updateOutgoingCellBridge)
                {
                    StartCoroutine(SpawnFeatureDelayed(outgoingNeighbor, HexCellFeature.Bridge, () =>
                    {
                        if(outgoingNeighbor != null)
                        {
                            StartCoroutine(SpawnDecorationsDelayed(outgoingNeighbor));
                        }
                    }));
                }
                else if (outgoingNeighbor != null)
                {
                    StartCoroutine(SpawnDecorationsDelayed(outgoingNeighbor));
                }
                if (updateIncomingCellBridge)
                {
                    StartCoroutine(SpawnFeatureDelayed(incomingNeighbor, HexCellFeature.Bridge, () =>
                    {
                        if (incomingNeighbor != null)
                        {
                            StartCoroutine(SpawnDecorationsDelayed(incomingNeighbor));
                        }
                    }));
                }
                else if (incomingNeighbor != null)
                {
                    StartCoroutine(SpawnDecorationsDelayed(incomingNeighbor));
                }
            }

            return hexCellData;
        }
        public static List<HexCellData> SetWaterStatic(HexCell cell, HexCellFeature feature)
        {
            return _hexMapEditor.SetWater(cell, feature);
        }
        public List<HexCellData> SetWater(HexCell cell, HexCellFeature blocker)
        {
            if (blocker == HexCellFeature.Terrain_Wall || blocker == HexCellFeature.Terrain_Wall_Low)
            {
                if (cell.BlockerType != blocker)
                {
                    hexGrid.RemovePropsAndFeatures(cell);
                    if (cell.Elevation > 0)
                    {
                        cell.Elevation = 0;
                    }
                    cell.SetBiome(HexCellBiome.Air);
                    cell.SetCurrentBiome(HexCellBiome.Air);
                    cell.SetBlocker(blocker);
                    cell.Refresh();

                    StartCoroutine(RepaintTransitionsDelayed(cell, true, true));

                    if (cell.IsBorder)
                    {
                        StartCoroutine(RepaintBorderCliffsDelayed(cell));
                    }

                    List<HexCellData> hexCellData = new List<HexCellData>();
                    hexCellData.Add(cell.CellData);
                    return hexCellData;
                }
            }

            return new List<HexCellData>();
        }
        public static List<HexCellData> SetGhostCellStatic(HexCell cell, bool setGhost)
        {
            return _hexMapEditor.SetGhostCell(cell, setGhost);
        }
        public List<HexCellData> SetGhostCell(HexCell cell, bool setGhost)
        {
            if (cell.IsGhostCell != setGhost)
            {
                if(setGhost || (!setGhost && !cell.IsMapEdge))
                {
                    hexGrid.RemovePropsAndFeatures(cell);

                    if (setGhost && cell.HasRiver)
                    {
                        cell.RemoveRiver(); //no river in ghost
                        hexGrid.RepaintRivers(cell);
                    }

                    cell.IsGhostCell = setGhost;
                    StartCoroutine(RefreshNeighborsDelayed(cell, () =>
                    {
                        StartCoroutine(RepaintTransitionsDelayed(cell, true, true));
                        StartCoroutine(RepaintBorderCliffsDelayed(cell));
                        StartCoroutine(RefreshCellDelayed(cell, () =>
                        {
                            if (!setGhost)
                            {
                                StartCoroutine(SpawnDecorationsDelayed(cell));
                            }
                        }));
                    }));

                    List<HexCellData> hexCellData = new List<HexCellData>();
                    hexCellData.Add(cell.CellData);
                    return hexCellData;
                }
            }

            return new List<HexCellData>();

        }
        public IEnumerator SpawnFeatureDelayed(HexCell cell, HexCellFeature feature, System.Action callback = null)
        {
            yield return new WaitForFixedUpdate();
            hexGrid.SpawnFeatureOrBlocker(cell, feature);
            callback?.Invoke();
        }
        public IEnumerator SpawnDecorationsDelayed(HexCell cell, System.Action callback = null)
        {
            yield return new WaitForFixedUpdate();
            hexGrid.SpawnCellDecorations(cell, cell.CurrentBiome);
            callback?.Invoke();
        }
        public IEnumerator RepaintTransitionsDelayed(HexCell cell, bool updateNeighborProps = false, bool forceRepaint = true, System.Action callback = null)
        {
            yield return new WaitForFixedUpdate();
            RepaintTransitions(cell, updateNeighborProps, forceRepaint);
            callback?.Invoke();
        }
        public IEnumerator RepaintBorderCliffsDelayed(HexCell cell, System.Action callback = null)
        {
            yield return new WaitForFixedUpdate();
            RepaintBorderCliffs(cell);
            callback?.Invoke();
        }
        public IEnumerator RefreshCellDelayed(HexCell cell, System.Action callback = null)
        {
            yield return new WaitForFixedUpdate();
            cell.Refresh();
            callback?.Invoke();
        }
        public IEnumerator RefreshNeighborsDelayed(HexCell cell, System.Action callback = null)
        {
            yield return new WaitForFixedUpdate();
            RefreshNeighbors(cell);
            callback?.Invoke();
        }
        public IEnumerator RepaintRiversDelayed(HexCell cell, System.Action callback = null)
        {
            yield return new WaitForFixedUpdate();
            hexGrid.RepaintRivers(cell);
            callback?.Invoke();
        }
        public static void RepaintTransitionsStatic(HexCell cell, bool updateNeighborProps = false, bool forceRepaint = true)
        {
            _hexMapEditor.RepaintTransitions(cell, updateNeighborProps, forceRepaint);
        }
        public void RepaintTransitions(HexCell cell, bool updateNeighborProps = false, bool forceRepaint = true)
        {
            hexGrid.RemoveProps(cell);
            hexGrid.RepaintAllTransitions(cell, forceRepaint);
            foreach (var neighbor in cell.neighbors)
            {
                if (neighbor != null)
                {
                    if (!neighbor.IsGhostCell & updateNeighborProps)
                    {
                        bool updateBridge = (neighbor.FeatureType == HexCellFeature.Bridge);
                        hexGrid.RemoveProps(neighbor);
                        hexGrid.RepaintAllTransitions(neighbor, forceRepaint);
                        if (!neighbor.IsGhostCell)
                        {
                            StartCoroutine(SpawnDecorationsDelayed(neighbor));
                            if (updateBridge)
                            {
                                StartCoroutine(SpawnFeatureDelayed(neighbor, HexCellFeature.Bridge));
                            }
                        }
                    }
                    else
                    {
                        hexGrid.RepaintAllTransitions(neighbor, forceRepaint);
                    }
                }
            }
        }


        public void RepaintBorderCliffs(HexCell cell)
        {
            hexGrid.RepaintAllBorderCliffs(cell);
        }
        public void RefreshNeighbors(HexCell cell)
        {
            foreach (var neighbor in cell.neighbors)
            {
                if (neighbor != null)
                {
                    neighbor.Refresh();
                }
            }
        }
    }
}
#endif
