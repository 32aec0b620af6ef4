/*
 * Shows one building from the configs as a selectable card. It looks the building up by type and
 * fills in its preview, count, name, quality frame, deck background color and tooltip. It keeps
 * the building type so that selecting the card and hovering over it are routed to the current game
 * and its menu. Intialize sets the count to 1 and fires the increase event before SetDeckBuilding
 * replaces the count with the deck entry's own count.
 */
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class BuildingCardButton : CardButton
    {
        [SerializeField] 
        private Image backgroundImage;

        [SerializeField]
        private bool showName = true;
        
        /// <summary>
        /// Each frame is shown only when its buildingValue equals the building's value, so no frame
        /// shows if nothing matches and several show if values repeat.
        /// </summary>
        [SerializeField] private System.Collections.Generic.List<QualityFrame> qualityFrames = new System.Collections.Generic.List<QualityFrame>();
        
        /// <summary>
        /// Keeps its default value until SetDeckBuilding finds a building, and SelectCard and
        /// ShowInfo report whatever value it holds.
        /// </summary>
        private BuildingType deckBuildingType;

        public void Intialize(DeckBuilding deckBuilding, RectTransform buildingsContainer)
        {
            // If the building lookup below fails, the count stays at this 1 and the card's
            // visibility is not changed.
            SetCount(1);
            onIncreaseCardCount?.Invoke();
            SetDeckBuilding(deckBuilding);
        }

        public void SetDeckBuilding(DeckBuilding deckBuilding)
        {
            var building = Configurations._configs.buildings.GetBuildingByType(deckBuilding.buildingType);

            if (building != null)
            {
                deckBuildingType = building.buildingType;
                // A building without an image falls back to the decks' default image.
                cardPreview.sprite = building.image != null ? building.image : Configurations._configs.decks.defaultImage;
                SetCount(deckBuilding.count);
                // The name is always shown when there is no image, so the fallback card is not
                // left unlabeled; otherwise it is shown only if showName is set.
                cardName.SetLoca(building.image == null || showName ? building.buildingLoca : "");
                name = building.buildingName;
                gameObject.SetActive(true);

                foreach (var qf in qualityFrames)
                {
                    qf.frame.SetActive(qf.buildingValue == building.buildingValue);
                }
                // The background takes the color of the deck named by the building's
                // mainBuildingInDeck, not of the deck that holds the card.
                backgroundImage.color = Configurations._configs.decks.GetDeckByType(building.mainBuildingInDeck).color;

                if (showTooltip)
                {
                    tooltipTrigger.OverrideLocaId(building.buildingLoca);
                }
            }
        }

        public override void SelectCard()
        {
            Game.currentGame.OnBuildingSelected(deckBuildingType);
        }

        /// <summary>
        /// Info is shown only while the pointer still hovers. Otherwise it is hidden, except on a
        /// selected card with showTooltipWhileSelected set, which keeps the info open.
        /// </summary>
        public override void ShowInfo(bool show, Vector3 position)
        {
            if (showCardInfo)
            {
                if (show && pointerHover)
                {
                    Game.currentGame.gameMenu.ShowBuildingInfo(deckBuildingType, position);
                }
                else if(!showTooltipWhileSelected || !isSelected)
                {
                    Game.currentGame.gameMenu.HideBuildingInfo(deckBuildingType);
                }
            }
        }
    }
}
