using Steamworks;
using UnityEngine;

namespace Terrascape.Steamworks
{
    /// <summary>
    /// Starts the Steam API when the game starts, runs its callbacks every frame and shuts it down
    /// when the game ends. One instance lives across scenes; a second one destroys itself.
    /// </summary>
    public class SteamManager : MonoBehaviour
    {
        private static SteamManager instance;

        [SerializeField, Tooltip("Off for builds that are not sold through Steam: then the Steam API is never started.")]
        private bool isSteamProject = true;

        private bool initialized = false;

        /// <summary>
        /// True while the Steam API is running.
        /// </summary>
        public static bool Initialized => instance != null && instance.initialized;

        /// <summary>
        /// True when this build uses Steam at all.
        /// </summary>
        public static bool IsSteamProject => instance != null && instance.isSteamProject;

        private void Awake()
        {
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);

            if (!isSteamProject)
            {
                return;
            }

            initialized = SteamAPI.Init();
            if (!initialized)
            {
                Debug.LogError("[Steamworks] SteamAPI.Init() failed: Steam is not running or the game is not started through it.");
            }
        }

        private void Update()
        {
            if (initialized)
            {
                SteamAPI.RunCallbacks();
            }
        }

        private void OnApplicationQuit()
        {
            Shutdown();
        }

        private void OnDestroy()
        {
            if (instance != this)
            {
                return;
            }

            instance = null;
            Shutdown();
        }

        private void Shutdown()
        {
            if (!initialized)
            {
                return;
            }

            initialized = false;
            SteamAPI.Shutdown();
        }
    }
}
