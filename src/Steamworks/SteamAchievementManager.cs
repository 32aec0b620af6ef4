/*
 * Asks Steam for the current user's stats and achievements on start and logs only when the request
 * is accepted. Without Steam it does nothing.
 */
using Steamworks;
using UnityEngine;

namespace Terrascape.Steamworks
{
    public class SteamAchievementManager : MonoBehaviour
    {
        private void Start()
        {
            if (!SteamManager.IsSteamProject || !SteamManager.Initialized)
                return;

            if(SteamUserStats.RequestCurrentStats())
            {
                Debug.Log("Received Steam User Data & Achievements");
            }
        }
    }
}
