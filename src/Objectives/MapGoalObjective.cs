/*
 * Displayed map goal that waits for the game to report that initialization is complete, then polls
 * on the global tick until it completes or fails. Its state and progress are stored as
 * ObjectiveData through GlobalObjectiveManager: the record is read in LoadState and written back
 * whenever progress changes or the goal completes.
 */
using System;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using TerraScape.TickSystem;
using UnityEngine;
using Object = System.Object;

namespace TerraScape.Objectives
{
    [Serializable]
    public class MapGoalObjective : DisplayedObjective
    {
        /// <summary>
        /// Stored record for this goal. LoadState creates it when none exists, and it passes
        /// through Update(this) before each save.
        /// </summary>
        protected ObjectiveData objectiveData;
        private TickType tickType = TickType.GlobalTick;
        
        public override void Initialize()
        {
            ShowInObjectivePanel = true;
            // Subscribing here instead of initializing directly delays the base setup until the
            // game finishes initializing.
            Game.currentGame.onGameInitializationComplete += InitializeMapGoal;
        }

        private void InitializeMapGoal()
        {
            base.Initialize();
            TimeTickSystem.Instance.Add(tickType, UpdateComponents);
        }

        /// <summary>
        /// On each tick, a goal that is already completed or failed unsubscribes itself. A
        /// successful TryComplete completes the goal, saves it and unsubscribes, so completion runs
        /// only once.
        /// </summary>
        private void UpdateComponents()
        {
            if (IsCompleted || IsFailed)
            {
                TimeTickSystem.Instance.Remove(tickType, UpdateComponents);
                return;
            }
            if (TryComplete())
            {
                OnComplete();
                GlobalObjectiveManager.SetObjectiveData(objectiveData.Update(this), objectiveType);
                TimeTickSystem.Instance.Remove(tickType, UpdateComponents);
            }
        }

        protected override void OnProgressChanged()
        {
            base.OnProgressChanged();
            GlobalObjectiveManager.SetObjectiveData(objectiveData.Update(this), objectiveType);
        }

        protected override void LoadState()
        {
            objectiveData = GlobalObjectiveManager.GetObjectiveData(GetID, objectiveType);
            if (objectiveData != null)
            {
                GameEventState = objectiveData.state;
                if (objectiveCounter != null)
                {
                    objectiveCounter.Progress = objectiveData.progress;
                }
            }
            else
            {
                // First time for this id: a record with progress 0 is created and saved right
                // away.
                objectiveData = new ObjectiveData(GetID, GameEventState, 0);
                GlobalObjectiveManager.SetObjectiveData(objectiveData.Update(this), objectiveType);
            }
        }
        
        public override bool CanCreateEvent()
        {
            // Besides the base rule, the manager must allow a map objective with this id and type.
            if (base.CanCreateEvent() && GlobalObjectiveManager.CanCreateMapObjective(GetID, objectiveType))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stops the tick system from calling this goal after destruction.
        /// </summary>
        private void OnDestroy()
        {
            TimeTickSystem.Instance.Remove(tickType, UpdateComponents);
        }
    }
}
