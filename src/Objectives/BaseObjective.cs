/*
 * Provides the shared objective logic for game events. Initialize marks the event initialized,
 * picks up an optional ObjectiveCounter and the ObjectiveReward components on the same GameObject,
 * and subscribes to the counter's progress changes. It then calls LoadState, so subclasses restore
 * saved data after the counter and rewards exist. Completion is decided by the counter reaching
 * its target. Creation is allowed only when every ICanCreateGameEvent component on the object
 * agrees. CounterParameter is a separate serializable base that holds an Active flag and has a
 * creation check that passes by default.
 */
using TerraScape.Configs.Objectives;
using TerraScape.GameEvents;
using TerraScape.Loca;
using MyBox;
using UnityEngine;

namespace TerraScape.Objectives
{
    /// <summary>
    /// All possible early game specific events.
    /// </summary>
    [System.Serializable]
    public abstract class BaseObjective : GameEvent
    {
        #region Values
        [ReadOnly]
        [SerializeField]
        protected ObjectiveType objectiveType;

        protected ObjectiveCounter objectiveCounter;

        protected ObjectiveReward[] objectiveRewards;

        public ObjectiveType Type
        {
            set
            {
                objectiveType = value;
            }

            get
            {
                return objectiveType;
            }
        }

        /// <summary>
        /// Reports 0 while no counter is set, so callers can read progress before Initialize or on
        /// objects without a counter.
        /// </summary>
        public int GetProgress => objectiveCounter == null ? 0 : objectiveCounter.Progress;
        #endregion

        public override void Initialize()
        {
            base.Initialize();

            GameEventState = GameEventState.Initialized;

            objectiveCounter = GetComponent<ObjectiveCounter>();
            if (objectiveCounter != null)
            {
                objectiveCounter.Initialize();
                objectiveCounter.onProgressChanged += OnProgressChanged;
            }

            objectiveRewards = GetComponents<ObjectiveReward>();

            // Runs last so an overriding LoadState can rely on objectiveCounter and
            // objectiveRewards already being assigned.
            LoadState();
        }

        protected virtual void OnProgressChanged() { }

        /// <summary>
        /// Returns true if the event has successfuly completed.
        /// </summary>
        public override bool TryComplete()
        {
            return objectiveCounter.ReachedCounter();
        }

        protected virtual void LoadState() { }

        /// <summary>
        /// Returns true if this event can be created.
        /// </summary>
        public override bool CanCreateEvent()
        {
            ICanCreateGameEvent[] canCreateGameEvents = GetComponents<ICanCreateGameEvent>();

            // A single component returning false vetoes creation; with no such components the loop
            // never runs and creation is allowed.
            for (int i = 0; i < canCreateGameEvents.Length; i++)
            {
                if (!canCreateGameEvents[i].CanCreate())
                {
                    return false;
                }
            }

            return true;
        }
    }

    public abstract class CounterParameter
    {
        [SerializeField]
        private bool active;

        public bool Active
        {
            get
            {
                return this.active;
            }
            set
            {
                this.active = value;
            }
        }

        public virtual bool CanCreate()
        {
            return true;
        }
    }
}
