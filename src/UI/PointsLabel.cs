using System;
using System.Collections.Generic;
using System.Linq;
using TerraScape.Configs;
using TerraScape.Map;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    /// <summary>
    /// Static score label of the building preview. On the previewed cell it shows the total with
    /// the biome share and the quality frame; on cells in range it shows one row per influence
    /// (feature, blocker, building, merged building) that is not zero. When the building is
    /// placed, the values move to the animated labels and this label returns to the pool. The
    /// cell it sits on points back to it through HexCell.pointsLabel.
    /// </summary>
    public class PointsLabel : PooledUiElement
    {
        #region ui elements
        [Header("Settings")]
        [SerializeField]
        private Color colorPos = Color.green;
        [SerializeField]
        private Color colorNeg = Color.red;

        [Header("Total")]
        [SerializeField]
        private RectTransform pointsTotal;
        [SerializeField]
        private TextMeshProUGUI pointsTotalText;
        [SerializeField]
        private RectTransform biomeRect;
        [SerializeField]
        private TextMeshProUGUI pointsBiomeText;
        [SerializeField]
        private Image biomeImage;

        [Header("Qualities")]
        [SerializeField]
        private RectTransform defaultQualityRect;
        [SerializeField]
        private List<QualityRect> qualityRects = new List<QualityRect>();

        [Header("Range")]
        [SerializeField]
        private RectTransform pointsRange;
        [SerializeField]
        private RectTransform featureRect;
        [SerializeField]
        private TextMeshProUGUI pointsRangeFeatureText;
        [SerializeField]
        private Image featureImage;
        [SerializeField]
        private RectTransform blockerRect;
        [SerializeField]
        private TextMeshProUGUI pointsRangeBlockerText;
        [SerializeField]
        private Image blockerImage;
        [SerializeField]
        private RectTransform buildingRect;
        [SerializeField]
        private TextMeshProUGUI pointsRangeBuildingText;
        [SerializeField]
        private Image buildingImage;
        [SerializeField]
        private RectTransform mergedBuildingRect;
        [SerializeField]
        private TextMeshProUGUI pointsRangeMergedBuildingText;
        [SerializeField]
        private Image mergedBuildingImage;
        #endregion

        #region props
        private int totalPoints;
        private int biomePoints;
        private int basePoints;
        private int qualityPoints;
        private bool hasTotal;

        private int rangeFeaturePoints;
        private int rangeBlockerPoints;
        private int rangeBuildingPoints;
        private int rangeMergedBuildingPoints;
        private HexCellFeature featureType = HexCellFeature.None;
        private HexCellFeature blockerType = HexCellFeature.None;
        private BuildingType buildingType = BuildingType.None;
        private MergedBuildingType mergedBuildingType = MergedBuildingType.None;

        public bool HasRangePoints
        {
            get
            {
                return rangeFeaturePoints != 0 || rangeBlockerPoints != 0 ||
                    rangeBuildingPoints != 0 || rangeMergedBuildingPoints != 0;
            }
        }
        #endregion

        #region interface
        public override HexCell GetHexCell()
        {
            return _hexCell;
        }

        /// <summary>
        /// Moves the label to the cell; the cell it left no longer refers to it.
        /// </summary>
        public override void SetHexCell(HexCell hexCell)
        {
            if (_hexCell != null && _hexCell.pointsLabel == this)
            {
                _hexCell.pointsLabel = null;
            }
            _hexCell = hexCell;
            if (_hexCell != null)
            {
                _hexCell.pointsLabel = this;
            }
        }

        public override void ActivateContent(bool activate = true, Action callback = null, bool tryUseHook = true)
        {
            base.ActivateContent(activate, callback, tryUseHook);
            if (!activate)
            {
                HidePooledObject();
            }
        }
        #endregion

        #region total
        /// <summary>
        /// Shows the score of the previewed building. biomePoints is the share the cell's biome
        /// adds; qualityPoints is the building's budget that picks the quality frame.
        /// </summary>
        public void SetTotalPoints(int totalPoints, HexCellBiome biome, int biomePoints, int basePoints = 0, int qualityPoints = 0)
        {
            this.totalPoints = totalPoints;
            this.biomePoints = biomePoints;
            this.basePoints = basePoints;
            this.qualityPoints = qualityPoints;
            hasTotal = true;

            pointsTotalText.text = totalPoints.ToString();
            pointsTotal.gameObject.SetActive(true);

            biomeRect.gameObject.SetActive(biomePoints != 0);
            if (biomePoints != 0)
            {
                SetPoints(pointsBiomeText, biomePoints);
                if (biome != HexCellBiome.None)
                {
                    biomeImage.sprite = Configurations._configs.mapBiomes.GetBiomeByType(biome).image;
                }
            }

            EnableQualityRect();
            ActivateContent();
        }

        /// <summary>
        /// Falls back to the default frame for zero or negative points, a missing budget or a
        /// quality without an entry.
        /// </summary>
        private void EnableQualityRect()
        {
            RectTransform current = defaultQualityRect;
            if (totalPoints > 0 && qualityPoints > 0)
            {
                PointsQuality quality = Configurations._configs.buildings.GetPointsQuality(totalPoints, qualityPoints);
                QualityRect? match = qualityRects.Cast<QualityRect?>().FirstOrDefault(rect => rect.Value.quality == quality);
                if (match != null)
                {
                    current = match.Value.qualityRect;
                }
            }

            defaultQualityRect.gameObject.SetActive(current == defaultQualityRect);
            foreach (QualityRect qualityRect in qualityRects)
            {
                qualityRect.qualityRect.gameObject.SetActive(current == qualityRect.qualityRect);
            }
        }
        #endregion

        #region range
        /// <summary>
        /// The range influences of one cell in range of the preview; zero hides that row. The
        /// total stays hidden unless SetTotalPoints was called for this cell.
        /// </summary>
        public void SetPoints(int buildingPoints, BuildingType buildingType, int featurePoints, HexCellFeature featureType, int blockerPoints, HexCellFeature blockerType)
        {
            pointsTotal.gameObject.SetActive(hasTotal);
            SetBuildingRangePoints(buildingPoints, buildingType);
            SetFeatureRangePoints(featurePoints, featureType);
            SetBlockerRangePoints(blockerPoints, blockerType);
        }

        public void SetBuildingRangePoints(int buildingPoints, BuildingType buildingType = BuildingType.None)
        {
            rangeBuildingPoints = buildingPoints;
            if (buildingPoints != 0 && buildingType != BuildingType.None)
            {
                this.buildingType = buildingType;
                buildingImage.sprite = Configurations._configs.buildings.GetBuildingByType(buildingType).image;
            }
            SetRow(buildingRect, pointsRangeBuildingText, buildingPoints);
        }

        public void SetMergedBuildingRangePoints(int mergedBuildingPoints, MergedBuildingType mergedBuildingType = MergedBuildingType.None)
        {
            rangeMergedBuildingPoints = mergedBuildingPoints;
            if (mergedBuildingPoints != 0 && mergedBuildingType != MergedBuildingType.None)
            {
                this.mergedBuildingType = mergedBuildingType;
                mergedBuildingImage.sprite = Configurations._configs.mergedBuildings.GetMergedBuildingByType(mergedBuildingType).image;
            }
            SetRow(mergedBuildingRect, pointsRangeMergedBuildingText, mergedBuildingPoints);
        }

        private void SetFeatureRangePoints(int featurePoints, HexCellFeature featureType)
        {
            rangeFeaturePoints = featurePoints;
            if (featurePoints != 0 && featureType != HexCellFeature.None)
            {
                this.featureType = featureType;
                featureImage.sprite = Configurations._configs.mapFeatures.GetMapFeatureByType(featureType).image;
            }
            SetRow(featureRect, pointsRangeFeatureText, featurePoints);
        }

        private void SetBlockerRangePoints(int blockerPoints, HexCellFeature blockerType)
        {
            rangeBlockerPoints = blockerPoints;
            if (blockerPoints != 0 && blockerType != HexCellFeature.None)
            {
                this.blockerType = blockerType;
                blockerImage.sprite = Configurations._configs.mapFeatures.GetMapFeatureByType(blockerType).image;
            }
            SetRow(blockerRect, pointsRangeBlockerText, blockerPoints);
        }

        private void SetRow(RectTransform row, TextMeshProUGUI text, int points)
        {
            row.gameObject.SetActive(points != 0);
            if (points != 0)
            {
                SetPoints(text, points);
            }
            pointsRange.gameObject.SetActive(HasRangePoints);
            if (HasRangePoints)
            {
                ActivateContent();
            }
        }

        /// <summary>
        /// Positive values use colorPos with a plus sign, negative ones colorNeg.
        /// </summary>
        private void SetPoints(TextMeshProUGUI textElem, int points)
        {
            textElem.text = points > 0 ? "+" + points : points.ToString();
            textElem.color = points > 0 ? colorPos : points < 0 ? colorNeg : Color.white;
        }
        #endregion

        #region animation
        /// <summary>
        /// Hands the score over to the animated label of the built cell, which counts up through
        /// range steps and calls onCountFinished at the end; this label then returns to the pool.
        /// </summary>
        public void PrepareLabelAnimation(HexCell hexCell, int range, Action onCountFinished)
        {
            PointsLabelAnimated animated = InWorldUiPoolingSystem.pointsLabelPoolingSystem.GetPooledPointsLabelAnimated(hexCell, PointsLabelBuildingType.Building);
            animated.SetTotalPoints(totalPoints, range, biomePoints, basePoints, qualityPoints, onCountFinished);
            HidePooledObject();
        }

        /// <summary>
        /// Hands the range rows of this cell over to an animated range label tied to the built
        /// cell; this label then returns to the pool.
        /// </summary>
        public void PrepareRangeLabelAnimation(HexCell cell, HexCell buildingCell)
        {
            PointsRangeLabelAnimated animated = InWorldUiPoolingSystem.pointsLabelPoolingSystem.GetPooledPointsRangeLabelAnimated(cell, buildingCell);
            animated.SetFeatureRangePoints(rangeFeaturePoints, featureType);
            animated.SetBlockerRangePoints(rangeBlockerPoints, blockerType);
            animated.SetBuildingRangePoints(rangeBuildingPoints, buildingType);
            animated.SetMergedBuildingRangePoints(rangeMergedBuildingPoints, mergedBuildingType);
            animated.SetCustomPosition(customPosition);
            HidePooledObject();
        }
        #endregion

        #region hide
        protected override void Hide()
        {
            totalPoints = 0;
            biomePoints = 0;
            basePoints = 0;
            qualityPoints = 0;
            hasTotal = false;
            rangeFeaturePoints = 0;
            rangeBlockerPoints = 0;
            rangeBuildingPoints = 0;
            rangeMergedBuildingPoints = 0;
            featureType = HexCellFeature.None;
            blockerType = HexCellFeature.None;
            buildingType = BuildingType.None;
            mergedBuildingType = MergedBuildingType.None;

            pointsTotal.gameObject.SetActive(false);
            pointsRange.gameObject.SetActive(false);
            customPosition = null;
        }

        /// <summary>
        /// Leaves the cell and deactivates, which frees the label for the pool.
        /// </summary>
        public override void HidePooledObject()
        {
            SetHexCell(null);
            gameObject.SetActive(false);
            Hide();
        }
        #endregion

        [Serializable]
        private struct QualityRect
        {
            public PointsQuality quality;
            public RectTransform qualityRect;
        }
    }
}
