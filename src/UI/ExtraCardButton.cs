/*
 * Shows one extra card from the configs as a selectable card, with its preview, count, name and
 * optional tooltip. Selecting the card and hovering over it are reported to the current game and
 * its menu with the stored extra card type.
 */
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class ExtraCardButton : CardButton
    {
        [SerializeField]
        private bool showName = true;

        private ExtraCardType extraCardType;

        public void Intialize(CardStack cardStack, RectTransform buildingsContainer)
        {
            // Unlike the building card, this sets no count first and fires no increase event. The
            // count comes only from the stack.
            SetExtraCard(cardStack);
        }

        public void SetExtraCard(CardStack cardStack)
        {
            // If no card matches the type, nothing is changed, and the card keeps its previous
            // contents and visibility.
            var extraCard = Configurations._configs.extraCards.GetCardByType(cardStack.cardType);

            if (extraCard != null)
            {
                extraCardType = extraCard.cardType;
                cardPreview.sprite = extraCard.image;
                SetCount(cardStack.count);
                // The name is always shown when there is no image. There is no default image here,
                // so the preview may be left without a sprite.
                cardName.SetLoca(extraCard.image == null || showName ? extraCard.cardLoca : "");
                name = extraCard.cardName;
                gameObject.SetActive(true);
                
                if (showTooltip)
                {
                    tooltipTrigger.OverrideLocaId(extraCard.cardTooltip);
                }
            }
        }

        public override void SelectCard()
        {
            Game.currentGame.OnExtraCardSelected(extraCardType);
        }

        /// <summary>
        /// Info stays open on mouse exit only for a selected card with showTooltipWhileSelected
        /// set. Otherwise it is hidden.
        /// </summary>
        public override void ShowInfo(bool show, Vector3 position)
        {
            if (showCardInfo)
            {
                if (show && pointerHover)
                {
                    Game.currentGame.gameMenu.ShowExtraCardInfo(extraCardType, position);
                }
                else if(!showTooltipWhileSelected || !isSelected)
                {
                    Game.currentGame.gameMenu.HideExtraCardInfo(extraCardType);
                }
            }
        }
    }
}
