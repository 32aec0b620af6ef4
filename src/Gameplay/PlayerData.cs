/*
 * Serializable snapshot of one player's game state: points, deck thresholds, levels, selectable
 * buildings, extra cards and decks, unlocks, stats, notifications, two Deterministics lists and
 * objectives. The default constructor starts every list empty, sets gameOverState to running and
 * sets previousKeepLevel to -1. The copy constructor and the field-wise constructor put most lists
 * into new List objects, but some references are shared with the source, as noted at each
 * constructor.
 */
using System;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Objectives;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Gameplay
{
    [Serializable]
    public class PlayerData
    {
        public string playerId;
        public int currentPoints;
        public int previousDeckThreshhold;
        public int currentDeckThreshhold;
        public int currentLevel;
        public int currentKeepLevel;
        public int previousKeepLevel; // Used to detect if the keep level was deleted
        public List<DeckBuilding> currentSelectableBuildings;
        public List<CardStack> currentSelectableExtraCards;
        public List<DeckType> currentSelectableDecks;
        public GameOverState gameOverState;
        public List<DeckLevel> deckLevels;
        public List<BuildingType> newlyUnlockedBuildings;
        public List<DeckType> newlyUnlockedDecks;
        public GameStats gameStats;
        public List<NotificationEntryData> notificationEntryDatas;
        public List<Deterministics> deckDeterministics;
        public List<Deterministics> buildingDeterministics;
        public List<ObjectiveData> objectives;

        public PlayerData()
        {
            this.playerId = "";
            this.currentPoints = 0;
            this.previousDeckThreshhold = 0;
            this.currentDeckThreshhold = 0;
            this.currentLevel = 0;
            this.currentKeepLevel = 0;
            // Starts at -1 while currentKeepLevel starts at 0, so the two differ for a fresh
            // player.
            this.previousKeepLevel = -1;
            this.currentSelectableBuildings = new List<DeckBuilding>();
            this.currentSelectableExtraCards = new List<CardStack>();
            this.currentSelectableDecks = new List<DeckType>();
            this.gameOverState = GameOverState.running;
            this.deckLevels = new List<DeckLevel>();
            this.newlyUnlockedBuildings = new List<BuildingType>();
            this.newlyUnlockedDecks = new List<DeckType>();
            this.gameStats = new GameStats(true);
            this.notificationEntryDatas = new List<NotificationEntryData>();
            this.deckDeterministics = new List<Deterministics>();
            this.buildingDeterministics = new List<Deterministics>();
            this.objectives = new List<ObjectiveData>();
        }

        /// <summary>
        /// Needs a non-null player, and each list it copies must be non-null because the List copy
        /// constructor throws on null. deckDeterministics and buildingDeterministics are not copied
        /// and stay null in the result.
        /// </summary>
        public PlayerData(PlayerData player)
        {
            this.playerId = player.playerId;
            this.currentPoints = player.currentPoints;
            this.previousDeckThreshhold = player.previousDeckThreshhold;
            this.currentDeckThreshhold = player.currentDeckThreshhold;
            this.currentLevel = player.currentLevel;
            this.currentKeepLevel = player.currentKeepLevel;
            this.previousKeepLevel = player.previousKeepLevel;
            this.currentSelectableBuildings = new List<DeckBuilding>(player.currentSelectableBuildings);
            this.currentSelectableExtraCards = new List<CardStack>(player.currentSelectableExtraCards);
            this.currentSelectableDecks = new List<DeckType>(player.currentSelectableDecks);
            this.gameOverState = player.gameOverState;
            this.deckLevels = new List<DeckLevel>(player.deckLevels);
            this.newlyUnlockedBuildings = new List<BuildingType>(player.newlyUnlockedBuildings);
            this.newlyUnlockedDecks = new List<DeckType>(player.newlyUnlockedDecks);
            // gameStats is assigned, not cloned; whether both players then share state depends on
            // whether GameStats is a class or a struct.
            this.gameStats = player.gameStats;
            this.notificationEntryDatas = new List<NotificationEntryData>(player.notificationEntryDatas);
            this.objectives = new List<ObjectiveData>(player.objectives);
        }

        /// <summary>
        /// The first six lists are copied into new lists. notificationEntryDatas, both
        /// Deterministics lists and objectives are stored as the passed references, so later
        /// changes to those caller lists also show up here. The lists that are copied must not be
        /// null.
        /// </summary>
        public PlayerData(string playerId, int currentPoints, int previousDeckThreshhold, int currentDeckThreshhold, int currentLevel, int currentKeepLevel,
            int previousKeepLevel, List<DeckBuilding> currentSelectableBuildings, List<CardStack> currentSelectableExtraCards, List<DeckType> currentSelectableDecks,
            GameOverState gameOverState, List<DeckLevel> deckLevels, List<BuildingType> newlyUnlockedBuildings, List<DeckType> newlyUnlockedDecks, 
            GameStats gameStats, List<NotificationEntryData> notificationEntryDatas, List<Deterministics> deckDeterministics, 
            List<Deterministics> buildingDeterministics, List<ObjectiveData> objectives)
        {
            this.playerId = playerId;
            this.currentPoints = currentPoints;
            this.previousDeckThreshhold = previousDeckThreshhold;
            this.currentDeckThreshhold = currentDeckThreshhold;
            this.currentLevel = currentLevel;
            this.currentKeepLevel = currentKeepLevel;
            this.previousKeepLevel = previousKeepLevel;
            this.currentSelectableBuildings = new List<DeckBuilding>(currentSelectableBuildings);
            this.currentSelectableExtraCards = new List<CardStack>(currentSelectableExtraCards);
            this.currentSelectableDecks = new List<DeckType>(currentSelectableDecks);
            this.gameOverState = gameOverState;
            this.deckLevels = new List<DeckLevel>(deckLevels);
            this.newlyUnlockedBuildings = new List<BuildingType>(newlyUnlockedBuildings);
            this.newlyUnlockedDecks = new List<DeckType>(newlyUnlockedDecks);
            this.gameStats = gameStats;
            this.notificationEntryDatas = notificationEntryDatas;
            this.deckDeterministics = deckDeterministics;
            this.buildingDeterministics = buildingDeterministics;
            this.objectives = objectives;
        }
    }
}
