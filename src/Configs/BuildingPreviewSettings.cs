using System;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// Where the points label of a merged building or keep in range of a preview is placed.
    /// </summary>
    public enum MergedBuildingPointsPosition
    {
        /// <summary>
        /// At the average of the cells of the structure that are in range.
        /// </summary>
        CellCenter,
        /// <summary>
        /// At the average of all cells of the structure.
        /// </summary>
        BetweenCells
    }

    /// <summary>
    /// How a card preview moves and which colours it gives the cells it covers and scores.
    /// </summary>
    [Serializable]
    public class BuildingPreviewSettings
    {
        [Header("Preview")]
        public bool hidePreviewIfNotBuildable;
        public bool colorizePreview = true;
        /// <summary>
        /// Share of the remaining way the preview moves per second towards the hovered cell.
        /// </summary>
        public float previewPositioningLerpFactor = 20f;
        public MergedBuildingPointsPosition mergedBuildingPointsPosition;

        [Header("Target cell")]
        public Color colorPreviewBuildable = Color.white;
        public Color colorPreviewBuildableBiomePositive = Color.green;
        public Color colorPreviewBuildableBiomeNegative = Color.red;
        public Color colorPreviewNotBuildable = Color.red;
        public Color colorPreviewDemolition = Color.red;

        [Header("Range")]
        public Color colorRange = Color.white;
        public Color colorRangeBuildingNeutral = Color.white;
        public Color colorRangeBuildingPositive = Color.green;
        public Color colorRangeBuildingPositiveHighlighted = Color.green;
        public Color colorRangeBuildingNegative = Color.red;
        public Color colorRangeMergedBuildingNeutral = Color.white;
        public Color colorRangeMergedBuildingPositive = Color.green;
        public Color colorRangeMergedBuildingNegative = Color.red;
        public Color colorRangeMapNeutral = Color.white;
        public Color colorRangeMapPositive = Color.green;
        public Color colorRangeMapPositiveHighlight = Color.green;
        public Color colorRangeMapNegative = Color.red;
    }
}
