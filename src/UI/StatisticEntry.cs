using TerraScape.Loca;
using TMPro;
using UnityEngine;

namespace TerraScape.UI
{
    /// <summary>
    /// One row of the game statistics: a localized name and its value, with an optional tooltip
    /// explaining the stat.
    /// </summary>
    public class StatisticEntry : MonoBehaviour
    {
        [SerializeField] private TMPLocalization nameLoca;
        [SerializeField] private TextMeshProUGUI valueText;
        [SerializeField] private TooltipTrigger tooltipTrigger;

        /// <summary>
        /// Without a tooltip trigger on the row this does nothing.
        /// </summary>
        public void SetTooltip(string tooltipLocaId, bool showTooltip)
        {
            if (tooltipTrigger != null)
            {
                tooltipTrigger.EnableTooltip(showTooltip, tooltipLocaId);
            }
        }

        /// <summary>
        /// The value is shown as given, since the statistics are already formatted and localized;
        /// the style tags fill the tags of the name.
        /// </summary>
        public void SetValues(string locaId, string value, LocaTag[] styleTags)
        {
            nameLoca.SetLoca(locaId, styleTags);
            valueText.text = value;
        }
    }
}
