using System;
using TerraScape.Configs;
using TerraScape.Map;
using UnityEngine;

namespace TerraScape.Gameplay
{
    //! --------------------- Gameplay Data Types defined here --------------------- 


    public enum NotificationType
    {
        UnlockDeck,
        UpgradeKeep,
        UnlockBuilding,
        General,
        Achievement,
        /// <summary>
        /// Fixed at 999 so adding new notification types never shifts its value.
        /// </summary>
        NONE = 999
    }

    #region GameMode
    /// <summary>
    /// Different type of games. Multiplayer, Free (evep peacefull), etc.
    /// </summary>
    [Serializable]
    public enum GameMode
    {
        /// <summary>
        /// Free is the default value of a fresh GameMode.
        /// </summary>
        Free,
        Challenge,

        Multiplayer
    }
    #endregion

    #region GameOverState

    /// <summary>
    /// Serializable enums persist by numeric value, so new states go at the end instead of being
    /// inserted.
    /// </summary>
    [Serializable]
    public enum GameOverState
    {
        /// <summary>
        /// Default state while a match is still in progress; every other value ends the game.
        /// </summary>
        running,

        /// <summary>
        /// SP states cover single player, MP states cover multiplayer.
        /// </summary>
        SPWon,
        SPMapFullWon,
        SPCannotBuildWon,

        SPLost,
        MPMapFull,
        MPCannotBuild,
        MPGameOver,
        MPWon,
        SPMapFullLost,
        SPCannotBuildLost,

        // added for new gameplay challenges
        ChallengeWon,
        /// <summary>
        /// Challenge outcomes are kept apart from the single player results.
        /// </summary>
        ChallengeCannotBuildWon,
        ChallengeLost
    }
    #endregion

    #region Structs for Game Over

    /// <summary>
    /// Building and their count, points per building.
    /// </summary>
    [Serializable]
    public struct BuildingCount
    {
        public BuildingType buildingType;
        public int count;
        /// <summary>
        /// Highest score earned by any single building of this type, compared with overallPoints as
        /// the sum.
        /// </summary>
        public int highestPoints;
        public int overallPoints;
    }

    /// <summary>
    /// Demolished building and their count.
    /// </summary>
    [Serializable]
    public struct DemolishedBuildingCount
    {
        public BuildingType buildingType;
        public int count;
    }

    /// <summary>
    /// Destroyed feature and their count.
    /// </summary>
    [Serializable]
    public struct DestroyedFeatureCount
    {
        public HexCellFeature featureType;
        public int count;
    }

    /// <summary>
    /// Quality and their count.
    /// </summary>
    [Serializable]
    public struct BuildingQuality
    {
        public PointsQuality quality;
        public int count;
    }

    /// <summary>
    /// Merged building and their count.
    /// </summary>
    [Serializable]
    public struct MergedBuildingCount
    {
        public MergedBuildingType buildingType;
        public int count;
    }

    /// <summary>
    /// Deck and their count, sum points per deck.
    /// </summary>
    [Serializable]
    public struct DeckCount
    {
        public DeckType deckType;
        public int count;
        public int overallPoints;
    }

    /// <summary>
    /// Extra and their count.
    /// </summary>
    [Serializable]
    public struct ExtraCount
    {
        public ExtraCardType extraType;
        public int count;
    }

    /// <summary>
    /// Stores how many times a value was drawn
    /// </summary>
    [Serializable]
    public struct Deterministics
    {
        /// <summary>
        /// Enum stored as int so one struct can count draws for any enum type.
        /// </summary>
        public int enumValue;
        public int count;
    }


    /// <summary>
    /// Challenge and their points, winning
    /// </summary>
    [Serializable]
    public struct ChallengeRanking
    {
        public MapRanking mapRanking;
        public int points;
    }


    #endregion

    /// <summary>
    /// Not serializable, so this placement data is not saved with inspector data.
    /// </summary>
    public struct MergedBuildingFormationOnMap
    {
        public HexCell centerCell;
        public HexDirection rotationDirection;
        public MergedBuildingFormation formation;
    }
}
