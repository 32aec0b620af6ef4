/*
 * Objective counter whose value comes from the deck parameter: its normal-card count for the
 * Normal option, its special-card count otherwise. Creation needs a running game and then the
 * optional terra condition when it is active, else the base rule.
 */
using MyBox;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using TerraScape.TickSystem;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class PlaceBuildingTypeCounter : ObjectiveCounter
    {
        [SerializeField] private DeckCounterParameter deckCounterParameter;
        [SerializeField] private TerraCounterParamter optionalTerraMapParameter;

        
        public override bool CanCreate()
        {
            if (Game.currentGame == null) return false;

            if (optionalTerraMapParameter != null && optionalTerraMapParameter.Active)
            {
                return optionalTerraMapParameter.CanCreate();
            }

            return base.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            // Any option other than Normal falls through to the special-card count.
            if (deckCounterParameter.GetOption == DeckCounterParameter.DeckCounterType.Normal)
            {
                //All points
                return deckCounterParameter.GetNormalCardCount();
            }
            else
            {
                //Specific points
                return deckCounterParameter.GetSpecialCardCount();
            }
        }
        
        
    }
}
