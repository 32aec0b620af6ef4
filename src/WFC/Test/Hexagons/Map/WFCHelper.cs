using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.WFC.Test.Hexagons.Map
{
    /// <summary>
    /// Grid layout of the solver: a square of size by size slots stored row by row
    /// (index = z * size + x), in the same offset layout the map generation builds its cells in.
    /// Directions are numbered like HexDirection: NE 0, E 1, SE 2, SW 3, W 4, NW 5.
    /// </summary>
    public static class WFCHelper
    {
        private static int size;
        private static bool offsetOddRows;
        private static BiomeInfos biomeInfos;

        /// <summary>
        /// offsetOddRows: odd rows sit half a hex to the right of even rows; false shifts the even
        /// rows instead.
        /// </summary>
        public static void InitializeHelper(int cellCount, bool offsetOddRows, BiomeInfos biomeInfos)
        {
            size = cellCount;
            WFCHelper.offsetOddRows = offsetOddRows;
            WFCHelper.biomeInfos = biomeInfos;
        }

        /// <summary>
        /// Index of the neighbour in the direction, or -1 outside the grid.
        /// </summary>
        public static int GetNeighborIndex(int index, int direction)
        {
            int x = index % size;
            int z = index / size;
            bool shiftedRow = ((z & 1) == 1) == offsetOddRows;
            int nx = x;
            int nz = z;

            switch (direction)
            {
                case 0: nz = z + 1; nx = shiftedRow ? x + 1 : x; break;
                case 1: nx = x + 1; break;
                case 2: nz = z - 1; nx = shiftedRow ? x + 1 : x; break;
                case 3: nz = z - 1; nx = shiftedRow ? x : x - 1; break;
                case 4: nx = x - 1; break;
                case 5: nz = z + 1; nx = shiftedRow ? x : x - 1; break;
            }

            if (nx < 0 || nz < 0 || nx >= size || nz >= size)
            {
                return -1;
            }
            return nz * size + nx;
        }

        public static bool IsOuterSlot(int index)
        {
            int x = index % size;
            int z = index / size;
            return x == 0 || z == 0 || x == size - 1 || z == size - 1;
        }

        public static bool CanBeNeighbors(Biome a, Biome b)
        {
            return biomeInfos != null ? biomeInfos.CanBeNeighbors(a, b) : a == b;
        }

        /// <summary>
        /// Slot indices in collapse order. With skipOuterSlots the outer ring is left out, because
        /// those slots are set beforehand.
        /// </summary>
        public static List<int> CalculateOrder(CollapseStyle collapseStyle, bool skipOuterSlots)
        {
            List<int> order = new List<int>();
            for (int i = 0; i < size * size; i++)
            {
                if (!skipOuterSlots || !IsOuterSlot(i))
                {
                    order.Add(i);
                }
            }

            if (collapseStyle == CollapseStyle.Spiral)
            {
                int center = (size / 2) * size + size / 2;
                Vector2 centerPosition = GetPosition(center);
                // Ring first, then the angle around the centre, so each ring is walked once around.
                order.Sort((a, b) =>
                {
                    int ringA = GetDistance(center, a);
                    int ringB = GetDistance(center, b);
                    if (ringA != ringB)
                    {
                        return ringA.CompareTo(ringB);
                    }
                    Vector2 da = GetPosition(a) - centerPosition;
                    Vector2 db = GetPosition(b) - centerPosition;
                    return Mathf.Atan2(da.y, da.x).CompareTo(Mathf.Atan2(db.y, db.x));
                });
            }

            return order;
        }

        /// <summary>
        /// Steps between two slots, counted over hex neighbours.
        /// </summary>
        private static int GetDistance(int a, int b)
        {
            GetAxial(a, out int qa, out int ra);
            GetAxial(b, out int qb, out int rb);
            int dq = qa - qb;
            int dr = ra - rb;
            return (Mathf.Abs(dq) + Mathf.Abs(dr) + Mathf.Abs(dq + dr)) / 2;
        }

        private static void GetAxial(int index, out int q, out int r)
        {
            int x = index % size;
            int z = index / size;
            int shift = offsetOddRows ? (z - (z & 1)) / 2 : (z + (z & 1)) / 2;
            q = x - shift;
            r = z;
        }

        /// <summary>
        /// Slot centre in units of one cell width, so all six neighbours are 1 apart.
        /// </summary>
        private static Vector2 GetPosition(int index)
        {
            int x = index % size;
            int z = index / size;
            bool shiftedRow = ((z & 1) == 1) == offsetOddRows;
            return new Vector2(x + (shiftedRow ? 0.5f : 0f), z * 0.866025404f);
        }
    }
}
