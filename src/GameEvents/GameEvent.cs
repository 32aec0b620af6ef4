using System;
using UnityEngine;

namespace TerraScape.GameEvents
{
    /// <summary>
    /// Base of everything that happens once in a game or across games (objectives, hints): it has
    /// an id, a state, and completes once its condition holds.
    /// </summary>
    public abstract class GameEvent : MonoBehaviour
    {
        [SerializeField, Tooltip("Unique among all game events; saved progress is stored under it.")]
        protected string uniqueID = string.Empty;

        private GameEventState gameEventState = GameEventState.Awake;

        /// <summary>
        /// Raised by OnComplete after the state was set to Completed, so a listener may still
        /// change it (e.g. to Failed).
        /// </summary>
        public event Action onComplete;

        public string GetID => uniqueID;

        public GameEventState GameEventState
        {
            get => gameEventState;
            set => gameEventState = value;
        }

        public bool IsCompleted => gameEventState == GameEventState.Completed;
        public bool IsFailed => gameEventState == GameEventState.Failed;

        /// <summary>
        /// Sets the event up once it was created; subclasses call this first.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Returns true if this event can be created.
        /// </summary>
        public virtual bool CanCreateEvent()
        {
            return true;
        }

        /// <summary>
        /// Returns true if the event has successfuly completed.
        /// </summary>
        public virtual bool TryComplete()
        {
            return false;
        }

        public virtual void OnComplete()
        {
            GameEventState = GameEventState.Completed;
            onComplete?.Invoke();
        }

        /// <summary>
        /// An initialized event becomes active on the next frame, when every event created with
        /// it has been initialized too. States restored from a save are left as they are.
        /// </summary>
        protected virtual void Update()
        {
            if (gameEventState == GameEventState.Initialized)
            {
                gameEventState = GameEventState.Active;
            }
        }
    }
}
