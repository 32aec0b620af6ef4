namespace TerraScape.WFC.Test.Hexagons
{
    /// <summary>
    /// Landscape a solver module stands for; the map generation turns each one into a cell biome,
    /// feature and height.
    /// </summary>
    public enum Biome
    {
        Ocean,
        Shoal2,
        Beach,
        GrassForest,
        GrassForestWithFarms,
        ArcticSnowForest,
        Sakura
    }
}
