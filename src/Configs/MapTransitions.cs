using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// The asset placed on the edge between two cells (or at a map border): cliffs, terraces,
    /// river and waterfall pieces, mountain ridges. None means a plain edge.
    /// </summary>
    public enum HexCellTransition
    {
        None = 0,
        Flat,
        Terrace,
        Cliff,
        CliffRiver,
        River,
        LWaterfallFull,
        RWaterfallFull,
        MountainRidge,
        BorderCliff,
        BorderCliffShore
    }

    /// <summary>
    /// One prefab a transition can be spawned as.
    /// </summary>
    [Serializable]
    public class MapTransitionVariant
    {
        public GameObject prefab;
    }

    /// <summary>
    /// A transition kind: its prefabs, how often it spawns where it may, and its ambient sound.
    /// </summary>
    [Serializable]
    public class MapTransition
    {
        public string name;
        public HexCellTransition transition;
        /// <summary>
        /// Chance (0..1) that the transition spawns where it may, e.g. a ridge between two
        /// mountains or the shore variant of a border cliff.
        /// </summary>
        public float spawnChance = 1f;
        public List<MapTransitionVariant> variants = new List<MapTransitionVariant>();

        [Header("Ambient")]
        public AudioClip ambientClip;
        public float volume = 1f;

        /// <summary>
        /// A random one of the variants; null when there is none.
        /// </summary>
        public MapTransitionVariant GetRandomVariant()
        {
            if (variants == null || variants.Count == 0) return null;
            return variants[UnityEngine.Random.Range(0, variants.Count)];
        }
    }

    /// <summary>
    /// All transitions of the map, the map border cliffs among them.
    /// </summary>
    [Serializable]
    public class MapTransitions
    {
        public List<MapTransition> transitions = new List<MapTransition>();

        /// <summary>
        /// Null when the kind has no entry.
        /// </summary>
        public MapTransition GetMapTransition(HexCellTransition transition)
        {
            return transitions.Find(x => x.transition == transition);
        }

        /// <summary>
        /// Same as GetMapTransition; used for the settings of a kind (e.g. the river's sound).
        /// </summary>
        public MapTransition GetCellTransitionByType(HexCellTransition transition)
        {
            return GetMapTransition(transition);
        }

        /// <summary>
        /// The border cliff of that kind (BorderCliff or BorderCliffShore).
        /// </summary>
        public MapTransition GetBorderCliff(HexCellTransition borderCliff)
        {
            return GetMapTransition(borderCliff);
        }

        /// <summary>
        /// A random variant of the kind; null when the kind has no entry or no variant.
        /// </summary>
        public MapTransitionVariant GetRandomCellTransition(HexCellTransition transition)
        {
            MapTransition mapTransition = GetMapTransition(transition);
            return mapTransition != null ? mapTransition.GetRandomVariant() : null;
        }

        public List<MapTransition> GetAllMapTransitions()
        {
            return transitions;
        }
    }
}
