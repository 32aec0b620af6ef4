/*
 * Shows a hover panel with details for one building, extra card or deck near a screen position,
 * using configuration data. Each Show method does nothing when that item is already shown.
 * Otherwise it clears the old icons with RemoveInfluences, fills the title, icon and range, adds
 * influence or building icons, rebuilds the layout and reveals the content at the end of the
 * frame. The three current-type fields are shared state: RemoveInfluences resets all of them, so
 * at most one is set at a time. The Hide methods and the hover callback read these fields to
 * decide whether to close, and hovering the panel can delay closing.
 */
using DG.Tweening;
using MyBox;
using System.Collections.Generic;
using System.Linq;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class CardInfoPanel : Panel
    {
        /// <summary>
        /// Title text; only SetInfos writes it.
        /// </summary>
        [SerializeField, FormerlySerializedAs("tooltipName")] private TMPLocalization cardName;
        [SerializeField] private TMPLocalization cardDescription;
        [SerializeField] private Image cardIcon;
        /// <summary>
        /// Optional. When it is unassigned, SetInfos skips the range row completely.
        /// </summary>
        [SerializeField] private RectTransform rangeTextTransform;
        [SerializeField] private TMPLocalization rangeText;

        [SerializeField] private RectTransform cardNameLayout;
        [SerializeField] private RectTransform descriptionContainer;

        [SerializeField] private RectTransform influenceContainer;

        /// <summary>
        /// Gets one merged list sorted by points. It holds every influence when sortByCategory is
        /// off, and every non-biome influence when sortOnlyByBiome is on.
        /// </summary>
        [SerializeField] private RectTransform allInfluencesContainer;
        [SerializeField] private RectTransform biomeInfluenceContainer;
        [SerializeField] private RectTransform featureInfluenceContainer;
        [SerializeField] private RectTransform buildingInfluenceContainer;
        [SerializeField] private RectTransform mergedBuildingInfluenceContainer;

        /// <summary>
        /// Holds the icons for a deck's unlocked buildings. Only ShowDeckBuildings fills it.
        /// </summary>
        [SerializeField] private RectTransform buildingCardContainer;

        [SerializeField] private InfluenceIcon influenceIconPrefab;
        /// <summary>
        /// Every icon that ShowInfluences creates, across all containers. RemoveInfluences destroys
        /// them and empties the list, which is why each Show method calls it before adding new
        /// icons.
        /// </summary>
        private List<InfluenceIcon> icons = new List<InfluenceIcon>();

        /// <summary>
        /// SetPosition adds this to the x anchor: the anchor becomes 1 + offset_X on the right side
        /// and -offset_X on the left, as a fraction of the parent rect.
        /// </summary>
        [SerializeField, Range(0, 0.2f), Tooltip("Distance from mouse")] private float offset_X;
        /// <summary>
        /// Used by SetPosition as both the anchor y and the pivot y.
        /// </summary>
        [SerializeField, Range(0, 1f), Tooltip("Pivot Alignment: Bottom == 1; Center == 0.5; Top == 0")] private float offset_Y;
        /// <summary>
        /// Fraction of the game menu width; a screen x beyond it makes the panel open to the left
        /// of the point.
        /// </summary>
        [SerializeField, Range(0, 1f)] private float leftFromMouseScreenRatio = 0.7f;

        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private RectTransform positionRectTransform;

        [SerializeField] private NotificationHover hover;
        [SerializeField] private bool keepShowingOnHover = true;
        [SerializeField] private bool sortByCategory = false;
        /// <summary>
        /// Only read when sortByCategory is on.
        /// </summary>
        [SerializeField, ConditionalField(nameof(sortByCategory), false)] private bool sortOnlyByBiome = false;
        /// <summary>
        /// Passed to the building and merged-building influence getters on Building.
        /// </summary>
        [SerializeField] private bool showOnlyUnlockedBuildings = true;
        /// <summary>
        /// Item currently shown, or None. Only one of the three is non-None at a time, because
        /// RemoveInfluences clears all of them before a Show method sets one.
        /// </summary>
        private BuildingType currentBuildingType;
        private DeckType currentDeckType;
        private ExtraCardType currentExtraCardType;
        private bool isHovering = false;
        /// <summary>
        /// Cached in Start, so SetPosition needs Start to have run first.
        /// </summary>
        private float gameMenuWidth;

        public bool isHideable { get; protected set; }

        public override void Start()
        {
            base.Start();

            // sizeDelta.x is in canvas units, which is why SetPosition multiplies it by the canvas
            // scale factor before comparing it with a screen position.
            gameMenuWidth = Game.currentGame.gameMenu.GetComponent<RectTransform>().sizeDelta.x;
        }

        public void ShowBuildingInfo(BuildingType type, Vector3 position)
        {
            if (type == BuildingType.None)
            {
                HideInfo();
                return;
            }

            // For the type already shown, nothing is redone, not even the position, so repeated
            // hover events on the same card keep the panel still.
            if (type != currentBuildingType)
            {
                SetPosition(position);
                hover.Initialize(OnHover);
                Building building = Configurations._configs.buildings.GetBuildingByType(type);
                if (building != null)
                {
                    SetContentActive(false);
                    RemoveInfluences();
                    // Stored after RemoveInfluences, because that call resets all three current
                    // types.
                    currentBuildingType = type;

                    SetInfos(building.buildingLoca, building.image, building.range);
                    ActivateContent(true);

                    List<InfluenceInfo> biomeInfluences = building.GetBiomeInfluences();
                    List<InfluenceInfo> featureInfluences = building.GetFeatureInfluences();
                    List<InfluenceInfo> buildingInfluences = building.GetBuildingInfluences(showOnlyUnlockedBuildings);
                    List<InfluenceInfo> mergedBuildingInfluences = building.GetMergedBuildingInfluences(showOnlyUnlockedBuildings);

                    // Three layouts. Without sortByCategory, all four lists are merged into
                    // allInfluencesContainer. With sortOnlyByBiome, biome influences get their own
                    // container and the rest are merged. Otherwise each category fills its own
                    // container.
                    if (sortByCategory)
                    {
                        if (sortOnlyByBiome)
                        {
                            List<InfluenceInfo> all = new List<InfluenceInfo>();
                            all.AddRange(featureInfluences);
                            all.AddRange(buildingInfluences);
                            all.AddRange(mergedBuildingInfluences);

                            // The sort keeps the insertion order for equal points. For example,
                            // feature 2, building 5 and merged -1 become 5, 2, -1.
                            all = all.OrderByDescending(x => x.points).ToList();

                            ShowInfluences(biomeInfluences, biomeInfluenceContainer);
                            ShowInfluences(all, allInfluencesContainer);

                            biomeInfluenceContainer.gameObject.SetActive(biomeInfluences.Count > 0);

                            featureInfluenceContainer.gameObject.SetActive(false);
                            buildingInfluenceContainer.gameObject.SetActive(false);
                            mergedBuildingInfluenceContainer.gameObject.SetActive(false);
                        }
                        else
                        {
                            ShowInfluences(biomeInfluences, biomeInfluenceContainer);
                            ShowInfluences(featureInfluences, featureInfluenceContainer);
                            ShowInfluences(buildingInfluences, buildingInfluenceContainer);
                            ShowInfluences(mergedBuildingInfluences, mergedBuildingInfluenceContainer);

                            allInfluencesContainer.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        List<InfluenceInfo> all = new List<InfluenceInfo>();
                        all.AddRange(biomeInfluences);
                        all.AddRange(featureInfluences);
                        all.AddRange(buildingInfluences);
                        all.AddRange(mergedBuildingInfluences);

                        all = all.OrderByDescending(x => x.points).ToList();

                        ShowInfluences(all, allInfluencesContainer);

                        biomeInfluenceContainer.gameObject.SetActive(false);
                        featureInfluenceContainer.gameObject.SetActive(false);
                        buildingInfluenceContainer.gameObject.SetActive(false);
                        mergedBuildingInfluenceContainer.gameObject.SetActive(false);
                    }

                    // Every Show method hides the content again after the rebuild and re-activates
                    // it only in the end-of-frame callback, so the panel never appears with a
                    // half-built layout.
                    RebuildLayout();

                    SetContentActive(false);
                    RebuildLayoutAtEndOfFrame(() =>
                    {
                        ActivateContent(true);
                    }); //Fix the influence icons not immediately positioned correctly due to the tweening
                }
                else
                {
                    HideInfo();
                }
            }
        }

        public void ShowExtraCardInfo(ExtraCardType type, Vector3 position)
        {
            if (type == ExtraCardType.None)
            {
                HideInfo();
                return;
            }

            if (type != currentExtraCardType)
            {
                ExtraCard card = Configurations._configs.extraCards.GetCardByType(type);
                if (card != null)
                {
                    SetContentActive(false);
                    RemoveInfluences();
                    currentExtraCardType = type;

                    SetPosition(position);
                    hover.Initialize(OnHover);

                    // The card's loca id goes through SetInfos, which sets it on the title.
                    SetInfos(card.cardLoca, card.image, 0);

                    // Only extra cards have a description. ShowDescription hides the container
                    // when cardTooltip is null or empty.
                    ShowDescription(card.cardTooltip);

                    RebuildLayout();
                    SetContentActive(false);
                    RebuildLayoutAtEndOfFrame(() =>
                    {
                        ActivateContent(true);
                    }); 
                }
                else
                {
                    HideInfo();
                }
            }
        }

        public void ShowDeckCategoryInfo(DeckType type, Vector3 position)
        {
            if (type == DeckType.None)
            {
                HideInfo();
                return;
            }

            if (type != currentDeckType)
            {
                Deck deck = Configurations._configs.decks.GetDeckByType(type);
                if (deck != null)
                {
                    SetContentActive(false);
                    RemoveInfluences();
                    currentDeckType = type;

                    SetPosition(position);
                    hover.Initialize(OnHover);

                    SetInfos(deck.deckLoca, deck.image, 0);
                    // A deck shows no description and no influences, only its unlocked buildings
                    // as icons.
                    ShowDeckBuildings(deck);

                    RebuildLayout();
                    SetContentActive(false);
                    RebuildLayoutAtEndOfFrame(() =>
                    {
                        ActivateContent(true);
                    }); 
                }
                else
                {
                    HideInfo();
                }
            }
        }

        private void ShowDescription(string locaId)
        {
            if (!string.IsNullOrEmpty(locaId))
            {
                cardDescription.SetLoca(locaId);
                descriptionContainer.gameObject.SetActive(true);
            }
            else
            {
                descriptionContainer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Adds to icons without clearing them, so several calls can fill different containers in
        /// one pass. An empty list leaves its container hidden.
        /// </summary>
        private void ShowInfluences(List<InfluenceInfo> influences, RectTransform container)
        {
            foreach (InfluenceInfo influence in influences)
            {
                InfluenceIcon instance = Instantiate(influenceIconPrefab, container);
                instance.ShowInfluence(influence);
                icons.Add(instance);
            }

            container.gameObject.SetActive(influences.Count > 0);
        }

        private void ShowDeckBuildings(Deck deck)
        {
            // The player's current level for this deck decides which main-deck buildings count as
            // unlocked and get listed.
            int currentDeckLevel = Game.currentGame.localPlayer.GetCurrentDeckLevel(deck.deckType);
            List<WeightedBuilding> unlockedBuildings = deck.GetUnlockedMainDeckBuildings(currentDeckLevel);

            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            foreach (WeightedBuilding building in unlockedBuildings)
            {
                Building b = Configurations._configs.buildings.GetBuildingByType(building.buildingType);
                // Each unlocked building is wrapped as a DeckBuilding InfluenceInfo with 0 points
                // and no highlight, so the influence icon prefab can show its name, tooltip and
                // image.
                InfluenceInfo inf = new InfluenceInfo(
                        type: InfluenceType.DeckBuilding,
                        locaId: b.buildingLoca,
                        tooltipLocaId: b.tooltipLoca,
                        image: b.image,
                        points: 0,
                        highlight: false
                        );
                influences.Add(inf);
            }

            ShowInfluences(influences, buildingCardContainer);
        }

        private void SetInfos(string name, Sprite icon, int range)
        {
            // name is a loca id, so the title is translated again when the language changes.
            cardName.SetLoca(name);
            cardIcon.sprite = icon;

            if (rangeTextTransform != null)
            {
                // Example: range 3 shows "3" and the row. Range 0, which extra cards and decks
                // pass, hides the row.
                rangeText.SetLoca(range.ToString());
                rangeTextTransform.gameObject.SetActive(range > 0);
            }

            // Each Show method calls SetContentActive(false) after this, so the content only
            // really appears in the end-of-frame callback.
            ActivateContent(true);
        }

        private void SetPosition(Vector3 position)
        {
            rectTransform.position = position;
            // Example: menu width 1000, ratio 0.7 and scale factor 1.5 give 1050. A point at x
            // 1200 counts as right, so the anchor and pivot x become 1 + offset_X and the panel
            // extends to the left of the point. At x 600 they become -offset_X and the panel
            // extends to the right.
            bool right = position.x > gameMenuWidth * leftFromMouseScreenRatio * Game.currentGame.gameMenu.GetCanvasScaleFactor;

            float anchor = right ? 1 : 0;
            float x = right ? offset_X : -offset_X;

            positionRectTransform.anchorMin = new Vector2(anchor + x, offset_Y);
            positionRectTransform.anchorMax = new Vector2(anchor + x, offset_Y);
            positionRectTransform.pivot     = new Vector2(anchor + x, offset_Y);
        }

        public void HideBuildingInfo(BuildingType type)
        {
            // Hides when this building is the one shown, or when no building is shown. For
            // example, while a deck is shown, HideBuildingInfo with any type still closes the
            // panel.
            if (currentBuildingType == BuildingType.None || currentBuildingType == type)
            {
                HideInfo();
            }
        }

        public void HideExtraCardInfo(ExtraCardType type)
        {
            if (currentExtraCardType == ExtraCardType.None || currentExtraCardType == type)
            {
                HideInfo();
            }
        }

        public void HideDeckInfo(DeckType type)
        {
            if (currentDeckType == DeckType.None || currentDeckType == type)
            {
                HideInfo();
            }
        }

        public void HideInfo()
        {
            // While the pointer is over the panel it stays open, unless keepShowingOnHover is
            // false.
            if (!keepShowingOnHover || !isHovering)
            {
                // The reset runs as the ActivateContent callback, so the current types stay set
                // until it runs and a Show call with the same type is skipped until then.
                ActivateContent(false, callback: RemoveInfluences);
            }
        }

        public void TryHideInfo()
        {
            // Only hides when no building, deck or extra card is current.
            if (currentBuildingType == BuildingType.None && currentDeckType == DeckType.None && currentExtraCardType == ExtraCardType.None)
            {
                HideInfo();
            }
        }

        /// <summary>
        /// Registered through hover.Initialize in each Show method. It tracks whether the pointer
        /// is on the panel, and leaving the panel tries to hide it.
        /// </summary>
        private void OnHover(bool hover)
        {
            isHovering = hover;
            if (!hover)
            {
                TryHideInfo();
            }
        }

        /// <summary>
        /// Besides the icons, this also hides the description and building-card containers and then
        /// rebuilds the layout, leaving an empty panel.
        /// </summary>
        public void RemoveInfluences()
        {
            currentBuildingType = BuildingType.None;
            currentDeckType = DeckType.None;
            currentExtraCardType = ExtraCardType.None;
            foreach (InfluenceIcon icon in icons)
            {
                Destroy(icon.gameObject);
            }
            icons.Clear();

            descriptionContainer.gameObject.SetActive(false);

            allInfluencesContainer.gameObject.SetActive(false);
            biomeInfluenceContainer.gameObject.SetActive(false);
            featureInfluenceContainer.gameObject.SetActive(false);
            buildingInfluenceContainer.gameObject.SetActive(false);
            mergedBuildingInfluenceContainer.gameObject.SetActive(false);
            buildingCardContainer.gameObject.SetActive(false);

            RebuildLayout();
        }
    }

    /// <summary>
    /// Data for one influence icon. points is the sort key in ShowBuildingInfo; deck building
    /// entries always carry 0.
    /// </summary>
    public struct InfluenceInfo
    {
        public InfluenceType type;
        public string locaId;
        public string tooltipLocaId;
        public Sprite image;
        public int points;
        public bool highlight;

        public InfluenceInfo(InfluenceType type, string locaId, string tooltipLocaId, Sprite image, int points, bool highlight)
        {
            this.type = type;
            this.locaId = locaId;
            this.tooltipLocaId = tooltipLocaId;
            this.image = image;
            this.points = points;
            this.highlight = highlight;
        }
    }
}
