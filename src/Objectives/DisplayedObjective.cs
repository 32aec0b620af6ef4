/*
 * Shows an objective in the game menu's objective panel. After the base initialization it creates
 * a UI entry. Each counter progress change or completion then pushes the counter's progress text
 * to that entry, and the final state once the objective has finished. An entry is only created
 * when ShowInObjectivePanel is set and the objective type maps to a panel element.
 */
using TerraScape.Configs.Objectives;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using TerraScape.Loca;
using TerraScape.Settings;
using UnityEngine;

namespace TerraScape.Objectives
{
    public abstract class DisplayedObjective : BaseObjective
    {
        protected UiObjective uiObjective;

        [SerializeField]
        protected string locaID = string.Empty;

        [SerializeField]
        protected ObjectiveIconType objectiveIconType;

        public UiObjective GetUiObjective => uiObjective;

        /// <summary>
        /// The panel row shows only the localized string, while this appends the counter's meta
        /// display string after a space.
        /// </summary>
        public string GetDesciption => LocaDB.Get(locaID, CurrentSettings.currentLanguage) + " " + GetComponent<ObjectiveCounter>().GetMetaDisplayString;

        /// <summary>
        /// Defaults to false, so nothing appears in the panel unless a subclass sets it before
        /// CreateUiElement runs inside Initialize.
        /// </summary>
        protected bool ShowInObjectivePanel { get; set; }

        public override void Initialize()
        {
            base.Initialize();

            CreateUiElement();
        }

        protected override void OnProgressChanged()
        {
            UpdateUiElement();
        }

        public override void OnComplete()
        {
            base.OnComplete();

            UpdateUiElement();
        }

        protected virtual void CreateUiElement()
        {
            if (!ShowInObjectivePanel)
            {
                return;
            }

            // MapGoal, Descriptive and Unlock become objective rows, and MapRequirement becomes a
            // requirement row; any other type leaves uiObjective null, which turns later
            // UpdateUiElement calls into no-ops.
            if (Type == ObjectiveType.MapGoal || Type == ObjectiveType.Descriptive || Type == ObjectiveType.Unlock)
            {
                uiObjective = Game.currentGame.gameMenu.GetObjectivePanel().CreateObjective();
            }
            else if(Type == ObjectiveType.MapRequirement)
            {
                uiObjective = Game.currentGame.gameMenu.GetObjectivePanel().CreateRequirement();
            }
            else
            {
                return;
            }

            if(objectiveRewards != null)
            {
                for (int i = 0; i < objectiveRewards.Length; i++)
                {
                    uiObjective.SetReward(objectiveRewards[i].GetAmount, objectiveRewards[i].GetSprite, objectiveRewards[i].GetTooltip, objectiveRewards[i].IsPositive);
                }
            }

            uiObjective.SetIcon(objectiveIconType, false);
            
            uiObjective.SetText(LocaDB.Get(locaID, CurrentSettings.currentLanguage));
            uiObjective.SetNormalColor(true);

            if (objectiveCounter != null)
            {
                objectiveCounter.ReachedCounter();
            }

            UpdateUiElement();
        }

        protected void UpdateUiElement()
        {
            if (uiObjective != null)
            {
                if (objectiveCounter != null)
                {
                    string progressText = objectiveCounter.GetProgressDisplayString;
                    uiObjective.SetProgress(progressText);
                }

                // Progress text is refreshed on every call, but the state only changes for
                // Completed or Failed, so an objective still in progress keeps the icon set at
                // creation.
                if (GameEventState == GameEventState.Completed || GameEventState == GameEventState.Failed)
                {
                    uiObjective.SetState(GameEventState, objectiveIconType);
                }
            }
        }
    }
}
