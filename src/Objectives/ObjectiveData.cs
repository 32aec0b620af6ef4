/*
 * Save record for one objective, holding its unique ID, state, progress and type. Update copies
 * state and progress from a live objective and returns the same instance, so the result can be
 * passed straight to the manager's save method.
 */
using System;
using TerraScape.GameEvents;
using TerraScape.Gameplay;
using UnityEngine;

namespace TerraScape.Objectives
{
    [Serializable]
    public class ObjectiveData
    {
        public string uniqueID = string.Empty;
        
        public GameEventState state;
        public int progress;

        public ObjectiveType ObjectiveType { get; set; }

        public ObjectiveData()
        {

        }

        public ObjectiveData(string uniqueID)
        {
            this.uniqueID = uniqueID;
        }

        public ObjectiveData(string uniqueID, GameEventState state)
        {
            this.uniqueID = uniqueID;
            this.state = state;
        }

        public ObjectiveData(string uniqueID, GameEventState state, int progress)
        {
            this.uniqueID = uniqueID;
            this.state = state;
            this.progress = progress;
        }

        public ObjectiveData Update(GameEvent gameEvent)
        {
            state = gameEvent.GameEventState;
            // The cast requires the event to be a BaseObjective.
            progress = ((BaseObjective)gameEvent).GetProgress;
            return this;
        }

        public override string ToString()
        {
            return "Objective: " + uniqueID + " " + ObjectiveType.ToString() + " " + state.ToString() + " " + progress.ToString();
        }
    }
}
