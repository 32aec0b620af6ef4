using System;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace TerraScape.Utilities
{
    /// <summary>
    /// The game's scenes and their loading through Addressables. A scene's address is its enum
    /// name, e.g. Scene.GameScene loads the scene "GameScene".
    /// </summary>
    public static class SceneLoader
    {
        public enum Scene
        {
            MainMenuScene,
            GameScene,
            Overview
        }

        public static string GetSceneName(Scene scene)
        {
            return scene.ToString();
        }

        /// <summary>
        /// The scene with the given name; an unknown name throws, since no scene can be loaded for
        /// it.
        /// </summary>
        public static Scene GetSceneByName(string sceneName)
        {
            if (Enum.TryParse(sceneName, out Scene scene))
            {
                return scene;
            }

            throw new ArgumentException("Unknown scene: " + sceneName, nameof(sceneName));
        }

        /// <summary>
        /// Starts loading the scene in place of the current one; the handle is done once it has
        /// loaded.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> LoadAddressableSceneStatic(Scene scene)
        {
            return Addressables.LoadSceneAsync(GetSceneName(scene));
        }
    }
}
