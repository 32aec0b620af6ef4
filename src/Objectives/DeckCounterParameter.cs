/*
 * Defines counter settings that read deck-related numbers from the local player's game stats. The
 * Normal option uses deckType and deckCount, and the Special option uses extraCardType; the
 * inspector shows only the fields for the chosen option. GetSpecialCardCount returns the built
 * count of the chosen extra card type. GetNormalCardCount dispatches on deckCount: Unlocked and
 * AllFromDeckPlaced return 1 or 0, while the other two modes return points or a draw count from
 * the drawn-deck stats. All these methods need a running Game.
 */
using System;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;
using static TerraScape.Objectives.DeckCounterParameter;

namespace TerraScape.Objectives
{
    [Serializable]
    public class DeckCounterParameter : CounterParameter
    {
        public enum DeckCounterType
        {
            Normal,
            Special
        }

        public enum DeckCount
        {
            DrawnDecks,
            OverallPoints,  
            AllFromDeckPlaced,
            Unlocked,
        }

        [SerializeField]
        private DeckCounterType option;

        /// <summary>
        /// Lets callers decide whether to call GetNormalCardCount or GetSpecialCardCount.
        /// </summary>
        public DeckCounterType GetOption => option;
        
        [SerializeField]
        [MyBox.ConditionalField(nameof(option), inverse: false, DeckCounterType.Normal)]
        private DeckType deckType;

        [SerializeField]    
        [MyBox.ConditionalField(nameof(option), inverse: false, DeckCounterType.Normal)]
        private DeckCount deckCount;

        //      E X T R A
        [SerializeField]
        [MyBox.ConditionalField(nameof(option), inverse: false, DeckCounterType.Special)]
        private ExtraCardType extraCardType;

        public DeckType GetDeckType => deckType;
        public ExtraCardType GetExtraCardType => extraCardType;

        public bool UseOverallPoints => deckCount == DeckCount.OverallPoints;
        public bool UseDrawnDecks => deckCount == DeckCount.DrawnDecks;
        public bool UseAllFromDeckPlaced => deckCount == DeckCount.AllFromDeckPlaced;

        public bool UnlockedDeck => deckCount == DeckCount.Unlocked;

        public int GetSpecialCardCount()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();

            // The first entry with the matching extra type decides; no match gives 0.
            for (int x = 0; x < gameStats.builtExtras.Count; x++)
            {
                if(gameStats.builtExtras[x].extraType == GetExtraCardType)
                    return gameStats.builtExtras[x].count;
            }

            return 0;
        }

        public int GetNormalCardCount()
        {
            // Unlocked is checked before AllFromDeckPlaced; OverallPoints and DrawnDecks both fall
            // through to GetDeckPoints.
            if (UnlockedDeck)
                return NewlyUnlockedDeck();
            if (UseAllFromDeckPlaced)
                return AllFromDeckPlaced();
            
            return GetDeckPoints();
        }

        /// <summary>
        /// Returns 1 when the configured deck type is among the player's newly unlocked decks,
        /// otherwise 0.
        /// </summary>
        private int NewlyUnlockedDeck()
        {
            List<DeckType> decks = Game.currentGame.localPlayer.GetNewlyUnlockedDecks();

            for (int i = 0; i < decks.Count; i++)
            {
                if (decks[i] == deckType)
                    return 1;
            }

            return 0;
        }

        /// <summary>
        /// Counts pairs of a built entry with count above 0 and a deck building of the same type. A
        /// type listed more than once on either side adds once per pair.
        /// </summary>
        private int AllFromDeckPlaced()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
            int count = 0;
            Deck deck = Configurations._configs.decks.GetDeckByType(GetDeckType); 
            for (int i = 0; i < gameStats.builtBuildings.Count; i++)
            {
                for (int j = 0; j < deck.deckBuildings.Count; j++)
                {
                    if (gameStats.builtBuildings[i].buildingType == deck.deckBuildings[j].buildingType && gameStats.builtBuildings[i].count > 0)
                        count++;
                }
            }

            // Example: a deck of 3 buildings with only 2 of its types built gives count 2, so the
            // result is 0; all 3 built gives 1.
            if (count != deck.deckBuildings.Count)
                return 0;

            return 1;
        }

        /// <summary>
        /// The first drawn-deck entry of the chosen type decides. Example: count 4 and
        /// overallPoints 120 return 4 for DrawnDecks and 120 for OverallPoints.
        /// </summary>
        private int GetDeckPoints()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();

            for (int i = 0; i < gameStats.drawnDecks.Count; i++)
            {
                if (gameStats.drawnDecks[i].deckType == GetDeckType)
                {
                    if (UseOverallPoints)
                        return gameStats.drawnDecks[i].overallPoints;
                    else if (UseDrawnDecks)
                        return gameStats.drawnDecks[i].count;
                }
            }

            return 0;
        }
    }
}
