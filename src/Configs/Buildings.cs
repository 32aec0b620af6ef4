using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// The buildings of the game. The Keep is the player's main building: it covers its six
    /// neighbours when Buildings.keepBuildingRange is above 0, and it is upgraded step by step.
    /// </summary>
    public enum BuildingType
    {
        None = 0,
        Keep,
        House,
        Woodcutter,
        Sawmill,
        Field,
        Windmill
    }

    /// <summary>
    /// How valuable a building card is: it decides the card frame and, unless the game settings
    /// level decks by points, how far building it raises its deck.
    /// </summary>
    public enum BuildingValue
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// The medal the points of one placement earn, measured against the building's qualityPoints.
    /// None is below bronze.
    /// </summary>
    public enum PointsQuality
    {
        None = 0,
        Bronze,
        Silver,
        Gold
    }

    /// <summary>
    /// What a cell must be like for a card to be played on it (see Game.CheckBuildableGround):
    /// empty land, empty water, a river cell, or a cell that already holds the keep, a building,
    /// a merged building or an extra; Any accepts every cell.
    /// </summary>
    public enum GroundType
    {
        Land,
        Water,
        EmptyRiver,
        Keep,
        Normal,
        MergedBuilding,
        Extra,
        Any
    }

    /// <summary>
    /// One look of a building and how likely it is chosen. buildingVariant ties a keep prefab to
    /// the keep upgrade steps; a prefab that replaces the terrace transitions of its cell names the
    /// transition it uses.
    /// </summary>
    [Serializable]
    public struct WeightedPrefab
    {
        public GameObject prefab;
        public float weight;
        public int buildingVariant;
        public bool useTerraceTransitionAssets;
        public HexCellTransition terraceTransitionTye;
    }

    /// <summary>
    /// Points a building value gives.
    /// </summary>
    [Serializable]
    public struct BuildingValuePoints
    {
        public BuildingValue buildingValue;
        public int points;
    }

    /// <summary>
    /// A building: how it is shown, where it can stand, what it scores, and its influence rules.
    /// A placed building scores basePoints plus, for every cell in range, the points its rules
    /// give for the building, merged building, feature or blocker there, plus the rule for the
    /// biome of its own cell.
    /// </summary>
    [Serializable]
    public class Building
    {
        #region Influence rules
        /// <summary>
        /// Points for each building of buildingType in range; highlight marks the rule as one the
        /// player should notice.
        /// </summary>
        [Serializable]
        public struct BuildingInfluence
        {
            public BuildingType buildingType;
            public int points;
            public bool highlight;
        }

        /// <summary>
        /// Points for each merged building of mergedBuildingType in range.
        /// </summary>
        [Serializable]
        public struct MergedBuildingInfluence
        {
            public MergedBuildingType mergedBuildingType;
            public int points;
            public bool highlight;
        }

        /// <summary>
        /// Points for each feature or blocker of featureType in range.
        /// </summary>
        [Serializable]
        public struct MapFeatureInfluence
        {
            public HexCellFeature featureType;
            public int points;
            public bool highlight;
        }

        /// <summary>
        /// Points for standing on a cell of biomeType.
        /// </summary>
        [Serializable]
        public struct MapBiomeInfluence
        {
            public HexCellBiome biomeType;
            public int points;
            public bool highlight;
        }
        #endregion

        public BuildingType buildingType;
        public string buildingName;
        public string buildingLoca;
        public string tooltipLoca;
        public Sprite image;
        public BuildingValue buildingValue;
        public DeckType mainBuildingInDeck;

        [Header("Placement")]
        public List<WeightedPrefab> prefabs = new List<WeightedPrefab>();
        /// <summary>
        /// The prefab this building is shown with; a copy made with the copy constructor draws it
        /// by weight.
        /// </summary>
        public int prefabIndex;
        public GroundType groundType;
        public RotationStep rotationStep;
        public HexCellBiome changedMapBiome;
        public bool changeMapBiomeOnPreview;

        [Header("Points")]
        public int basePoints;
        /// <summary>
        /// The points that count as a full score for this building, the base of PointsQuality.
        /// </summary>
        public int qualityPoints;
        public int range = 1;
        public List<BuildingInfluence> buildingInfluences = new List<BuildingInfluence>();
        public List<MergedBuildingInfluence> mergedBuildingInfluences = new List<MergedBuildingInfluence>();
        public List<MapFeatureInfluence> mapFeatureInfluences = new List<MapFeatureInfluence>();
        public List<MapBiomeInfluence> mapBiomeInfluences = new List<MapBiomeInfluence>();

        [Header("Ambient")]
        public AudioClip ambientClip;
        public float ambientVolume = 1f;

        public Building()
        {
        }

        /// <summary>
        /// A copy of the building with its own prefab drawn by weight. The lists are shared with the
        /// original.
        /// </summary>
        public Building(Building other)
        {
            buildingType = other.buildingType;
            buildingName = other.buildingName;
            buildingLoca = other.buildingLoca;
            tooltipLoca = other.tooltipLoca;
            image = other.image;
            buildingValue = other.buildingValue;
            mainBuildingInDeck = other.mainBuildingInDeck;
            prefabs = other.prefabs;
            groundType = other.groundType;
            rotationStep = other.rotationStep;
            changedMapBiome = other.changedMapBiome;
            changeMapBiomeOnPreview = other.changeMapBiomeOnPreview;
            basePoints = other.basePoints;
            qualityPoints = other.qualityPoints;
            range = other.range;
            buildingInfluences = other.buildingInfluences;
            mergedBuildingInfluences = other.mergedBuildingInfluences;
            mapFeatureInfluences = other.mapFeatureInfluences;
            mapBiomeInfluences = other.mapBiomeInfluences;
            ambientClip = other.ambientClip;
            ambientVolume = other.ambientVolume;
            prefabIndex = GetRandomPrefabIndex();
        }

        public List<WeightedPrefab> WeightedPrefabs { get { return prefabs; } }

        /// <summary>
        /// The prefab at prefabIndex; null when the building has no prefab.
        /// </summary>
        public GameObject prefab
        {
            get
            {
                if (prefabs == null || prefabs.Count == 0) return null;
                return prefabs[Mathf.Clamp(prefabIndex, 0, prefabs.Count - 1)].prefab;
            }
        }

        /// <summary>
        /// The prefab of that variant; null when there is none.
        /// </summary>
        public WeightedPrefab? GetWeightedPrefabByVariant(int buildingVariant)
        {
            for (int i = 0; i < prefabs.Count; i++)
            {
                if (prefabs[i].buildingVariant == buildingVariant) return prefabs[i];
            }
            return null;
        }

        /// <summary>
        /// An index drawn with the prefabs' weights: weights 1 and 3 give the second prefab three
        /// times in four. With no positive weight the first prefab is taken.
        /// </summary>
        private int GetRandomPrefabIndex()
        {
            float sum = 0f;
            for (int i = 0; i < prefabs.Count; i++)
            {
                sum += Mathf.Max(0f, prefabs[i].weight);
            }
            if (sum <= 0f) return 0;

            float roll = UnityEngine.Random.Range(0f, sum);
            for (int i = 0; i < prefabs.Count; i++)
            {
                float weight = Mathf.Max(0f, prefabs[i].weight);
                if (weight > 0f && roll <= weight) return i;
                roll -= weight;
            }
            return prefabs.Count - 1;
        }

        #region Influence lookups
        public bool HasInfluencePointsForBuilding(BuildingType type)
        {
            return buildingInfluences.Exists(x => x.buildingType == type);
        }

        public bool HasHighlightInfluencePointsForBuilding(BuildingType type)
        {
            return buildingInfluences.Exists(x => x.buildingType == type && x.highlight);
        }

        /// <summary>
        /// The points of all rules for that building type; 0 without one.
        /// </summary>
        public int GetInfluencePointsForBuilding(BuildingType type)
        {
            int points = 0;
            foreach (BuildingInfluence influence in buildingInfluences)
            {
                if (influence.buildingType == type) points += influence.points;
            }
            return points;
        }

        public bool HasInfluencePointsForMergedBuilding(MergedBuildingType type)
        {
            return mergedBuildingInfluences.Exists(x => x.mergedBuildingType == type);
        }

        public int GetInfluencePointsForMergedBuilding(MergedBuildingType type)
        {
            int points = 0;
            foreach (MergedBuildingInfluence influence in mergedBuildingInfluences)
            {
                if (influence.mergedBuildingType == type) points += influence.points;
            }
            return points;
        }

        public bool HasInfluencePointsForMapFeature(HexCellFeature type)
        {
            return mapFeatureInfluences.Exists(x => x.featureType == type);
        }

        public bool HasHighlightInfluencePointsForMapFeature(HexCellFeature type)
        {
            return mapFeatureInfluences.Exists(x => x.featureType == type && x.highlight);
        }

        public int GetInfluencePointsForMapFeature(HexCellFeature type)
        {
            int points = 0;
            foreach (MapFeatureInfluence influence in mapFeatureInfluences)
            {
                if (influence.featureType == type) points += influence.points;
            }
            return points;
        }

        public bool HasInfluencePointsForMapBiome(HexCellBiome type)
        {
            return mapBiomeInfluences.Exists(x => x.biomeType == type);
        }

        public int GetInfluencePointsForMapBiome(HexCellBiome type)
        {
            int points = 0;
            foreach (MapBiomeInfluence influence in mapBiomeInfluences)
            {
                if (influence.biomeType == type) points += influence.points;
            }
            return points;
        }
        #endregion

        /// <summary>
        /// "Name (Type: X)" padded to 50 columns, then points, range, ground and deck, for the
        /// console.
        /// </summary>
        public string ToConsoleString()
        {
            string str = buildingName + " (Type: " + buildingType.ToString() + ")";
            str = str.PadRight(50);
            str += "Points: " + basePoints.ToString() + " / Range: " + range.ToString() + " / Ground: " + groundType.ToString() + " / Deck: " + mainBuildingInDeck.ToString();
            return str;
        }
    }

    /// <summary>
    /// All buildings and the settings they share: the keep, the sounds, and how points turn into
    /// medals and deck progress.
    /// </summary>
    [Serializable]
    public class Buildings
    {
        public List<Building> buildings = new List<Building>();

        /// <summary>
        /// Above 0 the keep covers its six neighbours as well.
        /// </summary>
        [Header("Keep")]
        public int keepBuildingRange = 1;
        public float keepUpgradeZoomLevel = -1f;
        public string upgradeLoca;
        public Sprite upgradeIcon;

        [Header("Points")]
        public List<BuildingValuePoints> pointsByBuildingValue = new List<BuildingValuePoints>();
        /// <summary>
        /// Shares (0..1) of a building's qualityPoints needed for each medal.
        /// </summary>
        public float bronzeQuality = 0.5f;
        public float silverQuality = 0.75f;
        public float goldQuality = 1f;

        [Header("Sound and animation")]
        public AudioClip buildSfx;
        public float buildSfxVolumeScale = 1f;
        public AudioClip upgradeSfx;
        public float upgradeSfxVolumeScale = 1f;
        /// <summary>
        /// Range (x to y seconds) of the random delay before a building starts its animation.
        /// </summary>
        public Vector2 animationStartDelay = new Vector2(0f, 1f);
        public float animationAudioDistance = 50f;

        public float GetAnimationAudioDistance { get { return animationAudioDistance; } }

        /// <summary>
        /// Null for a type without a building.
        /// </summary>
        public Building GetBuildingByType(BuildingType buildingType)
        {
            return buildings.Find(x => x.buildingType == buildingType);
        }

        /// <summary>
        /// The building with exactly that name; null if there is none.
        /// </summary>
        public Building GetBuildingByName(string buildingName)
        {
            return buildings.Find(x => x.buildingName == buildingName);
        }

        public Building[] GetAllBuildings()
        {
            return buildings.ToArray();
        }

        /// <summary>
        /// 0 for a value without an entry.
        /// </summary>
        public int GetPointsByBuildingValue(BuildingValue buildingValue)
        {
            for (int i = 0; i < pointsByBuildingValue.Count; i++)
            {
                if (pointsByBuildingValue[i].buildingValue == buildingValue) return pointsByBuildingValue[i].points;
            }
            return 0;
        }

        /// <summary>
        /// The medal of points against qualityPoints: with qualityPoints 8 and the default shares,
        /// 4 is bronze, 6 silver and 8 gold. None for fewer points or no qualityPoints.
        /// </summary>
        public PointsQuality GetPointsQuality(int points, int qualityPoints)
        {
            if (qualityPoints <= 0) return PointsQuality.None;

            float share = points / (float)qualityPoints;
            if (share >= goldQuality) return PointsQuality.Gold;
            if (share >= silverQuality) return PointsQuality.Silver;
            if (share >= bronzeQuality) return PointsQuality.Bronze;
            return PointsQuality.None;
        }

        public AudioClip GetBuildSfx()
        {
            return buildSfx;
        }

        public float GetBuildSfxVolumeScale()
        {
            return buildSfxVolumeScale;
        }

        public AudioClip GetUpgradeSfx()
        {
            return upgradeSfx;
        }

        public float GetUpgradeSfxVolumeScale()
        {
            return upgradeSfxVolumeScale;
        }
    }
}
