using System;
using System.Collections.Generic;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// The hints and backgrounds a loading screen picks from when loading a scene, for one game
    /// mode (by name) or, with an empty name, for any.
    /// </summary>
    [Serializable]
    public class LoadingScreenConfig
    {
        public SceneLoader.Scene scene;
        public string gameModeName;
        public List<string> descriptionLocaIDs = new List<string>();
        public List<Sprite> backgrounds = new List<Sprite>();

        /// <summary>
        /// A random hint; empty when there is none.
        /// </summary>
        public string GetRandomDescriptionLocaID()
        {
            if (descriptionLocaIDs == null || descriptionLocaIDs.Count == 0) return string.Empty;
            return descriptionLocaIDs[UnityEngine.Random.Range(0, descriptionLocaIDs.Count)];
        }

        /// <summary>
        /// A random background; null when there is none.
        /// </summary>
        public Sprite GetRandomBackground()
        {
            if (backgrounds == null || backgrounds.Count == 0) return null;
            return backgrounds[UnityEngine.Random.Range(0, backgrounds.Count)];
        }
    }

    /// <summary>
    /// The loading screen prefab, how long a screen stays at least, and what it shows.
    /// </summary>
    [Serializable]
    public class LoadingScreens
    {
        public GameObject loadingScreenPrefab;
        public float minLifeTime = 1f;
        public Color backgroundColor = Color.white;
        public List<LoadingScreenConfig> loadingScreenConfigs = new List<LoadingScreenConfig>();

        public float MinLifeTime { get { return minLifeTime; } }

        public Color GetBackgroundColor { get { return backgroundColor; } }

        /// <summary>
        /// The config of the scene and game mode; else the scene's config for any mode; else the
        /// first config; else an empty one.
        /// </summary>
        public LoadingScreenConfig GetLoadingScreenConfig(SceneLoader.Scene scene, string gameModeName)
        {
            LoadingScreenConfig config = loadingScreenConfigs.Find(x => x.scene == scene && x.gameModeName == gameModeName);
            if (config == null)
                config = loadingScreenConfigs.Find(x => x.scene == scene && string.IsNullOrEmpty(x.gameModeName));
            if (config == null && loadingScreenConfigs.Count > 0)
                config = loadingScreenConfigs[0];
            return config ?? new LoadingScreenConfig { scene = scene, gameModeName = gameModeName };
        }

        /// <summary>
        /// Instantiates the loading screen prefab and picks the hint and background it shows.
        /// </summary>
        public GameObject CreateLoadingScreen(SceneLoader.Scene scene, string gameModeName, out string descriptionLocaID, out Sprite background)
        {
            LoadingScreenConfig config = GetLoadingScreenConfig(scene, gameModeName);
            descriptionLocaID = config.GetRandomDescriptionLocaID();
            background = config.GetRandomBackground();
            return UnityEngine.Object.Instantiate(loadingScreenPrefab);
        }
    }
}
