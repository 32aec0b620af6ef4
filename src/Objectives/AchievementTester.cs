/*
 * Provides an inspector test harness for Steam achievements. Picking an Operation in the inspector
 * triggers OnValidate, which runs the matching Steam call once and then resets the field to None,
 * so the field behaves like a button. Each operation first checks that this is a Steam project and
 * Steam is initialized, and otherwise does nothing. Results go to the Unity log. AddMessage lets
 * other code write into the text field of the instance registered in Start.
 */
using Steamworks;
using Terrascape.Steamworks;
using TMPro;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class AchievementTester : MonoBehaviour
    {
        /// <summary>
        /// None is the idle value that OnValidate resets to after every other operation.
        /// </summary>
        public enum Operation
        {
            None,
            GetAchievement,
            SetAchievement,
            ClearAchievement,
            StoreStats,
            ResetAllStats
        }

        [SerializeField]
        private Operation operation;
        [SerializeField]
        private string achievementID = string.Empty;

        [SerializeField]
        private TextMeshProUGUI textfield;

        /// <summary>
        /// Only assigned in Start, so AddMessage does nothing until some tester has started; the
        /// last one to start receives messages.
        /// </summary>
        private static AchievementTester instance;

        public static void AddMessage(string text)
        {
            if (instance != null)
                instance.textfield.text = text;
        }

        private void Start()
        {
            instance = this;    
        }

        /// <summary>
        /// Unity calls OnValidate when an inspector value changes; resetting to None afterwards
        /// lets the same operation be chosen again to run it a second time.
        /// </summary>
        private void OnValidate()
        {
            if (operation == Operation.GetAchievement)
                GetAchievement();

            if (operation == Operation.SetAchievement)
                SetAchievement();

            if (operation == Operation.ClearAchievement)
                ClearAchievement();
            
            if (operation == Operation.StoreStats)
                StoreStats();

            if (operation == Operation.ResetAllStats)
                ResetAllStats();

            if (operation != Operation.None)
                operation = Operation.None; 
        }

        private void GetAchievement()
        {
            // Logs only when the query succeeds; an unknown ID or failed call produces no output.
            if(SteamManager.IsSteamProject && SteamManager.Initialized && SteamUserStats.GetAchievement(achievementID, out bool value))
                Debug.LogFormat("Steam Achievement Found | {0},{1}", achievementID, value);
        }

        private void SetAchievement()
        {
            if (SteamManager.IsSteamProject && SteamManager.Initialized)
            {
                // The else branch is taken both when the achievement is already unlocked and when
                // GetAchievement returns false.
                if(SteamUserStats.GetAchievement(achievementID, out bool unlocked) && !unlocked)
                {
                    Debug.LogFormat("Set Steam Achievement | {0}", achievementID);
                    if (SteamUserStats.SetAchievement(achievementID))
                        Debug.Log($"Set Achievement: {achievementID}");

                    // SetAchievement changes the local state; StoreStats sends it to Steam.
                    if (SteamUserStats.StoreStats())
                        Debug.Log("Store Steam Stats");
                }
                else
                {
                    Debug.LogFormat("Steam Achievement Already Completed | {0}", achievementID);
                }
            }
        }

        private void ClearAchievement()
        {
            // Clearing goes ahead whether or not the achievement is currently unlocked, provided
            // GetAchievement succeeds.
            if (SteamManager.IsSteamProject && SteamManager.Initialized && SteamUserStats.GetAchievement(achievementID, out bool unlocked)) 
            {
                if (SteamUserStats.ClearAchievement(achievementID))
                    Debug.LogFormat("Clear Steam Achievement | {0}", achievementID);

                if (SteamUserStats.StoreStats())
                    Debug.Log("Store Steam Stats");
            }
        }

        private void StoreStats()
        {
            if (SteamManager.IsSteamProject && SteamManager.Initialized)
            {
                if (SteamUserStats.StoreStats())
                    Debug.Log("Store Steam Stats");
            }
        }

        private void ResetAllStats()
        {
            if (SteamManager.IsSteamProject && SteamManager.Initialized)
            {
                // Passing true resets achievements as well as stats.
                if (SteamUserStats.ResetAllStats(true))
                    Debug.Log("Reset All Steam Stats & Achievements");

                if (SteamUserStats.StoreStats())
                    Debug.Log("Store Steam Stats");
            }
        }
    }
}
