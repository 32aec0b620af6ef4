using System;
using TerraScape.Map;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// Cube coordinates of a hex cell. Only X and Z are stored; Y is -X - Z, so the three always
    /// add up to 0. A cell in row z and column x of the offset grid has X = x - z / 2 and Z = z.
    /// Two coordinates are equal when X and Z are.
    /// </summary>
    [Serializable]
    public struct HexCoordinates
    {
        [SerializeField]
        private int x, z;

        public int X { get { return x; } }

        public int Z { get { return z; } }

        public int Y { get { return -x - z; } }

        public HexCoordinates(int x, int z)
        {
            this.x = x;
            this.z = z;
        }

        /// <summary>
        /// Converts a column x and row z of the offset grid: every second row is shifted half a
        /// cell, so x = 3, z = 4 gives X = 1, Z = 4.
        /// </summary>
        public static HexCoordinates FromOffsetCoordinates(int x, int z)
        {
            return new HexCoordinates(x - z / 2, z);
        }

        /// <summary>
        /// The cell whose centre is nearest to a position in the grid's local space. The three
        /// cube values are rounded separately, and the one with the largest rounding error is
        /// rebuilt from the other two, so the result always lies on the grid.
        /// </summary>
        public static HexCoordinates FromPosition(Vector3 position)
        {
            float x = position.x / (HexMetrics.innerRadius * 2f);
            float y = -x;

            float offset = position.z / (HexMetrics.outerRadius * 3f);
            x -= offset;
            y -= offset;

            int iX = Mathf.RoundToInt(x);
            int iY = Mathf.RoundToInt(y);
            int iZ = Mathf.RoundToInt(-x - y);

            if (iX + iY + iZ != 0)
            {
                float dX = Mathf.Abs(x - iX);
                float dY = Mathf.Abs(y - iY);
                float dZ = Mathf.Abs(-x - y - iZ);

                if (dX > dY && dX > dZ)
                {
                    iX = -iY - iZ;
                }
                else if (dZ > dY)
                {
                    iZ = -iX - iY;
                }
            }

            return new HexCoordinates(iX, iZ);
        }

        /// <summary>
        /// "(X, Y, Z)", e.g. "(1, -5, 4)".
        /// </summary>
        public override string ToString()
        {
            return "(" + X.ToString() + ", " + Y.ToString() + ", " + Z.ToString() + ")";
        }

        /// <summary>
        /// "(X, Z)", the two stored values, e.g. "(1, 4)".
        /// </summary>
        public string ToString2D()
        {
            return "(" + X.ToString() + ", " + Z.ToString() + ")";
        }
    }
}
