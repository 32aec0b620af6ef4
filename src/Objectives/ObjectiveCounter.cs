/*
 * Base for counters: subclasses supply a current value, and ReachedCounter adds the change since
 * the last reading to Progress and compares the result with requiredAmount. Initialize takes the
 * first reading, so activity before it is not counted. Progress raises onProgressChanged only when
 * its value actually changes. CanCreate refuses multiplayer games unless dontUseInMultiplayer is
 * cleared.
 */
using System;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using UnityEngine;

namespace TerraScape.Objectives
{
    public abstract class ObjectiveCounter : MonoBehaviour, ICanCreateGameEvent
    {
        [SerializeField] protected int requiredAmount = 1;
        public int RequiredAmount { get => requiredAmount; set => requiredAmount = value; }

        [SerializeField] protected bool dontUseInMultiplayer = true;

        int progress;
        public int Progress
        {
            get => progress;
            set
            {
                if (value == progress)
                    return;
                progress = value;
                onProgressChanged?.Invoke();
            }
        }
        protected int LastValue { get; set; }
        public string GetProgressDisplayString => Progress.ToString() + "/" + requiredAmount.ToString();
        /// <summary>
        /// For an objective that also has a MetaObjective component, this shows saved meta progress
        /// instead of the live counter.
        /// </summary>
        public string GetMetaDisplayString => (bool)GetComponent<MetaObjective>() ? MetaProgression.GetObjectiveData(GetComponent<GameEvents.GameEvent>().GetID).progress.ToString() + "/" + requiredAmount.ToString() : GetProgressDisplayString;

        public System.Action onProgressChanged;

        public virtual ObjectiveCounter Initialize() {
            LastValue = GetCurrentValue();
            return this;
        }

        protected virtual int GetCurrentValue() {
            return 0;
        }

        public bool OnlyAdditive { get; set; }

        /// <summary>
        /// Example: with LastValue 4 and a current value of 7, Progress gains 3. If the value then
        /// drops to 5, Progress falls by 2, unless OnlyAdditive is set. In that case Progress is
        /// left unchanged, but LastValue still becomes 5, so a later rise to 6 adds only 1.
        /// </summary>
        public virtual bool ReachedCounter() {
            int curValue = GetCurrentValue();

            if (!OnlyAdditive)
            {
                if (curValue != LastValue)
                    Progress += (curValue - LastValue);
            } else if(curValue > LastValue)
            {
                Progress += (curValue - LastValue);
            }

            LastValue = curValue;
            return Progress >= requiredAmount;
        }

        public virtual bool CanCreate()
        {
            GameData gameData = GameData.loadedData;
            // Missing game data counts as not multiplayer, so creation is allowed.
            return !(gameData != null && gameData.gameMode == GameMode.Multiplayer && dontUseInMultiplayer);
        }
    }
}
