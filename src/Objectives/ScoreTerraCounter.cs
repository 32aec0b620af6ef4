/*
 * Objective counter for terra maps, created only in a running game where the terra condition
 * passes. It reports the deck parameter's normal or special card count when that parameter is
 * active, and otherwise the local player's current points.
 */
using MyBox;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.GameEvents;

namespace TerraScape.Objectives
{
    public class ScoreTerraCounter : ObjectiveCounter
    {
        [UnityEngine.SerializeField] private TerraCounterParamter terraMapParameter;
        [UnityEngine.SerializeField] private DeckCounterParameter optionalDeckCounterParameter;


        public override bool CanCreate()
        {
            if (Game.currentGame == null) return false;

            return terraMapParameter.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            if (optionalDeckCounterParameter.Active)
            {
                // The deck option picks the source: Normal reads normal cards, and anything else
                // reads special cards.
                if (optionalDeckCounterParameter.GetOption == DeckCounterParameter.DeckCounterType.Normal)
                {
                    //All points
                    return optionalDeckCounterParameter.GetNormalCardCount();
                }
                else
                {
                    //Specific points
                    return optionalDeckCounterParameter.GetSpecialCardCount();
                }         
            }
            else
            {
                return Game.currentGame.localPlayer.GetCurrentPoints();
            }
        }
    }
}
