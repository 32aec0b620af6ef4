using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// What can stand on a hex cell besides a building. Values below 100 are features (trees,
    /// monuments, ...: a cell's featureType), values of 100 and above are blockers (water,
    /// mountains, rivers, ...: a cell's blockerType); GameHelper splits the two lists by that.
    /// </summary>
    public enum HexCellFeature
    {
        /// <summary>
        /// Used by objectives that count any feature. It is no feature a cell can hold.
        /// </summary>
        Any = -1,
        None = 0,

        // Features
        Forest = 1,
        Tree,
        Monument,
        IceTower,
        Cross,
        IceBerg,
        Bridge,
        Dock,
        ShrinePurple,

        // Blockers
        Water = 100,
        OOB,
        River,
        RiverTurn,
        RiverDelta,
        Lake,
        Sea,
        Pond,
        Mountain,
        Terrain_Wall,
        Terrain_Wall_Low,
        Farmland,
        GoldShoal,
        GoldShoal2,
        Castle,
        Shell,
        Mine
    }

    /// <summary>
    /// The look of a feature: forest mixes, and the river decal pieces chosen from how a river
    /// enters and leaves a cell. None means any variant of the feature.
    /// </summary>
    public enum HexCellFeatureVariant
    {
        None = 0,
        Forest1,
        Forest2,
        Forest3,
        Forest4,
        River,
        RiverSource,
        RiverMouth,
        RiverDelta,
        RiverForkLeft,
        RiverForkRight,
        RiverInLeft,
        RiverInRight,
        RiverOutLeft,
        RiverOutRight
    }

    /// <summary>
    /// One prefab a feature can be spawned as, with the scale range of its props.
    /// </summary>
    [Serializable]
    public class MapFeatureVariant
    {
        public HexCellFeatureVariant variant;
        public GameObject prefab;
        public float minObjectScale = 1f;
        public float maxObjectScale = 1f;
    }

    /// <summary>
    /// A feature or blocker kind: its icon, how densely its props fill a cell, and its variants.
    /// </summary>
    [Serializable]
    public class MapFeature
    {
        public string name;
        public HexCellFeature featureType;
        public Sprite image;
        /// <summary>
        /// Chance (0..1) that a prop is placed on each prop spawn position of the cell.
        /// </summary>
        public float spawnDensitiy = 1f;
        public List<MapFeatureVariant> variants = new List<MapFeatureVariant>();
    }

    /// <summary>
    /// All features and blockers of the map.
    /// </summary>
    [Serializable]
    public class MapFeatures
    {
        public List<MapFeature> features = new List<MapFeature>();

        /// <summary>
        /// Null when the type has no entry.
        /// </summary>
        public MapFeature GetMapFeatureByType(HexCellFeature featureType)
        {
            return features.Find(x => x.featureType == featureType);
        }

        /// <summary>
        /// A random variant of the feature of that type (see GetRandomFeatureVariant); null when the
        /// type has no entry.
        /// </summary>
        public MapFeatureVariant GetRandomFeatureVariantByType(HexCellFeature featureType, HexCellFeatureVariant variant)
        {
            return GetRandomFeatureVariant(GetMapFeatureByType(featureType), variant);
        }

        /// <summary>
        /// A random variant of the given kind; with None, any variant of the feature. Null when the
        /// feature is null or has no such variant.
        /// </summary>
        public MapFeatureVariant GetRandomFeatureVariant(MapFeature mapFeature, HexCellFeatureVariant variant)
        {
            if (mapFeature == null) return null;

            List<MapFeatureVariant> candidates = variant == HexCellFeatureVariant.None
                ? mapFeature.variants
                : mapFeature.variants.FindAll(x => x.variant == variant);
            return PickRandom(candidates);
        }

        /// <summary>
        /// A random variant among those of the listed kinds, e.g. Forest1 or Forest2 for a mixed
        /// forest. Null when the feature is null or has none of them.
        /// </summary>
        public MapFeatureVariant GetRandomFeatureVariant(MapFeature mapFeature, List<HexCellFeatureVariant> variants)
        {
            if (mapFeature == null || variants == null) return null;

            return PickRandom(mapFeature.variants.FindAll(x => variants.Contains(x.variant)));
        }

        private static MapFeatureVariant PickRandom(List<MapFeatureVariant> candidates)
        {
            if (candidates == null || candidates.Count == 0) return null;
            return candidates[UnityEngine.Random.Range(0, candidates.Count)];
        }
    }
}
