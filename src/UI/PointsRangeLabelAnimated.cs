/*
 * Shows a pooled label with four rows of range points: feature, blocker, building and merged
 * building. Each Set…RangePoints call with a non-zero value stores it, takes the row's icon from
 * the configs when a type is given, writes the number coloured by its sign, shows the row and
 * activates the label. A zero only hides that row. RangePoints and HasRangePoints read the four
 * stored values, which Hide sets back to zero when the label returns to the pool. PlayAnimations
 * detaches the label from its cells and restarts its tween animations.
 */
using DG.Tweening;
using System;
using TerraScape.Animations;
using TerraScape.Configs;
using TerraScape.Map;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class PointsRangeLabelAnimated : PooledUiElement
    {
        #region ui elements
        [SerializeField]
        private RectTransform pointsRange;
        [Header("Settings")]
        [SerializeField]
        private Color colorPos = Color.green;
        [SerializeField]
        private Color colorNeg = Color.red;

        #region feature
        [Space(10)]
        [SerializeField]
        private RectTransform featureRect;
        [SerializeField]
        private TextMeshProUGUI pointsRangeFeatureText;
        [SerializeField]
        private Image featureImage;
        #endregion

        #region blocker
        [Space(10)]
        [SerializeField]
        private RectTransform blockerRect;
        [SerializeField]
        private TextMeshProUGUI pointsRangeBlockerText;
        [SerializeField]
        private Image blockerImage;
        #endregion

        #region building
        [Space(10)]
        [SerializeField]
        private RectTransform buildingRect;
        [SerializeField]
        private TextMeshProUGUI pointsRangeBuildingText;
        [SerializeField]
        private Image buildingImage;
        [SerializeField]
        private Image buildingBackground;
        #endregion

        #region merged building
        [Space(10)]
        [SerializeField]
        private RectTransform mergedBuildingRect;
        [SerializeField]
        private TextMeshProUGUI pointsRangeMergedBuildingText;
        [SerializeField]
        private Image mergedBuildingImage;
        [SerializeField]
        private Image mergedBuildingBackground;
        #endregion
        #endregion

        #region animations
        [Header("Animations")]
        [SerializeField]
        private DoTweenAnimationTrigger animationTrigger;
        #endregion
        public HexCell buildingHexCell;

        #region props
        /// <summary>
        /// Stored per row. A zero passed to a setter leaves the value unchanged, and only Hide
        /// resets these to zero.
        /// </summary>
        public int rangeFeaturePoints { get; private set; } = 0;
        public int rangeBlockerPoints { get; private set; } = 0;
        public int rangeBuildingPoints { get; private set; } = 0;
        public int rangeMergedBuildingPoints { get; private set; } = 0;
        /// <summary>
        /// Sum of the four rows, e.g. feature 2, blocker -1 and building 3 give 4.
        /// </summary>
        public int RangePoints
        {
            get
            {
                return rangeFeaturePoints + rangeBlockerPoints + rangeBuildingPoints + rangeMergedBuildingPoints;
            }
        }
        /// <summary>
        /// True when any row holds a value, even when the values add up to zero, such as 2 and -2.
        /// </summary>
        public bool HasRangePoints
        {
            get
            {
                return rangeFeaturePoints != 0 || rangeBlockerPoints != 0 ||
                    rangeBuildingPoints != 0 || rangeMergedBuildingPoints != 0;
            }
        }

        /// <summary>
        /// Clearing stores the previous cell in prevHexCell so the label stays where it was.
        /// Clearing a second time leaves prevHexCell null.
        /// </summary>
        public HexCell hexCell
        {
            get
            {
                return _hexCell;
            }
            set
            {
                if (value == null)
                {
                    prevHexCell = hexCell;
                }
                else
                {
                    prevHexCell = null;
                }
                _hexCell = value;
            }
        }

        private HexCell prevHexCell;
        #endregion

        #region interface
        public override HexCell GetHexCell()
        {
            return hexCell;
        }

        public override void SetHexCell(HexCell hexCell)
        {
            this.hexCell = hexCell;
        }

        /// <summary>
        /// Hides and returns to the pool only when deactivating while isActive is still set after
        /// the base call.
        /// </summary>
        public override void ActivateContent(bool activate = true, Action callback = null, bool tryUseHook = true)
        {
            base.ActivateContent(activate, callback, tryUseHook);
            if (isActive && !activate)
            {
                HidePooledObject();
            }
        }

        public override void UpdatePosition()
        {
            if (rectTransform != null && gameMenu != null)
            {
                // Falls back to prevHexCell once the cell has been cleared, so the label keeps its
                // place while it animates. customPosition overrides the world position.
                if (hexCell != null || prevHexCell != null)
                {
                    Vector3 worldPos = hexCell != null ? hexCell.WorldPosition : prevHexCell.WorldPosition;
                    if (customPosition != null) worldPos = customPosition.Value;
                    Vector2 position = Camera.main.WorldToScreenPoint(worldPos);
                    float scaleFactor = gameMenu.scaleFactor;                
                    Vector2 AdjustedPosition = new Vector2(position.x / scaleFactor, position.y / scaleFactor);
                    rectTransform.anchoredPosition = AdjustedPosition;
                }
            }

        }

        /// <summary>
        /// A non-zero value fills and shows the building row, with the background taken from the
        /// deck named by the building's mainBuildingInDeck. BuildingType.None keeps the previous
        /// icon and background. The parent layout call comes after the row is enabled so the newly
        /// shown row is included.
        /// </summary>
        public void SetBuildingRangePoints(int buildingPoints, BuildingType buildingType = BuildingType.None)
        {
            if (buildingPoints != 0)
            {
                rangeBuildingPoints = buildingPoints;
                if (buildingType != BuildingType.None)
                {
                    Building building = Configurations._configs.buildings.GetBuildingByType(buildingType);
                    Deck deck = Configurations._configs.decks.GetDeckByType(building.mainBuildingInDeck);
                    buildingImage.sprite = building.image;
                    buildingBackground.color = deck.color;
                }
                SetPoints(pointsRangeBuildingText, buildingPoints);
                pointsRange.gameObject.SetActive(true);
                buildingRect.gameObject.SetActive(true);
                buildingRect.parent.GetComponent<RectTransform>().ForceRebuildLayout();
                ActivateContent();
            }
            else
            {
                buildingRect.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same flow for merged buildings, but the background always uses the merged building
        /// config's default colour.
        /// </summary>
        public void SetMergedBuildingRangePoints(int mergedBuildingPoints, MergedBuildingType mergedBuildingType = MergedBuildingType.None)
        {
            if (mergedBuildingPoints != 0)
            {
                rangeMergedBuildingPoints = mergedBuildingPoints;
                if (mergedBuildingType != MergedBuildingType.None)
                {
                    MergedBuilding building = Configurations._configs.mergedBuildings.GetMergedBuildingByType(mergedBuildingType);
                    mergedBuildingImage.sprite = building.image;
                    mergedBuildingBackground.color = Configurations._configs.mergedBuildings.defaultColor;
                }
                SetPoints(pointsRangeMergedBuildingText, mergedBuildingPoints);
                pointsRange.gameObject.SetActive(true);
                mergedBuildingRect.gameObject.SetActive(true);
                mergedBuildingRect.parent.GetComponent<RectTransform>().ForceRebuildLayout();
                ActivateContent();
            }
            else
            {
                mergedBuildingRect.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The feature row takes its icon from the map feature config and has no background colour.
        /// </summary>
        public void SetFeatureRangePoints(int featurePoints, HexCellFeature featureType = HexCellFeature.None)
        {
            if (featurePoints != 0)
            {
                rangeFeaturePoints = featurePoints;
                if (featureType != HexCellFeature.None)
                {
                    MapFeature feature = Configurations._configs.mapFeatures.GetMapFeatureByType(featureType);
                    featureImage.sprite = feature.image;
                }
                SetPoints(pointsRangeFeatureText, featurePoints);
                pointsRange.gameObject.SetActive(true);
                featureRect.gameObject.SetActive(true);
                featureRect.parent.GetComponent<RectTransform>().ForceRebuildLayout();
                ActivateContent();
            }
            else
            {
                featureRect.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The blocker row uses the same map feature lookup as features, with a HexCellFeature as
        /// its type.
        /// </summary>
        public void SetBlockerRangePoints(int blockerPoints, HexCellFeature blockerType = HexCellFeature.None)
        {
            if (blockerPoints != 0)
            {
                rangeBlockerPoints = blockerPoints;
                if (blockerType != HexCellFeature.None)
                {
                    MapFeature feature = Configurations._configs.mapFeatures.GetMapFeatureByType(blockerType);
                    blockerImage.sprite = feature.image;
                }
                SetPoints(pointsRangeBlockerText, blockerPoints);
                pointsRange.gameObject.SetActive(true);
                blockerRect.gameObject.SetActive(true);
                blockerRect.parent.GetComponent<RectTransform>().ForceRebuildLayout();
                ActivateContent();
            }
            else
            {
                blockerRect.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Colours by sign: colorPos for positive, colorNeg for negative and white for zero. The
        /// text is the plain number, so 3 shows "3" and -2 shows "-2", with no plus sign.
        /// </summary>
        private void SetPoints(TextMeshProUGUI textElem, int points)
        {
            string text = points.ToString();
            Color color = Color.white;

            if (points > 0)
            {
                text = points.ToString();
                color = colorPos;
            }
            else if (points < 0)
            {
                text = points.ToString();
                color = colorNeg;
            }

            textElem.text = text;
            textElem.color = color;
        }

        /// <summary>
        /// Clears both cells before activating, so a label that still had a cell keeps its position
        /// through prevHexCell. Then the tweens restart from their beginning.
        /// </summary>
        public void PlayAnimations()
        {
            buildingHexCell = null;
            hexCell = null;
            ActivateContent();
            animationTrigger.TriggerAnimations(DoTweenAction.Restart);
        }

        /// <summary>
        /// Resets the four stored values so RangePoints and HasRangePoints read zero on the next
        /// use. Each row's own visibility is left to the setters.
        /// </summary>
        protected override void Hide()
        {
            rangeFeaturePoints = 0;
            rangeBlockerPoints = 0;
            rangeBuildingPoints = 0;
            rangeMergedBuildingPoints = 0;

            pointsRange.gameObject.SetActive(false);
            customPosition = null;
        }
        public override void HidePooledObject()
        {
            hexCell = null;
            buildingHexCell = null;
            gameObject.SetActive(false);
            Hide();
        }
        #endregion
    }
}
