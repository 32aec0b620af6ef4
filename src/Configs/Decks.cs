using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// The decks a player can choose from. ChallengeCards holds the cards of a challenge and is
    /// never offered or levelled.
    /// </summary>
    public enum DeckType
    {
        None = 0,
        Timber,
        ChallengeCards,
        /// <summary>
        /// The deck a game starts with: the keep and one card of each starter building.
        /// </summary>
        Settlement,
        Farming
    }

    /// <summary>
    /// A building a deck can hand out, from which deck level on, and how likely it is drawn
    /// compared with the others.
    /// </summary>
    [Serializable]
    public class WeightedBuilding
    {
        public BuildingType buildingType;
        public int unlockLevel;
        public float weight = 1f;
    }

    /// <summary>
    /// A number of building cards of one type, e.g. in a player's hand.
    /// </summary>
    [Serializable]
    public class DeckBuilding
    {
        public BuildingType buildingType;
        public int count;

        public DeckBuilding()
        {
        }

        public DeckBuilding(BuildingType buildingType, int count)
        {
            this.buildingType = buildingType;
            this.count = count;
        }
    }

    /// <summary>
    /// The level a player has reached in a deck.
    /// </summary>
    [Serializable]
    public class DeckLevel
    {
        public DeckType deckType;
        public int level;

        public DeckLevel()
        {
        }

        public DeckLevel(DeckType deckType, int level)
        {
            this.deckType = deckType;
            this.level = level;
        }
    }

    /// <summary>
    /// A deck: how it is shown and the buildings it unlocks level by level.
    /// </summary>
    [Serializable]
    public class Deck
    {
        public DeckType deckType;
        public string deckName;
        public string deckLoca;
        public string tooltipLoca;
        public Sprite image;
        public Color color = Color.white;
        public Color tintColor = Color.white;
        /// <summary>
        /// The level a player has in this deck before building anything of it.
        /// </summary>
        public int startDeckLevel;
        /// <summary>
        /// The building cards a choice of this deck hands out.
        /// </summary>
        public int buildingsPerDraw = 3;
        public List<WeightedBuilding> deckBuildings = new List<WeightedBuilding>();

        /// <summary>
        /// The deck level at which the building is unlocked in this deck; int.MaxValue if the deck
        /// does not hold it.
        /// </summary>
        public int GetDeckUnlockLevelOfBuilding(BuildingType buildingType)
        {
            int unlockLevel = int.MaxValue;
            for (int i = 0; i < deckBuildings.Count; i++)
            {
                if (deckBuildings[i].buildingType == buildingType)
                {
                    unlockLevel = Mathf.Min(unlockLevel, deckBuildings[i].unlockLevel);
                }
            }
            return unlockLevel;
        }

        /// <summary>
        /// The first unlock level above level 0, the target of a new deck.
        /// </summary>
        public int GetFirstDeckUnlockLevel()
        {
            return GetNextDeckUnlockLevel(0);
        }

        /// <summary>
        /// The lowest unlock level above level; int.MaxValue past the last unlock, so a progress
        /// bar's segment from the previous unlock never has zero width.
        /// </summary>
        public int GetNextDeckUnlockLevel(int level)
        {
            int next = int.MaxValue;
            for (int i = 0; i < deckBuildings.Count; i++)
            {
                int unlockLevel = deckBuildings[i].unlockLevel;
                if (unlockLevel > level && unlockLevel < next) next = unlockLevel;
            }
            return next;
        }

        /// <summary>
        /// The highest unlock level at or below level; 0 when there is none.
        /// </summary>
        public int GetPreviousDeckUnlockLevel(int level)
        {
            int previous = 0;
            for (int i = 0; i < deckBuildings.Count; i++)
            {
                int unlockLevel = deckBuildings[i].unlockLevel;
                if (unlockLevel <= level && unlockLevel > previous) previous = unlockLevel;
            }
            return previous;
        }

        /// <summary>
        /// The buildings whose main deck is this one, in deck order.
        /// </summary>
        public List<WeightedBuilding> GetMainDeckBuildings()
        {
            return deckBuildings.FindAll(x =>
            {
                Building building = Configurations._configs.buildings.GetBuildingByType(x.buildingType);
                return building != null && building.mainBuildingInDeck == deckType;
            });
        }

        /// <summary>
        /// The main deck buildings unlocked at that deck level.
        /// </summary>
        public List<WeightedBuilding> GetUnlockedMainDeckBuildings(int deckLevel)
        {
            return GetMainDeckBuildings().FindAll(x => x.unlockLevel <= deckLevel);
        }
    }

    /// <summary>
    /// All decks, the deck a game starts with and how many decks a player chooses from.
    /// </summary>
    [Serializable]
    public class Decks
    {
        public List<Deck> decks = new List<Deck>();
        /// <summary>
        /// Shown for cards without an image of their own.
        /// </summary>
        public Sprite defaultImage;
        public DeckType startDeck = DeckType.None;
        /// <summary>
        /// Decks offered per choice (at least 1).
        /// </summary>
        public int deckSelectionCount = 1;
        /// <summary>
        /// Take the number of decks offered from the current keep step instead.
        /// </summary>
        public bool determineDeckSelectionCountByKeepUpgrade;

        /// <summary>
        /// The game and the player level the level unlocks were last given for.
        /// </summary>
        private Gameplay.Game levelUnlocksGame;
        private int levelUnlocksLevel;

        /// <summary>
        /// Null for a type without a deck.
        /// </summary>
        public Deck GetDeckByType(DeckType deckType)
        {
            return decks.Find(x => x.deckType == deckType);
        }

        /// <summary>
        /// The decks the map makes available at that player and keep level.
        /// </summary>
        public List<DeckType> GetAllUnlockedDeckTypes(Map map, int level, int keepLevel, bool excludeChallengeCards)
        {
            return GetDeckTypes(map, excludeChallengeCards, unlock => unlock.IsUnlocked(level, keepLevel));
        }

        /// <summary>
        /// The decks the map unlocks exactly at that player level, once a level in a game: asked
        /// again at an unchanged level (a keep placed or upgraded) it gives none.
        /// </summary>
        public List<DeckType> GetNewlyUnlockedDeckTypesByLevel(Map map, int level, bool excludeChallengeCards)
        {
            if (levelUnlocksGame == Gameplay.Game.currentGame && levelUnlocksLevel == level) return new List<DeckType>();
            levelUnlocksGame = Gameplay.Game.currentGame;
            levelUnlocksLevel = level;
            return GetDeckTypes(map, excludeChallengeCards, unlock => !unlock.unlockByKeep && unlock.playerUnlockLevel == level);
        }

        /// <summary>
        /// The decks the map unlocks exactly at that keep level.
        /// </summary>
        public List<DeckType> GetNewlyUnlockedDeckTypesByKeepLevel(Map map, int keepLevel, bool excludeChallengeCards)
        {
            return GetDeckTypes(map, excludeChallengeCards, unlock => unlock.unlockByKeep && unlock.keepUnlockLevel == keepLevel);
        }

        /// <summary>
        /// The buildings of the deck unlocked by rising from oldLevel to newLevel: those with an
        /// unlock level above oldLevel and up to newLevel.
        /// </summary>
        public List<BuildingType> GetNewlyUnlockedBuildings(DeckType deckType, int oldLevel, int newLevel)
        {
            List<BuildingType> buildings = new List<BuildingType>();
            Deck deck = GetDeckByType(deckType);
            if (deck == null) return buildings;

            foreach (WeightedBuilding deckBuilding in deck.deckBuildings)
            {
                if (deckBuilding.unlockLevel > oldLevel && deckBuilding.unlockLevel <= newLevel && !buildings.Contains(deckBuilding.buildingType))
                {
                    buildings.Add(deckBuilding.buildingType);
                }
            }
            return buildings;
        }

        private List<DeckType> GetDeckTypes(Map map, bool excludeChallengeCards, Predicate<DeckUnlockData> match)
        {
            List<DeckType> deckTypes = new List<DeckType>();
            if (map == null) return deckTypes;

            foreach (Deck deck in decks)
            {
                if (excludeChallengeCards && deck.deckType == DeckType.ChallengeCards) continue;

                DeckUnlockData? unlock = map.GetDeckUnlockDataByType(deck.deckType);
                if (unlock.HasValue && match(unlock.Value))
                {
                    deckTypes.Add(deck.deckType);
                }
            }
            return deckTypes;
        }
    }
}
