/*
 * Objective counter that tracks how many decks from a configured list the local player has
 * unlocked on the current map. The required amount is fixed to the list size. Creation needs a
 * running game and a passing terra condition.
 */
using System.Collections.Generic;
using MyBox;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using TerraScape.TickSystem;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class UnlockDeckCounter : ObjectiveCounter
    {
        [SerializeField] List<DeckType> toUnlockDecks = new List<DeckType>();
        [SerializeField] private TerraCounterParamter terraCounterParamter;

        private Configurations configurations;
        private Networking.NetworkPlayer localPlayer;


        public override ObjectiveCounter Initialize()
        {
            localPlayer = Game.currentGame.localPlayer;
            configurations = Configurations._configs;
            // The requirement equals the list length; for example, three listed decks need all
            // three unlocked.
            requiredAmount = toUnlockDecks.Count;

            return base.Initialize();
        }

        public override bool CanCreate()
        {
            if (Game.currentGame == null) return false;
            
            return terraCounterParamter.CanCreate();
        }

        /// <summary>
        /// Counts unlocked decks that appear in the list. The inner break counts each unlocked
        /// entry once, even if the list repeats a deck.
        /// </summary>
        protected override int GetCurrentValue()
        {
            List<DeckType> allUnlockedDecks = configurations.decks.GetAllUnlockedDeckTypes(Game.currentGame.currentMapInfo, localPlayer.GetCurrentLevel(), localPlayer.GetCurrentKeepLevel(), true);
            int progress = 0;
            for (int i = 0; i < allUnlockedDecks.Count; i++)
            {
                for (int j = 0; j < toUnlockDecks.Count; j++)
                {
                    if (allUnlockedDecks[i] == toUnlockDecks[j])
                    {
                        progress++;
                        break;
                    }
                }
            }
            return progress;
        }
    }
}
