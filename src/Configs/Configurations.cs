using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// All configuration data of the game in one asset. GameManager calls InitStaticConfigs when
    /// it initializes, after which the game reads it through the static _configs.
    /// </summary>
    [CreateAssetMenu(fileName = "Configurations", menuName = "Configs/Configurations")]
    public class Configurations : ScriptableObject
    {
        /// <summary>
        /// The configuration in use; null until GameManager has initialized.
        /// </summary>
        public static Configurations _configs;

        [Header("Cards")]
        public Buildings buildings = new Buildings();
        public ExtraCards extraCards = new ExtraCards();
        public MergedBuildings mergedBuildings = new MergedBuildings();
        public Decks decks = new Decks();

        [Header("Map")]
        public MapInfos mapInfos = new MapInfos();
        public MapShapes mapShapes = new MapShapes();
        public MapFeatures mapFeatures = new MapFeatures();
        public MapTransitions mapTransitions = new MapTransitions();
        public MapBiomes mapBiomes = new MapBiomes();
        public MapDecorations mapDecorations = new MapDecorations();

        [Header("Game")]
        public BuildingPreviewSettings buildingPreviewSettings = new BuildingPreviewSettings();
        public LoadingScreens loadingScreens = new LoadingScreens();
        public ObjectivesSettings objectives = new ObjectivesSettings();

        /// <summary>
        /// Makes this asset the configuration in use.
        /// </summary>
        public void InitStaticConfigs()
        {
            _configs = this;
        }
    }
}
