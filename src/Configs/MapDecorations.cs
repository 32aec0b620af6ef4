using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// One prop a biome can be decorated with.
    /// </summary>
    [Serializable]
    public class MapDecorationVariant
    {
        public string name;
        public GameObject prefab;
        public float minObjectScale = 1f;
        public float maxObjectScale = 1f;
        /// <summary>
        /// The prop is placed at most once on a cell.
        /// </summary>
        public bool spawnMaxOncePerCell;
    }

    /// <summary>
    /// The props of one biome and how densely they fill a cell.
    /// </summary>
    [Serializable]
    public class MapDecoration
    {
        public HexCellBiome biome;
        /// <summary>
        /// Chance (0..1) that a prop is placed on each prop spawn position of the cell.
        /// </summary>
        public float spawnDensitiy = 1f;
        public List<MapDecorationVariant> variants = new List<MapDecorationVariant>();
    }

    /// <summary>
    /// The decorations of all biomes.
    /// </summary>
    [Serializable]
    public class MapDecorations
    {
        public List<MapDecoration> decorations = new List<MapDecoration>();

        /// <summary>
        /// Null when the biome has no decoration.
        /// </summary>
        public MapDecoration GetDecorationByBiome(HexCellBiome biome)
        {
            return decorations.Find(x => x.biome == biome);
        }

        /// <summary>
        /// A random prop of the decoration; null when the decoration is null or has no prop.
        /// </summary>
        public MapDecorationVariant GetRandomMapDecorationVariant(MapDecoration mapDecoration)
        {
            if (mapDecoration == null || mapDecoration.variants == null || mapDecoration.variants.Count == 0) return null;
            return mapDecoration.variants[UnityEngine.Random.Range(0, mapDecoration.variants.Count)];
        }
    }
}
