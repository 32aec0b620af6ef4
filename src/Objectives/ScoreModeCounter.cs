/*
 * Objective counter under a game-mode condition, created only in a running game whose mode passes
 * that condition. It reports deck statistics from the local player's game stats when the optional
 * deck parameter is active, and otherwise the player's current points.
 */
using MyBox;
using TerraScape.Gameplay;

namespace TerraScape.Objectives
{
    public class ScoreModeCounter : ObjectiveCounter
    {
        [UnityEngine.SerializeField] private GameModeCounterParameter gameModeCounterParameter;
        [UnityEngine.SerializeField] private DeckCounterParameter optionalDeckCounterParameter;

        public override bool CanCreate()
        {
            if (Game.currentGame == null) return false;

            return gameModeCounterParameter.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            if (optionalDeckCounterParameter.Active)
            {
                if (optionalDeckCounterParameter.GetOption == DeckCounterParameter.DeckCounterType.Normal)
                {
                    //All points
                    return GetNormalCardCount();
                }
                else
                {
                    //Specific points
                    return GetSpecialCardCount();
                }

            }
            else
            {
                return Game.currentGame.localPlayer.GetCurrentPoints();
            }
        }

        /// <summary>
        /// Returns the count of the first built extra whose type matches the configured extra card
        /// type, or 0 when none matches.
        /// </summary>
        private int GetSpecialCardCount()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
            for (int i = 0; i < gameStats.builtExtras.Count; i++)
            {
                if (gameStats.builtExtras[i].extraType == optionalDeckCounterParameter.GetExtraCardType)
                {
                    return gameStats.builtExtras[i].count;
                }
            }
            return 0;
        }

        /// <summary>
        /// Finds the drawn deck of the configured type and returns its overall points when the
        /// parameter asks for them, else its draw count. For example, a deck drawn 6 times for 90
        /// points yields 90 or 6. No match gives 0.
        /// </summary>
        private int GetNormalCardCount()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
            for (int i = 0; i < gameStats.drawnDecks.Count; i++)
            {
                if (gameStats.drawnDecks[i].deckType == optionalDeckCounterParameter.GetDeckType)
                {
                    if (optionalDeckCounterParameter.UseOverallPoints)
                    {
                        return gameStats.drawnDecks[i].overallPoints;
                    }
                    else
                    {
                        return gameStats.drawnDecks[i].count;
                    }
                }
            }
            return 0;
        }
    }
}
