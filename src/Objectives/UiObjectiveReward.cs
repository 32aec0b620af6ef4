/*
 * Shows one reward entry under an objective. SetValues fills the amount text and, when a sprite is
 * given, the icon and its tooltip; without a sprite the icon object is hidden. SetColor tints the
 * amount text and any additional text fields, and the icon unless only text is requested.
 * CrossFadeAlpha fades the amount text and icon to zero alpha; UiObjective uses it before
 * destroying the entry.
 */
using System.Collections.Generic;
using TerraScape.UI;
using MyBox;
using TerraScape.GameEvents;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TerraScape.Configs.Objectives;
using TerraScape.Gameplay;

namespace TerraScape.Objectives
{
    public class UiObjectiveReward : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI rewardAmountField;
        [SerializeField]
        private Image rewardIcon;
        [SerializeField]
        private List<TextMeshProUGUI> additionalTextFields = new List<TextMeshProUGUI>();
        [SerializeField]
        private TooltipTrigger tooltipTrigger;

        public void SetValues(string rewardAmount, Sprite rewardSprite, string rewardIconTooltipLocaID)
        {
            rewardAmountField.text = rewardAmount;
            if (rewardSprite != null)
            {
                rewardIcon.sprite = rewardSprite;
                // The tooltip is overridden only when there is a sprite; otherwise it keeps
                // whatever the prefab set.
                tooltipTrigger.OverrideLocaId(rewardIconTooltipLocaID);
            }
            else
            {
                rewardIcon.gameObject.SetActive(false);
            }
        }

        public void SetColor(Color color, bool onlyText = false)
        {
            rewardAmountField.color = color;
            // With onlyText the icon keeps its current color, as UiObjective asks on Awake.
            if (!onlyText)
                rewardIcon.color = color;

            for (int i = 0; i < additionalTextFields.Count; i++)
            {
                additionalTextFields[i].color = color;
            }
        }

        public void CrossFadeAlpha(float time)
        {
            // Both fade to zero alpha over the given seconds without ignoring time scale.
            rewardAmountField.CrossFadeAlpha(0f, time, false);
            rewardIcon.CrossFadeAlpha(0f, time, false);
        }
    }
}
