/*
 * Shows one influence entry: an icon in one of three containers, a text and a tooltip, each
 * colored by the sign of the points. ShowInfluence does all the work. It hides every container,
 * picks positive or negative colors, and lets the highlight color override text, icon and border.
 * It then selects the container by influence type, writes the text through the localization
 * component, and forces the listed layouts to rebuild in order.
 */
using System.Collections.Generic;
using MyBox;
using TMPro;
using TerraScape.Loca;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class InfluenceIcon : MonoBehaviour
    {
        [SerializeField]
        private bool showText = true;
        [SerializeField]
        private bool showPoints = true;
        [SerializeField]
        private bool tintText = true;
        [SerializeField, Header("Text")]
        private RectTransform textContainer;
        [SerializeField]
        private TMPLocalization influenceLoca;
        [SerializeField]
        private TextMeshProUGUI influenceText;
        
        [SerializeField, Header("Building Icon")]
        private RectTransform influenceBuildingContainer;
        [SerializeField]
        private Image influenceBuildingIcon;
        [SerializeField]
        private Image influenceBuildingBorder;

        [SerializeField, Header("Feature Icon")]
        private RectTransform influenceFeatureContainer;
        [SerializeField]
        private Image influenceFeatureIcon;
        [SerializeField]
        private Image influenceFeatureBorder;
        
        [SerializeField, Header("Biome Icon")]
        private RectTransform influenceBiomeContainer;
        [SerializeField]
        private Image influenceBiomeIcon;
        [SerializeField]
        private Image influenceBiomeBoder;
        
        [SerializeField, Header("Tooltip")]
        private TooltipTrigger tooltipTrigger;
        
        [SerializeField]
        private bool showIcon = true;
        [SerializeField]
        private bool tintIcon = true;
        [SerializeField]
        private bool tintIconBorder = true;
        [SerializeField]
        private bool useBoldForHighlights = true;
        [SerializeField]
        private bool useColorForHighlights = true;
        [SerializeField, Header("Colors"), ConditionalField(nameof(tintText))]
        private Color positiveTextColor = Color.green;
        [SerializeField, ConditionalField(nameof(tintText))]
        private Color negativeTextColor = Color.red;
        [SerializeField, ConditionalField(nameof(tintIconBorder))]
        private Color positiveIconBorderColor = Color.green;
        [SerializeField, ConditionalField(nameof(tintIconBorder))]
        private Color negativeIconBorderColor = Color.red;
        [SerializeField, ConditionalField(nameof(tintIcon))]
        private Color positiveIconColor = Color.green;
        [SerializeField, ConditionalField(nameof(tintIcon))]
        private Color negativeIconColor = Color.red;
        [SerializeField, ConditionalField(nameof(useColorForHighlights))]
        private Color positiveHighlightColor = Color.green;
        [SerializeField, ConditionalField(nameof(useColorForHighlights))]
        private Color negativeHighlightColor = Color.red;
        
        /// <summary>
        /// The layouts are rebuilt one after another in list order at the end of ShowInfluence, so
        /// parents that depend on child sizes should come after those children.
        /// </summary>
        [SerializeField, Header("Layout"), Tooltip("Will be rebuild in this exact order!")]
        private List<RectTransform> forcedRebuildTransforms = new List<RectTransform>();
        
        public void ShowInfluence(InfluenceInfo influence)
        {
            this.influenceBuildingContainer.gameObject.SetActive(false);
            this.influenceBiomeContainer.gameObject.SetActive(false);
            this.influenceFeatureContainer.gameObject.SetActive(false);

            // These defaults stay for zero points: white text and highlight, black border and
            // icon.
            Color textColor = Color.white, borderColor = Color.black, iconColor = Color.black;
            Color highlightColor = Color.white;
            
            if (influence.points > 0)
            {
                textColor = this.positiveTextColor;
                borderColor = this.positiveIconBorderColor;
                iconColor = this.positiveIconColor;
                highlightColor = this.positiveHighlightColor;
            }
            else if (influence.points < 0)
            {
                textColor = this.negativeTextColor;
                borderColor = this.negativeIconBorderColor;
                iconColor = this.negativeIconColor;
                highlightColor = this.negativeHighlightColor;
            }
            
            // A highlight overrides all three colors. With zero points that is the default white.
            if (influence.highlight)
            {
                var lightColor = highlightColor;
                iconColor = lightColor;
                borderColor = lightColor;
                textColor = lightColor;
            }
            
            Image icon = null;
            Image border = null;
            RectTransform container = null;
            switch (influence.type)
            {
                case InfluenceType.Building:
                // Merged buildings use the same building icon, border and container as single
                // buildings.
                case InfluenceType.MergedBuilding:
                    icon = influenceBuildingIcon;
                    border = influenceBuildingBorder;
                    container = influenceBuildingContainer;
                    break;
                case InfluenceType.DeckBuilding:
                    icon = influenceBuildingIcon;
                    border = influenceBuildingBorder;
                    container = influenceBuildingContainer;
                    // This writes the serialized field itself, so the component shows no points on
                    // every later ShowInfluence call, whatever the type.
                    showPoints = false;
                    break;
                case InfluenceType.Feature:
                    icon = influenceFeatureIcon;
                    border = influenceFeatureBorder;
                    container = influenceFeatureContainer;
                    break;
                case InfluenceType.Biome:
                    icon = influenceBiomeIcon;
                    border = influenceBiomeBoder;
                    container = influenceBiomeContainer;
                    break;
            }

            if (icon != null)
            {
                icon.sprite = influence.image;
                // The sprite is always set, but the color only when tintIcon is on. Otherwise the
                // image keeps the color set in the scene.
                if (tintIcon) icon.color = iconColor;
            }
            
            if (border != null)
            {
                if (tintIconBorder) border.color = borderColor;
            }
            
            // Only the selected container can become visible, and only if showIcon is set. The
            // others stay hidden from the start of the method.
            container.gameObject.SetActive(showIcon);
            
            if (showText)
            {
                if (showPoints)
                {
                    // The template puts the building tag before the points tag in parentheses. The
                    // Building tag is filled from influence.locaId, and the Points tag gets the
                    // number as text in textColor, for example "-2" in the negative text color.
                    var loca = $"{LocaTagType.Building.ToStringTag()} ({LocaTagType.Points.ToStringTag()})";
                    var pointsString = influence.points.ToString();
                    influenceLoca.SetLoca(loca, new LocaTagStyle()
                    {
                        locaID = pointsString,
                        locaTagType = LocaTagType.Points,
                        color = textColor,
                        locaStyles = new List<LocaStyleType>()
                        {
                            LocaStyleType.Color
                        }
                    }, new LocaTagStyle()
                    {
                        locaID = influence.locaId,
                        locaTagType = LocaTagType.Building,
                    });

                }
                else
                {
                    // Text without points shows just the influence's localized name.
                    influenceLoca.SetLoca(influence.locaId);
                }
            }
            else if (showPoints)
            {
                // Points without text show only the raw number, with no styling.
                influenceLoca.SetLoca(influence.points.ToString());
            }

            if (tintText && influenceText != null) influenceText.color = textColor;
            if (influence.highlight && useBoldForHighlights)
            {
                // The bitwise OR adds Bold and keeps the other styles. Nothing here clears Bold,
                // so it stays set on this text for later non-highlighted influences.
                influenceText.fontStyle |= FontStyles.Bold;
            }

            tooltipTrigger.OverrideLocaId(influence.tooltipLocaId);
            // The tooltip gets both the tooltip loca id and the signed points, whatever text
            // options are set.
            tooltipTrigger.OverridePoints(influence.points);
            Helper.ForceRebuildLayouts(forcedRebuildTransforms);
        }
    }
}
