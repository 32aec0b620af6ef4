namespace TerraScape.Map.Editor
{
    /// <summary>
    /// Enum for map editor modes. Each mode is used for a different purpose.
    /// These defines, which property of the cell will be changed e.g. when clicked.
    /// </summary>
    public enum MapEditorMode
    {
        /// <summary>
        /// NONE is the default, so a click changes no cell property until a mode is chosen.
        /// </summary>
        NONE, Elevation, BiomePaint, FeaturePlacement, SpecialPlacement, RiverPlacement, RiverRemovement, WaterPlacement, Ghost, UnGhost
    }
}
