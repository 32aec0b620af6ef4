using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// The outline of a generated map. Shapes ordered before UNSHAPED are cut out of the sea by an
    /// island mask and get features; only those before Island get rivers. UNSHAPED fills the whole
    /// grid with land, NONE applies no mask at all.
    /// </summary>
    public enum MapShape
    {
        HEXAGONAL,
        Island,
        UNSHAPED,
        NONE
    }

    /// <summary>
    /// The height profile of the generated land.
    /// </summary>
    public enum LandscapeType
    {
        MixedLandscape
    }

    /// <summary>
    /// How the island mask of a shape is made: a radial gradient between edge0 and edge1
    /// multiplied with a Perlin noise shape, optionally plus a middle landmass, cut at
    /// maskThreshold.
    /// </summary>
    [Serializable]
    public struct MapShapeConfigurations
    {
        public MapShape mapShape;

        [Header("Gradient")]
        public float edge0;
        public float edge1;
        /// <summary>
        /// Adds a second, tighter gradient so a central island stays above the threshold instead of
        /// an archipelago.
        /// </summary>
        public bool addMiddleLandmass;
        public float maskThreshold;

        [Header("Perlin Shape")]
        public float perlinOffset;
        public float perlinScale;
        public float perlinThreshold;
    }

    /// <summary>
    /// The height curve a landscape maps its noise through.
    /// </summary>
    [Serializable]
    public struct LandscapeConfigurations
    {
        public LandscapeType landscapeType;
        public AnimationCurve curve;
    }

    /// <summary>
    /// The shapes and landscapes the map generator can use.
    /// </summary>
    [Serializable]
    public class MapShapes
    {
        public List<MapShapeConfigurations> mapShapes = new List<MapShapeConfigurations>();
        public List<LandscapeConfigurations> landscapes = new List<LandscapeConfigurations>();

        /// <summary>
        /// Null when the shape has no entry.
        /// </summary>
        public MapShapeConfigurations? GetMapShapeConfigurationsByMapShape(MapShape mapShape)
        {
            for (int i = 0; i < mapShapes.Count; i++)
            {
                if (mapShapes[i].mapShape == mapShape) return mapShapes[i];
            }
            return null;
        }

        /// <summary>
        /// Null when the landscape has no entry.
        /// </summary>
        public LandscapeConfigurations? GetLandscapeConfigurationsByLandscapeType(LandscapeType landscapeType)
        {
            for (int i = 0; i < landscapes.Count; i++)
            {
                if (landscapes[i].landscapeType == landscapeType) return landscapes[i];
            }
            return null;
        }
    }
}
