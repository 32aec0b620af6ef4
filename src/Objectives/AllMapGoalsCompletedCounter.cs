/*
 * Counts map-goal objectives in the Completed state and sets the target to the number of map goals
 * the global manager holds. The counter is therefore reached once every created map goal is
 * completed. Creation requires a running game and then defers to the terra parameter's own check.
 */
using System.Collections.Generic;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class AllMapGoalsCompletedCounter : ObjectiveCounter
    {
        [SerializeField] TerraCounterParamter terraCounterParamter;

        public override bool CanCreate()
        {
            if (Game.currentGame == null)
                return false;
            return terraCounterParamter.CanCreate();
        }

        public override ObjectiveCounter Initialize() {
            // The target is read once here, so it reflects the map goals in the manager's list at
            // the moment Initialize runs.
            requiredAmount = GlobalObjectiveManager.GetAllMapGoals().Count;
            return base.Initialize();
        }

        protected override int GetCurrentValue() {
            List<GameEvents.GameEvent> objectives = GlobalObjectiveManager.GetAllObjectives();
            int count = 0;

            for (int i = 0; i < objectives.Count; i++) {
                // The cast requires every entry in the manager's list to be a BaseObjective; any
                // other GameEvent type would throw an InvalidCastException here.
                BaseObjective baseObjective = (BaseObjective)objectives[i];
                if (baseObjective.Type == ObjectiveType.MapGoal && baseObjective.GameEventState == GameEventState.Completed)
                    count++;
            }

            return count;
        }
    }
}
