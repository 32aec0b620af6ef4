using TerraScape.GameEvents;
using TerraScape.TickSystem;
using UnityEngine;

namespace TerraScape.HintSystem
{
    /// <summary>
    /// A condition beside a hint's game event. Once ConditionCheck holds, the hint is marked as
    /// shown and its event completes (its listeners show the hint). A waiting condition is checked
    /// on every global tick until then; otherwise it is checked once, when initialized.
    /// </summary>
    public abstract class HintCondition : MonoBehaviour
    {
        [SerializeField]
        private HintType hintType = HintType.Tutorial;

        /// <summary>
        /// Set by subclasses before Initialize to keep checking instead of checking once.
        /// </summary>
        protected bool waitCondition = false;

        protected GameEvent gameEvent;

        private bool isWaiting = false;

        public virtual void Initialize(GameEvent gameEvent)
        {
            this.gameEvent = gameEvent;

            if (waitCondition)
            {
                isWaiting = true;
                GlobalHintManager.AddWaitingCondition(this);
                TimeTickSystem.Instance.Add(TickType.GlobalTick, CheckCondition);
            }
            else
            {
                CheckCondition();
            }
        }

        /// <summary>
        /// Returns true once the hint should show.
        /// </summary>
        public abstract bool ConditionCheck();

        /// <summary>
        /// True while the hint may still show: its type is switched on, hint tooltips are allowed,
        /// it was not shown before and its event has not ended.
        /// </summary>
        protected bool CanComplete()
        {
            return GlobalHintManager.GetHintTypeState(hintType)
                   && GlobalHintManager.TooltipPanelState
                   && gameEvent != null
                   && !GlobalHintManager.IsHintCompleted(gameEvent.GetID)
                   && !gameEvent.IsCompleted
                   && !gameEvent.IsFailed;
        }

        /// <summary>
        /// Stops the checks of a waiting condition.
        /// </summary>
        public void StopWaiting()
        {
            if (!isWaiting)
            {
                return;
            }

            isWaiting = false;
            GlobalHintManager.RemoveWaitingCondition(this);
            if (TimeTickSystem.Instance != null)
            {
                TimeTickSystem.Instance.Remove(TickType.GlobalTick, CheckCondition);
            }
        }

        private void CheckCondition()
        {
            if (!ConditionCheck())
            {
                return;
            }

            StopWaiting();
            GlobalHintManager.SetHintCompleted(gameEvent.GetID);
            gameEvent.OnComplete();
        }

        private void OnDestroy()
        {
            StopWaiting();
        }
    }
}
