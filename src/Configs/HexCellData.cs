using System;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// Everything a hex cell stores about itself, so that a cell can be copied, saved with the map
    /// or sent to other players (GeneratedNetworkCode writes these fields in a fixed order).
    /// </summary>
    [Serializable]
    public class HexCellData
    {
        public int cellNumber;
        public int chunkNumber;
        public int uOffset;
        public HexCoordinates coordinates;

        public int elevation;
        public int waterLevel;

        public bool isGhostCell;
        public bool isHalfOrThirdCell;

        public bool hasIncomingRiver;
        public bool hasOutgoingRiver;
        public HexDirection incomingRiver;
        public HexDirection outgoingRiver;

        public Color vertexColor;

        /// <summary>
        /// The biome the map generated; currentBiome, when not None, is what buildings changed it
        /// to, and previewBiome what a card preview shows.
        /// </summary>
        public HexCellBiome biome;
        public HexCellBiome currentBiome;
        public HexCellBiome previewBiome;

        public BuildingType buildingType;
        public MergedBuildingType mergedBuildingType;
        public ExtraCardType extraType;

        /// <summary>
        /// The feature the map generated and the one still standing; building over a feature
        /// clears currentFeatureType only.
        /// </summary>
        public HexCellFeature featureType;
        public HexCellFeature currentFeatureType;
        public HexCellFeature blockerType;

        public bool hasMountainRidge;
        [SerializeField]
        private HexDirection mountainRidge;

        /// <summary>
        /// One transition per direction, as HexCell.transitions: the edge transitions are kept
        /// under NE, E and SE (the other three edges belong to the neighbours); border cliffs of
        /// a ghost cell use all six.
        /// </summary>
        public HexCellTransition[] transitionTypes = new HexCellTransition[6];

        /// <summary>
        /// The direction of the mountain ridge that starts at this cell, or null if there is none.
        /// Setting it also sets hasMountainRidge.
        /// </summary>
        public HexDirection? mountainRidgeDirection
        {
            get { return hasMountainRidge ? mountainRidge : (HexDirection?)null; }
            set
            {
                hasMountainRidge = value.HasValue;
                mountainRidge = value.HasValue ? value.Value : HexDirection.NE;
            }
        }

        /// <summary>
        /// The water surface lies above the ground.
        /// </summary>
        public bool IsUnderwater { get { return waterLevel > elevation; } }

        public HexCellData()
        {
        }

        /// <summary>
        /// Copies every field; the transitions get their own array.
        /// </summary>
        public HexCellData(HexCellData other)
        {
            cellNumber = other.cellNumber;
            chunkNumber = other.chunkNumber;
            uOffset = other.uOffset;
            coordinates = other.coordinates;
            elevation = other.elevation;
            waterLevel = other.waterLevel;
            isGhostCell = other.isGhostCell;
            isHalfOrThirdCell = other.isHalfOrThirdCell;
            hasIncomingRiver = other.hasIncomingRiver;
            hasOutgoingRiver = other.hasOutgoingRiver;
            incomingRiver = other.incomingRiver;
            outgoingRiver = other.outgoingRiver;
            vertexColor = other.vertexColor;
            biome = other.biome;
            currentBiome = other.currentBiome;
            previewBiome = other.previewBiome;
            buildingType = other.buildingType;
            mergedBuildingType = other.mergedBuildingType;
            extraType = other.extraType;
            featureType = other.featureType;
            currentFeatureType = other.currentFeatureType;
            blockerType = other.blockerType;
            hasMountainRidge = other.hasMountainRidge;
            mountainRidge = other.mountainRidge;
            transitionTypes = other.transitionTypes != null
                ? (HexCellTransition[])other.transitionTypes.Clone()
                : new HexCellTransition[3];
        }
    }
}
