using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.WFC.Test.Hexagons
{
    /// <summary>
    /// Adjacency rules of one biome. A biome may always border itself; any other pair may touch
    /// when either side lists the other in its neighbours.
    /// </summary>
    [Serializable]
    public class BiomeInfo
    {
        public Biome biome;
        /// <summary>
        /// Water biomes are the only ones the outer ring of the map may take.
        /// </summary>
        public bool isWater;
        public List<Biome> neighbors = new List<Biome>();
    }

    /// <summary>
    /// The biome rules the solver checks every pair of neighbouring slots against.
    /// </summary>
    [CreateAssetMenu(fileName = "BiomeInfos", menuName = "WFC/BiomeInfos", order = 1)]
    public class BiomeInfos : ScriptableObject
    {
        [SerializeField]
        private List<BiomeInfo> biomeInfos = new List<BiomeInfo>();

        /// <summary>
        /// The first entry for the biome, or null when the asset has none.
        /// </summary>
        public BiomeInfo GetBiomeInfo(Biome biome)
        {
            foreach (BiomeInfo info in biomeInfos)
            {
                if (info.biome == biome)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Symmetric: a and b fit next to each other when they are equal or when either one lists
        /// the other.
        /// </summary>
        public bool CanBeNeighbors(Biome a, Biome b)
        {
            if (a == b)
            {
                return true;
            }
            BiomeInfo infoA = GetBiomeInfo(a);
            BiomeInfo infoB = GetBiomeInfo(b);
            return (infoA != null && infoA.neighbors.Contains(b)) || (infoB != null && infoB.neighbors.Contains(a));
        }

        public bool IsWater(Biome biome)
        {
            BiomeInfo info = GetBiomeInfo(biome);
            return info != null && info.isWater;
        }
    }
}
