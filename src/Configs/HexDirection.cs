namespace TerraScape.Configs
{
    /// <summary>
    /// The six neighbours of a pointy-top hex cell, clockwise from north-east. The values 0 to 5
    /// are used as indices into a cell's neighbours, transitions and a formation's outer
    /// buildings, and (int)direction * 60 is the rotation in degrees.
    /// </summary>
    public enum HexDirection
    {
        NE, E, SE, SW, W, NW
    }

    public static class HexDirectionExtensions
    {
        /// <summary>
        /// The direction three steps on: NE gives SW, W gives E.
        /// </summary>
        public static HexDirection Opposite(this HexDirection direction)
        {
            return (int)direction < 3 ? (direction + 3) : (direction - 3);
        }

        /// <summary>
        /// One step counter-clockwise, wrapping from NE to NW.
        /// </summary>
        public static HexDirection Previous(this HexDirection direction)
        {
            return direction == HexDirection.NE ? HexDirection.NW : (direction - 1);
        }

        /// <summary>
        /// One step clockwise, wrapping from NW to NE.
        /// </summary>
        public static HexDirection Next(this HexDirection direction)
        {
            return direction == HexDirection.NW ? HexDirection.NE : (direction + 1);
        }

        /// <summary>
        /// Two steps counter-clockwise: NE gives W, E gives NW.
        /// </summary>
        public static HexDirection Previous2(this HexDirection direction)
        {
            direction -= 2;
            return direction >= HexDirection.NE ? direction : (direction + 6);
        }

        /// <summary>
        /// Two steps clockwise: W gives NE, NW gives E.
        /// </summary>
        public static HexDirection Next2(this HexDirection direction)
        {
            direction += 2;
            return direction <= HexDirection.NW ? direction : (direction - 6);
        }
    }

    /// <summary>
    /// How two neighbouring cells meet, from their elevations (see HexMetrics.GetEdgeType).
    /// A one level step on land is a Slope; it is drawn as terraces when the chunk generates them.
    /// </summary>
    public enum HexEdgeType
    {
        Flat,
        Slope,
        Cliff,
        /// <summary>
        /// One level between a water cell and land; the water surface covers it.
        /// </summary>
        Wet,
        /// <summary>
        /// Two water cells.
        /// </summary>
        Deep,
        /// <summary>
        /// There is no neighbour on that side.
        /// </summary>
        Disconnected
    }
}
