/*
 * Tracks the local player's current keep level. By default the base counter adds each rise in
 * level to progress. With exactKeepLevel set, Progress instead holds the highest keep level seen,
 * so requiredAmount names a level to reach. Creation needs a running game and the terra
 * parameter's check.
 */
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class KeepLevelCounter : ObjectiveCounter
    {
        [SerializeField] TerraCounterParamter terraCounterParamter;
        [SerializeField, Tooltip("When a meta objective should track the specific keep level rather than increasing the counter every time the keep is leveled")] bool exactKeepLevel;

        public override bool CanCreate()
        {
            if (Game.currentGame == null)
                return false;
            return terraCounterParamter.CanCreate();
        }

        protected override int GetCurrentValue() {
            return Game.currentGame.localPlayer.GetCurrentKeepLevel();
        }

        public override bool ReachedCounter()
        {
            if (exactKeepLevel)
            {
                int currentKeepLevel = Game.currentGame.localPlayer.GetCurrentKeepLevel();
                // Progress only rises: a current level of 3 after a stored 5 leaves Progress at 5.
                Progress = currentKeepLevel > Progress ? currentKeepLevel : Progress;
                return Progress >= requiredAmount;
            }
            return base.ReachedCounter();
        }
    }
}
