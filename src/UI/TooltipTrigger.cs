/*
 * Shows the game menu tooltip for a button while it is hovered, and hides it when the hover ends
 * or the component is disabled or destroyed. OnHover records the hover state and passes the
 * pointer position on. ShowTooltip adds hoverOffset and asks the game menu to show or hide, with
 * tooltipLocaId as the id the panel checks before hiding.
 */
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Settings;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TerraScape.UI
{
    [RequireComponent(typeof(Button))]
    public class TooltipTrigger : Hoverable<Button>
    {
        [Header("Hover delays (WaitForXYZ) will be overidden by Game Settings")]
        [SerializeField]
        private string tooltipLocaId = "";
        [SerializeField]
        private bool autoEnable = true;
        [SerializeField]
        private Vector2 hoverOffset = new Vector2(0, 0);
        [SerializeField]
        int points;
        [SerializeField]
        private bool useCustomWaitForSecondsOnEnter;
        private bool tooltipEnabled = true;
        public bool isHovered { get; private set; }
        void Start()
        {
            tooltipEnabled = autoEnable;

            if (!useCustomWaitForSecondsOnEnter)
            {
                // Unless the custom flag is set, the serialized delays are replaced by the default
                // tooltip delay on enter and zero on exit.
                waitForSecondsOnEnter = GameSettings.defaultTooltipDelay;
                waitForSecondsOnExit = 0;
                waitForSecondsOnHoverExit = 0;
            }
        }

        private void OnDestroy()
        {
            HideTooltip();
        }
        private void OnDisable()
        {
            HideTooltip();
        }
        protected override void OnHover(bool hover, PointerEventData eventData)
        {
            isHovered = hover;
            TryShowTooltip(hover, eventData.position);
        }

        public void EnableTooltip(bool enable = true, string locaId = null, int points = 0)
        {
            tooltipEnabled = enable;
            // Loca id and points change only when a non-empty id is given, so EnableTooltip(true,
            // null, 5) leaves points as they were.
            if (!string.IsNullOrEmpty(locaId))
            {
                OverrideLocaId(locaId);
                OverridePoints(points);
            }
        }

        public void OverrideLocaId(string locaId)
        {
            tooltipLocaId = locaId;
        }

        public void OverridePoints(int points)
        {
            this.points = points;
        }

        public void TryShowTooltip(bool show, Vector2 position)
        {
            show = show && isHovered && pointerHover; // check for all times

            ShowTooltip(show, tooltipLocaId, position, points);
        }

        public void ShowTooltip(bool show, Vector2 position)
        {
            ShowTooltip(show, tooltipLocaId, position, points);
        }

        public void ShowTooltip(bool show, string locaId, Vector2 position, int points = 0)
        {
            // With the tooltip disabled, nothing is shown or hidden. Otherwise the given id
            // replaces tooltipLocaId first, so a later hide targets that id.
            if (tooltipEnabled)
            {
                OverrideLocaId(locaId);
                if (show)
                {
                    position += hoverOffset;
                    Game.currentGame.gameMenu.ShowTooltip(locaId, position, points);
                }
                else
                {
                    HideTooltip();
                }
            }
        }

        private void HideTooltip()
        {
            // Passing this trigger's id keeps the panel open if it now shows another trigger's
            // tooltip.
            Game.currentGame.gameMenu.HideTooltip(tooltipLocaId);
        }
    }
}
