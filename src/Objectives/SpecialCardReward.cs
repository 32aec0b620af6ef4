/*
 * Grants extra cards of one type as an objective reward. Start looks up the card config for the
 * display strings, sprite and tooltip, and OnComplete adds the cards to the current game.
 */
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class SpecialCardReward : ObjectiveReward
    {
        [SerializeField]
        private ExtraCardType extraCardType;
        [SerializeField]
        private int amount = 1;

        private ExtraCard extraCard;

        private void Start()
        {
            base.IsPositive = true;

            extraCard = Configurations._configs.extraCards.GetCardByType(extraCardType);

            // Example: amount 1 gives "(1x <card name>)" here and "1 x <card name>" for GetAmount.
            GetRewardDisplayString = $"({amount.ToString()}x {LocaDB.Get(extraCard.cardLoca, Settings.CurrentSettings.currentLanguage)})";
            GetAmount = $"{amount.ToString()} x {LocaDB.Get(extraCard.cardLoca, Settings.CurrentSettings.currentLanguage)}"; 
            
            GetSprite = extraCard.image;
            GetTooltip = extraCard.cardLoca;
        }

        protected override void OnComplete()
        {
            // Uses the serialized type directly, so only the display depends on the lookup done in
            // Start.
            Game.currentGame.AddExtra(extraCardType, amount);
        }
    }
}
