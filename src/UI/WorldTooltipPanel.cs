/*
 * Shows the world tooltip as rows, one per tooltip type, each with its own container, localized
 * text and optional icon. ShowTooltip fills the rows named by the given instances. ActivatePanel
 * then puts the box at a screen position and flips it left of or above that point when the point
 * is near the right or bottom of the game menu. UpdateTooltipPosition repeats only the placement,
 * for a tooltip that follows the mouse. HideTooltip hides the content and clears every row, so the
 * next ShowTooltip starts from empty rows.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.UI;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Utilities;

namespace TerraScape.UI
{
    public class WorldTooltipPanel : Panel
    {
        #region Internal Classes

        /// <summary>
        /// Binds one tooltip type to its UI row. Lookups take the first entry with a matching type,
        /// so a later duplicate is never used.
        /// </summary>
        [Serializable]
        private class TooltipSetting
        {
            public GameObject container;
            public string nameID = "";
            public WorldTooltipSystem.TooltipType tooltipType = WorldTooltipSystem.TooltipType.NONE;
            public TMPLocalization localization;
            public Image icon;
        }
        #endregion

        #region Private Fields

        [Header("Base")]
        [SerializeField] private RectTransform tooltipRectTransform = null;
        [SerializeField] private RectTransform positionRectTransform = null;
        [SerializeField] private RectTransform textRectTransform = null;
        /// <summary>
        /// Added to the flipped pivot in anchor units, so it shifts the box away from the pointer
        /// horizontally.
        /// </summary>
        [SerializeField] [Range(0,0.2f)] [Tooltip("Distance from mouse")] private float offset_X;
        [SerializeField] [Range(0, 1f)] [Tooltip("Pivot Alignment: Bottom == 1; Center == 0.5; Top == 0")] private float offset_Y;

        [Header("Localization")]
        [SerializeField] private List<TooltipSetting> tooltipSettings = new List<TooltipSetting>();

        /// <summary>
        /// Fraction of the menu width past which the box opens to the left of the pointer.
        /// </summary>
        [SerializeField] [Range(0,1)] private float leftFromMouseScreenRatio = 0.7f;
        /// <summary>
        /// Fraction of the menu height above which the box hangs below the pointer rather than
        /// growing upward.
        /// </summary>
        [SerializeField] [Range(0, 1)] private float bottomMouseScreenRatio = 0.2f;
        private RectTransform gameMenuRectTransform;
        #endregion

        #region Base Methods


        public override void Start()
        {
            base.Start();
            // Cached for the menu size used in every placement, so placing the tooltip requires
            // Start to have run.
            gameMenuRectTransform = Game.currentGame.gameMenu.GetComponent<RectTransform>();
            HideTooltip();
        }
        #endregion

        #region ShowTooltip
        public void ShowTooltip(List<WorldTooltipSystem.TooltipInstance> tooltipInstances, Vector2 position)
        {

            for (int i = 0; i < tooltipInstances.Count; i++)
            {
                // Rows with no matching setting or an empty localization ID are left as they were.
                // The earlier HideTooltip is what keeps unused rows hidden.
                TooltipSetting tooltipSetting = tooltipSettings.FirstOrDefault(x => x.tooltipType.Equals(tooltipInstances[i].tooltipType));

                if (tooltipSetting != null && !string.IsNullOrEmpty(tooltipInstances[i].locaID))
                {
                    tooltipSetting.container.SetActive(true);
                    tooltipSetting.localization.SetLoca(tooltipInstances[i].locaID);
                    ActivateIcon(tooltipSetting.icon, tooltipInstances[i].sprite);
                }
            }
            ActivatePanel(position);
        }

        private void ActivateIcon(Image icon, Sprite sprite)
        {
            if (icon == null)
                return;

            // A missing sprite hides the icon, so a row can show text alone.
            if (sprite)
            {
                if (!icon.gameObject.activeSelf)
                    icon.gameObject.SetActive(true);

                icon.sprite = sprite;
            }
            else
            {
                icon.gameObject.SetActive(false);
            }
        }
        #endregion

        private void ActivatePanel(Vector2 position)
        {
            // The root sits exactly at the given screen point. The anchors and pivot below then
            // decide which side of that point the box extends to.
            tooltipRectTransform.position = position;

            //X
            bool isLeft = position.x > gameMenuRectTransform.sizeDelta.x*leftFromMouseScreenRatio * Game.currentGame.gameMenu.GetCanvasScaleFactor;
            //Y
            bool isBottom = position.y > gameMenuRectTransform.sizeDelta.y * bottomMouseScreenRatio;

            // Pivot x 1 puts the box's right edge on the point. The offset moves it further, for
            // example 1 + 0.05 = 1.05 with offset_X 0.05, or 0 - 0.05 when the box opens to the
            // right.
            float pivot = isLeft ? 1 : 0;
            float x = isLeft ? offset_X : -offset_X;
            float y = isBottom ? offset_Y : 1 - offset_Y;

            // Anchor and pivot get the same value, so the same fraction of the box lines up with
            // that fraction of the root.
            positionRectTransform.anchorMin = new Vector2(pivot + x, y);
            positionRectTransform.anchorMax = new Vector2(pivot + x, y);
            positionRectTransform.pivot = new Vector2(pivot + x, y);

            ActivateContent(true, null, true);
            // Layout is rebuilt after the rows and the placement change.
            RebuildLayout();
        }

        public void UpdateTooltipPosition(Vector2 position)
        {
            // Same placement as ActivatePanel, but without reactivating content, for a tooltip
            // that only moves.
            tooltipRectTransform.position = position;

            //X
            bool isLeft = position.x > gameMenuRectTransform.sizeDelta.x * leftFromMouseScreenRatio * Game.currentGame.gameMenu.GetCanvasScaleFactor;
            //Y
            bool isBottom = position.y > gameMenuRectTransform.sizeDelta.y * bottomMouseScreenRatio;

            float pivot = isLeft ? 1 : 0;
            float x = isLeft ? offset_X : -offset_X;
            float y = isBottom ? offset_Y : 1 - offset_Y;

            positionRectTransform.anchorMin = new Vector2(pivot + x, y);
            positionRectTransform.anchorMax = new Vector2(pivot + x, y);
            positionRectTransform.pivot = new Vector2(pivot + x, y);
            RebuildLayout();
        }


        #region Hide Tooltip
        public void HideTooltip()
        {
            ActivateContent(false, null, true);

            for (int i = 0; i < tooltipSettings.Count; i++)
            {
                // Every row is cleared, not only the ones shown, so a later ShowTooltip with fewer
                // rows shows no stale text.
                tooltipSettings[i].localization.SetLoca(null);

                if(tooltipSettings[i].container.activeSelf)
                    tooltipSettings[i].container.SetActive(false);

            }
        }


        #endregion
    }
}
