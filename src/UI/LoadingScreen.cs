/*
 * Shows one loading overlay at a time, tracked in a static instance, with a progress line and a
 * description line set from localization IDs over a configured background. A screen comes either
 * from Create, which builds it from the loading-screen config, or from Awake, which sets itself up
 * for the game scene and the loaded game mode. Callers step the progress text with UpdateProgress
 * and ask for removal with DestroyScreen. Update removes the screen once the minimum lifetime has
 * passed, then runs onComplete.
 */
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class LoadingScreen : MonoBehaviour
    {
        #region Internal Classes
        /// <summary>
        /// ToLocaId turns each value into the progress text's localization ID, so UpdateProgress
        /// can step through the loading stages.
        /// </summary>
        public enum ProgressDescriptionType
        {
            LoadScene = 0,
            GenerateMap = 1,
            PlantTrees = 2,
            PlaceSeaStar = 3,
            DealCards = 4
        }
        #endregion

        #region Fields
        [SerializeField]
        private TMPLocalization progressLoca = null;

        [SerializeField]
        private TMPLocalization descriptionLoca = null;

        [SerializeField]
        private Image background = null;

        /// <summary>
        /// Invoked when the screen is removed and then cleared, so handlers don't carry over to a
        /// later screen.
        /// </summary>
        public static System.Action onComplete;

        private static LoadingScreen instance = null;

        /// <summary>
        /// Unity's bool conversion also treats a destroyed instance as absent.
        /// </summary>
        public static bool Exists => instance ? true : false;

        private float timer = 0f;

        private float lifeTime = 0f;

        private bool destroyAfterTimer = false;

        private bool initialized = false;

        #endregion

        private void Awake()
        {
            // A second screen destroys itself, so only the registered instance stays.
            if (instance)
            {
                Destroy(gameObject);
                return;
            }

            if (initialized)
                return;

            LoadingScreens loadingScreens = Configurations._configs.loadingScreens;
            lifeTime = loadingScreens.MinLifeTime;
            var loadingScreenConfig = loadingScreens.GetLoadingScreenConfig(SceneLoader.Scene.GameScene, GameData.loadedData.gameMode.ToString());
            Set(ProgressDescriptionType.LoadScene.ToLocaId(), loadingScreenConfig.GetRandomDescriptionLocaID(),
                    loadingScreenConfig.GetRandomBackground(), loadingScreens.GetBackgroundColor);
            initialized = true;
        }

        private void Update()
        {
            timer += Time.deltaTime;
            // Removal needs both a DestroyScreen request and the minimum lifetime. With lifeTime
            // 2, a request at 0.5 s removes the screen at 2 s, and a request at 3 s removes it on
            // the next frame.
            if (timer >= lifeTime && destroyAfterTimer)
            {
                Destroy();
            }
        }

        /// <summary>
        /// Registers this object as the instance and keeps it across scene loads, so it outlives
        /// the load it covers.
        /// </summary>
        private void Set(string progressLocaID, string descriptionLocaID, Sprite background, Color backgroundColor)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);

            if (background != null)
            {
                this.background.sprite = background;
            }
            // Without a sprite the background turns plain black instead of taking the configured
            // tint.
            this.background.color = background != null ? backgroundColor : Color.black;

            progressLoca.SetLoca(progressLocaID);
            descriptionLoca.SetLoca(descriptionLocaID);
        }

        /// <summary>
        /// Returns null while a screen exists, so only the first caller gets a screen.
        /// </summary>
        public static LoadingScreen Create(SceneLoader.Scene scene, string gameModeName)
        {
            if (instance)
                return null;

            instance = Configurations._configs.loadingScreens.CreateLoadingScreen(scene, gameModeName, out string description, out Sprite bgSprite).GetComponent<LoadingScreen>();

            instance.Set(ProgressDescriptionType.LoadScene.ToLocaId(), description, bgSprite, Configurations._configs.loadingScreens.GetBackgroundColor);
            instance.initialized = true;
            return instance;
        }

        public static void UpdateProgress(ProgressDescriptionType progressDescriptionType)
        {
            if (instance == null)
                return;

            instance.progressLoca.SetLoca(progressDescriptionType.ToLocaId());
        }

        public static bool IsActive()
        {   
            if (instance != null)
            {
                return true;
            }
            return false;
        }

        public static void DestroyScreen()
        {
            // Only marks the screen for removal; Update removes it once the minimum lifetime is
            // also met.
            if (instance != null)
            {
                instance.destroyAfterTimer = true;
            }
        }

        private void Destroy()
        {
            onComplete?.Invoke();
            onComplete = null;
            // Hides the object at once because Destroy takes effect at the end of the frame.
            // Clearing instance afterwards lets Create build a new screen.
            gameObject.SetActive(false);
            Destroy(instance.gameObject);
            instance = null;
        }

    }
}
