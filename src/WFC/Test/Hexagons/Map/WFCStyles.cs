namespace TerraScape.WFC.Test.Hexagons.Map
{
    /// <summary>
    /// Order in which the solver collapses the slots.
    /// </summary>
    public enum CollapseStyle
    {
        /// <summary>
        /// Row by row from the bottom left.
        /// </summary>
        Linear,
        /// <summary>
        /// Ring by ring outward from the centre slot, each ring walked around by angle.
        /// </summary>
        Spiral
    }

    /// <summary>
    /// How already collapsed neighbours influence the pick for a slot.
    /// </summary>
    public enum NeighborCountStyle
    {
        /// <summary>
        /// Module weights only.
        /// </summary>
        Simple,
        /// <summary>
        /// Each module weight is multiplied by one plus the number of collapsed neighbours of the
        /// same biome, so biomes grow in patches.
        /// </summary>
        Weighted
    }
}
