/*
 * Base for objectives whose progress is saved between games. It loads its ObjectiveData through
 * the global manager, polls for completion on the tick system's second tick, and writes updated
 * data back when progress changes and on completion. Initialization waits until the game finishes
 * initializing, or runs at once when no game exists. Once initialized, its counter is
 * additive-only, and polling unregisters itself after completion or failure.
 */
using System;
using TerraScape.Gameplay;
using TerraScape.GameEvents;

namespace TerraScape.Objectives
{
    public abstract class MetaObjective : DisplayedObjective
    {
        /// <summary>
        /// The same tick type is used for Add and Remove; the two must match for unregistering to
        /// work.
        /// </summary>
        TickSystem.TickType tickType = TickSystem.TickType.SECOND_TICK;
        protected ObjectiveData objectiveData;
        public override void Initialize()
        {
            if (Game.currentGame == null)
            {
                LateInitialize();
                return;
            }

            Game.currentGame.onGameInitializationComplete += LateInitialize;
        }

        private void LateInitialize()
        {
            base.Initialize();
            objectiveCounter.OnlyAdditive = true;

            // UpdateComponents then runs on each second tick until it is removed.
            TickSystem.TimeTickSystem.Instance.Add(tickType, UpdateComponents);
        }

        void UpdateComponents()
        {
            // An objective that is already finished, including one failed elsewhere, stops polling
            // without completing again.
            if (IsCompleted || IsFailed)
            {
                TickSystem.TimeTickSystem.Instance.Remove(tickType, UpdateComponents);
                return;
            }

            if (TryComplete())
            {
                OnComplete();
                TickSystem.TimeTickSystem.Instance.Remove(tickType, UpdateComponents);
            }
        }

        public override void OnComplete() {
            base.OnComplete();
            GlobalObjectiveManager.SetObjectiveData(objectiveData.Update(this), objectiveType);
        }

        protected override void OnProgressChanged()
        {
            base.OnProgressChanged();
            GlobalObjectiveManager.SetObjectiveData(objectiveData.Update(this), objectiveType);
        }

        protected override void LoadState() {
            // Counter progress is restored from saved data, which requires GetObjectiveData to
            // return a record for this ID and type.
            objectiveData = GlobalObjectiveManager.GetObjectiveData(GetID, objectiveType);

            if (objectiveCounter != null)
            {
                objectiveData.ObjectiveType = Type;
                objectiveCounter.Progress = objectiveData.progress;
            }
        }

        public override bool CanCreateEvent() {
            // An objective already completed in saved data is not created again; any other state
            // falls through to the base rule.
            if (GlobalObjectiveManager.GetObjectiveData(GetID, objectiveType).state == GameEventState.Completed)
                return false;

            return base.CanCreateEvent();
        }
    }
}
