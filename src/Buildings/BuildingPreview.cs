/*
 * Drives the placement preview of a building or extra card on the hex map. It tints the preview
 * model's materials for buildable or blocked placement, and highlights the hex cells in range with
 * pooled points labels while summing the points the placement would score. A caller moves the
 * preview with UpdateBuildingPreview or UpdateExtraPreview, passing back the coordinate list the
 * previous call returned. The previous range is cleared first; then UpdateRange recolours each
 * cell and adds influence points from biome, buildings, blockers and map features. Merged
 * buildings, and Keeps when keepBuildingRange is above zero, stay out of the per-cell sum and are
 * added once per building by UpdateBigBuildingPreviewPoints. The hexCell property set by the
 * update methods is the state those helpers read.
 */
using System.Collections.Generic;
using System.Linq;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Map;
using TerraScape.UI;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace TerraScape.Buildings
{
    /// <summary>
    /// Component on the preview object. It owns the tint state of the listed renderers and the cell
    /// the preview currently sits on.
    /// </summary>
    public class BuildingPreview : MonoBehaviour
    {
        //color
        [Header("Color")]
        [SerializeField] private List<MeshRenderer> coloredMeshes = new List<MeshRenderer>();
        /// <summary>
        /// Skinned renderers are saved and tinted separately from coloredMeshes, with their own
        /// flattened colour list and their own running index.
        /// </summary>
        [SerializeField] private List<SkinnedMeshRenderer> coloredSkinnedMeshes = new List<SkinnedMeshRenderer>();
        [SerializeField] private Color notBuildableColor = new Color(1,0,0,1);
        [SerializeField] private Color buildableColor = new Color(0,1,0,1);
        /// <summary>
        /// When false, a buildable preview shows its saved original colours instead of
        /// buildableColor; a blocked preview is always painted notBuildableColor.
        /// </summary>
        [SerializeField] private bool tintIfBuildable = true;
        /// <summary>
        /// Shader colour property that is read when saving originals and written when tinting, on
        /// every material of every listed renderer.
        /// </summary>
        [SerializeField] private string shaderColorName = "_BaseColor";
        /// <summary>
        /// Last state applied by Colorize, compared against the argument to skip repainting. It
        /// starts true before any tint has been applied.
        /// </summary>
        private bool buildable = true;
        /// <summary>
        /// One entry per material of each non-null renderer, in list order. For example, renderers
        /// with 2 and 3 materials give 5 entries, and the second renderer's first material sits at
        /// index 2.
        /// </summary>
        private List<Color> originalColors = new List<Color>();
        private List<Color> originalSkinnedColors = new List<Color>();
        /// <summary>
        /// Set once the colour lists are filled. Colorize only repaints after this is true, because
        /// it reads originals by index.
        /// </summary>
        private bool originalColorsSaved = false;
        /// <summary>
        /// Guards against saving twice, since both Start and the first Colorize call may trigger
        /// the save.
        /// </summary>
        private bool startedSavingOriginalColors = false;

        // Other
        [Header("Other")]
        [SerializeField] private List<GameObject> hiddenObjects = new List<GameObject>();

        /// <summary>
        /// Mirrors the preview GameObject's own active flag. activeSelf ignores whether a parent is
        /// inactive.
        /// </summary>
        public bool IsActive
        {
            get => gameObject.activeSelf; 
            set => gameObject.SetActive(value);
        }
        
        public Vector3 position 
        { 
            get => transform.position;
            set => transform.position = value;
        }
        
        /// <summary>
        /// Placeable component on this object, looked up in Start. Until then the collision methods
        /// do nothing.
        /// </summary>
        public Placeable placeable { get; private set; }
        
        /// <summary>
        /// Cell the preview was last placed on. It is assigned by UpdateBuildingPreview and
        /// UpdateExtraPreview, and it is read by UpdateRange and UpdateBigBuildingPreviewPoints as
        /// the centre of the range.
        /// </summary>
        public HexCell hexCell { get; private set; }

        /// <summary>
        /// Captures the untinted colours before any tint can overwrite them. The Placeable lookup
        /// is skipped if the reference is already set.
        /// </summary>
        private void Start()
        {
            SaveOriginalColors();

            if (placeable == null) placeable = GetComponent<Placeable>();
        }

        /// <summary>
        /// Fills the two flattened colour lists in renderer order, then material order. Renderers
        /// that are null are skipped, so they add no entries.
        /// </summary>
        private void SaveOriginalColors()
        {
            if (!startedSavingOriginalColors)
            {
                startedSavingOriginalColors = true;
                for (int i = 0; i < coloredMeshes.Count; i++)
                {
                    if (coloredMeshes[i] != null)
                    {
                        // Renderer.materials hands back per-renderer material instances, so the
                        // colours read here are the ones later tinted on this renderer alone.
                        for (int j = 0; j < coloredMeshes[i].materials.Length; j++)
                        {
                            originalColors.Add(coloredMeshes[i].materials[j].GetColor(shaderColorName));
                        }
                    }
                }

                for (int i = 0; i < coloredSkinnedMeshes.Count; i++)
                {
                    if (coloredSkinnedMeshes[i] != null)
                    {
                        for (int j = 0; j < coloredSkinnedMeshes[i].materials.Length; j++)
                        {
                            originalSkinnedColors.Add(coloredSkinnedMeshes[i].materials[j].GetColor(shaderColorName));
                        }
                    }
                }

                originalColorsSaved = true;
            }
        }

        public void SetActive(bool active)
        {
            IsActive = active;   
        }

        /// <summary>
        /// Paints every listed material either the blocked colour, the buildable colour or its
        /// saved original. The parameter defaults to the blocked state.
        /// </summary>
        public void Colorize(bool buildable = false)
        {
            // Records whether the colours were already saved before this call, so that a save made
            // inside this call forces a first repaint.
            var originalSaved = originalColorsSaved;
            SaveOriginalColors();
            if (originalColorsSaved)
            {
                // Repaints only on the first call that completes the save, or when the buildable
                // state flips. Repeating the same state costs nothing.
                if (!originalSaved || buildable != this.buildable)
                {
                    this.buildable = buildable;
                    // The running index walks originalColors in the same renderer-then-material
                    // order used when saving. It stays aligned only while the renderer lists and
                    // their material counts match what was saved.
                    int index = 0;
                    for (int i = 0; i < coloredMeshes.Count; i++)
                    {
                        for (int j = 0; j < coloredMeshes[i].materials.Length; j++)
                        {
                            var newColor = originalColors[index];
                            // Blocked uses notBuildableColor. Buildable with tinting uses
                            // buildableColor. Buildable without tinting restores the saved
                            // original.
                            if(!buildable) newColor = notBuildableColor;
                            else if (buildable && tintIfBuildable)  newColor = buildableColor;
                            coloredMeshes[i].materials[j].SetColor(shaderColorName, newColor);
                            index++;
                        }
                    }

                    // The index is reset because the skinned renderers index their own list,
                    // originalSkinnedColors, from zero.
                    index = 0;
                    for (int i = 0; i < coloredSkinnedMeshes.Count; i++)
                    {
                        for (int j = 0; j < coloredSkinnedMeshes[i].materials.Length; j++)
                        {
                            var newColor = originalSkinnedColors[index];
                            if(!buildable) newColor = notBuildableColor;
                            else if (buildable && tintIfBuildable)  newColor = buildableColor;
                            coloredSkinnedMeshes[i].materials[j].SetColor(shaderColorName, newColor);
                            index++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calling it with no argument hides the listed objects.
        /// </summary>
        public void HideObjects(bool hide = true)
        {
            foreach (var obj in hiddenObjects)
            {
                // hide = true deactivates these objects and false activates them again.
                obj.SetActive(!hide);
            }
        }

        /// <summary>
        /// Turns the preview about the world Y axis by the given degrees. It then refreshes the
        /// collision list, because the rotated footprint may touch different placeables.
        /// </summary>
        public void Rotate(int rotationDegree)
        {
            transform.Rotate(0, rotationDegree, 0);
            UpdateCollidables();
        }

        /// <summary>
        /// Asks the Placeable to recompute which placeables it overlaps. It does nothing if no
        /// Placeable was found.
        /// </summary>
        public void UpdateCollidables()
        {
            Placeable placeable = this.placeable;
            if(placeable != null) placeable.UpdateCollidingPlaceables();
        }
        
        /// <summary>
        /// Only a blocked state does anything here: it makes the Placeable drop its colliding list.
        /// Passing true leaves that list untouched.
        /// </summary>
        public void UpdateCollidables(bool buildable)
        {
            if (buildable == false)
            {
                Placeable placeable = this.placeable;
                if (placeable != null) placeable.ForgetCollidingPlaceables();
            }
        }


        /// <summary>
        /// Moves the building preview to hexCell and returns the points the placement would score.
        /// It takes back the previous call's range list and outputs the new one for the next call.
        /// The order matters: first the old cell's preview is undone, then the old range is
        /// cleared, then the new range is recoloured and summed, and only then are the centre-cell
        /// overrides for blocked placement or a changed biome applied on top.
        /// </summary>
        public int UpdateBuildingPreview(HexCell hexCell, bool buildable, Building currentBuilding, List<HexCoordinates> previewRangeCoordinates, 
            BuildingPreviewSettings buildingPreviewSettings, HexGrid hexGrid, out List<HexCoordinates> newRangeCoordinates)
        {
            //reset the state of the last preview
            if (this.hexCell != null)
            {
                // For a Keep with an extra range, the old cell's neighbours were previewed too, so
                // they get the same onPreview(true) call as the old cell.
                if (currentBuilding.buildingType == BuildingType.Keep &&
                    Configurations._configs.buildings.keepBuildingRange > 0)
                {
                    foreach (var neighbor in this.hexCell.neighbors)
                    {
                        neighbor.onPreview?.Invoke(neighbor, true);
                    }
                }

                this.hexCell.onPreview?.Invoke(this.hexCell, true);
            }
            
            // Must be assigned before UpdateRange, which reads this.hexCell as its centre.
            this.hexCell = hexCell;
            hexCell.onPreview?.Invoke(this.hexCell, false);
            
            var biomePoints = 0;
            newRangeCoordinates = new List<HexCoordinates>();
            // newRangeCoordinates is still empty here, so every previous coordinate counts as
            // outside the new range and is fully cleared: highlight, label and preview biome.
            ResetPreviousRange(previewRangeCoordinates, newRangeCoordinates, hexGrid);
            // UpdateRange replaces newRangeCoordinates with the real range list, and biomePoints
            // receives only the biome share of the total.
            var totalPoints = UpdateRange(currentBuilding,buildingPreviewSettings, hexGrid, out biomePoints, out newRangeCoordinates);
            
            // Runs after UpdateRange so that the blocked colour overrides the highlight
            // UpdateRange gave the centre cell.
            if (!buildable)
            {
                hexCell.pointsLabel?.HidePooledObject();
                
                hexCell.Highlight(true, buildingPreviewSettings.colorPreviewNotBuildable );
            }
            else
            {
                // The centre label gets the full breakdown: the total, the centre cell's biome and
                // its biome share, the base points and the building's quality points.
                var qualityPoints = currentBuilding.qualityPoints;
                Game.currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(hexCell)
                    .SetTotalPoints(totalPoints, hexCell.CurrentBiome, biomePoints, currentBuilding.basePoints, qualityPoints);
                
                // Set after UpdateRange, which resets PreviewBiome to None on every cell in range,
                // including this one.
                if(currentBuilding.changeMapBiomeOnPreview) hexCell.PreviewBiome = currentBuilding.changedMapBiome;
            }

            // A Keep with keepBuildingRange above zero covers the centre's neighbours as well.
            // Each neighbour receives the same preview call and the biome or blocked colour as the
            // centre.
            if (currentBuilding.buildingType == BuildingType.Keep &&
                Configurations._configs.buildings.keepBuildingRange > 0)
            {
                foreach (var neighbor in hexCell.neighbors)
                {
                    neighbor.onPreview?.Invoke(neighbor, false);
                    if (buildable)
                    {
                        if (currentBuilding.changeMapBiomeOnPreview)
                            neighbor.PreviewBiome = currentBuilding.changedMapBiome;
                    }
                    else
                    {
                        neighbor.Highlight(true, buildingPreviewSettings.colorPreviewNotBuildable);
                    }

                    // Neighbours of a Keep show no points label of their own; their share is
                    // already in the centre's total.
                    neighbor.pointsLabel?.HidePooledObject();
                }
            }

            return totalPoints;
        }
        
        /// <summary>
        /// Previews an extra card on a single cell and returns the card's fixed points, whether or
        /// not the placement is allowed.
        /// </summary>
        public int UpdateExtraPreview(HexCell hexCell, bool buildable, ExtraCard currentExtraCard, List<HexCoordinates> previewRangeCoordinates, BuildingPreviewSettings buildingPreviewSettings, HexGrid hexGrid, out List<HexCoordinates> newRangeCoordinates)
        {
            // Unlike UpdateBuildingPreview, no onPreview calls are made for the old or the new
            // cell.
            this.hexCell = hexCell;

            var points = currentExtraCard.points;
            var additionalPoints = 0;
            
            // The range is just the target cell. The reset that follows therefore clears every
            // other cell of the previous range and keeps this one highlighted.
            newRangeCoordinates = new List<HexCoordinates>() {this.hexCell.Coordinates};
            ResetPreviousRange(previewRangeCoordinates, newRangeCoordinates, hexGrid);
            
            if (buildable)
            {
                // The biome share is passed as zero, since a card scores only its own points.
                Game.currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(hexCell).SetTotalPoints(points, hexCell.CurrentBiome, additionalPoints);
            
                if (currentExtraCard.changeMapBiomeOnPreview)
                {
                    hexCell.PreviewBiome = currentExtraCard.changedMapBiome;
                }
                
                // A demolition card marks the cell with its own highlight colour. Other card types
                // keep whatever highlight the cell already has.
                if(currentExtraCard.cardType == ExtraCardType.DestroyBuilding)
                {
                    hexCell.Highlight(true, buildingPreviewSettings.colorPreviewDemolition);
                }
            }
            else
            {
                hexCell.pointsLabel?.HidePooledObject();
                
                hexCell.Highlight(true, buildingPreviewSettings.colorPreviewNotBuildable);
            }
            
            return points;
        }
        
        /// <summary>
        /// Undoes the preview on cells of the previous range that fall outside the new one. It does
        /// nothing when the previous list is null, and it skips coordinates with no cell.
        /// </summary>
        private void ResetPreviousRange(List<HexCoordinates> previousRangeCoordinates, List<HexCoordinates> newRangeCoordinates, HexGrid hexGrid)
        {
            if (previousRangeCoordinates != null)
            {
                foreach (var coordinate in previousRangeCoordinates)
                {
                    HexCell cell = hexGrid.GetCell(coordinate);
                    if (cell != null)
                    {
                        // List.Contains is a linear search, so the cost grows with the product of
                        // both range sizes.
                        if (!newRangeCoordinates.Contains(coordinate))
                        {
                            // Turning the highlight off is paired with a fully transparent white
                            // colour.
                            cell.Highlight(false, new Color(1,1,1,0));
                            cell.pointsLabel?.HidePooledObject();
                            cell.PreviewBiome = HexCellBiome.None;
                        }
                        else if(cell.MergedBuildingType != MergedBuildingType.None)
                        {
                            // A cell that stays in range but holds a merged building loses its
                            // label. That building's points are shown once per building, on a
                            // label placed by UpdateBigBuildingPreviewPoints.
                            cell.pointsLabel?.HidePooledObject();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Recolours every non-ghost cell within range of hexCell and sums the points: the
        /// building's base points, plus biome, building, blocker and feature influences. Merged
        /// buildings, and Keeps when keepBuildingRange is above zero, are only flagged here, so
        /// their points can be added once per building afterwards. additionalPoints receives only
        /// the biome share.
        /// </summary>
        private int UpdateRange(Building currentBuilding, BuildingPreviewSettings buildingPreviewSettings, HexGrid hexGrid, out int additionalPoints, out List<HexCoordinates> newRangeCoordinates)
        {
            int totalPoints = currentBuilding.basePoints;
            int biomePoints = 0;
            additionalPoints = 0;
            int previewRange = currentBuilding.range;
            if (currentBuilding.buildingType == BuildingType.Keep)
            { 
                // A Keep reaches at least keepBuildingRange. For example, range 1 with
                // keepBuildingRange 2 previews 2 rings.
                previewRange = Mathf.Max(previewRange, Configurations._configs.buildings.keepBuildingRange);
            }
            newRangeCoordinates = hexCell.GetCellCoordsInRange(previewRange);

            bool foundMergedBuilding = false;
            bool foundBuilding = false;
            
            foreach (var coordinate in newRangeCoordinates)
            {
                HexCell cell = hexGrid.GetCell(coordinate);
                // Ghost cells and missing cells get no highlight, no label and no points.
                if(cell != null && !cell.IsGhostCell)
                {
                    var mapFeaturePoints = 0;
                    var buildingFeaturePoints = 0;
                    var districtPoints = 0;

                    // Clears any biome preview left on the cell. UpdateBuildingPreview sets the
                    // centre's biome again afterwards.
                    cell.PreviewBiome = HexCellBiome.None;
                    
                    // The cells the building itself occupies: the centre, plus its neighbours for
                    // a Keep with an extra range.
                    if (cell == hexCell || 
                        (currentBuilding.buildingType == BuildingType.Keep && 
                         Configurations._configs.buildings.keepBuildingRange > 0 && 
                         hexCell.neighbors.Contains(cell)))
                    {
                        // Every occupied cell uses the centre's biome, not its own. So for a Keep
                        // with a biome influence of 2 and six valid neighbours, 7 × 2 = 14 points
                        // are added.
                        if (hexCell.CurrentBiome != HexCellBiome.None && currentBuilding.HasInfluencePointsForMapBiome(hexCell.CurrentBiome))
                        {
                            var biomePoint = currentBuilding.GetInfluencePointsForMapBiome(hexCell.CurrentBiome);
                            biomePoints += biomePoint;
                            totalPoints += biomePoint;
                            additionalPoints += biomePoint;

                            // A zero influence uses the plain buildable colour. Otherwise the
                            // colour follows the sign of the running biome sum.
                            cell.Highlight(true, biomePoint == 0
                                ? buildingPreviewSettings.colorPreviewBuildable
                                : biomePoints > 0 ? buildingPreviewSettings.colorPreviewBuildableBiomePositive : buildingPreviewSettings.colorPreviewBuildableBiomeNegative, false);
                        }
                        else
                        {
                            cell.Highlight(true, buildingPreviewSettings.colorPreviewBuildable, false);
                        }
                    }
                    
                    else if (cell.BuildingType != BuildingType.None)
                    {
                        // A single-cell building in range: its influence is added per cell.
                        if (currentBuilding.HasInfluencePointsForBuilding(cell.BuildingType))
                        {
                            var additionalPoint = currentBuilding.GetInfluencePointsForBuilding(cell.BuildingType);

                            Color highlightColor;
                            // The highlighted positive colour applies only when the influence is
                            // positive and the building marks this type for highlighting.
                            if (additionalPoint > 0 && currentBuilding.HasHighlightInfluencePointsForBuilding(cell.BuildingType))
                            {
                                highlightColor = buildingPreviewSettings.colorRangeBuildingPositiveHighlighted;
                            }
                            else
                            {
                                highlightColor = additionalPoint == 0 ? buildingPreviewSettings.colorRangeBuildingNeutral
                                                        : additionalPoint > 0 ? buildingPreviewSettings.colorRangeBuildingPositive : buildingPreviewSettings.colorRangeBuildingNegative;
                            }
                            
                            cell.Highlight(true, highlightColor,true);

                            // An existing Keep spans several cells, so it is flagged instead of
                            // being counted here. The big-building pass adds it once.
                            if (cell.BuildingType == BuildingType.Keep &&
                                Configurations._configs.buildings.keepBuildingRange > 0)
                            {
                                foundBuilding = true;
                            }
                            else
                            {
                                buildingFeaturePoints = additionalPoint;
                                totalPoints += additionalPoint;
                            }
                        }
                        else
                        {
                            // A building with no influence entry gets a neutral highlight and no
                            // label.
                            cell.pointsLabel?.HidePooledObject();
                            cell.Highlight(true, buildingPreviewSettings.colorRangeBuildingNeutral,true);
                        }
                    }
                    else if (cell.MergedBuildingType != MergedBuildingType.None)
                    {
                        var type = cell.MergedBuildingType;
                        // A merged building's points are never added per cell. Only its colour is
                        // set here, and the flag triggers the per-building pass.
                        if (currentBuilding.HasInfluencePointsForMergedBuilding(type))
                        {
                            var additionalPoint = currentBuilding.GetInfluencePointsForMergedBuilding(type);
                            foundMergedBuilding = true;
                            
                            cell.Highlight(true, additionalPoint  == 0 ? buildingPreviewSettings.colorRangeMergedBuildingNeutral
                                                     : additionalPoint > 0 ? buildingPreviewSettings.colorRangeMergedBuildingPositive : buildingPreviewSettings.colorRangeMergedBuildingNegative,true);
                        }
                        else
                        {
                            cell.pointsLabel?.HidePooledObject();
                            cell.Highlight(true, buildingPreviewSettings.colorRangeMergedBuildingNeutral,true);
                        }
                    }
                    else
                    {
                        // A cell with no building is scored from its blocker and its map feature.
                        // Both can contribute to the same cell.
                        var additionalPoint = 0;
                        var highlightBlockerMapFeature = false;
                        // additionalPoint keeps the blocker's points. The feature step below reads
                        // it both to pass on the label and to decide whether to blank the label.
                        if (cell.BlockerType != HexCellFeature.None)
                        {
                            if (currentBuilding.HasInfluencePointsForMapFeature(cell.BlockerType))
                            {
                                additionalPoint = currentBuilding.GetInfluencePointsForMapFeature(cell.BlockerType);
                                totalPoints += additionalPoint;
                                
                                Color highlightColor;
                                if (additionalPoint > 0 && currentBuilding.HasHighlightInfluencePointsForMapFeature(cell.BlockerType))
                                {
                                    highlightColor = buildingPreviewSettings.colorRangeMapPositiveHighlight;
                                    highlightBlockerMapFeature = true;
                                }
                                else
                                {
                                    highlightColor = additionalPoint == 0 ? buildingPreviewSettings.colorRangeMapNeutral
                                     : additionalPoint > 0 ? buildingPreviewSettings.colorRangeMapPositive : buildingPreviewSettings.colorRangeMapNegative;
                                }

                                cell.Highlight(true, highlightColor, true);
                                mapFeaturePoints = additionalPoint;
                            }
                            else
                            {
                                cell.pointsLabel?.HidePooledObject();
                                cell.Highlight(true, buildingPreviewSettings.colorRangeMapNeutral, true);
                            }
                        }
                        
                        if (cell.CurrentFeatureType != HexCellFeature.None)
                        {
                            if(currentBuilding.HasInfluencePointsForMapFeature(cell.CurrentFeatureType))
                            {
                                var featureAdditionPoints = currentBuilding.GetInfluencePointsForMapFeature(cell.CurrentFeatureType);
                                totalPoints += featureAdditionPoints;

                                Color highlightColor;
                                // A blocker that was already shown as highlighted keeps the
                                // highlighted colour even when the feature alone would not earn
                                // it.
                                if (highlightBlockerMapFeature || featureAdditionPoints > 0 && currentBuilding.HasHighlightInfluencePointsForMapFeature(cell.CurrentFeatureType))
                                {
                                    highlightColor = buildingPreviewSettings.colorRangeMapPositiveHighlight;
                                }
                                else
                                {
                                    highlightColor = featureAdditionPoints == 0 ? buildingPreviewSettings.colorRangeMapNeutral
                                        : featureAdditionPoints > 0 ? buildingPreviewSettings.colorRangeMapPositive : buildingPreviewSettings.colorRangeMapNegative;
                                }
                                
                                cell.Highlight(true, highlightColor, true);
                                // Feature points go to the label's district slot, and the
                                // blocker's points are repeated into the map slot.
                                districtPoints = featureAdditionPoints;
                                mapFeaturePoints = additionalPoint;
                            }
                            else if (additionalPoint == 0)
                            {
                                // A feature with no influence blanks the cell only if the blocker
                                // added nothing.
                                cell.pointsLabel?.HidePooledObject();
                                cell.Highlight(true, buildingPreviewSettings.colorRangeMapNeutral, true);
                            }
                        }
                        else if(cell.CurrentFeatureType == HexCellFeature.None && cell.BlockerType == HexCellFeature.None)
                        {
                            // An empty cell with neither a blocker nor a feature gets the plain
                            // range colour.
                            cell.pointsLabel?.HidePooledObject();
                            cell.Highlight(true, buildingPreviewSettings.colorRange, true);
                        }
                    }

                    // A label is requested for every valid cell in range, whichever branch ran
                    // above, carrying the building, feature and blocker breakdown.
                    Game.currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(cell)
                        .SetPoints(buildingFeaturePoints, cell.BuildingType, districtPoints, cell.CurrentFeatureType, mapFeaturePoints, cell.BlockerType);
                }
            }

            // The per-building pass runs only if at least one flagged building was seen in range.
            if (foundMergedBuilding || foundBuilding)
            {
                totalPoints += UpdateBigBuildingPreviewPoints(currentBuilding, buildingPreviewSettings, hexGrid);
            }
            
            return totalPoints;
        }

        /// <summary>
        /// Adds each merged building or Keep in range once, however many of its cells fall inside
        /// the range, and places that building's points label. For example, a merged building with
        /// 3 cells in range and an influence of 2 adds 2, not 6. It scans currentBuilding.range
        /// around hexCell.
        /// </summary>
        private int UpdateBigBuildingPreviewPoints(Building currentBuilding, BuildingPreviewSettings buildingPreviewSettings, HexGrid hexGrid)
        {
            int totalPoints = 0;
            
            var coordinates = hexCell.GetCellCoordsInRange(currentBuilding.range);
            List<BigBuildingPreviewData> foundInRangeMergedBuildings = new List<BigBuildingPreviewData>();
            
            foreach (HexCoordinates coordinate in coordinates)
            {
                var cell = hexGrid.GetCell(coordinate);
                // The centre cell is excluded along with ghost and missing cells.
                if (cell != null && !cell.IsGhostCell && cell != hexCell)
                {
                    if (cell.MergedBuildingType != MergedBuildingType.None || cell.BuildingType == BuildingType.Keep)
                    {
                        // Cells are grouped by builtObjectId, so every cell of one built object
                        // goes into a single entry.
                        var preview = foundInRangeMergedBuildings.FindIndex(x => x.buildingId == cell.builtObjectId);
                        if (preview < 0)
                        {
                            // The first cell seeds the entry with a count of 1, its position and
                            // itself as the nearest cell.
                            BigBuildingPreviewData data = new BigBuildingPreviewData(cell.builtObjectId, cell, cell.Position, 1, cell, float.MaxValue);
                            foundInRangeMergedBuildings.Add(data);
                        }
                        else
                        {
                            var data = foundInRangeMergedBuildings[preview];
                            data.cellAggregatedPosition += cell.Position;
                            data.cellCount++;
                            // Later cells add their position and count. The entry's nearestCell
                            // moves to any cell closer to the preview centre than the recorded
                            // distance.
                            var distance = Vector3.Distance(hexCell.WorldPosition, cell.WorldPosition);
                            if (distance < data.smallestDistance)
                            {
                                data.nearestCell = cell;
                                data.smallestDistance = distance;
                            }
                            foundInRangeMergedBuildings[preview] = data;
                        }
                    }
                }
            }

            if (foundInRangeMergedBuildings.Count > 0)
            {
                // Ids are matched against the local player's built merged buildings first, then
                // against the player's built Keeps.
                var builtMergedBuildings = Game.currentGame.localPlayer.GetBuiltMergedBuildings();
                var builtBuildings = Game.currentGame.localPlayer.GetBuiltBuildings().GetAllByType(BuildingType.Keep);

                for (int i = 0; i < foundInRangeMergedBuildings.Count; i++)
                {
                    //merged buildings
                    var index = builtMergedBuildings.FindIndex(x =>
                        x.mergedBuildingId.Equals(foundInRangeMergedBuildings[i].buildingId));

                    // An id that is found among the merged buildings is handled there and is never
                    // checked against the Keeps.
                    if (index > -1)
                    {
                        var builtMergedBuilding = builtMergedBuildings[index];
                        if (builtMergedBuilding.buildingType != MergedBuildingType.None)
                        {
                            var points = currentBuilding.GetInfluencePointsForMergedBuilding(
                                builtMergedBuilding.buildingType);

                            // Zero influence adds nothing and places no label.
                            if (points != 0)
                            {
                                totalPoints += points;
                                var centerCell = hexGrid.GetCell(builtMergedBuilding.centerCoordinates);

                                var pointsLabel = Game.currentGame.gameMenu.inWorldUiPoolingSystem
                                    .GetPooledPointsLabel(foundInRangeMergedBuildings[i].nearestCell);
                                pointsLabel.SetMergedBuildingRangePoints(points, builtMergedBuilding.buildingType);

                                // CellCenter averages only the cells that are in range. For
                                // example, cells at x = 0, 2 and 4 put the label at x = 2.
                                if (buildingPreviewSettings.mergedBuildingPointsPosition ==
                                    MergedBuildingPointsPosition.CellCenter)
                                {
                                    var newPointsLabelPosition = foundInRangeMergedBuildings[i]
                                                                     .cellAggregatedPosition /
                                                                 foundInRangeMergedBuildings[i].cellCount;
                                    pointsLabel.SetCustomPosition(newPointsLabelPosition);
                                }
                                else if (buildingPreviewSettings.mergedBuildingPointsPosition ==
                                         MergedBuildingPointsPosition.BetweenCells)
                                {
                                    // BetweenCells averages the merged building's centre with the
                                    // outer cells its rotated formation fills, whether or not they
                                    // are in range.
                                    var mergedBuildingFormation = Configurations._configs.mergedBuildings
                                        .GetMergedBuildingByType(builtMergedBuilding.buildingType).GetRotatedFormation(
                                            builtMergedBuilding.directionRotation);

                                    Vector3 combinedPosition = hexGrid.GetCell(builtMergedBuilding.centerCoordinates)
                                        .Position;
                                    // The counter starts at 1 for the centre cell. A formation
                                    // with 2 outer buildings therefore divides the summed
                                    // positions by 3.
                                    int counter = 1;
                                    // outerBuildings is indexed by each HexDirection's integer
                                    // value.
                                    foreach (HexDirection direction in System.Enum.GetValues(typeof(HexDirection)))
                                    {
                                        if (mergedBuildingFormation.outerBuildings[(int) direction] !=
                                            BuildingType.None)
                                        {
                                            combinedPosition += centerCell.GetNeighbor(direction).Position;
                                            counter++;
                                        }
                                    }

                                    var newPointsLabelPosition = combinedPosition / counter;
                                    pointsLabel.SetCustomPosition(newPointsLabelPosition);
                                }
                            }
                        }
                    }
                    else
                    {
                        //buildings
                        var buildingIndex = builtBuildings.FindIndex(x =>
                            x.buildingId.Equals(foundInRangeMergedBuildings[i].buildingId));
                        // A Keep that is not among the player's built Keeps adds nothing.
                        if (buildingIndex > -1)
                        {
                            var builtBuilding = builtBuildings[buildingIndex];

                            var points =
                                currentBuilding.GetInfluencePointsForBuilding(BuildingType.Keep);

                            if (points != 0)
                            {
                                totalPoints += points;

                                var pointsLabel = Game.currentGame.gameMenu.inWorldUiPoolingSystem
                                    .GetPooledPointsLabel(foundInRangeMergedBuildings[i].nearestCell);
                                pointsLabel.SetBuildingRangePoints(points, BuildingType.Keep);

                                if (buildingPreviewSettings.mergedBuildingPointsPosition ==
                                    MergedBuildingPointsPosition.CellCenter)
                                {
                                    var newPointsLabelPosition = foundInRangeMergedBuildings[i]
                                                                     .cellAggregatedPosition /
                                                                 foundInRangeMergedBuildings[i].cellCount;
                                    pointsLabel.SetCustomPosition(newPointsLabelPosition);
                                }
                                else if (buildingPreviewSettings.mergedBuildingPointsPosition ==
                                         MergedBuildingPointsPosition.BetweenCells)
                                {
                                    // For a Keep, BetweenCells puts the label at the Keep's own
                                    // recorded cell.
                                    var newPointsLabelPosition = hexGrid.GetCell(builtBuilding.coordinates)
                                        .Position;
                                    pointsLabel.SetCustomPosition(newPointsLabelPosition);
                                }
                            }
                        }
                    }
                }
            }

            // Only the big-building points are returned; UpdateRange adds them to its own total.
            return totalPoints;
        }

        /// <summary>
        /// Running totals per built object during the scan. It is a class, so the entry fetched
        /// from the list is the same object that gets updated.
        /// </summary>
        private class BigBuildingPreviewData
        {
            public string buildingId = "";
            public HexCell builtCell;
            public Vector3 cellAggregatedPosition = Vector3.zero;
            public int cellCount = 0;
            public HexCell nearestCell = null;
            public float smallestDistance = float.MaxValue;

            public BigBuildingPreviewData(string buildingId, HexCell builtCell, Vector3 cellAggregatedPosition, int cellCount, HexCell nearestCell, float smallestDistance)
            {
                this.buildingId = buildingId;
                this.builtCell = builtCell;
                this.cellAggregatedPosition = cellAggregatedPosition;
                this.cellCount = cellCount;
                this.nearestCell = nearestCell;
                this.smallestDistance = smallestDistance;
            }
        }
    }
}
