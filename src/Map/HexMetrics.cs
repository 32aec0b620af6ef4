using TerraScape.Configs;
using UnityEngine;

namespace TerraScape.Map
{
    /// <summary>
    /// Shared geometry of one pointy-top hex cell and the helpers that build on it. Corners are
    /// listed clockwise from the top corner, so direction d (NE = 0 ... NW = 5) owns the edge from
    /// corner d to corner d + 1. Cells sit 2 * innerRadius apart in a row and 1.5 * outerRadius
    /// apart between rows, which is the 17.320507 by 15 spacing the generators use.
    /// </summary>
    public static class HexMetrics
    {
        #region Radius
        /// <summary>
        /// Centre to corner.
        /// </summary>
        public const float outerRadius = 10f;

        /// <summary>
        /// Centre to edge middle: outerRadius * sqrt(3) / 2.
        /// </summary>
        private const float outerToInner = 0.866025404f;
        public const float innerToOuter = 1f / outerToInner;
        public const float innerRadius = outerRadius * outerToInner;
        #endregion

        #region Regions
        /// <summary>
        /// Share of the cell that is drawn in its own colour and height; the rest, up to the
        /// neighbour, is the connection strip. Two solid edges are 2 * innerRadius * blendFactor
        /// apart.
        /// </summary>
        private const float solidFactor = 0.8f;
        private const float blendFactor = 1f - solidFactor;

        /// <summary>
        /// Open water covers the whole cell, so the fans of two water cells meet at their shared
        /// edge and only coasts toward dry cells need a strip of their own.
        /// </summary>
        private const float waterFactor = 1f;

        /// <summary>
        /// The shore strip runs from the cell centre out to the cell border.
        /// </summary>
        private const float shoreFactor = 1f;
        #endregion

        #region Terraces
        /// <summary>
        /// Flat steps on one terraced slope; each step is a flat run followed by a rise, so a
        /// slope has terracesPerSlope * 2 + 1 interpolation steps.
        /// </summary>
        private const int terracesPerSlope = 2;
        public const int terraceSteps = terracesPerSlope * 2 + 1;
        private const float horizontalTerraceStepSize = 1f / terraceSteps;
        private const float verticalTerraceStepSize = 1f / (terracesPerSlope + 1);
        #endregion

        #region Noise
        /// <summary>
        /// Set by the map generation. While it is null, Perturb leaves positions as they are.
        /// </summary>
        public static Texture2D noiseSource;

        /// <summary>
        /// World units to texture coordinates: one texture repeat spans about 333 units.
        /// </summary>
        private const float noiseScale = 0.003f;

        /// <summary>
        /// Largest sideways shift of a vertex; well below the solid edge distance, so a vertex never
        /// leaves its cell.
        /// </summary>
        private const float cellPerturbStrength = 1.5f;
        #endregion

        static Vector3[] corners = {
            new Vector3(0f, 0f, outerRadius),
            new Vector3(innerRadius, 0f, 0.5f * outerRadius),
            new Vector3(innerRadius, 0f, -0.5f * outerRadius),
            new Vector3(0f, 0f, -outerRadius),
            new Vector3(-innerRadius, 0f, -0.5f * outerRadius),
            new Vector3(-innerRadius, 0f, 0.5f * outerRadius),
            // Repeats the first corner so direction NW can read corner d + 1 without wrapping.
            new Vector3(0f, 0f, outerRadius)
        };

        #region Corners
        public static Vector3 GetFirstCorner(HexDirection direction)
        {
            return corners[(int)direction];
        }

        public static Vector3 GetFirstSolidCorner(HexDirection direction)
        {
            return corners[(int)direction] * solidFactor;
        }

        public static Vector3 GetSecondSolidCorner(HexDirection direction)
        {
            return corners[(int)direction + 1] * solidFactor;
        }

        /// <summary>
        /// Middle of the solid edge, innerRadius * solidFactor away from the centre.
        /// </summary>
        public static Vector3 GetSolidEdgeMiddle(HexDirection direction)
        {
            return (corners[(int)direction] + corners[(int)direction + 1]) * (0.5f * solidFactor);
        }

        public static Vector3 GetFirstWaterCorner(HexDirection direction)
        {
            return corners[(int)direction] * waterFactor;
        }

        public static Vector3 GetSecondWaterCorner(HexDirection direction)
        {
            return corners[(int)direction + 1] * waterFactor;
        }

