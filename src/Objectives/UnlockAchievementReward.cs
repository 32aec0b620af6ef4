/*
 * Acts as an objective reward whose completion unlocks a Steam achievement. OnComplete logs the
 * attempt and unlocks only when this is a Steam project, Steam is initialized, and the achievement
 * can be read and is still locked. It stores stats afterwards so Steam receives the change. It
 * sets no display strings.
 */
using Steamworks;
using Terrascape.Steamworks;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class UnlockAchievementReward : ObjectiveReward
    {
        [SerializeField]
        private string achievementID = string.Empty;

        protected override void OnComplete()
        {
            Debug.LogFormat("Trying to Unlock Achievement | {0}", achievementID);
            UnlockSteamAchievement();
        }

        private void UnlockSteamAchievement()
        {
            // An achievement that is already unlocked, or a failed query, ends here with only the
            // earlier log line.
            if (SteamManager.IsSteamProject && SteamManager.Initialized && SteamUserStats.GetAchievement(achievementID, out bool unlocked) && !unlocked)
            {
                Debug.LogFormat("Unlocking Steam Achievement | {0}", achievementID);
                if (SteamUserStats.SetAchievement(achievementID))
                    Debug.Log($"Set Achievement: {achievementID}");

                if (SteamUserStats.StoreStats())
                    Debug.Log("Store Steam Stats");
            }
        }
    }
}
