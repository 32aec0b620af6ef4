using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// The size of a map; its chunk count comes from MapInfos.GetMapChunkSizesBySize.
    /// </summary>
    public enum MapSize
    {
        Medium,
        Large
    }

    /// <summary>
    /// The medal a map run reached. None is 0 and the rankings rise with their value, so a ranking
    /// can be compared with &lt; and &gt; and cast to the number of stars.
    /// </summary>
    public enum MapRanking
    {
        None = 0,
        ranking1Star = 1,
        ranking2Star = 2,
        ranking3Star = 3
    }

    /// <summary>
    /// The points needed for a ranking.
    /// </summary>
    [Serializable]
    public struct MapRankingPoints
    {
        public MapRanking mapRanking;
        public int points;
    }

    /// <summary>
    /// From threshhold points on, each deck level costs additionalPoints more.
    /// </summary>
    [Serializable]
    public struct Threshhold
    {
        public int threshhold;
        public int additionalPoints;
    }

    /// <summary>
    /// How many points the deck levels of a map cost (see GameHelper.GetDeckThreshholdForLevel).
    /// pointsPerDeck must be above 0.
    /// </summary>
    [Serializable]
    public class DeckProgression
    {
        public int pointsPerDeck = 100;
        public int budgetPerDeck = 100;
        public List<Threshhold> deckThreshholds = new List<Threshhold>();
        public List<Threshhold> budgetThreshholds = new List<Threshhold>();
    }

    /// <summary>
    /// One step of the keep: from player level level on, the keep can be upgraded to keepLevel,
    /// which shows the keep prefab of keepVariant and offers selectableDecks decks per choice.
    /// </summary>
    [Serializable]
    public struct KeepUpgradeStep
    {
        public int keepLevel;
        public int level;
        public int keepVariant;
        public int selectableDecks;
    }

    /// <summary>
    /// When a deck becomes available on a map: at a player level, or at a keep level.
    /// </summary>
    [Serializable]
    public struct DeckUnlockData
    {
        public DeckType deckType;
        public bool unlockByKeep;
        public int playerUnlockLevel;
        public int keepUnlockLevel;

        /// <summary>
        /// The deck is unlocked at this player level and keep level.
        /// </summary>
        public bool IsUnlocked(int level, int keepLevel)
        {
            return unlockByKeep ? keepUnlockLevel <= keepLevel : playerUnlockLevel <= level;
        }
    }

    /// <summary>
    /// Settings of the map generator for a map.
    /// </summary>
    [Serializable]
    public class MapGenConfigs
    {
        public int maxNumberOfRivers = 4;
        public int minRiverLength = 4;
        public int maxRiverLength = 16;
        public int maxLakeSize = 12;
        /// <summary>
        /// Chances in percent (0..100).
        /// </summary>
        public float mixedForestChance = 50f;
        public float broadleafForestChance = 50f;
    }

    /// <summary>
    /// Chance (0..1) that the generator places a feature on a cell where it may stand.
    /// </summary>
    [Serializable]
    public struct FeatureSpawnChance
    {
        public HexCellFeature featureType;
        public float chance;
    }

    /// <summary>
    /// Number of chunks per side of a map size.
    /// </summary>
    [Serializable]
    public struct MapChunkSize
    {
        public MapSize mapSize;
        public int chunkCount;
    }

    /// <summary>
    /// A map: what it is generated from, how it is shown in the menu, its rankings and the
    /// progression of decks and keep while it is played. Presets use the first two parts.
    /// </summary>
    [Serializable]
    public class Map
    {
        [Header("Generation")]
        public MapSize mapSize;
        public MapShape mapShape;
        public LandscapeType landscapeType;
        public int elevationOffset;
        [Range(-1, 1)]
        public float normalizedCurveOffsetX;
        [Range(-1, 1)]
        public float normalizedCurveOffsetY;
        public MapGenConfigs mapGenConfigs = new MapGenConfigs();
        public List<FeatureSpawnChance> featureSpawnChances = new List<FeatureSpawnChance>();

        [Header("Menu")]
        public string loca;
        public string descriptionLoca;
        public Sprite mapIcon;
        public Color color = Color.white;
        /// <summary>
        /// The meta objective that unlocks the map; empty for a map that is always unlocked.
        /// </summary>
        public string unlockID;

        /// <summary>
        /// Ascending by points.
        /// </summary>
        [Header("Goals")]
        public List<MapRankingPoints> mapRankings = new List<MapRankingPoints>();
        public int multiplayerMapGoal;

        [Header("Progression")]
        public DeckProgression deckProgression = new DeckProgression();
        public List<DeckUnlockData> deckUnlocks = new List<DeckUnlockData>();
        /// <summary>
        /// Ascending by keepLevel.
        /// </summary>
        public List<KeepUpgradeStep> keepUpgrades = new List<KeepUpgradeStep>();

        /// <summary>
        /// Points needed for three stars.
        /// </summary>
        public int threeStarMapPoints { get { return GetRankingPoints(MapRanking.ranking3Star); } }

        /// <summary>
        /// Points needed for one star.
        /// </summary>
        public int oneStarMapPoints { get { return GetRankingPoints(MapRanking.ranking1Star); } }

        private int GetRankingPoints(MapRanking mapRanking)
        {
            for (int i = 0; i < mapRankings.Count; i++)
            {
                if (mapRankings[i].mapRanking == mapRanking) return mapRankings[i].points;
            }
            return 0;
        }

        /// <summary>
        /// The highest ranking whose points are reached; None below all of them.
        /// </summary>
        public MapRanking GetMapRakingFromPoints(int points)
        {
            MapRanking ranking = MapRanking.None;
            for (int i = 0; i < mapRankings.Count; i++)
            {
                if (points >= mapRankings[i].points && mapRankings[i].mapRanking > ranking)
                {
                    ranking = mapRankings[i].mapRanking;
                }
            }
            return ranking;
        }

        /// <summary>
        /// The step of that keep level. Levels past the last step give the last one and levels
        /// before the first give the first, so the step after the top level equals the top level.
        /// </summary>
        public KeepUpgradeStep GetKeepUpgradeStepByLevel(int keepLevel)
        {
            if (keepUpgrades.Count == 0) return default;

            KeepUpgradeStep result = keepUpgrades[0];
            for (int i = 0; i < keepUpgrades.Count; i++)
            {
                if (keepUpgrades[i].keepLevel <= keepLevel)
                {
                    result = keepUpgrades[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Null when the deck is not available on this map.
        /// </summary>
        public DeckUnlockData? GetDeckUnlockDataByType(DeckType deckType)
        {
            for (int i = 0; i < deckUnlocks.Count; i++)
            {
                if (deckUnlocks[i].deckType == deckType) return deckUnlocks[i];
            }
            return null;
        }

        /// <summary>
        /// 0 for a feature without an entry, which is then never generated.
        /// </summary>
        public float GetFeatureSpawnChanceByType(HexCellFeature featureType)
        {
            for (int i = 0; i < featureSpawnChances.Count; i++)
            {
                if (featureSpawnChances[i].featureType == featureType) return featureSpawnChances[i].chance;
            }
            return 0f;
        }
    }

    /// <summary>
    /// The maps, the presets the menus offer, and the chunk count of each map size.
    /// </summary>
    [Serializable]
    public class MapInfos
    {
        public List<Map> maps = new List<Map>();
        public List<Map> mapPresets = new List<Map>();
        public List<MapChunkSize> mapChunkSizes = new List<MapChunkSize>();

        /// <summary>
        /// The map played for that size and shape; null when there is none.
        /// </summary>
        public Map GetMapBySizeAndShape(MapSize mapSize, MapShape mapShape)
        {
            return maps.Find(x => x.mapSize == mapSize && x.mapShape == mapShape);
        }

        /// <summary>
        /// Null when the size has no entry.
        /// </summary>
        public MapChunkSize? GetMapChunkSizesBySize(MapSize mapSize)
        {
            for (int i = 0; i < mapChunkSizes.Count; i++)
            {
                if (mapChunkSizes[i].mapSize == mapSize) return mapChunkSizes[i];
            }
            return null;
        }

        public Map[] GetAllMapPresets()
        {
            return mapPresets.ToArray();
        }
    }
}
