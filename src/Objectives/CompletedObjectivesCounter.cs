/*
 * Counts how many of a configured list of objective IDs are recorded as completed in meta
 * progression, and builds description text for those objectives from their configured prefabs.
 * Creation defers to the terra parameter when it is active, otherwise to the challenge-map
 * parameter when that is active; each path requires a running game. With neither active, the base
 * multiplayer check decides. ReachedCounter sets Progress straight from the count instead of
 * accumulating changes.
 */
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using TerraScape.Objectives;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class CompletedObjectivesCounter : ObjectiveCounter
    {
        [SerializeField] List<string> objectiveIDs = new List<string>();
        [SerializeField] TerraCounterParamter optionalTerraCounterParameter;
        [SerializeField] ChallengeMapCounterParameter optionalChallengeMapCounterParameter;

        public override bool CanCreate() {
            // The terra parameter takes precedence: if both parameters are active, the
            // challenge-map parameter is never consulted.
            if (optionalTerraCounterParameter.Active)
            {
                if (Game.currentGame == null)
                    return false;
                return optionalTerraCounterParameter.CanCreate();
            } else if (optionalChallengeMapCounterParameter.Active)
            {
                if (Game.currentGame == null)
                    return false;
                return optionalChallengeMapCounterParameter.CanCreate();
            }

            return base.CanCreate();
        }

        /// <summary>
        /// Each list entry is checked on its own, so an ID listed twice counts its completion
        /// twice.
        /// </summary>
        protected override int GetCurrentValue() {
            int count = 0;

            for(int i = 0; i < objectiveIDs.Count; i++)
            {
                if (MetaProgression.IsObjectiveCompleted(objectiveIDs[i]))
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Progress is the absolute count, not a running total of changes. With three IDs of which
        /// two are completed, Progress becomes 2 whatever it held before, and the counter is
        /// reached once that count meets requiredAmount.
        /// </summary>
        public override bool ReachedCounter() {
            Progress = GetCurrentValue();
            return Progress >= requiredAmount;
        }

        /// <summary>
        /// Each description is followed by a newline, the last one included, so two IDs give two
        /// lines and a trailing line break.
        /// </summary>
        public string GetConcatenatedChildDescriptions()
        {
            string returnValue = string.Empty;

            for(int i = 0; i < objectiveIDs.Count; i++)
            {
                GameEventSetting setting = Configurations._configs.objectives.GetSettingByID(objectiveIDs[i]);
                GameObject prefab = setting.GetPrefab;

                returnValue += prefab.GetComponent<DisplayedObjective>().GetDesciption + "\n";
            }

            return returnValue;
        }

        /// <summary>
        /// Uses the same lookup as the concatenated version but returns one entry per ID in list
        /// order, and each entry still ends in a newline.
        /// </summary>
        public string[] GetChildDescriptions()
        {
            string[] childDescriptions = new string[objectiveIDs.Count];

            for (int i = 0; i < objectiveIDs.Count; i++)
            {
                GameEventSetting setting = Configurations._configs.objectives.GetSettingByID(objectiveIDs[i]);
                GameObject prefab = setting.GetPrefab;

                childDescriptions[i] = prefab.GetComponent<DisplayedObjective>().GetDesciption + "\n";
            }

            return childDescriptions;
        }
    }
}
