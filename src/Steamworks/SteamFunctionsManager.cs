/*
 * Keeps one persistent instance: the first to wake registers itself and survives scene loads, and
 * any later one destroys its own GameObject.
 */
using UnityEngine;

namespace Terrascape.Steamworks
{
    public class SteamFunctionsManager : MonoBehaviour
    {
        protected static SteamFunctionsManager s_instance;
        /// <summary>
        /// When no instance exists, the getter creates a new GameObject, and that component's Awake
        /// registers it.
        /// </summary>
        protected static SteamFunctionsManager Instance => s_instance == null ? new GameObject("Steam Functions Manager").AddComponent<SteamFunctionsManager>() : s_instance;

        private void Awake()
        {
            if (s_instance != null)
            {
                Debug.Log("Destroy existing SteamFunction Manager instance");
                Destroy(gameObject);
                return;
            }
            else
                s_instance = this;

            DontDestroyOnLoad(gameObject);
        }
    }
}