        public static Vector3 GetFirstShoreCorner(HexDirection direction)
        {
            return corners[(int)direction] * shoreFactor;
        }

        public static Vector3 GetSecondShoreCorner(HexDirection direction)
        {
            return corners[(int)direction + 1] * shoreFactor;
        }

        /// <summary>
        /// Offset from a solid edge to the facing solid edge of the neighbour in that direction.
        /// Example: for E it is (2 * innerRadius * blendFactor, 0, 0).
        /// </summary>
        public static Vector3 GetBridge(HexDirection direction)
        {
            return (corners[(int)direction] + corners[(int)direction + 1]) * blendFactor;
        }
        #endregion

        #region Edges
        /// <summary>
        /// Classifies the edge between two elevations. Water cells sit below elevation 1: two of
        /// them meet Deep, and a one level step from water to land is Wet, which the water surface
        /// covers. Otherwise equal heights are Flat, one level is a Slope and two or more a Cliff.
        /// </summary>
        public static HexEdgeType GetEdgeType(int elevation1, int elevation2)
        {
            bool water1 = elevation1 < 1;
            bool water2 = elevation2 < 1;
            int delta = Mathf.Abs(elevation1 - elevation2);

            if (water1 && water2)
            {
                return HexEdgeType.Deep;
            }
            if (delta == 0)
            {
                return HexEdgeType.Flat;
            }
            if (delta == 1)
            {
                return water1 || water2 ? HexEdgeType.Wet : HexEdgeType.Slope;
            }
            return HexEdgeType.Cliff;
        }

        /// <summary>
        /// Step 0 is a, step terraceSteps is b. Horizontal position moves on every step, height only
        /// on odd steps, so each rise is followed by a flat run. Example: step 1 lies a fifth of the
        /// way across and a third of the way up. With perturb the point is also perturbed.
        /// </summary>
        public static Vector3 TerraceLerp(Vector3 a, Vector3 b, int step, bool perturb = false)
        {
            float h = step * horizontalTerraceStepSize;
            a.x += (b.x - a.x) * h;
            a.z += (b.z - a.z) * h;
            float v = ((step + 1) / 2) * verticalTerraceStepSize;
            a.y += (b.y - a.y) * v;
            return perturb ? Perturb(a) : a;
        }

        /// <summary>
        /// Colours blend at the horizontal rate, one share per step.
        /// </summary>
        public static Color TerraceLerp(Color a, Color b, int step)
        {
            float h = step * horizontalTerraceStepSize;
            return Color.Lerp(a, b, h);
        }
        #endregion

        #region Noise
        /// <summary>
        /// Shifts a position sideways by the noise at its world x and z; the height is kept, so flat
        /// ground stays flat and a ray onto it hits the same point.
        /// </summary>
        public static Vector3 Perturb(Vector3 position)
        {
            if (noiseSource == null)
            {
                return position;
            }

            Color sample = noiseSource.GetPixelBilinear(position.x * noiseScale, position.z * noiseScale);
            position.x += (sample.r * 2f - 1f) * cellPerturbStrength;
            position.z += (sample.b * 2f - 1f) * cellPerturbStrength;
            return position;
        }
        #endregion

        #region Math
        /// <summary>
        /// One of the six hex-aligned angles 0, 60 ... 300, in degrees.
        /// </summary>
        public static float RandomHexRotation()
        {
            return Random.Range(0, 6) * 60f;
        }

        /// <summary>
        /// Maps value from one range onto another, e.g. 5 in [0, 10] to [-1, 1] gives 0. An empty
        /// source range returns toMin.
        /// </summary>
        public static float RescaleValue(float value, float fromMin, float fromMax, float toMin, float toMax)
        {
            if (fromMax == fromMin)
            {
                return toMin;
            }
            return toMin + (value - fromMin) / (fromMax - fromMin) * (toMax - toMin);
        }

        /// <summary>
        /// 0 below edge0, 1 above edge1 and a smooth S-curve between them.
        /// </summary>
        public static float Smoothstep(float edge0, float edge1, float x)
        {
            float t = edge1 != edge0 ? Mathf.Clamp01((x - edge0) / (edge1 - edge0)) : (x < edge0 ? 0f : 1f);
            return t * t * (3f - 2f * t);
        }
        #endregion
    }
}
