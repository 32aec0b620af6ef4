/*
 * Maps a keep level to a bar fraction between the levels of the current and next keep upgrade
 * steps. Levels of 1 and below always give 0.
 */
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class KeepProgressBar : ProgressBar
    {
        public override float GetTargetProgressFromPoints(int level)
        {
            if (level <= 1)
            {
                return 0f;
            }
            
            var currentStep = Game.currentGame.GetCurrentKeepUpgradeStep();
            var nextStep = Game.currentGame.GetNextKeepUpgradeStep();
            int levelMin = currentStep.level;
            int levelMax = nextStep.level;
            // Steps at levels 4 and 8 with level 6 give (6-4)/(8-4) = 0.5.
            return (float)(level-levelMin)/(levelMax - levelMin);
        }
    }
}
