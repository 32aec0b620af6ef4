/*
 * Unlock objective shown in the objective panel that shares its progress with the map goal record
 * of the same id. Loading takes progress from the MapGoal record, and every progress change writes
 * it back under MapGoal.
 */
using System;
using TerraScape.GameEvents;
using TerraScape.TickSystem;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class UnlockMapGoalObjective : MetaObjective
    {
        public override void Initialize()
        {
            ShowInObjectivePanel = true;
            objectiveType = Objectives.ObjectiveType.Unlock;
            base.Initialize();
        }
        
        protected override void OnProgressChanged()
        {
            base.OnProgressChanged();
            GlobalObjectiveManager.SetObjectiveData(objectiveData.Update(this), ObjectiveType.MapGoal);
        }

        protected override void LoadState()
        {
            objectiveData = GlobalObjectiveManager.GetObjectiveData(GetID, objectiveType);
            // Both records share GetID and are told apart only by the type argument.
            ObjectiveData mapGoalData = GlobalObjectiveManager.GetObjectiveData(GetID, ObjectiveType.MapGoal);
            
            objectiveData.ObjectiveType = Type;
            if (mapGoalData != null)
            {
                objectiveData.progress = mapGoalData.progress;
                if (objectiveCounter != null)
                {
                    objectiveCounter.Progress = mapGoalData.progress;
                }
            }
            else
            {
                // Without a map goal record, progress starts at 0 and a MapGoal record is created
                // from this objective.
                objectiveData.progress = 0;
                GlobalObjectiveManager.SetObjectiveData(objectiveData.Update(this), ObjectiveType.MapGoal);
            }
        }
    }
}
