namespace TerraScape.Utilities
{
    /// <summary>
    /// Names of the physics layers and tags the code looks objects up by. An empty name turns the
    /// check that uses it off.
    /// </summary>
    public static class LayerSettings
    {
        public static string terrainLayerName = "Terrain";
        public static string waterLayerName = "Water";
        public static string challengeMapLayerName = "ChallengeMap";
        public static string noPropSpawningLayerName = "NoPropSpawning";
        public static string buildingTag = "Building";
    }
}
