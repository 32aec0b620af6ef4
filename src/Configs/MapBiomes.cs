using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// The ground type of a hex cell. Values below 100 are biomes a cell can have and show;
    /// 100 and above mark states of the map generation (GameHelper lists only the first).
    /// </summary>
    public enum HexCellBiome
    {
        /// <summary>
        /// No biome: a cell's currentBiome and previewBiome are None while nothing overrides the
        /// generated biome, and a card with changedMapBiome None leaves the biome alone.
        /// </summary>
        None = 0,
        Grassland,
        Coast,
        Shore,
        Snow,
        Sand,
        SnowSand,
        Water,
        Water_Shallow,
        Water_Deep,
        Ocean,
        Lake,
        River,
        Air,

        /// <summary>
        /// Not decided yet by the generator.
        /// </summary>
        Undefined = 100,
        /// <summary>
        /// Outside the island mask (a ghost cell).
        /// </summary>
        Mask,
        /// <summary>
        /// Switched off.
        /// </summary>
        Off
    }

    /// <summary>
    /// The three texture maps of a biome, set on cliff and terrace assets between two biomes.
    /// </summary>
    [Serializable]
    public struct BiomeTextures
    {
        public Texture2D baseMap;
        public Texture2D maskMap;
        public Texture2D normalMap;
    }

    /// <summary>
    /// A biome: its icon, the vertex colour the terrain mesh gets, its textures and its ambient
    /// sound.
    /// </summary>
    [Serializable]
    public class MapBiome
    {
        public string name;
        public HexCellBiome biomeType;
        public Sprite image;
        public Color vertexColor = Color.white;
        public BiomeTextures biomeTextures;

        [Header("Ambient")]
        public AudioClip ambientClip;
        public float ambientVolume = 1f;
        /// <summary>
        /// Weight of each cell of this biome when the ambient sound picks the dominant biome.
        /// </summary>
        public float ambientWeightMultiplier = 1f;
    }

    /// <summary>
    /// All biomes of the map.
    /// </summary>
    [Serializable]
    public class MapBiomes
    {
        public List<MapBiome> biomes = new List<MapBiome>();

        /// <summary>
        /// Null when the biome has no entry.
        /// </summary>
        public MapBiome GetBiomeByType(HexCellBiome biomeType)
        {
            return biomes.Find(x => x.biomeType == biomeType);
        }

        public List<MapBiome> GetAllBiomes()
        {
            return biomes;
        }

        /// <summary>
        /// The biome's textures; empty ones when the biome has no entry.
        /// </summary>
        public BiomeTextures GetBiomeTexturesByType(HexCellBiome biomeType)
        {
            MapBiome biome = GetBiomeByType(biomeType);
            return biome != null ? biome.biomeTextures : default;
        }

        /// <summary>
        /// The vertex colour of a biome in the loaded configuration; white when there is no
        /// configuration or no entry for the biome.
        /// </summary>
        public static Color GetBiomeVertexColor(HexCellBiome biomeType)
        {
            if (Configurations._configs == null || Configurations._configs.mapBiomes == null) return Color.white;

            MapBiome biome = Configurations._configs.mapBiomes.GetBiomeByType(biomeType);
            return biome != null ? biome.vertexColor : Color.white;
        }
    }
}
