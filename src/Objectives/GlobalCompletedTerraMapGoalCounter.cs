/*
 * Reports how many map goals the global manager holds in the Completed state. It is created only
 * in a running game in free mode.
 */
using TerraScape.Gameplay;

namespace TerraScape.Objectives
{
    public class GlobalCompletedTerraMapGoalCounter : ObjectiveCounter
    {
        public override bool CanCreate() {
            if (Game.currentGame == null)
                return false;
            return GameData.loadedData.gameMode == GameMode.Free;
        }

        protected override int GetCurrentValue() {
            return GlobalObjectiveManager.GetAllCompletedMapGoals().Count;
        }
    }
}
