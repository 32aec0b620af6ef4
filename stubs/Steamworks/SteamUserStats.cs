// Stand-in for Steamworks.NET's SteamUserStats (Steam cannot be reached here): the local user's achievements are kept in
// memory in this process.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly HashSet<string> achieved = new HashSet<string>();

        /// <summary>The user's stats are in memory already: the request is always sent.</summary>
        public static bool RequestCurrentStats()
        {
            SteamAPI.TestIfAvailable();
            return true;
        }

        /// <summary>False for an empty name; else whether the achievement is unlocked.</summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            SteamAPI.TestIfAvailable();
            pbAchieved = !string.IsNullOrEmpty(pchName) && achieved.Contains(pchName);
            return !string.IsNullOrEmpty(pchName);
        }

        public static bool SetAchievement(string pchName)
        {
            SteamAPI.TestIfAvailable();
            if (string.IsNullOrEmpty(pchName)) return false;
            achieved.Add(pchName);
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            SteamAPI.TestIfAvailable();
            if (string.IsNullOrEmpty(pchName)) return false;
            achieved.Remove(pchName);
            return true;
        }

        /// <summary>The achievements are kept in memory as they are set, so storing always succeeds.</summary>
        public static bool StoreStats()
        {
            SteamAPI.TestIfAvailable();
            return true;
        }

        /// <summary>Resets the stats (the user has none here) and, if asked, locks every achievement again.</summary>
        public static bool ResetAllStats(bool bAchievementsToo)
        {
            SteamAPI.TestIfAvailable();
            if (bAchievementsToo) achieved.Clear();
            return true;
        }

        internal static void ResetStatics()
        {
            achieved.Clear();
        }
    }
}
