using System.Collections.Generic;
using TerraScape.Settings;
using UnityEngine;

namespace TerraScape.HintSystem
{
    /// <summary>
    /// Global switches of the hints: which hint types are on (kept in PlayerPrefs), which hints
    /// were already shown (the settings' hint data, until ResetHints), the conditions still
    /// waiting, and whether hint tooltips may show at the moment.
    /// </summary>
    public static class GlobalHintManager
    {
        private const string playerPrefString_hintTypeState = "hintTypeState_";
        private const char completedHintsSeparator = ';';

        private static readonly List<HintCondition> waitingConditions = new List<HintCondition>();
        private static bool tooltipPanelState = true;

        /// <summary>
        /// False while the in-game panels are hidden, e.g. in the pause menu; hints do not show
        /// then.
        /// </summary>
        public static bool TooltipPanelState => tooltipPanelState;

        /// <summary>
        /// Hint types are on until switched off.
        /// </summary>
        public static bool GetHintTypeState(HintType hintType)
        {
            return PlayerPrefs.GetInt(playerPrefString_hintTypeState + hintType, 1) == 1;
        }

        public static void SetHintTypeState(HintType hintType, bool state)
        {
            PlayerPrefs.SetInt(playerPrefString_hintTypeState + hintType, state ? 1 : 0);
        }

        public static void SetTooltipPanelState(bool state)
        {
            tooltipPanelState = state;
        }

        /// <summary>
        /// Stops every hint condition that is still waiting; hints set up later wait as usual.
        /// </summary>
        public static void Clear()
        {
            List<HintCondition> conditions = new List<HintCondition>(waitingConditions);
            waitingConditions.Clear();
            for (int i = 0; i < conditions.Count; i++)
            {
                if (conditions[i] != null)
                {
                    conditions[i].StopWaiting();
                }
            }
        }

        /// <summary>
        /// Forgets which hints were shown, so each can show again.
        /// </summary>
        public static void ResetHints()
        {
            CurrentSettings.SetCurrentHintData(string.Empty);
        }

        public static bool IsHintCompleted(string hintID)
        {
            return GetCompletedHints().Contains(hintID);
        }

        public static void SetHintCompleted(string hintID)
        {
            List<string> completedHints = GetCompletedHints();
            if (!completedHints.Contains(hintID))
            {
                completedHints.Add(hintID);
                CurrentSettings.SetCurrentHintData(string.Join(completedHintsSeparator.ToString(), completedHints));
            }
        }

        public static void AddWaitingCondition(HintCondition hintCondition)
        {
            if (!waitingConditions.Contains(hintCondition))
            {
                waitingConditions.Add(hintCondition);
            }
        }

        public static void RemoveWaitingCondition(HintCondition hintCondition)
        {
            waitingConditions.Remove(hintCondition);
        }

        private static List<string> GetCompletedHints()
        {
            string completedHints = CurrentSettings.ReadHintData();
            List<string> hints = new List<string>();
            if (!string.IsNullOrEmpty(completedHints))
            {
                hints.AddRange(completedHints.Split(completedHintsSeparator));
            }
            return hints;
        }
    }
}
