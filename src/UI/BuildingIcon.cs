/*
 * Fills an icon, a localized name and a tooltip for a building or a merged building taken from the
 * configs. Every display part is optional and is skipped when not assigned. In hidden mode the
 * building shows hiddenImage with an empty name and a disabled tooltip. A type the configs don't
 * know hides the inner content but leaves the root object's active state as it was.
 */
using TerraScape.Configs;
using TerraScape.Loca;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class BuildingIcon : MonoBehaviour
    {
        [SerializeField]
        private RectTransform content;
        [SerializeField]
        private Image image;
        [SerializeField]
        private TMPLocalization nameLoca;
        [SerializeField]
        private TooltipTrigger tooltipTrigger;
        [SerializeField]
        private Sprite hiddenImage;

        /// <summary>
        /// Only the inner content is turned off, so the root stays active and a later SetBuilding
        /// or SetMergedBuilding shows it again.
        /// </summary>
        public void Hide()
        {
            content.gameObject.SetActive(false);
        }

        public void SetBuilding(BuildingType buildingType, bool hidden = false)
        {
            var building = Configurations._configs.buildings.GetBuildingByType(buildingType);

            if (building != null)
            {
                // The root is activated first, so an icon whose whole object was disabled becomes
                // visible again.
                gameObject.SetActive(true);

                if (image != null)
                {
                    image.sprite = hidden ? hiddenImage : building.image;
                }
                if (nameLoca != null)
                {
                    nameLoca.SetLoca(!hidden ? building.buildingLoca : "");
                }
                if (tooltipTrigger != null)
                {
                    // Hidden mode both disables the trigger and clears its id, so no tooltip can
                    // open for an unrevealed building.
                    tooltipTrigger.enabled = !hidden;
                    tooltipTrigger.OverrideLocaId(!hidden ? building.tooltipLoca : "");
                }

                content.gameObject.SetActive(true);
            }
            else
            {
                // For an unknown type the old sprite and name stay in place and are only hidden.
                content.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// There is no hidden mode here, and tooltipTrigger.enabled is never set, so a trigger
        /// disabled by an earlier hidden SetBuilding call stays disabled.
        /// </summary>
        public void SetMergedBuilding(MergedBuildingType mergedBuildingType)
        {
            var mergedBuilding = Configurations._configs.mergedBuildings.GetMergedBuildingByType(mergedBuildingType);

            if (mergedBuilding != null)
            {
                gameObject.SetActive(true);

                if (image != null)
                {
                    image.sprite = mergedBuilding.image;
                }
                if (nameLoca != null)
                {
                    nameLoca.SetLoca(mergedBuilding.mergedBuildingLoca);
                }
                if (tooltipTrigger != null)
                {
                    tooltipTrigger.OverrideLocaId(mergedBuilding.tooltipLoca);
                }

                content.gameObject.SetActive(true);
            }
            else
            {
                content.gameObject.SetActive(false);
            }
        }
    }
}
